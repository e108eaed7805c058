/*
 * Redraws the modal's comparison plot and handles tab switches, locked year bounds and the
 * filtering of profiles. RedrawPlot copies the modal's current state (assets, active profiles,
 * ownership selection, stacking, locked year bounds) into a PlotGeneratorDependencies object,
 * hands it to _plotDataGenerator, and passes the filtered tick stacks and axis settings to
 * _mainPlotRenderer. SetTab stores the renderer's current x scale before changing _currentTab,
 * then marks profile data and the plot dirty and refreshes options and stacking. _profilesCache
 * and _stringCache are scratch lists that each helper clears and refills, so callers get fresh
 * arrays from ToArray. The Reserves and Resources tab puts resource classes on the x axis instead
 * of years, so year-range saving and locking are skipped for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public partial class PortfolioViewModal : ModalBase
    {
        #region review

        /// <summary>
        /// Does nothing until the plot is initialized, tabs are available and every asset has data;
        /// the local functions below read modal fields at the moment they run.
        /// </summary>
        void RedrawPlot()
        {
            // Only the Reserves and Resources tab supplies custom x labels, taken from the active
            // resource class groups in their default order; other tabs return null and supply
            // none.
            string[] GetCustomLabelXTicks()
            {
                if (_currentTab != TabType.ReservesAndResources)
                    return null;

                return GetActiveResourceClassGroupsOrdered();
            }

            // Flattens the y value of every point in every graph of every asset's plot models for
            // the tab. The Reserves and Resources tab reads the Production models. An asset with
            // no entry for that key gets null from GetValueOrDefault and is filtered out, as are
            // empty maps.
            float[] GetAllCurrentPlotValues(TabType tab)
            {
                return _assetData
                    .Select(v => v.ProfilePlotModels.GetValueOrDefault(_isRnrTab ? TabType.Production : tab))
                    .Where(w => w != null && w.Count > 0 && w.Values.HasAny())
                    .SelectMany(x => x).SelectMany(y => y.Value.Graphs)
                    .SelectMany(z => z.Points)
                    .Select(p => p.Position.y)
                    .ToArray();
            }

            // A y scale is only supplied when no licensee is selected. It spans the minimum and
            // maximum plotted values, so points at 3, 10 and 7 give 3 to 10. It is null when there
            // are no points.
            FloatRange? GetEmptyPlotScaleY()
            {
                if (_licenceesUi.LicenseeSelectionInput.HasSelection) return null;

                var fromActivePlotPoints = GetAllCurrentPlotValues(_currentTab);

                if (!fromActivePlotPoints.HasContent())
                    return null;

                return new FloatRange(fromActivePlotPoints.Min(), fromActivePlotPoints.Max());
            }

            // Starts from the reference year range and, on year tabs, replaces either end with its
            // locked value; reference 0..40 with a locked start of 10 gives 10..40. Fields are
            // copied into locals before they go into the dependencies object, and the delegates
            // let the generator call back into the modal for ownership fractions, render types and
            // directions.
            AxisPlotRenderer.TickStack[] GetModels()
            {
                var yearRange = (FloatRange)_referenceYearRange;

                if (!_isRnrTab)
                {
                    if (_yearRangeState.LockedFromValue != null)
                    {
                        yearRange = new FloatRange(_yearRangeState.LockedFromValue.Value, yearRange.To);
                    }

                    if (_yearRangeState.LockedToValue != null)
                    {
                        yearRange = new FloatRange(yearRange.From, _yearRangeState.LockedToValue.Value);
                    }
                }

                var assetData = _assetData.ToArray();
                var profileStates = GetAllActiveProfilesStates(_currentTab);
                var profileSets = _profileSets.ToArray();
                var ownershipSetActive = _availableOwnershipSets;
                var tab = _currentTab;
                var stackingType = _renderedStackingType;
                var stackGroups = _stackGroups;
                var hcUnit = _hcUnit;
                // Reserves and Resources uses the Production plot types, matching the values read
                // by GetAllCurrentPlotValues.
                var plotTypes = GetPlotTypes(_currentTab == TabType.ReservesAndResources ? TabType.Production : _currentTab);
                var active = _mainPlotRenderer.PlotLegendSelection.SelectionSorted?.Select(p => p.Label).ToArray();
                var hasOwnershipData = _hasOwnershipData.Value;
                var activeOwnershipSets = _licenceesUi.PrioritizedSets.Select(cp => cp.Set.Name).ToArray();
                var selectedCompanies = _licenceesUi.SelectedCompanies;
                var unlicencedSelected = _licenceesUi.UnlicensedSelected;
                var getAssetOwnershipFraction = new Func<AssetData, string[], bool, float>(GetAssetOwnershipFraction);
                var getPlotRenderType = new Func<string, GraphPlotType>(GetPlotRenderType);
                var getPlotDirection = new Func<string, PlotDirection>(GetPlotDirection);
                var resourceClassGroups = GetActiveResourceClassGroupsOrdered();

                var summaryColor = _summaryColor;

                var dependencies = new PlotGeneratorDependencies(
                    assetData,
                    profileStates,
                    profileSets,
                    ownershipSetActive,
                    tab,
                    stackingType,
                    stackGroups,
                    hcUnit,
                    plotTypes,
                    active,
                    hasOwnershipData,
                    activeOwnershipSets,
                    selectedCompanies,
                    unlicencedSelected,
                    getAssetOwnershipFraction,
                    getPlotRenderType,
                    getPlotDirection,
                    resourceClassGroups,
                    summaryColor,
                    yearRange
                );

                // Dependencies must be refreshed before GetPlotModels so the models reflect this
                // redraw's state.
                _plotDataGenerator.RefreshDependencies(dependencies);

                // A stack is dropped as a whole if any of its substacks is null or has no data; a
                // null result from the generator stays null.
                var stacks = _plotDataGenerator.GetPlotModels()?.Where(cs => cs != null && cs.SubStacks.HasContent() && cs.SubStacks.All(ct => ct != null && ct.HasData)).ToArray();
                return stacks;
            }

            if (_isPlotInitialized == false)
                return;

            if (!_availableTabs.HasContent())
                return;

            if (!AllAssetsHasData())
                return;

            // The combined span of the active profiles becomes the dynamic x scale on year tabs.
            var yearRangeFromActiveProfiles = TryGetDefaultYearRangeByActiveProfiles();

            // Year tabs get the locked-bound state, the full data span and a fixed outer override.
            // Reserves and Resources gets none of these and the unit "RC". The highlighted grid
            // line sits half a year before the current year, so year Y gives Y - 0.5.
            var drawSettings = new AxisPlotRenderer.DrawSettings
            {
                XAxis = new AxisPlotRenderer.DrawSettings.XAxisSettings
                {
                    CustomLabelTicks = GetCustomLabelXTicks(),
                    AllowCustomScale = !_isRnrTab,
                    DynamicDataScale = !_isRnrTab ? yearRangeFromActiveProfiles : (FloatRange?)null,
                    OuterDataScale = !_isRnrTab ? (FloatRange?)_absoluteDataYearRange?.ToFloatRange : null,
                    CustomOverrideOuterScale = !_isRnrTab ? new FloatRange(1000, 3000) : (FloatRange?)null,
                    Scale = _isRnrTab ? null : _yearRangeState,
                    InitialScale = null,
                    Unit = !_isRnrTab ? "Year" : "RC",
                },
                YAxis = new AxisPlotRenderer.DrawSettings.YAxisSettings
                {
                    AxisLabel = GetGraphLabel(_currentTab),
                    EmptyPlotScale = GetEmptyPlotScaleY(),
                    InitialScale = (FloatRange)_mainPlotRenderer.ActiveScaleY,
                    Unit = GetUnit(_currentTab)
                },
                HighlightGridXValue = DateTime.Today.Year - 0.5f,
                StackLinePlots = _mainPlotRenderer.CurrentStacking == StackingType.SeriesName,
                AddTotalSumToTooltip = _stackGroups != StackGroups.CompareProfileSets && _currentTab != TabType.Economics,
                AddTickStackSumsToTooltip = _currentTab != TabType.Economics,
                AddGroupSumsToTooltip = _currentTab != TabType.Economics || _currentTab == TabType.Economics && ActiveStackingType == DataStackingType.Phase,
                HideEmptyTickStacks = false,
                ResetLegendSelection = false,
                LegendSelection = _mainPlotRenderer.PlotLegendSelection.SelectionSorted,
                OverrideLegend = ActiveStackingType == DataStackingType.Company
            };

            var models = GetModels();

            // The flag stays true from before the draw until the legend selection below has been
            // restored.
            _pauseSaveLegend = true;
            
            _mainPlotRenderer.DrawComparePlot(models?.ToArray(), drawSettings);
            
            _renderedTab = _currentTab;

            // After the first draw of a year tab, a reference range that is still zero is seeded
            // from the renderer's active x scale.
            if (_referenceYearRange.Value.IsZero() && _renderedTab != TabType.ReservesAndResources)
            {
                if (!_mainPlotRenderer.ActiveScaleX.Value.IsZero())
                {
                    _referenceYearRange.Value = (FloatRange)_mainPlotRenderer.ActiveScaleX;
                    Debug.Log($"_referenceYearRange: {_referenceYearRange}");
                }
            }
            
            // The saved selection for this tab and selection type is passed through
            // GetFixedSelection before being applied.
            var savedSelection = GetSavedLegendSelection(_currentTab, _mainPlotRenderer.PlotLegendSelection.CurrentSelectionType)?.ToArray();

            var fixedSelection = GetFixedSelection(savedSelection);
            // When stacking by company, the desired legend lists this tab's plot types, with
            // colours from Utility.GetColor.
            if (drawSettings.OverrideLegend == true)
            {
                var desiredLayout = GetPlotTypes(_currentTab)
                    .Select(t => new ColorLabelPair(t, Utility.GetColor(_currentTab, t, _summaryColor))).ToArray();
                
                // The layout is only replaced when its labels differ, so a redraw with the same
                // plot types keeps the current legend. With no saved selection for this tab (or an
                // empty one), the default selection is used instead of one fixed against the old layout.
                if (!_mainPlotRenderer.PlotLegendSelection.LayoutItems.Select(p => p.Label)
                    .EqualsCollection(desiredLayout.Select(p => p.Label)))
                {
                    if (!savedSelection.HasContent())
                        fixedSelection = GetDefaultSelection();
                    
                    _mainPlotRenderer.PlotLegendSelection.SetLayout(desiredLayout);
                }
            }

            // The selection is applied after any layout change, so it is matched against the new
            // layout.
            _mainPlotRenderer.PlotLegendSelection.TrySetSelected(fixedSelection);
            
            _pauseSaveLegend = false;
            // TrySaveScaleXSettings returns early while this is true, so clearing it lets later x
            // scale changes be saved again.
            _hasScenarioApplied = false;
            ClearError();
        }

        /// <summary>
        /// Returns the share of an asset counted for the selected companies: 1 with no ownership
        /// data, 0 with no companies selected, and for an asset without licensees 1 or 0 depending
        /// on includeUnlicensed. Otherwise the selected companies' CompanyShare percentages are
        /// summed and divided by 100, so shares 30 and 25 give 0.55. A selected company absent from
        /// the licensees adds nothing.
        /// </summary>
        float GetAssetOwnershipFraction(AssetData asset, string[] selectedCompanies, bool includeUnlicensed)
        {
            if (!_hasOwnershipData)
                return 1;

            if (!selectedCompanies.HasContent())
                return 0;

            var licensees = _licenceesUi.GetAssetState(asset)?.Licensees;

            if (!licensees.HasContent())
                return includeUnlicensed ? 1 : 0;

            var sum = 0f;
            foreach (var company in selectedCompanies)
            {
                var companyState = licensees.FirstOrDefault(s => s.CompanyName == company);

                if (companyState != null)
                {
                    sum += companyState.CompanyShare;
                }
            }

            return sum / 100;
        }

        #endregion

        #region tabs

        /// <summary>
        /// Ignores the current tab unless forceSet is true, and ignores tabs that are not
        /// available. The x scale of the tab being left is stored before _currentTab changes. Data
        /// and options are refreshed afterwards, then a redraw is scheduled and the selection
        /// fixed.
        /// </summary>
        void SetTab(TabType tab, bool forceSet)
        {
            if (!forceSet && _currentTab == tab)
                return;

            if (!_availableTabs.HasContent() || !_availableTabs.Contains(tab))
                return;

            _isRnrTab = tab == TabType.ReservesAndResources;
            _isProductionOrRnrTab = tab == TabType.Production || _isRnrTab;

            // The reference range is never taken from a Reserves and Resources render, whose x
            // axis is not years.
            if (_renderedTab != TabType.ReservesAndResources)
            {
                if (!_mainPlotRenderer.ActiveScaleX.Value.IsZero() && !GuaranteedEmptyPlot)
                {
                    _referenceYearRange.Value = (FloatRange)_mainPlotRenderer.ActiveScaleX;
                }
            }

            // _isRnrTab already reflects the new tab here, so switching into Reserves and
            // Resources skips the save.
            TrySaveScaleXSettings();

            _currentTab = tab;

            DirtyProfilePlotModelsData();

            RefreshPlotOptions();

            RefreshStacking();

            DirtyRedrawPlot();

            TryFixSelection();
        }

        /// <summary>
        /// Called when the x scale changes, so the user's locks are stored right away.
        /// </summary>
        void ScaleXChanged()
        {
            TrySaveScaleXSettings();
        }

        /// <summary>
        /// Skips saving while a scenario is applied, on or just after Reserves and Resources, on a
        /// plot that is known to be empty, or before anything has been drawn. Otherwise it copies
        /// the renderer's lock flags and stores each locked end rounded to a whole year, for
        /// example 11.6 becomes 12. An unlocked end becomes null.
        /// </summary>
        void TrySaveScaleXSettings()
        {
            if (_hasScenarioApplied)
                return;

            if (_isRnrTab || _renderedTab == TabType.ReservesAndResources)
                return;

            if (GuaranteedEmptyPlot)
                return;

            if (!_mainPlotRenderer.HasDrawnPlot)
                return;

            _yearRangeState.LockedFrom = _mainPlotRenderer.XScaleFromLocked;
            _yearRangeState.LockedTo = _mainPlotRenderer.XScaleToLocked;

            float? GetLockedFrom()
            {
                if (!_yearRangeState.LockedFrom)
                    return null;

                //Very edge case, if scale from is 0, lock to year not default value
                if (_mainPlotRenderer.ActiveScaleX.Value.From == 0)
                    return _yearRangeState.LockedFromValue;

                return Mathf.RoundToInt(_mainPlotRenderer.ActiveScaleX.Value.From);
            }

            float? GetLockedTo()
            {
                if (!_yearRangeState.LockedTo)
                    return null;

                //Very edge case, if scale to is 0, lock to year not default value
                if (_mainPlotRenderer.ActiveScaleX.Value.To == 0)
                    return _yearRangeState.LockedToValue;

                return Mathf.RoundToInt(_mainPlotRenderer.ActiveScaleX.Value.To);
            }

            _yearRangeState.LockedFromValue = GetLockedFrom();
            _yearRangeState.LockedToValue = GetLockedTo();
            // Once the guards pass, the reference range always follows the current x scale,
            // whether or not any end is locked.
            _referenceYearRange.Value = (FloatRange)_mainPlotRenderer.ActiveScaleX;
        }

        /// <summary>
        /// Returns the span from the earliest start to the latest end of the active profiles' year
        /// ranges; ranges 10..30 and 5..20 give 5..30. Returns null on Reserves and Resources or
        /// when no profile has a range.
        /// </summary>
        FloatRange? TryGetDefaultYearRangeByActiveProfiles(TabType? tab = null)
        {
            var intRanges = _isRnrTab ? null : GetAllActiveProfilesStates(tab).Select(p => p.YearRange).Where(r => r != null).ToArray();
            if (!intRanges.HasContent()) return null;
            if (!intRanges.HasContent()) return null;

            return new FloatRange(intRanges.Select(r => r.From).Min(), intRanges.Select(r => r.To).Max());
        }

        #endregion

        #region helpers

        /// <summary>
        /// Same span as above, but over all valid profiles, active or not; null when no profile has
        /// a year range.
        /// </summary>
        void RefreshAbsoluteYearRange()
        {
            int? bottomMostYearRange = null;
            int? topMostYearRange = null;

            var allValidYearRanges = GetAllProfilesStates(null).Select(p => p.YearRange).Where(y => y != null).ToArray();
            foreach (var yearRange in allValidYearRanges)
            {
                bottomMostYearRange = bottomMostYearRange != null ? Mathf.Min(bottomMostYearRange.Value, yearRange.From) : yearRange.From;
                topMostYearRange = topMostYearRange != null ? Mathf.Max(topMostYearRange.Value, yearRange.To) : yearRange.To;
            }

            _absoluteDataYearRange = bottomMostYearRange == null || topMostYearRange == null ? null :
                new IntRange(bottomMostYearRange.Value, topMostYearRange.Value);
        }

        /// <summary>
        /// With includeInvalid every profile is kept. With a tab, profiles without errors for that
        /// tab are kept; without a tab, only those with valid data.
        /// </summary>
        public ProfileState[] GetAllProfilesStates(TabType? tab = null, bool includeInvalid = false)
        {
            _profilesCache.Clear();
            foreach (var asset in _assetData)
            {
                foreach (var profileStates in asset.Profiles.Values)
                {
                    _profilesCache.AddRange(profileStates.Where(
                        p => includeInvalid || (tab != null ? !p.GetHasError(tab.Value) : p.HasDataAndIsValid))
                    );
                }
            }

            return _profilesCache.ToArray();
        }

        /// <summary>
        /// A null tab falls back to _currentTab inside GetActiveProfileStates.
        /// </summary>
        public ProfileState[] GetAllActiveProfilesStates(TabType? tab)
        {
            _profilesCache.Clear();

            foreach (var asset in _assetData)
            {
                foreach (var activeState in GetActiveProfileStates(asset, tab))
                {
                    _profilesCache.Add(activeState);
                }
            }

            return _profilesCache.ToArray();
        }

        /// <summary>
        /// Profiles with errors for the tab are excluded. Outside Reserves and Resources (judged by
        /// _currentTab, not the tab argument), a profile is kept if a profile set state with the
        /// same name and case name is active, or if no state with that set name exists at all. A
        /// state with the same name but another case excludes it. On Reserves and Resources every
        /// profile without errors is kept.
        /// </summary>
        public ProfileState[] GetActiveProfileStates(AssetData asset, TabType? tab = null)
        {
            var activeProfiles = asset.Profiles;

            return (from keyValue in activeProfiles let profileSetName = keyValue.Key select keyValue.Value.Where(p =>
                {
                    if (p.GetHasError(tab ?? _currentTab)) return false;

                    if (_currentTab != TabType.ReservesAndResources)
                    {
                        var profileSetState = _profileSets.FirstOrDefault(v => v.Name == p.ProfileSet.Name && v.ProfileSetOption?.Profile?.CaseName == p.Profile.CaseName);
                        return profileSetState is { IsActive: true } ||
                               (profileSetState == null && _profileSets.All(v => v.Name != p.ProfileSet.Name));
                    }

                    return true;
                })
            ).SelectMany(selectMany => selectMany).ToArray();
        }

        /// <summary>
        /// Keeps the default order and drops groups absent from the current plot types; plot types
        /// missing from the default order never appear.
        /// </summary>
        public string[] GetActiveResourceClassGroupsOrdered()
        {
            _stringCache.Clear();
            var ordered = Utility.GetResourceClassGroupDefaultOrder();

            var unique = GetCurrentPlotTypes().Distinct().ToArray();

            foreach (var orderedS in ordered)
            {
                if (unique.Contains(orderedS))
                    _stringCache.Add(orderedS);
            }

            return _stringCache.ToArray();
        }

        #endregion

        #region stacking

        /// <summary>
        /// Falls back to Profile stacking whenever the group selector is not active in the
        /// hierarchy; otherwise it casts the selector's value.
        /// </summary>
        DataStackingType ActiveStackingType
        {
            get
            {
                if (!_stackByGroup.gameObject.activeInHierarchy)
                    return DataStackingType.Profile;

                return (DataStackingType)_stackByGroup.Value;
            }
        }

        /// <summary>
        /// Defers RefreshStacking to the next frame under a fixed id, instead of running it right
        /// away.
        /// </summary>
        void DirtyStacking()
        {
            InputHandler.Instance.CallNextFrameId("ProductionProfilesModal_RefreshStacking", RefreshStacking);
        }

        #endregion
    }
}
