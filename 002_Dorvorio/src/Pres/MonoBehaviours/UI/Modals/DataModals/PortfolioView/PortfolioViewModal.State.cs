/*
 * Holds the modal's working state and the helpers that read and reset it. RefreshModalError turns
 * the error flags, the lists of assets with missing ownership data and the assets whose loading
 * failed into one tooltip list. GetPlotTypes and GetAllAvailable build legend entries from the
 * graph series that GetGraphsByTabType derives per tab, while GetPlotDirection and
 * GetPlotRenderType decide by series name how each one is drawn. GetCurrentViewSettings snapshots
 * the current view. Clear disposes the loaded assets and returns every flag, list and control to
 * its starting value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.API;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.ProductionProfiles;
using Sentry.Unity;
using UnityEngine;
using DateTime = System.DateTime;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal : ModalBase
    {
        private readonly BoolWatchable _hasOwnershipData = new BoolWatchable();
        /// <summary>
        /// Starts as an empty array, so loops over assets run without a null check; Clear disposes
        /// each entry before replacing the array.
        /// </summary>
        private AssetData[] _assetData = Array.Empty<AssetData>();
        private readonly List<ProfileSetState> _profileSets = new List<ProfileSetState>();
        /// <summary>
        /// Clear keeps these entries but sets each one's Selection to null.
        /// </summary>
        private readonly List<PlotSelection> _savedPlotSelection = new List<PlotSelection>();
        /// <summary>
        /// RefreshFormulasVisible reads this together with _formulaContentHovered, so the formulas
        /// stay shown while either the button or the content is hovered.
        /// </summary>
        private readonly BoolWatchable _formulaButtonHovered = new BoolWatchable();
        private readonly BoolWatchable _formulaContentHovered = new BoolWatchable();
        private readonly SWatchable<FloatRange> _referenceYearRange = new SWatchable<FloatRange>();
        /// <summary>
        /// GetCurrentViewSettings reads the locked bounds from here; Clear resets it to Default so
        /// no years stay locked.
        /// </summary>
        private AxisPlotRenderer.DrawSettings.XAxisSettings.ScaleSettings _yearRangeState =
            AxisPlotRenderer.DrawSettings.XAxisSettings.ScaleSettings.Default;
        private readonly DataStackingType[] _compareSupportTypes = { DataStackingType.Profile, DataStackingType.Asset };
        private readonly BoolWatchable _isLoading = new BoolWatchable();
        private readonly BoolWatchable _isLoadingOwnershipSets = new BoolWatchable();
        private readonly BoolWatchable _isLoadingProfileSets = new BoolWatchable();
        private readonly BoolWatchable _isLoadingOwnership = new BoolWatchable();
        private readonly BoolWatchable _isLoadingOwnershipOwners = new BoolWatchable();
        private readonly BoolWatchable _isPlotInitialized = new BoolWatchable();
        /// <summary>
        /// OnSetFullscreen shrinks this to HierarchyMaxWidthNonFullscreen when fullscreen is turned
        /// off.
        /// </summary>
        private float _hierarchyExpandedWidth = 170f;
        /// <summary>
        /// Clear empties this queue.
        /// </summary>
        private readonly List<AssetData> _dataLoadingQueue = new List<AssetData>();
        private readonly List<AssetData> _pendingDataLoading = new List<AssetData>();
        /// <summary>
        /// Asset names listed in the ownership error tooltip, five per row; the count of entries is
        /// also shown.
        /// </summary>
        private readonly List<string> _assetsWithMissingOwnerships = new List<string>();
        private readonly List<string> _assetsWithMissingOwners = new List<string>();
        private readonly int _maxChunkSize = 15;
        private readonly List<TabType> _tabCache = new List<TabType>();
        /// <summary>
        /// The caches below are reused lists: they are cleared and refilled instead of being
        /// reallocated on each refresh.
        /// </summary>
        private readonly List<float> _valueCache = new List<float>();
        private readonly List<ProfileState> _profilesCache = new List<ProfileState>();
        private bool _hierarchyIsExpanded = true;
        private float _ownershipSidepanelWidth = 124f;
        private readonly List<ILabelPair> _tooltipCache = new List<ILabelPair>();
        private readonly List<string> _stringCache = new List<string>();

        /// <summary>
        /// Rebuilds the error tooltip in a fixed order: general errors, ownership and owner errors
        /// with their asset rows, then failed profile loads. Each entry appears only if its flag is
        /// set or its list has content.
        /// </summary>
        private void RefreshModalError()
        {
            _tooltipCache.Clear();

            if (_hasNoDataError)
            {
                _tooltipCache.Add(new IconLabelPair("No plottable data available", _warningSprite));
            }

            if (_hasProfileSetError)
            {
                _tooltipCache.Add(new IconLabelPair("Failed loading profile sets", _warningSprite));
            }

            if (_hasOwnershipSetsError)
            {
                _tooltipCache.Add(new IconLabelPair("Failed loading ownership sets", _warningSprite));
            }

            if (_hasOwnershipsError)
            {
                _tooltipCache.Add(new LabelContentPair(new IconLabelPair(
                        DorvorioApiClient.GetOwnershipForAssetFailedMessage(_assetsWithMissingOwnerships.Count != 0),
                        _warningSprite),
                    $"{_assetsWithMissingOwnerships.Count}"));
                // Appended right after its header, so the names appear beneath the count.
                _tooltipCache.Add(new LabelGroup(GetAssetRows(_assetsWithMissingOwnerships).ToArray()));
            }

            if (_hasOwnershipOwnerError)
            {
                _tooltipCache.Add(new LabelContentPair(new IconLabelPair(
                        DorvorioApiClient.GetOwnerForAssetFailedMessage(_assetsWithMissingOwners.Count != 0),
                        _warningSprite),
                    $"{_assetsWithMissingOwners.Count}"));
                _tooltipCache.Add(new LabelGroup(GetAssetRows(_assetsWithMissingOwners).ToArray()));
            }

            // Assets that failed to load profiles are found from each asset's own HasError.
            var failedLoadingAssets = _assetData.Where(a => a.HasError).ToArray();

            if (failedLoadingAssets.HasContent())
            {
                // The separator goes in only when earlier errors exist, so the tooltip never
                // starts with a line.
                if (_tooltipCache.HasContent())
                {
                    _tooltipCache.Add(Separator.Line);
                }
                
                _tooltipCache.Add(
                    new LabelContentPair(new IconLabelPair("Failed loading profiles", _warningSprite),
                        $"({failedLoadingAssets.Length})"));
                foreach (var asset in failedLoadingAssets)
                {
                    _tooltipCache.Add(new MapObjectLabelPair(asset.Asset));
                }
            }

            // ToArray hands UpdateError its own array, so clearing _tooltipCache on the next
            // refresh does not change what was passed.
            UpdateError(_tooltipCache.ToArray());
            
            // Joins names into rows of at most five, comma separated. For seven names a to g it
            // yields "a, b, c, d, e" and then "f, g". An empty list yields no rows.
            static IEnumerable<ILabelPair> GetAssetRows(List<string> assets)
            {
                var maxAssetsPerErrorRow = 5;
                var currentlyAdded = 0;
                var currentString = "";
                foreach (var asset in assets)
                {
                    currentlyAdded++;

                    currentString += $"{asset}, ";
                    if (currentlyAdded >= maxAssetsPerErrorRow)
                    {
                        // TrimEnd strips the trailing ", " left by the last name.
                        yield return new IconLabelPair(currentString.TrimEnd(',', ' ').Trim(), null);
                        currentString = "";
                        currentlyAdded = 0;
                    }
                }

                // Emits the last partial row; nothing is emitted when the count was an exact
                // multiple of five.
                if (!currentString.IsNullOrEmpty())
                {
                    yield return new IconLabelPair(currentString.TrimEnd(',', ' ').Trim(), null);
                }
            }
        }

        private void RefreshIsInteractable()
        {
            // Input controls fade out while loading or while an error is shown.
            var visible = !_isLoading && !_hasError;
            foreach (var element in _inputFaders)
            {
                element.SetVisible(visible);
            }
        }

        private void RefreshFormulasVisible()
        {
            // Does nothing if the delay object is not set.
            _showFormulasDelay?.Set(_formulaButtonHovered || _formulaContentHovered, true);
        }

        public PortfolioViewSettings GetCurrentViewSettings()
        {
            // selectedTypes stays null when the legend has no selection.
            var selectedTypes = _mainPlotRenderer.PlotLegendSelection.Selection?.Select(s => s.Label).ToArray();
            // Locked year bounds are rounded to whole years, so 2024.6 becomes 2025; an unlocked
            // bound stays null.
            int? lockedFromValue = _yearRangeState.LockedFromValue.HasValue
                ? Mathf.RoundToInt(_yearRangeState.LockedFromValue.Value)
                : null;
            int? lockedToValue = _yearRangeState.LockedToValue.HasValue
                ? Mathf.RoundToInt(_yearRangeState.LockedToValue.Value)
                : null;
            return new PortfolioViewSettings(
                _assetData.Select(a => a.Asset).ToArray(), 
                _hierarchy.GetSettings(),
                _licenceesUi.GetCurrentSettings(),
                _currentTab,
                _renderedStackingType,
                _stackGroups, 
                _hcUnit, 
                selectedTypes, 
                lockedFromValue,
                lockedToValue, 
                NPVDiscountRate,
                _npvShowAllYearsToggle.isOn);
        }

        /// <summary>
        /// Rich-text label for hydrocarbon volumes: with millSm3oe Production and Reserves share
        /// the same unit, otherwise they show different units.
        /// </summary>
        private string HcLabel => _hcUnit == HcUnit.millSm3oe
            ? "mill. Sm<sup><size=16>3</size></sup> o.e."
            : "kboepd";

        private string RnrLabel => _hcUnit == HcUnit.millSm3oe
            ? "mill. Sm<sup><size=16>3</size></sup> o.e."
            : "mmboe";

        /// <summary>
        /// Matches GetGraphLabel except on Economics, where the axis label adds the real and
        /// nominal note. A tab outside the four listed throws.
        /// </summary>
        private string GetUnit(TabType tab)
        {
            return tab switch
            {
                TabType.Production => HcLabel,
                TabType.Economics => "MNOK",
                TabType.Emissions => "mill. tonnes",
                TabType.ReservesAndResources => RnrLabel,
                _ => throw new ArgumentOutOfRangeException(nameof(tab), tab, null)
            };
        }

        private string GetGraphLabel(TabType tab)
        {
            return tab switch
            {
                TabType.Production => HcLabel,
                TabType.Economics => "MNOK forecast real term, historical nominal",
                TabType.Emissions => "mill. tonnes",
                TabType.ReservesAndResources => RnrLabel,
                _ => throw new ArgumentOutOfRangeException(nameof(tab), tab, null)
            };
        }

        /// <summary>
        /// Keys must match the series names built in GetGraphsByTabType exactly. Cost and tax
        /// series plot inverted, and NPV appears only in tooltips.
        /// </summary>
        private PlotDirection GetPlotDirection(string type)
        {
            return type switch
            {
                "Capex" => PlotDirection.Inverse,
                "Opex" => PlotDirection.Inverse,
                "Tax payable" => PlotDirection.Inverse,
                "NPV a.t." => PlotDirection.TooltipOnly,
                _ => PlotDirection.Standard
            };
        }

        /// <summary>
        /// Cash flow is drawn as a line and NPV as points; every other series is a bar.
        /// </summary>
        private GraphPlotType GetPlotRenderType(string type)
        {
            return type switch
            {
                "Cash flow a.t." => GraphPlotType.Line,
                "NPV a.t." => GraphPlotType.Point,
                _ => GraphPlotType.Bar,
            };
        }

        /// <summary>
        /// Legend entries for a stacking type. Asset stacking lists the licensee companies of each
        /// share whose ownership set is among the prioritized sets in the licensees UI. All other
        /// stacking types list one entry per plot type, colored through ColorManager.
        /// </summary>
        private ColorLabelPair[] GetAllAvailable(TabType tab, DataStackingType stackingType)
        {
            switch (stackingType)
            {
                case DataStackingType.Asset:
                    // Assets with no shares are skipped before flattening.
                    return _assetData.Where(d => d.Shares.HasContent())
                        .SelectMany(d => d.Shares)
                        .Where(l => _licenceesUi.PrioritizedSets.Select(s => s.Set.Name).ToArray()
                            .Contains(OwnershipUi.GetOwnershipSetName(_availableOwnershipSets, l)))
                        .SelectMany(s => s.Licensees)
                        .Select(l => new ColorLabelPair(l.CompanyName, l.CompanyColor))
                        .ToArray();
                case DataStackingType.Profile:
                case DataStackingType.Linear:
                case DataStackingType.Company:
                case DataStackingType.Phase:
                case DataStackingType.Scenario:
                case DataStackingType.Results:
                    var colorManager = AppManagers.Singleton<ColorManager>.Instance;
                    return GetPlotTypes(tab)
                        .Select(n => new ColorLabelPair(n, Utility.GetColor(tab, n, _summaryColor, colorManager)))
                        .ToArray();
                default:
                    // Any stacking type not named above throws.
                    throw new ArgumentOutOfRangeException(nameof(stackingType), stackingType, null);
            }
        }

        /// <summary>
        /// Collects distinct series names across every loaded profile in order of first appearance.
        /// A profile is skipped if it has an error for the tab or has no data for it.
        /// </summary>
        private string[] GetPlotTypes(TabType tab)
        {
            // Reserves and resources reuse the production series names, because GetGraphsByTabType
            // has no branch for that tab and would throw.
            if (tab == TabType.ReservesAndResources)
            {
                tab = TabType.Production;
            }

            _stringCache.Clear();
            foreach (var profileState in _assetData.SelectMany(a => a.Profiles.Values.SelectMany(l => l)))
            {
                if (profileState.GetHasError(tab)) continue;

                var graphs = GetGraphsByTabType(tab, profileState.Profile);
                if (graphs == null) continue;
                foreach (var graph in graphs)
                {
                    if (_stringCache.Contains(graph.Type)) continue;
                    _stringCache.Add(graph.Type);
                    // NPV is not a stored series. It is listed right after "Cash flow a.t.", so a
                    // profile with cash flow yields Opex, Capex, Tax payable, Revenue, Cash flow
                    // a.t., NPV a.t.
                    if (graph.Type == "Cash flow a.t.")
                    {
                        _stringCache.Add("NPV a.t.");
                    }
                }
            }

            // The cache is copied and then cleared, so the shared list is left empty for the next
            // caller.
            var arr = _stringCache.ToArray();
            _stringCache.Clear();
            return arr;
        }


        /// <summary>
        /// Turns one profile into named series for a tab, each built from that data block's time
        /// values and one value array cast to float. Each local builder returns null when the
        /// profile has no data of its kind, and callers skip that profile.
        /// </summary>
        private GraphValues[] GetGraphsByTabType(TabType tabType, ProductionProfile model)
        {
            GraphValues[] GetProductionGraphs(ProductionProfile profile)
            {
                if (!profile.HasProductionData())
                {
                    return null;
                }

                var oilGraph = new GraphValues("Oil",
                    profile.ProductionValues.TimeValues.ToArray(),
                    profile.ProductionValues.OilValuesBase.Select(x => (float)x).ToArray());
                var gasGraph = new GraphValues("Gas",
                    profile.ProductionValues.TimeValues.ToArray(),
                    profile.ProductionValues.GasValuesBase.Select(x => (float)x).ToArray());
                var condGraph = new GraphValues("Cond",
                    profile.ProductionValues.TimeValues.ToArray(),
                    profile.ProductionValues.CondensateValuesBase.Select(x => (float)x).ToArray());
                var nglGraph = new GraphValues("NGL",
                    profile.ProductionValues.TimeValues.ToArray(),
                    profile.ProductionValues.NglValuesBase.Select(x => (float)x).ToArray());
                var summaryGraph = new GraphValues("Summary",
                    profile.ProductionValues.TimeValues.ToArray(),
                    profile.ProductionValues.SummaryValuesBase.Select(x => (float)x).ToArray());
                // The array order sets the order of first appearance in GetPlotTypes.
                return new[] { oilGraph, nglGraph, condGraph, gasGraph, summaryGraph };
            }

            GraphValues[] GetCashFlowGraphs(ProductionProfile profile)
            {
                if (!profile.HasCashFlowData())
                {
                    return null;
                }

                var opexGraph = new GraphValues("Opex",
                    profile.CashFlowValues.TimeValues.ToArray(),
                    profile.CashFlowValues.OpexValuesBase.Select(x => (float)x).ToArray());
                var capexGraph = new GraphValues("Capex",
                    profile.CashFlowValues.TimeValues.ToArray(),
                    profile.CashFlowValues.CapexValuesBase.Select(x => (float)x).ToArray());
                var taxPayableGraph = new GraphValues("Tax payable",
                    profile.CashFlowValues.TimeValues.ToArray(),
                    profile.CashFlowValues.TaxPayableValuesBase.Select(x => (float)x).ToArray());
                var preTaxCashFlowGraph = new GraphValues("Cash flow a.t.",
                    profile.CashFlowValues.TimeValues.ToArray(),
                    profile.CashFlowValues.PostTaxCashFlowValuesBase.Select(x => (float)x).ToArray());
                var revGraph = new GraphValues("Revenue",
                    profile.CashFlowValues.TimeValues.ToArray(),
                    profile.CashFlowValues.RevenueValuesBase.Select(x => (float)x).ToArray());
                return new[] { opexGraph, capexGraph, taxPayableGraph, revGraph, preTaxCashFlowGraph };
            }

            GraphValues[] GetEmissionGraphs(ProductionProfile profile)
            {
                if (!profile.HasEmissionsData())
                {
                    return null;
                }

                // Series names hold rich-text subscripts, and these full strings are the names
                // matched elsewhere.
                var co2Graph = new GraphValues("CO<sub><size=16>2</size></sub> Discharge (total)",
                    profile.EmissionValues.TimeValues.ToArray(),
                    profile.EmissionValues.Co2DischargeTotal.Select(x => (float)x).ToArray());
                var noxGraph = new GraphValues("NO<sub><size=16>x</size></sub> Discharge (total)",
                    profile.EmissionValues.TimeValues.ToArray(),
                    profile.EmissionValues.NoxDischargeTotal.Select(x => (float)x).ToArray());
                return new GraphValues[] { co2Graph, noxGraph };
            }

            // Reserves and resources is not handled here and throws, so callers have to map that
            // tab first.
            return tabType switch
            {
                TabType.Production => GetProductionGraphs(model),
                TabType.Economics => GetCashFlowGraphs(model),
                TabType.Emissions => GetEmissionGraphs(model),
                _ => throw new ArgumentOutOfRangeException(nameof(tabType), tabType, null)
            };
        }

        /// <summary>
        /// Turning fullscreen off shrinks an expanded hierarchy wider than the non-fullscreen
        /// limit; turning it on leaves the width unchanged.
        /// </summary>
        public override void OnSetFullscreen(bool fullscreenOn)
        {
            if (!fullscreenOn)
            {
                if (_hierarchyIsExpanded && _hierarchyExpandedWidth > HierarchyMaxWidthNonFullscreen)
                {
                    SetHierarchyWidth(HierarchyMaxWidthNonFullscreen);
                }
            }
        }

        /// <summary>
        /// Hides and empties the licensees panel and the main plot, and marks the hierarchy as
        /// expanded again.
        /// </summary>
        private void ClearPlotData()
        {
            _licenceesUi.SetActive(false);
            _hierarchyIsExpanded = true;
            _mainPlotRenderer.Clear();
            _licenceesUi.Clear();
        }

        /// <summary>
        /// Drops each asset's cached plot model for every known tab; returns early when no tabs are
        /// known.
        /// </summary>
        private void ClearPlotModels()
        {
            if (!_availableTabs.HasContent())
            {
                return;
            }

            foreach (var tab in _availableTabs)
            {
                foreach (var asset in _assetData)
                {
                    asset.ProfilePlotModels[tab] = null;
                }
            }
        }

        /// <summary>
        /// Returns the modal to its unloaded state: the Production tab, no assets, no ownership
        /// sets, no errors and default year, NPV and renderer settings.
        /// </summary>
        private void Clear()
        {
            _currentTab = TabType.Production;
            _isPlotInitialized.Value = false;
            _plotDataGenerator = null;
            _dataLoadingQueue.Clear();
            foreach (var plotSelection in _savedPlotSelection)
            {
                plotSelection.Selection = null;
            }

            // Assets are disposed before _assetData is replaced, because afterward they are no
            // longer reachable from here.
            foreach (var assetData in _assetData)
            {
                assetData.Dispose();
            }

            RefreshCanResetAllRisking();

            // Every loader flag is set to false, so no loading state carries over.
            foreach (var loader in AllLoaders)
            {
                loader.Value = false;
            }

            _assetData = Array.Empty<AssetData>();
            _profileSets.Clear();
            _availableOwnershipSets = null;
            _hierarchy.ClearLayout();

            // Sets the flag to false through SetWithoutNotify instead of the Value setter used for
            // other watchables here.
            _hasOwnershipData.SetWithoutNotify(false);
            SetHasAnyContent(false);

            // Error flags are cleared before ClearError and RefreshIsInteractable, so both read
            // the cleared state.
            _hasNoDataError = false;
            _hasProfileSetError = false;
            _hasOwnershipSetsError = false;
            _hasOwnershipsError = false;
            _hasOwnershipOwnerError = false;
            _assetsWithMissingOwners.Clear();
            ClearError();

            RefreshIsInteractable();

            // Hidden immediately, not through the hover delay.
            _formulasFader.HideImmediate();

            ClearPlotModels();
            ClearPlotData();

            _availableTabs = null;
            _hasPlottableData = default;
            _hasProdData = default;
            _hasCfData = default;
            _hasEmissionsData = default;
            // Null here and Zero below; both year ranges are rebuilt on the next load.
            _absoluteDataYearRange = null;
            _referenceYearRange.Value = FloatRange.Zero;
            _yearRangeState = AxisPlotRenderer.DrawSettings.XAxisSettings.ScaleSettings.Default;
            // Restores the default discount rate text of 10 and turns off the show-all-years NPV
            // option.
            _npvDiscountRateInput.text = $"{10f}";
            _npvShowAllYearsToggle.isOn = false;
            _mainPlotRenderer.Clear();
        }
    }
}
