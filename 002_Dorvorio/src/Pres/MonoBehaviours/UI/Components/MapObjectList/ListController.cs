/*
 * Feeds a Tacticsoft TableView with map objects grouped by data type: one header row per type,
 * followed by that type's filtered rows while its drawer is open. SyncDataTypes matches per-type
 * state (grid groups, attribute batches, counters, sticky header UI) to the data types present in
 * the source list, sorts those dictionaries by key name, then calls Refresh. Refresh rebuilds the
 * flat _items list from pooled RowModel instances, updates the counters and asks the table to
 * reload, which then pulls row counts and cells through the ITableViewDataSource methods. The
 * class is not a MonoBehaviour, so its owner has to call LateUpdate; that is where the dirty flags
 * set by scrolling and row refreshes are acted on, pinning section headers to the top, the bottom,
 * or beside their header row. In selection modes, row models report toggles back into
 * SelectedMapObjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Common;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Container;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList {
    public class ListController : ITableViewDataSource, IDisposable {
        private UiContainer Prefabs => UiManager.Instance.UiContainer;
        private RectTransform _stickyHeaderParent;
        private WatchableList<IMapObjectIdentifier> _allMapObjects;
        private readonly MapObjectList _mapObjectList;
        private readonly TableView _tableView;
        private readonly ScrollRect _tableViewScrollRect;
        private readonly RectTransform _scrollRectTr;
        private readonly TMPro.TMP_InputField _searchField;
        private readonly Button _clearSearchButton;
        private readonly Func<IMapObjectIdentifier, bool> _filter;
        private readonly Func<IMapObjectIdentifier, bool> _inputFilter;
        private ListHeaderRow HeaderRowPrefab => Prefabs.ListHeaderRowPrefab;

        /// <summary>
        /// Standard and selection modes use different prefabs, and GetCellForRowInTableView reuses
        /// cells by the chosen prefab's reuseIdentifier.
        /// </summary>
        private ListRow RowPrefab => IsStandardMode ? Prefabs.ListRowStandardPrefab : Prefabs.ListRowSelectionPrefab;
        /// <summary>
        /// Pooled models are built with the settings type captured at construction and are cleared
        /// when returned, so a model taken from the pool starts without attributes, subscribers or
        /// selection listeners.
        /// </summary>
        private readonly Pool<RowModel> _rowModelPool;
        private readonly List<RowModel> _items;
        public Action OnSelectionChanged;
        /// <summary>
        /// Kept by HandleSelectionChange, SelectAll, SetSelection and ClearSelection. It can hold
        /// objects that currently have no row, and GetRow uses it to restore the checked state when
        /// rows are rebuilt.
        /// </summary>
        public readonly List<IMapObjectIdentifier> SelectedMapObjects = new();
        /// <summary>
        /// Snapshot of the grid group keys taken at the start of each Refresh. Counters and sticky
        /// header index lookups use it.
        /// </summary>
        private DataType[] _dataTypes;
        private readonly GridModel _gridModel;
        private static MapObjectListSettingsPopup SettingsPopup => UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<MapObjectListSettingsPopup>();
        public int ListItemCount => _items.Count;
        /// <summary>
        /// Counts every filtered object plus one per data type header, whether drawers are open or
        /// not; e.g. 10 matching objects across 3 types gives 13.
        /// </summary>
        public int FullListItemCount => _allMapObjects.Count(MatchesFilters) + _gridModel.DataTypeSettings.Count;
        private readonly Dictionary<DataType, AttributesBatch> _attributesBatch = new();
        public readonly Dictionary<DataType, HeaderUi> SectionHeaders = new();
        private bool IsStandardMode => _settings.Type == MapObjectList.Type.Standard;
        private readonly MapObjectList.Settings _settings;
        /// <summary>
        /// Both the settings switch and the local toggle must be true.
        /// </summary>
        private bool AttributeViewVisible => _settings.UseAttributesView && _attributesViewVisible;
        private bool _attributesViewVisible = true;
        private readonly List<ListRow> _rowUi = new();
        public Action<DataType, int> OnColumnDragged;
        public Action OnRefreshed;
        private bool _usesAllMapObjects;
        /// <summary>
        /// Per-type tallies that RefreshCounters resets, fills and then copies into the grid group
        /// watchables.
        /// </summary>
        private readonly Dictionary<DataType, int> _allCountCache = new();
        private readonly Dictionary<DataType, int> _activeCountCache = new();
        private readonly Dictionary<DataType, int> _deActiveByLayerCountCache = new();
        private readonly Dictionary<DataType, int> _deActiveByFilterCountCache = new();
        private readonly Dictionary<DataType, int> _deActiveBySecOverrideCountCache = new();
        private readonly Dictionary<DataType, int> _deActiveByCusOverrideCountCache = new();
        private readonly List<RowModel> _rowModelsCache = new();
        private readonly List<HeaderUi> _topStackedHeadersCache = new();
        private readonly List<HeaderUi> _bottomStackedHeadersCache = new();

        public ListController(WatchableList<IMapObjectIdentifier> allMapObjects, MapObjectList mapObjectList, TableView tableView, Func<IMapObjectIdentifier, bool> filter, TMPro.TMP_InputField searchField, Button clearSearchButton, GridModel gridModel, MapObjectList.Settings settings, RectTransform stickyHeaderParent) {
            // Reference comparison: true only when the caller passed the content manager's own
            // list instance.
            _usesAllMapObjects = allMapObjects == Singleton<ContentManager>.Instance.AllLoadedMapObjects;
            _allMapObjects = allMapObjects;
            _mapObjectList = mapObjectList;
            _tableView = tableView;
            _tableViewScrollRect = _tableView.GetComponent<ScrollRect>();
            _scrollRectTr = _tableViewScrollRect.RectTr();
            _filter = filter;
            _inputFilter = MatchesInput;
            _searchField = searchField;
            _clearSearchButton = clearSearchButton;
            tableView.dataSource = this;
            _gridModel = gridModel;
            _stickyHeaderParent = stickyHeaderParent;
            // Scrolling only raises a flag; the header repositioning happens later in LateUpdate.
            _tableViewScrollRect.onValueChanged.AddListener((_) => DirtyStickyHeaderPositions());
            _rowModelPool = new Pool<RowModel>(() => new RowModel(settings.Type), _ => { }, i => i.Clear());
            _items = new List<RowModel>();
            // Must be assigned before SyncDataTypes, because its add callback and Refresh both
            // read the settings.
            _settings = settings;
            SyncDataTypes();
            // Any change to the loaded data types re-runs the full sync and then a Refresh.
            Singleton<ContentManager>.Instance.OnLoadedDataTypesUpdated += SyncDataTypes;
            Singleton<ContentManager>.Instance.OnAnyDataTypeContentHasMapObjectsChanged += SyncDataTypes;
            // After the table re-lays its visible rows, the choice of which headers stack or
            // follow has to be recomputed.
            tableView.OnVisibleRowsRefreshed += DirtyStickyHeaders;
        }

        /// <summary>
        /// Scrollbar spacing is zeroed, then the style is applied to every header and to every row
        /// cell created so far.
        /// </summary>
        public void SetTheme(IUiStyle style) {
            if (_tableViewScrollRect != null) {
                _tableViewScrollRect.horizontalScrollbarSpacing = 0;
                _tableViewScrollRect.verticalScrollbarSpacing = 0;
            }
            foreach (var h in SectionHeaders.Values) 
                h.Ui.SetTheme(style);
            foreach (var r in _rowUi) 
                r.SetTheme(style);
        }

        /// <summary>
        /// An object passes when the optional external filter is absent or accepts it, and it also
        /// matches the search text.
        /// </summary>
        private bool MatchesFilters(IMapObjectIdentifier mapObject) =>
            (_filter == null || _filter.Invoke(mapObject)) &&
            _inputFilter.Invoke(mapObject);

        /// <summary>
        /// Ignored when the settings disable the attributes view; otherwise the whole list is
        /// rebuilt.
        /// </summary>
        private void SetAttributeViewVisible(bool visible) {
            if (!_settings.UseAttributesView) return;
            _attributesViewVisible = visible;
            Refresh();
        }

        /// <summary>
        /// Tallies use the source list and only the external filter, not the search text. Objects
        /// whose type has no counter entry are skipped. Each count is then pushed into the matching
        /// grid group watchable.
        /// </summary>
        private void RefreshCounters() {
            foreach (var dataType in _dataTypes) {
                _allCountCache[dataType] = 0;
                _activeCountCache[dataType] = 0;
                _deActiveByLayerCountCache[dataType] = 0;
                _deActiveByFilterCountCache[dataType] = 0;
                _deActiveBySecOverrideCountCache[dataType] = 0;
                _deActiveByCusOverrideCountCache[dataType] = 0;
            }
            foreach (var mapObjectIdentifier in _allMapObjects) {
                if (_allCountCache.ContainsKey(mapObjectIdentifier.DataType)) {
                    _allCountCache[mapObjectIdentifier.DataType]++;

                    if (_filter == null || _filter.Invoke(mapObjectIdentifier)) {
                        _activeCountCache[mapObjectIdentifier.DataType]++;

                        DeActiveObjectCounter(mapObjectIdentifier);
                    }
                    else DeActiveObjectCounter(mapObjectIdentifier);
                }
            }
            foreach (var dataType in _dataTypes) {
                var group = _gridModel.DataTypeSettings[dataType];
                group.TotalCount.Value = _allCountCache[dataType];
                group.FilteredCount.Value = _activeCountCache[dataType];
                group.IsDeActiveByFiltersCount.Value = _deActiveByFilterCountCache[dataType];
                group.IsDeActiveByLayerCount.Value = _deActiveByLayerCountCache[dataType];
                group.IsDeActiveBySecondaryOverride.Value = _deActiveBySecOverrideCountCache[dataType];
                group.IsDeActiveByCustomOverrideCount.Value = _deActiveByCusOverrideCountCache[dataType];
            }
        }

        /// <summary>
        /// Only concrete MapObject instances are counted, and the first matching branch wins. For
        /// example, an object with no override that is inactive by both layer and filters is
        /// counted under layer only.
        /// </summary>
        void DeActiveObjectCounter(IMapObjectIdentifier mapObjectId) {
            if (mapObjectId is not MapObjects.MapObject mapObject) return;
            if (!mapObject.IsActiveByLayer && mapObject.GetOverrideState == MapObjects.MapObject.OverrideStateType.None)
                _deActiveByLayerCountCache[mapObject.DataType]++;
            else if (!mapObject.IsActiveByFilters && mapObject.GetOverrideState == MapObjects.MapObject.OverrideStateType.None)
                _deActiveByFilterCountCache[mapObject.DataType]++;
            else if (!mapObject.IsActive && mapObject.GetOverrideState == MapObjects.MapObject.OverrideStateType.Secondary)
                _deActiveBySecOverrideCountCache[mapObject.DataType]++;
            else if (!mapObject.IsActive && mapObject.GetOverrideState == MapObjects.MapObject.OverrideStateType.Custom)
                _deActiveByCusOverrideCountCache[mapObject.DataType]++;
        }

        /// <summary>
        /// Public way to re-run the sync, which also refreshes the list.
        /// </summary>
        public void RefreshDataTypeSettings() {
            SyncDataTypes();
        }

        /// <summary>
        /// Only swaps the list reference; rows and counters stay as they are until
        /// RefreshDataTypeSettings or Refresh runs.
        /// </summary>
        public void SetMapObjectSource(WatchableList<IMapObjectIdentifier> newMapObjects) {
            _allMapObjects = newMapObjects;
        }

        private void SyncDataTypes() {
            // The distinct data types in the current source are the target set. The first callback
            // builds state for a newly seen type, and the second tears down state for a type that
            // has gone.
            _allMapObjects.Select((m) => m.DataType).Distinct()
                .ToArray()
                .SyncCollection(_dataTypes,
                (dataType) => {
                    // The drawer starts open or closed per the settings, and every open/close
                    // toggle rebuilds the list.
                    var group = new GridModel.Group(dataType, _settings.StartDrawersOpen);
                    _gridModel.DataTypeSettings.Add(dataType, group);
                    _attributesBatch.Add(dataType, new AttributesBatch(dataType));
                    group.IsOpen.OnValueChanged += Refresh;
                    _allCountCache.Add(dataType, 0);
                    _activeCountCache.Add(dataType, 0);

                    if (!_settings.HideDrawerHeaders) {
                        // The header is created under the sticky parent rather than inside the
                        // scrolled content, so it can be pinned independently of scrolling.
                        var headerUi = Object.Instantiate(HeaderRowPrefab, _stickyHeaderParent).Init(dataType, _gridModel, _stickyHeaderParent);
                        SectionHeaders.Add(dataType, new HeaderUi(dataType, headerUi));
                        
                        // Opening the header's options shows the settings popup bound to this
                        // type's group.
                        SettingsPopup.AddTrigger(headerUi.OptionsTrigger, () => { SettingsPopup.SetSettings(group);});
                        headerUi.OnSortRows += SortSection;
                        headerUi.OnColumnRearranged += (col, newOrderIndex) => {
                            RearrangeColumns(dataType, col, newOrderIndex);
                        };
                        headerUi.OnColumnDragged += (dt, index) => {
                            OnColumnDragged?.Invoke(dt, index);
                        };
                    }
                }, (dataType) => {
                    // Types shown without headers have no entry here. When there is one, its
                    // HasMapObjects handler is detached if the content can still be found, and the
                    // header object is destroyed.
                    if (SectionHeaders.Remove(dataType, out var ui)) {
                        if(Singleton<ContentManager>.Instance.TryGetDataTypeContent(dataType, out DataTypeContent dtContent)) 
                            dtContent.HasMapObjects.OnChanged -= ui.Ui.gameObject.SetActive;
                        Object.Destroy(ui.Ui.gameObject);
                    }
                    _gridModel.DataTypeSettings.Remove(dataType);
                    _attributesBatch.Remove(dataType);
                    _allCountCache.Remove(dataType);
                    _activeCountCache.Remove(dataType);
                });
            // Entries are re-added in name order. Given Dictionary's insertion-order enumeration
            // after Clear, headers, sections and _dataTypes then come out alphabetically.
            SortAlphabeticallyByKey(_gridModel.DataTypeSettings);
            SortAlphabeticallyByKey(_attributesBatch);
            SortAlphabeticallyByKey(_allCountCache);
            SortAlphabeticallyByKey(_activeCountCache);
            SortAlphabeticallyByKey(SectionHeaders);
            Refresh();
        }

        /// <summary>
        /// Every current model goes back to the pool and every attribute queue is emptied first,
        /// because queued models are about to be reused for other rows.
        /// </summary>
        public void Refresh() {
            _dataTypes = _gridModel.DataTypeSettings.Keys.ToArray();
            for (int i = 0; i < _items.Count; i++) {
                RowModel item = _items[i];
                _rowModelPool.Return(item);
            }
            _items.Clear();
            foreach (var batch in _attributesBatch.Values) 
                batch.Clear();
            // With an empty source, no header or row models are built, but the counters and the
            // table reload still run.
            if (_allMapObjects.HasAny()) {
                foreach (var dataType in _dataTypes) {
                    // A section counts as empty only when HideEmptyDataTypes is set and no object
                    // of this type exists in the source, whatever the filters. Its header is
                    // hidden and its rows are skipped.
                    bool empty = _settings.HideEmptyDataTypes &&
                                 _allMapObjects.FirstOrDefault(m => m.DataType == dataType) == null;
                    if (SectionHeaders.TryGetValue(dataType, out var header))
                        header.Ui.gameObject.SetActive(!empty);
                    if(empty) continue;
                    var group = _gridModel.DataTypeSettings[dataType];
                    var hasAttributes = group.HasAttributes;
                    // The header model gets the attribute names as both keys and values, so header
                    // cells show the column titles.
                    if(!_settings.HideDrawerHeaders) {
                        var headerItem = _rowModelPool.Get().InitHeader(dataType);
                        if (hasAttributes) 
                            headerItem.SetAttributes(group.AttributeNames, group.AttributeNames);
                        _items.Add(headerItem);
                    }
                    // A closed drawer contributes only its header row.
                    if (_gridModel.DataTypeSettings[dataType].IsOpen) {
                        _rowModelsCache.Clear();
                        var dataTypeRowCount = 0;
                        for (int i = 0; i < _allMapObjects.Count; i++) {
                            var mapObject = _allMapObjects[i];
                            if (mapObject.DataType != dataType || !MatchesFilters(mapObject)) continue;
                            // Exactly one of these two lines runs per object, either inserting in
                            // alphabetical order or appending, and dataTypeRowCount tracks how
                            // many models were collected.
                            if(_settings.SortAlphabetically) _rowModelsCache.AddAlphabetically(GetRow(mapObject));
                            if(!_settings.SortAlphabetically) _rowModelsCache.Add(GetRow(mapObject));
                            dataTypeRowCount++;
                        }
                        _items.AddRange(_rowModelsCache.ToArray(dataTypeRowCount));
                    }
                }
            }
            // Recount first, then reload the table; the reload asks for the row count and the
            // cells. Both sticky header flags are raised so the next LateUpdate re-pins the
            // headers.
            RefreshCounters();
            _tableView.RequestDataReload();
            DirtyStickyHeaders();
            DirtyStickyHeaderPositions();
            return;
            
            // In selection modes, old listeners are removed and the handler is attached only after
            // InitRow sets the initial checked state, so that restoring the state does not call
            // HandleSelectionChange.
            RowModel GetRow(IMapObjectIdentifier mapObject) {
                var n = _rowModelPool.Get();
                if(!IsStandardMode) n.IsSelected.RemoveAllListeners();
                n.InitRow(mapObject, SelectedMapObjects.Contains(mapObject));
                if(!IsStandardMode) n.IsSelected.OnChanged += (isSelected) => HandleSelectionChange(mapObject, isSelected);
                return n;
            }
        }

        /// <summary>
        /// Each call handles queued attribute rows, any pending sticky header recompute passes, and
        /// a pending follow-position update.
        /// </summary>
        public void LateUpdate() {
            if (_attributesBatch.Values.Any(b => b.HasBatch)) LoadAttributes();
            
            // DirtyStickyHeaders sets the counter to 2, so the recompute runs on two consecutive
            // calls and the second pass sees the positions produced by the first.
            if (_stickyHeadersDirty > 0) 
                RefreshStickyHeaders();
            if (_headersPositionDirty)
                RefreshFollowHeaders();
        }

        private bool _headersPositionDirty;
        void DirtyStickyHeaderPositions() => _headersPositionDirty = true;
        
        /// <summary>
        /// Only headers in Follow alignment move. With drawer headers hidden the flag stays set,
        /// and this returns at once on every call.
        /// </summary>
        void RefreshFollowHeaders() {
            if (_settings.HideDrawerHeaders) return;
            _headersPositionDirty = false;
            foreach(var h in SectionHeaders.Values.Where((h) => h.Alignment == StickyAlignment.Follow)) 
                h.RefreshFollowPosition();
        }
        
        /// <summary>
        /// Height taken by stacked headers; e.g. 3 top-stacked headers reserve 60 units.
        /// </summary>
        float TopStickySpace => _topStackedHeadersCache.Count * ROW_HEIGHT;
        float BottomStickySpace => _bottomStackedHeadersCache.Count * ROW_HEIGHT;
        
        /// <summary>
        /// Pairs a data type with its sticky header UI and with the table cell currently showing
        /// that type's header row.
        /// </summary>
        public class HeaderUi {
            public readonly DataType DataType;
            public readonly ListHeaderRow Ui;
            internal ListRow FollowRow = null;
            private StickyAlignment _alignment = StickyAlignment.Follow;
            /// <summary>
            /// Re-anchoring happens only when the alignment changes. Top and Bottom anchor to the
            /// parent edges and Follow resets the anchors. The pivot goes to the top-left corner,
            /// and sizeDelta (0, ROW_HEIGHT) leaves the width to the anchors.
            /// </summary>
            internal StickyAlignment Alignment {
                get => _alignment;
                set {
                    if (_alignment == value) return;
                    _alignment = value;
                    switch (value) {
                        case StickyAlignment.Top: Ui.RectTr.SetAnchorAlignment(Dorvorio.Core.Utils.Alignment.Top); break;
                        case StickyAlignment.Follow: Ui.RectTr.SetAnchorAlignment(); break;
                        case StickyAlignment.Bottom: Ui.RectTr.SetAnchorAlignment(Dorvorio.Core.Utils.Alignment.Bottom); break;
                        default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
                    }
                    Ui.RectTr.pivot = Vector2.up;
                    Ui.RectTr.sizeDelta = Vector2.up * ROW_HEIGHT;
                }
            }

            public HeaderUi(DataType dataType, ListHeaderRow ui) {
                DataType = dataType;
                Ui = ui;
            }
            
            /// <summary>
            /// Puts the header's world y on the top edge of its follow cell, then zeroes both
            /// horizontal offsets. It does nothing outside Follow alignment or while no cell is
            /// linked.
            /// </summary>
            internal void RefreshFollowPosition() {
                if (Alignment != StickyAlignment.Follow || FollowRow == null) return;
                var yPos = FollowRow.RectTr.GetRectBounds().Top;
                Ui.RectTr.position = new Vector3(0, yPos, 0);
                Ui.RectTr.SetOffsetMinX(0);
                Ui.RectTr.SetOffsetMaxX(0);
            }
        }

        /// <summary>
        /// One model type serves both kinds of row; a model is a header exactly when MapObject is
        /// null. IsSelected exists only in selection modes and is null in Standard mode, which is
        /// why callers check the mode before touching it.
        /// </summary>
        public class RowModel: IComparer<RowModel>, IComparable<RowModel> {
            public DataType DataType { get; set; }
            public IMapObjectIdentifier MapObject { get; set; }
            public bool IsHeader => MapObject == null;
            public int OrderIndex { get; set; }
            private bool SelectionMode;
            public readonly BoolWatchable IsSelected;
            /// <summary>
            /// Attribute values keyed by attribute name. Subscribers registered before values
            /// arrive wait in _attributesSubscribers.
            /// </summary>
            public readonly Dictionary<string, string> Attributes = new();
            private readonly List<Action<Dictionary<string, string>>> _attributesSubscribers = new();
            public bool HasAssignedAttributes => Attributes.HasAny();

            public RowModel(MapObjectList.Type type) {
                SelectionMode = type != MapObjectList.Type.Standard;
                if (SelectionMode)
                    IsSelected = new BoolWatchable(false);
            }
            public RowModel InitHeader(DataType dataType) {
                MapObject = null;
                DataType = dataType;
                if (SelectionMode) IsSelected.Value = false;
                return this;
            }

            public RowModel InitRow(IMapObjectIdentifier mapObject, bool isSelected) {
                MapObject = mapObject;
                DataType = mapObject.DataType;
                if (SelectionMode) IsSelected.Value = isSelected;
                return this;
            }

            /// <summary>
            /// Runs the action immediately if values are already set. Otherwise it is stored and
            /// then called on every later SetAttributes until Clear removes it.
            /// </summary>
            public void CallOnAttributesAssigned(Action<Dictionary<string, string>> action) {
                if (HasAssignedAttributes) action.Invoke(Attributes);
                else _attributesSubscribers.Add(action);
            }

            /// <summary>
            /// values must be at least as long as attributes, or the indexer throws. A repeated
            /// name overwrites its earlier value, and all subscribers are then notified with the
            /// full dictionary.
            /// </summary>
            public RowModel SetAttributes(string[] attributes, string[] values) {
                for (var i = 0; i < attributes.Length; i++) {
                    var a = attributes[i];
                    var v = values[i];
                    if (Attributes.ContainsKey(a)) Attributes[a] = v;
                    else Attributes.Add(a, v);
                }
                foreach (var subscriber in _attributesSubscribers) 
                    subscriber.Invoke(Attributes);
                return this;
            }

            /// <summary>
            /// Resets the model for reuse from the pool, including DataType back to 0 and removal
            /// of any selection listeners.
            /// </summary>
            public void Clear() {
                Attributes.Clear();
                _attributesSubscribers.Clear();
                DataType = 0;
                MapObject = null;
                IsSelected?.RemoveAllListeners();
            }

            /// <summary>
            /// A header compares equal to anything, so ordering is decided only between two object
            /// rows, by the map objects' own CompareTo.
            /// </summary>
            public int Compare(RowModel x, RowModel y) {
                if (x.IsHeader || y.IsHeader) return 0;
                return x.MapObject.CompareTo(y.MapObject);
            }

            public int CompareTo(RowModel other) {
                return Compare(this, other);
            }
        }

        /// <summary>
        /// FIFO of row models waiting for attribute values. GetCellForRowInTableView fills it and
        /// Refresh empties it.
        /// </summary>
        public class AttributesBatch {
            public readonly DataType DataType;
            public bool HasBatch => Batch.HasAny();
            public readonly Queue<RowModel> Batch = new();
            public AttributesBatch(DataType dataType) {
                DataType = dataType;
            }
            public void Clear() => Batch.Clear();
        }
        
        private void LoadAttributes() {
            // While the attributes view is hidden nothing is dequeued, so queued rows wait until
            // it is shown or Refresh clears them.
            if (!AttributeViewVisible) return;
            foreach (var batch in _attributesBatch.Values) {
                if (!batch.HasBatch) continue;
                var attributes = new string[0];
                while (batch.HasBatch && attributes != null && attributes.Any()) {
                    batch.Batch.Dequeue();
                }
            }
        }

        /// <summary>
        /// Orders by each key's ToString and rebuilds the dictionary in that order; e.g. keys
        /// inserted as B then A are re-added as A then B.
        /// </summary>
        internal static void SortAlphabeticallyByKey<TValue>(Dictionary<DataType, TValue> dictionary) {
            var sorted = dictionary.OrderBy(p => p.Key.ToString()).ToArray();
            dictionary.Clear();
            foreach (var pair in sorted)
                dictionary.Add(pair.Key, pair.Value);
        }
        
        /// <summary>
        /// An empty report gives an array of nulls with one slot per attribute. Otherwise Single()
        /// throws unless the report holds exactly one record. Missing attributes become "No data";
        /// e.g. attributes [x, y] with only x = 1 in the record give ["1", "No data"].
        /// </summary>
        internal static string[] ToAttributesValues(IReport report, string[] attributes) {
            if (!report.Any()) return new string[attributes.Length];
            var values = new List<string>();
            IDictionary<string, string> fetchedAttributes = report.Single();
            foreach (var attribute in attributes) {
                if (!fetchedAttributes.TryGetValue(attribute, out var value))
                    value = "No data";
                values.Add(value);
            }
            return values.ToArray();
        }
        
        // Settings
        private void SortSection(DataType dataType, GridModel.Group.Column column) {
            var attribute = column.Attribute;
            var asc = _gridModel.DataTypeSettings[dataType].SortedByAttribute.Item1 != attribute;
        }
        
        /// <summary>
        /// Works on the columns in their current order: the moved column is taken out, then
        /// reinserted at the clamped index.
        /// </summary>
        private void RearrangeColumns(DataType dataType, GridModel.Group.Column movedColumn, int newOrderIndex) {
            var settings = _gridModel.DataTypeSettings[dataType];
            var columns = settings.ColumnsSorted.ToList();
            columns.Remove(movedColumn);
            // The upper bound is the number of remaining columns, so the moved column can also go
            // last.
            var safeIndex = Mathf.Clamp(newOrderIndex, 0, columns.Count);
            columns.Insert(safeIndex, movedColumn);
            // Renumbers every column 0..n-1; e.g. moving A of A,B,C,D to index 3 gives B,C,D,A
            // with order indexes 0 to 3.
            for (var i = 0; i < columns.Count; i++) {
                var orderIndex = i;
                columns[i].OrderIndex = orderIndex;
            }
            // Marks the group's columns changed so its consumers can pick up the new order.
            settings.SetColumnsDirty();
        }
        
        /// <summary>
        /// Set while this class changes IsSelected values itself; the selection callbacks those
        /// changes cause return immediately.
        /// </summary>
        bool _selectionHandlingInProgress;
        private void HandleSelectionChange(IMapObjectIdentifier mapObject, bool isSelected) {
            if (_selectionHandlingInProgress) return;
            // In single selection, choosing an object first unchecks every other row under the
            // guard and empties the list; the chosen object is then added back below.
            if (_settings.Type == MapObjectList.Type.SingleSelection && mapObject != null && isSelected) {
                _selectionHandlingInProgress = true;
                ClearSelection(mapObject);
                SelectedMapObjects.Clear();
                _selectionHandlingInProgress = false;
            }
            // Adds without duplicates on select and removes on deselect, then notifies listeners.
            if(isSelected && !SelectedMapObjects.Contains(mapObject)) SelectedMapObjects.Add(mapObject);
            if(!isSelected) SelectedMapObjects.Remove(mapObject);
            OnSelectionChanged?.Invoke();
        }

        /// <summary>
        /// Covers only rows currently in _items, so objects in closed drawers or hidden by filters
        /// stay unselected. OnSelectionChanged is not raised here.
        /// </summary>
        public void SelectAll() {
            if(IsStandardMode) return;
            _selectionHandlingInProgress = true;
            SelectedMapObjects.Clear();
            foreach(var item in _items) {
                if (item.IsHeader) continue;
                item.IsSelected.Value = true;
                SelectedMapObjects.Add(item.MapObject);
            }
            _selectionHandlingInProgress = false;
        }
        
        /// <summary>
        /// The input is enumerated once. Objects that have no row are still stored, so GetRow shows
        /// them as checked when their rows appear.
        /// </summary>
        public void SetSelection(IEnumerable<IMapObjectIdentifier> mapObjects) {
            if(IsStandardMode) return;
            _selectionHandlingInProgress = true;
            var objectsArray = mapObjects as IMapObjectIdentifier[] ?? mapObjects.ToArray();
            foreach(var item in _items) {
                if (item.IsHeader) continue;
                item.IsSelected.Value = objectsArray.Contains(item.MapObject);
            }
            SelectedMapObjects.Clear();
            SelectedMapObjects.AddRange(objectsArray);
            _selectionHandlingInProgress = false;
        }

        /// <summary>
        /// Matches by ContentId rather than by reference. The optional exception keeps its row
        /// checked and stays in the list.
        /// </summary>
        public void ClearSelection(IMapObjectIdentifier exception = null) {
            if(IsStandardMode) return;
            foreach (RowModel item in _items) {
                if (item.MapObject == null) continue;
                if (exception != null && exception.ContentId == item.MapObject.ContentId) continue;
                item.IsSelected.Value = false;
                SelectedMapObjects.RemoveAll((x) => x.ContentId == item.MapObject.ContentId);
            }
        }
        
        /// <summary>
        /// Also drops selected objects that have no row, which ClearSelection alone would leave in
        /// the list.
        /// </summary>
        public void ClearAllSelection() {
            ClearSelection();
            SelectedMapObjects.Clear();
        }
        /// <summary>
        /// Detaches this controller's handlers from the source list and the content manager, so
        /// their events stop rebuilding it.
        /// </summary>
        public void Dispose() {
            _allMapObjects.OnValueChanged -= Refresh;
            Singleton<ContentManager>.Instance.ActiveMapObjectCount.OnValueChanged -= Refresh;
            Singleton<ContentManager>.Instance.OnLoadedDataSourcesUpdated -= SyncDataTypes;
            Singleton<ContentManager>.Instance.OnLoadedDataTypesUpdated -= SyncDataTypes;
            Singleton<ContentManager>.Instance.OnAnyDataTypeContentHasMapObjectsChanged -= SyncDataTypes;
        }

        /// <summary>
        /// The table asks for this on every reload, so OnRefreshed fires once per reload.
        /// </summary>
        public int GetNumberOfRowsForTableView(TableView tableView) {
            OnRefreshed?.Invoke();
            return _items.Count;
        }
        
        /// <summary>
        /// Every table row, and the sticky stacking arithmetic, use this single fixed height.
        /// </summary>
        const float ROW_HEIGHT = 20f;
        public float GetHeightForRowInTableView (TableView tableView, int row) => ROW_HEIGHT;
        
        /// <summary>
        /// Reuses a pooled cell when one is available. New cells are recorded in _rowUi so that
        /// SetTheme can reach them later.
        /// </summary>
        public TableViewCell GetCellForRowInTableView(TableView tableView, int rowIndex) {
            var cell = (tableView.GetReusableCell(RowPrefab.reuseIdentifier) as ListRow);
            if (cell == null) {
                cell = Object.Instantiate(RowPrefab).InitBase(_gridModel);
                cell.name = "MapObjectCell";
                _rowUi.Add(cell);
            }
            cell.gameObject.SetActive(true);
            var item = _items[rowIndex];

            // For a header row, the cell becomes the follow target of that type's sticky header.
            // The OnRowInit callback drops the link and marks the headers dirty when the cell
            // invokes it.
            if (item.IsHeader) {
                cell.InitDataType(item.DataType);
                SectionHeaders.TryGetValue(item.DataType, out var header);
                if(header != null) header.Ui.SetFollowRow(cell);
                if(header != null) header.FollowRow = cell;
                cell.OnRowInit = () => {
                    if (header != null) header.FollowRow = null;
                    DirtyStickyHeaders();
                };
            } else {
                cell.Init(item);
                // Object rows are queued for attribute loading only when the view allows
                // attributes and their type has attributes.
                if (_settings.UseAttributesView && _gridModel.DataTypeSettings[cell.DataType].HasAttributes) 
                    _attributesBatch[cell.DataType].Batch.Enqueue(item);
            }
            return cell;
        }

        /// <summary>
        /// Unity's bool conversion treats an unassigned or destroyed field as false, and then every
        /// object matches.
        /// </summary>
        private bool MatchesInput(IMapObjectIdentifier mapObject) => 
            !_searchField || MapObjectList.MatchesText(mapObject, _searchField.text);
        /// <summary>
        /// Two pending passes; see LateUpdate.
        /// </summary>
        private void DirtyStickyHeaders() {
            _stickyHeadersDirty = 2;
        }

        private void RefreshStickyHeaders() {
            // The counter is decremented before the early returns, so the pending passes still
            // count down.
            _stickyHeadersDirty--;
            if (_settings.HideDrawerHeaders || !_items.HasAny()) 
                return;
            _topStackedHeadersCache.Clear();
            _bottomStackedHeadersCache.Clear();
            var range = _tableView.visibleRowRange;
            var from = range.from;
            // Index of the last visible row: from + count - 1, or from itself when nothing is
            // visible; e.g. from 5 and count 10 give 14.
            var to = from + range.count + (range.count > 0? -1:0);
            var topDataTypeIndex = 0;
            var bottomDataTypeIndex = 0;
            // If the visible range points outside the rebuilt _items, the lookup throws; the
            // passes are re-armed and this call gives up.
            try {
                topDataTypeIndex = _dataTypes.IndexOf(_items[from].DataType);
                bottomDataTypeIndex = _dataTypes.IndexOf(_items[to].DataType);
            } catch (Exception e) {
                DirtyStickyHeaders();
                return;
            }
            // Sections at or above the first visible row's section stack on top, sections after
            // the last visible row's section stack at the bottom, and the rest follow their rows.
            // For example, with types A, B, C, D and rows of B through C visible, A and B go to
            // the top, C follows and D goes to the bottom.
            for (var i = 0; i < _dataTypes.Length; i++) {
                var dataType = _dataTypes[i];
                var header = SectionHeaders[dataType];
                // Headers hidden for empty sections take no part in stacking.
                if(!header.Ui.gameObject.activeSelf) continue;
                if (i <= topDataTypeIndex) 
                    StickHeader(header, StickyAlignment.Top);
                else if (i > bottomDataTypeIndex) 
                    StickHeader(header, StickyAlignment.Bottom);
                else StickHeader(header, StickyAlignment.Follow);
            }

            void StickHeader(HeaderUi header, StickyAlignment alignment) {
                switch (alignment) {
                    case StickyAlignment.Top:
                        header.Alignment = StickyAlignment.Top;
                        _topStackedHeadersCache.Add(header);
                        break;
                    case StickyAlignment.Follow:
                        header.Alignment = StickyAlignment.Follow;
                        header.RefreshFollowPosition();
                        break;
                    case StickyAlignment.Bottom:
                        header.Alignment = StickyAlignment.Bottom;
                        _bottomStackedHeadersCache.Add(header);
                        break;
                    default: throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
                }
            }
            
            // Runs only when every header fits in the parent. Each pass moves Follow headers that
            // overlap a stack onto that stack, and passes repeat until one moves nothing. Each
            // move takes a header out of Follow, so the passes are bounded by the header count.
            var topSpaceIsEnough = SectionHeaders.Count * ROW_HEIGHT <= _stickyHeaderParent.rect.height;
            while (topSpaceIsEnough) {
                topSpaceIsEnough = false;
                
                foreach(var sectionHeader in SectionHeaders.Where(p => p.Value.Alignment == StickyAlignment.Follow)) {
                    var headerRt = sectionHeader.Value.Ui.RectTr;
                    var header = sectionHeader.Value;
                    header.RefreshFollowPosition();
                    // With 2 headers stacked on top, TopStickySpace is 40, so a follow header at y
                    // = -30 overlaps them and joins the top stack.
                    if (headerRt.anchoredPosition.y > -TopStickySpace) {
                        StickHeader(header, StickyAlignment.Top);
                        topSpaceIsEnough = true;
                    } else if (headerRt.anchoredPosition.y < -(_stickyHeaderParent.rect.height - BottomStickySpace - ROW_HEIGHT)) {
                        StickHeader(header, StickyAlignment.Bottom);
                        topSpaceIsEnough = true;
                    }
                }
            }
            
            // Reposition local headers
            var topPositioner = 0f;
            // The top stack is laid out downward from 0 in _dataTypes order. The bottom stack uses
            // reverse order, starting one row up because the pivot is the header's top edge, so
            // the last type sits lowest.
            var bottomPositioner = ROW_HEIGHT;
            foreach (var dataType in _dataTypes) {
                var header = _topStackedHeadersCache.FirstOrDefault(h => h.DataType == dataType);
                if (header == null) continue;
                header.Ui.RectTr.anchoredPosition = Vector2.down * topPositioner;
                topPositioner += ROW_HEIGHT;
            }
            
            foreach (var dataType in _dataTypes.Reverse()) {
                var header = _bottomStackedHeadersCache.FirstOrDefault(h => h.DataType == dataType);
                if (header == null) continue;
                header.Ui.RectTr.anchoredPosition = Vector2.up * bottomPositioner;
                bottomPositioner += ROW_HEIGHT;
            }

            // Extend content the match sticky header size
            var viewportHeight = _scrollRectTr.Height();
            // The content is made at least as tall as the viewport and is never shrunk below its
            // current height.
            _tableViewScrollRect.content.sizeDelta = Vector2.up * Mathf.Max(viewportHeight, _tableViewScrollRect.content.sizeDelta.y);
            // Positions changed here, so follow headers are re-aligned on the next call.
            DirtyStickyHeaderPositions();
        }

        /// <summary>
        /// Number of pending sticky header recompute passes; LateUpdate runs one per call while
        /// this is above zero.
        /// </summary>
        private int _stickyHeadersDirty;
    }
}
