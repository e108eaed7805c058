/*
 * A preview card showing a well's name, its total plot count, and one pooled PlotTypeIcon per
 * plot. BaseInit must supply the shared icon pool before Init is called, because Init and
 * ClearIcons both use it. Init returns any earlier icons to the pool and then adds bar, scatter
 * and pie icons in that order. The label shows the sum of the three counts; for example, counts 2,
 * 1 and 0 give "3 plots", two bar icons and one scatter icon.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Sentry;
using TMPro;
using UnityEngine;
using UnityEngine.UI;



namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class WellPreviewUi : MonoBehaviour {
        [SerializeField] private TMP_Text _nameLabel;
        [SerializeField] private TMP_Text _plotCountLabel;
        [SerializeField] private RectTransform _iconsGrid;
        private readonly List<PlotTypeIcon> _activeIcons = new List<PlotTypeIcon>();
        private Pool<PlotTypeIcon> _iconsPool;

        /// <summary>
        /// Returns this so the call can be chained onto Instantiate inside a pool's factory.
        /// </summary>
        public WellPreviewUi BaseInit(Pool<PlotTypeIcon> iconsPool) {
            _iconsPool = iconsPool;
            return this;
        }

        public void Init(string wellName, int barPlotCount, int scatterPlotCount, int piePlotCount) {

            _nameLabel.text = wellName;
            _plotCountLabel.text = $"{barPlotCount + scatterPlotCount + piePlotCount} plots";

            ClearIcons();
            AddPlotTypeIcons(PlotType.Bar, barPlotCount);
            AddPlotTypeIcons(PlotType.Scatter, scatterPlotCount);
            AddPlotTypeIcons(PlotType.Pie, piePlotCount);

            void AddPlotTypeIcons(PlotType plotType, int count)
            {
                // A count of zero or less adds no icons.
                for (var i = 0; i < count; i++)
                {
                    var nextIcon = _iconsPool.Get();
                    _activeIcons.Add(nextIcon);
                    nextIcon.SetIcon(plotType);
                    // Pooled icons are created under another parent, so each one is moved into
                    // this card's grid and placed last to keep the type order.
                    nextIcon.RectTr.SetParent(_iconsGrid);
                    nextIcon.RectTr.SetAsLastSibling();
                    nextIcon.gameObject.SetActive(true);
                }
            }
        }

        public void SetTheme(IUiStyle style) {
            ComponentStyling.StyleText(_nameLabel, TextType.Regular);
            ComponentStyling.StyleText(_plotCountLabel, TextType.Regular);
            _plotCountLabel.SetAlpha(0.75f);

            // Only the icons currently held by this card are themed.
            foreach (var activeIcon in _activeIcons) {
                activeIcon.SetTheme(style);
            }
        }

        public void ClearIcons() => _activeIcons.ReturnToPoolAndClear(_iconsPool);

        public Graphic[] GetGraphics() {
            // Passing true includes inactive PlotTypeIcon children still under the grid. Union
            // adds the two labels and drops any duplicate graphics.
            var iconImageGraphics = _iconsGrid
               .GetComponentsInChildren<PlotTypeIcon>(true)
               .SelectMany(i => i.GraphicParts)
               .Union<Graphic>(new Graphic[] { _nameLabel, _plotCountLabel })
               .ToArray();
            return iconImageGraphics;
        }
    }
}
