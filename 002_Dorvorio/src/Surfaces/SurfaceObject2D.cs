using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Surfaces
{
    /// <summary>
    /// The display state of one loaded surface: the client surface with its textures, the user's
    /// popup settings (colour bands, gradient, hillshade, contours), the contours fetched so far
    /// and the events the legend listens to. The surface manager keeps one per content id; the
    /// map object with the same content id is its GeologicalSurface.
    /// </summary>
    public class SurfaceObject2D
    {
        /// <summary>
        /// Depth interval of one colour band. Names start with an underscore because C# names
        /// cannot start with a digit; each value is its interval.
        /// </summary>
        public enum ColorsRange
        {
            _5 = 5,
            _10 = 10,
            _25 = 25,
            _50 = 50,
            _100 = 100,
            _250 = 250,
            _500 = 500,
            _1000 = 1000
        }

        private static readonly ColorsRange[] ColorsRanges = (ColorsRange[])Enum.GetValues(typeof(ColorsRange));

        /// <summary>The most bands a default colour range gives (the legend has room for ten).</summary>
        private const int MaxDefaultBands = 10;

        private SurfaceHeightMap _heightMap;
        private int _contoursInterval;
        private Vector3[] _vertices;

        public SurfaceClient SurfaceClient { get; private set; }

        public SurfacePopupUserSettings SurfacePopupUserSettings { get; private set; }

        /// <summary>The contours last drawn; null until some were fetched.</summary>
        public SurfaceContours SurfaceContours { get; private set; }

        /// <summary>The surface's own depth range (x the minimum, y the maximum).</summary>
        public Vector2 InitialMinMaxDepth { get; private set; }

        /// <summary>Whether the outline of the surface's data area is drawn on the fill.</summary>
        public bool ShowOutline { get; private set; }

        /// <summary>
        /// Where the first and last depth level sit in the surface's depth range, from 0 to 1; set
        /// by GenerateRangesForDepths.
        /// </summary>
        public float color_lower_bound;
        public float color_upper_bound = 1f;

        /// <summary>Raised with the new gradient index.</summary>
        public Action<int> GradientIndexChanged { get; set; }

        /// <summary>Raised with the new band interval and depth range.</summary>
        public Action<int, Vector2> OnColorsRangeChanged { get; set; }

        /// <summary>The band interval chosen in the settings.</summary>
        public ColorsRange AmountOfColors =>
            ColorsRanges[Mathf.Clamp(SurfacePopupUserSettings.DepthRangeDropDownIndex, 0, ColorsRanges.Length - 1)];

        /// <summary>The map object of this surface; null while it is not on the map.</summary>
        public GeologicalSurface GeologicalSurface =>
            Singleton<ContentManager>.Instance.ContentFactory.FindMapObject(SurfaceClient.ContentId) as GeologicalSurface;

        /// <summary>The outline vertices of the surface in world coordinates.</summary>
        public Vector3[] Vertices => _vertices ??= SurfaceClient.GetMultiPolygon().Coordinates
            .SelectMany(polygon => polygon.Coordinates)
            .SelectMany(ring => ring.Coordinates)
            .Select(position => MapManager.Instance.GeoToWorldPosition(new Vector2d(position.Latitude, position.Longitude)))
            .ToArray();

        /// <summary>
        /// Takes the surface and its saved settings; a surface without saved settings gets
        /// defaults from its depth range, which are added to the user preferences.
        /// </summary>
        public void Init(SurfaceClient surface)
        {
            SurfaceClient = surface;
            var utilities = surface.SurfaceCoordinateUtilities;
            InitialMinMaxDepth = utilities == null
                ? Vector2.zero
                : new Vector2(utilities.MinValueDepth, utilities.MaxValueDepth);
            _heightMap = new SurfaceHeightMap(this);

            var collection = ApplicationSettings.UserPreferences?.SurfaceSettingsCollection;
            var settings = collection?.GetSurfacePopupUserSetting(surface.ContentId);
            if (settings == null)
            {
                var span = Mathf.Abs(InitialMinMaxDepth.y - InitialMinMaxDepth.x);
                var index = Array.FindIndex(ColorsRanges, range => span / (int)range <= MaxDefaultBands);
                if (index < 0) index = ColorsRanges.Length - 1;
                settings = new SurfacePopupUserSettings(surface.ContentId)
                {
                    DepthRangeMinValue = InitialMinMaxDepth.x,
                    DepthRangeMaxValue = InitialMinMaxDepth.y,
                    DepthRangeDropDownIndex = index,
                    ContoursIntervalRange = (int)ColorsRanges[index],
                    HillShadeToggle = true
                };
                collection?.AddSurfacePopupUserSetting(settings);
            }

            SurfacePopupUserSettings = settings;
            surface.SetHillshadeSettings(new HillShadeSettings
                { Scale = settings.Scale, Azimuth = settings.Azimuth, Altitude = settings.Altitude });
        }

        /// <summary>The textures the surface material is built from.</summary>
        public SurfaceHeightMap GetSurfaceHeightMapClass() => _heightMap;

        /// <summary>
        /// Takes over settings stored elsewhere (a presentation slide) and tells the legend and
        /// the map.
        /// </summary>
        public void UpdateSurfaceSettings(SurfacePopupUserSettingData data)
        {
            var settings = SurfacePopupUserSettings;
            settings.SelectedGradient = data.SelectedGradient;
            settings.DepthRangeMinValue = data.DepthRangeMinValue;
            settings.DepthRangeMaxValue = data.DepthRangeMaxValue;
            settings.DepthRangeDropDownIndex = data.DepthRangeDropDownIndex;
            settings.ContoursToggle = data.ContoursToggle;
            settings.ContoursIntervalRange = data.ContoursIntervalRange;
            settings.HillShadeToggle = data.HillShadeToggle;
            settings.Scale = data.Scale;
            settings.Azimuth = data.Azimuth;
            settings.Altitude = data.Altitude;
            SurfaceClient.SetHillshadeSettings(new HillShadeSettings
                { Scale = data.Scale, Azimuth = data.Azimuth, Altitude = data.Altitude });

            GradientIndexChanged?.Invoke(settings.SelectedGradient);
            OnColorsRangeChanged?.Invoke((int)AmountOfColors,
                new Vector2(settings.DepthRangeMinValue, settings.DepthRangeMaxValue));
            var geologicalSurface = GeologicalSurface;
            geologicalSurface?.OnSurfacesSettingsChange?.Invoke();
            ToggleContoursLine(settings.ContoursToggle, settings.ContoursIntervalRange, null);
        }

        /// <summary>A new band interval (a ColorsRange value) and depth range.</summary>
        public void OnDepthValueChanged(int colorsRange, Vector2 minMaxDepth)
        {
            var index = Array.IndexOf(ColorsRanges, (ColorsRange)colorsRange);
            if (index >= 0)
                SurfacePopupUserSettings.DepthRangeDropDownIndex = index;
            SurfacePopupUserSettings.DepthRangeMinValue = minMaxDepth.x;
            SurfacePopupUserSettings.DepthRangeMaxValue = minMaxDepth.y;
            OnColorsRangeChanged?.Invoke(colorsRange, minMaxDepth);
            GeologicalSurface?.OnSurfacesSettingsChange?.Invoke();
        }

        public void OnGradientValueChanged(int gradientIndex)
        {
            SurfacePopupUserSettings.SelectedGradient = gradientIndex;
            GradientIndexChanged?.Invoke(gradientIndex);
            GeologicalSurface?.OnSurfacesSettingsChange?.Invoke();
        }

        public void ToggleSurfaceOutline(bool active)
        {
            ShowOutline = active;
            GeologicalSurface?.OnSurfacesSettingsChange?.Invoke();
        }

        /// <summary>
        /// Shows or hides the contours. Shown with a new interval (a positive distance), or with
        /// none fetched yet, they are generated anew; otherwise the drawn ones are shown again.
        /// </summary>
        public void ToggleContoursLine(bool active, int distance, GameObject loadingBar)
        {
            SurfacePopupUserSettings.ContoursToggle = active;
            if (distance > 0)
                SurfacePopupUserSettings.ContoursIntervalRange = distance;

            var geologicalSurface = GeologicalSurface;
            if (geologicalSurface == null)
                return;

            if (active && (SurfaceContours == null || _contoursInterval != SurfacePopupUserSettings.ContoursIntervalRange))
                geologicalSurface.GenerateContours?.Invoke(true, loadingBar, geologicalSurface);
            else
                geologicalSurface.EnableContours?.Invoke(active);
        }

        /// <summary>
        /// Asks the cloud for a hillshade with these settings; when it arrives it replaces the
        /// surface's hillshade texture and the map is redrawn.
        /// </summary>
        public void GetHillShadeFromBackend(HillShadeSettings hillShadeSettings)
        {
            SurfaceClient.SetHillshadeSettings(hillShadeSettings);
            if (!(DataManagerFactory.GetSurfaceManager() is SurfaceManager surfaceManager))
                return;

            surfaceManager.GetSurfaceHillShadeFromCloud(SurfaceClient, (texture, contentId, success) =>
            {
                if (!success || texture == null)
                    return;
                SurfaceClient.SetHillshadeTexture(texture);
                GeologicalSurface?.OnSurfacesSettingsChange?.Invoke();
            });
        }

        /// <summary>
        /// Draws each contour as a line in world space under the parent, and keeps the contours
        /// (fetched at this interval) for redrawing later.
        /// </summary>
        public void GenerateLines(GameObject parent, SurfaceContours contours, int interval)
        {
            SurfaceContours = contours;
            _contoursInterval = interval;

            foreach (var contour in contours.Contours)
            {
                if (contour.PointCoordinates == null || contour.PointCoordinates.Count < 2)
                    continue;

                var lineObject = new GameObject($"Contour {contour.Elevation}");
                lineObject.transform.SetParent(parent.transform, false);
                var line = lineObject.AddComponent<LineRenderer>();
                line.useWorldSpace = true;
                line.loop = false;
                line.positionCount = contour.PointCoordinates.Count;
                line.SetPositions(contour.PointCoordinates.ToArray());
                line.sharedMaterial = Pres.Factories.MaterialFactory.UnlitColor(Color.black);
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                lineObject.EnsureComponent<LineRendererScaler>().LineWidth = 1;
            }
        }

        /// <summary>
        /// The depth levels from the first to the last one, a step apart (the last level closes
        /// the list even when the step does not divide the range). Also sets color_lower_bound
        /// and color_upper_bound: where the first and last level fall in the surface's own range.
        /// </summary>
        public List<int> GenerateRangesForDepths(float minDepth, float maxDepth, int firstDepthLvl, int lastDepthLvl, int step)
        {
            color_lower_bound = Mathf.InverseLerp(minDepth, maxDepth, firstDepthLvl);
            color_upper_bound = Mathf.InverseLerp(minDepth, maxDepth, lastDepthLvl);

            var levels = new List<int>();
            if (step <= 0)
                step = Math.Max(1, lastDepthLvl - firstDepthLvl);
            for (var level = firstDepthLvl; level < lastDepthLvl; level += step)
                levels.Add(level);
            levels.Add(lastDepthLvl);
            return levels;
        }
    }
}
