/*
 * Shows a menu of plot sources for bar, scatter or pie plots, built from a source array supplied
 * by the caller instead of fixed items. Init drops earlier groups and builds one menu-row array
 * per plot type. It tells the selector which types have rows and fills the options layout for the
 * default type. The selector's OnChanged refills the layout with the chosen type's rows. Clicking
 * a row raises OnSourceSelected with the plot type that row's group was built for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.Theme;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public class GenericPlotSourcePopup : PopupPanel
    {
        [SerializeField, Space(10)] PlotTypeSelectorUi _plotTypeSelector;
        [SerializeField] OptionsLayout _optionsLayout;
        
        public Action<PlotType, PlotSource> OnSourceSelected;

        /// <summary>
        /// Static buffer shared by all instances and reused by every CreateGroup call. It is
        /// cleared first and copied with ToArray, so each group gets its own array.
        /// </summary>
        private static readonly List<IMenuRow> _plotSourceRowCache = new ();
        
        IMenuRow[] _barPlots;
        IMenuRow[] _scatterPlots;
        IMenuRow[] _piePlots;
        
        bool _baseInited;

        void InitBase()
        {
            if (_baseInited) return;
            _baseInited = true;

            _plotTypeSelector.Init(true, true, true);
            _plotTypeSelector.OnChanged = SetPlotType;
            
            // The options layout is cleared only on first setup.
            _optionsLayout.Clear();
        }

        public void Init(PlotSource[] sources, PlotType defaultPlotType, bool showPlotTypeUi)
        {
            InitBase();
            Clear();
            
            // Bar takes every source. Scatter and pie keep only sources whose ItemType is in
            // PlotUtility's type lists.
            _barPlots = SetBarPlots();
            _scatterPlots = CreateGroup(PlotType.Scatter, s => PlotUtility.ScatterPlotTypes.Contains(s.ItemType));
            _piePlots = CreateGroup(PlotType.Pie, s => PlotUtility.PieChartPlotTypes.Contains(s.ItemType));
            
            _plotTypeSelector.Init(_barPlots.HasContent(), _scatterPlots.HasContent(), _piePlots.HasContent());
            _plotTypeSelector.SetPlotType(defaultPlotType);

            // Fills the options layout for the default type; the selector is then shown or hidden
            // per showPlotTypeUi.
            SetPlotType(defaultPlotType);
            _plotTypeSelector.gameObject.SetActive(showPlotTypeUi);
            
            return;

            IMenuRow[] SetBarPlots()
            {
                return CreateGroup(PlotType.Bar, _ => true);
            }
            
            IMenuRow[] CreateGroup(PlotType plotType, Func<PlotSource, bool> supportsPlotType)
            {
                _plotSourceRowCache.Clear();

                foreach (var plotSource in sources.Where(supportsPlotType))
                {
                    // Each row's action captures its group's plotType, so a source clicked in the
                    // scatter list reports Scatter.
                    _plotSourceRowCache.Add(new LabeledAction(PlotUtility.Name(plotSource.ItemType), () => OnSourceSelected?.Invoke(plotType, plotSource)));
                }

                // An empty group is stored as null rather than as an empty array.
                if (_plotSourceRowCache.Count == 0) return null;
                return _plotSourceRowCache.ToArray();
            }
        }

        private void SetPlotType(PlotType plotType)
        {
            IMenuRow[] options = GetOptions();
            // When the chosen type has no rows, a single note row is shown in their place.
            _optionsLayout.InitOptions(options.HasContent() ? options : new IMenuRow[] { new MenuRowText("No plot sources available", MenuRowTextType.Note) });

            IMenuRow[] GetOptions()
            {
                return plotType switch
                {
                    PlotType.Bar => _barPlots,
                    PlotType.Scatter => _scatterPlots,
                    PlotType.Pie => _piePlots,
                    _ => throw new ArgumentOutOfRangeException(nameof(plotType), plotType, null) 
                };
            }
        }

        void ClickedSource(PlotSource source)
        {
            OnSourceSelected?.Invoke(_plotTypeSelector.SelectedPlotType, source);
        }

        public void Clear()
        {
            // Drops the row groups only; the options layout keeps whatever it last showed.
            _barPlots = null;
            _scatterPlots = null;
            _piePlots = null;
        }

        protected override void SetTheme2(IUiStyle style)
        {
        }
    }
}
