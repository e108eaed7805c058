/*
 * Base for draggable, dockable UI panels that snap to the edges and corners of their parent.
 * InitBase must run before anything else, since it creates the Controller child and wires hover,
 * drag, lock, resize, theme and destroy hooks. While dragged, Update makes the widget follow the
 * mouse and records a fling speed. StickyBehaviour samples the widget's edge midpoints against the
 * parent's docking areas, and StickTo snaps the widget's position and pivot. Position is stored as
 * an anchor fraction of the parent. Many refreshes are deferred to the next frame through keyed
 * CallNextFrameId calls, and _pauseDirtyKeepInBounds keeps a widget's own moves from scheduling
 * another bounds pass.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Input = UnityEngine.Input;
using Vector2 = UnityEngine.Vector2;

#endregion

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UiWidget : HoverActionController, IPointerDownHandler
    {
        #region Variables

        /// <summary>
        /// Changes to this value run SetBackgroundShape, which is subscribed in InitBase. Grab sets
        /// it to None and StickTo sets it to the docked alignment.
        /// </summary>
        public readonly SWatchable<CornerAlignment> VisualAlignment = new SWatchable<CornerAlignment>();
        protected virtual Vector2 PreferredPivot { get; } = Vector2.one * 0.5f;
        /// <summary>
        /// Fling decay: each sliding frame multiplies the speed by 0.98, then subtracts this value.
        /// A speed of 100 becomes 78, then 56.44, 35.3, 14.6, then 0.
        /// </summary>
        private float _damping = 20;
        /// <summary>
        /// Caps the per-frame displacement measured while dragging, which becomes the starting
        /// fling speed.
        /// </summary>
        private float _maxSlideSpeed = 1000;
        
        /// <summary>
        /// Static and shared by every widget. Each widget adds its own controller-recentering
        /// action in InitBase and removes it through OnDestroying.
        /// </summary>
        [Space(10)] private static Action OnResetControllers;
        [Header("Optional dynamic shape")] [SerializeField] protected Image MatchAlignmentBg;

        public UiWidgetController Controller { get; private set; }

        /// <summary>
        /// Extra areas that start a drag like the drag button. Each surface must carry an Image,
        /// because theme and hover code read its colour.
        /// </summary>
        protected virtual RectTransform[] GrabbableSurfaces { get; } = Array.Empty<RectTransform>();

        /// <summary>
        /// Per-instance key for deferred calls, so StickTo and layout requests from different
        /// widgets do not share an id.
        /// </summary>
        private readonly Guid _dirtyId = Guid.NewGuid();
        
        private bool _isDragged;
        protected bool _isInited;
        protected abstract UiWidget InitWidget();
        protected abstract void SetTheme2(IUiStyle style);

        private bool _stickyValid;
        /// <summary>
        /// Dock candidate found by the last StickyBehaviour pass. While dragging, Drag eases the
        /// widget toward it.
        /// </summary>
        private CornerAlignment _validStickAlignment;
        private Vector2 _dragOffset;
        /// <summary>
        /// Lerped offset that nudges the widget up to 10 units toward the candidate dock during a
        /// drag.
        /// </summary>
        private Vector2 _snapDragOffset;

        private Vector2 _previousPosition;
        private Vector2 _slideDirection;
        private float _slideSpeed;
        private bool IsSliding => _slideSpeed > 0;

        private static MainCanvas _mainCanvas;

        protected virtual bool HasSettings => false;
        public bool IsOpen => isActiveAndEnabled && Fader.QueuedVisible;
        public bool IsVisible => Fader.IsVisible;
        public bool IsSticked { get; private set; }
        public bool IsLocked => Controller.IsLocked;
        public CornerAlignment StickAlignment { get; private set; }
        
        public static event Action OnWidgetPrefsChanged;
        
        protected static MainCanvas MainCanvas => _mainCanvas ?? (_mainCanvas = AppManagers.UiManager.Instance.Canvases.MainCanvas);

        private RectTransform _parent;
        /// <summary>
        /// _parent is only assigned by SetParent; until then the current transform parent is used.
        /// </summary>
        private RectTransform Parent => _parent ??  RectTr.parent.RectTr();

        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        private CanvasGroup _canvasGroup;
        protected CanvasGroup CanvasGroup => _canvasGroup ?? (_canvasGroup = gameObject.EnsureComponent<CanvasGroup>());

        private FadeableElement _fader;
        private FadeableElement Fader => _fader ?? (_fader = gameObject.EnsureComponent<FadeableElement>());

        /// <summary>
        /// When non-null, SetOpen skips the fader toggle, and on close it hides immediately and
        /// animates an indicator toward the Widgets menu button.
        /// </summary>
        protected virtual RectTransform ClosingTarget => null;

        #region Events

        public Action OnOpen;
        public Action OnClose;
        public Action OnUpdate;
        public Action<CornerAlignment> OnStick;
        public Action OnUnstick;
        public Action<bool> OnOpenUpdated;
        public Action OnDestroying;

        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// Idempotent through _isInited. The Controller is instantiated first because InitDrag,
        /// SetHoveredIndication and SetTheme all dereference it. _isInited is set only just before
        /// InitWidget, so the SetTheme call below skips SetTheme2 and SetBackgroundShape returns
        /// early during initialization.
        /// </summary>
        public UiWidget InitBase()
        {
            if (_isInited) return this;

            // Widget Controller
            Controller = Instantiate(AppManagers.UiManager.Instance.UiContainer.UiWidgetController, transform);
            Controller.HasSettings = HasSettings;
            Controller.RefreshSettingsButton();
            // Hover enter shows the controller and the grab surfaces; hover exit hides them.
            Init(() => SetHoveredIndication(true), 0, () => SetHoveredIndication(false));

            InitDrag();
            
            SetHoveredIndication(false);
            Controller.OnLockedChange += OnLockedChanged;

            VisualAlignment.OnChanged += SetBackgroundShape;
            SetBackgroundShape(CornerAlignment.None);

            // Any size change of this widget schedules a bounds check for the next frame.
            RectTransformDimensionChangeWatcher rectWatcher = gameObject.EnsureComponent<RectTransformDimensionChangeWatcher>();
            rectWatcher.OnDimensionsChanged = DirtyKeepInBounds;

            // Its own Canvas and GraphicRaycaster let the widget draw and receive clicks on its
            // own. ignoreParentGroups stops ancestor CanvasGroup settings from affecting it.
            gameObject.EnsureComponent<Canvas>();
            gameObject.EnsureComponent<GraphicRaycaster>();
            gameObject.EnsureComponent<CanvasGroup>();
            CanvasGroup.ignoreParentGroups = true;
            
            MainCanvas mainCanvas = AppManagers.UiManager.Instance.Canvases.MainCanvas;
            mainCanvas.OnScreenResize += DirtyKeepInBounds;
            mainCanvas.UiEmptySpace.OnResized += DirtyKeepInBounds;

            // Docking and undocking are preference changes, so listeners can persist them.
            OnStick += _ => OnWidgetPrefsChanged?.Invoke();
            OnOpen += () =>
            {
                DirtyKeepInBounds();
                DirtyControllerPosition();
            };
            OnClose += () => Controller.gameObject.SetActive(false);

            // Docks immediately if the starting position already lies in a docking area.
            AutoStick();

            // Recenters the controller on the widget, undoing the edge placement made by
            // RefreshControllerPlacement.
            Action resetControllerAction = () =>
            {
                Controller.RectTr.anchorMin = Vector2.one * 0.5f;
                Controller.RectTr.anchorMax = Vector2.one * 0.5f;
                Controller.RectTr.pivot = Vector2.one * 0.5f;
                Controller.RectTr.anchoredPosition = Vector2.zero;
            };
            OnResetControllers += resetControllerAction;
            OnDestroying += () => OnResetControllers -= resetControllerAction;

            DirtyControllerPosition();

            // Re-parents to the current parent only so that _parent gets cached.
            SetParent(Parent);

            void SetThemeAction(ITheme theme) => SetTheme(theme.UiStyle);
            ApplicationSettings.OnSetTheme += SetThemeAction;
            OnDestroying += () => ApplicationSettings.OnSetTheme -= SetThemeAction;
            SetTheme(ApplicationSettings.Theme.UiStyle);
            
            _isInited = true;
            
            return InitWidget();
        }

        private void SetTheme(IUiStyle style)
        {
            Controller.SetTheme(style);
            // Grab surfaces get the primary active colour at half alpha when hovered, and fully
            // transparent otherwise.
            GrabbableSurfaces.ForEach(s => s.GetComponent<Image>().color = style.UiActivePrimary.Alpha(IsHovered ? 0.5f : 0));
            if (_isInited) SetTheme2(style);
        }

        public void InitDrag()
        {
            // A click on the drag button only brings the widget to the front. Dragging the button
            // or any grab surface calls Grab and Drop.
            Controller.DragButton.onClick.AddListener(Focus);
            Controller.CloseButton.onClick.AddListener(Close);

            Controller.DragButton.EnsureComponent<EventTrigger>().SetDragEvents(Grab, Drop);
            
            GrabbableSurfaces.ForEach(g => g.gameObject.EnsureComponent<EventTrigger>().SetDragEvents(Grab, Drop));
        }

        private void SetHoveredIndicators(bool isHovered)
        {
            // Fades each grab surface to 0.5 alpha when hovered or to 0 otherwise, over 0.2
            // seconds.
            GrabbableSurfaces.ForEach(s => s.GetComponent<Image>().DOFade(isHovered ? 0.5f : 0, 0.2f));
        }

        /// <summary>
        /// While dragged, the widget follows the mouse and is clamped. This frame's displacement,
        /// capped at 1000, becomes the fling speed and direction. After release, the widget slides
        /// with decaying speed and tries to dock on every frame; StickTo zeroes the speed once it
        /// docks. At 60 fps and speed 78, a slide step moves 78 × 20 / 60 = 26 units.
        /// </summary>
        public void Update()
        {
            if (_isDragged)
            {
                Drag();
                KeepInBounds();
                _slideSpeed = Mathf.Min(_maxSlideSpeed, Vector2.Distance(_previousPosition, RectTr.position));
                _slideDirection = (RectTr.position.ToVector2xy() - _previousPosition).normalized;
                _previousPosition = RectTr.position.ToVector2xy();

                // Releasing the left mouse button ends the drag here as well as through the drag
                // events.
                if (InputHandler.Input.MouseLeft.IsJustReleased)
                    Drop();
            }
            else if (IsSliding)
            {
                float transientDamping = .98f;
                _slideSpeed = Mathf.Max(0, (_slideSpeed * transientDamping) - _damping);
                RectTr.Translate(_slideDirection * _slideSpeed * 20 * Time.deltaTime);
                KeepInBounds();
                AutoStick();
            }
            OnUpdate?.Invoke();
        }
        private void DirtyControllerPosition()
        {
            // Deferred to the next frame and keyed by the widget's name.
            InputHandler.Instance.CallNextFrameId("WidgetCtrRefresh_" + name, RefreshControllerPlacement);
        }
        /// <summary>
        /// For None, Top, Left, Bottom and the left corners, anchor (1,1) with pivot (0,1) puts the
        /// controller's top-left at the widget's top-right. For the right-hand alignments, anchor
        /// (0,1) with pivot (1,1) puts it outside the widget's top-left instead, away from the
        /// screen edge. The controller is then clamped into the parent.
        /// </summary>
        private void RefreshControllerPlacement()
        {
            if (Controller == null) return;
            Vector2 thisPivot = Vector2.zero;
            Vector2 ctrAnchor = Vector2.zero;
            switch (StickAlignment)
            {
                case CornerAlignment.None:
                case CornerAlignment.Top:
                case CornerAlignment.Left:
                case CornerAlignment.Bottom:
                case CornerAlignment.TopLeft:
                case CornerAlignment.BottomLeft:
                    ctrAnchor = Vector2.one;
                    thisPivot = Vector2.up;
                    break;
                case CornerAlignment.Right:
                case CornerAlignment.TopRight:
                case CornerAlignment.BottomRight:
                    ctrAnchor = Vector2.up;
                    thisPivot = Vector2.one;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            Controller.RectTr.anchorMin = ctrAnchor;
            Controller.RectTr.anchorMax = ctrAnchor;
            Controller.RectTr.pivot = thisPivot;
            Controller.RectTr.anchoredPosition = Vector2.zero;
            Controller.RectTr.KeepInBounds(Parent, false, 0f);
        }

        private void SetHoveredIndication(bool isHovered)
        {
            Controller.SetVisible(isHovered);
            // Grab surfaces are active only when hovered and unlocked.
            GrabbableSurfaces.ForEach(g => g.gameObject.SetActive(!IsLocked & isHovered));
        }

        protected override void OnGrab(PointerEventData eventData)
        {
            // Locked widgets ignore grabs, but a drop is still processed so a drag in progress can
            // end.
            if (!IsLocked)
                Grab();
        }

        protected override void OnDrop(PointerEventData eventData)
        {
            Drop();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            DirtyKeepInBounds();
        }

        // Drag widget from point where we held mouse
        private void Grab()
        {
            // Stores the bottom-left corner relative to the mouse. Drag keeps that offset, so the
            // widget does not jump to the cursor.
            RectBounds bounds = RectTr.GetRectBounds();
            _dragOffset = bounds.LeftBottom - UnityEngine.Input.mousePosition.ToVector2xy();
            transform.SetAsLastSibling();
            _isDragged = true;
            _slideSpeed = 0;
            _slideDirection = Vector3.zero;
            // Clears the docked shape and announces None while the widget is being moved.
            VisualAlignment.Value = CornerAlignment.None;
            OnStick?.Invoke(CornerAlignment.None);
        }

        private void Drop()
        {
            _isDragged = false;
            AutoStick();
            OnWidgetPrefsChanged?.Invoke();
        }

        /// <summary>
        /// pos minus the bottom-left corner is the pivot's offset inside the rect, so adding it
        /// keeps the bottom-left at mouse plus _dragOffset whatever the pivot is. For example,
        /// grabbing at mouse (300,200) with bottom-left (250,180) gives _dragOffset (-50,-20). If
        /// the mouse moves to (400,260), the bottom-left goes to (350,240) plus the snap offset.
        /// </summary>
        public void Drag()
        {
            float snapSpeed = 15 * Time.deltaTime;
            _snapDragOffset = Vector3.Lerp(_snapDragOffset, _validStickAlignment.Vector() * 10, snapSpeed);

            Vector2 pos = RectTr.position.ToVector2xy();
            RectBounds bounds = RectTr.GetRectBounds();
            Vector2 anchoredPositionRelativeToParentBound = pos - bounds.LeftBottom;
            
            RectTr.position = _dragOffset + anchoredPositionRelativeToParentBound + UnityEngine.Input.mousePosition.ToVector2xy() + _snapDragOffset;

            StickyBehaviour();
        }

        /// <summary>
        /// Re-evaluates the surfaces' visibility with the new lock state and reports the change as
        /// a preference change.
        /// </summary>
        private void OnLockedChanged(bool isLocked)
        {
            GrabbableSurfaces.ForEach(g => g.gameObject.SetActive(!isLocked & IsHovered));
            OnWidgetPrefsChanged?.Invoke();
        }

        /// <summary>
        /// Docks if the widget sits in a docking area; otherwise it only clamps into bounds.
        /// </summary>
        public void AutoStick()
        {
            StickyBehaviour(false, true);
        }

        /// <summary>
        /// Checks the four edge midpoints against the parent's docking hover areas and collects the
        /// distinct non-None hits. If nothing is hit, the widget undocks and the highlight hides.
        /// If IsValidCorner accepts the set, its corner alignment wins. Otherwise the last hit in
        /// top, bottom, left, right order decides.
        /// </summary>
        private void StickyBehaviour(bool showVisuals = true, bool autoStick = false)
        {
            RectBounds bounds = RectTr.GetRectBoundsCanvasScaled();
            Vector2 topCenter = new Vector2(bounds.Center.x, bounds.Top);
            Vector2 bottomCenter = new Vector2(bounds.Center.x , bounds.Bottom);
            Vector2 leftCenter = new Vector2(bounds.Left, bounds.Center.y);
            Vector2 rightCenter = new Vector2(bounds.Right, bounds.Center.y);

            Alignment alignment1 = Parent.RectTr().GetDockingHoverAreaCanvasScaled(topCenter);
            Alignment alignment2 = Parent.RectTr().GetDockingHoverAreaCanvasScaled(bottomCenter);
            Alignment alignment3 = Parent.RectTr().GetDockingHoverAreaCanvasScaled(leftCenter);
            Alignment alignment4 = Parent.RectTr().GetDockingHoverAreaCanvasScaled(rightCenter);
            List<Alignment> distinctAlignments = new List<Alignment>();

            _validStickAlignment = CornerAlignment.None;
            foreach (Alignment a in new[] {alignment1, alignment2, alignment3, alignment4})
            {
                if (a == Alignment.None) continue;
                _validStickAlignment = a.GetCornerAlignment();
                bool alignmentExists = false;
                // Linear duplicate check, so each alignment is added to distinctAlignments once.
                foreach (Alignment valid in distinctAlignments)
                {
                    if (valid != a) continue;
                    alignmentExists = true;
                    break;
                }

                if (!alignmentExists) distinctAlignments.Add(a);
            }

            _stickyValid = _validStickAlignment != CornerAlignment.None;
            if (!_stickyValid)
            {
                UnStick();
                DockHighlight.SetHighlightActive(false);
                return;
            }

            bool isCornerSticky = distinctAlignments.ToArray().IsValidCorner();
            if (isCornerSticky)
                _validStickAlignment = distinctAlignments.ToArray().GetCornerAlignment();
            
            DockHighlight.SetParent(Parent);
            DockHighlight.SetWidgetHighlight(_validStickAlignment);

            // During a drag, autoStick is false, so only the highlight updates; the actual docking
            // happens on drop or while sliding.
            if (autoStick && _stickyValid)
                StickTo(_validStickAlignment);
            else
                KeepInBounds();
        }
  
        private void SetBackgroundShape(CornerAlignment alignment)
        {
            if (!_isInited) return;
            if (!MatchAlignmentBg) return;
            UserInterfaceElements uiElements = ApplicationSettings.Theme.UiStyle.UiElements;
            // While dragging, the plain button fill is used; otherwise the sprite matching the
            // opposite side of the dock alignment.
            MatchAlignmentBg.sprite = _isDragged
                ? uiElements.ButtonFill
                : uiElements.GetSpriteFromAlignment(alignment.Opposite());
        }

        /// <summary>
        /// Forces a layout rebuild next frame and then clamps, since the rebuilt size can push the
        /// widget out of bounds.
        /// </summary>
        private void DirtyLayout()
        {
            InputHandler.Instance.CallNextFrameId($"BuildLayout_{_dirtyId}", () =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
                KeepInBounds();
            });
        }

        public void StickToOnFrameEnd(CornerAlignment alignment, bool stopRecursive = false)
        {
            // An inactive widget is docked immediately; an active one next frame, under a
            // per-instance key.
            if (!gameObject.activeInHierarchy)
            {
                StickTo(alignment, stopRecursive);
                return;
            }
            InputHandler.Instance.CallNextFrameId($"StickTo_{_dirtyId}", () => StickTo(alignment, stopRecursive));
        }
        /// <summary>
        /// Moves the widget's world position to the screen edge or corner on the docked axes, and
        /// sets a pivot on that same side. For example, Right uses pivot (1,0.5) at x =
        /// Screen.width with y kept. None undocks and returns early, so IsSticked and OnStick are
        /// not touched. stopRecursive suppresses OnStick, so an OnStick handler can call StickTo
        /// again without re-raising it.
        /// </summary>
        public void StickTo(CornerAlignment alignment, bool stopRecursive = false)
        {
            _slideSpeed = 0;
            _slideDirection = Vector3.zero;
            StickAlignment = alignment;
            VisualAlignment.Value = alignment;

            Vector2 pivot = Vector2.one * 0.5f;
            switch (alignment)
            {
                case CornerAlignment.None:
                    UnStick();
                    return;
                case CornerAlignment.Top:
                    pivot.y = 1;
                    RectTr.position = new Vector2(RectTr.position.x, Screen.height);
                    break;
                case CornerAlignment.Bottom:
                    pivot.y = 0;
                    RectTr.position = new Vector2(RectTr.position.x, 0);
                    break;
                case CornerAlignment.Left:
                    pivot.x = 0;
                    RectTr.position = new Vector2(0, RectTr.position.y);
                    break;
                case CornerAlignment.Right:
                    pivot.x = 1;
                    RectTr.position = new Vector2(Screen.width, RectTr.position.y);
                    break;
                case CornerAlignment.TopLeft:
                    pivot = Vector2.up;
                    RectTr.position = new Vector3(0, Screen.height);
                    break;
                case CornerAlignment.TopRight:
                    pivot = Vector2.one;
                    RectTr.position = new Vector3(Screen.width, Screen.height);
                    break;
                case CornerAlignment.BottomLeft:
                    pivot = Vector2.zero;
                    RectTr.position = Vector3.zero;
                    break;
                case CornerAlignment.BottomRight:
                    pivot = Vector2.right;
                    RectTr.position = new Vector3(Screen.width, 0);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
            }

            IsSticked = true;
            _stickyValid = false;

            if (!stopRecursive)
                OnStick?.Invoke(alignment);

            // After the pivot change, the widget is clamped into the parent and re-anchored to its
            // new spot, and the controller is repositioned.
            KeepInBounds();
            RectTr.SetPivot(pivot);
            ResetAnchors();
            DirtyControllerPosition();
            DockHighlight.SetHighlightActive(false);
        }

        /// <summary>
        /// Restores the preferred pivot (centre by default) and moves the controller back to its
        /// undocked placement.
        /// </summary>
        private void UnStick()
        {
            IsSticked = false;
            RectTr.SetPivot(PreferredPivot);
            OnUnstick?.Invoke();
            DirtyControllerPosition();
        }

        /// <summary>
        /// Null prefs are ignored. The restored anchor position is docked again if it lands in a
        /// docking area.
        /// </summary>
        public void SetProperties(IWidgetPrefs prefs)
        {
            if (prefs == null) return;
            SetOpen(prefs.Open);
            Controller.SetLocked(prefs.Locked, true);
            SetAnchorBasedPosition(prefs.Position);
            AutoStick();
        }

        // Pop (move to last sibling)
        public void Open()
        {
            SetOpen(true);
        }

        // Close
        public void Close()
        {
            SetOpen(false);
        }

        /// <summary>
        /// Bounds and preference listeners run before the open or close branch. Opening brings the
        /// widget to the front, shows the fader and raises OnOpen, which schedules a bounds check
        /// and a controller refresh. Closing raises OnClose, which deactivates the controller.
        /// </summary>
        public void SetOpen(bool open)
        {
            if (!ClosingTarget)
                Fader.SetVisible(open);

            KeepInBounds();
            OnWidgetPrefsChanged?.Invoke();
            OnOpenUpdated?.Invoke(open);
            if (open)
            {
                Focus();
                Fader.Show();
                OnOpen?.Invoke();
            }
            else
            {
                if (ClosingTarget && base.gameObject.activeInHierarchy)
                {
                    Fader.HideImmediate();
                    MainCanvas.WhereDidItGo.SetIndicatorDefaultShape(RectTr,
                        MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets"));
                }

                OnClose?.Invoke();
            }
        }

        public void Focus()
        {
            // As the last sibling, the widget draws above its siblings.
            RectTr.SetAsLastSibling();
        }

        // on click, widget pops to super high index
        public void OnPointerDown(PointerEventData eventData)
        {
            Focus();
        }

        /// <summary>
        /// Skipped when the widget is inactive or paused. KeepInBounds and SetAnchorBasedPosition
        /// set the pause until the next frame, so the resize events caused by their own changes do
        /// not schedule another pass.
        /// </summary>
        public void DirtyKeepInBounds()
        {
            if (!isActiveAndEnabled) return;
            if (_pauseDirtyKeepInBounds) return;
            InputHandler.Instance.CallNextFrameId($"Widget_{name}_KeepInBounds", KeepInBounds);
        }

        private RectTransformDimensionChangeWatcher _subscribedParent;
        private bool _pauseDirtyKeepInBounds;

        private void KeepInBounds()
        {
            _pauseDirtyKeepInBounds = true;
            // Clamps into the parent and then re-anchors, so the anchor fraction matches the
            // clamped spot.
            RectTr.KeepInBounds(Parent, true, 0f);
            ResetAnchors();
            RefreshControllerPlacement();
            InputHandler.Instance.CallNextFrameId($"Widget_{name}reset_pauseDirtyKeepInBounds",
                () => _pauseDirtyKeepInBounds = false);
        }
        /// <summary>
        /// Same steps as KeepInBounds, without setting the pause flag.
        /// </summary>
        private void KeepInBoundsAndResetAnchors()
        {
            RectTr.KeepInBounds(Parent, true, 0f);
            ResetAnchors();
            RefreshControllerPlacement();
        }
        
        /// <summary>
        /// Turns the current position into an anchor point and re-applies it with zero offset. The
        /// widget then keeps its relative place when the parent resizes.
        /// </summary>
        private void ResetAnchors()
        {
            SetAnchorBasedPosition(GetAnchorsFromPosition());
        }
        
        public virtual WidgetPrefs GetDefaultPrefs()
        {
            return new WidgetPrefs(false, false, GetAnchorsFromPosition());
        }
        
        public WidgetPrefs GetCurrentPrefs()
        {
            return new WidgetPrefs(IsOpen, Controller.IsLocked, GetAnchorsFromPosition());
        }

        public void SetAnchorBasedPosition(Vector2 anchor)
        {
            _pauseDirtyKeepInBounds = true;
            // Anchors are clamped into the parent; for example, (1.2,-0.1) becomes (1,0). With a
            // zero anchoredPosition, the pivot sits exactly on that anchor.
            anchor = new Vector2(Mathf.Clamp(anchor.x, 0f, 1f), Mathf.Clamp(anchor.y, 0f, 1f));
            RectTr.anchorMin = anchor;
            RectTr.anchorMax = anchor;
            RectTr.anchoredPosition = Vector2.zero;
            InputHandler.Instance.CallNextFrameId("Widget_" + name + "reset_pauseDirtyKeepInBounds",
                () => _pauseDirtyKeepInBounds = false);
        }

        /// <summary>
        /// Anchor plus anchored offset divided by parent size. For example, anchor (0.5,0.5),
        /// offset (100,-50) and a 1000×500 parent give (0.6,0.4).
        /// </summary>
        protected Vector2 GetAnchorsFromPosition()
        {
            Vector2 parentSize = Parent.rect.size;
            Vector2 parentBl = RectTr.anchorMin;
            Vector2 parentRelativePos = RectTr.anchoredPosition;

            RectTr.GetLocalPosition(RectTr.position);

            float xAnchor = 0;
            float yAnchor = 0;

            xAnchor = parentBl.x + parentRelativePos.x / parentSize.x;
            yAnchor = parentBl.y + parentRelativePos.y / parentSize.y;

            return new Vector2(xAnchor, yAnchor);
        }
        /// <summary>
        /// None rounds all four BoxRadius arguments with radius. Edge alignments keep radius on two
        /// of the four arguments and corner alignments on one, with 1 on the rest.
        /// </summary>
        public static RoundedRect.BoxRadius GetBoxRadius(CornerAlignment alignment, float radius = 8)
        {
            float noRadius = 1;
            switch (alignment)
            {
                case CornerAlignment.None:
                    return new RoundedRect.BoxRadius(radius);
                case CornerAlignment.Top:
                    return new RoundedRect.BoxRadius(noRadius, noRadius, radius, radius);
                case CornerAlignment.Left:
                    return new RoundedRect.BoxRadius(noRadius, radius, noRadius, radius);
                case CornerAlignment.Right:
                    return new RoundedRect.BoxRadius(radius, noRadius, radius, noRadius);
                case CornerAlignment.Bottom:
                    return new RoundedRect.BoxRadius(radius, radius, noRadius, noRadius);
                case CornerAlignment.TopLeft:
                    return new RoundedRect.BoxRadius(noRadius, noRadius, noRadius, radius);
                case CornerAlignment.TopRight:
                    return new RoundedRect.BoxRadius(noRadius, noRadius, radius, noRadius);
                case CornerAlignment.BottomLeft:
                    return new RoundedRect.BoxRadius(noRadius, radius, noRadius, noRadius);
                case CornerAlignment.BottomRight:
                    return new RoundedRect.BoxRadius(radius, noRadius, noRadius, noRadius);
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
            }
        }

        public void Resize(Vector2 newSize, bool tween = true)
        {
            Resize(newSize, RectTr.pivot, tween);
        }

        /// <summary>
        /// The pivot is set first, so the widget grows away from that point. Each tween update
        /// rebuilds the layout and clamps, and a zero duration applies the size at once.
        /// </summary>
        public void Resize(Vector2 newSize, Vector2 pivot, bool tween = true)
        {
            RectTr.SetPivot(pivot);
            RectTr.DOSizeDelta(newSize, tween ? .2f : 0).OnUpdate(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
                KeepInBounds();
            });
        }
        

        /// <summary>
        /// Recenters the controller of every widget that has run InitBase and not been destroyed.
        /// </summary>
        public static void ResetControllers()
        {
            OnResetControllers?.Invoke();
        }
        
        public void SetParent(RectTransform parent)
        {
            RectTr.SetParent(parent);
            _parent = parent;
        }
        
        [UsedImplicitlyAttribute]
        private void OnDestroy()
        {
            OnDestroying?.Invoke();
            MainCanvas mainCanvas = AppManagers.UiManager.Instance?.Canvases.MainCanvas;
            if (!mainCanvas) return;
            mainCanvas.OnScreenResize -= DirtyKeepInBounds;    
            mainCanvas.UiEmptySpace.OnResized -= DirtyKeepInBounds;
        }
        #endregion
    }
}
