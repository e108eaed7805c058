/*
 * Shows one wellbore in the map object taskbar. Init stores the wellbore's wellpath, labels the
 * row with the wellbore name and wires the button to open the info panel for it. SetTheme then
 * styles the button, label, drawer and background. DrawFilter and DrawCamera each clear and redraw
 * their own primitive canvas: the first draws the eligible depth, coal and pay ranges as vertical
 * segments, and the second draws the visible depth window and a pointer mark. Both read their
 * colors from the current application theme rather than from a style passed in.
 */
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using PrimitiveUI;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath {
    public class WellpathTaskbarItem : MonoBehaviour {
        private Dorvorio.Pres.MapObjects.WellboreData.Wellpath _wellpath;

        #region Editor fields

        [SerializeField]
        private Button _infopanelButton;
        [SerializeField]
        private TextMeshProUGUI _label;
        [SerializeField]
        private DrawerRect _mapDrawer;
        [SerializeField]
        private Image _drawerBackground;
        [SerializeField]
        private PrimitiveCanvas _filterCanvas;
        [SerializeField]
        private PrimitiveCanvas _cameraCanvas;


        #endregion
        
        public bool HasCpi => true;

        #region Init
        /// <summary>
        /// Returns itself so creation and setup can be chained; calling it again adds a second info
        /// panel listener alongside the first.
        /// </summary>
        public WellpathTaskbarItem Init(Wellbore wellbore) {
            _wellpath = wellbore.Wellpath;
            _infopanelButton.onClick.AddListener(() => InfoPanel.OpenInfoPanel(wellbore));

            _mapDrawer.gameObject.SetActive(false);
            _label.gameObject.SetActive(true);
            _label.text = wellbore.Name;
            return this;
        }
        #endregion

        #region Setting theme and UI state
        public void SetTheme(IUiStyle style) {
            ComponentStyling.StyleSelectable(_infopanelButton, style);
            ComponentStyling.StyleTextKeepSize(_label);

            _mapDrawer.SetTheme(style);
            _drawerBackground.color = style.UiDark;
        }
        #endregion

        #region Drawing filter and camera
        public void DrawFilter(FloatRange depth, FloatRange[] payRanges, FloatRange[] coalRanges) {
            var style = ApplicationSettings.Theme.UiStyle;
            // Clearing first stops segments from an earlier call from accumulating when the filter
            // is redrawn.
            _filterCanvas.Clear();

            DrawSegment(_filterCanvas, depth, style.IconColor.Alpha(0.25f)); // Total eligible range

            // Coal ranges are optional and skipped when null, whereas pay ranges are drawn after
            // both the total range and the coal segments.
            if (coalRanges != null)
                coalRanges.ForEach(r => DrawSegment(_filterCanvas, r, Color.black)); // Coal

            payRanges.ForEach(r => DrawSegment(_filterCanvas, r, style.UiYellow)); // Pay
        }

        public void DrawCamera(FloatRange visibleRange, float pointer) {
            var style = ApplicationSettings.Theme.UiStyle;
            _cameraCanvas.Clear();

            // A closed outline across the full canvas width, from the start to the end of the
            // visible range; the absolute 2-unit stroke keeps its width fixed regardless of scale.
            _cameraCanvas.DrawPath(
                new[] {
                    new Vector2(0, visibleRange.From), new Vector2(1, visibleRange.From),
                    new Vector2(1, visibleRange.To), new Vector2(0, visibleRange.To)
                },
                new StrokeStyle(style.IconColor, 2, StrokeScaleMode.Absolute), closed: true);

            var tickStyle = new StrokeStyle(style.IconColor, 1, StrokeScaleMode.Absolute);
            // Two short ticks, one at each side edge, mark the pointer depth.
            _cameraCanvas.DrawLine(new Vector2(0,     pointer), new Vector2(0.2f, pointer), tickStyle);
            _cameraCanvas.DrawLine(new Vector2(0.8f,     pointer), new Vector2(1,     pointer), tickStyle);
        }
        #endregion

        #region Updating UI
        public void UpdatePayGrossText(float range, float match) {
            if(!HasCpi)
                return;

            // For example, 30 m of match over a 120 m range gives 0.25; a zero range with zero
            // match gives NaN, which is shown as 0.
            float payGross = match / range;
            var value = float.IsNaN(payGross) ? "0" : payGross.ToString();
            string netPayGross = $"Net(pay)/gross: {match}m / {range}m : {value:0.00}";
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Each segment is drawn at the horizontal center, with the range's depth values used
        /// directly as its vertical endpoints.
        /// </summary>
        private void DrawSegment(PrimitiveCanvas canvas, FloatRange range, Color color)
            => canvas.DrawLine(new Vector2(0.5f, range.From), new Vector2(0.5f, range.To),
                new StrokeStyle(color, 1, StrokeScaleMode.Relative));
        #endregion
    }
}
