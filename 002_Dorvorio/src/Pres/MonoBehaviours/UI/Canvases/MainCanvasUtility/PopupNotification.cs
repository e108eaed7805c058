/*
 * Shows one notification panel that slides in from the right below the taskbar and hides again
 * through a DelayedBool whose IsOn flag drives SetVisible. SetMessage records the message, swaps
 * icons and the action button, resizes the panel and starts the hide timer at once. Hovering or
 * dragging stops that timer, and ending either starts it again. Init wires the buttons, watchables
 * and taskbar position, so it must run before messages are shown.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility {

    /// <summary>
    /// A notification popup that slides in from the side and disappears after a few seconds.
    /// </summary>
    public class PopupNotification : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler,
        IEndDragHandler {

        private readonly DelayedBool _show = new DelayedBool(0f, 5f);

        private readonly List<SessionNotification> _sessionNotifications = new List<SessionNotification>();

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        private RectTransform _rectTr;
        
        [SerializeField] private Image _border;
        [SerializeField] private Image _bg;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _actonButton;
        [SerializeField] private Image _folderIcon;
        [SerializeField] private Image _errorIcon;
        [SerializeField] private TMP_Text _message;
        [SerializeField] private FadeableElement _fader;

        private readonly BoolWatchable _isHovered = new BoolWatchable();
        private readonly BoolWatchable _isDragged = new BoolWatchable();

        private Action _onClickAction;

        public void Init() {
            MainTaskbar taskbar = UiManager.Instance.Canvases.MainCanvas.MainTaskbar;
            taskbar.TotalTaskbarHeight.OnChanged += SetPositionY;
            SetPositionY(taskbar.TotalTaskbarHeight);

            // Invokes whichever callback the most recent SetMessage stored.
            _actonButton.onClick.AddListener(() => _onClickAction?.Invoke());
            _closeButton.onClick.AddListener(_fader.Hide);
            _fader.HideImmediate();

            // start hide timer when no longer hovered or dragged
            _isHovered.OnFalse += TryStartHideTimer;
            _isDragged.OnFalse += TryStartHideTimer;

            // stop hide timer when hovered or dragged
            _isHovered.OnTrue += _show.StopFalseTimer;
            _isDragged.OnTrue += _show.StopFalseTimer;

            _show.IsOn.OnChanged += visible => this.SetVisible(visible);
            // Starts parked off to the right and faded out, without animation.
            SetVisible(false, tween: false);
        }

        public void SetTheme(IUiStyle style) {
            _border.color = style.UiMedium;
            _bg.color = style.UiDark;
            
            _closeButton.StyleButton(style, SelectableStyle.Icon);
            _actonButton.SetSelectableColors(SelectableStyle.DarkSubtle);
            _message.StyleText(TextType.Regular);

            TryStartHideTimer();
        }

        /// <summary>
        /// Each call replaces the shown content. The icon margin is 18 when actionType is not None,
        /// and the plain background is hidden whenever a click action is given.
        /// </summary>
        public void SetMessage(string message, ActionType actionType = ActionType.None, Action onClick = null) {
            _sessionNotifications.Add(new SessionNotification(message, actionType, onClick));

            bool hasIcon = actionType != ActionType.None;
            bool hasActionButton = onClick != null;
            _message.margin = new Vector4(hasIcon ? 18 : 0, 0, 0, 0);
            _folderIcon.gameObject.SetActive(actionType == ActionType.OpenFolder);
            _errorIcon.gameObject.SetActive(actionType == ActionType.Error);
            _message.text = message;
            _actonButton.gameObject.SetActive(hasActionButton);
            _bg.gameObject.SetActive(!hasActionButton);

            _onClickAction = onClick;
            
            FitContent();
            // Showing and then starting the hide timer at once means the popup goes away by itself
            // unless the pointer hovers over it or drags it.
            _show.Set(true);
            TryStartHideTimer();
        }

        private void SetPositionY(float taskbarHeight) {
            // Keeps the panel 16 units below the taskbar: a taskbar height of 40 gives y = -56.
            RectTr.anchoredPosition = new Vector2(RectTr.anchoredPosition.x, -taskbarHeight - 16);
        }

        private void TryStartHideTimer() {
            if (_isDragged || _isHovered) return;
            _show.Set(false);
        }

        /// <summary>
        /// Without tween, the panel is only moved off to the side and faded out instantly. With
        /// tween, it slides over 0.2 to x = -16 when shown, or to width + 16 when hidden (316 for a
        /// 300-wide panel), and the fade follows one frame later.
        /// </summary>
        private void SetVisible(bool visible, bool tween = true) {
            float marginX = 16;
            if (!tween) {
                RectTr.anchoredPosition = new Vector2(RectTr.Width() + marginX, RectTr.anchoredPosition.y);
                _fader.HideImmediate();
                return;
            }

            const float animSpeed = 0.2f;

            gameObject.SetActive(visible);
            FitContent();
            RectTr.DOAnchorPosX(visible ? -marginX : RectTr.Width() + marginX, animSpeed);

            InputHandler.Instance.CallNextFrame(() => _fader.SetVisible(visible));
        }

        /// <summary>
        /// Height is the vertical padding plus the message height, for example 8 + 8 + 40 = 56. The
        /// layout is then rebuilt immediately so the new size applies at once.
        /// </summary>
        private void FitContent() {
            VerticalLayoutGroup layout = GetComponent<VerticalLayoutGroup>();
            RectTr.SetDeltaHeight(layout.padding.top + layout.padding.bottom + _message.rectTransform.Height());
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
        }
        
        /// <summary>
        /// The pointer and drag callbacks only flip the watchables; the hide-timer logic hangs off
        /// their OnTrue and OnFalse events.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData) => _isHovered.Value = true;

        public void OnPointerExit(PointerEventData eventData)  => _isHovered.Value = false;

        public void OnBeginDrag(PointerEventData eventData) => _isDragged.Value = true;

        public void OnEndDrag(PointerEventData eventData)   => _isDragged.Value = false;

    }
}
