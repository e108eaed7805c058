/*
 * Shows the known data sources in a modal with a favourites drawer, text search, owner and data
 * type filters, and a sort dropdown. Updates from DataManager arrive in SetDataSources, which
 * keeps one DataSourceUiModel per source in _dataSources; any add or removal schedules
 * CollectionChanged for the next frame, which re-syncs favourites, re-filters and re-sorts in that
 * order. Favourites live in user preferences as ContentIds: star toggles edit that collection, and
 * its change event drives SyncFavourites to mirror it into _favDataSources. Filtering, favouriting
 * and sorting all end in DirtyLayouts, which pushes the sorted models to the two list layouts on
 * the next frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
    /// <summary>
    /// Init wires every event and initial state, so the modal has no working lists or filters until
    /// it has run.
    /// </summary>
    public class DataSourcesModal : ModalBase
    {
        [Space]
        [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        [Space]
        [SerializeField] private DrawerRect _favouritesDrawerRect;
        [SerializeField] private DataSourcesUiLayout _favoritesLayout;

        [Space]
        [SerializeField] private TMP_InputField _searchInputField;
        [SerializeField] private Button _clearSearchFieldButton;
        [SerializeField] private Button _showMoreFiltersButton;
        [SerializeField] private RectTransform _moreFiltersArrow;
        [SerializeField] private RectTransform _filtersContainer;
        [SerializeField] private ListSelectionInput _filterOriginInput;
        [SerializeField] private DataTypeSelectionInput _filterDataTypeInput;
        [SerializeField] private Button _clearFiltersButton;
        [SerializeField] private TMP_Text _filterSummaryText;

        [Space]
        [SerializeField] private LabeledElement _sortDropdown;

        [SerializeField] private DataSourcesUiLayout _dataSourcesLayout;

        [Space]
        [SerializeField] private FadeableElement _dataSourcesOverlay;
        [SerializeField] private Image _dataSourcesLayoutBg;

        [Space]
        [SerializeField] private Toggle _showOnStartupToggle;

        [Space]
        [SerializeField] private DataSourcePartsPopup _dataSourcePartsPopup;

        public override string ModalHeader => "Data sources";
        public override Vector2 ModalSize => new Vector2(656, 492);

        /// <summary>
        /// The member order must match the dropdown options set in Init, because the selected
        /// option index is cast straight to SortType.
        /// </summary>
        private enum SortType
        {
            AZ,
            ZA,
            Permissions,
        }

        private SortType _currentSortType = SortType.AZ;

        /// <summary>
        /// Read live from the input field and lowercased on every access, so callers compare
        /// against lowercased candidates.
        /// </summary>
        private string SearchText => _searchInputField.text.ToLower();
        /// <summary>
        /// Owner selections are compared by label, the same strings built for the owner list in
        /// SetDataSources, including the placeholder for missing owners.
        /// </summary>
        private IEnumerable<string> SourceOriginFilter => _filterOriginInput.Selection.Select(p => p.Label);
        private IEnumerable<DataType> DataTypeFilter => _filterDataTypeInput.Selection;

        /// <summary>
        /// Holds separate DataSourceUiModel instances for the same sources as _dataSources;
        /// favourite state is mirrored onto the main model's IsFavorite.
        /// </summary>
        private readonly Dictionary<IEditableDataSource, DataSourceUiModel> _favDataSources =
            new Dictionary<IEditableDataSource, DataSourceUiModel>();

        private readonly Dictionary<IEditableDataSource, DataSourceUiModel> _dataSources =
            new Dictionary<IEditableDataSource, DataSourceUiModel>();

        /// <summary>
        /// These hold deferred LINQ queries over the dictionaries, so each enumeration sorts the
        /// dictionary contents as they are at that moment.
        /// </summary>
        private IEnumerable<DataSourceUiModel> SortedFavDataSources { get; set; }
        private IEnumerable<DataSourceUiModel> SortedDataSources { get; set; }

        /// <summary>
        /// Stands in for owners whose name is null or whitespace, both in the owner filter list and
        /// when matching, so selecting it finds those sources.
        /// </summary>
        private readonly string _missingOwnerText = "Not set";

        public override void Init()
        {
            // The toggle mirrors the HideDataSourcesOnStartup value as is and writes every change
            // back to it.
            _showOnStartupToggle.isOn = ApplicationSettings.UserPreferences.HideDataSourcesOnStartup;
            _showOnStartupToggle.onValueChanged.AddListener(isOn =>
                ApplicationSettings.UserPreferences.HideDataSourcesOnStartup = isOn);

            var dataManager = AppManagers.Singleton<DataManager>.Instance;

            // Subscribing before the request means an update raised by GetDataSources reaches
            // SetDataSources.
            dataManager.OnDataSourcesUpdated += SetDataSources;
            dataManager.GetDataSources();

            dataManager.IsLoadingDataSources.OnChanged += _loadingBar.gameObject.SetActive;
            // OnChanged only reports later changes, so the current loading state is applied once
            // here.
            _loadingBar.gameObject.SetActive(dataManager.IsLoadingDataSources);

            _searchInputField.onValueChanged.AddListener(_ => RefreshFilters());
            _clearSearchFieldButton.onClick.AddListener(ClearSearchField);

            // The drawer's parent stays hidden until RefreshFavoritesDrawerHeader finds at least
            // one favourite.
            _favouritesDrawerRect.RectTr.parent.gameObject.SetActive(false); // UI magic
            // Both filter inputs stay hidden until SetDataSources builds their options and finds
            // at least one entry.
            _filterOriginInput.gameObject.SetActive(false);
            _filterOriginInput.OnSelectionChanged += _ => RefreshFilters();
            _filterDataTypeInput.gameObject.SetActive(false);
            _filterDataTypeInput.OnSelectionChanged += _ => RefreshFilters();
            _filterDataTypeInput.OnLayoutRebuilt +=
                () => LayoutRebuilder.MarkLayoutForRebuild(_filterDataTypeInput.RectTr);

            _sortDropdown.DropdownTmp.SetOptions(new[] { "Name A-Z", "Name Z-A", "Share permission" });
            _sortDropdown.DropdownTmp.onValueChanged.AddListener(index => SortDataSources((SortType)index));

            _dataSourcePartsPopup.HideImmediate();

            // On every open, permissions are flagged stale, the lists are rebuilt from the cached
            // sources, and a fresh fetch is requested.
            IsOpen.OnTrue += () =>
            {
                DirtyAllPermissions();
                SetDataSources(dataManager.DataSources); // Refresh
                dataManager.GetDataSources();
            };

            // Filters start collapsed with no tween, so nothing animates on start.
            SetFiltersVisible(false, false);
            _showMoreFiltersButton.onClick.AddListener(ToggleFiltersVisible);

            _dataSourcesOverlay.VisibleAlpha = 0.5f;

            _favouritesDrawerRect.CallOnInitialized(() => SetTheme(ApplicationSettings.Theme.UiStyle));
            // The same overlay dims the list behind both the open favourites drawer and the open
            // filter panel.
            _favouritesDrawerRect.IsOpen.OnChanged += _dataSourcesOverlay.SetVisible;

            _clearFiltersButton.onClick.AddListener(ClearDataSourceFilters);
            ClearDataSourceFilters();

            DataSourceLoaderUi.InitSharedComponents(_dataSourcePartsPopup);
            DataSourceLoaderUi.OnFavouritedChanged += OnFavouriteChanged;
            DataSourceLoaderUi.OnSpecsHide += _dataSourcePartsPopup.Hide;

            // Only this subscription updates the favourite dictionaries; OnFavouriteChanged just
            // edits the stored id collection.
            ApplicationSettings.UserPreferences.DataSourceModalStarredItems.OnValueChanged += SyncFavourites;
        }

        public override void SetTheme(IUiStyle style)
        {
            _favouritesDrawerRect.SetTheme(style);
            _favouritesDrawerRect.Header.OverrideIconColor(style.UiYellow);

            // ContentOuter can be missing; Init defers theming until the drawer reports it is
            // initialized.
            if (_favouritesDrawerRect.ContentOuter)
            {
                _favouritesDrawerRect.ContentOuter.GetComponent<Mask>().showMaskGraphic = true;
                _favouritesDrawerRect.ContentOuter.GetComponent<Image>().color = style.UiLight;
            }

            _favoritesLayout.StyleTableView(style);
            _dataSourcesLayout.StyleTableView(style);

            _dataSourcesLayoutBg.color = style.UiLight;
            _filtersContainer.GetComponent<Image>().color = style.UiDark;
            _dataSourcesOverlay.GetComponent<Image>().color = style.UiMedium;

            _showMoreFiltersButton.StyleSubElements(style);
            _clearFiltersButton.StyleSelectable(style, DropdownStyle.Secondary);
            _filterSummaryText.StyleText();

            _loadingBar.StyleProgressBarSubtile(style);

            _searchInputField.StyleInputField(style);
            _clearSearchFieldButton.SetSelectableColors(SelectableStyle.Icon);

            _filterOriginInput.SetTheme(style);
            _filterDataTypeInput.SetTheme(style);

            _sortDropdown.SetTheme(style, DropdownStyle.Secondary);

            // Expects the toggle's second child to carry the TMP_Text label.
            _showOnStartupToggle.transform.GetChild(1).GetComponent<TMP_Text>().StyleText();
        }

        /// <summary>
        /// The three callbacks handle sources new to the dictionary, sources no longer present, and
        /// sources in both; changedCollection records whether any of them changed something.
        /// </summary>
        private void SetDataSources(IEnumerable<DataSource> sources)
        {
            var changedCollection = false;
            sources.SyncCollection(
                _dataSources.Keys,
                dataSource =>
                {
                    var model = new DataSourceUiModel(dataSource);
                    _dataSources.Add(dataSource, model);

                    // Lets permission results re-sort the list, but the IContentPermissions
                    // overload only acts while sorting by permission.
                    dataSource.PermissionLoader.OnGotPermissions += SortDataSources;

                    changedCollection = true;
                    DirtyCollectionChanged();
                },
                dataSource =>
                {
                    _dataSources[dataSource].Dispose();
                    _dataSources.Remove(dataSource);

                    // Unsubscribes so a removed source no longer triggers sorting.
                    dataSource.PermissionLoader.OnGotPermissions -= SortDataSources;

                    changedCollection = true;
                    DirtyCollectionChanged();
                },
                dataSource =>
                {
                    // The stored model keeps its original DataSource; a detected change only
                    // refreshes permissions and marks the filter options for rebuilding.
                    var model = _dataSources[dataSource];
                    // Counts all LayerContent items across sublayers; for example sublayers with 3
                    // and 2 items give 5, and an update with 3 and 3 gives 6, which counts as a
                    // change even when Equals holds.
                    var sublayersCountFromModel = model.DataSource.SubLayers.SelectMany(x => x.LayerContent).Count();
                    var sublayersCountFromUpdated = dataSource.SubLayers.SelectMany(x => x.LayerContent).Count();
                    
                    if (!model.DataSource.Equals(dataSource) || sublayersCountFromModel != sublayersCountFromUpdated)
                    {
                        Debug.Log("Found changes in datasource " + dataSource.Name);
                        changedCollection = true;
                        dataSource.PermissionLoader.Refresh();
                    }
                }
            );

            // Refresh the colleciton of data types and owners
            if (changedCollection)
            {
                // Rebuilding the filter options is deferred to the next frame under a fixed id.
                InputHandler.Instance.CallNextFrameId("datasourcemodal_datatypefilter", () =>
                {
                    // Collects each distinct data type used by any sublayer, ordered by its
                    // display name.
                    var layout = _dataSources.Keys
                        .SelectMany(d => d.SubLayers.Select(l => l.DataTypeInfo.Type)).Distinct().OrderBy(dt => dt.Name(false, 1))
                        .ToArray();
                    // The previous selection is reapplied after the new layout, so choices that
                    // still exist stay selected.
                    var selection = _filterDataTypeInput.Selection;
                    _filterDataTypeInput.SetLayout(layout);
                    _filterDataTypeInput.SetSelected(selection, false);
                    _filterDataTypeInput.gameObject.SetActive(layout.Length > 0);

                    // Set as a side effect inside the projection; the ToList call forces the
                    // enumeration before the flag is read.
                    var hasMissing = false;
                    var owners =
                        _dataSources.Keys
                            .SelectMany(
                                d => d.SubLayers.SelectMany(l => l.SetInfos.Select(info =>
                                {
                                    var name = info.Owner?.ShortName ?? info.OwnerName;
                                    if (name.IsNullOrWhitespace())
                                    {
                                        hasMissing = true;
                                    }

                                    return name;
                                })))
                            .Where(o => !o.IsNullOrWhitespace()).Distinct().OrderBy(o => o).ToList();
                    // The placeholder is added after sorting, so it always sits last in the owner
                    // list.
                    if (hasMissing) owners.Add(_missingOwnerText);
                    var ownerSelection = _filterOriginInput.Selection;
                    _filterOriginInput.ClearSelection();
                    _filterOriginInput.SetLayout(owners);
                    _filterOriginInput.SetSelected(ownerSelection, false);
                    _filterOriginInput.gameObject.SetActive(owners.Count > 0);
                });
            }
        }

        private void OnFavouriteChanged(Guid id, bool favourite)
        {
            // Only edits the stored collection, and the Contains checks keep each id in it at most
            // once.
            var items = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;
            if (favourite)
            {
                if (!items.Contains(id))
                {
                    items.Add(id);
                }
            }
            else
            {
                if (items.Contains(id))
                {
                    items.Remove(id);
                }
            }
        }

        private void SyncFavourites()
        {
            var items = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;
            // Ids stored in preferences but not matching any loaded source are skipped, so they
            // stay stored but show nothing until that source loads.
            items.SyncCollection(_favDataSources.Keys.Select(ds => ds.ContentId),
                id =>
                {
                    var fav = _dataSources.Keys.FirstOrDefault(ds => ds.ContentId.Equals(id));
                    if (fav == null)
                        return;

                    // The favourite list gets its own model instance, flagged as favourite from
                    // the start.
                    var model = new DataSourceUiModel(fav) { IsFavorite = true };
                    _favDataSources.Add(fav, model);

                    _dataSources[fav].IsFavorite = true;
                },
                id =>
                {
                    var remove = _dataSources.Keys.FirstOrDefault(ds => ds.ContentId.Equals(id));
                    if (remove != null)
                    {
                        _favDataSources.Remove(remove);
                        _dataSources[remove].IsFavorite = false;
                    }
                });

            // Final pass sets every main model's flag from the stored ids, whatever the callbacks
            // above did.
            foreach (var pair in _dataSources)
            {
                pair.Value.IsFavorite = items.Contains(pair.Key.ContentId);
            }

            RefreshFavoritesDrawerHeader();
            DirtyLayouts();
        }

        private void DirtyAllPermissions()
        {
            // Both model sets are flagged, because a favourite has a separate model from its main
            // list entry.
            foreach (var dataSourceUiModel in _dataSources.Values)
                dataSourceUiModel.PermissionsDirty = true;
            foreach (var dataSourceUiModel in _favDataSources.Values)
                dataSourceUiModel.PermissionsDirty = true;
        }

        private void RefreshFavoritesDrawerHeader()
        {
            // Counts favourites from the main models; for example 3 flagged models give "Favorites
            // (3)", and 0 hides the drawer and closes it.
            var showDrawer = _dataSources.Values.Count(m => m.IsFavorite);
            var anyFavorite = showDrawer > 0;
            
            _favouritesDrawerRect.Header.Label.text = $"Favorites ({showDrawer})";
            _favouritesDrawerRect.RectTr.parent.gameObject.SetActive(anyFavorite);

            if (!anyFavorite)
            {
                _favouritesDrawerRect.Close();
            }
        }

        private void DirtyFilters() { InputHandler.Instance.CallNextFrameId("DataSourcesModal_filter", RefreshFilters); }

        /// <summary>
        /// Recomputes IsVisibleByFilters for each main model only; the favourites layout is never
        /// filtered.
        /// </summary>
        private void RefreshFilters()
        {
            var resetTextFilter = SearchText.IsNullOrWhitespace();
            _clearSearchFieldButton.gameObject.SetActive(!resetTextFilter);
            
            var hasSourceFilter = _filterOriginInput.SelectionCount > 0;
            var hasDataTypeFilter = _filterDataTypeInput.SelectionCount > 0;

            foreach (var pair in _dataSources)
            {
                var dataSource = pair.Key;
                // Owner names fall back to the placeholder here, matching the labels offered by
                // the owner filter.
                var owners = dataSource.SubLayers.SelectMany(layer =>
                {
                    return layer.SetInfos.Select(info =>
                    {
                        var name = info.Owner?.ShortName ?? info.OwnerName;
                        if (name.IsNullOrWhitespace())
                        {
                            name = _missingOwnerText;
                        }

                        return name;
                    });
                }).ToArray();
                var datatypes = dataSource.SubLayers.Select(layer => layer.DataTypeInfo.Type).ToArray();

                // Any one field matching is enough; for example the search "road" matches a source
                // named "Main Roads" after lowering.
                bool MatchesText()
                {
                    if (resetTextFilter) return true;

                    // SearchText is already lowercase, so each candidate is lowered before
                    // Contains.
                    var name = dataSource.Name != null && dataSource.Name.ToLower().Contains(SearchText);
                    var sublayer = dataSource.SubLayers.Any(l => l.Name.ToLower().Contains(SearchText));
                    var infos = owners.FirstOrDefault(o => o.ToLower().Contains(SearchText)) != null;
                    var types = datatypes.Any(d => d.Name(false, 1).ToLower().Contains(SearchText));
                    return name || sublayer || infos || types;
                }

                bool MatchesSourceFilter()
                {
                    if (hasSourceFilter)
                    {
                        // Passes when any set info of any sublayer has an owner label in the
                        // selection.
                        return dataSource.SubLayers.Any(layer => layer.SetInfos.Any(info =>
                        {
                            var name = info.Owner?.ShortName ?? info.OwnerName;
                            if (name.IsNullOrWhitespace()) name = _missingOwnerText;

                            return SourceOriginFilter.Contains(name);
                        }));
                    }

                    return true;
                }

                bool MatchesDataTypeFilter()
                {
                    // Passes when any sublayer's data type is selected.
                    if (hasDataTypeFilter)
                        return datatypes.Any(d => DataTypeFilter.Contains(d));
                    
                    return true;
                }

                // A source stays visible only if text, owner and data type filters all pass; an
                // empty filter passes everything.
                pair.Value.IsVisibleByFilters = MatchesText() && MatchesSourceFilter() && MatchesDataTypeFilter();
            }

            // The search text does not count here; the summary lists only owner and data type
            // selections, with Union dropping duplicates.
            var isFiltering = hasSourceFilter || hasDataTypeFilter;
            _clearFiltersButton.transform.parent.gameObject.SetActive(isFiltering);
            if (isFiltering)
                _filterSummaryText.text = string.Join(", ",
                    new string[0]
                        .Union(SourceOriginFilter)
                        .Union(DataTypeFilter.Select(dt => dt.Name(true, 1)))
                );

            DirtyLayouts();
        }
        
        private void ClearSearchField()
        {
            _searchInputField.text = string.Empty;
        }

        private void ClearDataSourceFilters()
        {
            _filterOriginInput.ClearSelection();
            _filterDataTypeInput.ClearSelection();
        }

        private void SortDataSources(IContentPermissions _)
        {
            // Called when a source's permissions arrive; only a permission sort depends on them.
            if (_currentSortType == SortType.Permissions)
            {
                SortDataSources(_currentSortType);
            }
        }

        private void SortDataSources() { SortDataSources(_currentSortType); }

        private void SortDataSources(SortType sort)
        {
            _currentSortType = sort;

            // Ranks admin 1, write access 2, other permissions 3, and sources whose permissions
            // are null 4, so those sink to the end.
            int SortPermissions(IContentPermissions permission)
            {
                if (permission == null) return 4;
                if (permission.IsAdmin) return 1;
                if (permission.CanWrite) return 2;
                return 3;
            }

            IEnumerable<DataSourceUiModel> GetSorted(Dictionary<IEditableDataSource, DataSourceUiModel> dataSources)
            {
                // OrderBy is stable, so sources of equal rank keep the dictionary's enumeration
                // order.
                return sort switch
                {
                    SortType.AZ => dataSources.OrderBy(p => p.Key.Name).Select(p => p.Value),
                    SortType.ZA => dataSources.OrderByDescending(p => p.Key.Name).Select(p => p.Value),
                    SortType.Permissions => dataSources
                        .OrderBy(p => SortPermissions(p.Key.PermissionLoader.Permissions)).Select(p => p.Value),
                    _ => throw new ArgumentOutOfRangeException(nameof(sort), sort, null)
                };
            }

            // Both lists use the same sort, and the queries only run when the layouts enumerate
            // them.
            SortedDataSources = GetSorted(_dataSources);
            SortedFavDataSources = GetSorted(_favDataSources);
            
            DirtyLayouts();
        }

        private bool _filtersVisible;

        private void ToggleFiltersVisible()
        {
            SetFiltersVisible(!_filtersVisible);
        }

        private void SetFiltersVisible(bool visible, bool tween = true)
        {
            _filtersVisible = visible;

            if (tween)
            {
                // EnsureComponent supplies the FadeableElement used to fade the filter panel.
                _filtersContainer.EnsureComponent<FadeableElement>().SetVisible(visible);
                _dataSourcesOverlay.SetVisible(visible);
            }
            else
            {
                _filtersContainer.EnsureComponent<FadeableElement>().SetActiveImmediate(visible);
                _dataSourcesOverlay.SetActiveImmediate(visible);
            }

            _moreFiltersArrow.TweenRotateArrowIcon(visible, tween);

            if (visible)
            {
                // The toggle button is excluded from click outside, so clicking it toggles the
                // panel rather than closing it through click outside first.
                InputHandler.Instance.SetClickOutside(() => SetFiltersVisible(false),
                    _filtersContainer, _showMoreFiltersButton.RectTr());
            }
        }

        private void DirtyCollectionChanged() { InputHandler.Instance.CallNextFrameId("datasources_CollectionChanged", CollectionChanged); }

        private void CollectionChanged()
        {
            // The order matters: favourite flags are settled first, filters then set visibility,
            // and the sort last rebuilds the sorted queries.
            SyncFavourites(); // Refresh after collection changed
            RefreshFilters(); // Resync the collection with filters (may need to remove items still being tweed)
            SortDataSources(); // Resort the collection after it's sync'd with the filters
        }

        private void DirtyLayouts() { InputHandler.Instance.CallNextFrameId("datasources_refreshlayouts", RefreshLayouts); }
        private void RefreshLayouts()
        {
            // SortedDataSources stays null until the first SortDataSources call, so nothing is
            // drawn before a collection change or a sort choice.
            if (SortedDataSources == null) return;
            
            _favoritesLayout.SetList(SortedFavDataSources);
            // Only the main list is narrowed by the filters; favourites are listed in full.
            _dataSourcesLayout.SetList(SortedDataSources.Where(m => m.IsVisibleByFilters));

            RefreshFavoritesDrawerHeader();
        }
    }
}
