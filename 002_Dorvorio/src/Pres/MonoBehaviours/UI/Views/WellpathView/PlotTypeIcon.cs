/*
 * Shows a bar, scatter or pie plot icon, scaled to the component's current width. SetIcon
 * activates only the icon that matches the type and then rescales. Start applies the serialized
 * type, and any change to the rect's size rescales all three icons again.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sentry;
using UnityEngine;
using UnityEngine.UI;


namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class PlotTypeIcon : MonoBehaviour
    {
        private RectTransform _rectTr;
        [SerializeField] private PlotType _plotType;
        [Space]
        [SerializeField] private CombinedIcon _barPlot;
        [SerializeField] private CombinedIcon _scatterPlot;
        [SerializeField] private CombinedIcon _piePlot;

        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        /// <summary>
        /// Builds a new three-element array on every access.
        /// </summary>
        private CombinedIcon[] All => new[] {_barPlot, _scatterPlot, _piePlot};

        public IEnumerable<Image> GraphicParts => All.SelectMany(i => i.GraphicParts);

        [UsedImplicitly]
        private void Start() => SetIcon(_plotType);

        public void SetIcon(PlotType plotType)
        {
            _plotType = plotType;

            _barPlot.Icon.SetActive(plotType == PlotType.Bar);
            _scatterPlot.Icon.SetActive(plotType == PlotType.Scatter);
            _piePlot.Icon.SetActive(plotType == PlotType.Pie);

            ScaleToFit();
        }

        /// <summary>
        /// Styles the parts of all three icons, not only the active one, so switching type later
        /// needs no restyle.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            foreach (var activeBarIcon in All)
            {
                ComponentStyling.StyleIcons(activeBarIcon.GraphicParts, style);
            }
        }

        /// <summary>
        /// Scales each icon by width over a 30-unit reference. For example, a width of 45 gives a
        /// scale of 1.5, and a width of 0 gives a scale of 0.
        /// </summary>
        private void ScaleToFit()
        {
            var widthPx = RectTr.rect.width;
            const float refSize = 30f;
            var ratio = widthPx / refSize;
            foreach (var combinedIcon in All)
            {
                combinedIcon.Icon.RectTr().localScale = Vector3.one * ratio;
            }
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange() => ScaleToFit();
    }
}
