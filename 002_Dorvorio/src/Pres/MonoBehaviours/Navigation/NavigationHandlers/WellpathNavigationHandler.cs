/*
 * Drives the camera for a vertical well path view, where the camera root moves only along world Y
 * (depth) and zoom is the camera's field of view. Init connects it to the WellpathViewHandler on
 * the same object, which owns the depth range that clamps every move, and subscribes InputUpdate
 * to per-frame input. Wellbores are kept in ActiveWellbores and mirrored to that handler.
 * Identifiers whose wellbore isn't loaded yet wait in _pendingWellbores until their reference
 * arrives. Drags and mouse zooms keep the depth under the cursor fixed by panning by the gap
 * between the depth captured earlier and the depth now under the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Entry;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers
{
    public class WellpathNavigationHandler : NavigationHandlerBase
    {
        #region CamSettings

        /// <summary>
        /// Assigned to CameraZoomRange in Init; Zoom tweens the field of view to CameraZoom, so
        /// these are field-of-view bounds in degrees.
        /// </summary>
        public readonly FloatRange CameraSizeRange = new FloatRange(0.25f, 45f);
        /// <summary>
        /// Also handed to UiController; GetWellsArea treats any null entry as no area.
        /// </summary>
        public readonly List<Wellbore> ActiveWellbores = new List<Wellbore>();

        #endregion

        [Space]
        [SerializeField] private Transform _cursorIndicator;
        [SerializeField] private Transform _flatOnIndicator;
        /// <summary>
        /// Divisor in the cursor indicator's height: field of view / this value / screen height.
        /// </summary>
        float _cursorIndicatorSize = 2f;
        
        /// <summary>
        /// The z = 0 plane facing -z; screen rays are cast onto it to find the world Y under a
        /// pixel.
        /// </summary>
        private Plane _viewPlane;
        private float _angle;
        /// <summary>
        /// World Y under the pointer at mouse-down; DragCamera pans so this depth stays under the
        /// cursor.
        /// </summary>
        private float _pointerDepthAtMouseDown;

        /// <summary>
        /// Set on the first TransitionEnter; until then theme changes are not forwarded to
        /// UiController.
        /// </summary>
        private bool _hasBeenUsed;
        private bool _zoomingByInput;
        /// <summary>
        /// Preferences from the last SetWellbores call, reused when the view is entered again.
        /// </summary>
        private WellViewPreferences _enterViewSettings;
        
        private readonly List<MapObjectIdentifier> _pendingWellbores = new List<MapObjectIdentifier>();
        private readonly List<Wellbore> _wellboresCache = new List<Wellbore>();
        
        private Tweener _positionTween;
        private Tween _zoomTween;
        /// <summary>
        /// Captured when an input zoom starts, so FixZoomPanOffset can hold this depth under the
        /// cursor while the field of view animates.
        /// </summary>
        private float _mouseDepthAtZoomStart;
        private Vector2 _mousePositionAtZoomStart;
        
        protected override float MouseZoomSpeed => 30f;
        protected override float PinchZoomSpeed => 1f;
        protected override float DefaultCameraRotation => CameraRotation;
        protected override float DefaultCameraTilt => CameraTilt;

        public override ViewType ViewType => ViewType.Wellbore;

        public WellViewPreferences GetCurrentPreferences(bool fullViewBuild)
        {
            return UiController.GetCurrentPreferences(fullViewBuild);
        }

        public WellpathViewHandler UiController { get; private set; }

        public override Vector2d GeoPosition
        {
            get => GetWellsArea().Center.Reverse();
        }

        public float UtmPerPx { get; private set; }

        #region Public Functions

        /// <summary>
        /// Bounding rectangle of the wellbores' coordinates, with latitude in x and longitude in y.
        /// Wells at (10, 5) and (12, 8) give origin (10, 5) and size (2, 3). An empty list or any
        /// null entry gives a zero rectangle.
        /// </summary>
        public RectD GetWellsArea()
        {
            if (ActiveWellbores.Count <= 0 || ActiveWellbores.Contains(null))
            {
                return new RectD(Vector2d.zero, Vector2d.zero);
            }
            var latitudes = ActiveWellbores.Select(w => w.BoundingBox.LatLonCoordinate.Latitude).ToArray();
            var longitudes = ActiveWellbores.Select(w => w.BoundingBox.LatLonCoordinate.Longitude).ToArray();

            var minLat = latitudes.Min();
            var maxLat = latitudes.Max();
            var minLon = longitudes.Min();
            var maxLon = longitudes.Max();

            var min = new Vector2d(minLat, minLon);
            var max = new Vector2d(maxLat, maxLon);
            return new RectD(min, max - min);
        }

        public Vector3 UtmPosition => GeoConversions.WorldToUtmPosition(RootTr.position);
        public float WorldDepth => RootTr.position.y;
        public float UtmDepth => GeoConversions.WorldToUtmDepth(WorldDepth);

        /// <summary>
        /// Sets UiController, which wellbore handling, panning and rotation use, so this must run
        /// before them.
        /// </summary>
        public WellpathNavigationHandler Init()
        {
            InitNavigationHandlerBase();
            CameraZoomRange = CameraSizeRange;

            //Map Init
            UiController = gameObject.GetComponent<WellpathViewHandler>().Init();
            // A new depth offset changes the allowed range, so the root is re-clamped by asking
            // for y = 0 within it.
            UiController.OnDepthOffsetChanged += depth => SetPosition(Vector3.zero, .2f);
            UiController.HoveredWellIndex.OnValueChanged += AppManagers.MapManager.Instance.MiniMap.UpdateMinimap;
            _viewPlane = new Plane(Vector3.back, Vector3.zero);
            InputHandler.OnUpdate += InputUpdate;
            ApplicationSettings.OnSetTheme += theme => SetTheme(theme.UiStyle);

            // Detached and placed at the origin so it stays fixed in the world while the camera
            // root moves.
            _flatOnIndicator.SetParent(null);
            _flatOnIndicator.position = Vector3.zero;

            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        void SetTheme(IUiStyle style)
        {
            // Both indicators then get a colour halfway between this background and the icon
            // colour.
            Camera.backgroundColor = style.UiLight.Tint(.8f);
            _cursorIndicator.GetComponent<MeshRenderer>().material =
                MaterialFactory.UnlitColor(Color.Lerp(Camera.backgroundColor, style.IconColor, 0.5f));
            _flatOnIndicator.GetComponent<MeshRenderer>().material =
                MaterialFactory.UnlitColor(Color.Lerp(Camera.backgroundColor, style.IconColor, 0.5f));

            if (_hasBeenUsed)
            {
                UiController.SetTheme(style);
            }
        }

        public override void SetMapSetupAttributes(MapSetup mapSetup)
        {
            Camera.backgroundColor = mapSetup.MapBackgroundColor;
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        #endregion Public Functions


        /// <summary>
        /// Runs on each input update and does nothing while the camera is inactive or no wellbores
        /// are loaded.
        /// </summary>
        void InputUpdate()
        {

            if (!CameraActive)
            {
                return;
            }
            if (!ActiveWellbores.HasContent())
            {
                return;
            }

            // UTM depth change across one screen pixel, measured between pixel rows 0 and 1.
            float bottomDepth = ScreenPositionToUtmDepth(Vector2.zero);
            float topDepth = ScreenPositionToUtmDepth(Vector2.up);
            UtmPerPx = topDepth - bottomDepth;

            if (InputHandler.MouseSpace == InputHandler.Space.OverMap)
            {
                float scroll = MouseWheelScrolledBy;
                if (scroll != 0)
                {
                    _zoomingByInput = true;
                    // The step scales with the current zoom: at the maximum of 45, a scroll of 0.1
                    // removes 3; at 4.5 it removes 0.3. Steps therefore stay proportional at every
                    // level.
                    CameraZoom -= scroll * MouseZoomSpeed * (CameraZoom / CameraZoomRange.To);
                }
                if (InputHandler.IsOverMap && UnityEngine.Input.GetMouseButtonDown(0))
                {
                    // Anchor depth for a drag that may follow.
                    _pointerDepthAtMouseDown = MousePositionToWorldY();
                }
            }

            
            if (InputHandler.DraggingMap)
            {
                DragCamera();
            }
            
            _cursorIndicator.position = _cursorIndicator.position.SetY(MousePositionToWorldY());
            // Height follows field of view over screen height, so it tracks the zoom level: 45 / 2
            // / 1080 is about 0.021.
            _cursorIndicator.localScale = _cursorIndicator.localScale.SetY(Camera.fieldOfView / _cursorIndicatorSize / Screen.height);
            _flatOnIndicator.localScale = _cursorIndicator.localScale;
        }

        private void DragCamera()
        {
            if (InputHandler.MouseMoveDelta != Vector2.zero)
            {
                // If the pointer grabbed depth -3 and now shows -2.8, the root moves by -0.2,
                // which brings -3 back under it.
                float pixelDepth = _pointerDepthAtMouseDown - MousePositionToWorldY();
                PanToWorldDepth(WorldDepth + pixelDepth, 0.05f);
            }
        }

        public void PanToUtmDepth(float utmDepth)
        {
            PanToWorldDepth(GeoConversions.UtmToWorldDepth(utmDepth), .5f);
        }

        private void PanToWorldDepth(float newWorldY, float transition)
        {
            // The root stays on the vertical axis: x and z are zeroed and y is clamped to the
            // view's depth range.
            float worldDepth = UiController.DepthRangeWorldY.Clamp(newWorldY);
            var pos = Vector3.up * worldDepth;
            SetPosition(pos, transition);
        }

        #region Add or Remove Wellbore

        public void AddWellbore(Wellbore wellbore)
        {
            // Duplicates are ignored, so a pending wellbore that also arrives another way is added
            // once.
            if (ActiveWellbores.Contains(wellbore))
            {
                return;
            }
            ActiveWellbores.Add(wellbore);
            UiController.AddWellbore(wellbore, true);
        }

        public void RemoveWellbore(Wellbore wellbore)
        {
            if (!ActiveWellbores.Contains(wellbore))
            {
                return;
            }
            ActiveWellbores.Remove(wellbore);
            UiController.RemoveWellbore(wellbore);
        }

        void ClearPendingWellbores()
        {
            foreach (var pendingWellbore in _pendingWellbores)
            {
                pendingWellbore.OnReferenceAdded -= TryAddWellbore;
            }
            _pendingWellbores.Clear();
        }

        /// <summary>
        /// Callback for pending identifiers that ignores anything other than a Wellbore. The
        /// matching identifier is unsubscribed so it is handled once, though it stays in
        /// _pendingWellbores until ClearPendingWellbores runs.
        /// </summary>
        private void TryAddWellbore(MapObject mapObject)
        {
            if (mapObject is Wellbore wellbore)
            {
                var pending = _pendingWellbores.FirstOrDefault(i => i.ContentId.Equals(mapObject.ContentId));
                if (pending != null)
                {
                    pending.OnReferenceAdded -= TryAddWellbore;
                }
                AddWellbore(wellbore);
            }
        }

        #endregion AddWellbore

        #region Set Wellbore

        public void SetWellView(WellViewBuildModel wellView)
        {
            SetWellbores(wellView.WellBuild, wellView.WellBuild.WellboreIdentifiers);
        }

        public void SetWellbores(WellViewPreferences settings, params MapObjectIdentifier[] wellboreIds)
        {
            // Dropping earlier subscriptions first means identifiers from a previous selection can
            // no longer add wellbores.
            _wellboresCache.Clear();
            ClearPendingWellbores();
            // Only Wellbore identifiers are used: loaded ones go in now, and the rest are
            // subscribed and added later through TryAddWellbore.
            foreach (var wellId in wellboreIds.Where(w => w.DataType == Shared.Models.Internal.DataManagement.DataType.Wellbore))
            {
                if (wellId.HasReference)
                {
                    _wellboresCache.Add(wellId.Reference as Wellbore);
                    continue;
                }
                wellId.OnReferenceAdded += TryAddWellbore;
                _pendingWellbores.Add(wellId);
            }
            // ToArray passes a copy, so the reused cache can be cleared on the next call.
            SetWellbores(settings, _wellboresCache.ToArray());
        }

        public void SetWellbores(WellViewPreferences settings, params Wellbore[] wellbores)
        {
            // Stored so TransitionEnter can rebuild with the same preferences.
            _enterViewSettings = settings;
            ActiveWellbores.Clear();
            bool hasWells = wellbores != null && wellbores.Length > 0;
            if (hasWells)
            {
                foreach (var wellbore in wellbores)
                {
                    ActiveWellbores.Add(wellbore);
                }
            }

            // The UI gets null rather than an empty array when there are no wellbores.
            UiController.SetWellbores(hasWells ? ActiveWellbores.ToArray() : null, settings);
            // Starts at y = -5 (0.5 * 10), which SetPosition then clamps.
            SetPosition(.5f * 10 * Vector3.down, 0f);
        }

        #endregion //SetWellbores

        #region Transitions and Setters

        public override void TransitionEnter(NavigationHandlerBase fromCam, float transitionTime)
        {
            // Enables theme forwarding and starts fully zoomed out, at the top of CameraZoomRange.
            _hasBeenUsed = true;
            CameraZoom = CameraZoomRange.To;

            if (ActiveWellbores != null)
            {
                SetWellbores(_enterViewSettings, ActiveWellbores.ToArray());
            }
        }

        public override void TransitionExit(NavigationHandlerBase toCam, float transitionTime)
        {
            ClearPendingWellbores();
            // Iterates a copy because RemoveWellbore removes from ActiveWellbores.
            foreach (var wellbore in ActiveWellbores.ToArray())
            {
                RemoveWellbore(wellbore);
            }

            UiController.OnExit();
            AppManagers.UiManager.Instance.Canvases.MainCanvas.MainTaskbar.ViewTaskbars.Exit();
        }

        public override void SetPosition(Vector3 position, float transition)
        {
            _positionTween?.Kill();
            // Before Init sets UiController there is no range, so y is used as given. The running
            // position tween is killed first so it can't overwrite this move.
            float depth = UiController?.DepthRangeWorldY.Clamp(position.y) ?? position.y;
            RootTr.transform.position = position.SetY(depth);
        }

        public override void SetRotation(float rotation, float transition)
        {
            _angle = rotation;
            UiController.SetViewAngle(rotation);
        }

        public override void SetTilt(float tilt, float transition)
        {
        }

        public override void SetCamera(Vector3 position, float rotation, float tilt, float zoom, float transition)
        {
            SetPosition(position, 0f);
            // Zero duration, so the Zoom tween, which uses AnimatedZoomTime as its length,
            // finishes at once.
            AnimatedZoomTime = 0f;
            CameraZoom = zoom;
        }

        public override void ZoomToRectAnimated(Rect pos)
        {
        }

        protected override void Zoom()
        {
            // Only input-driven zooms capture an anchor; for other zoom changes _zoomingByInput
            // stays false and FixZoomPanOffset does nothing.
            if (_zoomingByInput)
            {
                _mousePositionAtZoomStart = UnityEngine.Input.mousePosition;
                _mouseDepthAtZoomStart = MousePositionToWorldY();
            }
            _zoomTween?.Kill();
            // Killing the previous tween lets a new scroll restart from the current field of view;
            // the flag resets when the tween completes.
            _zoomTween = Camera.DOFieldOfView(CameraZoom, AnimatedZoomTime).OnUpdate(FixZoomPanOffset).OnComplete(()=> { _zoomingByInput = false; });
        }

        private void FixZoomPanOffset()
        {
            if (!_zoomingByInput)
            {
                return;
            }
            // Same anchoring as DragCamera, applied on every tween frame so the depth under the
            // cursor stays put while the field of view changes.
            float pixelDepth = _mouseDepthAtZoomStart - MousePositionToWorldY();
            PanToWorldDepth(WorldDepth + pixelDepth, 0f);
        }

        public override void ZoomAnimated(float addZoom)
        {
            // Same proportional step as mouse-wheel zoom, but addZoom is added rather than
            // subtracted.
            CameraZoom += addZoom * MouseZoomSpeed * (CameraZoom / CameraZoomRange.To);
        }

        public override void AutoPanMap()
        {
            //Empty
        }

        public override void ResetCamera()
        {
            SetPosition(Vector3.down * 5f, 0f);
        }

        public override float GetEntryZoom()
        {
            return 10;
        }

        #endregion Transitions and Setters
        #region Conversions

        public float MousePositionToWorldY()
        {
            return ScreenPositionToWorldY(UnityEngine.Input.mousePosition);
        }

        public float ScreenPositionToWorldY(Vector2 screenPt)
        {
            Ray ray = Camera.ScreenPointToRay(screenPt);
            // Returns 0 when the ray misses the plane, such as when it runs parallel to it.
            return _viewPlane.Raycast(ray, out var distance) ? ray.GetPoint(distance).y : Vector3.zero.y;
        }

        public void SetFlatOnVisualizerActive(bool active)
        {
            _flatOnIndicator.gameObject.SetActive(active);
        }

        public float ScreenPositionToUtmDepth(Vector2 screenPt)
        {
            return GeoConversions.WorldToUtmDepth(ScreenPositionToWorldY(screenPt));
        }

        public float UtmDepthToScreenPosition(float utmDepth)
        {
            float worldDepth = GeoConversions.UtmToWorldDepth(utmDepth);
            // Inverse of ScreenPositionToUtmDepth, using the point on the vertical axis at that
            // depth.
            return WorldYToScreenY(worldDepth);
        }

        public float WorldYToScreenY(float worldY)
        {
            Vector3 worldPos = Vector3.up * worldY;
            // Projects (0, worldY, 0) and returns only its screen y.
            return Camera.WorldToScreenPoint(worldPos).y;
        }

        #endregion //Conversions
    }
}
