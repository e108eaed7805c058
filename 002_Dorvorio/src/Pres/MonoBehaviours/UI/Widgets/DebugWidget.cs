/*
 * Shows a small debug panel with the camera zoom, the current UTM zone, a frame rate averaged
 * about once a second and an optional WebGL memory log. InitWidget applies the theme, hooks
 * Update2 into the base widget's OnUpdate event and sizes the panel. Update2 then refreshes the
 * zoom and zone text on each update and collects frame-rate samples, which OnSecondTick averages
 * and clears.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Pres.Utils.WebGlUtils;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Startup;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Widgets
{
    public class DebugWidget : UiWidget
    {
        public Image Bg;
        [Space]
        public TMP_Text ZoomLevelText;
        public TMP_Text UtmZoneText;
        public TMP_Text NavHandlerZoomText;
        public TMP_Text FpsText;
        public TMP_Text WebGlMemoryLog;

        /// <summary>
        /// Counts down from one second in unscaled time; it starts at zero, so the first update
        /// already fires OnSecondTick with a single sample.
        /// </summary>
        private float _secondTick;
        /// <summary>
        /// Instantaneous frame rates gathered since the last tick, emptied by OnSecondTick.
        /// </summary>
        private List<float> _avgRate;

        protected override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Widgets");

        protected override UiWidget InitWidget()
        {
            SetTheme2(ApplicationSettings.Theme.UiStyle);

            OnUpdate += Update2;
            _avgRate = new List<float>();

            WebGlMemoryLog.gameObject.SetActive(false);
            // The log was just deactivated, so this resolves to a width of 120 with y set to zero.
            RectTr.sizeDelta = Vector2.right * (WebGlMemoryLog.gameObject.activeSelf ? 160 : 120);

            return this;
        }

        protected override void SetTheme2(IUiStyle style)
        {
            Bg.color =  style.WidgetBackgroundColor;
            foreach (var text in new[]{ZoomLevelText, UtmZoneText, FpsText})
            {
                text.StyleText(TextType.Regular);
            }
        }
        
        void Update2()
        {
            ZoomLevelText.text = $"Zoomlevel: {CameraManager.Instance.ActiveCamera.CameraZoom:0.00}";
            UtmZoneText.text = $"UtmZone: {MapManager.Instance.CurrentUtmZone}";

            _secondTick -= Time.unscaledDeltaTime;
            _avgRate.Add(1.0f / Time.unscaledDeltaTime);

            // The counter is reset to 1 rather than carried over, so at 60 fps roughly 60 samples
            // feed each average.
            if (_secondTick < 0)
            {
                _secondTick = 1;
                OnSecondTick();
            }
        }

        void OnSecondTick()
        {
            // Never empty here, because Update2 adds a sample before calling this.
            FpsText.text = $"Fps: {_avgRate.Average():0.00}";
            _avgRate.Clear();

            //Memory:
            if (WebGlMemoryLog.gameObject.activeSelf)
            {
                WebGlMemoryLog.text = "WebGL memory log: \n" + WebGlExtensions.GetMemoryLog();
            }
        }

        public override WidgetPrefs GetDefaultPrefs()
        {
            return new WidgetPrefs(show: false, dockAtBottom: false, normalizedPos: new Vector2(0, 0.2f));
        }
    }
}
