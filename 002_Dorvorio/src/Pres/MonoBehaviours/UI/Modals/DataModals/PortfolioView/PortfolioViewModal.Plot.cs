/*
 * Builds and refreshes the portfolio modal's plot state. InitializePlotData works out which of the
 * four plot tabs have data, prunes assets and profile sets, and seeds the saved selections. It
 * then picks the starting tab, unit and reference year range, and marks the plot initialized
 * unless a pending scenario is queued. RefreshProfilePlotModelsData rebuilds each asset's per-tab
 * plot models scaled by the selected licensees' ownership. TryRefreshNPV then swaps each Economics
 * model's "NPV a.t." series for one covering the visible years. The Dirty methods defer this work
 * through InputHandler, and redraws are held back until _isPlotInitialized is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Sentry;
using UnityEngine;
using UnityEngine.UI;
using Dorvorio.Shared.Models.ProductionProfiles;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal
    {
        #region Initialization

        private void InitializePlotData()
        {
            // Flattens every profile of every asset that has profile data into one array; Profiles
            // maps each profile set to a list of entries, hence the two SelectMany steps.
            var plottableModels = _assetData
                .Where(d => d.HasProfileData)
                .SelectMany(d => d.Profiles.Values)
                .SelectMany(l => l)
                .Select(p => p.Profile)
                .ToArray();
            
            _hasPlottableData = plottableModels.HasContent();

            // With no data the method returns before the flags, tabs or _isPlotInitialized are
            // set, so DirtyRedrawPlot stays a no-op for this modal.
            if (!_hasPlottableData)
            {
                Debug.LogError($"{nameof(InitializePlotData)}: No plottable data available");
                SetError("No plottable data available");
                _hasNoDataError = true;
                RefreshModalError();
                RefreshShowTabs();
                return;
            }
            
            // _tabCache is only scratch space here: cleared before filling and again once copied
            // into _availableTabs.
            _tabCache.Clear();
            
            _hasProdData = plottableModels.HasAny(m => m.HasProductionData());
            _hasCfData = plottableModels.HasAny(m => m.HasCashFlowData());
            _hasEmissionsData = plottableModels.HasAny(m => m.HasEmissionsData());

            // _currentTab has already been narrowed to an available tab, and each button's
            // interactable flag mirrors the same data flag as its tab, so the saved tab normally
            // wins; the scan and the Production fallback cover a mismatch.
            TabType GetInitialTab()
            {
                var savedIndex = (int)_currentTab;
                // GetInitialTab runs after the buttons are set below; button i shows the tab
                // (TabType)i, as OnTabChanged maps it.
                if (_plotTypeTabController.Tabs[savedIndex].Button.interactable)
                {
                    return _currentTab;
                }

                // Tab buttons are fixed at four, so index i maps to (TabType)i rather than to
                // _availableTabs[i], which holds only tabs with data.
                for (var i = 0; i < _plotTypeTabController.Tabs.Length; i++)
                {
                    if (_plotTypeTabController.Tabs[i].Button.interactable)
                    {
                        return (TabType)i;
                    }
                }

                Debug.LogError("All tabs are empty");
                return TabType.Production;
            }

            // Tabs are added in the fixed order Production, Economics, Emissions,
            // ReservesAndResources, and the last depends on production data; with only cash flow
            // data the result is [Economics].
            if (_hasProdData)
            {
                _tabCache.Add(TabType.Production);
            }

            if (_hasCfData)
            {
                _tabCache.Add(TabType.Economics);
            }

            if (_hasEmissionsData)
            {
                _tabCache.Add(TabType.Emissions);
            }

            if (_hasProdData)
            {
                _tabCache.Add(TabType.ReservesAndResources);
            }

            _availableTabs = _tabCache.ToArray();
            // A saved tab survives only when a scenario is applied and the tab still has data;
            // otherwise the first available tab is used, e.g. Economics for [Economics,
            // Emissions].
            _currentTab = _hasScenarioApplied && _availableTabs.Contains(_currentTab) ? _currentTab : _availableTabs.GetFirst();
            _renderedTab = _currentTab;
            _tabCache.Clear();

            foreach (var assetData in _assetData)
            {
                // Each asset gets the tab set before trimming, so trimming can judge profile sets
                // against the tabs that will be shown.
                assetData.InitAvailableTabs(_availableTabs);
                assetData.TrimEmptyProfileSets();
            }

            // After trimming, an asset is dropped from any profile set it no longer has profiles
            // for; the inner loop walks _assetData, so removing from profileSet.Assets does not
            // disturb it.
            foreach (var profileSet in _profileSets)
            {
                foreach (var asset in _assetData)
                {
                    if (!asset.Profiles.ContainsKey(profileSet))
                    {
                        profileSet.Assets.Remove(asset);
                    }
                }
            }

            // Four selections per available tab, one for each Components.ListSelectionInput.SelectionType
            // value cast from 0 to 3; with three available tabs this adds twelve entries.
            const int selectionTypeCount = 4;
            foreach (var t in _availableTabs)
            {
                for (var j = 0; j < selectionTypeCount; j++)
                {
                    var tab = t;
                    _savedPlotSelection.Add(new PlotSelection(tab, (Components.ListSelectionInput.SelectionType)j));
                }
            }

            // The buttons must be set before GetInitialTab runs, since it reads their interactable
            // flags.
            _plotTypeTabController.Tabs[0].Button.interactable = _hasProdData;
            _plotTypeTabController.Tabs[1].Button.interactable = _hasCfData;
            _plotTypeTabController.Tabs[2].Button.interactable = _hasEmissionsData;
            _plotTypeTabController.Tabs[3].Button.interactable = _hasProdData;

            var initialTab = GetInitialTab();

            _plotTypeTabController.SetTab((int)initialTab);
            
            // The unit index is restored from _hcUnit only when a scenario is applied, else index
            // 0; SetUnit runs before SetTab so the tab is set up with the chosen unit.
            _unitRadioButtonGroup.Value = _hasScenarioApplied ? (int)_hcUnit : 0;
            SetUnit((HcUnit)_unitRadioButtonGroup.Value);
            SetTab(initialTab, true);
            RefreshIsInteractable();

            // When no default range comes from the active profiles, the range spans every profile
            // time, e.g. times from 2020 to 2045 give 2020–2045.
            _referenceYearRange.Value = TryGetDefaultYearRangeByActiveProfiles() ?? FloatRange.Zero;
            if (_referenceYearRange.Value.IsZero())
            {
                var allTimes = plottableModels
                    .SelectMany(m => m.GetFullTimeRange())
                    .Distinct()
                    .ToArray();
                _referenceYearRange.Value =
                    new FloatRange(allTimes.Min(), allTimes.Max());
            }

            // This path returns without setting _isPlotInitialized; ApplyPendingScenario is queued
            // through CallNextFrame with the argument 5.
            if (HasPendingScenario)
            {
                InputHandler.Instance.CallNextFrame(ApplyPendingScenario,
                    5);
                return;
            }

            _isPlotInitialized.Value = true;
        }

        private void DirtyProfilePlotModelsData()
        {
            // Queues the rebuild for the next frame under a fixed id instead of rebuilding at
            // once.
            InputHandler.Instance.CallNextFrameId("PortfolioViewModal_RefreshPlot",
                RefreshProfilePlotModelsData);
        }

        private void RefreshProfilePlotModelsData()
        {
            // Skipped before initialization has found any tab, and while loading.
            if (!_availableTabs.HasContent())
            {
                return;
            }

            if (_isLoading)
            {
                return;
            }

            ClearPlotModels();

            foreach (var assetData in _assetData)
            {
                // The same ownership fraction from the selected licensees scales every model
                // generated for this asset.
                var sharesFr = GetAssetOwnershipFraction(assetData, _licenceesUi.SelectedCompanies,
                    _licenceesUi.UnlicensedSelected);
                var profiles = GetActiveProfileStates(assetData);

                // Only Production, Economics and Emissions models are built here;
                // ReservesAndResources gets no model in this loop.
                if (_hasProdData)
                {
                    CreateAndSetPlotModel(TabType.Production, assetData, profiles, m => 
                        GeneratePlotModelBbd(m, sharesFr));
                }

                if (_hasCfData)
                {
                    CreateAndSetPlotModel(TabType.Economics, assetData, profiles, m => 
                        GeneratePlotModelCf(m, sharesFr));
                }

                if (_hasEmissionsData)
                {
                    CreateAndSetPlotModel(TabType.Emissions, assetData, profiles,
                        m => GeneratePlotModelEmissions(m, sharesFr));
                }
            }

            // NPV is recomputed on the fresh Economics models; the following DirtyRedrawPlot still
            // schedules a redraw when TryRefreshNPV returns early.
            TryRefreshNPV();
            
            DirtyRedrawPlot();
        }

        private void DirtyNPV()
        {
            InputHandler.Instance.CallNextFrameId("PortfolioView_TryRefreshNPV", TryRefreshNPV);
        }

        private void TryRefreshNPV()
        {
            // NPV is only touched when cash flow data exists, the tabs are set, nothing is
            // loading, the x scale is not mid-tween and the reserves tab is not active.
            if (!_hasCfData)
            {
                return;
            }

            if (!_availableTabs.HasContent())
            {
                return;
            }

            if (_isLoading)
            {
                return;
            }

            if (_mainPlotRenderer.IsTweeningScaleX)
            {
                return;
            }

            if (_isRnrTab)
            {
                return;
            }

            var range = _isRnrTab ? _referenceYearRange.Value : _mainPlotRenderer.ActiveScaleX;
            // Years are rounded from the range, e.g. 2024.6 to 2030.3 gives 2025 to 2030.
            var fromYear = Mathf.RoundToInt(range.From);
            var toYear = Mathf.RoundToInt(range.To);

            var npvDiscountRate = NPVDiscountRate;
            // With the show-all-years toggle off, the NPV series is generated for the first year
            // only.
            var npvFirstYearOnly = !_npvShowAllYearsToggle.isOn;

            foreach (var assetData in _assetData)
            {
                if (!assetData.ProfilePlotModels.TryGetValue(TabType.Economics, out var profilesToModels) ||
                    profilesToModels == null)
                {
                    continue;
                }

                // The map is copied to an array because the loop writes new models back into
                // profilesToModels, which would break a live enumeration.
                var profileToModel = profilesToModels.ToArray();

                for (var i = 0; i < profileToModel.Length; i++)
                {
                    var modelObj = profileToModel[i];
                    var seriesModelObjOriginal = modelObj.Value.Graphs.FirstOrDefault(s => s.Name == "NPV a.t.");

                    var seriesModelObjNew = GenerateAssetNpvSeriesData(modelObj, fromYear, toYear, npvDiscountRate, npvFirstYearOnly);
                    // When neither an old nor a new NPV series exists, the model is left
                    // untouched; when only the new one is null, the old series is simply removed.
                    if(seriesModelObjOriginal == null && seriesModelObjNew == null)
                    {
                        continue;
                    }
                    
                    var updatedPlotModelSeries = modelObj.Value.Graphs.ToList();
                    if (seriesModelObjOriginal != null)
                    {
                        updatedPlotModelSeries.Remove(seriesModelObjOriginal);
                    }

                    if (seriesModelObjNew != null)
                    {
                        updatedPlotModelSeries.Add(seriesModelObjNew);
                    }

                    // A copied model replaces the old one under the same profile key instead of
                    // the existing model being edited.
                    var newModel = modelObj.Value.MakeCopyWithNewSeries(updatedPlotModelSeries.ToArray());
                    profilesToModels[modelObj.Key] = newModel;
                }

            }

            DirtyRedrawPlot();
        }

        private void DirtyRedrawPlot()
        {
            // Redraws are ignored until initialization completes, including while a pending
            // scenario is being applied.
            if (!_isPlotInitialized)
            {
                return;
            }

            // Waits 0.2 seconds on a timer with a fixed id before calling RedrawPlot.
            InputHandler.Instance.CallTimerId("ProductionProfilesModal_RedrawPlot", 0.2f, RedrawPlot);
        }

        #endregion
    }
}
