/*
 * Coordinates two camera navigation handlers: one for the map, which also serves document view,
 * and one for wellbore paths. Init finds both handlers, disables them and activates the one named
 * by the saved navigation preferences. Later switches run through a coroutine that exits the old
 * camera, swaps the enabled state and the MainCamera tag, and enters the new one. LateUpdate
 * samples the active camera and raises change events, and a throttled pair of those events saves
 * the navigation preferences. Update drives edge auto-panning from the pointer position, and other
 * code waits for setup through OnInitialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using static Dorvorio.Startup.ApplicationSettings;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation {
    
    /// <summary>
    /// Manages all cameras and camera animations.
    /// </summary>
    public class CameraManager : AbstractManager {

        /// <summary>
        /// Maps each view type to the handler that serves it. Document shares the map handler, so
        /// moving between Map and Document never switches cameras.
        /// </summary>
        private Dictionary<ViewType, NavigationHandlerBase> _viewNavigator;


        /// <summary>
        /// Raised on every sampled frame in which the active camera's position, angle or zoom
        /// differs from the last stored snapshot.
        /// </summary>
        public static Action OnCameraChanged;

        public static Action OnCameraMovementCancelled;

        public Action OnZoomChanged;

        /// <summary>
        /// Throttled change notification that Init subscribes TrySaveNavigationProperties to. It
        /// fires once the camera has changed and at least 1 second of frame time and 10 checks have
        /// passed since it last fired.
        /// </summary>
        public Action OnCameraChangedLight;

        /// <summary>
        /// Fired right after OnCameraChangedLight in the same check, and also on every main-canvas
        /// screen resize.
        /// </summary>
        public Action OnCameraChangedLightLate;

        public const float DefaultAnimationSpeed = 4f;
        private const float MaxAnimationSpeed = 10f;

        private static CameraManager _instance;

        private int _counter;
        private bool _ignoredSlideSelectionChanges;

        private Vector3 _positionToMoveTo;

        /// <summary>
        /// Written on every camera check; it is true only when the latest sample differed from the
        /// stored snapshot.
        /// </summary>
        public readonly BoolWatchable CameraIsMoving = new BoolWatchable();

        public readonly SWatchable<ViewType> CurrentViewType = new SWatchable<ViewType>(ViewType.Map);

        /// <summary>
        /// The camera controlling the 3D environment.
        /// </summary>
        public MapNavigationHandler MapCamera { get; private set; }

        public WellpathNavigationHandler WellpathCamera { get; private set; }

        public NavigationHandlerBase ActiveCamera { get; private set; }

        /// <summary>
        /// Falls back to Camera.main while no handler is active, for example before Init has
        /// activated one.
        /// </summary>
        public Camera Camera => ActiveCamera?.Camera ?? Camera.main;

        public NavigationHandlerBase PreviousCamera { get; private set; }

        /// <summary>
        /// While this is true, ActivateCamera ignores every request, so a switch asked for
        /// mid-transition is dropped rather than queued.
        /// </summary>
        public bool InCameraSwitchTransition { get; private set; }

        private float TransitionEnterTime => 0.6f;

        private float TransitionExitTime => 0.6f;

        public static FloatRange AnimationSpeedRange => new FloatRange(0, MaxAnimationSpeed);

        public static CameraManager Instance => GetInstance(ref _instance);

        public static bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Callbacks queued by OnInitialized before Init ran; they are invoked at the end of Init.
        /// </summary>
        private static Action _onInitialized;

        private Coroutine _transitionCoroutine;


        /// <summary>
        /// Only the active camera carries the MainCamera tag, so Camera.main resolves to it, and
        /// every other camera gets Untagged.
        /// </summary>
        private string InactiveCameraTag => "Untagged";
        private string ActiveCameraTag => "MainCamera";

        protected override void Init() {
            MapCamera = FindObjectOfType<MapNavigationHandler>().Init();
            
            WellpathCamera = FindObjectOfType<WellpathNavigationHandler>().Init();
            
            _viewNavigator = new Dictionary<ViewType, NavigationHandlerBase> {
                { ViewType.Map, MapCamera },
                { ViewType.Wellbore, WellpathCamera },
                { ViewType.Document, MapCamera }
            };
            
            // Both cameras start disabled and untagged, so the first ActivateCamera call, which
            // finds no active camera, enables and tags just the chosen one.
            foreach (NavigationHandlerBase navigator in new NavigationHandlerBase[]{WellpathCamera, MapCamera}) {
                navigator.Camera.tag = InactiveCameraTag;
                navigator.Camera.enabled = false;
            }

            // Restores the last saved view and camera state, or the default when nothing was
            // saved. With no active camera yet, this activates directly and places the camera with
            // a transition of 0.
            NavigationProperties properties = ApplicationSettings.UserPreferences.Navigation ?? NavigationProperties.Default;
            SetNavigation(properties, animateTransition: false);
            
            // Subscriptions that need MapManager, UiManager and InputHandler are deferred until
            // scene initialisation completes.
            SceneInitBase.CallOnInitialized(() => {
                MapManager.Instance.On2dMapSetupChanged += Set2dMapSetupAttributes;
                Set2dMapSetupAttributes(MapManager.Instance.Active2dMapSetup);
                
                UiManager.Instance.Canvases.MainCanvas.OnScreenResize += () => OnCameraChangedLightLate?.Invoke();

                OnCameraChangedLight += TrySaveNavigationProperties;
                
                // Marking the camera dirty one frame later makes the throttled light events fire
                // once after startup, even if the camera never moves.
                InputHandler.Instance.CallNextFrame(() => _cameraIsDirty = true);

                // Cancel input, any pointer press and the scroll wheel all interrupt an animated
                // navigation, so the user's input takes over.
                InputHandler.Instance.OnCancel += CancelCurrentCameraMovement;
                InputHandler.OnPointerDown += CancelCurrentCameraMovement;
                InputHandler.Instance.OnScrollWheel += CancelCurrentCameraMovement;

                MapCamera.ForceUpdateMapboxFix();
            });

            // The flag is set before the queued callbacks run, so a callback that calls
            // OnInitialized runs at once instead of being queued again.
            IsInitialized = true;
            _onInitialized?.Invoke();
        }

        public static void OnInitialized(Action callAction) {
            if (IsInitialized) {
                callAction.Invoke();
                return;
            }

            _onInitialized += callAction;
        }

        private void CancelCurrentCameraMovement() {
            ActiveCamera.CancelAnimatedNavigation();
            OnCameraMovementCancelled?.Invoke();
        }

        /// <summary>
        /// Both handlers receive each new 2D map setup, so the inactive one is already up to date
        /// when it is switched to.
        /// </summary>
        private void Set2dMapSetupAttributes(MapSetup mapSetup) {

            WellpathCamera.SetMapSetupAttributes(mapSetup);
            MapCamera.SetMapSetupAttributes(mapSetup);
        }
        
        
        /// <summary>
        /// Map uses the 2D content mode, Wellbore and Document share the custom mode, and any other
        /// value throws.
        /// </summary>
        private void UpdateActiveView(ViewType viewType) {
            switch (viewType) {
                case ViewType.Map:
                    ContentManager.Instance.Set2DViewMode();
                    break;
                case ViewType.Wellbore:
                case ViewType.Document:
                    ContentManager.Instance.SetCustomViewMode();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(viewType), viewType, null);
            }
        }

        /// <summary>
        /// Activates the handler for the stored view first, then applies the properties. Without
        /// animation, the state is applied with a transition of 0.
        /// </summary>
        private void SetNavigation(NavigationProperties properties, bool animateTransition) {
            
            NavigationHandlerBase navigator = _viewNavigator[properties.ViewType];
            ActivateCamera(navigator, animateTransition);
            
            if (animateTransition) navigator.SetCamera(properties);
            else navigator.SetCamera(properties, 0f);
        }

        /// <summary>
        /// Forces the map view.
        /// Intended only for debugging, this often leads to unintended camera animations.
        /// </summary>
        public void ForceEnterMapView() {
            if (CurrentViewType.Value == ViewType.Map) return;
            if (CurrentViewType.Value == ViewType.Document) UiManager.Instance.Canvases.MainCanvas.MainTaskbar.ViewTaskbars.Exit();
            // With ActiveCamera null, ActivateCamera takes its direct branch, so MapCamera is
            // re-enabled and tagged without running the transition coroutine.
            if (ActiveCamera == MapCamera) ActiveCamera = null; // Needed to prevent exit
            ActivateCamera(MapCamera, animateTransition: false);
        }

        /// <summary>
        /// The first activation, made when no camera is active, switches synchronously. Later
        /// activations start TransitionCamera and return before the switch completes.
        /// </summary>
        public void ActivateCamera(NavigationHandlerBase navCamera, bool animateTransition = true) {

            if (navCamera == ActiveCamera || InCameraSwitchTransition) return;

            if (ActiveCamera) {
                // Stops every coroutine on this component, including an earlier transition, before
                // starting the new one.
                StopAllCoroutines();
                StartCoroutine(TransitionCamera(ActiveCamera, navCamera, animateTransition));
                return;
            }

            // Reached only when no camera is active, so PreviousCamera becomes null here.
            PreviousCamera = ActiveCamera;
            ActiveCamera = navCamera;
            ActiveCamera.Camera.enabled = true;
            ActiveCamera.Camera.gameObject.tag = ActiveCameraTag;
            CurrentViewType.Value = ActiveCamera.ViewType;
        }

        /// <summary>
        /// Exits the old handler and waits the exit time, then swaps the enabled state and tags,
        /// publishes the view type and updates the content mode. It then enters the new handler,
        /// applies any pending target, waits the enter time and clears the flag. Without animation,
        /// both waits are 0.
        /// </summary>
        private IEnumerator TransitionCamera(NavigationHandlerBase fromCam, NavigationHandlerBase toCam, bool animateTransition) {

            InCameraSwitchTransition = true;
            // With no source camera there is nothing to animate out of, so the animation is
            // dropped.
            if (animateTransition && !fromCam) animateTransition = false;

            fromCam?.TransitionExit(toCam, TransitionExitTime);
            yield return new WaitForSeconds(animateTransition ? TransitionExitTime : 0f);

            // The new camera is enabled and tagged before the old one is disabled.
            toCam.Camera.enabled = true;
            toCam.Camera.gameObject.tag = ActiveCameraTag;
            
            fromCam.Camera.enabled = false;
            fromCam.Camera.gameObject.tag = InactiveCameraTag;

            ActiveCamera = toCam;
            PreviousCamera = fromCam;
            CurrentViewType.Value = ActiveCamera.ViewType;


            if (CurrentViewType.Value != ViewType.Document || toCam.ViewType == ViewType.Wellbore)
                CurrentViewType.Value = toCam.ViewType;

            UpdateActiveView(toCam.ViewType);
            
            
            toCam.TransitionEnter(fromCam, TransitionEnterTime);
            // The target stored by NavigateTo is applied once the new handler has entered, then
            // cleared so a later transition does not apply it again.
            if (toCam.TargetPropertiesOnTransition != null) {
                toCam.SetCamera(toCam.TargetPropertiesOnTransition);
                toCam.TargetPropertiesOnTransition = null;
            }
            yield return new WaitForSeconds(animateTransition ? TransitionEnterTime : 0f);
            InCameraSwitchTransition = false;
        }

        /// <summary>
        /// Changes the camera position from one position to another.
        /// </summary>
        /// <param name="target"></param>
        public void MoveTo(NavigationProperties target) {
            UiManager.Instance.Modals.TryCloseModal();
            NavigateTo(target, DefaultAnimationSpeed);
        }

        public void NavigateTo(NavigationProperties target, float transition) {
            if (target == null) return;
            NavigationHandlerBase nav = _viewNavigator[target.ViewType];
            
            // If the view matches or the handler is already active, the camera moves directly and
            // labels refresh after transition + 0.5. For MoveTo's default of 4, that is 4.5.
            if (target.ViewType == CurrentViewType || nav == ActiveCamera) {
                nav.SetCamera(target, transition);
                InputHandler.Instance.CallTimer(transition + 0.5f, () => MapObjectLabelManager.DirtyAll());
                return;
            }
            
            // Otherwise the target waits on the handler until TransitionCamera applies it. If a
            // transition is already running, the switch is ignored and the target stays pending.
            nav.TargetPropertiesOnTransition = target;
            ActivateCamera(nav, animateTransition: false);
        }

        public void MoveToRect(Rect pos) {
            ActiveCamera.ZoomToRectAnimated(pos);
        }

        public void Zoom(float zoom) => ActiveCamera.ZoomAnimated(zoom);

        public void FocusMapObject(MapObject mapObject) => FocusMapObjects(new[] { mapObject });

        public void FocusMapObjects(IEnumerable<MapObject> mapObjects) {
            // Enumerates the input at most once; an array is used as is.
            MapObject[] mapObjectsArr = mapObjects as MapObject[] ?? mapObjects.ToArray();
            if (!mapObjectsArr.HasAny()) return;
            Rect combinedPos = mapObjectsArr.Select(m => m.BoundingBox.BoundsWorld).Combine();
            
            // NaN or infinite bounds are logged and ignored instead of being sent to the camera.
            if (!combinedPos.IsValid()) {
                Debug.Log("Trying to move to invalid position (NaN or infinite)");
                return;
            }
            
            MoveToRect(combinedPos);
        }

        public void OpenWellView(Wellbore[] wellbores) {
            // Already in wellbore view, the wellbores are added to those shown. Otherwise, the
            // shown set is replaced and the wellbore camera is activated with animation.
            if (CurrentViewType == ViewType.Wellbore) {
                foreach (Wellbore wellbore in wellbores) {
                    WellpathCamera.AddWellbore(wellbore);
                }
                return;
            }

            WellpathCamera.SetWellbores(null, wellbores.Select(w => new MapObjectIdentifier(w)).ToArray());
            ActivateCamera(WellpathCamera);
        }

        public void OpenWellView(Wellbore wellbore) {
            if (CurrentViewType == ViewType.Wellbore) {
                WellpathCamera.AddWellbore(wellbore);
                return;
            }
            
            WellpathCamera.SetWellbores(null, new[] { wellbore });
            ActivateCamera(WellpathCamera);
        }

        public bool IsVisibleByCamera(MapObject mapObject) {
            if (CurrentViewType != ViewType.Map) return false;
            return IsVisibleByCamera(mapObject.ActiveWorldPosition);
        }

        public bool IsVisibleByCamera(Vector3 worldPosition) {
            // The check is strict on both axes: viewport (0.5, 0.5) counts as visible, while x = 0
            // exactly does not. Depth is not checked.
            Vector3 viewportPoint = Camera.WorldToViewportPoint(worldPosition);
            return viewportPoint.x > 0 && viewportPoint.x < 1 && viewportPoint.y > 0 && viewportPoint.y < 1;
        }

        public Vector2 WorldToScreenPosition(Vector3 worldPosition) => WorldToScreenPosition(CurrentViewType, worldPosition);

        private Vector2 WorldToScreenPosition(ViewType viewType, Vector3 worldPosition) =>
            _viewNavigator[viewType].Camera.WorldToScreenPoint(worldPosition);

        [UsedImplicitly]
        public void Update() => RefreshAutoPanning();

        public bool IsAutoPanning { get; private set; }

        public Vector2 AutoPanDirection { get; private set; }

        /// <summary>
        /// Pans when the pointer lies within 40 units inside an edge of the UI-relative map bounds.
        /// Each matching edge overwrites distance, so the horizontal checks win over the vertical
        /// ones.
        /// </summary>
        private void RefreshAutoPanning() {
            if (!_allowAutoPanning) return;
            
            float distance = -1;
            RectBounds bounds = MapManager.Instance.GetUiRelativeScreenBounds();
            
            // Midpoint of the bounds; the pan direction points from here toward the pointer.
            Vector2 logoHeldCenter = bounds.RightBottom + (bounds.LeftTop - bounds.RightBottom) / 2;
            
            bool isNear = false;

            if (InputHandler.MousePosition.y < bounds.Top + 40) {
                // Offset into the band divided by 40: y = Top + 10 gives 0.25, and a pointer past
                // Top gives a negative value.
                distance = (InputHandler.MousePosition.y - bounds.Top) / 40;
                isNear = true;
            }
            
            if (InputHandler.MousePosition.y > bounds.Bottom - 40) {
                distance = (bounds.Bottom - InputHandler.MousePosition.y) / 40;
                isNear = true;
            }

            if (InputHandler.MousePosition.x < bounds.Left + 40) {
                distance = (InputHandler.MousePosition.x - bounds.Left) / 40;
                isNear = true;
            }

            if (InputHandler.MousePosition.x > bounds.Right - 40) {
                distance = (bounds.Right - InputHandler.MousePosition.x) / 40;
                isNear = true;
            }

            // Leaving every band lifts the pause set by SetAutoPanningActive, so panning starts
            // only after the pointer re-enters a band.
            if (!isNear) {
                _pauseAutoPanning = false;
            }

            IsAutoPanning = isNear && !_pauseAutoPanning;
            if (!IsAutoPanning) return;
            
            // A negative distance, meaning the pointer is past the edge, pans at full strength 1.
            // Otherwise, the Inverse of the band offset scales the direction.
            distance = distance < 0 ? 1 : distance.Inverse();
            Vector2 directionCenterNormalized = (InputHandler.MousePosition - logoHeldCenter).normalized;
            AutoPanDirection =  distance > 0 ? directionCenterNormalized * distance : Vector2.zero;
        }

        public void DeactivateAutoPanning() => SetAutoPanningActive(false);

        /// <summary>
        /// Clears the current panning and pauses it until the pointer has left all edge bands, even
        /// when enabling.
        /// </summary>
        public void SetAutoPanningActive(bool active) {
            _allowAutoPanning = active;
            _pauseAutoPanning = true;
            IsAutoPanning = false;
            AutoPanDirection = Vector2.zero;
        }


        private float _updateInterval = 1f;
        private bool _allowAutoPanning;
        private bool _pauseAutoPanning;
        private bool _cameraIsDirty = true;

        [UsedImplicitly]
        public void LateUpdate() {
            // Waits for both scene initialisation and this manager's Init before sampling the
            // camera.
            if (!SceneInitBase.InitializationFinished || !IsInitialized) return;

            if (Time.time >= _nextUpdateTime) {
                _nextUpdateTime = Time.time + _updateInterval;
                CheckForCameraChanges();
                _nextUpdateTime = 0;
            }
        }

        /// <summary>
        /// In wellbore view, the map camera's state is saved instead of the wellbore camera's.
        /// </summary>
        private void TrySaveNavigationProperties() {
            ApplicationSettings.UserPreferences.Navigation = CurrentViewType == ViewType.Wellbore
                ? MapCamera.GetCurrentState()
                : ActiveCamera.GetCurrentState();
        }

        private float _nextUpdateTime;
        
        private Vector3 _lastCameraPosition;
        private Vector3 _lastCameraAngle;
        private float _lastCameraSize;
        private float _lastCameraFieldOfView;

        private int _framesSinceCameraUpdateCall;
        private float _timeSinceCameraUpdateCall;
        private readonly int CallCameraUpdatedSpread = 10;
        private readonly float CameraUpdateMinTime = 1f;

        /// <summary>
        /// The snapshot is updated only when a change is detected, so slow motion is measured
        /// against the last stored values and is eventually caught.
        /// </summary>
        private void CheckForCameraChanges() {
            _framesSinceCameraUpdateCall++;
            _timeSinceCameraUpdateCall += Time.deltaTime;

            Transform cameraTr = Camera.transform;
            Vector3 position = cameraTr.position;
            
            Vector3 eulerAngles = cameraTr.eulerAngles;
            float orthographicSize = this.Camera.orthographicSize;
            float fieldOfView = this.Camera.fieldOfView;

            
            // In the map camera the position's height is zeroed, so vertical motion there does not
            // count as movement.
            bool hasSwitchedToNormal2dView = ActiveCamera == MapCamera;
            
            if (hasSwitchedToNormal2dView) {
                position.y = 0;
            }

            bool zoomChanged = !Mathf.Approximately(_lastCameraSize, orthographicSize) || !Mathf.Approximately(_lastCameraFieldOfView, fieldOfView);

            CameraIsMoving.Value = (!_lastCameraPosition.EqualsApprox(position) || !_lastCameraAngle.EqualsApprox(eulerAngles)) || zoomChanged;
            
            if (zoomChanged) OnZoomChanged?.Invoke();

            
            
            if (CameraIsMoving) {
                _lastCameraPosition = position;
                _lastCameraAngle = eulerAngles;
                _lastCameraSize = orthographicSize;
                _lastCameraFieldOfView = fieldOfView;

                _cameraIsDirty = true;
                
                OnCameraChanged?.Invoke();
            }

            // Needs a change since the last firing plus both thresholds. At one check per frame
            // and 60 fps, 10 checks take about 0.17 s, so the 1 s limit governs; at 5 fps, 10
            // checks take 2 s.
            if (_cameraIsDirty && _timeSinceCameraUpdateCall >= CameraUpdateMinTime && _framesSinceCameraUpdateCall >= CallCameraUpdatedSpread) {
                _cameraIsDirty = false;
                _framesSinceCameraUpdateCall = 0;
                _timeSinceCameraUpdateCall = 0;
                OnCameraChangedLight?.Invoke();
                OnCameraChangedLightLate?.Invoke();
            }
        }
    }
}
