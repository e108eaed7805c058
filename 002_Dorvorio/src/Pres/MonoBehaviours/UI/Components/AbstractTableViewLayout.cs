/*
 * Shows a list of items in a Tacticsoft TableView, which builds cells only for visible rows, with
 * an optional text search over them. A subclass passes items to SetLayout, which stores them in
 * Data and then runs a search. Each search refills the filtered list, which the nested DataSource
 * holds by reference, and asks the table view to reload. The DataSource creates or reuses row UIs
 * from the prefab, binds each one to its item and calls the two protected hooks. The first
 * SetLayout call wires the search listeners and installs the DataSource, so the table view has no
 * data before then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public abstract class AbstractTableViewLayout<TItem, TItemUi> : MonoBehaviour where TItemUi : TableViewRow<TItem>
    {
        private RectTransform _rectTr = default!;
        private ScrollRect _scrollRect = default!;
        private RectTransform _scrollRectTr = default!;
        private VerticalLayoutGroup _layout = default!;
        
        [SerializeField] private TableView _tableView = default!;
        [SerializeField] private TItemUi _itemPrefab = default!;

        [Header("Search components (optional)")]
        [SerializeField] private TMP_InputField? _searchField;
        [SerializeField] private Button? _clearSearchButton;

        private DataSource? _dataSource;

        protected readonly List<TItem> Data = new List<TItem>();
        /// <summary>
        /// These are the rows actually shown. The DataSource keeps this same list instance, so it
        /// is only cleared and refilled, never replaced.
        /// </summary>
        private readonly List<TItem> _filteredData = new List<TItem>();
        protected virtual bool ResetSearchOnSetLayout => true;

        /// <summary>
        /// The index is a row of the filtered list, not of Data; after a search, row 0 is the first
        /// matching item.
        /// </summary>
        protected abstract float GetRowHeight(int index);

        public RectTransform RectTr => _rectTr
            ?? (_rectTr = GetComponent<RectTransform>());

        public ScrollRect ScrollRect => _scrollRect
            ?? (_scrollRect = _tableView.GetComponent<ScrollRect>());

        public RectTransform ScrollRectTr => _scrollRectTr
            ?? (_scrollRectTr = _tableView.RectTr());

        public VerticalLayoutGroup Layout => _layout
            ?? (_layout = ScrollRect.content.GetComponent<VerticalLayoutGroup>());

        protected IEnumerable<TItemUi>? CurrentUiItems => _dataSource?.UiItems;

        /// <summary>
        /// Per-instance id under which EnsureLayoutHeight schedules its reset frame.
        /// </summary>
        private readonly Guid _diryGuid = Guid.NewGuid();

        /// <summary>
        /// Counts every item in Data, including those the current search hides.
        /// </summary>
        public int RowCount => Data.Count;

        private void BaseInit()
        {
            // The data source doubles as an init flag, so the search listeners are added only once
            // however often SetLayout runs.
            if (_dataSource != null) return;

            if (_searchField != null)
            {
                _searchField.onValueChanged.AddListener(Search);
                _clearSearchButton?.onClick.AddListener(ClearSearch);
            }

            _dataSource = new DataSource(_filteredData, _itemPrefab, GetRowHeight, OnItemUiInstantiated, OnItemUiInitialized);
            _tableView.dataSource = _dataSource;
        }

        protected void SetLayout(IEnumerable<TItem>? data)
        {
            BaseInit();

            Data.Clear();
            if (data != null) Data.AddRange(data);

            // With the reset off, the current field text is applied to the new data again; without
            // a search field the text is null, which takes the empty-search path and shows
            // everything.
            if (!ResetSearchOnSetLayout)
                Search(_searchField?.text);

            // ClearSearch shows all items and blanks the field.
            if (ResetSearchOnSetLayout) ClearSearch();
        }

        private void SetFilteredLayout(IEnumerable<TItem> filteredData)
        {
            _filteredData.Clear();
            _filteredData.AddRange(filteredData);
            // Asks the table view to rebuild its rows from the DataSource.
            _tableView.RequestDataReload();
            EnsureLayoutHeight();
        }

        public void ClearLayout()
        {
            SetLayout(null);
        }

        public void StyleTableView(IUiStyle style)
        {
            if (_searchField != null)
            {
                _searchField.StyleInputField(style);
                _clearSearchButton?.SetSelectableColors(SelectableStyle.Icon);
            }

            ScrollRect.StyleScrollRect(style);
            ScrollRect.horizontalScrollbarSpacing = 0;
            ScrollRect.verticalScrollbarSpacing = 0;

            // Only rows created so far are themed here.
            if (_dataSource != null)
                foreach (var item in _dataSource?.UiItems)
                    item.SetTheme(style);
        }

        public void ClearSearch()
        {
            Search(string.Empty);
        }

        protected void RefreshSearch()
        {
            if (_searchField == null) return;

            Search(_searchField.text);
        }

        private void Search(string searchText)
        {
            // Null, empty or whitespace-only text counts as no search; for example "  " shows all
            // of Data and hides the clear button.
            var isEmptySearch = searchText.IsNullOrWhitespace();
            _clearSearchButton?.gameObject.SetActive(!isEmptySearch);

            if (isEmptySearch)
            {
                SetFilteredLayout(Data);
                // Setting the text without notification keeps onValueChanged from calling Search
                // again.
                _searchField?.SetTextWithoutNotify(string.Empty);
                OnSearched(string.Empty);
                return;
            }

            // Matching gets the lower-cased text, so "Foo" becomes "foo", while OnSearched still
            // gets the text as typed.
            var lower = searchText.ToLower();

            IEnumerable<TItem> Query()
            {
                // Iterates a copy, so Data can change during matching without breaking the loop;
                // the query itself runs only when AddRange in SetFilteredLayout enumerates it.
                var items = Data.ToArray();

                foreach (var it in items)
                    if (MatchesSearch(it, lower))
                        yield return it;
            }

            SetFilteredLayout(Query());
            OnSearched(searchText);
        }
        

        /// <summary>
        /// Subclasses that offer search must override this; with the default, any non-empty search
        /// throws once the query is enumerated.
        /// </summary>
        protected virtual bool MatchesSearch(TItem tem, string searchText)
        {
            throw new NotImplementedException("MatchesSearch isn't implemented");
        }
        
        protected virtual void OnSearched(string searchText)
        {
        }

        /// <summary>Called once for each newly created row ui, after its InitBase.</summary>
        protected virtual void OnItemUiInstantiated(TItemUi newItemUi)
        {
        }

        /// <summary>Called each time a row ui is bound to an item, after its Init.</summary>
        protected virtual void OnItemUiInitialized(TItemUi itemUi, TItem item)
        {
        }
        
        public void EnsureLayoutHeight()
        {
            // After 0.5 seconds the scroll rect's top-right offset is moved one unit right, then
            // set back to zero on the next frame, so the rect changes size and its layout is
            // recalculated.
            InputHandler.Instance.CallTimer(0.5f, () =>
            {
                ScrollRectTr.offsetMax = Vector2.right;
                InputHandler.Instance.CallNextFrameId(_diryGuid.ToString(), () => ScrollRectTr.offsetMax = Vector2.zero);
            });
        }

        public void UpdateRowHeight(int index)
        {
            // Makes the table view ask GetRowHeight again for this filtered row index.
            _tableView.NotifyCellDimensionsChanged(index);
        }

        protected void ForceRefresh()
        {
            _tableView.RequestDataReload();
        }

        internal class DataSource : ITableViewDataSource
        {
            private readonly TItemUi _prefab;
            private readonly List<TItem> _data;
            private readonly Func<int, float> _getRowHeight;
            private readonly Action<TItemUi>? _onInstantiated;
            private readonly Action<TItemUi, TItem>? _onInitialized;

            /// <summary>
            /// Holds every row UI this source has created. Reused cells are not added again, so the
            /// list grows only when a new cell is instantiated.
            /// </summary>
            public readonly List<TItemUi> UiItems = new List<TItemUi>();

            public DataSource(List<TItem> data, TItemUi prefab, Func<int, float> getRowHeight,
                Action<TItemUi>? onInstantiated = null, Action<TItemUi, TItem>? onInitialized = null)
            {
                _onInstantiated = onInstantiated;
                _onInitialized = onInitialized;
                _prefab = prefab;
                _data = data;
                _getRowHeight = getRowHeight;
            }

            public int GetNumberOfRowsForTableView(TableView tableView)
            {
                return _data.Count;
            }

            public float GetHeightForRowInTableView(TableView tableView, int row)
            {
                return _getRowHeight(row);
            }

            public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
            {
                // A pooled cell with the prefab's reuse identifier is used first; a new one is
                // created only when none is available.
                var reusable = tableView.GetReusableCell(_prefab.reuseIdentifier);
                var item = reusable as TItemUi;

                if (item == null)
                {
                    // New cells are parented to the table view, set up once with InitBase and the
                    // instantiated hook, then tracked in UiItems.
                    item = Instantiate(_prefab, tableView.RectTr());
                    item.InitBase();
                    _onInstantiated?.Invoke(item);
                    UiItems.Add(item);
                }

                if (_data.Count - 1 < row) Debug.LogError($"Can't find row by index: {row}. _data.Count: {_data.Count}");
                
                var data = _data[row];
                // On every binding, new or reused, the cell gets the row's item, the initialized
                // hook runs and the cell is activated.
                item.Init(data);
                _onInitialized?.Invoke(item, data);
                item.gameObject.SetActive(true);
                return item;
            }
        }
    }
}
