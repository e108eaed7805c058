using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Tacticsoft;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layouts.GridTableView
{
    /// <summary>
    /// Items in a grid of equal cells on a Tacticsoft TableView: each table row holds as many cells
    /// as fit across the view. Cells come from a pool and are filled when their row scrolls into
    /// view; _activeCellUi maps each item to the cell that shows it.
    /// </summary>
    public abstract class AbstractGridTableViewLayout<TItem, TItemUi> : MonoBehaviour where TItemUi : TableViewRow<TItem>
    {
        [SerializeField] private TableView _tableView;
        [SerializeField] private TItemUi _cellPrefab;

        [Header("Search component (optional)")]
        [SerializeField] private TMP_InputField _searchField;

        protected readonly Dictionary<TItem, TItemUi> _activeCellUi = new Dictionary<TItem, TItemUi>();
        private readonly Dictionary<TItemUi, TItem> _itemOfCell = new Dictionary<TItemUi, TItem>();
        private readonly List<TItem> _items = new List<TItem>();
        private readonly List<TItem> _filteredItems = new List<TItem>();
        private GridSettings _settings = GridSettings.Default;
        private Pool<TItemUi> _cellPool;
        private GridDataSource _dataSource;
        private int _columns = 1;

        /// <summary>
        /// Shows the items in cells of the given size and spacing; the current search is kept.
        /// The cells are built when the table view next reloads.
        /// </summary>
        protected void InitGrid(IEnumerable<TItem> items, GridSettings settings)
        {
            if (_dataSource == null)
            {
                _cellPool = new Pool<TItemUi>(CreateCell, onReturn: cell =>
                {
                    cell.OnPooled();
                    cell.gameObject.SetActive(false);
                });
                _dataSource = new GridDataSource(this);
                if (_searchField != null) _searchField.onValueChanged.AddListener(_ => Refilter());
            }

            _settings = settings ?? GridSettings.Default;
            _items.Clear();
            if (items != null) _items.AddRange(items);
            Refilter();
        }

        /// <summary>
        /// Whether the item matches the lowercased search text. By default its text form is
        /// searched.
        /// </summary>
        protected virtual bool MatchesSearch(TItem item, string searchText)
        {
            return item?.ToString()?.ToLower().Contains(searchText) == true;
        }

        /// <summary>Sets up the selection state of a cell each time it is given an item.</summary>
        protected virtual void InitializeSelection(TItem item, TItemUi itemUi)
        {
        }

        private void Refilter()
        {
            var searchText = _searchField != null ? _searchField.text : null;
            var lower = searchText?.ToLower();
            var filtered = string.IsNullOrWhiteSpace(searchText)
                ? _items.ToArray()
                : _items.Where(item => MatchesSearch(item, lower)).ToArray();
            _filteredItems.Clear();
            _filteredItems.AddRange(filtered);
            _columns = GetColumnCount();
            _tableView.dataSource = _dataSource;
            _tableView.RequestDataReload();
        }

        private int GetColumnCount()
        {
            var width = _tableView.RectTr().rect.width;
            var step = _settings.CellSize.x + _settings.Spacing.x;
            return step <= 0 ? 1 : Mathf.Max(1, Mathf.FloorToInt((width + _settings.Spacing.x) / step));
        }

        private void OnRectTransformDimensionsChange()
        {
            if (_dataSource == null || GetColumnCount() == _columns) return;
            _columns = GetColumnCount();
            _tableView.RequestDataReload();
        }

        private TItemUi CreateCell()
        {
            var cell = Instantiate(_cellPrefab, _tableView.RectTr());
            cell.InitBase();
            cell.SetTheme(ApplicationSettings.Theme.UiStyle);
            return cell;
        }

        /// <summary>Returns the row's cells to the pool and fills it with the items of that row.</summary>
        private GridTableViewRow FillRow(GridTableViewRow gridRow, int row)
        {
            foreach (var cell in gridRow.Cells.OfType<TItemUi>())
            {
                if (_itemOfCell.Remove(cell, out var oldItem)
                    && _activeCellUi.TryGetValue(oldItem, out var shown) && shown == cell)
                    _activeCellUi.Remove(oldItem);
                _cellPool.Return(cell);
            }
            gridRow.Cells.Clear();

            for (var column = 0; column < _columns; column++)
            {
                var index = row * _columns + column;
                if (index >= _filteredItems.Count) break;

                var item = _filteredItems[index];
                var cell = _cellPool.Get();
                var rect = cell.RectTr;
                rect.SetParent(gridRow.transform, false);
                rect.SetAnchors(Vector2.up);
                rect.pivot = Vector2.up;
                rect.sizeDelta = _settings.CellSize;
                rect.anchoredPosition = Vector2.right * column * (_settings.CellSize.x + _settings.Spacing.x);
                cell.Init(item);
                cell.gameObject.SetActive(true);
                InitializeSelection(item, cell);

                _activeCellUi[item] = cell;
                _itemOfCell[cell] = item;
                gridRow.Cells.Add(cell);
            }
            return gridRow;
        }

        private class GridDataSource : ITableViewDataSource
        {
            private readonly AbstractGridTableViewLayout<TItem, TItemUi> _layout;

            public GridDataSource(AbstractGridTableViewLayout<TItem, TItemUi> layout)
            {
                _layout = layout;
            }

            public int GetNumberOfRowsForTableView(TableView tableView)
            {
                return (_layout._filteredItems.Count + _layout._columns - 1) / _layout._columns;
            }

            public float GetHeightForRowInTableView(TableView tableView, int row)
            {
                return _layout._settings.CellSize.y + _layout._settings.Spacing.y;
            }

            public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
            {
                var gridRow = tableView.GetReusableCell(nameof(GridTableViewRow)) as GridTableViewRow
                    ?? new GameObject(nameof(GridTableViewRow), typeof(RectTransform)).AddComponent<GridTableViewRow>();
                return _layout.FillRow(gridRow, row);
            }
        }
    }

    /// <summary>One row of a grid table view; holds the cells placed in it.</summary>
    public class GridTableViewRow : TableViewCell
    {
        public readonly List<Component> Cells = new List<Component>();
    }
}
