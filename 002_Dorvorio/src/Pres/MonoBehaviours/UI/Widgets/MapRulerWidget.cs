/*
 * Draws a map scale bar in one of two styles: a segmented bar with labels at zero, 1/8, 1/4, 1/2,
 * 3/4 and the full length, or a single thin line with one label. On zoom changes and whenever the
 * camera's moving flag changes, UpdateRulers reads the unit and style from user preferences, shows
 * the matching bar and recomputes it. Both compute paths measure the ground distance across a
 * fixed vertical span of screen pixels, convert it to the chosen unit, snap it to a GeoSnaps value
 * and shrink the bar by the same ratio so its length matches the label.
 */
using System;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Startup;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mapbox.CheapRulerCs;
using Mapbox.Utils;
using static Dorvorio.Pres.MonoBehaviours.Map.MapTools.RulerExtensions;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
    public class MapRulerWidget : UiWidget
    {
        /// <summary>
        /// Extra size added on each side of the bar, and once to its height, when sizing the
        /// outline.
        /// </summary>
        private float _outline = 1.25f;
        /// <summary>
        /// Screen span, before scaling by the canvas scale, that the segmented bar measures.
        /// </summary>
        private float MaxRulerLengthBar1 = 365;
        /// <summary>
        /// Span for the single-line style, whose line height is LineThickness.
        /// </summary>
        private float MaxRulerLengthBar2 = 162;
        [Space] public float LineThickness = 2;
        [SerializeField] private GameObject rulerBar1;
        [SerializeField] private GameObject rulerBar2;

        /// <summary>
        /// Set from the user preference in UpdateRulers; until then it holds the enum's default
        /// value.
        /// </summary>
        private Units _currentUnit;
        public RectTransform Left;
        public RectTransform Right;
        public TMP_Text RulerText;
        public TMP_Text RulerText2;

        public RectTransform MapBar1;
        public RectTransform Mapbar2;

        protected override bool HasSettings => true;

        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        [SerializeField] private RectTransform outlineRectTransform;
        [SerializeField] private Image backgroundImage1;
        [SerializeField] private Image backgroundImage2;

        /// <summary>
        /// Labels of the segmented bar: index 0 shows zero and 1 to 5 show 1/8, 1/4, 1/2, 3/4 and
        /// the whole snapped length.
        /// </summary>
        [SerializeField] private TMP_Text[] texts;
        /// <summary>
        /// Segment rectangles of the segmented bar, resized in UpdateRuler as fixed fractions of
        /// the bar width.
        /// </summary>
        [SerializeField] private RectTransform[] rectTransforms;

        /// <summary>
        /// The alternating segment fills; themes 0 and 1 give the two arrays swapped colours.
        /// </summary>
        [SerializeField] private Image[] blackRectanglesRuler;
        [SerializeField] private Image[] whiteRectanglesRuler;

        private float Padding => 16f;

        protected override UiWidget InitWidget()
        {
            SetTheme2(ApplicationSettings.Theme.UiStyle);
            CameraManager.Instance.OnZoomChanged += UpdateRulers;
            CameraManager.Instance.CameraIsMoving.OnChanged += CameraMoved;
            // Called directly rather than through UpdateRulers, so this first pass uses the
            // default unit and leaves both bars active or inactive as they already are.
            UpdateRuler();

            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            RulerText.StyleText(TextType.Menu);
            RulerText2.StyleText(TextType.Menu);
            Left.GetComponent<Image>().color = style.IconColor;
            Right.GetComponent<Image>().color = style.IconColor;
            Mapbar2.GetComponent<Image>().color = style.IconColor;
            backgroundImage1.color = style.WidgetBackgroundColor;
            backgroundImage2.color = style.WidgetBackgroundColor;
            outlineRectTransform.GetComponent<Image>().color = style.IconColor;

            for (int i = 0; i < texts.Length; i++)
            {
                texts[i].StyleText(TextType.Regular);
            }

            // Only theme indexes 0 and 1 recolour the segments; any other index leaves their
            // current colours.
            if (ApplicationSettings.Theme.Index == 0)
            {
                for (int i = 0; i < blackRectanglesRuler.Length; i++)
                {
                    blackRectanglesRuler[i].color = style.UiDark;
                }
                for (int i = 0; i < whiteRectanglesRuler.Length; i++)
                {
                    whiteRectanglesRuler[i].color = style.IconColor;
                }
            }
            else if (ApplicationSettings.Theme.Index == 1)
            {
                for (int i = 0; i < blackRectanglesRuler.Length; i++)
                {
                    blackRectanglesRuler[i].color = style.IconColor;
                }
                for (int i = 0; i < whiteRectanglesRuler.Length; i++)
                {
                    whiteRectanglesRuler[i].color = style.UiLight;
                }
            }


        }

        public override WidgetPrefs GetDefaultPrefs()
        {
            return new WidgetPrefs(show: false, dockAtBottom: false, normalizedPos: new Vector2(0.5f, 0.2f));
        }

        /// <summary>
        /// Runs whenever the moving flag changes, to true or to false; the value itself is not
        /// used.
        /// </summary>
        private void CameraMoved(bool value)
        {
            UpdateRulers();
        }

        public void UpdateRulers()
        {
            _currentUnit = (Units)ApplicationSettings.UserPreferences.MapRulerUnit;
            // Must run before the activeSelf test below, so that test picks the compute path for
            // the style just chosen.
            SwitchRuler(ApplicationSettings.UserPreferences.RulerTheme);
            if (rulerBar1.activeSelf) UpdateRuler();
            else UpdateRuler2();
        }

        private void SwitchRuler(int index)
        {
            // Style 0 is the segmented bar; any other value shows the single line.
            if (index == 0)
            {
                rulerBar1.SetActive(true);
                rulerBar2.SetActive(false);
            }
            else
            {
                rulerBar1.SetActive(false);
                rulerBar2.SetActive(true);
            }
        }

        void UpdateRuler()
        {
            // Skipped while the camera switches, leaving the last drawn ruler in place.
            if (CameraManager.Instance.InCameraSwitchTransition) return;

            float maxRulerLength = MaxRulerLengthBar1 * MainCanvas.CanvasScale;


            int halfWidth = (int)(Screen.width * MainCanvas.CanvasScale / 2);
            int halfHeight = (int)(Screen.height * MainCanvas.CanvasScale / 2);

            // The two points are exactly maxRulerLength apart, since (h + L) / 2 − (h − L) / 2 =
            // L, and are centred on halfHeight / 2; halfHeight 540 and L 365 give y 87.5 and
            // 452.5.
            Vector2 screenPointBottom = new Vector2(halfWidth, (halfHeight - maxRulerLength) / 2);
            Vector2 screenPointTop = new Vector2(halfWidth, (halfHeight + maxRulerLength) / 2);

            Vector3 worldPointBottom = CameraManager.Instance.Camera.ScreenToWorldPoint(screenPointBottom);
            Vector3 worldPointTop = CameraManager.Instance.Camera.ScreenToWorldPoint(screenPointTop);

            Vector2d geoPointBottom = MapManager.Instance.WorldToGeoPosition(worldPointBottom);
            Vector2d geoPointTop = MapManager.Instance.WorldToGeoPosition(worldPointTop);

            Vector2d geoPointBottomFlipped = new Vector2d(geoPointBottom.y, geoPointBottom.x);
            Vector2d geoPointTopFlipped = new Vector2d(geoPointTop.y, geoPointTop.x);

            // CheapRuler takes the latitude its approximation is built for, here CurrentLatLon.x;
            // with Kilometers units the distance held in pixelValueInMeters is in kilometres until
            // ConvertTo changes it to _currentUnit.
            CheapRuler ruler = new CheapRuler(MapManager.Instance.CurrentLatLon.x, CheapRulerUnits.Kilometers);
            double pixelValueInMeters = ruler.Distance(geoPointBottomFlipped, geoPointTopFlipped);

            float rulerLength = maxRulerLength;
            pixelValueInMeters = RulerExtensions.ConvertTo(pixelValueInMeters, _currentUnit);
            // Takes the first GeoSnaps entry, in array order, that is not larger than the measured
            // length. If none fits, the loop ends without a break: the bar and labels keep their
            // previous size and text, and RulerText shows the unsnapped value rounded to two
            // places.
            for (int i = 0; i < RulerExtensions.GeoSnaps.Length; i++)
            {
                double baseValue = RulerExtensions.GeoSnaps[i];
                if (baseValue > pixelValueInMeters) continue;
                // Example: a measured 3.7 units with a snap of 2 gives a rule of about 0.54, so at
                // canvas scale 1 the 365 span shrinks to about 197.
                var rule = (float)(baseValue / pixelValueInMeters);
                rulerLength *= rule;
                rulerLength /= MainCanvas.CanvasScale;

                texts[0].text = 0.ToString();

                // pixelValueInMeters times rule equals the snap value, so these are 1/8, 1/4, 1/2,
                // 3/4 and all of it; a snap of 2 gives 0.25, 0.5, 1, 1.5 and 2.
                double upToItLenght = (pixelValueInMeters * 0.125) * rule;
                double upToThirdPoint = (pixelValueInMeters * 0.25) * rule;
                double upToSecondPoint = (pixelValueInMeters * 0.5) * rule;
                double upToTheFourthPoint = (pixelValueInMeters * 0.75) * rule;
                double the_whole_lenght = (pixelValueInMeters) * rule;

                string s = "0";

                // Up to three decimals are shown only when the quarter mark is under 100; a snap
                // of 1000 has a quarter of 250 and gives labels 125, 250, 500, 750 and 1000.
                if (upToThirdPoint < 100) s = "0.###";
                texts[1].text = Math.Round(upToItLenght, 3).ToString(s);
                texts[2].text = Math.Round(upToThirdPoint, 3).ToString(s);
                texts[3].text = Math.Round(upToSecondPoint, 3).ToString(s);
                texts[4].text = Math.Round(upToTheFourthPoint, 3).ToString(s);
                texts[5].text = Math.Round(the_whole_lenght, 3).ToString(s);

                Vector2 mapBarScaler = new Vector2(Mathf.Min(rulerLength), 0);
                MapBar1.sizeDelta = new Vector2(mapBarScaler.x, MapBar1.sizeDelta.y);
                // The widget is 50 wider than the bar to leave room around it.
                this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(mapBarScaler.x + 50, this.gameObject.GetComponent<RectTransform>().sizeDelta.y);

                // Each segment rectangle takes a fixed fraction of the bar width, from 0.75 down
                // to 0.
                rectTransforms[0].sizeDelta = new Vector2(mapBarScaler.x * 0.75f, mapBarScaler.y);
                rectTransforms[1].sizeDelta = new Vector2(mapBarScaler.x * 0.5f, mapBarScaler.y);
                rectTransforms[2].sizeDelta = new Vector2(mapBarScaler.x * 0.25f, mapBarScaler.y);
                rectTransforms[3].sizeDelta = new Vector2(mapBarScaler.x * 0.185f, mapBarScaler.y);
                rectTransforms[4].sizeDelta = new Vector2(mapBarScaler.x * 0.125f, mapBarScaler.y);
                rectTransforms[5].sizeDelta = new Vector2(mapBarScaler.x * 0.0625f, mapBarScaler.y);
                rectTransforms[6].sizeDelta = new Vector2(mapBarScaler.x * 0.00f, mapBarScaler.y);

                pixelValueInMeters = RulerExtensions.GeoSnaps[i];
                // The snap value is already in the chosen unit, so it is only rounded here.
                pixelValueInMeters = Math.Round(pixelValueInMeters, 2);
                break;
            }

            // Sized from MapBar1 whether or not the loop found a snap.
            outlineRectTransform.sizeDelta = new Vector2(MapBar1.sizeDelta.x + _outline * 2, MapBar1.sizeDelta.y + _outline);
            RulerText2.text = UnitNameLong[_currentUnit] ?? "";

            // After a match this is the snapped value, rounded to two places.
            RulerText.text = $"{Math.Round(pixelValueInMeters, 2)} " + UnitNameShort[_currentUnit];
        }

        /// <summary>
        /// Same measurement as UpdateRuler but over MaxRulerLengthBar2, with the span centred on
        /// halfHeight; only the single line and one label are updated.
        /// </summary>
        void UpdateRuler2()
        {
            if (CameraManager.Instance.InCameraSwitchTransition)
            {
                return;
            }

            float maxRulerLength = MaxRulerLengthBar2 * MainCanvas.CanvasScale;

            int halfWidth = (int)(Screen.width * MainCanvas.CanvasScale / 2);
            int halfHeight = (int)(Screen.height * MainCanvas.CanvasScale / 2);

            // Centred on halfHeight: halfHeight 540 and L 162 give y 459 and 621.
            Vector2 screenPointBottom = new Vector2(halfWidth, halfHeight - maxRulerLength / 2);
            Vector2 screenPointTop = new Vector2(halfWidth, halfHeight + maxRulerLength / 2);

            Vector3 worldPointBottom = CameraManager.Instance.Camera.ScreenToWorldPoint(screenPointBottom);
            Vector3 worldPointTop = CameraManager.Instance.Camera.ScreenToWorldPoint(screenPointTop);

            Vector2d geoPointBottom = MapManager.Instance.WorldToGeoPosition(worldPointBottom);
            Vector2d geoPointTop = MapManager.Instance.WorldToGeoPosition(worldPointTop);

            Vector2d geoPointBottomFlipped = new Vector2d(geoPointBottom.y, geoPointBottom.x);
            Vector2d geoPointTopFlipped = new Vector2d(geoPointTop.y, geoPointTop.x);

            CheapRuler ruler = new CheapRuler(MapManager.Instance.CurrentLatLon.x, CheapRulerUnits.Kilometers);
            double pixelValueInMeters = ruler.Distance(geoPointBottomFlipped, geoPointTopFlipped);

            pixelValueInMeters = (ConvertTo(pixelValueInMeters, _currentUnit));

            float rulerLength = maxRulerLength;
            for (int i = 0; i < GeoSnaps.Length; i++)
            {
                double baseValue = GeoSnaps[i];
                if (baseValue > pixelValueInMeters) continue;

                var rule = (float)(baseValue / pixelValueInMeters);
                rulerLength *= rule;
                rulerLength /= MainCanvas.CanvasScale;
                // When no entry fits, the line below still gets the full span times the canvas
                // scale, and the label shows the unsnapped value.
                pixelValueInMeters = GeoSnaps[i];
                break;
            }

            Mapbar2.sizeDelta = new Vector2(Mathf.Min(rulerLength), LineThickness);
            // The widget is 100 wider than the line.
            this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Mapbar2.sizeDelta.x + 100, this.gameObject.GetComponent<RectTransform>().sizeDelta.y);
            // Rounded to two places first, so "0.####" shows at most two decimals, for example 0.5
            // rather than 0.50.
            RulerText.text = $"{Math.Round(pixelValueInMeters, 2):0.####}" + " " + UnitNameShort[_currentUnit];

        }
    }
}
