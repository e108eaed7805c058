/*
 * Builds and maintains a scrollable, filterable list of data-source folders, each holding one
 * button per sublayer, for picking a sublayer through the inherited list-selection base. Init
 * stores the Settings and subscribes to DataManager updates. Every source list then goes through
 * DrawDataSources: it applies the Settings restrictions, syncs the folder buttons, registers the
 * sublayer items with the base class and reruns RefreshFilteredLayers. Search text, the favourites
 * toggle and the filters popup all end in RefreshFilteredLayers, which only toggles visibility and
 * never rebuilds buttons. Buttons and drawers are recycled through pools. Unsaved new data sources
 * appear as template folders until their model becomes valid for upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    /// <summary>
    /// Each selectable item is a SubLayerItem, a sublayer paired with its source, shown by a
    /// LayerInputButton. The buttons are owned by the dictionaries below and only looked up by
    /// GetAndInitUiItem.
    /// </summary>
    public class LayersLayout : AbstractListSelectionInput<SubLayerItem, LayerInputButton>
    {
        /// <summary>
        /// Chosen per Init call. It decides which sources and layers may appear and which controls
        /// (favourite star, options, create drawers) the buttons expose.
        /// </summary>
        public struct Settings
        {
            public bool ShowFavourite;
            public bool ShowOptions;
            public bool ShowCreateDrawers;
            public bool ShowLoading;
            public DataType[] AvailableDataTypes;
            public bool RestrictDataTypeSelection;
            public DataType RestrictedDataType;
            public Func<DataSource, bool> DataSourceFilter;

            /// <summary>
            /// Can be passed as DataSourceFilter. It keeps a source only once its permissions have
            /// loaded and grant write or admin, so sources still loading are dropped until the next
            /// redraw.
            /// </summary>
            public static bool FilterOnlyWrite(DataSource dataSource)
            {
                var permissions = dataSource.PermissionLoader.Permissions;
                return dataSource.PermissionLoader.HasPermissionsLoaded
                       && (permissions.CanWrite || permissions.IsAdmin);
            }
        }

        /// <summary>
        /// The UI owned by one data source: its folder button and one button per sublayer, keyed by
        /// the sublayer so SyncSubLayers can diff against the model.
        /// </summary>
        private class DataSourceElements
        {
            public readonly LayerInputButton FolderUi;
            /// <summary>
            /// Keys must stay identical to the source's current SubLayers. RefreshFilteredLayers
            /// indexes this dictionary with every model sublayer and would throw on a missing one.
            /// </summary>
            public readonly Dictionary<IEditableSublayer, LayerInputButton> SubLayers = new Dictionary<IEditableSublayer, LayerInputButton>();

            public DataSourceElements(LayerInputButton folderUi)
            {
                FolderUi = folderUi;
            }
        }

        [SerializeField]                private TMP_InputField _searchLayersField;
        [SerializeField]                private Button         _clearSearchLayersButton;
        [SerializeField]                private Toggle         _showOnlyFavouritesToggle;
        [SerializeField]                private Button         _filtersButton;
        [SerializeField]                private LabeledElement _sortDropdown;
        [Space, SerializeField]         private FlexVerticalLayout _sourcesLayout;
        [Space, SerializeField]         private Image          _filterSummaryBg;
        [SerializeField]                private TMP_Text       _filterSummaryText;
        [SerializeField]                private Button         _clearFiltersButton;
        [Space, SerializeField]         private Button         _collapseAllButton;
        [SerializeField]                private Button         _expandAllButton;
        [SerializeField]                private TMP_Text       _filterText;
        [Space, SerializeField]         private Image                 _bg;
        [SerializeField]                private ScrollRect            _scrollRect;
        [SerializeField]                private UIManagerProgressBarLoop _loadingBar;
        [Space, SerializeField]         private RectTransform              _newDataSourceDrawerParent;
        [Header("Prefabs"), SerializeField] private LayerInputButton     _inputButtonPrefab;
        [SerializeField]                private NewLayerDrawer           _newLayerDrawerPrefab;
        [SerializeField]                private SourceButton             _sourceButtonPrefab;

        /// <summary>
        /// Source buttons are taken from and returned to this pool on each RefreshSourcesLayout.
        /// _activeSourceButtons tracks the ones currently shown so they can be themed and returned.
        /// </summary>
        private Pool<SourceButton> _sourceButtonPool;
        private readonly List<SourceButton> _activeSourceButtons = new List<SourceButton>();

        public const float NarrowWidth = 180;
        private string _textSearch = string.Empty;
        /// <summary>
        /// Current popup filter. Its ShareLevels, Sources and DataTypes sets are combined in
        /// RefreshFilteredLayers and joined into the summary text.
        /// </summary>
        private DataSourceFilter _filter = DataSourceFilter.Empty;
        private Sort _sort;

        private RectTransform Layout => _scrollRect.content;

        private RectTransform            _poolContainer;
        private NewLayerDrawer           _newDataSourceDrawer;
        /// <summary>
        /// Sources left after DrawDataSources applied the Settings restriction and filter. The
        /// counter's denominator and the filters popup both use this array, and it is null until
        /// the first draw.
        /// </summary>
        private DataSource[]             _allDataSources;
        private Settings                 _settings;
        private Pool<LayerInputButton>   _inputPool;
        private Pool<NewLayerDrawer>     _newLayerDrawerPool;
        private string                   _fileName;
        private PopupsContainer          _popups;
        /// <summary>
        /// Recomputed from zero on every RefreshFilteredLayers pass and shown by RefreshCounter.
        /// </summary>
        private int                      _visibleDataSourceCount;
        /// <summary>
        /// Keeps SetSubscribedToDataSourceUpdated idempotent, so repeated OnEnable or Init calls
        /// never add a second handler.
        /// </summary>
        private bool                     _isSubscribedToDataSourceUpdates;
        
        /// <summary>
        /// One entry per drawn data source. It is kept in step with _allDataSources by
        /// SyncCollection in DrawDataSources, and every per-source button lookup goes through it.
        /// </summary>
        private readonly Dictionary<IEditableDataSource, DataSourceElements> _dataSourceFolders       = new Dictionary<IEditableDataSource, DataSourceElements>();
        /// <summary>
        /// Placeholder folders for new data sources not yet uploaded, keyed by their model. An
        /// entry is removed once a real source with the same id is added.
        /// </summary>
        private readonly Dictionary<NewDataSourceModel, LayerInputButton>    _dataSourceTemplateInput  = new Dictionary<NewDataSourceModel, LayerInputButton>();
        /// <summary>
        /// At most one create-sublayer drawer per key. Real sources use their ContentId and
        /// template folders their model Id, which lets AddDataSource swap a template's drawer for
        /// the real one.
        /// </summary>
        private readonly Dictionary<Guid, NewLayerDrawer>                    _activeNewLayerDrawers    = new Dictionary<Guid, NewLayerDrawer>();
        private readonly List<IEditableDataSource>                           _pendingPermissionSources = new List<IEditableDataSource>();
        /// <summary>
        /// Unique per instance, so the timer keyed by its string in DirtyPermissionsLoaded never
        /// collides with another layout's timer.
        /// </summary>
        private readonly Guid                                                _dirtyId                  = Guid.NewGuid();

        /// <summary>
        /// True while the component is at most NarrowWidth wide. Changes flow to
        /// NarrowLayoutChanged, and pooled buttons receive it in the input pool's onGet.
        /// </summary>
        private readonly BoolWatchable _isNarrowLayout = new BoolWatchable();
        public SubLayerItem            SelectedSubLayer => Selection?.FirstOrDefault();

        /// <summary>
        /// Returns false both when the popup container or popup is missing and when the popup
        /// exists but is hidden.
        /// </summary>
        private bool IsVisible<TPopup>() where TPopup : PopupPanel => _popups?.GetPopupNullable<TPopup>() is {IsVisible: true};

        /// <summary>
        /// Only the four popup types listed here count as open.
        /// </summary>
        public bool HasOpenPopups
                => IsVisible<OptionsPopup>() || IsVisible<SharePopup>() || IsVisible<DeleteContentPopup>() || IsVisible<MapObjectListSettingsPopup>();

        /// <summary>
        /// One-time wiring of controls, pools and global events. The input pool's onReturn refers
        /// to _newLayerDrawerPool, which is assigned a few lines later; that only works because
        /// onReturn first runs after initialisation.
        /// </summary>
        protected override void BaseInit2()
        {
            _clearSearchLayersButton.onClick.AddListener(ResetSearchText);
            _searchLayersField.onValueChanged.AddListener(SearchText);
            _showOnlyFavouritesToggle.onValueChanged.AddListener(isOn => RefreshFilteredLayers());

            // Starring or unstarring anywhere reruns the filter, so the favourites-only view
            // updates without the toggle being touched.
            ApplicationSettings.UserPreferences.DataSourceModalStarredItems.OnValueChanged += RefreshFilteredLayers;

            // The dropdown index is cast straight to Sort, so these options must stay in the same
            // order as the Sort members: A-Z = AZ, Z-A = ZA, and so on.
            _sortDropdown.SearchableDropdown.SetOptions(new[] {"A-Z", "Z-A", "Last updated", "Share permission"});
            _sortDropdown.SearchableDropdown.OnValueChanged += index =>
                                                               {
                                                                   var sort = (Sort) index;
                                                                   _sort = sort;
                                                                   SortDataSources(sort);
                                                               };
            _clearFiltersButton.onClick.AddListener(ResetFilter);

            // The popup is filled lazily when its trigger fires, so it always sees the current
            // _allDataSources and _filter. Its changes come back through ApplyFilter.
            var filtersPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<DataSourceFiltersPopup>();
            filtersPopup.AddTrigger(_filtersButton.EnsureComponent<EventTrigger>(), () =>
            {
                filtersPopup.InitSources(_allDataSources, _filter);
                filtersPopup.OnFilterChanged = ApplyFilter;
            });

            _collapseAllButton.onClick.AddListener(SetAllCollapsed);
            _expandAllButton.onClick.AddListener(SetAllExpanded);

            _popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
            LayerInputButton.InitSharedComponents();

            // An inactive holder. Pooled buttons and drawers are parented here while idle, which
            // hides them without destroying them.
            _poolContainer = UiSetupProvider.NewRectTransformObject("pool", RectTr);
            _poolContainer.gameObject.SetActive(false);

            // onGet pushes the current narrow state into each reused button. onReturn hides the
            // button, parks it and sends any NewLayerDrawer nested in it back to its own pool, so
            // drawers go back together with their folder.
            _inputPool = new Pool<LayerInputButton>(
                create: () => Instantiate(_inputButtonPrefab, _poolContainer),
                onGet: i => i.SetIsNarrow(_isNarrowLayout),
                onReturn: i =>
                           {
                               i.gameObject.SetActive(false);
                               i.RectTr.SetParent(_poolContainer);
                               var comp = i.GetComponentInChildren<NewLayerDrawer>(true);
                               if (comp != null)
                               {
                                   _newLayerDrawerPool.Return(comp);
                               }
                           });

            // Drawers are reset with ClearHierarchyAndEvents on return, so a reused drawer carries
            // no callbacks from the source it served before.
            _newLayerDrawerPool = new Pool<NewLayerDrawer>(
                create: () => Instantiate(_newLayerDrawerPrefab, Layout),
                onGet: i => { },
                onReturn: i =>
                           {
                               i.ClearHierarchyAndEvents();
                               i.gameObject.SetActive(false);
                               i.RectTr.SetParent(_poolContainer);
                           });

            _sourceButtonPool = new Pool<SourceButton>(
                create: () => Instantiate(_sourceButtonPrefab, _sourcesLayout.RectTr),
                onGet: i => { },
                onReturn: i =>
                           {
                               i.gameObject.SetActive(false);
                           }
            );
            // Fixed 2-unit gap between folder buttons in the scroll content.
            Layout.GetComponent<VerticalLayoutGroup>().spacing = 2;

            // The top-level "new data source" drawer is taken once and kept for the component's
            // lifetime. Its results go to ValidateDataSourceModel.
            _newDataSourceDrawer = _newLayerDrawerPool.Get();
            _newDataSourceDrawer.RectTr.SetParent(_newDataSourceDrawerParent);
            _newDataSourceDrawer.OnCreateDataSource += ValidateDataSourceModel;

            // The ContentState events are static and are unsubscribed in OnDestroy. The
            // ContentManager subscription is left in place.
            ContentState.OnAnyContentLoaded += RefreshDataSourceCollection;
            ContentState.OnAnyContentUnloaded += RefreshDataSourceCollection;
            AppManagers.Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated += RefreshDataSourceCollection;

            // NarrowLayoutChanged is also called directly once, so the button widths are applied
            // at startup whether or not the watchable raised OnChanged.
            _isNarrowLayout.OnChanged += NarrowLayoutChanged;
            RefreshIsNarrowLayout();
            NarrowLayoutChanged(_isNarrowLayout);

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Restyles the fixed controls and every pooled element currently in use: folder and
        /// sublayer buttons, drawers and source buttons.
        /// </summary>
        protected override void SetTheme2(Theme.IUiStyle style)
        {
            _searchLayersField.StyleInputField(style);
            _clearSearchLayersButton.SetSelectableColors(SelectableStyle.Icon);
            _showOnlyFavouritesToggle.SetTintedSelectableColor(style.UiYellow);
            _filtersButton.StyleButton(style, SelectableStyle.Dark);
            _sortDropdown.SetTheme(style, DropdownStyle.Secondary);

            _filterSummaryBg.color = style.UiDark;
            _filterSummaryText.StyleText(Theme.TextType.Regular);
            _clearFiltersButton.StyleButton(style, SelectableStyle.Icon);

            _loadingBar.StyleProgressBarSubtile(style);

            _scrollRect.StyleScrollRect(style);

            _bg.color = style.UiLight;
            foreach (var (_, v) in _dataSourceFolders)
            {
                v.FolderUi.SetTheme(style);
                foreach (var (_, layer) in v.SubLayers)
                {
                    layer.SetTheme(style);
                }
            }

            foreach (var (_, drawer) in _activeNewLayerDrawers)
            {
                drawer.SetTheme(style);
            }

            foreach (var src in _activeSourceButtons)
            {
                src.SetTheme(style);
            }

            _collapseAllButton.StyleButton(style, SelectableStyle.Dark);
            _expandAllButton.StyleButton(style, SelectableStyle.Dark);
            _filterText.StyleText(Theme.TextType.Regular);
            _filterText.SetAlpha(0.8f);
            _filterText.fontStyle = FontStyles.Italic;
        }

        /// <summary>
        /// Must run before the list shows anything. BaseInit comes first because
        /// SetSubscribedToDataSourceUpdated does nothing until BaseInited is true. ResetSearchText
        /// last clears the field and runs the first filter pass.
        /// </summary>
        public void Init(Settings settings)
        {
            BaseInit();
            ClearTemplates();
            _settings = settings;
            _showOnlyFavouritesToggle.gameObject.SetActive(settings.ShowFavourite);
            _newDataSourceDrawer.InitDataSource(_settings);
            _newDataSourceDrawerParent.gameObject.SetActive(_settings.ShowCreateDrawers);
            // The first subscribe also redraws and syncs the loading bar. The explicit refresh
            // that follows covers re-inits where the subscription already existed.
            SetSubscribedToDataSourceUpdated(true);
            RefreshDataSourceCollection();
            ResetSearchText();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            SetSubscribedToDataSourceUpdated(true);
            // Forces the layout to rebuild immediately when the object becomes active again, then
            // rechecks the narrow state against the current width.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Layout);
            RefreshIsNarrowLayout();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            SetSubscribedToDataSourceUpdated(false);
        }

        private void ResetFilter()        => ApplyFilter(DataSourceFilter.Empty);

        private void ApplyFilter(DataSourceFilter filter)
        {
            _filter = filter;
            RefreshFilteredLayers();
        }

        private void ResetSearchText()     => SearchText(string.Empty);

        private void SearchText(string text)
        {
            // Lower-cased once here so IsTextSearchMatch only has to lower-case the candidate
            // text. Null becomes an empty search.
            _textSearch = text?.ToLower() ?? string.Empty;
            RefreshFilteredLayers();
        }

        /// <summary>
        /// Only toggles visibility; no buttons are created or returned. The share-level and
        /// favourites filters work per source. The source, data-type and text filters can also show
        /// single layers inside an otherwise hidden folder. Any folder with a visible layer is
        /// shown.
        /// </summary>
        private void RefreshFilteredLayers()
        {
            // Whitespace-only text counts as no search. Its clear button is hidden and the input
            // field is emptied in the next steps.
            bool hasTextSearch = !_textSearch.IsNullOrWhitespace();
            bool showOnlyFavourites = _showOnlyFavouritesToggle.isOn;
            bool hasShareLevelFilter = _filter.ShareLevels.HasContent();
            bool hasSourceFilter = _filter.Sources.HasContent();
            bool hasDataTypeFilter = _filter.DataTypes.HasContent();
            bool hasAnyFilter = hasTextSearch || showOnlyFavourites || hasShareLevelFilter || hasSourceFilter || hasDataTypeFilter;
            _clearSearchLayersButton.gameObject.SetActive(hasTextSearch);

            if (!hasTextSearch)
            {
                _searchLayersField.text = string.Empty;
            }

            _visibleDataSourceCount = 0;
            string filterText = GetFilterText();
            _filterSummaryText.text = filterText;
            _filterSummaryBg.gameObject.SetActive(!filterText.IsNullOrWhitespace());

            // In this mode a source's visibility comes only from favourites and share level, and
            // layers cannot show on their own matches.
            bool shouldApplyDataSourceFilter = showOnlyFavourites || hasShareLevelFilter;
            foreach (var (dataSource, ui) in _dataSourceFolders)
            {
                // The text search matches the source name or any of its sublayer names.
                // IsTextSearchMatch is case-insensitive.
                bool textSearchMatchesDataSource = !hasTextSearch || IsTextSearchMatch(dataSource.Name) || dataSource.SubLayers.HasAny(l => IsTextSearchMatch(l.Name));
                bool favouritesMatchesDataSource = !showOnlyFavourites || ApplicationSettings.UserPreferences.DataSourceModalStarredItems.Contains(dataSource.ContentId);
                // False whenever the permission list is missing or empty, even with no share-level
                // filter. So with favourites-only on, sources whose permissions haven't arrived
                // stay hidden.
                bool shareLevelMatchesDataSource = !PermissionsIsMissingOrNull(dataSource) && (!hasShareLevelFilter || _filter.ShareLevels.Contains(dataSource.PermissionLoader.Permissions.ShareLevel));
                bool sourceMatchesDataSource = !hasSourceFilter || dataSource.SubLayers.HasAny(l => l.SetInfos.Select(i => i.GetOwnerName()).HasAny(s => _filter.Sources.Contains(s)));
                bool dataTypeMatchesDataSource = !hasDataTypeFilter || dataSource.SubLayers.HasAny(l => _filter.DataTypes.Contains(l.DataTypeInfo.Type));

                // Example: only a source filter is set. hasAnyFilter is true,
                // shouldApplyDataSourceFilter and hasTextSearch are false, so the folder starts
                // hidden and its layers are judged one by one below.
                bool dataSourceVisible = !hasAnyFilter
                                         || (shouldApplyDataSourceFilter
                                             ? favouritesMatchesDataSource && shareLevelMatchesDataSource
                                             : hasTextSearch && textSearchMatchesDataSource);

                // Source and data-type filters are ANDed on top of either mode. A starred source
                // with no layer of a filtered type is therefore hidden.
                if (hasSourceFilter)
                {
                    dataSourceVisible &= sourceMatchesDataSource;
                }

                if (hasDataTypeFilter)
                {
                    dataSourceVisible &= dataTypeMatchesDataSource;
                }

                foreach (var layer in dataSource.SubLayers)
                {
                    // A layer's own match: it must pass the RestrictedDataType setting, and only
                    // the text, source and data-type filters that are active are ANDed in. With no
                    // active filter it passes on the restriction alone.
                    bool HasMatchingSearchParameters()
                    {
                        bool matchingSource = !hasSourceFilter || layer.SetInfos.Select(si => si.GetOwnerName()).ToArray().HasAny(s => _filter.Sources.Contains(s));
                        bool matchingRestriction = !_settings.RestrictDataTypeSelection
                                                   || _settings.RestrictedDataType == layer.DataTypeInfo.Type;
                        bool matchingDataType = !hasDataTypeFilter || _filter.DataTypes.Contains(layer.DataTypeInfo.Type);
                        bool matchingText = IsTextSearchMatch(layer.Name);

                        bool matchesFilter = matchingRestriction;
                        if (hasTextSearch)
                        {
                            matchesFilter &= matchingText;
                        }

                        if (hasSourceFilter)
                        {
                            matchesFilter &= matchingSource;
                        }

                        if (hasDataTypeFilter)
                        {
                            matchesFilter &= matchingDataType;
                        }

                        return matchesFilter;
                    }

                    // The layer-level check is skipped when the favourites or share-level filter
                    // applies, so those filters cannot be bypassed by a single matching layer.
                    bool layerIsVisible = dataSourceVisible || (!shouldApplyDataSourceFilter && HasMatchingSearchParameters());
                    ui.SubLayers[layer].gameObject.SetActive(layerIsVisible);

                    // A folder is shown as soon as any of its layers is visible, even when the
                    // source-level checks failed.
                    if (layerIsVisible)
                    {
                        dataSourceVisible = true;
                    }
                }

                ui.FolderUi.gameObject.SetActive(dataSourceVisible);
                if (dataSourceVisible)
                {
                    _visibleDataSourceCount++;
                }
            }

            RefreshCounter();

            // Union removes duplicates across share levels, source names and data-type names.
            // Example: ShareLevels {A} and Sources {"x"} give "A, x". An empty filter gives an
            // empty string, which hides the summary bar.
            string GetFilterText()
                => string.Join(", ", _filter.ShareLevels.Select(s => s.ToString())
                                            .Union(_filter.Sources)
                                            .Union(_filter.DataTypes.Select(dt => dt.Name())));

            // With an empty search, Contains("") is true, so any non-empty name matches. Null or
            // empty names never match.
            bool IsTextSearchMatch(string text)
                => !string.IsNullOrEmpty(text) && text.ToLower().Contains(_textSearch);
        }

        /// <summary>
        /// True if any link in the chain from loader to permission list is null, or the list is
        /// empty.
        /// </summary>
        private bool PermissionsIsMissingOrNull(IEditableDataSource dataSource)
            => dataSource.PermissionLoader                     == null
               || dataSource.PermissionLoader.Permissions      == null
               || dataSource.PermissionLoader.Permissions.PermissionList == null
               || dataSource.PermissionLoader.Permissions.PermissionList.Count == 0;

        /// <summary>
        /// Returns early until the first draw has set _allDataSources.
        /// </summary>
        private void RefreshCounter()
        {
            if (_allDataSources == null)
            {
                return;
            }

            // Example: 3 of 10 sources visible shows "3/10". When all 10 are visible it shows just
            // "10".
            _filterText.text = _visibleDataSourceCount == _allDataSources.Length
                                   ? $"{_visibleDataSourceCount}"
                                   : $"{_visibleDataSourceCount}/{_allDataSources.Length}";
        }

        /// <summary>
        /// Subscribes and unsubscribes in pairs, guarded by the flag. Subscribing also redraws
        /// immediately, so data that changed while the component was disabled is picked up.
        /// </summary>
        private void SetSubscribedToDataSourceUpdated(bool subscribe)
        {
            // OnEnable can fire before Init. Until the base is initialised this does nothing, and
            // Init subscribes later.
            if (!BaseInited)
            {
                return;
            }

            var dataManager = AppManagers.Singleton<DataManager>.Instance;
            if (!_isSubscribedToDataSourceUpdates && subscribe)
            {
                dataManager.OnDataSourcesUpdated += DrawAvailableDataSources;
                dataManager.IsLoadingDataSources.OnChanged += SetIsLoading;
                RefreshDataSourceCollection();
                SetIsLoading(dataManager.IsLoadingDataSources);
                _isSubscribedToDataSourceUpdates = true;
            }

            if (_isSubscribedToDataSourceUpdates && !subscribe)
            {
                dataManager.OnDataSourcesUpdated -= DrawAvailableDataSources;
                dataManager.IsLoadingDataSources.OnChanged -= SetIsLoading;
                _isSubscribedToDataSourceUpdates = false;
            }
        }

        /// <summary>
        /// Draws what DataManager already holds, then calls GetDataSources. Updates that arrive
        /// through OnDataSourcesUpdated are drawn by DrawAvailableDataSources while subscribed.
        /// </summary>
        public void RefreshDataSourceCollection()
        {
            var loadedList = new List<DataSource>();
            bool hasDataTypeFilter = _settings.AvailableDataTypes.HasContent();
            var availableTypes = _settings.AvailableDataTypes?.Select(d => d.Name()).ToArray();

            foreach (var dataSource in AppManagers.Singleton<DataManager>.Instance.DataSources)
            {
                foreach (var layer in dataSource.SubLayers)
                {
                    // Types are compared by their Name() strings. A source qualifies when at least
                    // one of its sublayers has an allowed type, and the break adds it only once.
                    // With no AvailableDataTypes every source qualifies.
                    if (!hasDataTypeFilter
                        || availableTypes.Contains(layer.DataTypeInfo.Type.Name()))
                    {
                        loadedList.Add(dataSource);
                        break;
                    }
                }
            }

            DrawDataSources(loadedList);
            AppManagers.Singleton<DataManager>.Instance.GetDataSources();
        }

        /// <summary>
        /// Same data-type pre-filter as RefreshDataSourceCollection, applied to the source list
        /// delivered by the DataManager event.
        /// </summary>
        private void DrawAvailableDataSources(IEnumerable<DataSource> allSources)
        {
            bool hasDataTypeFilter = _settings.AvailableDataTypes.HasContent();
            var availableTypes = _settings.AvailableDataTypes?.Select(d => d.Name()).ToArray();
            DrawDataSources(allSources.Where(s => !hasDataTypeFilter
                                                  || s.SubLayers.HasAny(l => availableTypes.Contains(l.DataTypeInfo.Type.Name()))));
        }

        /// <summary>
        /// Routes a permission callback to a timer keyed by _dirtyId with a delay of 1, which then
        /// redraws the current source set.
        /// </summary>
        private void DirtyPermissionsLoaded(IContentPermissions _)
        {
            InputHandler.Instance.CallTimerId(_dirtyId.ToString(), 1, RefreshDrawnDataSources);
        }

        private void OnPermissionLoaded(IContentPermissions permissions)
        {
            print("OnPermissionLoaded");
            RefreshDrawnDataSources();
        }

        /// <summary>
        /// Defers the redraw of the current source set to the next frame through InputHandler.
        /// </summary>
        private void DirtyDrawnDataSources() => InputHandler.Instance.CallNextFrame(RefreshDrawnDataSources);

        private void RefreshDrawnDataSources() => DrawDataSources(_allDataSources);

        /// <summary>
        /// The single place that turns a source list into UI. Restrict and filter, sync the
        /// folders, register every (source, sublayer) pair with the base class while keeping the
        /// selection, then refilter.
        /// </summary>
        private void DrawDataSources(IEnumerable<DataSource> allSources)
        {
            // With RestrictDataTypeSelection set, a source's type is taken from its first sublayer
            // only, so a source with no sublayers is dropped. A null DataSourceFilter lets every
            // source through.
            _allDataSources = allSources
                              .Where(s => (!_settings.RestrictDataTypeSelection || s.SubLayers.FirstOrDefault()?.DataTypeInfo.Type == _settings.RestrictedDataType)
                                          && (_settings.DataSourceFilter?.Invoke(s) ?? true))
                              .ToArray();

            // Adds folders for new sources and removes folders for vanished ones. For a source
            // with an active create drawer, the callback re-applies the current settings to that
            // drawer.
            _allDataSources.SyncCollection(
                _dataSourceFolders.Keys, AddDataSource, RemoveDataSource,
                source =>
                {
                    if (_activeNewLayerDrawers.TryGetValue(source.ContentId, out NewLayerDrawer drawer))
                    {
                        drawer.InitSettings(_settings);
                    }
                });

            var items = _allDataSources.SelectMany(
                ds => ds.SubLayers.Select(l => new SubLayerItem(l, ds)));

            var subLayerItems = items as SubLayerItem[] ?? items.ToArray();
            // GetAndInitUiItem looks up buttons that SyncCollection has just created, so this call
            // must stay after the sync.
            InitLayoutKeepSelection(subLayerItems.ToArray());

            _newDataSourceDrawer.InitSettings(_settings);
            RefreshFilteredLayers();
        }

        /// <summary>
        /// Builds one button per distinct source key across all drawn sources, in key order. The
        /// first entry of each key group wins.
        /// </summary>
        private void RefreshSourcesLayout()
        {
            var sources = _allDataSources.SelectMany(s => s.GetSources())
                .GroupBy(kvp => kvp.Key)
                .Select(g => g.First())
                .OrderBy(o => o.Key)
                .ToArray();

            // All current buttons go back to the pool before the list is rebuilt, so each call
            // fully replaces the set.
            _activeSourceButtons.ReturnToPoolAndClear(_sourceButtonPool);
            foreach (string sourceName in sources.Select(x => x.Key))
            {
                var btn = _sourceButtonPool.Get();
                btn.Init(sourceName);
                btn.gameObject.SetActive(true);

                _activeSourceButtons.Add(btn);
            }

            _sourcesLayout.SetChildrenAuto();
        }

        /// <summary>
        /// Used by the collection sync. New sublayer buttons are not registered here because
        /// DrawDataSources registers all items right afterwards.
        /// </summary>
        private void AddDataSource(IEditableDataSource dataSource) => AddDataSource(dataSource, false);

        /// <summary>
        /// force is passed on as SyncSubLayers' registerNew. UploadAndCreateDataSource sets it
        /// because that path never passes through DrawDataSources' registration step.
        /// </summary>
        private void AddDataSource(IEditableDataSource dataSource, bool force)
        {
            // A freshly uploaded source replaces its placeholder. The template is found by
            // matching the model Id against the source's ContentId.
            var templateDataSource = _dataSourceTemplateInput.Keys.FirstOrDefault(m => m.Id.Equals(dataSource.ContentId));
            if (templateDataSource != null)
            {
                RemoveTemplate(templateDataSource);
            }

            // Only the first add for a source builds its folder button. Later calls just resync,
            // sort and refilter.
            if (!_dataSourceFolders.TryGetValue(dataSource, out DataSourceElements uiGroup))
            {
                var datasourceUi = _inputPool.Get().InitDataSource(dataSource, _settings);
                uiGroup = new DataSourceElements(datasourceUi);
                _dataSourceFolders.Add(dataSource, uiGroup);
                datasourceUi.RectTr.SetParent(Layout);
                datasourceUi.RectTr.localScale = Vector3.one;

                if (_settings.ShowCreateDrawers)
                {
                    if (!dataSource.PermissionLoader.HasPermissionsLoaded)
                    {
                        // Runs once: the handler removes itself, so later permission reloads don't
                        // add drawers again. AddNewLayerButton still checks write permission and
                        // existing drawers.
                        void HandlePermissionsLoaded()
                        {
                            AddNewLayerButton(datasourceUi);
                            dataSource.PermissionLoader.OnPermissionsLoaded -= HandlePermissionsLoaded;
                        }

                        dataSource.PermissionLoader.Refresh();
                        dataSource.PermissionLoader.OnPermissionsLoaded += HandlePermissionsLoaded;
                    }
                    else
                    {
                        AddNewLayerButton(datasourceUi);
                    }
                }


                datasourceUi.SetInteractivitySettings(_settings);
                datasourceUi.gameObject.SetActive(true);
            }

            dataSource.OnUpdated += SyncSubLayers;
            // Moves the source's create drawer, if any, to the end of the folder so it stays below
            // the sublayer buttons.
            SyncSubLayers(dataSource, force);

            uiGroup.FolderUi.SubContainer.GetComponentInChildren<NewLayerDrawer>(true)?.transform.SetAsLastSibling();
            SortDataSources(_sort);
            RefreshFilteredLayers();

            LayoutRebuilder.ForceRebuildLayoutImmediate(Layout);

            // Adds at most one drawer per source, and only when permissions have loaded with write
            // access. The dictionary check also covers a drawer that is still pending or parented
            // elsewhere.
            void AddNewLayerButton(LayerInputButton folderUi)
            {
                if (!_settings.ShowCreateDrawers
                    || !dataSource.PermissionLoader.HasPermissionsLoaded
                    || !dataSource.PermissionLoader.Permissions.CanWrite)
                {
                    return;
                }

                if (folderUi.SubContainer.GetComponentsInChildren<NewLayerDrawer>().HasAny()
                    || _activeNewLayerDrawers.ContainsKey(dataSource.ContentId))
                {
                    return;
                }

                var newLayerDrawer = _newLayerDrawerPool.Get().InitSubLayer(_settings, dataSource);
                newLayerDrawer.OnCreateSubLayer = CreateNewSubLayer;
                newLayerDrawer.transform.SetParent(folderUi.SubContainer);
                newLayerDrawer.gameObject.SetActive(true);
                newLayerDrawer.OnSizeChanged = () =>
                                               {
                                                   LayoutRebuilder.ForceRebuildLayoutImmediate(folderUi.SubContainer);
                                                   LayoutRebuilder.ForceRebuildLayoutImmediate(folderUi.RectTr);
                                               };
                _activeNewLayerDrawers.Add(dataSource.ContentId, newLayerDrawer);
            }
        }

        /// <summary>
        /// Used by the collection sync. Removed layers are not unregistered from the base class
        /// here, since DrawDataSources re-initialises the item list right afterwards.
        /// </summary>
        private void RemoveDataSource(IEditableDataSource dataSource) => RemoveDataSource(dataSource, false);

        /// <summary>
        /// registerNew also removes each sublayer item from the base selection. Returning the
        /// folder button sends its nested drawer back to its pool through the input pool's
        /// onReturn.
        /// </summary>
        private void RemoveDataSource(IEditableDataSource dataSource, bool registerNew)
        {
            if (_dataSourceFolders.TryGetValue(dataSource, out DataSourceElements ds))
            {
                if (registerNew)
                {
                    foreach (var (layer, input) in ds.SubLayers)
                    {
                        RemoveItem(new SubLayerItem(layer, dataSource), input);
                    }
                }

                ds.SubLayers.Values.ReturnToPool(_inputPool);
                ds.SubLayers.Clear();

                _inputPool.Return(ds.FolderUi);
                _dataSourceFolders.Remove(dataSource);
                _activeNewLayerDrawers.Remove(dataSource.ContentId);
            }
        }

        /// <summary>
        /// Handler for the source's OnUpdated event. Sublayers added later are registered with the
        /// base class immediately, because no full redraw follows.
        /// </summary>
        private void SyncSubLayers(IEditableDataSource dataSource) => SyncSubLayers(dataSource, true);

        /// <summary>
        /// Diffs the model's sublayers against the buttons: missing ones get a pooled button under
        /// the folder, extra ones are returned. A source without a folder is logged and skipped.
        /// </summary>
        private void SyncSubLayers(IEditableDataSource dataSource, bool registerNew)
        {
            if (!_dataSourceFolders.TryGetValue(dataSource, out DataSourceElements elements))
            {
                Debug.LogWarning($"Can't find ui for datasource: {dataSource.Name}. Might have been deleted?");
                return;
            }

            dataSource.SubLayers.SyncCollection(
                elements.SubLayers.Keys,
                layer =>
                {
                    var subLayerInput = _inputPool.Get().InitLayer(dataSource, layer, _settings);
                    elements.SubLayers.Add(layer, subLayerInput);

                    subLayerInput.RectTr.SetParent(elements.FolderUi.SubContainer);
                    subLayerInput.RectTr.localScale = Vector3.one;

                    if (registerNew)
                    {
                        RegisterItem(new SubLayerItem(layer, dataSource), subLayerInput);
                    }

                    subLayerInput.SetInteractivitySettings(_settings);
                },
                layer =>
                {
                    _inputPool.Return(elements.SubLayers[layer]);
                    elements.SubLayers.Remove(layer);
                });

            // Moving each button to the end in model order makes the sibling order match
            // SubLayers. Example: model [B, A] ends as B then A, whatever order they were created
            // in.
            foreach (var layer in dataSource.SubLayers)
            {
                if (elements.SubLayers.TryGetValue(layer, out LayerInputButton input))
                {
                    input.transform.SetAsLastSibling();
                }
            }

            // Then every create drawer is moved to the end of its own parent, keeping it below the
            // sublayers.
            foreach (var (_, drawer) in _activeNewLayerDrawers)
            {
                drawer.transform.SetAsLastSibling();
            }

            RefreshFilteredLayers();
        }

        /// <summary>
        /// Reorders folders by moving each one to the end in sorted order. Example A-Z with B, A,
        /// C: A goes last, then B, then C, giving A, B, C. Sort.Permission orders admin (1), write
        /// (2), other (3), then missing permissions (4).
        /// </summary>
        private void SortDataSources(Sort sort)
        {
            IEnumerable<IEditableDataSource> GetSorted()
            {
                switch (sort)
                {
                    case Sort.AZ:                return _dataSourceFolders.Keys.OrderBy(ds => ds.Name);
                    case Sort.ZA:                return _dataSourceFolders.Keys.OrderByDescending(ds => ds.Name);
                    case Sort.LastUpdated:       return _dataSourceFolders.Keys.OrderByDescending(ds => ds.UpdatedOn);
                    case Sort.Permission:        return _dataSourceFolders.Keys.OrderBy(p => Sorter(p.PermissionLoader.Permissions));
                    default:                     throw new ArgumentOutOfRangeException(nameof(sort), sort, null);
                }
            }

            // Keeps the dropdown showing the applied sort when the call comes from AddDataSource
            // rather than from the dropdown.
            _sortDropdown.SearchableDropdown.SetValue((int) sort);
            foreach (var dataSource in GetSorted())
            {
                _dataSourceFolders[dataSource].FolderUi.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Returns every folder, sublayer button and active drawer to its pool and empties the
        /// lookups. Only a layout rebuild is marked here, not forced.
        /// </summary>
        private void ResetLayout()
        {
            foreach (var (_, elements) in _dataSourceFolders)
            {
                _inputPool.Return(elements.FolderUi);
                elements.SubLayers.Values.ReturnToPool(_inputPool);
                elements.SubLayers.Clear();
            }

            _dataSourceFolders.Clear();

            _activeNewLayerDrawers.Values.ReturnToPool(_newLayerDrawerPool);
            _activeNewLayerDrawers.Clear();

            LayoutRebuilder.MarkLayoutForRebuild(Layout);
        }

        public void SetFileName(string fileName) => _fileName = fileName;

        /// <summary>
        /// Never instantiates: the item's source and sublayer must already have buttons from
        /// SyncSubLayers, otherwise the dictionary lookup throws.
        /// </summary>
        protected override LayerInputButton GetAndInitUiItem(SubLayerItem item) => _dataSourceFolders[item.DataSource].SubLayers[item.Layer];

        /// <summary>
        /// Called from the top drawer and again whenever the model's validity changes. Once the
        /// model is valid the callback is cleared and it uploads. Until then a template folder with
        /// its own create-sublayer drawer is shown.
        /// </summary>
        private void ValidateDataSourceModel(NewDataSourceModel model)
        {
            if (model.IsValidForUpload)
            {
                model.IsValidForUpload.OnValueChanged = null;
                UploadAndCreateDataSource(model);
                return;
            }

            // A model gets its template only once; repeat calls for it just rebuild the layout.
            if (!_dataSourceTemplateInput.ContainsKey(model))
            {
                model.IsValidForUpload.OnValueChanged = () => ValidateDataSourceModel(model);
                var templateFolder = _inputPool.Get().Init(model.Name, DataTypeExtensions.TryGetSprite(model.Name), true,
                                                           new SWatchable<ContentLoadingState>(), true, _settings);

                templateFolder.SetWarningActive(true, "At least one layer is required");
                templateFolder.OnTemplateDeleted = () => { RemoveTemplate(model); };
                templateFolder.RectTr.SetParent(Layout);
                templateFolder.RectTr.localScale = Vector3.one;
                // The template goes to the top, and then the new-data-source drawer is moved above
                // it, so the drawer stays first.
                templateFolder.RectTr.SetAsFirstSibling();
                _newDataSourceDrawerParent.transform.SetAsFirstSibling();
                _dataSourceTemplateInput.Add(model, templateFolder);

                var newLayerDrawer = _newLayerDrawerPool.Get().InitSubLayer(_settings);
                newLayerDrawer.RectTr.SetParent(templateFolder.SubContainer);
                newLayerDrawer.RectTr.localScale = Vector3.one;
                newLayerDrawer.gameObject.SetActive(true);

                newLayerDrawer.OnSizeChanged = () =>
                                               {
                                                   LayoutRebuilder.ForceRebuildLayoutImmediate(templateFolder.SubContainer);
                                                   LayoutRebuilder.ForceRebuildLayoutImmediate(templateFolder.RectTr);
                                               };

                templateFolder.gameObject.SetActive(true);
                // Layers created in the template drawer only collect in model.SubLayers. They are
                // created on the server after the source itself is uploaded.
                _activeNewLayerDrawers.Add(model.Id, newLayerDrawer);

                newLayerDrawer.OnCreateSubLayer += subLayerModel =>
                                                   {
                                                       newLayerDrawer.Close();
                                                       model.SubLayers.Add(subLayerModel);
                                                   };
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(Layout);
        }

        /// <summary>
        /// Creates the source with an empty sublayer list, then creates each collected sublayer
        /// against it. Finally AddDataSource with force removes the template and registers the new
        /// layers at once.
        /// </summary>
        private void UploadAndCreateDataSource(NewDataSourceModel model)
        {
            var dataSource = AppManagers.Singleton<DataManager>.Instance
                                       .CreateAndUploadNewDataSource(
                                            model.Id, model.Name, model.Description,
                                            new List<SubLayerDto>(0));

            foreach (var subLayerModel in model.SubLayers)
            {
                subLayerModel.DataSource = dataSource;
                CreateNewSubLayer(subLayerModel);
            }

            AddDataSource(dataSource, true);
            print($"Create new datasource: name: {model.Name}, {model.SubLayers.Count} sublayers");
        }

        /// <summary>
        /// Uses the default DataKind and the file name last passed to SetFileName. In selection
        /// mode the new layer is looked up by equality among LayoutItems and selected.
        /// </summary>
        private void CreateNewSubLayer(NewSubLayerModel model)
        {
            var newLayer = AppManagers.Singleton<DataManager>.Instance.CreateSubLayerForDataSource(
                model.DataSource, model.Id, model.Name, model.Description, model.DataType, default(DataKind), _fileName, new List<Guid>(0));

            print($"Create new sublayer: parent:{model.DataSource.Name}, name: {model.Name}, datatype: {model.DataType}");

            if (CurrentSelectionType != SelectionType.None)
            {
                var item = LayoutItems.FirstOrDefault(l => l.Layer.Equals(newLayer));
                SetSelected(item);
            }
        }

        private void SetAllCollapsed() => SetAllDrawersOpen(false);

        private void SetAllExpanded() => SetAllDrawersOpen(true);

        private void SetAllDrawersOpen(bool open)
        {
            foreach (var (_, v) in _dataSourceFolders)
            {
                v.FolderUi.SetExpanded(open);
            }
        }

        private void SetIsLoading(bool isLoading) => SetIsLoading(isLoading, true);

        /// <summary>
        /// The scroll area's top edge sits 48 units down while loading and 36 otherwise, leaving 12
        /// extra units for the bar.
        /// </summary>
        private void SetIsLoading(bool isLoading, bool tween)
        {
            _loadingBar.gameObject.SetActive(isLoading);
            _scrollRect.RectTr().offsetMax = Vector2.down * (isLoading ? 48 : 36);
        }

        private void SetInteractivitySettings(Settings settings)
        {
            _settings = settings;
            foreach (var (_, sourceElement) in _dataSourceFolders)
            {
                sourceElement.FolderUi.SetInteractivitySettings(settings);
                foreach (var (_, layerInput) in sourceElement.SubLayers)
                {
                    layerInput.SetInteractivitySettings(settings);
                }
            }
        }

        /// <summary>
        /// Example: a width of 180 or less counts as narrow, and 181 does not.
        /// </summary>
        public void RefreshIsNarrowLayout() => _isNarrowLayout.Value = RectTr.Width() <= NarrowWidth;

        /// <summary>
        /// Narrow mode shrinks the filters button to 16 (50 otherwise) and tweens expand and
        /// collapse to 16 (70 otherwise). It also pushes the flag to every folder, registered
        /// sublayer and template button.
        /// </summary>
        private void NarrowLayoutChanged(bool isNarrow)
        {
            _filtersButton.GetComponent<LayoutElement>().preferredWidth = isNarrow ? 16 : 50;

            foreach (var b in new[] {_expandAllButton, _collapseAllButton})
            {
                var rectTransform = b.RectTr();
                float desiredWidth = isNarrow ? 16 : 70;
                // The 0.2 s tween is only started when the current width differs from the target
                // by more than 0.001.
                if (Math.Abs(rectTransform.Width() - desiredWidth) > 0.001f)
                {
                    b.GetComponent<LayoutElement>().DOPreferredSize(Vector2.right * desiredWidth, 0.2f);
                }
            }

            RefreshCounter();

            foreach (var (_, source) in _dataSourceFolders)
            {
                source.FolderUi.SetIsNarrow(isNarrow);
            }

            foreach (var (_, input) in UiItems)
            {
                input.SetIsNarrow(isNarrow);
            }

            foreach (var (_, input) in _dataSourceTemplateInput)
            {
                input.SetIsNarrow(isNarrow);
            }
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            RefreshIsNarrowLayout();
        }

        /// <summary>
        /// Returns the template's button, drops its lookups and disposes the model. The model must
        /// still be a key in _dataSourceTemplateInput, or the indexer throws.
        /// </summary>
        private void RemoveTemplate(NewDataSourceModel model)
        {
            var uiElement = _dataSourceTemplateInput[model];
            _inputPool.Return(uiElement);
            _dataSourceTemplateInput.Remove(model);
            _activeNewLayerDrawers.Remove(model.Id);
            model.Dispose();

            var comp = uiElement.GetComponentInChildren<NewLayerDrawer>(true);
            if (comp)
            {
                _newLayerDrawerPool.Return(comp);
            }
        }

        /// <summary>
        /// Returns all template buttons to the pool. Their nested drawers go back through the input
        /// pool's onReturn.
        /// </summary>
        public void ClearTemplates()
        {
            _dataSourceTemplateInput.Values.ReturnToPool(_inputPool);
            _dataSourceTemplateInput.Clear();
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // These static events would otherwise keep calling into a destroyed component.
            ContentState.OnAnyContentLoaded -= RefreshDataSourceCollection;
            ContentState.OnAnyContentUnloaded -= RefreshDataSourceCollection;
        }

        /// <summary>
        /// Lower ranks sort first in Sort.Permission: admin 1, write 2, any other loaded
        /// permissions 3, missing permissions 4.
        /// </summary>
        private static int Sorter(IContentPermissions permission)
        {
            if (permission == null) return 4;
            if (permission.IsAdmin) return 1;
            if (permission.CanWrite) return 2;
            return 3;
        }
    }
}
