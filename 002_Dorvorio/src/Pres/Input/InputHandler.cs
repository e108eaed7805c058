/*
 * Reads pointer, keyboard and scroll input each frame and turns it into shared application state:
 * where the pointer is (outside the window, over UI, over the map), which clickable object is
 * under it, and whether input is idle, panning the camera or editing with a tool. Update first
 * runs UpdateStates to classify the pointer and handle presses and releases, then hover detection,
 * then the handler for the current State, then long-press, double-click and release bookkeeping.
 * LateUpdate runs afterwards and records the previous mouse position and modifier keys for the
 * next frame. Most state is static and published through watchables and Action fields. The class
 * also hosts click-outside overlays, one-shot pointer callbacks, deferred and timed calls keyed by
 * string, and cursor sprite selection, which is batched through the keyed next-frame queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Dorvorio.Startup;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Undoables;

namespace Dorvorio.Pres.Input
{
    public class InputHandler : AbstractManager
    {
        /// <summary>
        /// Invoked as the last step of Update, after all input for the frame has been processed.
        /// </summary>
        public static Action OnUpdate;
        /// <summary>
        /// Invoked at the end of LateUpdate, after PreviousMousePosition and the modifier
        /// watchables are updated.
        /// </summary>
        public static Action OnLateUpdate;

        /// <summary>
        /// Raised from UpdateStates on a left press or release, and only while the pointer is
        /// inside the window. On touch platforms Init also hooks OnPointerUp to cancel the
        /// long-press countdown.
        /// </summary>
        public static Action OnPointerDown;
        public static Action OnPointerUp;

        /// <summary>
        /// Set on a left press and cleared on a left release, both only while the pointer is inside
        /// the window.
        /// </summary>
        public static bool PointerIsDown;

        /// <summary>
        /// Holds the hovered items that are MapObjects, in the order GetHovered produced them,
        /// topmost first.
        /// </summary>
        public static IEnumerable<MapObject> MapObjectHoverStack => _mapObjectHoverStack;
        public static Action<IEnumerable<MapObject>> OnMapObjectHoverStackChanged;
        /// <summary>
        /// Both are raised from SetTopHovered, and only when the old or new top hover is a
        /// MapObject.
        /// </summary>
        public static Action<MapObject> TopMapObjectHoverEnter;
        public static Action<MapObject> TopMapObjectHoverExit;
        /// <summary>
        /// Null whenever the top hover is not a MapObject, including when nothing is hovered.
        /// </summary>
        public static MapObject TopHoveredMapObject;
        /// <summary>
        /// Raised on a left press over UI when the EventSystem's currently selected object carries
        /// a Selectable.
        /// </summary>
        public static Action OnAnySelectableUiClicked;
        /// <summary>
        /// Raised on a left press over the map, after WorldPositionGeoOnClick has been recorded.
        /// </summary>
        public static Action OnMapClick;

        /// <summary>
        /// Set true on every left press and while the pointer moves; HideTimer sets it false one
        /// second after the pointer stops moving.
        /// </summary>
        public readonly BoolWatchable MouseMoveGraphicsVisible = new BoolWatchable();

        /// <summary>
        /// Reused for every EventSystem raycast so the per-frame UI check does not allocate a new
        /// list; it is cleared before each use.
        /// </summary>
        private readonly List<RaycastResult> _raycastResultsCache = new List<RaycastResult>();
        /// <summary>
        /// Scratch list used only inside UpdateHoverObjects and emptied again once the hover stack
        /// has been replaced.
        /// </summary>
        private readonly List<MapObject> _mapObjectCache = new List<MapObject>();
        /// <summary>
        /// One-shot callbacks: each list is emptied when the next matching pointer event inside the
        /// window is handled.
        /// </summary>
        private readonly List<Action> _onReleaseActions = new List<Action>();
        private readonly List<Action> _onDownActions = new List<Action>();

        private static readonly WatchableList<MapObject> _mapObjectHoverStack = new WatchableList<MapObject>();

        /// <summary>
        /// Idle lets inertia keep the map gliding, Camera is active while a left drag pans the map,
        /// and ToolEdit while an editable or a tool is active.
        /// </summary>
        public static readonly SWatchable<State> InputState = new SWatchable<State>();

        /// <summary>
        /// Becomes true on a left or middle press over the map. A release of one button clears it
        /// only if the other button is not still held.
        /// </summary>
        public static readonly BoolWatchable DraggingMap = new BoolWatchable();
        public static readonly BoolWatchable CtrlIsPressed = new BoolWatchable();
        public static readonly BoolWatchable ShiftIsPressed = new BoolWatchable();

        public static readonly BoolWatchable IsScrolling = new BoolWatchable();

        /// <summary>
        /// Holds the requested cursor. Changes are not applied at once: they schedule
        /// RefreshCursorSprite through the keyed next-frame queue.
        /// </summary>
        private static readonly SWatchable<MouseSprite> _wMouseSprite = new SWatchable<MouseSprite>(MouseSprite.Idle);

        private static InputHandler _instance;
        /// <summary>
        /// Created lazily by the Input property. Update's double-click check reads this field
        /// directly, which relies on earlier lines of Update having touched Input first.
        /// </summary>
        private static OEInput _input;

        /// <summary>
        /// Built in Init. ExitPan starts it, SetToCameraState stops it, and UpdateIdle applies its
        /// velocity as map panning.
        /// </summary>
        private Inertia _inertia;

        /// <summary>
        /// The pointer space at the moment of the last left press. The release handler uses it so
        /// that only clicks that began over the map clear the selection.
        /// </summary>
        private Space _mouseSpaceOnPress;
        /// <summary>
        /// Top hover at the previous left release. A double-click only counts when the same object
        /// is still on top.
        /// </summary>
        private IClickable _previousObjectOnRelease;

        /// <summary>
        /// Distance in screen pixels; a movement of this much or less counts as no movement.
        /// Example: press at (100,100) and pointer now at (101,101) gives about 1.41, a non-drag;
        /// at (102,102) it gives about 2.83, a drag.
        /// </summary>
        private const float DragThreshold = 2f;

        public Action OnScrollWheel;
        /// <summary>
        /// Invoked when Escape is released. UpdateEdit separately reacts to the Escape press by
        /// finishing the edit.
        /// </summary>
        public Action OnCancel;
        public Action OnEnter;

        /// <summary>
        /// Long press duration in seconds. While _longPressTimer is above zero a countdown is
        /// running; it is only ever started on touch platforms.
        /// </summary>
        private const float LongPressDuration = .75f;
        private float _longPressTimer;

        public Action OnLongPress;

        /// <summary>
        /// Stores the last seen IsNonMove value, not IsNonDrag, so that Update can detect when the
        /// pointer starts or stops moving.
        /// </summary>
        private bool _isNonDrag;

        /// <summary>
        /// Handle to the running HideTimer coroutine so that it can be stopped and restarted.
        /// </summary>
        private Coroutine _hideMouseMoveGraphicsTimer;

        /// <summary>
        /// True while CallActionsNextFrame is running queued actions; during that time every
        /// CallNextFrameId call starts its own coroutine.
        /// </summary>
        private bool _triggeringNextFrame;

        #region properties

        /// <summary>
        /// Set at the end of Init. Update and LateUpdate do nothing until then.
        /// </summary>
        public static bool IsInited { get; private set; }

        public static InputHandler Instance => GetInstance(ref _instance);

        public static OEInput Input => _input ??= new OEInput();

        /// <summary>
        /// Reset to null by ClearHovered whenever the pointer enters UI or leaves the window, and
        /// when the hovered object raises OnDestroying.
        /// </summary>
        public static IClickable TopHoverObject { get; private set; }
        /// <summary>
        /// Set by SetToEdit and cleared by FinishEdit.
        /// </summary>
        public static IEditable EditingObject { get; private set; }

        /// <summary>
        /// Set once in Init. Platforms that Init does not list keep the default, KeyboardAndMouse,
        /// the first enum member.
        /// </summary>
        public static PlatformType CurrentPlatformType { get; private set; }

        /// <summary>
        /// Recomputed by UpdateStates every frame. Before the first update it is OutsideWindow, the
        /// first enum member.
        /// </summary>
        public static Space MouseSpace { get; private set; }
        public static bool IsOverMap => MouseSpace == Space.OverMap;
        public static bool IsOverUi => MouseSpace == Space.OverUi;

        /// <summary>
        /// Written in LateUpdate, so during Update it holds the pointer position of the previous
        /// frame.
        /// </summary>
        public static Vector2 PreviousMousePosition { get; private set; }
        /// <summary>
        /// Projected through the map each time it is read, so it uses the current camera rather
        /// than the camera of the previous frame.
        /// </summary>
        public static Vector3 PreviousWorldPosition => MapManager.Instance.ScreenRayToWorldPosition(PreviousMousePosition);

        public static Vector2 MousePosition => Input.MousePosition;
        public static Vector2 MousePositionOnPress { get; private set; }
        public static Vector2 MousePositionOnRelease { get; private set; }

        public static Vector3 WorldPositionGeo => MapManager.Instance.ScreenRayToWorldPosition(MousePosition);
        public static Vector3 WorldPositionGeoOnClick { get; private set; }
        public static Vector3 WorldPositionGeoOnRelease { get; private set; }

        public static Vector2d MousePositionLatLong => MapManager.Instance.WorldToGeoPosition(WorldPositionGeo);

        /// <summary>
        /// Previous minus current, so the result points against the motion. Example: previous
        /// (10,10) and current (15,10) gives (-5,0). MouseDragDelta uses the press position in the
        /// same way.
        /// </summary>
        public static Vector2 MouseMoveDelta => PreviousMousePosition - MousePosition;
        public static Vector2 MouseDragDelta => MousePositionOnPress - MousePosition;
        /// <summary>
        /// The Vector2 values are widened to Vector3 with z = 0, so this is the plain 2D screen
        /// distance.
        /// </summary>
        public static float MouseMoveDistance => Vector3.Distance(PreviousMousePosition, MousePosition);

        public static float MouseDragDistance => Vector3.Distance(MousePositionOnPress, MousePosition);

        /// <summary>
        /// IsNonMove compares against the previous frame, IsNonDrag against the position at the
        /// last left press.
        /// </summary>
        public static bool IsNonMove => MouseMoveDistance <= DragThreshold;
        public static bool IsNonDrag => MouseDragDistance <= DragThreshold;

        public static bool ShiftIsJustPressed => Input.ShiftLeft.IsJustPressed || Input.ShiftRight.IsJustPressed;

        #endregion

        protected override void Init()
        {
            // Inertia used for the glide after a pan ends.
            _inertia = new Inertia(50f, 2f);

            // Classifies the running platform; touch changes long-press handling.
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.LinuxEditor:
                case RuntimePlatform.WebGLPlayer:
                case RuntimePlatform.LinuxPlayer:
                    CurrentPlatformType = PlatformType.KeyboardAndMouse;
                    break;
                case RuntimePlatform.Android:
                case RuntimePlatform.IPhonePlayer:
                    CurrentPlatformType = PlatformType.TouchScreen;
                    break;
            }

            // Only touch input cancels a running long-press countdown on release; on other
            // platforms the countdown never starts.
            if (CurrentPlatformType == PlatformType.TouchScreen)
                OnPointerUp += CancelLongPressCountdown;

            // A long press opens the same hovered-object list as a right click.
            OnLongPress += OnRightClickOrLongPress;

            // Deferred until the scene has initialized, because it uses ToolsManager.Instance. The
            // hover stack handler is assigned with =, so it replaces any earlier handler.
            SceneInitBase.CallOnInitialized(() =>
            {
                _mapObjectHoverStack.OnValueChanged = HoveredMapObjectsChanged;

                ToolsManager.Instance.OnToolEnded += SetToIdleState;
            });

            // Both cursor changes and theme changes only mark the cursor dirty; the keyed queue
            // merges several changes in one frame into one Cursor.SetCursor call.
            _wMouseSprite.OnValueChanged += DirtyCursorSprite;

            ApplicationSettings.OnSetTheme += theme => DirtyCursorSprite();

            // Applies the starting cursor for the current theme.
            DirtyCursorSprite();

            IsInited = true;
        }

        public void Update()
        {
            // Input is ignored until both the scene and this manager have finished initializing.
            if (!SceneInitBase.InitializationFinished)
                return;

            if (!IsInited)
                return;

            if (Input.Escape.IsJustReleased)
                OnCancel?.Invoke();

            if (Input.Enter.IsJustPressed)
                OnEnter?.Invoke();

            // Must run first: it sets MouseSpace, the press positions and InputState, which the
            // hover update and the state handlers below read.
            UpdateStates();

            // Hover is only recomputed over the map; entering UI or leaving the window already
            // cleared it.
            if (MouseSpace == Space.OverMap)
                UpdateHoverObjects();

            switch (InputState.Value)
            {
                case State.Idle:
                    UpdateIdle();
                    break;
                case State.Camera:
                    UpdateCamera();
                    break;
                case State.ToolEdit:
                    UpdateEdit();
                    break;
            }

            // Counts down by frame time. The countdown is cancelled once the pointer has moved
            // past DragThreshold since the press, and fires when it reaches zero. At 60 fps, 0.75
            // s is about 45 frames.
            if (_longPressTimer > 0f)
            {
                _longPressTimer -= Time.deltaTime;

                if (!IsNonDrag)
                    CancelLongPressCountdown();

                else if (_longPressTimer <= 0f)
                    OnLongPressActivated();
            }

            // Runs before the release block below updates _previousObjectOnRelease, so it compares
            // against the object from the previous release. The pointer must not have moved this
            // frame.
            if (_input.MouseLeft.IsJustDoubleClicked)
            {
                if (IsNonMove)
                {
                    if (_previousObjectOnRelease == TopHoverObject)
                    {
                        TopHoverObject?.DoubleClick();
                    }
                }
            }

            if (Input.MouseLeft.IsJustReleased)
            {
                // The map drag continues while the middle button is still held.
                if (!Input.MouseMiddle.IsPressed)
                    DraggingMap.Value = false;

                // A plain click on empty map clears the selection: pressed and released over the
                // map within DragThreshold, no Ctrl, and nothing hovered. CtrlIsPressed is
                // refreshed in LateUpdate, so here it holds the previous frame's state.
                if (SelectionManager.IsInitialized
                    && !CtrlIsPressed
                    && _mouseSpaceOnPress == Space.OverMap
                    && IsNonDrag 
                    && IsOverMap 
                    && TopHoverObject == null)
                {
                    SelectionManager.Instance.ClearSelection();
                }

                UiPanel.DropDraggedPanel();

                // Remembered for the double-click check on a later frame.
                _previousObjectOnRelease = TopHoverObject;
            }

            if (Input.MouseMiddle.IsJustReleased && !Input.MouseLeft.IsPressed)
                DraggingMap.Value = false;

            // Ticked from here once per frame.
            BoundingBoxFactory.Instance.Tick(1);

            // Acts only on changes: when the pointer stops moving the one-second hide timer
            // starts, and when it moves again the timer stops and the graphics are shown.
            if (IsNonMove != _isNonDrag)
            {
                _isNonDrag = IsNonMove;

                if (_isNonDrag)
                    StartHideTimer();

                else
                    StopHideTimer();
            }

            // A press shows the move graphics again and restarts the hide timer. MouseSpace is
            // read here after UpdateStates has updated it for this frame.
            if (Input.MouseLeft.IsJustPressed)
            {
                MouseMoveGraphicsVisible.Value = true;
                StartHideTimer();

                _mouseSpaceOnPress = MouseSpace;
            }

            // Sets the default cursor every frame. The refresh reads the value at the end of the
            // frame, so a cursor set later in the frame, for example by an OnUpdate subscriber,
            // wins.
            SetCursor(_mapObjectHoverStack.Count > 0 ? MouseSprite.RightClick : MouseSprite.Idle);

            if (Input.MouseRight.IsJustPressed)
                OnRightClickOrLongPress();

            OnUpdate?.Invoke();
        }

        private void StartHideTimer()
        {
            // Restarts rather than stacks the timer. StartCoroutine cannot run on an inactive
            // behaviour, which the isActiveAndEnabled check prevents.
            StopHideTimer();
            if (isActiveAndEnabled)
                _hideMouseMoveGraphicsTimer = StartCoroutine(HideTimer());
        }

        private void StopHideTimer()
        {
            // Stopping the timer always leaves the graphics visible.
            MouseMoveGraphicsVisible.Value = true;
            if (_hideMouseMoveGraphicsTimer != null) StopCoroutine(_hideMouseMoveGraphicsTimer);
        }

        private IEnumerator HideTimer()
        {
            yield return new WaitForSeconds(1f);
            MouseMoveGraphicsVisible.Value = false;
        }

        /// <summary>
        /// Runs after every Update, so the position stored here becomes the previous position for
        /// the next frame.
        /// </summary>
        [UsedImplicitly]
        private void LateUpdate()
        {
            if (!IsInited)
                return;

            // The tiny threshold treats float noise in the scroll value as no scrolling.
            IsScrolling.Value = Math.Abs(Input.ScrollValue) > 0.000001f;
            if (IsScrolling)
                OnScrollWheel?.Invoke();

            PreviousMousePosition = MousePosition;

            // Updated here, after Update, so readers inside Update see the modifier state of the
            // previous frame.
            CtrlIsPressed.Value = Input.CtrlLeft.IsPressed || Input.CtrlRight.IsPressed;
            ShiftIsPressed.Value = Input.ShiftLeft.IsPressed || Input.ShiftRight.IsPressed;

            OnLateUpdate?.Invoke();
        }

        /// <summary>
        /// Ignored when the editable is already being edited or refuses via CanSetToEdit. Passing
        /// null ends the current edit but still sets ToolEdit; startEditCall only runs for a
        /// non-null editable, after EditStart.
        /// </summary>
        public void SetToEdit(IEditable editable, Action startEditCall = null)
        {
            if (EditingObject == editable || editable != null && !editable.CanSetToEdit())
                return;

            if (EditingObject != null)
                EditingObject.EditEnd();

            EditingObject = editable;

            if (EditingObject != null)
            {
                EditingObject.EditStart();
                startEditCall?.Invoke();
            }

            InputState.Value = State.ToolEdit;
        }

        /// <summary>
        /// Ends the edit, returns to Idle and then finishes the tool. The ToolsManager OnToolEnded
        /// handler hooked in Init may set Idle again.
        /// </summary>
        public void FinishEdit()
        {
            if (EditingObject != null)
                EditingObject.EditEnd();

            EditingObject = null;
            InputState.Value = State.Idle;

            ToolsManager.Instance.FinishTool();
        }

        private void UpdateStates()
        {
            // Pointer inside the window: decide whether it is over UI or the map, then handle
            // presses and releases.
            if (IsMouseInsideWindow())
            {
                if (IsPointerOverUiObject())
                {
                    OnUiEnter();

                    if (Input.MouseLeft.IsJustPressed)
                    {
                        var selectedObject = EventSystem.current.currentSelectedGameObject;

                        if (selectedObject && selectedObject.GetComponent<Selectable>())
                            OnAnySelectableUiClicked?.Invoke();
                    }
                }

                else
                    OnMapEnter();

                // Keeps InputState in step with ToolsManager: an active tool edit always forces
                // ToolEdit.
                if (InputState != State.ToolEdit
                    && ToolsManager.Instance.EditingIsActive)
                    InputState.Value = State.ToolEdit;

                if (Input.MouseLeft.IsJustPressed)
                {
                    MousePositionOnPress = MousePosition;

                    // The geographic point under the press is the anchor that UpdateCamera pans
                    // against.
                    if (MouseSpace == Space.OverMap)
                    {
                        WorldPositionGeoOnClick = WorldPositionGeo;
                        OnMapClick?.Invoke();

                        DraggingMap.Value = true;

                        // While a tool is editing, presses do not pan, long-press or click. On
                        // this press frame MousePositionOnPress equals MousePosition, so IsNonDrag
                        // holds and Click fires on press rather than on release.
                        if (InputState != State.ToolEdit)
                        {
                            SetToCameraState();

                            StartLongPressCountdown();

                            if (IsNonDrag)
                                TopHoverObject?.Click();

                        }
                    }

                    // Runs for presses over UI as well as over the map.
                    PointerIsDown = true;
                    OnPointerDown?.Invoke();
                    PointerPressed();

                    if (HasClickOutside)
                    {
                        // Iterates a copy because DeactivateClickOutside can remove entries.
                        // Active overlays that the press does not hit are asked to close.
                        foreach (var rect in _clickOutsides.Keys.Where(r => r != null).ToArray())
                        {
                            if (rect.gameObject?.activeInHierarchy == true && !rect.Intersects(MousePosition))
                                DeactivateClickOutside(rect);
                        }
                    }
                }

                if (Input.MouseLeft.IsJustReleased)
                {
                    MousePositionOnRelease = MousePosition;
                    PointerIsDown = false;
                    OnPointerUp?.Invoke();
                    PointerReleased();
                }

                // A middle press over the map also starts a map drag, with no state change.
                if (Input.MouseMiddle.IsJustPressed && MouseSpace == Space.OverMap)
                    DraggingMap.Value = true;
            }
            else
                OnExitWindow();
        }

        private void StartLongPressCountdown()
        {
            if (CurrentPlatformType != PlatformType.TouchScreen)
                return;

            _longPressTimer = LongPressDuration;
        }

        private void CancelLongPressCountdown()
        {
            if (CurrentPlatformType != PlatformType.TouchScreen)
                return;

            _longPressTimer = 0f;
        }

        /// <summary>
        /// Raises OnLongPress first, which Init hooks to open the hover list, then tells the
        /// hovered object.
        /// </summary>
        private void OnLongPressActivated()
        {
            if (CurrentPlatformType != PlatformType.TouchScreen)
                return;

            OnLongPress?.Invoke();

            TopHoverObject?.LongPress();
        }

        /// <summary>
        /// Bounds are inclusive. On a screen 1920 pixels wide, x = 1920 counts as inside and x = -1
        /// as outside.
        /// </summary>
        private bool IsMouseInsideWindow() => MousePosition.x >= 0f && MousePosition.x <= Screen.width && MousePosition.y >= 0f && MousePosition.y <= Screen.height;

        /// <summary>
        /// Only the topmost raycast hit is checked. It counts as UI when it has an enabled
        /// Selectable or EventTrigger, or when it or an ancestor has a NonUiElement whose IsActive
        /// is true; other graphics let the pointer fall through to the map. During a camera switch
        /// transition the result is false.
        /// </summary>
        private bool IsPointerOverUiObject()
        {
            var currentEventSystem = GetInteractableObjectsUnderPointer();

            if (currentEventSystem == null)
                return false;

            var gameObjectUnderMouse = currentEventSystem.FirstOrDefault();

            if (!gameObjectUnderMouse)
                return false;

            var uiIsActive = (gameObjectUnderMouse.GetComponent<Selectable>()?.enabled ?? false)
                || (gameObjectUnderMouse.GetComponent<EventTrigger>()?.enabled ?? false);

            var hasActiveParent = gameObjectUnderMouse.GetComponentsInParent<NonUiElement>().Any(ui => ui.IsActive);

            return uiIsActive || hasActiveParent;
        }

        /// <summary>
        /// Returns null while the camera switch transition runs. Otherwise the results are copied
        /// into a new array, so they do not alias the reused cache.
        /// </summary>
        private IEnumerable<GameObject> GetInteractableObjectsUnderPointer()
        {
            if (CameraManager.Instance.InCameraSwitchTransition)
                return null;

            var pointerData = new PointerEventData(EventSystem.current) { position = MousePosition };

            _raycastResultsCache.Clear();
            EventSystem.current.RaycastAll(pointerData, _raycastResultsCache);

            return _raycastResultsCache.Select(r => r.gameObject).ToArray();
        }

        private static Camera MainCamera => CameraManager.Instance.Camera;

        /// <summary>
        /// Does nothing when no map object is hovered; otherwise opens the list of hovered map
        /// objects at the pointer.
        /// </summary>
        private static void OnRightClickOrLongPress()
        {
            if (_mapObjectHoverStack.Count > 0)
                UiManager.Instance.Canvases.MainCanvas.HoveredMapObjectList.InitList(_mapObjectHoverStack, MousePosition);
        }

        /// <summary>
        /// GetHovered is evaluated once with ToArray. Hover is only sent when the top object
        /// changes, after SetTopHovered has run the exit and enter calls. The MapObject filter
        /// keeps the hover order.
        /// </summary>
        private void UpdateHoverObjects()
        {
            var hovered = GetHovered().ToArray();

            var topHovered = hovered.FirstOrDefault();

            if (TopHoverObject != topHovered)
            {
                SetTopHovered(topHovered);
                TopHoverObject?.Hover();
            }

            void FillMapObjectListCache()
            {
                _mapObjectCache.Clear();

                foreach (var clickable in hovered)
                {
                    if (clickable is not MapObject mapObject)
                        continue;

                    _mapObjectCache.Add(mapObject);
                }

                _mapObjectHoverStack.ReplaceAllWith(_mapObjectCache);
                _mapObjectCache.Clear();
            }
            FillMapObjectListCache();
        }

        /// <summary>
        /// Also hooked to the top object's OnDestroying, so a destroyed object does not stay the
        /// hover target.
        /// </summary>
        private void ClearHovered()
        {
            _mapObjectHoverStack.Clear();
            SetTopHovered(null);
        }

        /// <summary>
        /// Order: exit the old object, notify the MapObject exit, move the OnDestroying hook to the
        /// new object, assign, then enter. With null only the exit half runs.
        /// </summary>
        private void SetTopHovered(IClickable newHovered)
        {
            TopHoverObject?.HoverExit();

            TopHoveredMapObject = null;

            if (TopHoverObject is MapObject oldMapObject)
                TopMapObjectHoverExit?.Invoke(oldMapObject);

            if (TopHoverObject != null)
                TopHoverObject.OnDestroying -= ClearHovered;

            if (newHovered != null)
                newHovered.OnDestroying += ClearHovered;

            TopHoverObject = newHovered;

            if (TopHoverObject == null)
                return;

            TopHoverObject?.HoverEnter();

            if (newHovered is MapObject mapObject)
            {
                TopHoveredMapObject = mapObject;
                TopMapObjectHoverEnter?.Invoke(mapObject);
            }
        }

        /// <summary>
        /// A physics hit on a collider with an IClickable wins on its own. Otherwise content under
        /// the pointer is sorted: layer OrderIndex ascending (0 if missing), then the layer's index
        /// among its parent's children descending (-1 if not found), then CreationOrder descending.
        /// Example: two items in one layer with CreationOrder 3 and 7 give 7 first. Errors are
        /// logged and yield no hover.
        /// </summary>
        private IEnumerable<IClickable> GetHovered()
        {
            try
            {
                if (Physics.Raycast(MainCamera.ScreenPointToRay(MousePosition), out var hit, MainCamera.farClipPlane))
                {
                    var get = hit.collider.GetComponent<IClickable>();
                    if (get != null) return new[] { get };
                }

                return ContentManager.Instance.GetAtPoint(MousePosition)
                    .OrderBy(m => m.Layer?.Parent?.Settings?.OrderIndex ?? 0)
                    .ThenByDescending(m => {
                        if (m.Layer?.Parent?.ChildLayers == null || m.Layer == null) return -1;
                        var parentChildLayers = m.Layer.Parent.ChildLayers;
                        for (int i=0; i<parentChildLayers.Count; i++)
                            if (parentChildLayers[i].ContentId == m.Layer.ContentId)
                                return i;
                        return -1;
                    })
                    .ThenByDescending(static m => m.CreationOrder);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error in GetHovered: {e.Message}");
                return Enumerable.Empty<IClickable>();
            }
        }

        private void HoveredMapObjectsChanged()
        {
            OnMapObjectHoverStackChanged?.Invoke(MapObjectHoverStack);
        }

        /// <summary>
        /// Only the first frame outside the window clears the hover; later frames return early.
        /// </summary>
        private void OnExitWindow()
        {
            if (MouseSpace == Space.OutsideWindow)
                return;

            MouseSpace = Space.OutsideWindow;
            ClearHovered();
        }

        /// <summary>
        /// Does not clear the hover, because Update recomputes it right after over the map.
        /// </summary>
        private void OnMapEnter() => MouseSpace = Space.OverMap;

        private void OnUiEnter()
        {
            if (MouseSpace == Space.OverUi)
                return;

            MouseSpace = Space.OverUi;
            ClearHovered();
        }

        private void SetToIdleState() => InputState.Value = State.Idle;

        /// <summary>
        /// Stops any leftover glide so it does not add to the new drag.
        /// </summary>
        private void SetToCameraState()
        {
            _inertia.Stop();
            InputState.Value = State.Camera;
        }

        /// <summary>
        /// Each idle frame pans by the current inertia velocity, then advances the inertia.
        /// </summary>
        private void UpdateIdle()
        {
            if (CameraManager.IsInitialized)
                CameraManager.Instance.MapCamera.PanMap(_inertia.WorldVelocity);

            _inertia.Update();
        }

        /// <summary>
        /// While held, the map pans by the offset between the point grabbed at press and the point
        /// now under the pointer, which keeps the grabbed point under the cursor. A release ends
        /// the pan.
        /// </summary>
        private void UpdateCamera()
        {
            if (Input.MouseLeft.IsJustReleased)
            {
                ExitPan();
                return;
            }

            if (Input.MouseLeft.IsPressed)
            {
                var delta = WorldPositionGeoOnClick - WorldPositionGeo;
                CameraManager.Instance.MapCamera.PanMap(delta);
            }
        }

        private void ExitPan()
        {
            SetToIdleState();
            // The glide starts from the last frame's pointer motion, current position against
            // previous position.
            _inertia.Start(MousePosition, PreviousMousePosition);
            WorldPositionGeoOnRelease = WorldPositionGeo;
        }

        private void UpdateSelect()
        {
        }

        /// <summary>
        /// Forwards each frame to the editable. An Escape press ends the edit.
        /// </summary>
        private void UpdateEdit()
        {
            EditingObject?.EditUpdate();

            if (Input.Escape.IsJustPressed)
                FinishEdit();
        }

        /// <summary>
        /// Snapshot and clear before invoking, so a callback can subscribe for the following
        /// release without running now.
        /// </summary>
        private void PointerReleased()
        {
            var releaseActions = _onReleaseActions.ToArray();
            _onReleaseActions.Clear();
            foreach (var action in releaseActions)
                action();
        }

        /// <summary>
        /// Iterates the live list, so callbacks here must not call SubscribeNextPointerDown.
        /// </summary>
        private void PointerPressed()
        {
            foreach (var action in _onDownActions)
                action();
            _onDownActions.Clear();
        }

        public void SubscribeNextPointerRelease(Action onRelease) => _onReleaseActions.Add(onRelease);
        public void SubscribeNextPointerDown(Action onDown) => _onDownActions.Add(onDown);

        /// <summary>
        /// frames of 0 or less does nothing. CallActionDelayed checks f before decrementing it, so
        /// frames = 1 passes through two end-of-frame waits before the action runs.
        /// </summary>
        public void CallNextFrame(Action callAction, int frames = 1)
        {
            if (frames > 0)
                StartCoroutine(CallActionDelayed(callAction, frames));
        }

        private IEnumerator CallActionDelayed(Action action, int f)
        {
            yield return new WaitForEndOfFrame();

            if (f-- > 0)
                StartCoroutine(CallActionDelayed(action, f));
            else
                action();
        }

        /// <summary>
        /// Maps each overlay rect to a function that runs the click-outside response and returns
        /// whether to unregister.
        /// </summary>
        private readonly Dictionary<RectTransform, Func<bool>> _clickOutsides = new Dictionary<RectTransform, Func<bool>>();
        private bool HasClickOutside => _clickOutsides.Count > 0;

        /// <summary>
        /// With an exception area, clicks inside that area neither invoke the callback nor
        /// unregister the overlay.
        /// </summary>
        public void SetClickOutside(Action onClickOutside, RectTransform overlayRectTr, RectTransform exceptionArea)
        {
            if (exceptionArea != null)
                SetClickOutside(() =>
                {
                    var intersects = exceptionArea.IntersectsPointer();
                    if (!intersects) onClickOutside();
                    return !intersects;
                }, overlayRectTr);
            else
                SetClickOutside(onClickOutside, overlayRectTr);
        }

        /// <summary>
        /// This form always unregisters after invoking, and tolerates a null callback.
        /// </summary>
        public void SetClickOutside(Action onClickOutside, RectTransform overlayRectTr) => SetClickOutside(() =>
        {
            onClickOutside?.Invoke();
            return true;
        }, overlayRectTr);

        /// <summary>
        /// One entry per rect; registering the same rect again replaces its function.
        /// </summary>
        public void SetClickOutside(Func<bool> tryHideOverlay, RectTransform overlayRectTr)
        {
            if (_clickOutsides.ContainsKey(overlayRectTr))
            {
                _clickOutsides[overlayRectTr] = tryHideOverlay;
                return;
            }

            _clickOutsides.Add(overlayRectTr, tryHideOverlay);
        }

        /// <summary>
        /// With invokeAction, the entry is removed only if its function returns true, and an
        /// unregistered rect is left alone. Without it, the rect is removed silently.
        /// </summary>
        public void DeactivateClickOutside(RectTransform rectTr, bool invokeAction = true)
        {
            if (invokeAction && _clickOutsides.TryGetValue(rectTr, out var func))
            {
                if (func())
                    _clickOutsides.Remove(rectTr);
            }
            else
            {
                _clickOutsides.Remove(rectTr);
            }
        }

        /// <summary>
        /// Keyed batch: each key holds only its latest action, and the batch runs once at the end
        /// of the frame.
        /// </summary>
        private readonly Dictionary<string, Action> _nextFrameQueue = new Dictionary<string, Action>();

        /// <summary>
        /// A coroutine is started for the first entry of a batch. Example: DirtyCursorSprite called
        /// three times in one frame starts one coroutine and runs RefreshCursorSprite once.
        /// </summary>
        public void CallNextFrameId(string identifier, Action callAction)
        {
            if (_nextFrameQueue.Count < 1 || _triggeringNextFrame)
                StartCoroutine(CallActionsNextFrame());

            if (_nextFrameQueue.ContainsKey(identifier))
            {
                _nextFrameQueue[identifier] = callAction;
                return;
            }

            _nextFrameQueue.Add(identifier, callAction);
        }

        private IEnumerator CallActionsNextFrame()
        {
            yield return new WaitForEndOfFrame();

            _triggeringNextFrame = true;

            // Snapshot and clear first, so actions can enqueue work for a later batch. Null
            // actions are skipped.
            var all = _nextFrameQueue.Values.ToArray();
            _nextFrameQueue.Clear();

            foreach (var a in all)
                a?.Invoke();

            _triggeringNextFrame = false;
        }

        /// <summary>
        /// Unkeyed: every call runs its own action after the delay.
        /// </summary>
        public void CallTimer(float secondsDelay, Action callAction) => StartCoroutine(CallActionWithDelay(secondsDelay, callAction));

        private readonly Dictionary<string, Action> _timerQueue = new Dictionary<string, Action>();

        /// <summary>
        /// A pending id only swaps its action and keeps the first deadline. Example: ("a", 2 s, f)
        /// at t = 0, then ("a", 5 s, g) at t = 1, runs g at about t = 2.
        /// </summary>
        public void CallTimerId(string identifier, float secondsDelay, Action callAction)
        {
            if (_timerQueue.ContainsKey(identifier))
            {
                _timerQueue[identifier] = callAction;
                return;
            }

            StartCoroutine(CallActionWithDelayId(identifier, secondsDelay, callAction));
        }

        private static IEnumerator CallActionWithDelay(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        /// <summary>
        /// StartCoroutine runs this up to the first yield right away, so the id is registered
        /// before CallTimerId returns. After the wait the latest action is read and the entry
        /// removed; a failure is logged with the id.
        /// </summary>
        private IEnumerator CallActionWithDelayId(string id, float seconds, Action action)
        {
            _timerQueue.Add(id, action);
            yield return new WaitForSeconds(seconds);
            action = _timerQueue[id];
            _timerQueue.Remove(id);

            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError($"{id} action failed. \n{e}");
            }
        }

        #region MouseSprite Management

        /// <summary>
        /// Edges map to straight scale cursors, opposite corners to the matching diagonal, None to
        /// Idle; any other value throws.
        /// </summary>
        public static void SetScaleCursor(CornerAlignment alignment)
        {
            MouseSprite GetSprite()
            {
                switch (alignment)
                {
                    case CornerAlignment.None:
                        return MouseSprite.Idle;
                    case CornerAlignment.Top:
                    case CornerAlignment.Bottom:
                        return MouseSprite.ScaleVertical;
                    case CornerAlignment.Left:
                    case CornerAlignment.Right:
                        return MouseSprite.ScaleHorizontal;
                    case CornerAlignment.TopLeft:
                    case CornerAlignment.BottomRight:
                        return MouseSprite.ScaleDiagonalNegative;
                    case CornerAlignment.TopRight:
                    case CornerAlignment.BottomLeft:
                        return MouseSprite.ScaleDiagonalPositive;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
                }
            }

            SetCursor(GetSprite());
        }

        public static void SetIdleCursor() => SetCursor(MouseSprite.Idle);

        public static void SetCursor(MouseSprite spriteId) => _wMouseSprite.Value = spriteId;

        /// <summary>
        /// Scale and Idle cursors use (16,16) as the hotspot and RightClick the top-left corner.
        /// Light members throw here.
        /// </summary>
        private static Vector2 GetCursorHotspot(MouseSprite spriteId)
        {
            switch (spriteId)
            {
                case MouseSprite.ScaleHorizontal:
                case MouseSprite.ScaleVertical:
                case MouseSprite.Idle:
                case MouseSprite.ScaleDiagonalPositive:
                case MouseSprite.ScaleDiagonalNegative:
                    return Vector2.one * 16f;
                case MouseSprite.RightClick:
                    return Vector2.zero;
                default:
                    throw new ArgumentOutOfRangeException(nameof(spriteId), spriteId, null);
            }
        }

        /// <summary>
        /// Routed through the keyed queue so that several requests in one frame cause one cursor
        /// update.
        /// </summary>
        private void DirtyCursorSprite() => CallNextFrameId("AssignCursorSprite", RefreshCursorSprite);

        /// <summary>
        /// Reads the watchable when the queued call runs, not when it was marked dirty.
        /// </summary>
        private static void RefreshCursorSprite() => AssignCursorSprite(_wMouseSprite);

        private static void AssignCursorSprite(MouseSprite spriteId)
        {
            var tex = GetSpriteTexture(spriteId);

            var hotspot = GetCursorHotspot(spriteId);

            Cursor.SetCursor(tex, hotspot, CursorMode.Auto);
        }

        /// <summary>
        /// Theme index 0 uses the base icon set and has no Idle icon, so Idle gives null, which
        /// restores the default system cursor. Other themes use the Light icon set, including
        /// IdleLight. Light members map to null under both themes.
        /// </summary>
        private static Texture2D GetSpriteTexture(MouseSprite spriteId)
        {
            if (ApplicationSettings.Theme.Index == 0)
            {
                switch (spriteId)
                {
                    // No Idle for Dark Theme.

                    case MouseSprite.RightClick:
                        return LocalApplicationSettings.CursorIcons.RightClick;
                    case MouseSprite.ScaleHorizontal:
                        return LocalApplicationSettings.CursorIcons.ScaleHorizontal;
                    case MouseSprite.ScaleVertical:
                        return LocalApplicationSettings.CursorIcons.ScaleVertical;
                    case MouseSprite.ScaleDiagonalPositive:
                        return LocalApplicationSettings.CursorIcons.ScaleDiagonalPositive;
                    case MouseSprite.ScaleDiagonalNegative:
                        return LocalApplicationSettings.CursorIcons.ScaleDiagonalNegative;

                    case MouseSprite.RightClickLight:
                    case MouseSprite.ScaleHorizontalLight:
                    case MouseSprite.ScaleVerticalLight:
                    case MouseSprite.ScaleDiagonalPositiveLight:
                    case MouseSprite.ScaleDiagonalNegativeLight:
                        return null;

                    default:
                        return null;
                }
            }

            switch (spriteId)
            {
                case MouseSprite.Idle:
                    return LocalApplicationSettings.CursorIcons.IdleLight;
                case MouseSprite.RightClick:
                    return LocalApplicationSettings.CursorIcons.RightClickLight;
                case MouseSprite.ScaleHorizontal:
                    return LocalApplicationSettings.CursorIcons.ScaleHorizontalLight;
                case MouseSprite.ScaleVertical:
                    return LocalApplicationSettings.CursorIcons.ScaleVerticalLight;
                case MouseSprite.ScaleDiagonalPositive:
                    return LocalApplicationSettings.CursorIcons.ScaleDiagonalPositiveLight;
                case MouseSprite.ScaleDiagonalNegative:
                    return LocalApplicationSettings.CursorIcons.ScaleDiagonalNegativeLight;

                case MouseSprite.RightClickLight:
                case MouseSprite.ScaleHorizontalLight:
                case MouseSprite.ScaleVerticalLight:
                case MouseSprite.ScaleDiagonalPositiveLight:
                case MouseSprite.ScaleDiagonalNegativeLight:
                    return null;

                default:
                    return null;
            }
        }

        public enum MouseSprite
        {
            Idle,
            RightClick,
            ScaleHorizontal,
            ScaleVertical,
            ScaleDiagonalPositive,
            ScaleDiagonalNegative,

            RightClickLight,
            ScaleHorizontalLight,
            ScaleVerticalLight,
            ScaleDiagonalPositiveLight,
            ScaleDiagonalNegativeLight,
        }

        #endregion

        /// <summary>
        /// Set by Unity's OnApplicationQuit message below.
        /// </summary>
        public static bool IsQuitting { get; private set; }

        [UsedImplicitly]
        private void OnApplicationQuit()
        {
            IsQuitting = true;
        }

        public enum State
        {
            Idle,
            Camera,
            ToolEdit
        }

        public enum Space
        {
            OutsideWindow,
            OverMap,
            OverUi
        }

        public enum PlatformType
        {
            KeyboardAndMouse,
            TouchScreen
        }
    }
}
