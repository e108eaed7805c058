/*
 * Turns portfolio asset data into stacked plot models (arrays of AxisPlotRenderer.TickStack) for
 * the portfolio view, choosing a builder from the current tab, the stack grouping and the stacking
 * type. RefreshDependencies stores the dependency snapshot that every builder reads. GetPlotModels
 * sends the Reserves and Resources tab to GetRnrPlotData, where each resource class group becomes
 * a single summed point at its group index. Every other tab is plotted as year series per company,
 * asset or profile, either all in one stack or in one stack per active profile set. Three scratch
 * lists are shared across builders, so each builder clears them before use and copies them out
 * with ToArray before returning or calling another builder that also uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;
using ColorTools = Dorvorio.Pres.Utils.ColorTools;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public class PortfolioViewPlotModels
    {
        /// <summary>
        /// Dependency snapshot that every builder reads: assets, tab, stacking choices, companies
        /// and ownership sets. RefreshDependencies must run before the first GetPlotModels call.
        /// </summary>
        private PlotGeneratorDependencies _dep;
        /// <summary>
        /// Scratch list of models shared by the profile-set builders, the resource class group
        /// builders and TryFlattenCashFlowAndNpv. Each user clears it first and returns a ToArray
        /// copy. Calls into this class must run one at a time, because overlapping calls would
        /// clear each other's contents.
        /// </summary>
        private readonly List<AxisGraphModel> _axisGraphCache = new List<AxisGraphModel>();
        /// <summary>
        /// Per-year accumulator for GetCompanyPlotDataSummed. It holds one point per year in the
        /// requested span, with x as the year and y as the running sum.
        /// </summary>
        private readonly List<Vector2> _pointsCache = new List<Vector2>();
        /// <summary>
        /// Indices into _pointsCache that received at least one contribution, so years without data
        /// can be left out of the company series.
        /// </summary>
        private readonly List<int> _intCache = new List<int>();

        /// <summary>
        /// Replaces the snapshot wholesale. Nothing is cached from earlier snapshots apart from the
        /// scratch lists, and those are cleared on each use.
        /// </summary>
        public void RefreshDependencies(PlotGeneratorDependencies dependencies)
        {
            _dep             = dependencies;
        }

        /// <summary>
        /// Returns null when there is nothing to plot or the combination is unsupported. In the
        /// non-R&amp;R branch, an unknown stacking type throws under StackAll but only logs and
        /// returns null under CompareProfileSets.
        /// </summary>
        public AxisPlotRenderer.TickStack[] GetPlotModels()
        {
            // The Reserves and Resources tab has its own dispatch. There, every builder reduces
            // series to one value per resource class group instead of per-year points.
            if (_dep.CurrentTab == TabType.ReservesAndResources)
                return GetRnrPlotData();
            
            // Linear (a single asset's stacking, the first commit's Simple) plots the profiles as Profile does.
            return _dep.StackGroups switch
            {
                StackGroups.StackAll => _dep.StackingType switch
                {
                    DataStackingType.Company => GetCompanyPlotData(),
                    DataStackingType.Profile or DataStackingType.Phase or DataStackingType.Linear => GetProfilePlotData(),
                    DataStackingType.Asset => GetAssetsPlotDataSummed(),
                    _ => throw new ArgumentOutOfRangeException()
                },
                StackGroups.CompareProfileSets => _dep.StackingType switch
                {
                    DataStackingType.Company => GetProfileSetsByCompaniesPlotData(),
                    DataStackingType.Profile or DataStackingType.Phase or DataStackingType.Linear => GetProfileSetsByProfilesPlotData(),
                    DataStackingType.Asset => GetProfileSetsByAssetsPlotData(),
                    _ => tryLogError()
                },
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // Local fallback so an unsupported compare-by-profile-sets combination shows up in the
            // log and yields null instead of an exception.
            AxisPlotRenderer.TickStack[] tryLogError()
            {
                Debug.LogError(
                    $"Stack groups: {_dep.StackGroups} by {_dep.StackingType} is not implemented or not supported");
                return null;
            }
        }

        /// <summary>
        /// Collects the profile set keys from all assets' profile dictionaries. A key is kept only
        /// if some asset has at least one active profile under it and the set state itself lists
        /// assets. Distinct removes the same set seen through several assets. Set order follows the
        /// first asset in which each set appears.
        /// </summary>
        private ProfileSetState[] GetActiveProfileSetStates()
        {
            return _dep.Assets.SelectMany(a => a.Profiles)
                       .Where(p => p.Value.HasContent() && p.Value.HasAny(a => a.IsActive))
                       .Select(p => p.Key)
                       .Distinct()
                       .Where(s => s.Assets.HasContent())
                       .ToArray();
        }
        
        /// <summary>
        /// Maps a year onto its slot in _pointsCache. The lookup is done by GraphTools, and false
        /// means the year falls outside the span that was seeded.
        /// </summary>
        private bool TryGetYearIndexFromPointsCache(int year, out int index) =>
            GraphTools.TryGetIndexFromPointsCache(year, _pointsCache, out index);
        
        
        /// <summary>
        /// Builds one model per asset, each holding that asset's active series summed per plot
        /// type, all inside a single unnamed tick stack.
        /// </summary>
        private AxisPlotRenderer.TickStack[] GetAssetsPlotDataSummed()
        {
            // An empty asset list yields null rather than an empty stack.
            if (_dep.Assets.Length == 0)
                return null;
            
            // Reverse the order of the assets for plotting.
            var reversedAssets = _dep.Assets.Reverse().ToArray();
            
            // Assets are reversed, so the first asset in _dep.Assets ends up last in the stack.
            var stacks = new AxisGraphModel[reversedAssets.Length];
            
            for (var i = 0; i < reversedAssets.Length; i++)
            {
                var asset = reversedAssets[i];
                stacks[i] = GetAssetPlotDataSummed(asset, _dep.AvailablePlotTypes);
            }
    
            // The property pattern drops null entries as well as models without data. Assets that
            // contributed nothing simply vanish from the stack.
            return new[]
            {
                new AxisPlotRenderer.TickStack(string.Empty,
                                               stacks.Where(d => d is { HasData: true }).ToArray())
            };
        }

        // Company data plot models
        private AxisPlotRenderer.TickStack[] GetCompanyPlotData()
        {
            // First, retrieve the lowest and highest values (years, dates, whatever you're using for the X axis)
            var yearValues = _dep.ActiveProfiles.SelectMany(p => new[] { p.YearRange.From, p.YearRange.To }).Distinct();
            // yearValues is a lazy query, so HasContent, Min and Max each re-enumerate
            // ActiveProfiles. With no active profiles there is no year span, and the method
            // returns null.
            if (!yearValues.HasContent()) return null;

            var yearFrom = yearValues.Min();
            var yearTo = yearValues.Max();

            // Runs GetCompanyPlotDataSummed for each selected company in order and skips companies
            // that produced no points.
            IEnumerable<AxisGraphModel.SeriesModel> ToList()
            {
                foreach (string company in _dep.SelectedCompanies)
                {
                    var cData = GetCompanyPlotDataSummed(_dep.CurrentTab, company, yearFrom, yearTo);
                    
                    if (cData != null)
                        yield return cData;
                }
            }
            
            var models = ToList().ToArray();

            // All company series go into one model, which is placed in a single unnamed tick
            // stack.
            var data = new AxisGraphModel(AxisGraphModel.AxisType.Radial, models);

            return new[] { new AxisPlotRenderer.TickStack(string.Empty, new[] { data }) };
        }

        /// <summary>
        /// Sums, for one company, the values of every matching active profile series per year,
        /// scaled by ownership. It can be restricted to one profile set and, when
        /// rcGroupRestriction is non-empty, to one resource class group. It returns null when no
        /// point landed inside the yearFrom to yearTo span. It clears and refills _pointsCache and
        /// _intCache, so the result must be copied out before another call.
        /// </summary>
        private AxisGraphModel.SeriesModel GetCompanyPlotDataSummed(TabType tab, string company, int yearFrom, int yearTo,
                                                                    ProfileSetState profileSetRestriction = null,
                                                                    [CanBeNull] string rcGroupRestriction = null)
        {
            // For unlicensed (no lifecycle data), no share data available... or explicitly requested
            bool handleAsUnlicensed = !_dep.HasOwnershipData || company == "Unlicensed";

            var licenseeFilter = company;

            // The series render type starts as the first selected plot type. It is overwritten by
            // the name of each matching graph, so the last graph summed decides the PlotType and
            // plot direction.
            var typeApplied = _dep.SelectedPlotTypes.FirstOrDefault();

            // Both caches are reset here because GetCompanyPlotDataSummed is called once per
            // company and per profile set.
            _pointsCache.Clear();
            _intCache.Clear();

            bool hasPoints = false;

            // The span is seeded with zeros, one per year, inclusive at both ends. For example,
            // 2020 to 2022 gives three slots at x = 2020, 2021 and 2022. Points outside this span
            // are discarded later.
            for (int y = yearFrom; y <= yearTo; y++)
                _pointsCache.Add(new Vector2(y, 0));

            foreach (var assetData in _dep.Assets)
            {
                // Assets without share data are considered only when unlicensed assets are
                // included.
                if (assetData.HasShareData || _dep.IncludeUnlicensed)
                {
                    // Ownership sets are tried in priority order. For each set, the asset's first
                    // share entry whose set name matches is taken, and the first set that yields
                    // one wins. An asset with no shares gets no licensee state.
                    var licenseeState = assetData.Shares.HasContent()
                                            ? _dep.PrioritizedOwnershipSets.Select(set => assetData.Shares.FirstOrDefault(l =>
                                            {
                                                string setName = OwnershipUi.GetOwnershipSetName(_dep.OwnershipSets, l);
                                                return setName == set;
                                            })).FirstOrDefault(shares => shares != null)
                                            : null;

                    // The company's entry in the chosen ownership state, or null if the company is
                    // not a licensee there.
                    var licenseeShare = licenseeState?.Licensees.FirstOrDefault(l => l.CompanyName == licenseeFilter);

                    bool hasLicensees = licenseeState != null;

                    bool filterMatches = assetData.HasShareData && licenseeShare != null;

                    // In unlicensed mode, any asset that has an ownership state is skipped, so
                    // only assets without licensees feed the unlicensed series.
                    if (handleAsUnlicensed && hasLicensees)
                        continue;

                    // An asset contributes either as unlicensed or when it has share data and the
                    // company appears among its licensees.
                    if (handleAsUnlicensed || filterMatches)
                    {
                        // The asset's values are divided by the fraction returned for the selected
                        // companies and the unlicensed setting. For example, a returned 0.8 scales
                        // values by 1.25.
                        float fraction = 1f / _dep.GetAssetOwnershipFraction(assetData, _dep.SelectedCompanies, _dep.IncludeUnlicensed);

                        // CompanyShare is a percentage, so 40 becomes 0.4. Unlicensed
                        // contributions take the full value.
                        float licenseeShareFraction = filterMatches ? licenseeShare.CompanyShare / 100f : 1f;

                        foreach (var kvp in assetData.Profiles)
                        {
                            // With a profile set restriction, only that set's profiles are summed.
                            // Reference inequality with the key decides this.
                            if (profileSetRestriction != null && kvp.Key != profileSetRestriction)
                                continue;

                            foreach (var profileState in kvp.Value)
                            {
                                if (!profileState.IsActive)
                                    continue;
                                
                                // The group filter applies only when a group name is given. Null
                                // or empty means all groups.
                                if (rcGroupRestriction.IsNullOrEmpty() == false
                                    && rcGroupRestriction != Utility.GetResourceClassGroup(profileState.Profile.ResourceClass))
                                    continue;

                                // Profiles without a plot model in the requested tab are ignored.
                                // Note that the R&R path passes Production here.
                                if (!assetData.ProfilePlotModels[tab].TryGetValue(profileState, out var plotModel))
                                    continue;

                                foreach (AxisGraphModel.SeriesModel graph in plotModel.Graphs)
                                {
                                    if (_dep.SelectedPlotTypes.Contains(graph.Name) == false)
                                        continue;

                                    // Only series whose name is among the selected plot types are
                                    // summed. Several types can therefore add into the same
                                    // per-year total.
                                    typeApplied = graph.Name;

                                    foreach (AxisGraphModel.Point p in graph.Points)
                                    {
                                        // X positions are rounded to whole years before lookup, so
                                        // 2021.4 adds into the 2021 slot and 2021.6 into the 2022
                                        // slot.
                                        int year = Mathf.RoundToInt(p.Position.x);

                                        bool hasIndex = TryGetYearIndexFromPointsCache(year, out int index);
                                        
                                        if (hasIndex == false)
                                            continue;

                                        var pRef = _pointsCache[index];
                                        
                                        // Worked example: a point of 200 with a fraction of 1.25
                                        // and a 40 percent share adds 200 × 1.25 × 0.4 = 100 to
                                        // that year's slot.
                                        float yearValue = p.Position.y * fraction * licenseeShareFraction;
                                        
                                        var pData = new Vector2(pRef.x, pRef.y + yearValue);
                                        
                                        _pointsCache[index] = pData;
                                        
                                        hasPoints = true;
                                        
                                        // Each index is recorded once, so the output keeps the
                                        // original year order of _pointsCache.
                                        if (_intCache.Contains(index) == false)
                                            _intCache.Add(index);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            
            // No contributing point at all means the company has no series for this selection.
            if (hasPoints == false)
                return null;

            // Yields only the years that received data. Years in the span that nobody touched are
            // dropped, not plotted as zero.
            IEnumerable<Vector2> GetFilteredList()
            {
                for (int i = 0; i < _pointsCache.Count; i++)
                {
                    Vector2 p = _pointsCache[i];
                    
                    if (_intCache.Contains(i) == false)
                        continue;

                    yield return p;
                }
                
            }
            
            // ToArray materialises the filtered points now. The iterator reads the shared caches,
            // which the next call would clear.
            var vQty    = GetFilteredList().ToArray();
            // The series is named after the company and coloured with the licensee colour from
            // ColorManager. Render type and direction come from the last plot type applied.
            var smCompany = new AxisGraphModel.SeriesModel(company,
                                                           Singleton<ColorManager>.Instance.GetLicenceeColor(company).ToUnityColor(),
                                                           vQty ) 
                            {
                                PlotType = _dep.GetPlotRenderType(typeApplied),
                                OverridePlotDirection = _dep.GetPlotDirection(typeApplied)
                            };
    
            return smCompany;
        }

        // Asset data plot models
        private AxisPlotRenderer.TickStack[] GetProfilePlotData()
        {
            // Each asset's per-profile models are taken for the current tab, with assets and
            // profiles in reversed order.
            var graphs = GetProfilePlotModels().ToArray();
            
            // In the Economics tab with Phase stacking, cash flow and NPV series are pulled out of
            // the individual models into one combined model.
            if(_dep.CurrentTab == TabType.Economics && _dep.StackingType == DataStackingType.Phase)
                graphs = TryFlattenCashFlowAndNpv(graphs);
            
            return new[] { new AxisPlotRenderer.TickStack(string.Empty, graphs) };
        }
        
        /// <summary>
        /// Combines an asset's active profile series into one model, with one series per available
        /// plot type in the order of availablePlotTypes. It can be restricted to one profile set
        /// and to one resource class group. It returns null when the asset has no data in the
        /// source tab or no series matched.
        /// </summary>
        private AxisGraphModel GetAssetPlotDataSummed(AssetData assetData, string[] availablePlotTypes,
                                                      ProfileSetState profileSetRestriction = null,
                                                      string rcGroupRestriction             = null)
        {
            // Historical data only exists in Production tab
            var sourceTab = _dep.CurrentTab;
            
            // Reserves and Resources reads Production plot models, because the R&R builders derive
            // their values from production series.
            if (sourceTab == TabType.ReservesAndResources)
                sourceTab = TabType.Production;
                
            // Assets without data in the source tab return null before any filtering.
            if (!assetData.HasData(sourceTab))
                return null;
    
            // Profiles pass the filter only if they are active and in the requested set. The group
            // is checked only when a group name was given.
            var profiles = assetData.Profiles.Where(p => profileSetRestriction == null || p.Key == profileSetRestriction)
                                    .SelectMany(p => p.Value)
                                    .Where(p => p.IsActive && (rcGroupRestriction.IsNullOrEmpty()
                                                               || Utility.GetResourceClassGroup(p.Profile.ResourceClass)
                                                               == rcGroupRestriction))
                                    .ToArray();
            
            IEnumerable<AxisGraphModel.SeriesModel> GetActiveGraphs()
            {
                foreach (string type in availablePlotTypes)
                {
                    // Gathers every series of this type from the asset's active profiles. Profiles
                    // lacking a plot model in the source tab are skipped.
                    var assetModels = profiles.Select(p => assetData
                                                  .ProfilePlotModels[sourceTab]
                                                  .GetValueOrDefault(p))
                                                  .Where(m => m != null)
                                                  .SelectMany(m => m.Graphs)
                                                  .Where(g => g.Name == type)
                                                  .ToArray();
                    
                    // The series are merged by GraphTools under the type name and take the colour
                    // of the first one found. Types with no series produce nothing.
                    if (assetModels.HasContent())
                        yield return GraphTools.CombineModels(type, assetModels.GetFirst().Color, assetModels);
                }
            }
    
            var models = GetActiveGraphs().ToArray();
            
            if (!models.HasContent())
                return null;
            
            // The model carries the asset name so the stack can label it.
            var stack = new AxisGraphModel(AxisGraphModel.AxisType.Radial, models) { Name = assetData.Asset.Name };
            
            return stack;
        }
        
        /// <summary>
        /// Produces one tick stack per active profile set, named after the set. Each stack holds
        /// every asset's profile plot models in that set, with assets taken in reverse order.
        /// Unlike GetProfilePlotModels, only profiles listed under the set are used.
        /// </summary>
        private AxisPlotRenderer.TickStack[] GetProfileSetsByProfilesPlotData()
        {
            if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                return null;
    
            // No assets or no profile sets means null, not an empty array.
            var setStates = GetActiveProfileSetStates();
            var stacks = new AxisPlotRenderer.TickStack[setStates.Length];
            
            for (var i = 0; i < setStates.Length; i++)
            {
                var profileSet = setStates[i];
                
                // The shared cache is filled for this set only. The ToArray copy at the next step
                // protects the contents, because TryFlattenCashFlowAndNpv clears the same list.
                _axisGraphCache.Clear();
                
                // Get the model for the selected stacking group for this particular set state
                foreach (var asset in _dep.Assets.Reverse())
                {
                    if (asset.Profiles.TryGetValue(profileSet, out var profiles))
                    {
                        foreach (var profile in profiles)
                        {
                            if (asset.ProfilePlotModels[_dep.CurrentTab].TryGetValue(profile, out var pModel))
                                _axisGraphCache.Add(pModel);
                        }
                    }
                }

                // Copying before the flatten step is required, since the flatten step reuses
                // _axisGraphCache as its own output buffer.
                var graphs = _axisGraphCache.ToArray();
                
                // This is the same Economics and Phase flattening as in GetProfilePlotData,
                // applied per profile set.
                if(_dep.CurrentTab == TabType.Economics && _dep.StackingType == DataStackingType.Phase)
                    graphs = TryFlattenCashFlowAndNpv(graphs);
                
                stacks[i] = new AxisPlotRenderer.TickStack(profileSet.Set.Name, graphs);
            }
    
            // A set is dropped if it has no models or if any of its models lacks data, so one
            // empty profile model hides the whole set.
            return stacks.Where(s => s.SubStacks.HasContent() && s.SubStacks.All(m => m is { HasData: true })).ToArray();
        }
        
        /// <summary>
        /// Produces one tick stack per active profile set. Each stack holds one summed model per
        /// asset, restricted to that set and taken in the order of _dep.Assets.
        /// </summary>
        private AxisPlotRenderer.TickStack[] GetProfileSetsByAssetsPlotData()
        {
            if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                return null;
    
            var setStates = GetActiveProfileSetStates();
            var stacks = new AxisPlotRenderer.TickStack[setStates.Length];

            _axisGraphCache.Clear();
            
            for (var i = 0; i < setStates.Length; i++)
            {
                // Get the model for the selected stacking group for this particular set state
                var profileSet = setStates[i];
                // Assets with nothing in this set return null here and stay in the array.
                var graphs = _dep.Assets.Select(a => GetAssetPlotDataSummed(a, _dep.AvailablePlotTypes, profileSet)).ToArray();
                stacks[i] = graphs.HasContent() ? new AxisPlotRenderer.TickStack(profileSet.Set.Name, graphs) : null;
            }
    
            // Any null asset model fails the HasData pattern, so a set is kept only when every
            // asset contributed to it.
            return stacks.Where(s => s != null && s.SubStacks.HasContent() && s.SubStacks.All(m => m is { HasData: true })).ToArray();
        }

        /// <summary>
        /// Produces one tick stack per active profile set, each holding a single model with one
        /// summed series per selected company restricted to that set. Sets are not filtered
        /// afterwards, so a set with no company data still appears with an empty model.
        /// </summary>
        private AxisPlotRenderer.TickStack[] GetProfileSetsByCompaniesPlotData()
        {
            // First, retrieve the lowest and highest values (years, dates, whatever you're using for the X axis)
            var yearValues = _dep.ActiveProfiles.SelectMany(p => new[] { p.YearRange.From, p.YearRange.To }).Distinct();
            
            // yearValues is lazy, so declaring it above this guard costs nothing. It is first
            // enumerated at the HasContent check below.
            if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                return null;
            
            var setStates = GetActiveProfileSetStates();
            var stacks = new AxisPlotRenderer.TickStack[setStates.Length];
            
            // The year span is taken from all active profiles rather than per set, so every set's
            // series share the same x range.
            if (!yearValues.HasContent()) return null;

            // Min and Max each re-run the lazy query over ActiveProfiles.
            int yearFrom = yearValues.Min();
            int yearTo = yearValues.Max();
            
            for (int i = 0; i < setStates.Length; i++)
            {
                var profileSetState = setStates[i];
                
                AxisGraphModel.SeriesModel[] ToList()
                {
                    IEnumerable<AxisGraphModel.SeriesModel> getSeriesIter()
                    {
                        for (int iCompany = 0; iCompany < _dep.SelectedCompanies.Length; iCompany++)
                        {
                            string company = _dep.SelectedCompanies[iCompany];

                            var cData = GetCompanyPlotDataSummed(_dep.CurrentTab, company, yearFrom, yearTo, profileSetState);
                            
                            if (cData == null) continue;
                            
                            yield return cData;
                        }
                    }
                    
                    return getSeriesIter().ToArray();
                }
            
                var models = ToList();

                var data = new AxisGraphModel(AxisGraphModel.AxisType.Radial, models);

                // The stack is named after the profile set. Companies with no points in this set
                // are already left out of models.
                stacks[i] = new AxisPlotRenderer.TickStack(profileSetState.Set.Name, new[] { data });
            }
            
            // Returns a copy of the array, including stacks whose model holds no series.
            return stacks.ToArray();
        }

        /// <summary>
        /// Rebuilds each series with new Point objects that carry over only the position and the
        /// IsValid flag, in the original point order.
        /// </summary>
        internal static AxisGraphModel.SeriesModel[] GraphsRawDtoToSeriesModels(AxisGraphModel.SeriesModel[] graphsRaw)
        {
            IEnumerable<AxisGraphModel.SeriesModel> graphsIter()
            {
                foreach (AxisGraphModel.SeriesModel gModel in graphsRaw)
                {
                    // Each point is reconstructed from its x and y, so later code that works on
                    // the result gets points distinct from the stored plot models' own point
                    // objects.
                    var gModelMapped = gModel.MakeCopyWithNewPoints(gModel.Points.Select(p =>
                                                                                             new AxisGraphModel.Point(new Vector2(p.Position.x, p.Position.y))
                                                                                             {
                                                                                                 IsValid = p.IsValid
                                                                                             }).ToArray());
                    
                    yield return gModelMapped;
                }
            }

            return graphsIter().ToArray();
        }

        /// <summary>
        /// Moves every "Cash flow a.t." and "NPV a.t." series out of the given models into one
        /// extra model named "Combined", appended last. It returns the input unchanged when neither
        /// series name occurs. The result is built in _axisGraphCache and returned as a copy.
        /// </summary>
        private AxisGraphModel[] TryFlattenCashFlowAndNpv(AxisGraphModel[] models)
        {
            // Matching is by exact series name across all models, so cash flow series from every
            // profile are gathered together.
            var cashFlowSeries = models.SelectMany(g => g.Graphs.Where(a => a.Name == "Cash flow a.t.")).ToArray();
            var npvSeries      = models.SelectMany(g => g.Graphs.Where(a => a.Name == "NPV a.t.")).ToArray();
            
            // Returns early when neither name is present, leaving the input array and the shared
            // cache untouched.
            if (!cashFlowSeries.HasAny() && !npvSeries.HasAny())
                return models;

            IEnumerable<AxisGraphModel.SeriesModel> GetFlattenedSeries()
            {
                // All cash flow series are flattened into one line series, and all NPV series into
                // one point series, by GraphTools.
                if (cashFlowSeries.HasContent())
                    yield return GraphTools.FlattenGraph(cashFlowSeries, GraphPlotType.Line, "Cash flow a.t.");
                
                if (npvSeries.HasContent())
                    yield return GraphTools.FlattenGraph(npvSeries, GraphPlotType.Point, "NPV a.t.");
            }
            
            var flatSeries = GetFlattenedSeries().ToArray();

            if (!flatSeries.HasContent())
                return models;
    
            // The combined model holds at most two series: the line comes first, then the points.
            var flatModel = new AxisGraphModel(AxisGraphModel.AxisType.Radial, flatSeries) { Name = "Combined" };
            
            _axisGraphCache.Clear();
    
            for (var i = 0; i < models.Length; i++)
            {
                var m = models[i];
                
                // Only add the graphs that are not cash flow or NPV
                var filteredSeries = m.Graphs.Except(m.Graphs.Where(g => g.Name == "Cash flow a.t." || g.Name == "NPV a.t."));
                
                // Each original model is copied without the two flattened series, so no value is
                // plotted twice. Models keep their positions in the array.
                _axisGraphCache.Add(m.MakeCopyWithNewSeries(filteredSeries.ToArray()));
            }
            
            // The combined model goes after all the per-profile models, so it is drawn at the end
            // of the stack.
            _axisGraphCache.Add(flatModel);
    
            return _axisGraphCache.ToArray();
        }

        #region Plotting of production data grouped by resource class group
        
        /// <summary>
        /// Builds the Reserves and Resources plots. Each active resource class group gets an x
        /// position equal to its index in ActiveResourceClassGroups, and each series is reduced to
        /// one point there: the sum of its Production values inside the reference year range. The
        /// local functions capture rcGroups and unitConv. Unlike the main dispatch, an unknown
        /// compare-by-sets stacking type throws here.
        /// </summary>
        private AxisPlotRenderer.TickStack[] GetRnrPlotData()
        {
            var rcGroups = _dep.ActiveResourceClassGroups;
            
            // The factor is applied to every summed value when the hydrocarbon unit is millSm3oe.
            // Otherwise values pass unchanged.
            var unitConv = _dep.HcUnit == HcUnit.millSm3oe ? 0.36525f : 1;
            
            // Under StackAll, Asset stacking is handled like Profile. Only the
            // compare-by-profile-sets path has a per-asset variant.
            return _dep.StackGroups switch
            {
                StackGroups.StackAll => _dep.StackingType switch
                {
                    DataStackingType.Company => GetRCGroupStackedByCompanies(),
                    DataStackingType.Profile or DataStackingType.Phase or DataStackingType.Asset or DataStackingType.Linear => GetRCGroupStackedByProfiles(),
                    _ => throw new ArgumentOutOfRangeException()
                },
                StackGroups.CompareProfileSets => _dep.StackingType switch
                {
                    DataStackingType.Company => GetRCGroupStackedByCompaniesByProfileSets(),
                    DataStackingType.Profile or DataStackingType.Phase or DataStackingType.Linear => GetRCGroupStackedByProfilesByProfileSets(),
                    DataStackingType.Asset => GetRCGroupStackedByAssetsByProfileSets(),
                    _ => throw new ArgumentOutOfRangeException()
                },
                _ => throw new ArgumentOutOfRangeException()
            };
            
            #region Local methods
            
            // Adds up the y values of valid points whose x falls in RnrReferenceYearRange, then
            // scales by unitConv. For example, with values of 10, 20 and 30 where only the last
            // two years are in range, the sum is 50, which becomes 18.2625 under millSm3oe.
            float GetValueSum(AxisGraphModel.SeriesModel graph)
            {
                float value = 0;
    
                foreach (AxisGraphModel.Point point in graph.Points)
                {
                    if (!point.IsValid) continue;
                    // Invalid points and years outside the reference range are excluded from the
                    // sum, not counted as zero.
                    if (!_dep.RnrReferenceYearRange.Includes(point.Position.x)) continue;
    
                    value += point.Position.y;
                }
    
                return value * unitConv;
            }

            #endregion
            
            #region Stack all

            // Builds one unnamed tick stack containing one model per resource class group. In each
            // model, every company is a single point at the group's index.
            AxisPlotRenderer.TickStack[] GetRCGroupStackedByCompanies()
            {
                // First, retrieve the lowest and highest values (years, dates, whatever you're using for the X axis)
                var yearValues = _dep.ActiveProfiles.SelectMany(p => new[] { p.YearRange.From, p.YearRange.To }).Distinct();

                if (!yearValues.HasContent()) return null;

                int yearFrom = yearValues.Min();
                int yearTo   = yearValues.Max();

                return new[] { new AxisPlotRenderer.TickStack(string.Empty, GetStackIter().ToArray()) };
                
                IEnumerable<AxisGraphModel> GetStackIter()
                {
                    int rcGroupIndex = 0;

                    while (rcGroupIndex < rcGroups.Length)
                    {
                        string rcGroup = rcGroups[rcGroupIndex];
                        
                        // The group index doubles as the x position of the group's points.
                        var models = GenerateByCompany(yearFrom, yearTo, rcGroup, rcGroupIndex);

                        foreach (AxisGraphModel model in models)
                            yield return model;
                        
                        rcGroupIndex++;
                    }
                }
            }

            // Builds one unnamed tick stack with one model per matching profile and group. The
            // models are ordered by group, then asset, then profile set, then profile.
            AxisPlotRenderer.TickStack[] GetRCGroupStackedByProfiles()
            {
                return new[] { new AxisPlotRenderer.TickStack(string.Empty, GetStackIter().ToArray()) };
                
                IEnumerable<AxisGraphModel> GetStackIter()
                {
                    int rcGroupIndex = 0;

                    while (rcGroupIndex < rcGroups.Length)
                    {
                        string rcGroup = rcGroups[rcGroupIndex];

                        foreach (AxisGraphModel model in GenerateByProfile(rcGroup, rcGroupIndex))
                            yield return model;
                        
                        rcGroupIndex++;
                    }
                }
            }

            #endregion

            #region Stack by profile sets

            // Builds one stack per active profile set. The company series of all groups are merged
            // into one model per set, so a single model holds points at several group indices.
            AxisPlotRenderer.TickStack[] GetRCGroupStackedByCompaniesByProfileSets()
            {
                if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                    return null;

                // First, retrieve the lowest and highest values (years, dates, whatever you're using for the X axis)
                var yearValues = _dep.ActiveProfiles.SelectMany(p => new[] { p.YearRange.From, p.YearRange.To }).Distinct();

                if (!yearValues.HasContent()) return null;

                int yearFrom = yearValues.Min();
                int yearTo   = yearValues.Max();

                var setStates = GetActiveProfileSetStates();
                var stacks = new AxisPlotRenderer.TickStack[setStates.Length];

                for (int i = 0; i < setStates.Length; i++)
                {
                    var profileSetState = setStates[i];

                    _axisGraphCache.Clear();
                    
                    for (int rcGroupIndex = 0; rcGroupIndex < rcGroups.Length; rcGroupIndex++)
                    {
                        string rcGroup = rcGroups[rcGroupIndex];
                    
                        var models = GenerateByCompany(yearFrom, yearTo, rcGroup, rcGroupIndex, profileSetState);
                         
                        _axisGraphCache.AddRange(models);
                    }

                    // Flattening the per-group models into one series list puts companies from
                    // different groups side by side in the same model.
                    var stackedGraphs = _axisGraphCache.SelectMany(m => m.Graphs).ToArray();
                    var stackedModel = new AxisGraphModel(AxisGraphModel.AxisType.Radial, stackedGraphs);

                    stacks[i] = new AxisPlotRenderer.TickStack(profileSetState.Set.Name, new[] { stackedModel });
                }
                
                // Sets whose merged model has no data are dropped.
                return stacks.Where(s => s.SubStacks.HasAny(g => g.HasData)).ToArray();
            }

            // Builds one stack per active profile set, holding one model per asset and group, with
            // each series collapsed to its group sum.
            AxisPlotRenderer.TickStack[] GetRCGroupStackedByAssetsByProfileSets()
            {
                if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                    return null;

                var setStates = GetActiveProfileSetStates();
                var stacks = new AxisPlotRenderer.TickStack[setStates.Length];

                for (var i = 0; i < setStates.Length; i++)
                {
                    var profileSetState = setStates[i];
                    
                    _axisGraphCache.Clear();
                    
                    for (var rcGroupIndex = 0; rcGroupIndex < rcGroups.Length; rcGroupIndex++)
                    {
                        string rcGroup = rcGroups[rcGroupIndex];
                        
                        var models = GenerateByAsset(rcGroup, rcGroupIndex, profileSetState);
                        
                        _axisGraphCache.AddRange(models);
                    }
                    
                    // The cache is copied for each set before the next set clears it.
                    stacks[i] = new AxisPlotRenderer.TickStack(profileSetState.Set.Name, _axisGraphCache.ToArray());
                }

                // Returns a copy of the array, including sets that produced no models.
                return stacks.ToArray();
            }

            // Builds one stack per active profile set, holding one model per profile and group
            // restricted to that set. Stacks are returned without filtering.
            AxisPlotRenderer.TickStack[] GetRCGroupStackedByProfilesByProfileSets()
            {
                if (_dep.Assets.Length == 0 || !_dep.ProfileSets.HasContent())
                    return null;

                var setStates = GetActiveProfileSetStates();
                var stacks = new AxisPlotRenderer.TickStack[setStates.Length];

                for (int i = 0; i < setStates.Length; i++)
                {
                    var profileSetState = setStates[i];

                    _axisGraphCache.Clear();
                    
                    for (var rcGroupIndex = 0; rcGroupIndex < rcGroups.Length; rcGroupIndex++)
                    {
                        string rcGroup = rcGroups[rcGroupIndex];

                        var models = GenerateByProfile(rcGroup, rcGroupIndex, profileSetState);

                        _axisGraphCache.AddRange(models);
                    }

                    stacks[i] = new AxisPlotRenderer.TickStack(profileSetState.Set.Name, _axisGraphCache.ToArray());
                }

                return stacks.ToArray();
            }

            #endregion

            #region Model generation per resource class group

            // Always returns exactly one model, even when no company has data, in which case the
            // model has no series. Each company series is summed from the Production tab with the
            // set and group restrictions, then collapsed to one point.
            AxisGraphModel[] GenerateByCompany(int yearFrom, int yearTo, string rcGroup, int rcGroupIndex,
                                               ProfileSetState profileSetRestriction = null)
            {
                var model = new AxisGraphModel(AxisGraphModel.AxisType.Radial, GetSeriesIter().ToArray());
                
                return new[] { model };

                IEnumerable<AxisGraphModel.SeriesModel> GetSeriesIter()
                {
                    // Companies are taken in reverse selection order.
                    foreach (string company in _dep.SelectedCompanies.Reverse())
                    {
                        // Production is passed explicitly because GetRnrPlotData only runs while
                        // the current tab is Reserves and Resources.
                        var graph = GetCompanyPlotDataSummed(TabType.Production, company, yearFrom, yearTo,
                                                             profileSetRestriction, rcGroup);
                        
                        if (graph == null || !graph.Points.HasContent())
                            continue;

                        float gValue = GetValueSum(graph);
                        
                        // The copied series keeps the company name and styling but holds only the
                        // point (group index, sum).
                        yield return graph.MakeCopyWithNewPoints(new[] { new AxisGraphModel.Point(rcGroupIndex, gValue) });
                    }
                }
            }

            // Yields one model per asset that has summed series for this group. Each series
            // becomes a single point at the group index carrying GetValueSum of the combined
            // series.
            AxisGraphModel[] GenerateByAsset(string rcGroup, int rcGroupIndex,
                                             ProfileSetState profileSetRestriction = null)
            {
                return GetStackIter().ToArray();
                
                IEnumerable<AxisGraphModel> GetStackIter()
                {
                    foreach (var assetData in _dep.Assets)
                    {
                        // With the current tab being Reserves and Resources,
                        // GetAssetPlotDataSummed reads the Production models and keeps only active
                        // profiles in the group.
                        var model = GetAssetPlotDataSummed(assetData, _dep.AvailablePlotTypes, profileSetRestriction,
                                                           rcGroup);

                        // A null model is mapped to null, and the HasContent check below then
                        // skips the asset.
                        var graphsArray = model != null
                                              ? model.Graphs.Select(g => new AxisGraphModel.SeriesModel(g.Name, g.Color,
                                                                        new[] { new Vector2(rcGroupIndex, GetValueSum(g)) }))
                                                     .ToArray()
                                              : null;

                        // Assets without any series for the group are left out, not shown as empty
                        // models.
                        if (!graphsArray.HasContent())
                            continue;

                        yield return new AxisGraphModel(AxisGraphModel.AxisType.Radial, graphsArray)
                                     {
                                         Name = assetData.Asset.Name
                                     };
                    }
                }
            }

            // Yields one model per profile in the group that has a Production plot model. The
            // IsActive flag is not checked here. Each series is collapsed to its summed value at
            // the group index.
            AxisGraphModel[] GenerateByProfile(string rcGroup, int rcGroupIndex,
                                               ProfileSetState profileSetRestriction = null)
            {
                IEnumerable<AxisGraphModel> GetGraphs()
                {
                    foreach (var assetData in _dep.Assets)
                    {
                        foreach (var kvp in assetData.Profiles)
                        {
                            // With a profile set restriction, profiles under other set keys are
                            // skipped.
                            if (profileSetRestriction != null && kvp.Key != profileSetRestriction)
                                continue;

                            foreach (var p in kvp.Value)
                            {
                                // The group comes from the profile's resource class and must equal
                                // rcGroup exactly.
                                var rcGroupProfile = Utility.GetResourceClassGroup(p.Profile.ResourceClass);

                                if (rcGroupProfile != rcGroup) continue;

                                // Assets without Production plot models, or profiles missing from
                                // them, are skipped quietly.
                                if (!assetData.ProfilePlotModels.TryGetValue(TabType.Production, out var profiles))
                                    continue;

                                if (!profiles.TryGetValue(p, out var plotModel))
                                    continue;

                                // Name and colour are kept, and every point is replaced by one
                                // point (group index, GetValueSum).
                                var stack = plotModel.Graphs.Select(g =>
                                {
                                    float gValue = GetValueSum(g);
                                    
                                    return new AxisGraphModel.SeriesModel(g.Name, g.Color,
                                                                          new[] { new Vector2(rcGroupIndex, gValue) });
                                }).ToArray();

                                if (stack.HasContent())
                                    yield return new AxisGraphModel(AxisGraphModel.AxisType.Radial, stack)
                                             {
                                                 Name = p.Profile.Name
                                             };
                            }
                        }
                    }
                }

                return GetGraphs().ToArray();
            }

            #endregion
        }

        #endregion

        #region Profile series

        /// <summary>
        /// Lazily yields a copy of every stored plot model for the current tab, with series rebuilt
        /// by GraphTools-free point copies via GraphsRawDtoToSeriesModels. Assets and their models
        /// are taken in reverse order, and models with no series are skipped. The caller
        /// materialises it with ToArray.
        /// </summary>
        private IEnumerable<AxisGraphModel> GetProfilePlotModels()
        {
            var assets = _dep.Assets.Reverse().ToArray();
            
            foreach (var asset in assets)
            {
                // The stored models are enumerated and then reversed, so the last-enumerated
                // profile comes first within each asset.
                var groupedProfiles = asset.ProfilePlotModels[_dep.CurrentTab].Values.Reverse()
                                                                                   .ToArray();
                
                if (groupedProfiles.HasContent())
                {
                    foreach (var groupedProfile in groupedProfiles)
                    {
                        // Rebuilding the points means the returned models do not share Point
                        // objects with the asset's stored plot models.
                        var graphs = GraphsRawDtoToSeriesModels(groupedProfile.Graphs);
                        
                        if (graphs.HasContent())
                            yield return groupedProfile.MakeCopyWithNewSeries(graphs);
                    }
                }
            }
        }
        
        #endregion
    }
}
