using System;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals
{
    public class DeleteWarning : MonoBehaviour
    {
        private RectTransform _rectTr;
        /// <summary>
        /// Looked up on first access and cached afterwards.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _optionalText;
        [SerializeField] private Button _confirmButton;
        [SerializeField] private TMP_Text _confirmButtonLabel;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private TMP_Text _cancelButtonLabel;
        
        private bool _isInitialized;
        public bool IsOpen => gameObject.activeInHierarchy;
        /// <summary>
        /// One-shot callback that runs whenever the popup is cancelled or confirmed, then is set to
        /// null.
        /// </summary>
        public Action OnCancel;
        
        private void Init()
        {
            // The cancel listener does not change between warnings, so it is bound only on the
            // first SetWarning call.
            if (_isInitialized)
                return;
            
            _cancelButton.onClick.RemoveAllListeners();
            _cancelButton.onClick.AddListener(Cancel);

            _isInitialized = true;
        }

        public void SetTheme(IUiStyle style)
        {
            var img = GetComponent<Image>();
            img.sprite = style.UiElements.FreeWindowFill;
            img.color = style.UiMedium;
            
            _label.StyleText(TextType.Header3);
            _optionalText.StyleText(TextType.Regular);
            
            _cancelButton.StyleButton(style, SelectableStyle.Dark);
            _confirmButton.StyleButton(style, SelectableStyle.Standard);
        }

        /// <summary>
        /// An empty or whitespace-only optionalText hides that text object. warningWidth is applied
        /// on each call, so a narrower call after a wider one shrinks the popup again.
        /// </summary>
        public void SetWarning(RectTransform targetElement, Action confirmAction, string confirmText = "Delete", string cancelText="Cancel", string optionalText = "", float warningWidth = 125f)
        {
            Init();
            SetOpen(true);
            RectTr.SetDeltaWidth(warningWidth);
            
            _cancelButtonLabel.text = cancelText;
            _confirmButtonLabel.text = confirmText;
            _optionalText.text = optionalText;
            _optionalText.gameObject.SetActive(!optionalText.IsNullOrWhitespace());

            // With no target element, the popup is placed at the mouse position with z set to 0.
            RectTr.position = targetElement != null ? targetElement.position : InputHandler.MousePosition.ToVector3xy0();
            // Runs after positioning, so a target near the screen edge still leaves the popup
            // inside the main canvas.
            RectTr.KeepInBounds(AppManagers.UiManager.Instance.Canvases.MainCanvas.RectTr(), false);
            
            // Clears the previous warning's confirm action, so that only this call's action runs.
            _confirmButton.onClick.RemoveAllListeners();
            _confirmButton.onClick.AddListener(() =>
            {
                // The action runs before Cancel, so OnCancel also fires after a confirm.
                confirmAction.Invoke();
                Cancel();
            });
            
            // The click-outside handler is registered one frame later, so it is not active during
            // the frame in which the popup opens.
            InputHandler.Instance.CallNextFrame(() =>
            {
                InputHandler.Instance.SetClickOutside(Cancel, RectTr);
            });
        }

        public void Cancel()
        {
            OnCancel?.Invoke();
            OnCancel = null;
            SetOpen(false);
        }
        
        private void SetOpen(bool open)
        {
            // Requests that match the current state do nothing, so a second Cancel does not
            // deregister the click-outside handler twice.
            if (open == IsOpen)
                return;
            
            gameObject.SetActive(open);

            if (open) 
                return;

            _confirmButton.onClick.RemoveAllListeners();
            InputHandler.Instance.DeactivateClickOutside(RectTr);
        }
    }
}
