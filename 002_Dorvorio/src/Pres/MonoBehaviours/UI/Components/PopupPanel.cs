/*
 * Shows a themed popup beside whichever registered trigger opened it, with an arrow aimed at that
 * trigger's target. EventTriggers and ClickHandlers each map to a PopupBehaviour. A click shows
 * the panel, or toggles it when the same trigger clicks again, records the current user and queues
 * a reposition that flips to the opposite side when the preferred side has no room. Visibility
 * goes through a FadeableElement, and BaseInit must run first to build the arrow, the outline and
 * the theme subscription. Hovering, dragging, a hovered trigger or a visible child popup block
 * hiding by click outside, by the hide timer or by a child's change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    [RequireComponent(typeof(RectTransform), typeof(Image))]
    public class PopupPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Contains the triggers associated to the settings
        /// </summary>
        private readonly Dictionary<EventTrigger, PopupBehaviour> _triggers =
            new Dictionary<EventTrigger, PopupBehaviour>();
        /// <summary>
        /// Counterpart of _triggers for ClickHandlers; the mapped behaviour's pointer target and
        /// callback are applied each time that handler is clicked.
        /// </summary>
        private readonly Dictionary<ClickHandler, PopupBehaviour> _clickHandlers =
            new Dictionary<ClickHandler, PopupBehaviour>();
        /// <summary>
        /// BaseInit gives these settings the arrow, and PlaceOnSide uses them to place the panel
        /// and arrow.
        /// </summary>
        private readonly PlaceOnSideSettings _placementSettings = new PlaceOnSideSettings();

        private RectTransform _rectTr;

        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        private FadeableElement _fader;

        private FadeableElement Fader => _fader ?? (_fader = gameObject.EnsureComponent<FadeableElement>());

        private static InputHandler _inputHandler;

        /// <summary>
        /// Static, so every panel shares the one InputHandler instance cached on first access.
        /// </summary>
        protected static InputHandler Input => _inputHandler ?? (_inputHandler = InputHandler.Instance);
        private Canvas _canvas;
        /// <summary>
        /// Adds a Canvas and a GraphicRaycaster the first time it is read, so this panel gets its
        /// own raycast target.
        /// </summary>
        protected Canvas Canvas {
            get {
                if (_canvas)
                    return _canvas;

                _canvas = gameObject.EnsureComponent<Canvas>();
                gameObject.EnsureComponent<GraphicRaycaster>();
                return _canvas;
            }
        }

        // Parent
        private PopupPanel _parentPopup;
        /// <summary>
        /// On first access, looks for a PopupPanel on the direct parent and registers this panel as
        /// its child, so the parent reacts to this panel's visibility. While none is found, the
        /// lookup repeats on each access.
        /// </summary>
        protected PopupPanel ParentPopup {
            get {
                if (!_parentPopup) {
                    _parentPopup = transform.parent?.GetComponent<PopupPanel>();
                    _parentPopup?.SetChildPopup(this);
                }
                return _parentPopup;
            }
        }

        [CanBeNull]
        private PopupPanel _childPopup;
        /// <summary>
        /// Uses Unity's bool conversion, so a destroyed child also counts as absent.
        /// </summary>
        private bool HasChildPopup => _childPopup;
        public GameObject CurrentUser { get; private set; }

        private Image Background => gameObject.EnsureComponent<Image>();
        public Alignment PreferredAlignment { get; set; } = Alignment.Left;
        public bool IsVisible => Fader.IsVisible;

        public BoolWatchable WIsVisible => Fader.WIsVisible;

        public Action OnShow {
            get => Fader.OnShow;
            set => Fader.OnShow = value;
        }
        public Action OnHide {
            get => Fader.OnHide;
            set => Fader.OnHide = value;
        }

        public bool ShowTimerActive { get; private set; }

        public bool HideTimerActive { get; private set; }
        /// <summary>
        /// Set by pointer enter, delayed pointer exit and drag release; while true,
        /// SetVisible(false) is ignored and CanHidePanel refuses.
        /// </summary>
        public readonly BoolWatchable IsHovered = new BoolWatchable();
        public bool IsDragged { get; private set; }

        /// <summary>
        /// In seconds; the hide timer waits a fixed 0.2 s before HideDelay, so hiding by default
        /// takes 0.8 s.
        /// </summary>
        public float ShowDelay { get; set; } = 0.5f;
        public float HideDelay { get; set; } = 0.6f;

        [UsedImplicitly]
        private void Start() {
            // Applies the fader's queued visibility without a fade once the object starts.
            Fader.SetActiveImmediate(Fader.QueuedVisible);
        }

        /// <summary>
        /// Parents the content under the panel, stretches it with a ContentPadding (4) offset on
        /// both axes, then runs BaseInit.
        /// </summary>
        public void InitContent(RectTransform content) {
            content.SetParent(RectTr);
            content.Stretch().SetOffset(Vector2.one * ContentPadding);
            BaseInit();
        }

        [Header("Settings")]
        public bool SmartPositionOnUpdate;
        private RectTransform _pointerTarget;
        /// <summary>
        /// Combined bounds set by TargetMultiple; takes precedence over _pointerTarget and is
        /// cleared when a trigger fires.
        /// </summary>
        private RectBounds? _pointerTargetArea;
        private Outline _outline;
        private RectTransform _arrow;
        private Image _arrowImage;
        private bool _triggerHovered, _clickHandlerHovered;
        public const float ContentPadding = 4f;
        /// <summary>
        /// The show timer runs on the InputHandler, the hide timer on this panel.
        /// </summary>
        private Coroutine _showTimer, _hideTimer;
        private Color _bgIdle;
        private Color _bgTimer;
        /// <summary>
        /// Run from OnDestroy; BaseInit adds the theme unsubscription here.
        /// </summary>
        protected Action OnDestroying;

        private bool _isInited;

        /// <summary>
        /// Runs once; the flag is set before building, so SetTheme, which checks it, works when
        /// called at the end.
        /// </summary>
        protected void BaseInit() {

            if (_isInited)
                return;

            _isInited = true;

            _arrowImage = UiSetupProvider.NewImageObject("Arrow", RectTr, Color.white, TooltipExtensions.ArrowSprite);
            _arrowImage.raycastTarget = false;

            _arrow = _arrowImage.rectTransform;

            // Ignoring layout keeps any layout group on the panel from placing the arrow.
            _arrow.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            _arrow.sizeDelta = TooltipExtensions.ArrowSize;
            // As first sibling, the arrow renders before, and so behind, the content.
            _arrow.SetAsFirstSibling();
            _placementSettings.Arrow = _arrow;

            _outline = gameObject.AddComponent<Outline>();
            _outline.effectDistance = Vector2.one;
            // Created disabled; SetTheme only sets its colour.
            _outline.enabled = false;

            // The handler is removed when the panel is destroyed, and skips a destroyed panel where
            // a subclass's own OnDestroy hides this one.
            Action<ITheme> setThemeAction = theme => { if (this) SetTheme(theme.UiStyle); };
            ApplicationSettings.OnSetTheme += setThemeAction;
            OnDestroying += () => ApplicationSettings.OnSetTheme -= setThemeAction;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            // Default setup
            Fader.HideImmediate();
        }

        /// <summary>
        /// Does nothing before BaseInit, because the outline and arrow image do not exist yet.
        /// </summary>
        public void SetTheme(IUiStyle style) {
            if (!_isInited)
                return;

            _bgIdle = style.UiDark;
            // Hide-timer colour lies 80% of the way from UiDark to UiMedium.
            _bgTimer = Color.Lerp(_bgIdle, style.UiMedium, 0.8f);

            Background.sprite = style.UiElements.FreeWindowFill;
            Background.color = _bgIdle;
            Background.type = Image.Type.Sliced;
            _outline.effectColor = style.IconColor.Alpha(.075f);

            // Arrow Setup
            _arrowImage.color = style.UiDark;
            _outline.effectColor = style.IconColor.Alpha(.075f);

            // Hook for subclasses, run after the base styling.
            SetTheme2(style);
        }

        protected virtual void SetTheme2(IUiStyle style) { }

         public virtual void Init() {  }



        /// <summary>
        /// With no explicit target, the arrow points at the trigger itself.
        /// </summary>
        public void AddTrigger(EventTrigger trigger, Action onShow = null) {
            AddTrigger(trigger, new PopupBehaviour(trigger.RectTr()), onShow);
        }

        public void AddTrigger(EventTrigger trigger, RectTransform target, Action onShow = null) {
            AddTrigger(trigger, new PopupBehaviour(target), onShow);
        }

        /// <summary>
        /// Re-adding a known trigger only swaps its behaviour, so the click listener is never
        /// registered twice. A null onShow keeps the behaviour's existing callback.
        /// </summary>
        private void AddTrigger(EventTrigger trigger, PopupBehaviour behaviour, Action onShow = null) {
            if (onShow != null)
                behaviour.CallAction = onShow;

            if (_triggers.ContainsKey(trigger)) {
                _triggers[trigger] = behaviour;
                return;
            }

            _triggers.Add(trigger, behaviour);

            // A click from a different trigger forces the panel open; a click from the current
            // trigger toggles it. Either way the trigger becomes the current user and
            // click-outside handling is armed again.
            trigger.SetTriggerEvent(EventTriggerType.PointerClick, () => {
                if (_currentUserT != trigger) {
                    SetVisibleForced(true);
                }
                else {
                    SetVisibleForced(!IsVisible);
                }

                TriggerEvent(trigger);
                Input.SetClickOutside(TryHideByClickOutside, RectTr);
            });
        }

        /// <summary>
        /// Unlike the EventTrigger version, onShow is always assigned, even when null.
        /// </summary>
        public void AddTrigger(ClickHandler handler, Action onShow) {
            var behaviour = new PopupBehaviour(handler.RectTr);
            behaviour.CallAction = onShow;

            if (_clickHandlers.ContainsKey(handler)) {
                _clickHandlers[handler] = behaviour;
                return;
            }
            _clickHandlers.Add(handler, behaviour);
            handler.OnClick += () => {
                if (_currentUserH != handler) {
                    SetVisibleForced(true);
                }
                else {
                    SetVisibleForced(!IsVisible);
                }

                TriggerEvent(handler);
            };
        }

        /// <summary>
        /// Only one of the two current-user fields is set at a time, and the dictionary lookup
        /// needs the trigger to still be registered.
        /// </summary>
        private void TriggerEvent(EventTrigger trigger) {
            CurrentUser = trigger.gameObject;
            _currentUserT = trigger;
            _currentUserH = null;
            SetPopupBehaviour(_triggers[trigger]);
        }

        private void TriggerEvent(ClickHandler handler) {
            CurrentUser = handler.gameObject;
            _currentUserT = null;
            _currentUserH = handler;
            SetPopupBehaviour(_clickHandlers[handler]);
        }

        /// <summary>
        /// Clears any TargetMultiple area so the pointer target is used, re-shows the arrow, runs
        /// the callback on every click (showing or hiding) and queues a reposition.
        /// </summary>
        private void SetPopupBehaviour(PopupBehaviour behaviour) {
            _pointerTarget = behaviour.PointerTarget;
            _pointerTargetArea = default;
            _arrow.gameObject.SetActive(true);
            behaviour.CallAction?.Invoke();
            DirtyPosition();
        }

        /// <summary>
        /// The result goes back to the InputHandler's click-outside handling: hides only when both
        /// the base check and the subclass override allow it.
        /// </summary>
        private bool TryHideByClickOutside() {
            bool success = CanHidePanel() && CanHidePanelOverride();
            if (success) {
                SetVisibleForced(false);
            }
            return success;
        }

        /// <summary>
        /// Clears EventTriggers only; registered ClickHandlers stay.
        /// </summary>
        public void ClearAllTriggers() {
            foreach (var trigger in _triggers.Keys) {
                trigger.RemoveAllTriggerEvents();
            }
            _triggers.Clear();
        }
        public void RemoveTrigger(EventTrigger trigger, bool clearTriggerEvents = true) {
            // Listeners are removed only when the trigger was registered and the flag is set.
            if (_triggers.Remove(trigger) && clearTriggerEvents) {
                trigger.RemoveAllTriggerEvents();
            }
        }
        public void RemoveTrigger(ClickHandler handler, bool clearTriggerEvents = true) {
            if (_clickHandlers.Remove(handler) && clearTriggerEvents) {
                handler.ClearAllEvents();
            }
        }


        public void Show() {
            SetVisible(true);
        }

        public void Hide() {
            SetVisible(false);
        }

        public void HideImmediate() {
            SetVisibleForced(false, false);
        }

        /// <summary>
        /// A hide request is ignored while the panel is hovered; show requests always pass.
        /// </summary>
        public void SetVisible(bool show, bool tween = true) {
            BaseInit();
            if (!show && IsHovered)
                return;

            SetVisibleForced(show, tween);
        }

        /// <summary>
        /// Showing stops the parent's hide timer so the parent stays open under its child. Hiding
        /// clears the current user, hides and detaches the child, and drops click-outside handling.
        /// </summary>
        public void SetVisibleForced(bool show, bool tween = true) {
            BaseInit();
            if (show) {
                ParentPopup?.StopHideTimer();
            }

            StopHideTimer();

            if (tween)
                Fader.SetVisible(show);
            else
                Fader.SetActiveImmediate(show);

            if (!show) {
                CurrentUser = null;
                _currentUserT = null;
                _currentUserH = null;
                _childPopup?.SetVisibleForced(false);
                _childPopup = null;
                Input.DeactivateClickOutside(RectTr, false);
            }

            else {
                // Places the panel now at its current size, then again next frame, keyed by
                // instance id, once layout has settled.
                SmartPosition();
                DirtyPosition();
                Input.SetClickOutside(TryHideByClickOutside, RectTr);
            }
        }

        /// <summary>
        /// Points at the union of several rects; the arrow is kept only when exactly one rect is
        /// given.
        /// </summary>
        public void TargetMultiple(params RectTransform[] rectTrs) {
            BaseInit();
            _pointerTarget = null;
            _pointerTargetArea = rectTrs.GetCombinedRectBounds();
            _arrow?.gameObject.SetActive(rectTrs.Length == 1);
        }

        /// <summary>
        /// Positioning needs an active panel and either a pointer target or a target area.
        /// </summary>
        private bool CanUpdate => isActiveAndEnabled && (_pointerTarget || _pointerTargetArea.HasValue);

        [UsedImplicitlyAttribute]
        private void OnRectTransformDimensionsChange() {
            if (!CanUpdate) return;
            var targetBounds = _pointerTargetArea ?? _pointerTarget.GetRectBounds();
            TooltipExtensions.PositionArrow(_arrow, _alignment, targetBounds.Center);
        }

        private void DirtyPosition() {
            InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(), SmartPosition);                
        }

        /// <summary>
        /// Rebuilds the layout first so sizeDelta is current. It tries PreferredAlignment and takes
        /// its opposite when HasRoomOnSide fails, without checking whether the opposite side fits.
        /// </summary>
        private void SmartPosition() {
            if (!CanUpdate)
                return;

            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            var triggerBounds = _pointerTargetArea ?? _pointerTarget.GetRectBounds();

            // Alignment.None is replaced by Left and stored back.
            if (PreferredAlignment == Alignment.None) 
                PreferredAlignment = Alignment.Left;

            _alignment = PreferredAlignment;

            if (!triggerBounds.HasRoomOnSide(RectTr.sizeDelta, PreferredAlignment))  
                _alignment = PreferredAlignment.Opposite();


            _preferredPosition = _alignment.GetAlignmentPosition(triggerBounds, _placementSettings.Spacing);
            RectTr.PlaceOnSide(triggerBounds, _alignment, _placementSettings);
        }

        private EventTrigger _currentUserT;
        private ClickHandler _currentUserH;
        private Vector2 _preferredPosition;
        /// <summary>
        /// Side chosen by the last SmartPosition; the arrow is placed on it.
        /// </summary>
        private Alignment _alignment = Alignment.Left;

        [UsedImplicitlyAttribute]
        private void LateUpdate() {
            if (!_isInited)
                return;

            if (SmartPositionOnUpdate)
                SmartPosition();

            // A left press while hovered starts a drag that blocks hiding. On release, hover is
            // recomputed from the real pointer position.
            if (InputHandler.Input.MouseLeft.IsJustPressed && IsHovered) {
                IsDragged = true;
                Input.SubscribeNextPointerRelease(() => {
                    IsDragged = false;
                    IsHovered.Value = RectTr.IntersectsPointer();
                });
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            IsHovered.Value = true;
        }

        public void OnPointerExit(PointerEventData eventData) {
            // Hover is re-checked later against the real pointer position instead of being cleared
            // at once.
            Input.CallNextFrame(() => {
                IsHovered.Value = RectTr.IntersectsPointer();
            }, 3);
        }

        /// <summary>
        /// Stops both timers first, so at most one timer runs at a time.
        /// </summary>
        internal void StartShowTimer() {
            StopAllTimers();
            _showTimer = Input.StartCoroutine(ShowTimer());
        }

        internal void StopShowTimer() {
            ShowTimerActive = false;
            if (_showTimer != null)
                Input.StopCoroutine(_showTimer);
        }

        private IEnumerator ShowTimer() {
            ShowTimerActive = true;
            yield return new WaitForSeconds(ShowDelay);
            SetVisible(true);
        }

        internal void StartHideTimer() {
            StopAllTimers();
            _hideTimer = StartCoroutine(HideTimer());
        }

        internal void StopHideTimer() {
            // Also returns the background and arrow to the idle colour.
            HideTimerActive = false;
            SetHideTimerIndicator(false);
            if (_hideTimer != null)
                StopCoroutine(_hideTimer);
        }

        /// <summary>
        /// Waits 0.2 s, tints to the timer colour, waits HideDelay, then hides only if CanHidePanel
        /// allows; SetVisible still skips a hovered panel. CanHidePanelOverride is not consulted
        /// here.
        /// </summary>
        private IEnumerator HideTimer() {
            HideTimerActive = true;
            yield return new WaitForSeconds(.2f);
            SetHideTimerIndicator(true);
            yield return new WaitForSeconds(HideDelay);
            if (CanHidePanel()) {
                SetVisible(false);
            }
        }

        /// <summary>
        /// Subclass veto, checked for click-outside and child-driven hiding.
        /// </summary>
        protected virtual bool CanHidePanelOverride() => true;

        /// <summary>
        /// A hidden panel can always be hidden. A visible one needs no visible child, no hover, no
        /// drag, and no active registered trigger or handler under the mouse. For example, with the
        /// mouse over the opening button, the result is false.
        /// </summary>
        private bool CanHidePanel() {
            if (!IsVisible)
                return true;

            var mousePos = InputHandler.MousePosition;

            bool noChildGotFocus = _childPopup == null || !_childPopup.WIsVisible;

            var isTriggerHovered = _triggerHovered || _triggers.Keys.FirstOrDefault(t => t != null && t.gameObject.activeSelf && t.RectTr().Intersects(mousePos)) != null;
            var isHandlerHovered = _clickHandlerHovered || _clickHandlers.Keys.FirstOrDefault(t => t != null && t.gameObject.activeSelf && t.RectTr.Intersects(mousePos)) != null;

            return noChildGotFocus && !IsHovered && !isTriggerHovered && !isHandlerHovered && !IsDragged;
        }

        private void StopAllTimers() {
            StopShowTimer();
            StopHideTimer();
        }

        public void ClearChildPopup() {
            SetChildPopup(null);
        }

        /// <summary>
        /// Moves the TryHide subscription from the old child to the new one, so only the current
        /// child's visibility changes are watched.
        /// </summary>
        public void SetChildPopup(PopupPanel popup) {
            if (_childPopup) {
                _childPopup.WIsVisible.OnValueChanged -= TryHide;
            }
            if (popup) {
                popup.WIsVisible.OnValueChanged += TryHide;
            }
            _childPopup = popup;
        }

        /// <summary>
        /// Runs on every visibility change of the child, whether it shows or hides.
        /// </summary>
        void TryHide() {
            if (CanHidePanel() && CanHidePanelOverride()) {
                SetVisible(false);
            }
        }

        private void SetHideTimerIndicator(bool timerOn) {
            var toColor = timerOn ? _bgTimer : _bgIdle;
            // Tweens the background and arrow together over 0.2 s.
            Background.DOColor(toColor, .2f);
            _arrowImage.DOColor(toColor, .2f);
        }

        public void Resize(Vector2 newSize) {
            // Tweens the size over 0.2 s and repositions on each update, so the panel stays beside
            // its target while growing.
            RectTr.DOSizeDelta(newSize, .2f).OnUpdate(SmartPosition);
        }


        [UsedImplicitlyAttribute]
        private void OnDestroy() => OnDestroying?.Invoke();
    }

    /// <summary>
    /// Per-trigger setup: the rect the arrow points at, and a callback run whenever that trigger is
    /// clicked.
    /// </summary>
    public class PopupBehaviour {
        public RectTransform PointerTarget;

        public PopupBehaviour(RectTransform pointerTarget) {
            PointerTarget = pointerTarget;
        }

        internal Action CallAction { get; set; }
    }

}
