/*
 * Single-line text prompt that can be reused with new callbacks. Init stores the confirm and
 * cancel callbacks and the validator, then fills the title, label, text and confirm button
 * caption. The button listeners are added only once in InitBase and read those fields when
 * clicked, so each Init replaces what a click does. Confirm awaits the validator and either keeps
 * the popup open with the message or hides it and hands the text on.
 */
using System;
using System.Threading.Tasks;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// Asks for one line of text. On confirm the text is checked by the optional validator; a
    /// returned message is shown and the popup stays open, otherwise it closes and reports the
    /// text. Cancel closes it and reports the cancel.
    /// </summary>
    public class InputPopup : PopupPanel
    {
        [SerializeField] private TMP_Text _title;
        [SerializeField] private LabeledElement _labeledElement;
        [SerializeField] private TMP_Text _errorText;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _confirmButton;

        private Action<string> _onConfirm;
        private Action _onCancel;
        private Func<string, Task<string>> _validate;
        /// <summary>
        /// Makes sure the button listeners are attached once, however often Init is called.
        /// </summary>
        private bool _baseInitialized;

        private void InitBase()
        {
            if (_baseInitialized) return;
            _baseInitialized = true;
            PreferredAlignment = Alignment.Right;
            _cancelButton.onClick.AddListener(() =>
            {
                // The popup is hidden before the callback runs, so the callback sees it closed.
                HideImmediate();
                _onCancel?.Invoke();
            });
            _confirmButton.onClick.AddListener(Confirm);
        }

        public void Init(string title, string label, string text, Action<string> onConfirm, Action onCancel,
            string confirmText, Func<string, Task<string>> validate)
        {
            InitBase();
            _onConfirm = onConfirm;
            _onCancel = onCancel;
            _validate = validate;
            _title.text = title;
            _labeledElement.Label = label;
            // A null starting text becomes empty, and focus is put on the field for immediate
            // typing.
            _labeledElement.InputFieldTmp.text = text ?? "";
            _labeledElement.InputFieldTmp.Select();
            _confirmButton.GetComponentInChildren<TMP_Text>(true).text = confirmText;
            // Clears any error left from the previous use of the popup.
            SetError(null);
        }

        private async void Confirm()
        {
            // The text is read before the await, so edits made during validation change neither
            // what is validated nor what is reported.
            var text = _labeledElement.InputFieldTmp.text;
            // Disabling the button blocks a second Confirm while a validation is still running. It
            // is re-enabled after either outcome.
            _confirmButton.interactable = false;
            var error = _validate != null ? await _validate(text) : null;
            _confirmButton.interactable = true;
            SetError(error);
            // Any non-null result, even an empty string, counts as an error and keeps the popup
            // open.
            if (error != null) return;
            HideImmediate();
            _onConfirm?.Invoke(text);
        }

        private void SetError(string error)
        {
            // A null error clears and hides the text; any other value shows it.
            _errorText.text = error ?? "";
            _errorText.gameObject.SetActive(error != null);
        }

        protected override void SetTheme2(IUiStyle style)
        {
            _title.StyleText(TextType.Header3);
            _labeledElement.SetTheme(style);
            _errorText.StyleText(TextType.Regular, style.UiRed);
            _cancelButton.StyleSelectable(style, DropdownStyle.Secondary);
            _confirmButton.StyleSelectable(style, DropdownStyle.Regular);
        }
    }
}
