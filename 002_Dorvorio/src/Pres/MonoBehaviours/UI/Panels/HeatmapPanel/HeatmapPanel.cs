/*
 * Shows a map heatmap of one chosen trace or major element across wellbores. Picking an item in
 * the periodic table widget or the molecules widget clears the other widget's selection, so only
 * one item is active at a time. LoadHeatmap then either redraws from cached filter data or fetches
 * that data once through a tag-filtered search. The fetched per-wellbore filter values are kept by
 * wellbore id in _filterData. RedrawHeatmap reads the chosen item's symbol from each entry, hands
 * the id-to-value map to WellboreHeatmapManager and fills the legend with the value range and
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.API.Filter;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.Map.Content.WellboreHeatmap;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Startup;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sirenix.Utilities;
using UnityEngine;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.HeatmapPanel
{
    public class HeatmapPanel : UiPanel
    {
        public override AppManagers.UiManager.UiSectionRef SectionRef => AppManagers.UiManager.UiSectionRef.Ignore;
        protected override string InitialPanelName => "Wellbore heatmap";
        
        private HeatmapPanelContent _content;
        public override bool DestroyOnClose => true;

        /// <summary>
        /// Filter values per wellbore id, filled from the search response. While this is empty,
        /// HasFilterData is false and the next selection starts a fetch.
        /// </summary>
        readonly Dictionary<Guid, JToken> _filterData = new Dictionary<Guid, JToken>();
        /// <summary>
        /// Values for the selected item only, rebuilt on every redraw and passed to
        /// WellboreHeatmapManager.InitHeatmap.
        /// </summary>
        readonly Dictionary<Guid, float> _heatmapValuesCache = new Dictionary<Guid, float>();
        
        public override UiPanel InitPanel()
        {
            _content = Instantiate(AppManagers.UiManager.Instance.UiContainer.Panels.HeatmapPanelContentPrefab);
            InitUiPanel(_content.RectTr());

            WellboreHeatmapManager.Init();
            
            _content.PeriodicTableButton.onClick.AddListener(_periodicTableWidget.Open);
            _content.MoleculesButton.onClick.AddListener(_moleculesWidget.Open);
            
            _content.ElementIcon.SetIcon(PlotItemType.TraceElement);
            _content.MoleculesIcon.SetIcon(PlotItemType.MajorElement);
            
            _content.SetHasContent(false);
            // The clear button sets _heatmapOff, which keeps CanDrawHeatmap false until the next
            // selection resets it in LoadHeatmap.
            _content.ClearButton.onClick.AddListener(() =>
            {
                _heatmapOff = true;
                WellboreHeatmapManager.Clear();
                _content.SetHasContent(false);
            });

            // Both widgets use single selection, so the first item of each change is the whole
            // selection.
            PeriodicTableSelection.SetSelectionType(Components.ListSelectionInput.SelectionType.Single);
            PeriodicTableSelection.SetInactiveFromXrf();
            PeriodicTableSelection.OnSelectionChanged += LoadHeatmap;
            
            _moleculesWidget.InitBase();
            _moleculesWidget.InitSelection(Components.ListSelectionInput.SelectionType.Single);
            _moleculesWidget.SelectionInput.OnSelectionChanged += LoadHeatmap;

            // The subscriptions are on widgets held by the UI container rather than by this panel,
            // so they are removed when the panel is destroyed, which DestroyOnClose makes happen
            // on close.
            OnDestroying += () =>
            {
                PeriodicTableSelection.OnSelectionChanged -= LoadHeatmap;
                _moleculesWidget.SelectionInput.OnSelectionChanged -= LoadHeatmap;
            };
            
            // Closing drops the cached filter data, so the next selection after reopening fetches
            // it again.
            OnClose += ClearCache;
            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);
        }

        private PeriodicTableWidget _periodicTableWidget => AppManagers.UiManager.Instance.UiContainer.Widgets.PeriodicTable;
        private PeriodicTableSelectionInput PeriodicTableSelection => _periodicTableWidget.SelectionSelectionInput;

        private MoleculesWidget _moleculesWidget => AppManagers.UiManager.Instance.UiContainer.Widgets.Molecules;

        /// <summary>
        /// Selection events pass a sequence, and only its first item is used. An empty selection
        /// yields null, and the overload below then clears the map.
        /// </summary>
        private void LoadHeatmap(IEnumerable<IPlotItem> elements)
        {
            LoadHeatmap(elements.FirstOrDefault());
        }
        
        private void LoadHeatmap(IPlotItem element)
        {
            _heatmapOff = false;
            
            // This is set while the other widget's selection is cleared below. If that clearing
            // raises its selection event and re-enters here, the call returns without replacing
            // _selectedPlotItem.
            if (_switchingTypeInput) return;
            
            _selectedPlotItem = element;
            if (element != null)
            {
                _switchingTypeInput = true;
                
                // Keeps trace and major element selections exclusive: picking a trace element
                // empties the molecules selection, and picking a major element empties the
                // periodic table. Any other item type throws.
                switch (element.ItemType)
                {
                    case PlotItemType.TraceElement:
                        _moleculesWidget.ClearSelection();
                        break;
                    case PlotItemType.MajorElement:
                        _periodicTableWidget.SelectionSelectionInput.ClearSelection();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                _switchingTypeInput = false;

                // Filter data is fetched once and reused. While a request is pending, further
                // selections only update _selectedPlotItem, and the response's redraw uses
                // whatever is selected then.
                if (HasFilterData)
                {
                    RedrawHeatmap();
                }
                else if (!_pendingRequest)
                {
                    _heatmapDataIsLoading = true;
                    const string filterName = "Released Wells Initiative FilterData";
                    // The three conditions are joined with and: content of type FilterData whose
                    // reference type is NpdWellbore and whose tag equals filterName.
                    var filter = new SearchFilterDto(new[]
                    {   
                        new QueryParameterDto("and", "ContentType", "=", "FilterData"),
                        new QueryParameterDto("and", "ReferenceContentType", "=", "NpdWellbore"),
                        new QueryParameterDto("and", "Tag", "=", $"{filterName}"),
                    });

                    _content.SetIsLoading(true);
                    
                    _pendingRequest = true;
                    SessionManager.Instance.WebClient.Search(filter, (request, response) =>
                    {
                        _pendingRequest = false;
                        
                        _content.SetIsLoading(false);
                        
                        if (response != null && response.IsSuccess)
                        {
                            try
                            {
                                // Expects a JSON object whose result token holds objects, each
                                // with a ReferenceContentId string and a FilterValues token keyed
                                // by item symbol.
                                var filterDataSummary = JsonConvert
                                    .DeserializeObject<JObject>(response.DataAsText).GetValue("result");
                                _filterData.Clear();
                                foreach (var f in filterDataSummary.Values<JObject>())
                                {
                                    // An unparsable id, or an id already added, throws here. The
                                    // catch below writes the exception to the console, keeps the
                                    // entries added before it and leaves _heatmapDataIsLoading
                                    // true.
                                    var id = Guid.Parse(f.GetValue("ReferenceContentId").Value<string>());
                                    var fd = f.GetValue("FilterValues");
                                    _filterData.Add(id, fd);
                                }
                                _heatmapDataIsLoading = false;
                                RedrawHeatmap();
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }
                        }
                    });
                }
            }
            else
            {
                WellboreHeatmapManager.Clear();
            }
        }

        private void RedrawHeatmap()
        {
            // Clears the cache so the map shows only the current item. When nothing can be drawn,
            // the content is hidden and the map is cleared instead.
            _heatmapValuesCache.Clear();
            _content.SetHasContent(CanDrawHeatmap);
            if (!CanDrawHeatmap)
            {
                WellboreHeatmapManager.Clear();
                return;
            }

            _content.SelectedElementIcon.SetIcon(_selectedPlotItem.ItemType);
            foreach (var kvp in _filterData)
            {
                // Reads the property named by the item's symbol from each wellbore's FilterValues
                // and converts it to float.
                var val = kvp.Value.Value<float>(_selectedPlotItem.Symbol);
                _heatmapValuesCache.Add(kvp.Key, val);
            }
            WellboreHeatmapManager.InitHeatmap(_heatmapValuesCache, _selectedPlotItem);

            _content.SelectedElementIcon.SetOverrideColor(_selectedPlotItem.Color);
            _content.SelectedElementSymbol.text = _selectedPlotItem.Name;
            // Range over all wellbore values for the legend. For example, values 0.5 and 12.345
            // give the text 0.50 to 12.35, followed by the unit symbol from GetUnit.
            var range = _heatmapValuesCache.Values.ValueRange(float.MinValue, float.MaxValue);
            var rangeText = $"{range.From:0.00} to {range.To:0.00}";

            Debug.Log("Element value range: "+_selectedPlotItem.Symbol + ": "+ rangeText);
            _content.SelectedValueRangeSummary.text =
                $"Value range: {rangeText} {GetUnit(_selectedPlotItem).Symbol()}";
        }

        /// <summary>
        /// Trace elements are shown in ppm and major elements in percent; any other item type
        /// throws NotSupportedException.
        /// </summary>
        private UnitType GetUnit(IPlotItem item)
        {
            switch (item.ItemType)
            {
                case PlotItemType.TraceElement:
                    return UnitType.Ppm;
                case PlotItemType.MajorElement:
                    return UnitType.Percentage;
                default:
                    throw new NotSupportedException();
            }
        }
        
        public void ClearCache()
        {
            _filterData.Clear();
        }

        private bool _heatmapOff;
        private IPlotItem _selectedPlotItem;

        private bool HasFilterData => _filterData.Count > 0;
        private bool _heatmapDataIsLoading;

        private bool _switchingTypeInput;
        private bool _pendingRequest;
        /// <summary>
        /// False after the clear button. Otherwise it is true while data is loading, or when an
        /// item is selected and filter data exists.
        /// </summary>
        private bool CanDrawHeatmap => !_heatmapOff && (_heatmapDataIsLoading || _selectedPlotItem != null && HasFilterData);
    }
}
