/*
 * Builds two trees from the same assets and profile sets, one grouped asset, set, profile and one
 * grouped set, asset, profile, and shows the selected tree as flat rows in the base table layout.
 * Rows are flattened according to expansion, search-forced expansion and the without-data filter,
 * and are rebuilt on the next frame when any of these change. Each profile appears once in each
 * tree, and a change to its active state in one tree is mirrored into the other on the next frame
 * through the profile's IsActive handler. Settings are saved and restored per tree by content ID.
 * InitLayout must run before any method that reads the current tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public class PortfolioViewHierarchy : AbstractTableViewLayout<HierarchyItem, HierarchyItemUi>
    {
        [Space]
        [SerializeField]
        private Toggle _showRowsWithoutDataToggle;

        [SerializeField]
        private TMP_Text _showRowsWithoutDataLabel;

        /// <summary>
        /// Keeps the search text when SetLayout runs, since the layout here is rebuilt on every
        /// expand or filter change.
        /// </summary>
        protected override bool ResetSearchOnSetLayout => false;

        /// <summary>
        /// The set-first tree is shown until SetHierarchyType changes it.
        /// </summary>
        public HierarchyType CurrentHierarchyType { get; private set; } = HierarchyType.ProfileSet;
        public BoolWatchable IsLoading { get; private set; }

        /// <summary>
        /// Empty until InitLayout; after that it holds exactly the Asset and ProfileSet trees as
        /// arrays of roots.
        /// </summary>
        private readonly Dictionary<HierarchyType, HierarchyItem[]> _hierarchies = new ();

        private bool _includeRowsWithoutData;
        /// <summary>
        /// Counted while the set-first tree is built; it drives the toggle's visibility and label.
        /// </summary>
        private int _assetsWithoutDataCount;
        /// <summary>
        /// The rows last passed to SetLayout, in display order.
        /// </summary>
        private HierarchyItem[] _currentLinearHierarchy;

        private const bool UseHierarchyTranslation = true;


        /// <summary>
        /// Wires the toggle and starts with rows without data hidden. This can run before any tree
        /// exists, a case SetIncludeAssetsWithoutData handles.
        /// </summary>
        public void InitBase()
        {
            _showRowsWithoutDataToggle.onValueChanged.AddListener(SetIncludeAssetsWithoutData);
            SetIncludeAssetsWithoutData(false);
        }


        public void InitLayout(AssetData[] assets, ProfileSetState[] sets, BoolWatchable isLoading)
        {
            void Subscribe(HierarchyItem item, HierarchyType hierarchyType)
            {
                item.IsExpanded.OnValueChanged += DirtyFilteredLayout;
                item.ForceExpand.OnValueChanged += DirtyFilteredLayout;
                if (item.Content is ProfileState profile)
                {
                    // Assignment instead of += leaves one handler per profile even though each
                    // profile item appears in both trees. The change is handled on the next frame
                    // and skips the current tree, so only the other tree is updated to match.
                    profile.IsActive.OnChanged = _ => InputHandler.Instance.CallNextFrame(() => SetProfileActiveInHierarchy(profile, profile.IsActive, true));
                }

                foreach (var child in item.Children)
                {
                    Subscribe(child, hierarchyType);
                }
            }

            void Unsubscribe(HierarchyItem item)
            {
                item.IsExpanded.OnValueChanged -= DirtyFilteredLayout;
                item.ForceExpand.OnValueChanged -= DirtyFilteredLayout;
                if (item.Content is ProfileState profile)
                {
                    profile.IsActive.OnChanged = null;
                }

                foreach (var child in item.Children)
                {
                    Unsubscribe(child);
                }
            }

            // Moves the loading subscription from the previous watchable to the new one, so only
            // the latest watchable refreshes the toggle.
            if (IsLoading != null)
            {
                IsLoading.OnValueChanged -= RefreshShowRowsWithoutDataVisible;
            }

            if (isLoading != null)
            {
                isLoading.OnValueChanged += RefreshShowRowsWithoutDataVisible;
            }

            IsLoading = isLoading;
            // Old trees are unsubscribed and disposed before the dictionary is cleared, so no old
            // item keeps scheduling layout rebuilds.
            foreach (var hierarchy in _hierarchies.Values)
            {
                if (hierarchy.HasContent())
                {
                    foreach (var item in hierarchy)
                    {
                        Unsubscribe(item);
                        item.Dispose();
                    }
                }
            }

            _hierarchies.Clear();


            // ToArray runs each lazy builder now; the set-first build also sets
            // _assetsWithoutDataCount, which RefreshFilteredLayout reads next.
            _hierarchies.Add(HierarchyType.Asset, GetHierarchy(HierarchyType.Asset, assets, sets).ToArray());
            _hierarchies.Add(HierarchyType.ProfileSet, GetHierarchy(HierarchyType.ProfileSet, assets, sets).ToArray());

            RefreshFilteredLayout();

            foreach (var pair in _hierarchies)
            {
                foreach (var item in pair.Value)
                {
                    Subscribe(item, pair.Key);
                }
            }
        }


        public void SetTheme(IUiStyle style)
        {
            _showRowsWithoutDataLabel.StyleText(TextType.Regular);
            StyleTableView(style);
        }


        #region Inits

        /// <summary>
        /// Defers the rebuild to the next frame under one fixed id instead of rebuilding on each
        /// change.
        /// </summary>
        private void DirtyFilteredLayout()
        {
            InputHandler.Instance.CallNextFrameId("Portfolioviewhierarchy_RefreshFilteredLayout", RefreshFilteredLayout);
        }

        /// <summary>
        /// The current tree is looked up by key, so this throws if it is called before InitLayout.
        /// </summary>
        private void RefreshFilteredLayout()
        {
            var hierarchy = _hierarchies[CurrentHierarchyType];
            _currentLinearHierarchy = GetLinearFilteredHierarchy(hierarchy).ToArray();
            SetLayout(_currentLinearHierarchy);

            RefreshShowRowsWithoutDataVisible();
        }


        #region Hierarchy

        /// <summary>
        /// Lazy: nothing is built until the result is enumerated. Depths 0, 1 and 2 become each
        /// item's indentation, and Parent is set right after each AddChild.
        /// </summary>
        private IEnumerable<HierarchyItem> GetHierarchy(HierarchyType type, AssetData[] assets, ProfileSetState[] sets)
        {
            switch (type)
            {
                case HierarchyType.Asset:
                    foreach (var asset in assets)
                    {
                        var assetItem = new HierarchyItem(asset, 0);
                        foreach (var setProfile in asset.Profiles)
                        {
                            var profileSet = setProfile.Key;
                            var profiles = setProfile.Value;
                            // A set with no profiles for this asset gets no row; the asset itself
                            // is still returned, even with no children.
                            if (profiles.Count == 0)
                            {
                                continue;
                            }

                            var setItem = new HierarchyItem(profileSet, 1);
                            assetItem.AddChild(setItem);
                            setItem.Parent = assetItem;

                            foreach (var profile in profiles)
                            {
                                var profileItem = new HierarchyItem(profile, 2);
                                setItem.AddChild(profileItem);
                                profileItem.Parent = setItem;
                            }
                        }

                        yield return assetItem;
                    }

                    break;


                case HierarchyType.ProfileSet:
                    foreach (var set in sets)
                    {
                        var setItem = new HierarchyItem(set, 0);
                        // Assets are picked by a key whose content ID equals this set's ID, and
                        // their profiles are then read with this set as the key.
                        foreach (var asset in assets.Where(a => a.Profiles.Keys.FirstOrDefault(s => s.Set.ContentId == set.Set.ContentId) != null))
                        {
                            var profiles = asset.Profiles[set];
                            if (!profiles.HasContent())
                            {
                                continue;
                            }

                            var assetItem = new HierarchyItem(asset, 1);
                            setItem.AddChild(assetItem);
                            assetItem.Parent = setItem;

                            foreach (var profile in profiles)
                            {
                                var profileItem = new HierarchyItem(profile, 2);
                                assetItem.AddChild(profileItem);
                                profileItem.Parent = assetItem;
                            }
                        }

                        // Sets with no asset under them are left out.
                        if (setItem.Children.HasContent())
                        {
                            yield return setItem;
                        }
                    }

                    // Assets without profile data are appended as childless roots after all sets
                    // and are counted for the toggle label.
                    _assetsWithoutDataCount = 0;
                    foreach (var asset in assets.Where(a => !a.HasProfileData))
                    {
                        _assetsWithoutDataCount++;
                        yield return new HierarchyItem(asset, 0);
                    }

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion


        #region Filtering

        /// <summary>
        /// Updates the toggle without raising its event, so this method does not call itself again.
        /// Before InitLayout there are no trees, so the rebuild is skipped.
        /// </summary>
        private void SetIncludeAssetsWithoutData(bool include)
        {
            _includeRowsWithoutData = include;
            _showRowsWithoutDataToggle.SetIsOnWithoutNotify(include);
            _showRowsWithoutDataToggle.GetComponent<ToggleButtonSpriteSwap>().RefreshSprites();

            if (_hierarchies.Count == 0)
            {
                return;
            }

            DirtyFilteredLayout();
        }

        private void RefreshShowRowsWithoutDataVisible()
        {
            // The toggle shows only after loading has finished and at least one asset lacks data;
            // with no loading watchable it stays hidden.
            SetShowRowsWithoutDataVisible(IsLoading != null && !IsLoading && _assetsWithoutDataCount > 0);
        }

        private void SetShowRowsWithoutDataVisible(bool visible)
        {
            // Raises the table's bottom edge by 20 to make room for the toggle, and sets it back
            // to 0 when hidden. Label example: a count of 1 gives "Show 1 asset without data", and
            // 3 gives "Show 3 assets without data".
            RectTr.SetOffsetMinY(visible ? 20 : 0);
            _showRowsWithoutDataToggle.gameObject.SetActive(visible);
            var assetCounting = _assetsWithoutDataCount == 1 ? "asset" : "assets";
            _showRowsWithoutDataLabel.text = $"Show {_assetsWithoutDataCount} {assetCounting} without data";
        }

        #endregion


        /// <summary>
        /// Depth-first, parent before children, three levels deep. Only root assets are filtered,
        /// and an item's children are listed when it is expanded or forced open. Example: an
        /// expanded set with asset A collapsed and asset B expanded over two profiles yields set,
        /// A, B, profile, profile.
        /// </summary>
        private IEnumerable<HierarchyItem> GetLinearFilteredHierarchy(HierarchyItem[] hierarchy)
        {
            foreach (var item in hierarchy)
            {
                if (!_includeRowsWithoutData && item.Content is AssetData && !item.HasData)
                {
                    continue;
                }

                yield return item;

                if (item.ForceExpand || item.IsExpanded)
                {
                    foreach (var child in item.Children)
                    {
                        yield return child;

                        if (child.ForceExpand || child.IsExpanded)
                        {
                            foreach (var grandChild in child.Children)
                            {
                                yield return grandChild;
                            }
                        }
                    }
                }
            }
        }

        #endregion


        /// <summary>
        /// Sets the profile's own flag, then in each tree (optionally skipping the current one)
        /// switches that profile's item on or off. Switching it on also turns its ancestors on
        /// through SetActiveInHierarchy.
        /// </summary>
        public void SetProfileActiveInHierarchy(ProfileState profile, bool active, bool exceptCurrentHierarchy)
        {
            // Profiles sit only at depth 2 in both trees, so the search looks only at
            // grandchildren and compares the content by reference.
            HierarchyItem GetProfileItem(HierarchyType hierarchyType)
            {
                foreach (var h in _hierarchies[hierarchyType])
                {
                    foreach (var c in h.Children)
                    {
                        foreach (var p in c.Children)
                        {
                            if (p.Content as ProfileState == profile)
                            {
                                return p;
                            }
                        }
                    }
                }

                return null;
            }

            profile.IsActive.Value = active;

            foreach (var hierarchy in _hierarchies)
            {
                if (exceptCurrentHierarchy && CurrentHierarchyType == hierarchy.Key)
                {
                    continue;
                }

                var profileItem = GetProfileItem(hierarchy.Key);
                profileItem?.SetActiveInHierarchy(active);
            }
        }


        /// <summary>
        /// Switching trees rebuilds the rows and reapplies the current search to them.
        /// </summary>
        public void SetHierarchyType(HierarchyType type)
        {
            CurrentHierarchyType = type;
            Refresh();

            void Refresh()
            {
                RefreshFilteredLayout();
                RefreshSearch();
            }
        }


        public void SelectAll()
        {
            SetDataSelected(true);
        }

        public void SelectNone()
        {
            SetDataSelected(false);
        }

        /// <summary>
        /// Changes only the current tree; profile items then push their new state to the other tree
        /// through their handlers. Items with a hidden toggle stay on even when deselecting.
        /// </summary>
        public void SetDataSelected(bool selected)
        {
            void SetSelected(HierarchyItem item)
            {
                item.IsActive.Value = item.HideActiveToggle | selected;
                foreach (var child in item.Children)
                {
                    SetSelected(child);
                }
            }

            foreach (var item in _hierarchies[CurrentHierarchyType])
            {
                SetSelected(item);
            }
        }


        public void ExpandAll()
        {
            SetAllExpanded(true);
        }

        public void CollapseAll()
        {
            SetAllExpanded(false);
        }

        /// <summary>
        /// Starts from the displayed rows and recurses into all their descendants, so filtered-out
        /// roots keep their state; each change schedules a rebuild.
        /// </summary>
        public void SetAllExpanded(bool expanded)
        {
            void SetAll(IEnumerable<HierarchyItem> items)
            {
                foreach (var item in items)
                {
                    item.IsExpanded.Value = expanded;
                    SetAll(item.Children);
                }
            }

            SetAll(_currentLinearHierarchy);
        }


        /// <summary>
        /// An item matches if it, an ancestor, or a descendant up to two levels down matches, so a
        /// matching profile keeps its set and asset visible, and a matching set or asset keeps its
        /// rows visible.
        /// </summary>
        protected override bool MatchesSearch(HierarchyItem item, string searchText)
        {
            // Words are split on single spaces; two spaces in a row give an empty word, which
            // every name contains.
            var searchWords = searchText.Split(' ');

            bool Match()
            {
                if (CheckMatch(item))
                {
                    return true;
                }

                if (item.Parent != null)
                {
                    if (CheckMatch(item.Parent))
                    {
                        return true;
                    }

                    if (item.Parent.Parent != null && CheckMatch(item.Parent.Parent))
                    {
                        return true;
                    }
                }

                if (item.Children != null)
                {
                    foreach (var child in item.Children)
                    {
                        if (CheckMatch(child))
                        {
                            return true;
                        }

                        if (child.Children == null)
                        {
                            continue;
                        }

                        foreach (var grandChild in child.Children)
                        {
                            if (CheckMatch(grandChild))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
            
            // Every word must appear in the lowercased name; for a profile, each word may match
            // either the name or the resource class description.
            bool CheckMatch(HierarchyItem hItem)
            {
                if (hItem.Content is AssetData assetData && searchWords.All(w => assetData.Asset.NameRef.ToLower().Contains(w)))
                {
                    return true;
                }
                
                if (hItem.Content is ProfileSetState profileSet && searchWords.All(w => profileSet.Set.Name.ToLower().Contains(w)))
                {
                    return true;
                }
                
                if (hItem.Content is ProfileState profile && searchWords.All(w => profile.Profile.Name.ToLower().Contains(w) || profile.Profile.ResourceClass.GetDescription().ToLower().Contains(w)))
                {
                    return true;
                }

                return false;
            }

            var match = Match();
            // Setting ForceExpand makes a match show its children and schedules a layout rebuild.
            item.ForceExpand.Value = match;
            return match;
        }

        /// <summary>
        /// Only an emptied search resets ForceExpand, on all three levels of both trees; a
        /// non-empty search leaves that to MatchesSearch.
        /// </summary>
        protected override void OnSearched(string searchText)
        {
            if (!searchText.IsNullOrEmpty())
            {
                return;
            }

            foreach (var hierarchy in _hierarchies.Values)
            {
                foreach (var item in hierarchy)
                {
                    item.ForceExpand.Value = false;
                    foreach (var item2 in item.Children)
                    {
                        item2.ForceExpand.Value = false;
                        foreach (var item3 in item2.Children)
                        {
                            item3.ForceExpand.Value = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces one settings array per tree, keeping root order, with each root saved
        /// recursively.
        /// </summary>
        public HierarchySettings GetSettings()
        {
            var hierarchy = new Dictionary<HierarchyType, HierarchyItemSettings[]>();
            foreach (var kvp in _hierarchies)
            {
                var settings = new HierarchyItemSettings[kvp.Value.Length];
                for (var i = 0; i < kvp.Value.Length; i++)
                {
                    settings[i] = kvp.Value[i].GetSettings();
                }
                
                hierarchy.Add(kvp.Key, settings);
            }

            return new HierarchySettings(hierarchy);
        }

        /// <summary>
        /// Roots are paired with saved entries by ID, not by position. Roots with no saved entry
        /// are deactivated. MissingProfilesCount is saved entries minus matched roots; with 5 saved
        /// and 3 matched it adds 2. Success is false only on the null path.
        /// </summary>
        public ApplySettingsResult ApplySettings(HierarchySettings settings)
        {
            var result = new ApplySettingsResult();
            if (settings == null)
            {
                result.Success = false;
                return result;
            }
            
            foreach (var (hierarchyType, hierarchySettings) in settings.Hierarchy)
            {
                // Saved trees whose type has no built tree are ignored.
                if (_hierarchies.TryGetValue(hierarchyType, out var hierarchy))
                {
                    var numApplied = 0;
                    foreach (var item in hierarchy)
                    {
                        // Try find match for child
                        var childSettings = item.TryFindChildSettingsMatch(hierarchySettings);
                        if (childSettings == null)
                        {
                            Debug.LogError($"Can't find settings match");
                            result.MissingProfileSettingsCount++;
                            item.SetActiveInHierarchy(false);
                            continue;
                        }

                        // The same result object collects counts from every level of the tree.
                        item.ApplySettings(childSettings, result);
                        numApplied++;
                    }

                    var missingNum = hierarchySettings.Length - numApplied;
                    result.MissingProfilesCount += missingNum;
                }
            }

            result.Success = true;
            return result;
        }


        protected override float GetRowHeight(int index) => 16;


        /// <summary>
        /// MissingProfilesCount counts saved entries with no built item, and
        /// MissingProfileSettingsCount counts built items with no saved entry.
        /// </summary>
        public class ApplySettingsResult
        {
            public bool Success;
            public int MissingProfilesCount;
            public int MissingProfileSettingsCount;

            public override string ToString()
            {
                return $"Success: {Success}, " +
                       $"missing profiles: {MissingProfilesCount}, " +
                       $"missing profile settings: {MissingProfileSettingsCount}";
            }
        }
    }
}
