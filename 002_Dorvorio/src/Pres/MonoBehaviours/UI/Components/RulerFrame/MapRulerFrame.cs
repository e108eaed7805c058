/*
 * Draws coordinate labels in the four edge strips around the map view and places them where their
 * latitude or longitude meets the visible map. BaseInit must run first: it creates the label pool,
 * caches the map camera and subscribes to camera changes and screen resizes, and RefreshRuler does
 * nothing until it has run. Each refresh returns every active label to the pool, converts the
 * frame's screen rect to geographic bounds, picks rounded tick values for each axis and projects
 * them to screen space. Each tick then gets a mirrored pair of labels: latitude on the left and
 * right strips, longitude on the top and bottom. SetCoordinateFormatting changes the label format
 * and the minimum pixel spacing between ticks, then redraws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Mapbox.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.RulerFrame
{
    public class MapRulerFrame : MonoBehaviour
    {
        /// <summary>
        /// Thickness of each ruler strip. MapRulerSectionText also uses it for the label height and
        /// for the offset of right-side labels.
        /// </summary>
        public static readonly float RulerSize = 18;

        [SerializeField] private RectTransform _poolContainer;
        [SerializeField] private RectTransform _top;
        [SerializeField] private RectTransform _left;
        [SerializeField] private RectTransform _bottom;
        [SerializeField] private RectTransform _right;
        [Header("Prefabs"), SerializeField] private MapRulerSectionText _textPrefab;
        [Header("Stylables"), SerializeField] private Image[] _backgrounds;
        private RectTransform _rectTr;
        private Pool<MapRulerSectionText> _textPool;
        private Camera _mapCamera;

        private CoordinateFormatting _formatting;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        private readonly List<MapRulerSectionText> _activeText = new List<MapRulerSectionText>();

        private bool _baseInited;
        /// <summary>
        /// The smallest spacing in pixels between ticks, which limits how many labels fit along a
        /// strip. It starts at 45, the DD value, and SetCoordinateFormatting replaces it.
        /// </summary>
        private float _minSegmentSize = 45;
        private readonly Dictionary<double, int> _longitudeToUtmZone = new Dictionary<double, int>();

        /// <summary>
        /// A fixed en-US number format gives a dot as the decimal separator whatever the device
        /// culture is. RefreshRuler changes its NumberDecimalDigits on each draw.
        /// </summary>
        private readonly System.Globalization.NumberFormatInfo _nfi = new CultureInfo("en-US", false).NumberFormat;

        public void BaseInit()
        {
            // New labels are created under the pool container and themed once when created. The
            // second callback is empty, and the third puts a released label back under the pool
            // container.
            _textPool = new Pool<MapRulerSectionText>(() =>
            {
                var client = Instantiate(_textPrefab, _poolContainer);
                client.SetTheme(ApplicationSettings.Theme.UiStyle);
                return client;
            }, _ => { }, i => i.RectTr.SetParent(_poolContainer));

            _mapCamera = CameraManager.Instance.MapCamera.Camera;

            CameraManager.OnCameraChanged += RefreshRuler;
            // Resize events go through DirtyRuler, which defers the redraw to the next frame.
            // Camera changes redraw at once.
            UiManager.Instance.Canvases.MainCanvas.OnScreenResize += DirtyRuler;

            _baseInited = true;
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var back in _backgrounds) back.color = style.UiDark.Alpha(0.8f);
            foreach (var t in _activeText) t.SetTheme(style);
        }

        [UsedImplicitly]
        private void OnEnable() => RefreshRuler();

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange() => RefreshRuler();

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Without BaseInit nothing was subscribed, so there is nothing to remove.
            if (!_baseInited) return;
            CameraManager.OnCameraChanged -= RefreshRuler;
            // During shutdown the UI manager may already be gone.
            MainCanvas mainCanvas = UiManager.Instance?.Canvases.MainCanvas;
            if (mainCanvas) mainCanvas.OnScreenResize -= DirtyRuler;
        }

        /// <summary>
        /// Schedules RefreshRuler for the next frame under a fixed id.
        /// </summary>
        private void DirtyRuler() => InputHandler.Instance.CallNextFrameId("maprpulerframe", RefreshRuler);

        private void RefreshRuler()
        {
            if (!_baseInited) return;
            if (!gameObject.activeSelf) return;
            // Labels are cleared before any early return, so a view that cannot be measured shows
            // empty strips.
            _activeText.ReturnToPoolAndClear(_textPool);

            // The tick budget per axis is the strip length divided by the minimum segment size,
            // rounded down. A 400-pixel left strip at 45 pixels per tick allows floor(8.9) = 8
            // latitude ticks. Latitude ticks use the height of the left strip and longitude ticks
            // use the width of the top strip.
            int labelCountHor = Mathf.FloorToInt(_left.rect.height / _minSegmentSize);
            int labelCountVer = Mathf.FloorToInt(_top.rect.width / _minSegmentSize);
            var leftBounds = _left.GetRectBounds();
            var topBounds = _top.GetRectBounds();
            var geoBounds = MapManager.Instance.GetGeoBounds(RectTr.GetRectBounds());
            const int axisRoundingDigits = 6;
            // The geographic bounds are rounded to 6 digits so that the float conversion does not
            // bring in noise digits.
            float north = Conversions.DoubleToFloat(geoBounds.North, axisRoundingDigits);
            float south = Conversions.DoubleToFloat(geoBounds.South, axisRoundingDigits);
            float west = Conversions.DoubleToFloat(geoBounds.West, axisRoundingDigits);
            float east = Conversions.DoubleToFloat(geoBounds.East, axisRoundingDigits);
            // Degrees are scaled by one million before the rounded ticks are chosen and divided
            // back afterwards, so the tick rounding works on whole millionths of a degree.
            float mpFix = 1000000;
            FloatRange latRange = new FloatRange(south, north) * mpFix;
            FloatRange lonRange = new FloatRange(west, east) * mpFix;
            // Any mathf can screw out the range depending on the precision
            if (latRange.Range() <= 0) return;
            if (lonRange.Range() <= 0) return;
            
            switch (_formatting)
            {
                case CoordinateFormatting.DD:
                case CoordinateFormatting.DDM:
                case CoordinateFormatting.DMS:
                {
                    var latLeftTicks = latRange.GetRoundedTicks(labelCountHor).Select(t => t / mpFix).ToArray();
                    var lonTopTicks = lonRange.GetRoundedTicks(labelCountVer).Select(t => t / mpFix).ToArray();
                    var labelCollection = new RulerLabelCollection
                    {
                        LonTopTicks = lonTopTicks,
                        LatLeftTicks = latLeftTicks
                    };
                    // All labels share the largest decimal count among the ticks. With ticks 10.5
                    // and 10.25 every label shows two decimals, so labels on one ruler line up in
                    // precision.
                    int newDecimalsCount = lonTopTicks.Union(latLeftTicks).Select(t => t.GetNumberOfDecimals()).Max();
                    _nfi.NumberDecimalDigits = newDecimalsCount;
                    foreach (var latTick in latLeftTicks)
                    {
                        // Projects the tick at the western edge to screen space, takes its height
                        // above the bottom of the left strip, and divides by the canvas scale to
                        // get a local canvas offset. The right strip is assumed to share the left
                        // strip's vertical extent.
                        float localY =
                            (GeoConversions.LatLonToScreenPos(
                                new Vector2(west, latTick),
                                _mapCamera).y - leftBounds.Bottom) / MainCanvas.CanvasScale;
                        var labelValue = GetLabelValue(latTick, GlobeAxis.Latitude, ref labelCollection);
                        SpawnLabel(_left, GlobeAxis.Latitude, Alignment.Left, labelValue, localY);
                        SpawnLabel(_right, GlobeAxis.Latitude, Alignment.Right, labelValue, localY);
                    }

                    foreach (var lonTick in lonTopTicks)
                    {
                        // Same projection for longitude, measured along the northern edge from the
                        // left side of the top strip.
                        float localX =
                            (GeoConversions.LatLonToScreenPos(
                                new Vector2(lonTick, north),
                                _mapCamera).x -
                             topBounds.Left) / MainCanvas.CanvasScale;
                        var labelValue = GetLabelValue(lonTick, GlobeAxis.Longitude, ref labelCollection);
                        SpawnLabel(_top, GlobeAxis.Longitude, Alignment.Top, labelValue, localX);
                        SpawnLabel(_bottom, GlobeAxis.Longitude, Alignment.Bottom, labelValue, localX);
                    }

                    break;
                }
                case CoordinateFormatting.UTM:
                    var northWest = new CoordinateSharp.Coordinate(geoBounds.North, geoBounds.West);
                    var southEast = new CoordinateSharp.Coordinate(geoBounds.South, geoBounds.East);
                    var northings = new FloatRange(
                            Conversions.DoubleToFloat(northWest.UTM.Northing, axisRoundingDigits),
                            Conversions.DoubleToFloat(southEast.UTM.Northing, axisRoundingDigits))
                        .GetRoundedTicks(labelCountHor);
                    var eastings = new FloatRange(
                        Conversions.DoubleToFloat(northWest.UTM.Easting, axisRoundingDigits),
                        Conversions.DoubleToFloat(southEast.UTM.Easting, axisRoundingDigits)).GetRoundedTicks(labelCountHor);

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Carries the tick arrays of both axes into GetLabelValue, where a UTM label needs a
        /// coordinate on the other axis.
        /// </summary>
        private struct RulerLabelCollection
        {
            public float[] LonTopTicks;
            public float[] LatLeftTicks;
        }

        private string GetLabelValue(float value, GlobeAxis axis, ref RulerLabelCollection labelCollection)
        {
            switch (_formatting)
            {
                case CoordinateFormatting.DD:
                case CoordinateFormatting.DDM:
                case CoordinateFormatting.DMS:
                    // The degree formats go through CoordinateConversions with the shared number
                    // format, which carries the decimal count set in RefreshRuler.
                    return CoordinateConversions.Format(value, axis, _formatting, _nfi);
                case CoordinateFormatting.UTM:
                {
                    switch (axis)
                    {
                        case GlobeAxis.Latitude:
                            // A UTM label pairs its value with the first tick of the other axis:
                            // northings use the first longitude tick and eastings use the first
                            // latitude tick.
                            var uniNorth = new CoordinateSharp.Coordinate(value, labelCollection.LonTopTicks.GetFirst()).UTM;
                            return $"{uniNorth.Northing} {uniNorth.LatZone}";
                        case GlobeAxis.Longitude:
                            var uniEast = new CoordinateSharp.Coordinate(labelCollection.LatLeftTicks.GetFirst(), value).UTM;
                            return $"{uniEast.Easting} {uniEast.LongZone}";
                        default:
                            throw new ArgumentOutOfRangeException(nameof(axis), axis, null);
                    }
                }
            }

            throw new ArgumentOutOfRangeException(nameof(_formatting), _formatting, null);
        }

        /// <summary>
        /// The segment size must be updated before RefreshRuler, because the redraw reads it to
        /// size the tick budget.
        /// </summary>
        public void SetCoordinateFormatting(CoordinateFormatting formatting)
        {
            _formatting = formatting;
            _minSegmentSize = GetMinSegmentSize();
            RefreshRuler();
        }

        void SpawnLabel(RectTransform parent, GlobeAxis axis, Alignment side, string label, float localPosition)
        {
            // Labels come from the pool and are recorded as active so the next refresh can return
            // them.
            var obj = _textPool.Get().Init(label, side);
            _activeText.Add(obj);
            obj.RectTr.SetParent(parent);
            // Latitude labels are anchored left and offset upward. Longitude labels are anchored
            // top and offset to the right.
            obj.RectTr.SetAnchorAlignment(axis == GlobeAxis.Latitude ? Alignment.Left : Alignment.Top);
            switch (axis)
            {
                case GlobeAxis.Latitude:
                    obj.RectTr.anchoredPosition = Vector2.up * localPosition;
                    break;
                case GlobeAxis.Longitude:
                    obj.RectTr.anchoredPosition = Vector2.right * localPosition;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(axis), axis, null);
            }
        }

        /// <summary>
        /// Wider formats get more room per label: DD 45, DDM 70, DMS 80 and UTM 100 pixels. Any
        /// other value throws.
        /// </summary>
        private float GetMinSegmentSize()
        {
            switch (_formatting)
            {
                case CoordinateFormatting.DD:
                    return 45;
                case CoordinateFormatting.DDM:
                    return 70;
                case CoordinateFormatting.DMS:
                    return 80;
                case CoordinateFormatting.UTM:
                    return 100;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
