/*
 * A node of the portfolio tree (an asset, profile set or profile) that holds watchable UI state:
 * its own active flag, expansion, forced expansion from search and derived flags. Changing
 * IsActive recomputes IsActiveInHierarchy down the subtree and, for profile nodes, writes the
 * result into the profile's own IsActive. HasActiveProfiles bubbles up from profile leaves through
 * subscriptions made in AddChild. GetSettings saves the state recursively, and ApplySettings
 * restores it by matching saved children by content ID rather than by position. AddChild does not
 * set Parent, so the builder assigns it afterwards.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects.Tags;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public class HierarchyItem : IDisposable
    {
        public readonly IHierarchyItemContent Content;

        /// <summary>
        /// This flag is shared by every item. When it is on, the toggle is hidden on items that are
        /// their parent's only child, and SetActiveInHierarchy refuses to run.
        /// </summary>
        public static bool HideUnnecessaryToggles;
        public readonly int Indentation;

        public bool HasData => Content.HasDataAndIsValid;

        internal HierarchyItem Parent { get; set; }

        /// <summary>
        /// This is true only for an only child while the static flag is on; roots never hide their
        /// toggle.
        /// </summary>
        public bool HideActiveToggle => HideUnnecessaryToggles && Parent != null && Parent.Children.Count == 1;

        internal readonly List<HierarchyItem> Children = new ();

        /// <summary>
        /// All four flags start true. For profile items, the constructor replaces HasActiveProfiles
        /// with IsActiveInHierarchy.
        /// </summary>
        public readonly BoolWatchable HasActiveProfiles = new (true);
        public readonly BoolWatchable IsActive = new (true);
        public readonly BoolWatchable IsExpanded = new (true);
        public readonly BoolWatchable IsActiveInHierarchy = new (true);

        /// <summary>
        /// The search sets this so that matching rows show their children whatever IsExpanded says.
        /// </summary>
        public readonly BoolWatchable ForceExpand = new (false);
        

        public HierarchyItem(IHierarchyItemContent content, int indentation)
        {
            Content = content;
            Indentation = indentation;
            IsActive.OnValueChanged += RefreshIsActiveInHierarchy;
            // For a profile leaf, having active profiles means being active in the hierarchy, so
            // both properties share one watchable and a parent subscribed through AddChild reacts
            // to the leaf's effective state.
            if (content is ProfileState)
            {
                HasActiveProfiles = IsActiveInHierarchy;
            }
        }

        internal void RefreshIsActiveInHierarchy()
        {
            // An item with a hidden toggle cannot be switched off: the attempt is logged, IsActive
            // is put back to true without raising another change, and the refresh continues with
            // true.
            if (HideActiveToggle && !IsActive)
            {
                Debug.LogError("Trying to turn off item with hidden active-toggle. This is not supported");
                IsActive.SetWithoutNotify(true);
            }
            
            var active = GetIsActiveInHierarchy();
            IsActiveInHierarchy.Value = GetIsActiveInHierarchy();

            // The computed effective state is pushed into the profile itself, whose IsActive
            // handler is observed elsewhere.
            if (Content is ProfileState profile)
            {
                profile.IsActive.Value = active;
            }

            // Each child recomputes from its own IsActive and its ancestors, so turning a node off
            // marks its whole subtree inactive without changing the children's own flags.
            foreach (var child in Children)
            {
                child.RefreshIsActiveInHierarchy();
            }
        }

        /// <summary>
        /// Walks up the ancestors and returns false as soon as this item or any ancestor has
        /// IsActive off, otherwise true. Example: with the root on, the middle item off and the
        /// leaf on, the leaf gets false because the check stops at the middle item.
        /// </summary>
        private bool GetIsActiveInHierarchy()
        {
            if (!IsActive || Parent == null)
            {
                return IsActive;
            }

            if (!Parent.IsActive)
            {
                return false;
            }

            return Parent.GetIsActiveInHierarchy();
        }

        /// <summary>
        /// True if at least one child reports active profiles; it runs whenever a child's flag
        /// changes.
        /// </summary>
        private void RefreshHasActiveProfiles() => HasActiveProfiles.Value = Children.HasAny(c => c.HasActiveProfiles);

        internal void AddChild(HierarchyItem child)
        {
            Children.Add(child);
            child.HasActiveProfiles.OnValueChanged += RefreshHasActiveProfiles;
        }

        /// <summary>
        /// Applies one value along the whole line: this item, every ancestor (so false also
        /// switches the ancestors off) and, recursively, every descendant.
        /// </summary>
        public void ForceSetActiveInHierarchy(bool isActive)
        {
            SetActiveInHierarchy(isActive);
            SetAllParentsActive(isActive);
            foreach (var child in Children)
            {
                child.ForceSetActiveInHierarchy(isActive);
            }
        }

        public void SetAllChildrenExpanded(bool expand)
        {
            IsExpanded.Value = expand;
            foreach (var child in Children)
            {
                child.SetAllChildrenExpanded(expand);
            }
        }

        internal void SetAllParentsActive(bool isActive)
        {
            if (Parent == null)
            {
                return;
            }

            Parent.IsActive.Value = isActive;
            Parent.SetAllParentsActive(isActive);
        }

        /// <summary>
        /// Activating walks up to the root and turns each ancestor on. Before an ancestor is turned
        /// on, siblings that were inactive only because of that ancestor get their own IsActive set
        /// to false, so they stay off instead of reappearing. Deactivating only clears this item.
        /// </summary>
        internal void SetActiveInHierarchy(bool isActive)
        {
            const bool turnOffNeighbours = true;
            // This path is not supported while toggles are hidden, and it throws.
            if (HideUnnecessaryToggles)
            {
                throw new NotImplementedException("SetActiveInHierarchy while hiding toggles is not yet implemented");
            }
            
            IsActive.Value = isActive;

            if (!isActive)
            {
                return;
            }

            if (turnOffNeighbours && Parent != null)
            {
                foreach (var sibling in Parent.Children)
                {
                    if (sibling != this && !sibling.IsActiveInHierarchy.Value)
                    {
                        sibling.IsActive.Value = sibling.IsActiveInHierarchy;
                    }
                }
            }

            Parent?.SetActiveInHierarchy(true);
        }

        public HierarchyItemSettings GetSettings()
        {
            var settings = new HierarchyItemSettings()
            {
                IsActive = IsActive,
                IsExpanded = IsExpanded,
                IsAsset = Content is AssetData,
                IsProfileSet = Content is ProfileSetState,
                IsProfile = Content is ProfileState,
            };

            if (settings.IsAsset)
            {
                settings.AssetId = new MapObjectIdentifier((Content as AssetData).Asset);
            }
            
            if (settings.IsProfileSet)
            {
                settings.ProfileOrSetId = (Content as ProfileSetState).Set.ContentId;
            }
            
            if (settings.IsProfile)
            {
                var profile = Content as ProfileState;
                settings.ProfileOrSetId = profile.Profile.ContentId;
                // A percentage within 0.001 of the default is saved as null, meaning the default.
                // Example: with a default of 2, a value of 2.0004 gives null, while 2.5 is saved
                // as is.
                settings.RiskingPercentage = Math.Abs(profile.RiskingPercentage.Value - profile.DefaultRiskingPercentage) < 0.001f
                    ? null
                    : profile.RiskingPercentage.Value;
            }

            if (Children.HasContent())
            {
                settings.ChildrenSettings = new HierarchyItemSettings[this.Children.Count];
                for (var i = 0; i < this.Children.Count; i++)
                {
                    settings.ChildrenSettings[i] = this.Children[i].GetSettings();
                }
            }

            return settings;
        }

        /// <summary>
        /// Writes into and returns the same result object, so counts add up across the whole tree.
        /// </summary>
        public PortfolioViewHierarchy.ApplySettingsResult ApplySettings(HierarchyItemSettings settings, PortfolioViewHierarchy.ApplySettingsResult result)
        {
            IsActive.Value = settings.IsActive;
            IsExpanded.Value = settings.IsExpanded;

            if (Content is ProfileState profile)
            {
                // A null saved percentage restores the profile's default.
                profile.RiskingPercentage.Value = settings.RiskingPercentage ?? profile.DefaultRiskingPercentage;
            }

            if (Children.HasContent() && settings.ChildrenSettings != null)
            {
                var numApplied = 0;
                int missingNum;
                foreach (var child in Children)
                {
                    // Saved children are found by content ID, not by position, so a change in
                    // child order still matches.
                    var childSettings = child.TryFindChildSettingsMatch(settings.ChildrenSettings);
                    if (childSettings == null)
                    {
                        Debug.LogError($"Can't find child settings match");
                        result.MissingProfileSettingsCount++;
                        child.SetActiveInHierarchy(false);
                        continue;
                    }
                    
                    child.ApplySettings(childSettings, result);
                    
                    
                    numApplied++;
                }

                // This counts saved entries that matched no child. Example: 4 saved entries with 3
                // matched adds 1 to MissingProfilesCount.
                missingNum = settings.ChildrenSettings.Length - numApplied;
                result.MissingProfilesCount += missingNum;
            }

            return result;
        }

        /// <summary>
        /// Returns the first saved entry of the same kind with the same content ID: assets compare
        /// against AssetId, while sets and profiles compare against ProfileOrSetId. Returns null
        /// when nothing matches or when the content is none of the three kinds.
        /// </summary>
        public HierarchyItemSettings TryFindChildSettingsMatch(HierarchyItemSettings[] settings)
        {
            var isAsset = Content is AssetData;
            var isProfileSet = Content is ProfileSetState;
            var isProfile = Content is ProfileState;
            var asset = Content as AssetData;
            var profileSet = Content as ProfileSetState;
            var profile = Content as ProfileState;
            foreach (var s in settings)
            {
                if (isAsset && s.IsAsset && asset.Asset.ContentId == s.AssetId.ContentId)
                {
                    return s;
                }

                if (isProfileSet && s.IsProfileSet && profileSet.Set.ContentId == s.ProfileOrSetId)
                {
                    return s;
                }

                if (isProfile && s.IsProfile && profile.Profile.ContentId == s.ProfileOrSetId)
                {
                    return s;
                }
            }

            return null;
        }


        public override string ToString()
        {
            return $"{Content}";
        }


        /// <summary>
        /// Drops the listeners on four of the watchables and disposes the whole subtree before
        /// clearing the children list.
        /// </summary>
        public void Dispose()
        {
            IsActive.RemoveAllListeners();
            IsActiveInHierarchy.RemoveAllListeners();
            IsExpanded.RemoveAllListeners();
            ForceExpand.RemoveAllListeners();

            foreach (var item in Children)
            {
                item.Dispose();
            }

            Children.Clear();
        }
    }
}
