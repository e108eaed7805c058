/*
 * Holds the per-tab state behind the portfolio hierarchy and its graphs. PlotGeneratorDependencies
 * bundles the data, filters and lookup delegates a graph build needs for the current tab.
 * ProfileSetState groups assets under one profile set and reports whether any of their profiles in
 * that set is usable, looking them up in each asset's Profiles by the set state itself.
 * ProfileState wraps one ProductionProfile: when built it records which data kinds are present and
 * their year span. It also carries watchable active and risking values, computes a post-tax NPV on
 * request through Economics.CalculateNPV, and orders profiles by a file-and-sheet sort key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.ProductionProfiles;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    /// <summary>
    /// Dependencies that change between tabs for generating graphs. 
    /// </summary>
    public class PlotGeneratorDependencies
    {
        public AssetData[] Assets;
        public ProfileState[] ActiveProfiles;
        public ProfileSetState[] ProfileSets;
        public OwnershipSet[] OwnershipSets;

        public TabType CurrentTab;
        public DataStackingType StackingType;
        public StackGroups StackGroups;
        public HcUnit HcUnit;
        public string[] AvailablePlotTypes;
        public string[] SelectedPlotTypes;
        public bool HasOwnershipData;
        public string[] PrioritizedOwnershipSets;
        public string[] SelectedCompanies;
        public bool IncludeUnlicensed;
        public Func<AssetData, string[], bool, float> GetAssetOwnershipFraction;

        public Func<string, GraphPlotType> GetPlotRenderType;
        public Func<string, PlotDirection> GetPlotDirection;
        public string[] ActiveResourceClassGroups;
        public Color SummaryColor;
        public FloatRange RnrReferenceYearRange;

        /// <summary>
        /// Copies every argument into the field of the same name without validation. Arrays and
        /// delegates are kept by reference, so later changes the caller makes to those arrays show
        /// through here.
        /// </summary>
        public PlotGeneratorDependencies(AssetData[] assets, ProfileState[] activeProfiles, ProfileSetState[] profileSets, OwnershipSet[] ownershipSets, TabType currentTab, DataStackingType stackingType, StackGroups stackGroups, HcUnit hcUnit, string[] availablePlotTypes, string[] selectedPlotTypes, bool hasOwnershipData, string[] prioritizedOwnershipSets, string[] selectedCompanies, bool includeUnlicensed, Func<AssetData, string[], bool, float> getAssetOwnershipFraction, Func<string, GraphPlotType> getPlotRenderType, Func<string, PlotDirection> getPlotDirection, string[] activeResourceClassGroups, Color summaryColor, FloatRange rnrReferenceYearRange)
        {
            Assets = assets;
            ActiveProfiles = activeProfiles;
            ProfileSets = profileSets;
            OwnershipSets = ownershipSets;
            CurrentTab = currentTab;
            StackingType = stackingType;
            StackGroups = stackGroups;
            HcUnit = hcUnit;
            AvailablePlotTypes = availablePlotTypes;
            SelectedPlotTypes = selectedPlotTypes;
            HasOwnershipData = hasOwnershipData;
            PrioritizedOwnershipSets = prioritizedOwnershipSets;
            SelectedCompanies = selectedCompanies;
            IncludeUnlicensed = includeUnlicensed;
            GetAssetOwnershipFraction = getAssetOwnershipFraction;
            GetPlotRenderType = getPlotRenderType;
            GetPlotDirection = getPlotDirection;
            ActiveResourceClassGroups = activeResourceClassGroups;
            SummaryColor = summaryColor;
            RnrReferenceYearRange = rnrReferenceYearRange;
        }
    }

    //---- Object states

    public class ProfileSetState : IHierarchyItemContent
    {
        public readonly ProfileSet Set;
        /// <summary>
        /// Filled from outside; GetHasData only finds profiles of assets listed here.
        /// </summary>
        public readonly List<AssetData> Assets = new List<AssetData>();
        /// <summary>
        /// Recomputed on every read by scanning all assets, so its cost grows with the asset and
        /// profile count.
        /// </summary>
        public bool HasDataAndIsValid => GetHasData();

        public float? NPV { get; private set; }

        /// <summary>The set's name; empty for a missing set.</summary>
        public string Name => Set?.Name ?? "";

        /// <summary>
        /// The case of the set this state stands for; null when it stands for the profiles
        /// that have no case.
        /// </summary>
        public ProfileSetOption ProfileSetOption { get; set; }

        /// <summary>Whether the set's profiles are shown; a set starts shown.</summary>
        public bool IsActive { get; set; } = true;

        public ProfileSetState(ProfileSet set)
        {
            Set = set;
        }

        private bool GetHasData()
        {
            foreach (var asset in Assets)
            {
                // An asset's Profiles is keyed by the set state object, so an asset with no entry
                // for this set is skipped rather than failing.
                if (asset.Profiles.TryGetValue(this, out var profiles))
                {
                    // Returns on the first valid profile; the set counts as having data if a
                    // single profile of a single asset qualifies.
                    if (profiles.HasAny(p => p.HasDataAndIsValid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void RefreshNPV(FloatRange yearRange, float discountRate)
        {
        }

        public override string ToString()
        {
            return Set?.Name ?? "";
        }
    }

    public class ProfileState : IHierarchyItemContent, IDisposable, IComparer<ProfileState>, IComparable<ProfileState>
    {
        public readonly ProductionProfile Profile;
        /// <summary>The set state the profile was added under (AssetData.AddProfile).</summary>
        public ProfileSetState ProfileSet { get; set; }
        /// <summary>
        /// Starts true; Dispose clears its listeners.
        /// </summary>
        public Dorvorio.Core.Watchables.BoolWatchable IsActive { get; }
        public readonly Dorvorio.Pres.Utils.IntRange YearRange;

        // Extra data for validity testing
        private bool _hasData;
        public bool HasValidProductionData { get; private set; }
        public bool HasValidCashFlowData { get; private set; }
        public bool HasValidEmissionsData { get; private set; }
        /// <summary>
        /// Starts at DefaultRiskingPercentage, which is 100; ResetRisking restores whatever the
        /// default holds at that time, so changing the default first changes the reset target.
        /// </summary>
        public readonly Dorvorio.Core.Watchables.FloatWatchable RiskingPercentage;
        public float DefaultRiskingPercentage { get; set; }

        // DATA_STORAGE <- Cached NPV
        public float? NPV { get; private set; }
        /// <summary>
        /// Reused buffer of the cash flow values inside the chosen year range, cleared on each
        /// RefreshNPV.
        /// </summary>
        private readonly List<float> _npvCache = new List<float>();

        /// <summary>
        /// State of one loaded profile: active, unrisked (100 %), with its year range spanning the
        /// time values of all its production, cash flow and emissions data (null without any).
        /// </summary>
        public ProfileState(ProductionProfile profile)
        {
            Profile = profile;
            IsActive = new Dorvorio.Core.Watchables.BoolWatchable(true);
            DefaultRiskingPercentage = 100f;
            RiskingPercentage = new Dorvorio.Core.Watchables.FloatWatchable(DefaultRiskingPercentage);

            _hasData = profile.HasData();
            HasValidProductionData = profile.HasProductionData();
            HasValidCashFlowData = profile.HasCashFlowData();
            HasValidEmissionsData = profile.HasEmissionsData();

            var years = new List<int>();
            if (HasValidProductionData) years.AddRange(profile.ProductionValues.TimeValues);
            if (HasValidCashFlowData) years.AddRange(profile.CashFlowValues.TimeValues);
            if (HasValidEmissionsData) years.AddRange(profile.EmissionValues.TimeValues);
            if (years.Count > 0) YearRange = new Dorvorio.Pres.Utils.IntRange(years.Min(), years.Max());
        }
        
        /// <summary>
        /// All three must hold: overall data, a year range (only set when at least one data kind
        /// supplied years), and at least one valid data kind.
        /// </summary>
        public bool HasDataAndIsValid => _hasData && YearRange != null && IsValidForPlotting;
        public bool IsValidForPlotting => HasValidProductionData || HasValidCashFlowData || HasValidEmissionsData;

        /// <summary>
        /// Builds a key that sorts ordinally by file name, then sheet, then profile name.
        /// </summary>
        public string GetSortName()
        {
            int maxSheetIndexLength = 3;

            string sortName = "";
            sortName += Profile.OriginalFileName;

            // Pads the sheet number with zeros up to three characters so ordinal comparison
            // matches numeric order: sheet 7 gives "7", length 1, so "00" is added, and file
            // "a.xlsx" with profile "Oil" yields "a.xlsx007: Oil". Numbers of three or more
            // characters get no padding; a NaN sheet skips padding but "NaN: " is still appended.
            if (!float.IsNaN(Profile.SheetNumber))
            {
                int valueLength = Profile.SheetNumber.ToString().Length;
                int diff = maxSheetIndexLength - valueLength;
                for (int i = 0; i < diff; i++) sortName += "0";
            }

            sortName += $"{Profile.SheetNumber}: ";

            sortName += Profile.Name;

            return sortName;
        }

        public void ResetRisking()
        {
            RiskingPercentage.Value = DefaultRiskingPercentage;
        }

        /// <summary>
        /// Leaves NPV unchanged (null if never computed) when the profile has no cash flow data.
        /// </summary>
        public void RefreshNPV(Utils.FloatRange yearRange, float discountRate)
        {
            if (!Profile.HasCashFlowData())
            {
                return;
            }

            _npvCache.Clear();

            var times = Profile.CashFlowValues.TimeValues;
            var values = Profile.CashFlowValues.PostTaxCashFlowValuesBase;
            
            // Range bounds are rounded to whole years, so a From of 2020.4 includes 2020.
            var minYear = Mathf.RoundToInt(yearRange.From);
            var maxYear = Mathf.RoundToInt(yearRange.To);

            for (int i = 0; i < times.Count; i++)
            {
                var year = times[i];
                
                // Stop checking if reached beyond range end
                if (maxYear < year) break;

                // Only fetch valid years
                if (minYear <= year)
                {
                    var val = values[i];
                    _npvCache.Add((float)val);
                }
            }
            // The first kept year is discounted once, the next twice and so on: values 100 then
            // 110 at rate 0.1 give 110/1.1 = 100, then (100 + 100)/1.1 ≈ 181.8.
            NPV = Economics.CalculateNPV(discountRate, _npvCache.ToArray());
        }

        /// <summary>
        /// Missing data or a missing year range is an error on every tab; otherwise the tab's own
        /// data kind decides, with reserves and resources checked against production data. Any
        /// other tab value throws.
        /// </summary>
        public bool GetHasError(TabType tab)
        {
            if (!_hasData || YearRange == null)
            {
                return true;
            }
            return tab switch
            {
                TabType.Production => !HasValidProductionData,
                TabType.Economics => !HasValidCashFlowData,
                TabType.Emissions => !HasValidEmissionsData,
                TabType.ReservesAndResources => !HasValidProductionData,
                _ => throw new ArgumentOutOfRangeException(nameof(tab), tab, null)
            };
        }

        /// <summary>
        /// Removes every listener from both watchables so subscribers no longer receive updates
        /// from this state.
        /// </summary>
        public void Dispose()
        {
            IsActive.RemoveAllListeners();
            RiskingPercentage.RemoveAllListeners();
        }

        public override string ToString()
        {
            return Profile?.Name ?? "";
        }

        /// <summary>
        /// Identical references compare equal, and a null sorts before any profile; otherwise the
        /// GetSortName keys are compared ordinally.
        /// </summary>
        public int Compare(ProfileState x, ProfileState y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (ReferenceEquals(y, null)) return 1;
            if (ReferenceEquals(x, null)) return -1;
            return string.Compare(x.GetSortName(), y.GetSortName(), StringComparison.Ordinal);
        }

        public int CompareTo(ProfileState other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// Returns false and logs the years with the profile's content name, name and id when the
        /// list is empty, has duplicates, or is not ascending.
        /// </summary>
        private static bool HandleIllegalYears(
            List<int> years, ProductionProfile profile)
        {
            if (!years.HasContent())
            {
                HandleIllegalYearsMessage("Profile doesn't have any years");
                return false;
            }

            if (years.Distinct().Count() != years.Count)
            {
                HandleIllegalYearsMessage("Profile has duplicate years");
                return false;
            }

            // Ascending order is checked against a sorted copy: 2020, 2022, 2021 sorts to 2020,
            // 2021, 2022, differs at the second entry and is reported as shuffled.
            var sortedYears = years.OrderBy(y => y).ToArray();
            for (int i = 0; i < years.Count; i++)
            {
                if (years[i] == sortedYears[i]) continue;
                HandleIllegalYearsMessage("Profile has shuffled years");
                return false;
            }

            return true;

            void HandleIllegalYearsMessage(string message)
            {
                var outYears = string.Join(", ", years);
                Debug.LogError($"{message}: {outYears}\n" +
                               $"{profile.ReferenceContentName}: {profile.Name}\n" +
                               $"{nameof(profile.ContentId)}: {profile.ContentId}\n");
            }
        }

        /// <summary>
        /// Fills gaps in the year list and then widens minYear and maxYear to cover the years that
        /// carry data; the bounds only move outward from the values passed in.
        /// </summary>
        private static void ApplyFixesToYearData(List<int> years, List<double>[] dataCollections, ref int minYear, ref int maxYear)
        {
            if (years == null) return;
            
            var yearsMin = years.Min();
            var yearsMax = years.Max();
            // A gap exists when there are fewer entries than years in the span: 2020 and 2023 span
            // four years with two entries.
            if (years.Count < (yearsMax - yearsMin + 1))
            {
                try
                {
                    var year = yearsMin;
                    var index = 0;

                    while (years.GetLast() > year)
                    {
                        if (years[index] != year)
                        {
                            // Each missing year is inserted together with a zero at the same index
                            // in every data collection, so values stay aligned with their years;
                            // for 2020 and 2023 this adds 2021 and 2022.
                            years.Insert(index, year);
                            foreach (var t in dataCollections)
                                t.Insert(index, 0);
                        }
                        
                        year += 1;
                        index += 1;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while filling is logged and the min and max scan still runs on
                    // whatever the lists hold.
                    Debug.LogError($"Failed fixing year-gap. {ex}");
                }
            }
            
            // Find min and max years
            for (int i = 0; i < years.Count; i++)
            {
                // A year whose value is zero in every collection, such as a filled gap, does not
                // move the bounds.
                var skip = true;
                foreach (var collection in dataCollections)
                {
                    if (collection[i] != 0)
                    {
                        skip = false;
                        break;
                    }
                }

                // Ignore this year if no data present
                if (skip) continue;

                // Year has data, check for min and max
                var y = years[i];
                if (y < minYear)
                {
                    minYear = y;
                }
                if (y > maxYear)
                {
                    maxYear = y;
                }
            }
        }
    }
}
