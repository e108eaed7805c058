/*
 * Drives the top-down map camera. It pans by moving RootTr, zooms by turning the base class's
 * CameraZoom level into an orthographic size, and keeps the view inside the map's world bounds.
 * LateUpdate handles wheel and two-finger zoom around the pointer, eases CameraZoom toward
 * TargetAnimatedZoom, or hands over to auto-panning. Update watches the camera for any move, turn
 * or resize and starts a short coroutine that nudges the transform. Animated moves go through
 * DOTween into _cameraPanTweener and are then clamped by ConstrictToEdges.
 */
using System;
using System.Collections;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers
{
    public class MapNavigationHandler : NavigationHandlerBase
    {
        /// <summary>
        /// Enlarges a rect's larger side in ZoomToRectAnimated so that the framed area is wider
        /// than the rect; MaxRectZoomLevel caps the zoom that path may choose.
        /// </summary>
        public float ZoomPaddingMultiplier = 3f;
        private const float RectZoomPadding = 1f, MaxRectZoomLevel = 12f;

        private Vector3 _lastCameraPosition;
        private Vector3 _lastCameraAngle;
        private float _lastCameraSize;
        /// <summary>
        /// Set while ForceUpdateMap runs, so that only one of these coroutines is active at a time.
        /// </summary>
        private bool _refreshMapActive = false;

        protected override float MouseZoomSpeed => 1.5f;
        protected override float PinchZoomSpeed => 0.05f;
        /// <summary>
        /// Orthographic size at zoom level 1. Each further level halves it, and Zoom never sets a
        /// size larger than this.
        /// </summary>
        private static float _maxOrthoSize = 1000f;

        public override Vector2d GeoPosition => AppManagers.MapManager.Instance.WorldToGeoPosition(Position);

        public override ViewType ViewType => ViewType.Map;

        private bool Changed { get; set; }

        public MapNavigationHandler Init()
        {
            return InitNavigationHandlerBase() as MapNavigationHandler;
        }

        public override void SetMapSetupAttributes(MapSetup mapSetup)
        {
            Camera.backgroundColor = mapSetup.MapBackgroundColor;
        }

        public void RepositionCameraInstantly(Vector3 position)
        {
            RepositionCameraInstantly(position, this.CameraZoom);
        }

        /// <summary>
        /// Applies position and zoom at once with no tween. Setting TargetAnimatedZoom as well
        /// keeps LateUpdate from damping back toward an older target.
        /// </summary>
        private void RepositionCameraInstantly(Vector3 position, float zoom)
        {
            Position = CorrectedPosition(position);
            this.CameraZoom = zoom;
            this.TargetAnimatedZoom = zoom;
        }

        /// <summary>
        /// A position with any NaN component is replaced by Vector3.one instead of being applied.
        /// </summary>
        private static Vector3 CorrectedPosition(Vector3 position)
        {
            return position.HasAnyNaNValue() ? Vector3.one : position;
        }

        public void RepositionCameraAnimated(Vector3 position)
        {
            RepositionCameraAnimated(position, CameraZoom);
        }
        private void RepositionCameraAnimated(Vector3 position, float zoom, bool uiRelative = true)
        {
            RepositionCameraAnimated(position, zoom, 2f, uiRelative);
        }
        /// <summary>
        /// The speed argument is passed to DOMove as its duration in seconds and on to
        /// ZoomAnimated; the overload above passes 2.
        /// </summary>
        private void RepositionCameraAnimated(Vector3 position, float zoom, float speed, bool uiRelative = true)
        {
            var newPos = position;

            // With uiRelative set, the target is shifted by the world offset between the manager's
            // CurrentLatLon and the UI-relative map center. Both are converted while CameraZoom
            // briefly holds the target zoom, which is then restored.
            if (uiRelative)
            {
                var savedZoom = this.CameraZoom;
                this.CameraZoom = zoom;
                var centerPos = AppManagers.MapManager.Instance.GeoToWorldPosition(AppManagers.MapManager.Instance.GetUiRelativeMapCenter());
                var offsetFromCenter = AppManagers.MapManager.Instance.GeoToWorldPosition(AppManagers.MapManager.Instance.CurrentLatLon) - centerPos;
                this.CameraZoom = savedZoom;
                newPos += offsetFromCenter;
            }

            // ConstrictToEdges below runs once, on the position as it stands when the tween
            // starts.
            this._cameraPanTweener = RootTr.DOMove(newPos, speed);
            ZoomAnimated(zoom, speed);
            ConstrictToEdges();
        }

        /// <summary>
        /// Accepts only Wellbore or Map as the previous view and does nothing for either. Any other
        /// view type throws ArgumentOutOfRangeException.
        /// </summary>
        public override void TransitionEnter(NavigationHandlerBase fromCam, float transitionTime)
        {
            var previousViewType = fromCam.ViewType;

            switch (previousViewType)
            {
                case ViewType.Wellbore:
                    break;
                case ViewType.Map:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(previousViewType), previousViewType, null);
            }
        }

        public override void TransitionExit(NavigationHandlerBase toCam, float transitionTime)
        {
            var newViewType = toCam.ViewType;

            // The zoom is saved before the view-type check, so it is kept even when the switch
            // below throws.
            ZoomOnViewExit = CameraZoom;

            switch (newViewType)
            {
                case ViewType.Wellbore:
                    break;
                case ViewType.Map:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(newViewType), newViewType, null);
            }
        }

        /// <summary>
        /// Kills any running pan tween first so that two DOMove tweens never drive RootTr at once.
        /// The new tween uses the base class's EaseMode.
        /// </summary>
        public override void SetPosition(Vector3 position, float transition)
        {
            this._cameraPanTweener?.Kill();

            this._cameraPanTweener = RootTr.transform.DOMove(position, transition).SetEase(EaseMode);
        }
        /// <summary>
        /// The map view has no rotation or tilt, so both of these setters throw
        /// NotSupportedException.
        /// </summary>
        public override void SetRotation(float rotation, float transition)
        {
            throw new NotSupportedException();
        }
        public override void SetTilt(float tilt, float transition)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Rotation and tilt are ignored. The zoom is not applied at once; it becomes the target
        /// that LateUpdate damps toward over the transition time.
        /// </summary>
        public override void SetCamera(Vector3 position, float rotation, float tilt, float zoom, float transition)
        {
            SetPosition(position, transition);
            AnimatedZoomTime = transition;
            TargetAnimatedZoom = zoom;
        }

        [UsedImplicitly]
        public void Zoom(float deltaZoom)
        {
            this.CameraZoom += deltaZoom;
            CancelAnimatedZoom();
        }

        [UsedImplicitly]
        public override void ZoomAnimated(float deltaZoom)
        {
            this.TargetAnimatedZoom += deltaZoom;
        }

        /// <summary>
        /// The rect's x and y are world x and z. Its larger side is multiplied by
        /// ZoomPaddingMultiplier, divided by the aspect and scaled by the empty UI area's shorter
        /// side over the canvas's. Example: a 10 by 4 rect with multiplier 3 gives 30; with aspect
        /// 2 and ratio 0.5 that becomes 7.5, so zoom = log2(1000/7.5)+1, about 8.06, under the cap
        /// of 12. The camera keeps its current height.
        /// </summary>
        public override void ZoomToRectAnimated(Rect rect)
        {
            var cam = Camera;
            var camRect = ((RectTransform)AppManagers.UiManager.Instance.Canvases.MainCanvas.transform).rect;
            var canvasEmptyUiRect = AppManagers.UiManager.Instance.Canvases.MainCanvas.UiEmptySpace.RectTr.rect;
            var camMinSide = Mathf.Min(camRect.width, camRect.height);
            var canvasMinSide = Mathf.Min(canvasEmptyUiRect.width, canvasEmptyUiRect.height);
            var rectSizeMax = Mathf.Max(Mathf.Abs(rect.width), Mathf.Abs(rect.height)) * this.ZoomPaddingMultiplier;
            var uiMultiplier = canvasMinSide / camMinSide;
            var rectSizeWorld = rectSizeMax / cam.aspect * uiMultiplier * 2f * 0.5f;
            var zoomValue = Mathf.Min(OrthographicSizeToZoom(rectSizeWorld), MaxRectZoomLevel);

            var rectCenter = rect.center;
            var pos = new Vector3(rectCenter.x, this.Position.y, rectCenter.y);
            this.RepositionCameraAnimated(pos, zoomValue);

        }

        /// <summary>
        /// Inverse of Zoom: a size of 250 gives log2(4)+1 = 3, and smaller sizes give higher
        /// levels.
        /// </summary>
        private float OrthographicSizeToZoom(float orthoSize)
        {
            return Mathf.Log(_maxOrthoSize / orthoSize, 2) + 1f;
        }
        /// <summary>
        /// Compares camera position, Euler angles and orthographic size with last frame's values.
        /// On any difference it stores the new values and requests the refresh coroutine.
        /// </summary>
        [UsedImplicitly]
        void Update()
        {
            if (!_cameraInitialized) return;

            var currPos = Camera.transform.position;
            var currAngle = Camera.transform.eulerAngles;
            var currSize = Camera.orthographicSize;

            Changed = _lastCameraPosition != currPos ||
                      _lastCameraAngle != currAngle ||
                      _lastCameraSize != currSize;

            if (Changed)
            {
                _lastCameraPosition = currPos;
                _lastCameraAngle = currAngle;
                _lastCameraSize = currSize;
                ForceUpdateMapboxFix();
            }
        }

        /// <summary>
        /// Runs only while the camera is initialized and active. While auto-panning, only
        /// AutoPanMap runs; otherwise wheel or two-finger input over the map zooms, and then the
        /// animated zoom advances.
        /// </summary>
        [UsedImplicitly]
        void LateUpdate()
        {
            if (!_cameraInitialized) return;

            if (CameraActive)
            {
                if (CameraManager.Instance.IsAutoPanning == false)
                {
                    if (MouseWheelScrolledBy != 0.0f || UnityEngine.Input.touchCount == 2)
                    {
                        if (InputHandler.MouseSpace == InputHandler.Space.OverMap)
                        {
                            // Records the world point under the pointer before zooming. The pan
                            // after the zoom brings that point back under the pointer, so the zoom
                            // centers on the cursor.
                            var preZoomRayPos = AppManagers.MapManager.Instance.ScreenRayToWorldPosition(UnityEngine.Input.mousePosition);
                            var currZoom = CameraZoom;
                            CameraZoom = UpdateZoom();

                            // A zoom change from input overrides any animated target.
                            if (!Mathf.Approximately(currZoom, CameraZoom))
                            {
                                CancelAnimatedZoom();
                            }

                            PanMap(preZoomRayPos - AppManagers.MapManager.Instance.ScreenRayToWorldPosition(UnityEngine.Input.mousePosition));
                        }
                    }
                    // Smoothing runs until the zoom reaches the target; then the animation is
                    // cancelled and the zoom stays where it is.
                    if (!Mathf.Approximately(CameraZoom, TargetAnimatedZoom))
                    {
                        // SmoothDamp keeps its velocity in _animatedZoomSpeed between frames and
                        // takes roughly AnimatedZoomTime to close the gap.
                        CameraZoom = Mathf.SmoothDamp(CameraZoom, TargetAnimatedZoom, ref this._animatedZoomSpeed, AnimatedZoomTime);
                    }
                    else
                    {
                        CancelAnimatedZoom();
                    }
                }
                else
                {
                    AutoPanMap();
                }
            }
        }

        /// <summary>
        /// Maps the level to a size of 1000 / 2^(zoom-1), capped at 1000: zoom 1 gives 1000 and
        /// zoom 3 gives 250. A zoom of zero or below leaves the current size unchanged.
        /// </summary>
        protected override void Zoom()
        {
            var newOrthoSize = CameraZoom <= 0 ? Camera.orthographicSize : Mathf.Min(_maxOrthoSize / Mathf.Pow(2, CameraZoom - 1f), _maxOrthoSize);
            Camera.orthographicSize = newOrthoSize;
        }

        /// <summary>
        /// The coroutine is started on InputHandler's instance rather than on this component.
        /// </summary>
        public void ForceUpdateMapboxFix()
        {
            if(!_refreshMapActive)
                InputHandler.Instance.StartCoroutine(ForceUpdateMap());
        }

        /// <summary>
        /// Moves the transform up one unit at one frame end and back down at the next. It then
        /// waits three more frame ends before clearing the flag, so any request in that span is
        /// dropped.
        /// </summary>
        private IEnumerator ForceUpdateMap()
        {
            _refreshMapActive = true;
            yield return new WaitForEndOfFrame();
            transform.Translate(Vector3.up);
            yield return new WaitForEndOfFrame();
            transform.Translate(Vector3.down);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _refreshMapActive = false;
        }

        /// <summary>
        /// A zero distance does nothing. Any other distance cancels the animated zoom even when the
        /// camera is inactive, but only an active camera moves. Translate uses RootTr's local axes,
        /// and the result is then clamped to the world bounds.
        /// </summary>
        public void PanMap(Vector3 worldDistance)
        {
            if (worldDistance != Vector3.zero)
            {
                CancelAnimatedZoom();
                if (CameraActive)
                {
                    RootTr.transform.Translate(worldDistance);
                    ConstrictToEdges();
                }
            }
        }

        public override void AutoPanMap()
        {
            // Lays the 2D direction onto x/z and scales it by 0.015 times the orthographic size,
            // so the step follows the visible extent: at size 100 a unit direction moves 1.5 units
            // per LateUpdate.
            var dir = CameraManager.Instance.AutoPanDirection;
            var realDir = new Vector3(dir.x, 0, dir.y);
            PanMap(realDir * 0.015f * Camera.orthographicSize);
        }

        public override void ResetCamera()
        {
            // Animates back to the map center at CameraZoomRange.From, shifted for the UI like
            // other animated moves.
            RepositionCameraAnimated(AppManagers.MapManager.Instance.MapCenterAsUnityCoordinate, this.CameraZoomRange.From);
        }

        protected override float DefaultCameraRotation => 0;
        protected override float DefaultCameraTilt => 0;

        public override float GetEntryZoom()
        {
            return CameraZoom;
        }

        /// <summary>
        /// Returns the visible ground area in world x/z. The orthographic case uses a half-height
        /// of orthographicSize and a half-width of that times aspect: aspect 1.5 and size 10 give a
        /// 30 by 20 rect, or 45 by 30 with margin.
        /// </summary>
        public Rect GetCameraRect(bool withMargin = false, bool orthographic = true)
        {
            // Not orthographic: the rect spans where the corners of the camera's view meet the
            // map plane (y = 0), so it holds for any projection; a corner whose ray misses the
            // plane falls back to the orthographic extents.
            if (!orthographic)
            {
                var ground = new Plane(Vector3.up, Vector3.zero);
                float minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;
                foreach (var corner in new[] { new Vector3(0, 0), new Vector3(1, 0), new Vector3(0, 1), new Vector3(1, 1) })
                {
                    var ray = Camera.ViewportPointToRay(corner);
                    if (!ground.Raycast(ray, out var enter))
                        return GetCameraRect(withMargin);
                    var point = ray.GetPoint(enter);
                    minX = Mathf.Min(minX, point.x);
                    maxX = Mathf.Max(maxX, point.x);
                    minZ = Mathf.Min(minZ, point.z);
                    maxZ = Mathf.Max(maxZ, point.z);
                }
                var groundRect = Rect.MinMaxRect(minX, minZ, maxX, maxZ);
                if (!withMargin) return groundRect;
                // Adds a quarter of the size on each side, the same 1.5 factor the orthographic
                // branch uses.
                var margin = groundRect.size * 0.25f;
                return new Rect(groundRect.position - margin, groundRect.size * 1.5f);
            }

            var extents = new Vector2(Camera.aspect, 1) * Camera.orthographicSize * (withMargin ? 1.5f : 1f); // Make a bit extra size when using margin
            var camPos = this.Camera.transform.position;
            var camCenter = new Vector2(camPos.x, camPos.z);
            return new Rect(camCenter-extents, extents*2);
        }

        /// <summary>
        /// If the view is wider or taller than the world, the camera is recentered. Otherwise it
        /// shifts by the overshoot of one edge: a bottom edge at -5 against a bound of 0 gives d =
        /// -5 and moves Position 5 toward +z. Each call corrects at most one of bottom or top and
        /// one of left or right.
        /// </summary>
        private void ConstrictToEdges()
        {
            var edges = MapTools.GetCameraEdges(Camera);
            var worldBounds = AppManagers.MapManager.Instance.WorldBounds;

            if (edges.Width > worldBounds.Width || edges.Height > worldBounds.Height)
            {
                // Too high zoom, it makes no sense to enforce the position => reset it
                Position = AppManagers.MapManager.Instance.MapCenterAsUnityCoordinate;
                return;
            }

            if (edges.Bottom < worldBounds.Bottom)
            {
                var d = edges.Bottom - worldBounds.Bottom;
                this.Position += new Vector3(0, 0, -d);
            }
            else if (edges.Top > worldBounds.Top)
            {
                var d = edges.Top - worldBounds.Top;
                this.Position += new Vector3(0, 0, -d);
            }
            if (edges.Left < worldBounds.Left)
            {
                var d = edges.Left - worldBounds.Left;
                this.Position += new Vector3(-d, 0, 0);
            }
            else if (edges.Right > worldBounds.Right)
            {
                var d = edges.Right - worldBounds.Right;
                this.Position += new Vector3(-d, 0, 0);
            }
        }
    }
}
