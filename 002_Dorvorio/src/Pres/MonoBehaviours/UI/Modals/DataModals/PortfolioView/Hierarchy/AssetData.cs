/*
 * Holds the data one asset shows in the portfolio hierarchy: its production profiles grouped by
 * profile set, its licensee shares and, for prospects, a rounded probability percentage used as
 * the profiles' risking value. The constructor starts an asynchronous prospect fetch. Callers
 * assign profile sets before LoadData, because fetched profiles are only placed into sets that are
 * already keys of Profiles. IsLoadingProfiles drives IsLoading through a listener, and HasError
 * reflects the latest fetch. Dispose detaches those listeners and disposes the profile and share
 * states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Shared.Models.ProductionProfiles;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public class AssetData : IHierarchyItemContent, IDisposable
    {
        public readonly MapObject Asset;

        /// <summary>
        /// Each list is filled through AddProfile, which inserts with AddAlphabetically.
        /// </summary>
        public Dictionary<ProfileSetState, List<ProfileState>> Profiles = new Dictionary<ProfileSetState, List<ProfileState>>();
        /// <summary>
        /// Both flags start true, so the item reads as loading until the first profile fetch ends.
        /// </summary>
        public readonly BoolWatchable IsLoadingProfiles = new BoolWatchable(true);
        public readonly BoolWatchable IsLoading = new BoolWatchable(true);
        public readonly BoolWatchable HasError = new BoolWatchable();

        private int _sharesLoadRetries;
        private int _profilesLoadRetries;

        public LicenseesState[] Shares { get; private set; }
        public OwnershipSet[] OwnershipSetsDependency { get; private set; }

        public float? ProspectPgPercentage { get; private set; }

        /// <summary>
        /// False for an empty dictionary. Otherwise true only if some set holds a profile whose
        /// HasDataAndIsValid is true.
        /// </summary>
        public bool HasProfileData => Profiles.Count > 0 && Profiles.Values.HasAny(s => s.HasAny(p => p.HasDataAndIsValid));

        public bool HasProductionData { get; private set; }
        public bool HasCashFlowData { get; private set; }
        public bool HasEmissionsData { get; private set; }
        public bool HasShareData => Shares.HasContent();
        public bool HasDataAndIsValid => HasProfileData;

        public float? NPV { get; private set; }

        /// <summary>
        /// InitAvailableTabs adds keys with null models. They are filled elsewhere and cleared in
        /// Dispose.
        /// </summary>
        public readonly Dictionary<TabType, Dictionary<ProfileState, AxisGraphModel>> ProfilePlotModels = new Dictionary<TabType, Dictionary<ProfileState, AxisGraphModel>>();

        public AssetData(MapObject asset)
        {
            Asset = asset;

            // Only prospect assets fetch a probability. For other assets ProspectPgPercentage
            // stays null.
            if (Asset.DataType == Shared.Models.Internal.DataManagement.DataType.Prospect)
            {
                DataManagerFactory.GetProspectManager().GetNpdProspectRawFromCloud(Asset.ContentId, (prospect, success) =>
                {
                    if (success)
                    {
                        var totalCase = 1d;

                        // A zero or NaN TotalCase falls back to the product of the four factors.
                        // For example, 0.5 × 0.6 × 0.8 × 0.9 gives 0.216.
                        if (prospect.Probability.TotalCase != 0 &&  !double.IsNaN(prospect.Probability.TotalCase))
                        {
                            totalCase = prospect.Probability.TotalCase;
                        }
                        else
                        {
                            totalCase = prospect.Probability.ReservoirP1 *
                                        prospect.Probability.TrapP2 *
                                        prospect.Probability.ChargeP3 *
                                        prospect.Probability.RetentionP4;
                        }

                        // The negated comparison also catches NaN, so zero, negative or NaN totals
                        // give null. Otherwise 0.216 becomes 21.6, which rounds to 22.
                        ProspectPgPercentage = !(totalCase > 0) ? null : Mathf.Round((float)totalCase * 100f);

                        if (ProspectPgPercentage != null)
                        {
                            // The fetch may finish before or after profiles load. AddProfile also
                            // applies the percentage, so either order ends with it set on every
                            // profile.
                            AssignPgToProfiles();
                        }
                    }
                });
            }

            IsLoadingProfiles.OnValueChanged += RefreshIsLoading;
        }

        /// <summary>
        /// Dictionary.Add throws on a tab that is already present, so this runs once per tab list.
        /// </summary>
        internal void InitAvailableTabs(TabType[] tabs)
        {
            foreach (var tab in tabs)
            {
                ProfilePlotModels.Add(tab, null);
            }
        }

        /// <summary>
        /// Each set records this asset and gets an empty list. A set repeated in the array makes
        /// Add throw.
        /// </summary>
        public void AssignProfileSets(ProfileSetState[] profileSets)
        {
            Profiles.Clear();

            foreach (var set in profileSets) {
                set.Assets.Add(this);
                Profiles.Add(set, new List<ProfileState>());
            }
        }

        public void AssignOwnershipSets(OwnershipSet[] ownershipSets)
        {
            OwnershipSetsDependency = ownershipSets;
        }

        public void LoadData()
        {
            LoadProfiles();
        }

        private void LoadProfiles()
        {
            IsLoadingProfiles.Value = true;
            DataManagerFactory.GetPortfolioManager().GetProductionProfilesForMapObject(Asset, (model, profileLoadSuccess) =>
            {
                // A result that arrives after loading has already been cleared is ignored.
                if (!IsLoadingProfiles)
                {
                    return;
                }

                HasError.Value = !profileLoadSuccess;

                if (!profileLoadSuccess)
                {
                    Debug.LogError("Failed loading profiles:", ("asset", Asset.ToString()), ("retries", _profilesLoadRetries.ToString()));

                    // A failure triggers up to five retries, six attempts in all. After the last
                    // one, loading ends with HasError set and the existing lists untouched.
                    if (_profilesLoadRetries < 5)
                    {
                        _profilesLoadRetries++;
                        LoadProfiles();
                        return;
                    }

                    IsLoadingProfiles.Value = false;
                    return;
                }

                // NoxDischargeTotal values of emissions profiles are divided by 1000 in place on
                // the fetched models, before they are wrapped in ProfileState.
                foreach (var profile in model ?? Array.Empty<ProductionProfile>())
                {
                    if (!profile.HasEmissionsData())
                    {
                        continue;
                    }

                    for (var i = 0; i < profile.EmissionValues.NoxDischargeTotal.Count; i++)
                    {
                        var val = profile.EmissionValues.NoxDischargeTotal[i];
                        profile.EmissionValues.NoxDischargeTotal[i] = val / 1000;
                    }
                }

                // A null model yields no states, but the set lists below are still cleared.
                var states = model?.Select(p => new ProfileState(p)).ToArray() ?? Array.Empty<ProfileState>();

                var sets = Profiles.Keys.ToArray();
                // Clearing first makes a reload replace the earlier profiles instead of appending
                // to them.
                foreach (var set in sets)
                {
                    Profiles[set].Clear();
                }

                foreach (var profileState in states)
                {
                    // A profile joins the set whose ContentId equals its ProfileSet. Profiles with
                    // no matching set are logged and dropped.
                    var set = sets?.FirstOrDefault(s => s.Set.ContentId == profileState.Profile.ProfileSet);

                    if (set == null)
                    {
                        Debug.LogError("Can't find set parent for profile", ("asset", Asset.ToString()), ("retries", _profilesLoadRetries.ToString()));
                        continue;
                    }

                    AddProfile(set, profileState);
                }

                // Setting this to false fires RefreshIsLoading, which updates IsLoading.
                IsLoadingProfiles.Value = false;
            });
        }

        /// <summary>
        /// Subscribed in the constructor, so IsLoading follows every change of IsLoadingProfiles.
        /// </summary>
        private void RefreshIsLoading()
        {
            IsLoading.Value = IsLoadingProfiles;
        }

        public void AssignOwnership(AssetOwnership[] licensees, OwnershipSet[] availableOwnershipSets)
        {
            // A null array keeps any earlier Shares.
            if (licensees == null)
            {
                return;
            }

            Shares = new LicenseesState[licensees.Length];

            for (var i = 0; i < licensees.Length; i++)
            {
                var licensee = licensees[i];
                // Only the first licensee in the array is flagged as operator.
                var isOperator = i == 0;
                var state = new LicenseesState(Asset, licensee, isOperator);
                Shares[i] = state;
                // A licensee whose ParentSetId matches no available set gets a null reference from
                // FirstOrDefault.
                var ownershipSet = availableOwnershipSets.FirstOrDefault(os => os.ContentId == state.ParentSetId);
                state.AssignOwnershipSetReference(ownershipSet);
            }
        }

        public void AddProfile(ProfileSetState setState, ProfileState profileState)
        {
            profileState.ProfileSet = setState;
            // The set must already be a key of Profiles, or the indexer throws.
            Profiles[setState].AddAlphabetically(profileState);

            AssignPgToProfiles();

            // The flags are computed after insertion. Each one is false unless the asset has at
            // least one valid profile.
            var hadData = HasDataAndIsValid;

            HasProductionData = hadData && Profiles.Values.SelectMany(p => p).HasAny(p => p.Profile.HasProductionData());
            HasCashFlowData = hadData && Profiles.Values.SelectMany(p => p).HasAny(p => p.Profile.HasCashFlowData());
            HasEmissionsData = hadData && Profiles.Values.SelectMany(p => p).HasAny(p => p.Profile.HasEmissionsData());
        }

        public void TrimEmptyProfileSets()
        {
            // The keys are copied first so entries can be removed while looping.
            var keys = Profiles.Keys.ToArray();
            foreach (var key in keys)
            {
                if (!Profiles[key].HasContent())
                {
                    Profiles.Remove(key);
                }
            }
        }

        /// <summary>
        /// Does nothing until the prospect percentage is known. Otherwise it overwrites both the
        /// default and the current risking value, including any value changed since.
        /// </summary>
        public void AssignPgToProfiles()
        {
            if (ProspectPgPercentage == null)
            {
                return;
            }

            foreach (var setValue in Profiles.Values)
            {
                foreach (var profileState in setValue)
                {
                    profileState.DefaultRiskingPercentage = ProspectPgPercentage.Value;
                    profileState.RiskingPercentage.Value = ProspectPgPercentage.Value;
                }
            }
        }

        /// <summary>
        /// Each profile recomputes its own NPV over the year range with the given rate. Nothing is
        /// summed here.
        /// </summary>
        public void RefreshNPV(FloatRange yearRange, float discountRate)
        {
            foreach (var setKeyValuePair in Profiles)
            {
                foreach (var state in setKeyValuePair.Value)
                {
                    state.RefreshNPV(yearRange, discountRate);
                }
            }
        }

        public bool HasData(TabType tab)
        {
            switch (tab)
            {
                // Production and ReservesAndResources share the production flag.
                case TabType.Production:
                case TabType.ReservesAndResources:
                    return HasProductionData;

                case TabType.Economics:
                    return HasCashFlowData;

                case TabType.Emissions:
                    return HasEmissionsData;

                // Tabs not listed throw instead of reporting false.
                default:
                    throw new NotImplementedException($"HasData for {tab} isn't implemented");
            }
        }

        public void Dispose()
        {
            ProfilePlotModels.Clear();

            // Only these two watchables lose their listeners.
            foreach (var watchable in new IWatchable[] { IsLoading, IsLoadingProfiles })
            {
                watchable.RemoveAllListeners();
            }

            // Each list is emptied but its set key stays, so HasProfileData reads false
            // afterwards.
            foreach (var value in Profiles.Values)
            {
                foreach (var profile in value)
                {
                    profile.Dispose();
                }
                value.Clear();
            }

            // Shares is null if AssignOwnership never ran or only got null.
            if (Shares != null)
            {
                foreach (var share in Shares)
                {
                    share.Dispose();
                }
            }
        }

        public override string ToString()
        {
            return $"{Asset}";
        }
    }
}
