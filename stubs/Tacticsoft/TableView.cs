// Stand-in for Tacticsoft TableView (a recycling list view for Unity UI), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Tacticsoft
{
    /// <summary>Supplies a TableView with its rows: how many, how high, and the cell for each.</summary>
    public interface ITableViewDataSource
    {
        /// <summary>Number of rows.</summary>
        int GetNumberOfRowsForTableView(TableView tableView);

        /// <summary>Height of a row.</summary>
        float GetHeightForRowInTableView(TableView tableView, int row);

        /// <summary>The cell showing a row (a reused one from GetReusableCell, or a new one).</summary>
        TableViewCell GetCellForRowInTableView(TableView tableView, int row);
    }

    /// <summary>A row's view; cells with the same reuseIdentifier are recycled between rows.</summary>
    public class TableViewCell : MonoBehaviour
    {
        /// <summary>The key under which the cell is kept for reuse.</summary>
        public virtual string reuseIdentifier => GetType().Name;
    }

    /// <summary>A span of rows: the first index and how many.</summary>
    public class Range
    {
        /// <summary>First row.</summary>
        public int from;

        /// <summary>Number of rows.</summary>
        public int count;

        /// <summary>Creates a range.</summary>
        public Range(int from, int count)
        {
            this.from = from;
            this.count = count;
        }

        internal bool Contains(int row) => row >= from && row < from + count;
    }

    /// <summary>
    /// A vertical list that asks its data source for the row count, the row heights and a cell for
    /// each visible row only. Cells that scroll out are kept by reuseIdentifier and handed back
    /// through GetReusableCell.
    /// </summary>
    public class TableView : MonoBehaviour
    {
        private ITableViewDataSource _dataSource;
        private readonly Dictionary<int, TableViewCell> _visibleCells = new Dictionary<int, TableViewCell>();
        private readonly Dictionary<string, LinkedList<TableViewCell>> _reusableCells = new Dictionary<string, LinkedList<TableViewCell>>();
        private readonly List<float> _rowTops = new List<float>();
        private readonly List<float> _rowHeights = new List<float>();
        private ScrollRect _scrollRect;
        private bool _requiresReload;
        private bool _requiresRefresh;

        /// <summary>Raised after the visible rows have been refreshed.</summary>
        public event Action OnVisibleRowsRefreshed;

        /// <summary>The data source; setting it asks for a reload.</summary>
        public ITableViewDataSource dataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                _requiresReload = true;
            }
        }

        /// <summary>Rows currently shown.</summary>
        public Range visibleRowRange { get; private set; } = new Range(0, 0);

        private float ContentHeight => _rowHeights.Count == 0 ? 0 : _rowTops[_rowTops.Count - 1] + _rowHeights[_rowHeights.Count - 1];

        private float ScrollY
        {
            get
            {
                var content = ContentTr;
                return content == null || content == (RectTransform)transform ? 0 : Mathf.Max(0, content.anchoredPosition.y);
            }
        }

        private ScrollRect ScrollRect
        {
            get
            {
                if (_scrollRect == null) _scrollRect = GetComponent<ScrollRect>();
                return _scrollRect;
            }
        }

        private RectTransform ContentTr => ScrollRect != null && ScrollRect.content != null ? ScrollRect.content : transform as RectTransform;

        private float ViewportHeight
        {
            get
            {
                var viewport = ScrollRect != null && ScrollRect.viewport != null ? ScrollRect.viewport : transform as RectTransform;
                float height = viewport != null ? viewport.rect.height : 0;
                return height > 0 ? height : Screen.height;
            }
        }

        /// <summary>Reloads on the next frame (several requests in one frame reload once).</summary>
        public void RequestDataReload()
        {
            _requiresReload = true;
        }

        /// <summary>Refreshes the visible rows on the next frame.</summary>
        public void RequestVisibleRowRefresh()
        {
            _requiresRefresh = true;
        }

        /// <summary>Asks the data source again for the rows and rebuilds the visible cells.</summary>
        public void ReloadData()
        {
            _requiresReload = false;
            foreach (var row in new List<int>(_visibleCells.Keys)) HideRow(row);
            visibleRowRange = new Range(0, 0);
            _rowHeights.Clear();
            _rowTops.Clear();
            int rows = _dataSource?.GetNumberOfRowsForTableView(this) ?? 0;
            float top = 0;
            for (int i = 0; i < rows; i++)
            {
                float height = _dataSource.GetHeightForRowInTableView(this, i);
                _rowTops.Add(top);
                _rowHeights.Add(height);
                top += height;
            }
            UpdateContentHeight();
            RefreshVisibleRows();
        }

        /// <summary>A cell kept for reuse under this identifier, or null if there is none.</summary>
        public TableViewCell GetReusableCell(string reuseIdentifier)
        {
            if (reuseIdentifier == null || !_reusableCells.TryGetValue(reuseIdentifier, out var cells)) return null;
            while (cells.Count > 0)
            {
                var cell = cells.First.Value;
                cells.RemoveFirst();
                if (cell != null)
                {
                    cell.gameObject.SetActive(true);
                    return cell;
                }
            }
            return null;
        }

        /// <summary>Re-reads the height of a row and lays out the rows again.</summary>
        public void NotifyCellDimensionsChanged(int row)
        {
            if (_dataSource == null || row < 0 || row >= _rowHeights.Count) return;
            _rowHeights[row] = _dataSource.GetHeightForRowInTableView(this, row);
            for (int i = row + 1; i < _rowTops.Count; i++) _rowTops[i] = _rowTops[i - 1] + _rowHeights[i - 1];
            UpdateContentHeight();
            foreach (var pair in _visibleCells) PlaceCell(pair.Value, pair.Key);
            RefreshVisibleRows();
        }

        private void Awake()
        {
            if (ScrollRect != null) ScrollRect.onValueChanged.AddListener(_ => RefreshVisibleRows());
        }

        private void LateUpdate()
        {
            if (_requiresReload) ReloadData();
            else if (_requiresRefresh) RefreshVisibleRows();
        }

        private void RefreshVisibleRows()
        {
            _requiresRefresh = false;
            var range = ComputeVisibleRange();
            foreach (var row in new List<int>(_visibleCells.Keys))
            {
                if (!range.Contains(row)) HideRow(row);
            }
            for (int row = range.from; row < range.from + range.count; row++)
            {
                if (!_visibleCells.ContainsKey(row)) ShowRow(row);
            }
            visibleRowRange = range;
            OnVisibleRowsRefreshed?.Invoke();
        }

        private Range ComputeVisibleRange()
        {
            if (_rowHeights.Count == 0 || _dataSource == null) return new Range(0, 0);
            float top = ScrollY;
            float bottom = top + ViewportHeight;
            int first = _rowTops.BinarySearch(top);
            if (first < 0) first = Math.Max(0, ~first - 1);
            int last = first;
            while (last + 1 < _rowTops.Count && _rowTops[last + 1] < bottom) last++;
            return new Range(first, last - first + 1);
        }

        private void ShowRow(int row)
        {
            var cell = _dataSource.GetCellForRowInTableView(this, row);
            if (cell == null) return;
            cell.transform.SetParent(ContentTr, false);
            cell.gameObject.SetActive(true);
            PlaceCell(cell, row);
            _visibleCells[row] = cell;
        }

        private void PlaceCell(TableViewCell cell, int row)
        {
            if (cell.transform is RectTransform rt)
            {
                rt.anchorMin = new Vector2(0, 1);
                rt.anchorMax = new Vector2(1, 1);
                rt.pivot = new Vector2(0.5f, 1);
                rt.anchoredPosition = new Vector2(0, -_rowTops[row]);
                rt.sizeDelta = new Vector2(0, _rowHeights[row]);
            }
        }

        private void HideRow(int row)
        {
            var cell = _visibleCells[row];
            _visibleCells.Remove(row);
            if (cell == null) return;
            cell.gameObject.SetActive(false);
            if (!_reusableCells.TryGetValue(cell.reuseIdentifier, out var cells))
            {
                cells = new LinkedList<TableViewCell>();
                _reusableCells[cell.reuseIdentifier] = cells;
            }
            cells.AddLast(cell);
        }

        private void UpdateContentHeight()
        {
            var content = ContentTr;
            if (content == null || content == (RectTransform)transform) return;
            var size = content.sizeDelta;
            size.y = ContentHeight;
            content.sizeDelta = size;
        }
    }
}
