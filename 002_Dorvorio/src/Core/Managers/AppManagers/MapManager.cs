using System;
using System.IO;
using System.Linq;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Plots;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.Minimap;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// The 2D map: converts between geographic positions (Vector2d, x latitude, y longitude) and
    /// world positions on the map plane (x east, z north, y up), and keeps the map's setup,
    /// quality settings, label grid and minimap. The world is the Web Mercator square laid from
    /// (0, 0, 0) to (MapWorldSize, 0, MapWorldSize), so latitude 0, longitude 0 is its centre.
    /// </summary>
    public class MapManager : AbstractManager
    {
        /// <summary>Side of the square world in world units.</summary>
        public static float MapWorldSize => 2000f;

        /// <summary>
        /// The map camera's zoom range, in map zoom levels; at zoom 1 the map camera shows the
        /// whole world height.
        /// </summary>
        public static FloatRange MapZoomRange => new FloatRange(1f, 20f);

        private static MapManager _instance;
        private static Action _onInitialized;

        public static MapManager Instance => GetInstance(ref _instance);
        public static bool IsInitialized { get; private set; }

        /// <summary>Raised with the new setup when the 2D map setup changes.</summary>
        public event Action<MapSetup> On2dMapSetupChanged;

        public MapSetup Active2dMapSetup { get; private set; }

        /// <summary>Hides labels that crowd one another; created on first use.</summary>
        public TileGridManager TileGrid => _tileGrid ??= new TileGridManager(MapWorldSize / 256f, new Vector2(MapWorldSize, MapWorldSize));
        private TileGridManager _tileGrid;

        public MiniMap MiniMap { get; private set; }

        /// <summary>The world rectangle the map covers (Top is the north edge).</summary>
        public RectBounds WorldBounds => new RectBounds(MapWorldSize, 0f, 0f, MapWorldSize);

        public Vector3 MapCenterAsUnityCoordinate => new Vector3(MapWorldSize / 2f, 0f, MapWorldSize / 2f);

        /// <summary>Geographic position under the map camera.</summary>
        public Vector2d CurrentLatLon => WorldToGeoPosition(CameraManager.Instance.MapCamera.Position);

        /// <summary>The map camera's zoom level.</summary>
        public float CurrentMapZoom => CameraManager.Instance.MapCamera.CameraZoom;

        /// <summary>UTM zone (1 to 60) of the longitude under the map camera.</summary>
        public int CurrentUtmZone => Mathf.Clamp((int)Math.Floor((CurrentLatLon.y + 180d) / 6d) + 1, 1, 60);

        public bool IsMapVisible { get; private set; } = true;
        public bool ShowBuildings { get; private set; }
        public bool ShowLoadingSprite { get; private set; } = true;
        public bool UseRetina { get; private set; } = true;
        public bool UseCompression { get; private set; }
        public bool UseMipMap { get; private set; }

        private GameObject _mapRoot;

        protected override void Init()
        {
            _mapRoot = new GameObject("Map");
            _mapRoot.transform.SetParent(transform, false);
            MiniMap = new GameObject("MiniMap").AddComponent<MiniMap>();
            MiniMap.transform.SetParent(transform, false);

            var saved = ApplicationSettings.UserPreferences?.MapSetup2d ?? Guid.Empty;
            // Without a theme setup yet, a plain black map stands in until one is activated.
            Active2dMapSetup = FindMapSetup(saved) ?? ThemeMapSetup() ?? new MapSetup(Guid.Empty, "Default", Color.black);
            ApplicationSettings.OnSetTheme += _ =>
            {
                // A theme change brings the theme's own setup unless a saved setup is in use.
                if (FindMapSetup(ApplicationSettings.UserPreferences?.MapSetup2d ?? Guid.Empty) == null)
                    SetActive2dMapSetup(ThemeMapSetup());
            };

            IsInitialized = true;
            var onInitialized = _onInitialized;
            _onInitialized = null;
            onInitialized?.Invoke();
        }

        /// <summary>
        /// Runs the action at once when the map manager exists, otherwise when it is created.
        /// </summary>
        public static void CallOnInitialized(Action action)
        {
            if (IsInitialized)
            {
                action?.Invoke();
                return;
            }

            _onInitialized += action;
        }

        #region Conversions

        /// <summary>
        /// World position on the map plane (y 0) of a latitude/longitude.
        /// </summary>
        public Vector3 GeoToWorldPosition(Vector2d latLon)
        {
            var meters = Conversions.LatLonToMeters(latLon.x, latLon.y);
            var scale = MapWorldSize / (2d * Conversions.OriginShift);
            return new Vector3((float)((meters.x + Conversions.OriginShift) * scale), 0f, (float)((meters.y + Conversions.OriginShift) * scale));
        }

        /// <summary>
        /// Latitude/longitude of a world position; y is ignored.
        /// </summary>
        public Vector2d WorldToGeoPosition(Vector3 worldPosition)
        {
            var scale = 2d * Conversions.OriginShift / MapWorldSize;
            var meters = new Vector2d(worldPosition.x * scale - Conversions.OriginShift, worldPosition.z * scale - Conversions.OriginShift);
            return Conversions.MetersToLatLon(meters);
        }

        /// <summary>
        /// Where the ray from the map camera through a screen point meets the map plane. A ray
        /// parallel to the plane gives the point straight below the camera.
        /// </summary>
        public Vector3 ScreenRayToWorldPosition(Vector3 screenPosition)
        {
            var mapCamera = CameraManager.Instance.MapCamera;
            var camera = mapCamera.Camera;
            var ray = camera.ScreenPointToRay(screenPosition);
            var plane = new Plane(Vector3.up, Vector3.zero);
            if (plane.Raycast(ray, out var enter))
                return ray.GetPoint(enter);

            var position = camera.transform.position;
            return new Vector3(position.x, 0f, position.z);
        }

        /// <summary>
        /// Geographic bounds of a screen rectangle.
        /// </summary>
        public Vector2dBounds GetGeoBounds(RectBounds screenBounds)
        {
            var a = WorldToGeoPosition(ScreenRayToWorldPosition(screenBounds.LeftBottom));
            var b = WorldToGeoPosition(ScreenRayToWorldPosition(screenBounds.RightTop));
            var southWest = new Vector2d(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
            var northEast = new Vector2d(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            return new Vector2dBounds(southWest, northEast);
        }

        /// <summary>The screen area the map is seen through.</summary>
        public RectBounds GetUiRelativeScreenBounds()
        {
            return new RectBounds(Vector2.zero, new Vector2(Screen.width, Screen.height));
        }

        /// <summary>Geographic position at the middle of the map's screen area.</summary>
        public Vector2d GetUiRelativeMapCenter()
        {
            return WorldToGeoPosition(ScreenRayToWorldPosition(GetUiRelativeScreenBounds().Center));
        }

        #endregion

        #region Map setup and tiles

        /// <summary>
        /// Makes the setup with this id (the theme's or one from the cloud) the 2D map's and saves
        /// the choice in the preferences.
        /// </summary>
        public void Activate2dMapSetup(Guid contentId)
        {
            var setup = FindMapSetup(contentId) ?? ThemeMapSetup();
            if (ApplicationSettings.UserPreferences != null)
                ApplicationSettings.UserPreferences.MapSetup2d = contentId;
            SetActive2dMapSetup(setup);
        }

        private void SetActive2dMapSetup(MapSetup setup)
        {
            if (setup == null)
                return;
            Active2dMapSetup = setup;
            On2dMapSetupChanged?.Invoke(setup);
        }

        private static MapSetup ThemeMapSetup() => ApplicationSettings.Theme?.MapStyle?.ThemeMapSetup;

        private static MapSetup FindMapSetup(Guid contentId)
        {
            if (contentId == Guid.Empty)
                return null;
            var themeSetup = ThemeMapSetup();
            if (themeSetup != null && themeSetup.ContentId.Equals(contentId))
                return themeSetup;
            return ApplicationSettings.MapSetups.FirstOrDefault(m => m.ContentId.Equals(contentId));
        }

        /// <summary>Quality of the map tiles: retina resolution, texture compression, mip maps.</summary>
        public void SetQualitySettings(bool retina, bool compression, bool mipMap)
        {
            UseRetina = retina;
            UseCompression = compression;
            UseMipMap = mipMap;
        }

        public void ToggleBuildingLayer(bool on)
        {
            ShowBuildings = on;
        }

        public void ToggleLoadingSprite(bool on)
        {
            ShowLoadingSprite = on;
        }

        /// <summary>Shows or hides the map tiles.</summary>
        public void ToggleMap()
        {
            IsMapVisible = !IsMapVisible;
            if (_mapRoot)
                _mapRoot.SetActive(IsMapVisible);
        }

        /// <summary>
        /// Deletes the cached map tiles kept under the persistent data path.
        /// </summary>
        public static void ClearMapboxCache()
        {
            var cachePath = Path.Combine(Application.persistentDataPath, "cache");
            try
            {
                if (Directory.Exists(cachePath))
                    Directory.Delete(cachePath, true);
                Debug.Log("Cleared map tile cache at " + cachePath);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed clearing map tile cache: " + e.Message);
            }
        }

        #endregion
    }

    /// <summary>
    /// The overview map: shows where the map camera's view lies in the world on a minimap
    /// element (the minimap widget's, or the one set as render target), redrawn as the camera
    /// moves; in the well view, the viewed wells' positions.
    /// </summary>
    public class MiniMap : MonoBehaviour
    {
        private MinimapUi _target;

        private void Awake() => CameraManager.OnCameraChanged += UpdateMinimap;

        private void OnDestroy() => CameraManager.OnCameraChanged -= UpdateMinimap;

        /// <summary>The minimap element to draw on, or null to draw on the minimap widget's.</summary>
        public void SetRenderTarget(MinimapUi target)
        {
            _target = target;
            UpdateMinimap();
        }

        /// <summary>The render target, else the open minimap widget's element (none when it is closed).</summary>
        private MinimapUi Target
        {
            get
            {
                if (_target)
                    return _target;
                var widgets = UiManager.Instance.UiContainer.Widgets;
                return widgets.IsOpen<MinimapWidget>() ? widgets.Minimap.MinimapUi : null;
            }
        }

        /// <summary>
        /// Passes positions as ratios of the world (0 to 1, y north) to the minimap element: in the
        /// well view the viewed wells (one: its position; several: all, with the hovered one), else
        /// the camera view's centre and corners.
        /// </summary>
        public void UpdateMinimap()
        {
            if (!CameraManager.IsInitialized || !UiManager.IsInitialized || Target is not MinimapUi target)
                return;

            var mapManager = MapManager.Instance;
            var size = MapManager.MapWorldSize;
            Vector2 Ratio(Vector3 world) => new Vector2(Mathf.Clamp01(world.x / size), Mathf.Clamp01(world.z / size));

            var cameraManager = CameraManager.Instance;
            if (cameraManager.CurrentViewType.Value == ViewType.Wellbore)
            {
                var viewHandler = cameraManager.WellpathCamera.UiController;
                var wells = (viewHandler.ActiveWellbores ?? Array.Empty<Wellbore>())
                    .Select(w => Ratio(mapManager.GeoToWorldPosition(w.BoundingBox.LatLonCoordinate.ToVector2D()))).ToList();
                if (wells.Count == 1)
                    target.UpdatePosition(wells[0]);
                else
                    target.UpdateMultiplePoints(wells, viewHandler.HoveredWellIndex.Value);
                return;
            }

            var bounds = mapManager.GetUiRelativeScreenBounds();
            var topLeft = mapManager.ScreenRayToWorldPosition(bounds.LeftTop);
            var bottomRight = mapManager.ScreenRayToWorldPosition(bounds.RightBottom);
            target.UpdateArea(Ratio(cameraManager.MapCamera.Position), Ratio(topLeft), Ratio(bottomRight));
        }
    }
}
