/*
 * Shows the full text of a TMP_Text in a single overlay shared by every instance, once the pointer
 * has stayed over it for half a second and Text.HasHiddenText() reports hidden content. The
 * overlay label, its container and its fader are static and looked up once, after scene init. The
 * static User marks which instance currently owns the overlay, and a new owner stops the previous
 * owner's timers. Pointer enter and exit start enter and exit coroutines on InputHandler.Instance.
 * When the enter timer fires, the overlay copies the source text's style, content and position and
 * is kept inside the main canvas. Disabling or destroying the owning instance hides the overlay.
 */
using System.Collections;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class HiddenTextViewer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private readonly Vector2 _textPadding = new Vector2(6.5F, 0);
        /// <summary>
        /// Seconds the pointer must stay over the text before the overlay appears.
        /// </summary>
        private float _enterDelay = 0.5F;
        private TMP_Text _text;
        /// <summary>
        /// The instance currently showing the overlay; it is static so all viewers share one
        /// overlay and only one of them owns it at a time.
        /// </summary>
        private static HiddenTextViewer User;
        private static TMP_Text _overlayText;
        private static FadeableElement _overlayTextFader;
        private static RectTransform _overlayTextContainer;
        /// <summary>
        /// When true, the fader's GameObject is toggled active instead of being faded through
        /// SetVisible.
        /// </summary>
        public bool SetActive;
        private float _exitDelay;
        private Coroutine _enterTimer;
        private Coroutine _exitTimer;

        private TMP_Text Text => _text ??= GetComponent<TMP_Text>();

        private bool IsUser => User == this;

        /// <summary>
        /// The early return limits the lookup to the first caller. The container is the overlay
        /// label's parent, and the fader sits on that container.
        /// </summary>
        private static void GetOverlayText()
        {
            if (_overlayText)
                return;

            _overlayText = AppManagers.UiManager.Instance.Canvases.MainCanvas.HiddenTextOverlay;
            _overlayTextContainer = _overlayText.transform.parent.RectTr();
            _overlayTextFader = _overlayTextContainer.GetComponent<FadeableElement>();
        }

        [UsedImplicitly]
        private void Start()
        {
            // Without a raycast target, the EventSystem never sends pointer enter or exit to this
            // component.
            Text.raycastTarget = true;

            if (_overlayText) 
                return;
        
            // The overlay is reached through the main canvas, so the lookup is deferred until
            // scene init has completed.
            Startup.SceneInitBase.CallOnInitialized(GetOverlayText);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Text with no hidden content never starts the enter timer, so hovering plain text
            // shows nothing.
            if (!Text.HasHiddenText())
                return;

            StartEnterTimer();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            StartExitTimer();
        }
        
        private void SetTextViewerVisible(bool visible)
        {
            if (visible)
            {
                // Stops the previous owner's pending timers, so its exit timer cannot hide the
                // overlay this instance has just claimed.
                User?.StopAllTimers();
                User = this;
                
                _overlayText.text = string.Empty;
                _overlayText.font = Text.font;
                _overlayText.fontWeight = Text.fontWeight;
                _overlayText.fontStyle = Text.fontStyle;
                _overlayText.fontSize = Text.fontSize;
                _overlayText.alignment = Text.alignment;
                _overlayText.margin = Text.margin;
                // Rich-text tags are stripped, so the overlay shows the plain string.
                _overlayText.text = Text.text.TrimHtmlTags();
                // Matching the pivot and world position lays the overlay over the source text;
                // KeepInBounds then adjusts it against the main canvas rect.
                _overlayTextContainer.pivot = Text.rectTransform.pivot;
                _overlayTextContainer.position = Text.rectTransform.position;
                _overlayTextContainer.KeepInBounds(AppManagers.UiManager.Instance.Canvases.MainCanvas.RectTr);
            }
            else
            {
                User = null;
            }

            if (SetActive)
                _overlayTextFader.gameObject.SetActive(visible);
            else
                _overlayTextFader.SetVisible(visible);
        }

        public bool EnterTimerActive => _enterTimer != null;

        internal void StartEnterTimer()
        {
            // Clears both timers, so a pending exit cannot hide the overlay after this enter
            // fires.
            StopAllTimers();

            _enterTimer = InputHandler.Instance.StartCoroutine(EnterTimer());
        }

        internal void StopEnterTimer()
        {
            if (_enterTimer != null)
                InputHandler.Instance.StopCoroutine(_enterTimer);

            _enterTimer = null;
        }

        private IEnumerator EnterTimer()
        {
            yield return new WaitForSeconds(_enterDelay);

            SetTextViewerVisible(true);
        }

        internal void StartExitTimer()
        {
            // Only the enter timer is stopped, so a hover shorter than the enter delay never shows
            // the overlay.
            StopEnterTimer();

            _exitTimer = InputHandler.Instance.StartCoroutine(ExitTimer());
        }

        internal void StopExitTimer()
        {
            if (_exitTimer != null)
                InputHandler.Instance?.StopCoroutine(_exitTimer);

            _exitTimer = null;
        }
        
        private IEnumerator ExitTimer()
        {
            yield return new WaitForSeconds(_exitDelay);
            
            SetTextViewerVisible(false);
        }

        private void StopAllTimers()
        {
            StopEnterTimer();
            StopExitTimer();
        }
        
        /// <summary>
        /// Runs from OnDisable and OnDestroy and does nothing outside play mode. Only the owner
        /// hides the overlay, so disabling a viewer that is not showing it leaves another viewer's
        /// overlay visible.
        /// </summary>
        private void CancelText()
        {
            if (!Application.isPlaying)
                return;

            StopAllTimers();
        
            if (IsUser)
                SetTextViewerVisible(false);
        }
        
        [UsedImplicitly]
        private void OnDisable()
        {
            CancelText();
        }
        
        [UsedImplicitly]
        private void OnDestroy()
        {
            CancelText();
        }
    }
}
