/*
 * Sizes a scale bar for the map. It measures the geographic distance covered by a fixed screen
 * length at the screen centre, snaps that down to a round distance from RulerExtensions.GeoSnaps,
 * shrinks the bar by the same ratio and writes the distance in the chosen unit. UpdateRuler does
 * all the work and has to be called whenever the view changes.
 */
using System;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.Utils;
using Mapbox.CheapRulerCs;
using Mapbox.Utils;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.MapTools
{
    public class MapScaleRuler : MonoBehaviour
    {
        public RulerExtensions.Units _currentUnit;

        public RectTransform ScaleRuler;
        public RectTransform Left;
        public RectTransform Right;
        public TMP_Text RulerText;

        [Space] public float LineThickness = 2f;

        private CheapRuler _cheapRuler;

        private RectTransform _container;

        private RectTransform Container => _container ?? (_container = transform.parent.RectTr());

        private float Padding => 4;
        /// <summary>
        /// This is the on-screen span that is measured: the container width plus 8 padding, or 180
        /// when there is no parent RectTransform.
        /// </summary>
        public float MaxRulerLength => Container?.Width() + Padding * 2 ?? 180;

        private float _customScale;

        public void UpdateRuler()
        {
            // Skipped while the camera is switching, so the previous bar and text stay in place.
            if (CameraManager.Instance.InCameraSwitchTransition) return;
            try
            {
                int length = (int)(Screen.width * MainCanvas.CanvasScale / 2);
                int height = (int)(Screen.height * MainCanvas.CanvasScale / 2);
        
                // Start and end lie on a vertical line through the screen centre, MaxRulerLength
                // apart.
                var start = new Vector2(length, height - MaxRulerLength / 2);
                var end = new Vector2(length, height + MaxRulerLength / 2);
                var worldPointStart = CameraManager.Instance.Camera.ScreenToWorldPoint(start);
                var worldPointEnd = CameraManager.Instance.Camera.ScreenToWorldPoint(end);

                var geoStart = AppManagers.MapManager.Instance.WorldToGeoPosition(worldPointStart);
                var geoEnd = AppManagers.MapManager.Instance.WorldToGeoPosition(worldPointEnd);
                // The two geo components are swapped before measuring.
                var geoStartFixed = new Vector2d(geoStart.y, geoStart.x);
                var geoEndFixed = new Vector2d(geoEnd.y, geoEnd.x);

                // CheapRuler's distance factors depend on the latitude it is built with, here
                // CurrentLatLon.x, and the result is in kilometres.
                var cameraToMapDistance = MapBoxExtensions.Distance(
                    new CheapRuler(AppManagers.MapManager.Instance.CurrentLatLon.x, CheapRulerUnits.Kilometers),
                    geoStartFixed, geoEndFixed);

                float rulerWidth = MaxRulerLength;

                // Takes the first snap in array order that is not larger than the measured
                // distance, then stops by pushing i past the end. Example: with width 180, a
                // measured 3.7 km and a snap of 2 km, the width becomes 180 × 2 / 3.7 ≈ 97.3,
                // which is then divided by CanvasScale. If no snap fits, the width stays
                // MaxRulerLength and the unsnapped distance is shown.
                for (int i = 0; i < RulerExtensions.GeoSnaps.Length; i++)
                {
                    if (RulerExtensions.GeoSnaps[i] > cameraToMapDistance) continue;

                    float scaleModifier = RulerExtensions.GeoSnaps[i] / (float)cameraToMapDistance;
                    rulerWidth *= scaleModifier;
                    rulerWidth /= MainCanvas.CanvasScale;
                    cameraToMapDistance = RulerExtensions.GeoSnaps[i];

                    i = RulerExtensions.GeoSnaps.Length;
                }

                ScaleRuler.sizeDelta = new Vector2(Mathf.Min(rulerWidth), LineThickness);

                RulerText.text =
                    $"{Math.Round(cameraToMapDistance.ConvertTo(_currentUnit), 2)} {RulerExtensions.UnitNameShort[_currentUnit]}";
            }
            catch (Exception e)
            {
                // Any failure is only logged; the bar and text keep their previous values.
                Debug.LogError("Error in UpdateRuler: " + e.Message);
            }
        }
    }
}
