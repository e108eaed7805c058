/*
 * Abstract Unity camera controller base that holds the zoom, rotation, tilt and pan settings and
 * state shared by concrete handlers, and leaves the actual movement to subclasses. Setting
 * CameraZoom clamps the value, raises the static AnyCameraZoomChanged event and then updates
 * WatchableCameraZoom. InitNavigationHandlerBase subscribes each handler's Zoom to that event, so
 * a zoom change on any handler calls Zoom on every initialized handler. UpdateZoom turns pinch or
 * mouse-wheel input into a proposed zoom, and ZoomAnimated tweens the zoom with DOTween.
 * GetCurrentState packs position, rotation, tilt, zoom and the timeline year into
 * NavigationProperties, and adds wellbore data when a WellpathNavigationHandler sits on the same
 * GameObject.
 */
using System;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers
{
    public abstract class NavigationHandlerBase : MonoBehaviour, INavigationHandlerSettings
    {
        #region Camera Settings

        [Header("CameraSettings:")]
        [SerializeField] protected float _panSpeedMultiplier = 1f;

        [SerializeField] protected float _horizontalRotationSpeed = 200f;

        [SerializeField] protected float _verticalRotationSpeed = 100f;

        [SerializeField] protected float _rotationSpeed = 8f;

        [SerializeField] protected Ease _easeMode;
        public Ease EaseMode { get; } = Ease.OutQuart;

        public float AnimatedZoomTime { get; set; } = 0.25f;

        /// <summary>
        /// Defaults to the map manager's range; subclasses may replace it through the protected
        /// setter, and both TargetAnimatedZoom and CameraZoom clamp to whatever range is current.
        /// </summary>
        public FloatRange CameraZoomRange { get; protected set; } = Dorvorio.Core.Managers.AppManagers.MapManager.MapZoomRange;

        public static readonly FloatRange CameraTiltRange = new(-90f, 90f);
        /// <summary>
        /// Map and world ranges share the upper bound of 20 but differ in their lower bound, and
        /// each default zoom (6 and 2) lies inside its range.
        /// </summary>
        public static readonly FloatRange MapZoomRange = new(1.1f, 20f);
        public static readonly float MapDefaultZoom = 6f;
        public static readonly FloatRange WorldZoomRange = new(0.6f, 20f);
        public static readonly float WorldDefaultZoom = 2f;
        public static readonly FloatRange TiltRange = new(-90f, 90f);

        /// <summary>
        /// Static, so a single event is shared by all handler instances; it fires on every
        /// CameraZoom assignment, even when the clamped value is unchanged.
        /// </summary>
        public static event Action AnyCameraZoomChanged;

        /// <summary>
        /// Starts at 0.01 and is replaced by Screen.dpi in InitNavigationHandlerBase, except when
        /// the platform reports a dpi of 0, which keeps this fallback.
        /// </summary>
        protected float _dpiCompensate = 0.01f;

        [Header("Bools for debugging only")]
        [SerializeField]
        protected bool _isPinchZooming;

        [SerializeField] protected bool _pinching;
        [SerializeField] protected bool _panning;
        [SerializeField] protected bool _isRotating;

        protected abstract float MouseZoomSpeed { get; }
        protected abstract float PinchZoomSpeed { get; }


        public NavigationHandlerBase Base => this;


        public float PanSpeedMultiplier => _panSpeedMultiplier;
        public float HorizontalRotationSpeed => _horizontalRotationSpeed;
        public float VerticalRotationSpeed => _verticalRotationSpeed;
        public float RotationSpeed => _rotationSpeed;

        #endregion

        #region Camera State & Position

        [Header("Gimbal lock elements")]
        [SerializeField]
        protected Transform _cameraTilt;

        private Transform _cameraTr;
        [SerializeField] private Camera _camera;

        protected Transform RootTr => transform;
        protected Transform CameraTr => Camera.transform;
        public Camera Camera => _camera;

        [Space] private float _targetAnimatedZoom;

        /// <summary>
        /// Clamped on write, so with a range of 1.1 to 20, assigning 25 stores 20.
        /// </summary>
        protected float TargetAnimatedZoom
        {
            get => _targetAnimatedZoom;
            set => _targetAnimatedZoom = CameraZoomRange.Clamp(value);
        }

        protected float _animatedZoomSpeed;

        private float _cameraZoom;

        public float CameraZoom
        {
            get => _cameraZoom;
            set
            {
                // Clamping happens before notification, so listeners only ever see an in-range
                // value; the event fires before the watchable updates, so an event listener
                // reading WatchableCameraZoom.Value still gets the previous zoom.
                _cameraZoom = CameraZoomRange.Clamp(value);
                
                AnyCameraZoomChanged?.Invoke();
                WatchableCameraZoom.Value = _cameraZoom;
            }
        }


        public abstract Vector2d GeoPosition { get; }
        public float ZoomOnViewExit { get; protected set; }

        public Vector3 Position
        {
            get => RootTr.localPosition;
            protected set => RootTr.localPosition = value;
        }

        public NavigationProperties TargetPropertiesOnTransition { get; set; }

        /// <summary>
        /// Unity returns local Euler angles in the 0 to 360 range, so a tilt set to -30 reads back
        /// as 330.
        /// </summary>
        public float CameraRotation => RootTr.transform.localEulerAngles.y;
        public float CameraTilt => _cameraTilt.transform.localEulerAngles.x;

        protected Tweener _cameraPanTweener;
        protected Tweener _cameraRotationTweener;
        protected Tweener _cameraTiltTweener;
        protected Tweener _cameraZoomTweener;

        /// <summary>
        /// True only when CameraManager reports this handler as active and no camera switch
        /// transition is running.
        /// </summary>
        public bool CameraActive => CameraManager.Instance.ActiveCamera == this && !CameraManager.Instance.InCameraSwitchTransition;
        protected bool _cameraInitialized;

        /// <summary>
        /// A tweener counts as moving only while it exists and is still active; killed or completed
        /// tweens are not active.
        /// </summary>
        public bool IsMoving => new Tweener[] { _cameraPanTweener, _cameraRotationTweener, _cameraTiltTweener, _cameraZoomTweener }.Any(t => t != null && t.IsActive());

        #endregion

        #region Interface Implementation

        public abstract void SetMapSetupAttributes(MapSetup mapSetup);
        public abstract void TransitionEnter(NavigationHandlerBase fromCam, float transitionTime);
        public abstract void TransitionExit(NavigationHandlerBase toCam, float transitionTime);
        public abstract void SetPosition(Vector3 position, float transition);
        public abstract void SetRotation(float rotation, float transition);
        public abstract void SetTilt(float tilt, float transition);
        public abstract void SetCamera(Vector3 position, float rotation, float tilt, float zoom, float transition);
        public abstract void ZoomToRectAnimated(Rect pos);
        protected abstract void Zoom();
        public abstract void ZoomAnimated(float zoom);
        public abstract void AutoPanMap();
        public abstract void ResetCamera();
        public abstract float GetEntryZoom();
        protected abstract float DefaultCameraRotation { get; }
        protected abstract float DefaultCameraTilt { get; }
        public abstract ViewType ViewType { get; }

        public NavigationHandlerBase InitNavigationHandlerBase()
        {
            // Unity reports a dpi of 0 when it cannot determine it.
            if(Screen.dpi != 0)
            {
                _dpiCompensate = Screen.dpi;
            }

            // The event is static, so every CameraZoom assignment on any handler calls this
            // handler's Zoom; calling this method twice subscribes Zoom twice.
            AnyCameraZoomChanged += Zoom;

            _cameraInitialized = true;

            return this;
        }


        public void SetCamera(NavigationProperties properties) => SetCamera(properties, 4f);


        public void SetCamera(NavigationProperties navigationProperties, float transition)
        {
            // Wellbores are applied before the camera move, and only when a
            // WellpathNavigationHandler is attached to this GameObject.
            WellNav?.SetWellbores(navigationProperties.WellViewSettings, navigationProperties.MapObjectIdentifiers.ToArray());

            SetCamera(navigationProperties.Position, navigationProperties.Rotation, navigationProperties.Tilt, navigationProperties.Zoom, transition);
        }


        public void SetCamera(Transform pivot, float rotation, float tilt, float zoom) => SetCamera(pivot, rotation, tilt, zoom, 4f);


        /// <summary>
        /// Uses the pivot's world position, whereas the Position property reads and writes the
        /// root's local position.
        /// </summary>
        public void SetCamera(Transform pivot, float rotation, float tilt, float zoom, float transition) =>
            SetCamera(pivot.position, rotation, tilt, zoom, transition);


        public void SetPosition(Vector3 position) => SetPosition(position, 4f);


        public void SetRotation(float rotation) => SetRotation(rotation, 4f);


        public void SetTilt(float tilt) => SetTilt(tilt, 4f);


        public void SetCamera(Vector3 position, float rotation, float tilt, float zoom) => SetCamera(position, rotation, tilt, zoom, 4f);

        /// <summary>
        /// Resetting the zoom target to the current zoom first halts input-driven zoom animation;
        /// the null-conditional calls then skip any tweener that was never created.
        /// </summary>
        public void CancelAnimatedNavigation()
        {
            CancelAnimatedZoom();
            _cameraPanTweener?.Kill();
            _cameraRotationTweener?.Kill();
            _cameraTiltTweener?.Kill();
            _cameraZoomTweener?.Kill();
        }

        #endregion

        #region Blenders

        /// <summary>
        /// Tweens from the current zoom to the requested one, with speed serving as the duration.
        /// Each step calls CancelAnimatedZoom, so TargetAnimatedZoom tracks the tweened value. The
        /// tween is not stored in _cameraZoomTweener, so IsMoving and CancelAnimatedNavigation do
        /// not see it.
        /// </summary>
        protected void ZoomAnimated(float zoom, float speed)
        {
            DG.Tweening.Core.DOSetter<float> setter = (x) =>
            {
                CameraZoom = x;
                CancelAnimatedZoom();
            };

            DOTween.To(() => CameraZoom, setter, zoom, speed);
        }

        protected void CancelAnimatedZoom()
        {
            TargetAnimatedZoom = CameraZoom;
        }

        /// <summary>
        /// Returns a proposed zoom without applying it or clamping it; the clamp happens when the
        /// caller assigns it to CameraZoom or TargetAnimatedZoom.
        /// </summary>
        protected float UpdateZoom()
        {
            // Exactly two touches count as a pinch; any other touch count falls through to the
            // mouse-wheel path. _isPinchZooming is set here but never cleared.
            if(UnityEngine.Input.touchCount == 2)
            {
                _isPinchZooming = true;
                var touchZero = UnityEngine.Input.GetTouch(0);
                var touchOne = UnityEngine.Input.GetTouch(1);
                // Each finger's previous position is rebuilt by subtracting its frame delta from
                // its current position.
                var touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                var touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
                var prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                var touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
                var deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                // For example, fingers that were 200 apart and are now 250 apart give a diff of
                // -50, so the result is CameraZoom + 50 * PinchZoomSpeed; spreading the fingers
                // therefore raises the zoom.
                return CameraZoom - deltaMagnitudeDiff * PinchZoomSpeed;
            }

            return CameraZoom + MouseWheelScrolledBy * MouseZoomSpeed;
        }

        protected static float MouseWheelScrolledBy => UnityEngine.Input.GetAxis("Mouse ScrollWheel");

        #endregion


        #region GetState

        public NavigationProperties GetCurrentState(bool fullBuild = false)
        {
            var wellNav = WellNav;
            var hasWellNav = wellNav != null;
            // With a well handler attached and fullBuild false, the base state is taken from the
            // map camera rather than from this handler's own transform, and the well data below is
            // then written over it.
            var navigationProperties = hasWellNav && !fullBuild ? CameraManager.Instance.MapCamera.GetCurrentState() : new NavigationProperties(ViewType, Position, CameraRotation, CameraTilt, CameraZoom, CurrentYear);
            if(hasWellNav)
            {
                navigationProperties.MapObjectIdentifiers = wellNav.ActiveWellbores.Select(w => new MapObjectIdentifier(w)).ToArray();
                navigationProperties.WellViewSettings = wellNav.GetCurrentPreferences(fullBuild);
            }

            return navigationProperties;
        }

        /// <summary>
        /// Looked up with GetComponent on every access, which is why GetCurrentState reads it only
        /// once into a local.
        /// </summary>
        private WellpathNavigationHandler WellNav => GetComponent<WellpathNavigationHandler>();
        private int CurrentYear => Dorvorio.Core.Managers.AppManagers.UiManager.Instance.Timeline.CurrentYear;

        #endregion

        /// <summary>
        /// Per-instance watchable; it is updated only after the static AnyCameraZoomChanged event
        /// has run.
        /// </summary>
        public readonly FloatWatchable WatchableCameraZoom = new FloatWatchable();
    }
}
