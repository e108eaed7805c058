// Stand-in for SLS Widgets Table (SLS.Widgets.Table, a data table for Unity UI), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SLS.Widgets.Table
{
    /// <summary>
    /// A data table: columns are added, then Initialize builds the header; each Datum in data is
    /// shown as a Row of Cells once the render engine is started (it keeps running across
    /// ResetTable); data changes are re-rendered at the end of the frame or on DirtyNow. A click on a row selects it and
    /// calls selectionCallback; hovering calls onHoverRowCallback; a header click calls the header
    /// callback.
    /// </summary>
    public class Table : MonoBehaviour
    {
        /// <summary>Styling values.</summary>
        public float scrollBarSize, rowAnimationDuration, headerIconWidth, headerIconHeight, leftMargin, rightMargin,
            minRowHeight, minHeaderHeight, headerTopMargin, headerBottomMargin, rowVerticalSpacing, columnLineWidth;

        /// <summary>Styling colours.</summary>
        public Color scrollBarBackround, scrollBarForeground, bodyBackgroundColor, headerTextColor, headerNormalColor,
            headerHoverColor, headerDownColor, headerBorderColor, rowAltColor, rowNormalColor, rowSelectColor,
            rowHoverColor, rowDownColor, rowLineColor, rowTextColor, columnLineColor, cellSelectColor, cellHoverColor,
            cellDownColor;

        /// <summary>Loading spinner sprite.</summary>
        public Sprite spinnerSprite;

        /// <summary>Text font.</summary>
        public TMPro.TMP_FontAsset font;

        /// <summary>Text size.</summary>
        public int defaultFontSize = 14;

        /// <summary>The body's scroll view.</summary>
        public ScrollRect bodyScroller;

        /// <summary>The body's content (rows are its children).</summary>
        public RectTransform bodySizer;

        /// <summary>Called with the clicked row's datum and column.</summary>
        public Action<Datum, Column> selectionCallback;

        /// <summary>Called when a row is hovered (true) or left (false).</summary>
        public Action<Row, bool> onHoverRowCallback;

        /// <summary>The columns, in order.</summary>
        public List<Column> _columns = new List<Column>();

        /// <summary>The header row (after Initialize).</summary>
        public Row headerRow;

        /// <summary>The body rows, one per datum (after StartRenderEngine).</summary>
        public List<Row> rows = new List<Row>();

        /// <summary>The selected data.</summary>
        public HashSet<Datum> selectedDatumSet = new HashSet<Datum>();

        /// <summary>The data.</summary>
        public DatumList data;

        private Dictionary<string, Sprite> _icons = new Dictionary<string, Sprite>();
        private bool _multiSelect;
        private Action<Column, PointerEventData> _headerCallback;
        private bool _started;
        private bool _dirty;

        private void Awake()
        {
            data ??= new DatumList(this);
        }

        /// <summary>Removes the columns, rows, data and selection.</summary>
        public void ResetTable()
        {
            data ??= new DatumList(this);
            foreach (var row in rows) DestroyRow(row);
            rows.Clear();
            if (headerRow != null) DestroyRow(headerRow);
            headerRow = null;
            _columns.Clear();
            selectedDatumSet.Clear();
            data.Clear();
            _dirty = false;
        }

        /// <summary>Adds a text column and returns it.</summary>
        public Column AddTextColumn(string header, string headerIcon = null, float columnWidth = -1, float minWidth = -1)
        {
            var column = new Column
            {
                idx = _columns.Count,
                headerText = header,
                headerIcon = headerIcon,
                columnWidth = columnWidth,
                minWidth = minWidth
            };
            _columns.Add(column);
            return column;
        }

        /// <summary>Builds the header without callbacks.</summary>
        public void Initialize()
        {
            Initialize(null, null, false, null);
        }

        /// <summary>Builds the header and keeps the callbacks and header icons.</summary>
        public void Initialize(Action<Datum, Column> selectionCallback, Dictionary<string, Sprite> icons, bool multiSelect,
            Action<Column, PointerEventData> headerCallback)
        {
            data ??= new DatumList(this);
            this.selectionCallback = selectionCallback;
            _icons = icons ?? new Dictionary<string, Sprite>();
            _multiSelect = multiSelect;
            _headerCallback = headerCallback;
            if (headerRow != null) DestroyRow(headerRow);
            var header = Datum.Header();
            header.elements.AddRange(_columns.Select(c => c.headerText));
            headerRow = BuildRow(header, true);
        }

        /// <summary>Builds the rows for the data and measures the columns.</summary>
        public void StartRenderEngine()
        {
            _started = true;
            SyncRows();
        }

        /// <summary>Applies pending data changes and header icons now.</summary>
        public void DirtyNow()
        {
            if (_started) SyncRows();
            RefreshHeaderIcons();
        }

        internal void OnDataChanged()
        {
            _dirty = true;
        }

        private void LateUpdate()
        {
            if (_dirty && _started) SyncRows();
        }

        private void SyncRows()
        {
            _dirty = false;
            selectedDatumSet.RemoveWhere(d => !data.Contains(d));
            foreach (var row in rows) DestroyRow(row);
            rows.Clear();
            foreach (var datum in data) rows.Add(BuildRow(datum, false));
            for (int i = 0; i < rows.Count; i++) rows[i].index = i;
            foreach (var row in rows) row.cells.ForEach(c => c.SetColor());
            MeasureColumns();
            RefreshHeaderIcons();
        }

        private void MeasureColumns()
        {
            foreach (var column in _columns)
            {
                if (column.columnWidth >= 0)
                {
                    column.rawWidth = column.columnWidth;
                    continue;
                }
                var texts = rows.Select(r => column.idx < r.cells.Count ? r.cells[column.idx].text : null);
                if (headerRow != null && column.idx < headerRow.cells.Count) texts = texts.Append(headerRow.cells[column.idx].text);
                float width = texts.Where(t => t != null).Select(t => t.preferredWidth).DefaultIfEmpty(0).Max();
                column.rawWidth = Mathf.Max(width, column.minWidth);
            }
        }

        private void RefreshHeaderIcons()
        {
            if (headerRow == null) return;
            foreach (var cell in headerRow.cells)
            {
                var column = cell.column;
                Sprite sprite = null;
                if (column?.headerIcon != null) _icons.TryGetValue(column.headerIcon, out sprite);
                if (cell.icon != null)
                {
                    cell.icon.sprite = sprite;
                    cell.icon.enabled = sprite != null;
                }
            }
        }

        private Row BuildRow(Datum datum, bool isHeader)
        {
            var parent = isHeader ? transform : (bodySizer != null ? bodySizer : transform);
            var go = new GameObject(isHeader ? "Header" : "Row " + datum.uid, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var row = new Row { datum = datum, table = this, isHeader = isHeader, rt = (RectTransform)go.transform };
            foreach (var column in _columns)
            {
                var cellGo = new GameObject("Cell " + column.idx, typeof(RectTransform));
                cellGo.transform.SetParent(go.transform, false);
                var cell = cellGo.AddComponent<Cell>();
                cell.row = row;
                cell.column = column;
                cell.rt = (RectTransform)cellGo.transform;
                var content = new GameObject("Content", typeof(RectTransform));
                content.transform.SetParent(cellGo.transform, false);
                if (isHeader)
                {
                    var iconGo = new GameObject("Icon", typeof(RectTransform));
                    iconGo.transform.SetParent(content.transform, false);
                    cell.icon = iconGo.AddComponent<Image>();
                    cell.icon.enabled = false;
                }
                var textGo = new GameObject("Text", typeof(RectTransform));
                textGo.transform.SetParent(content.transform, false);
                cell.text = textGo.AddComponent<TextMeshProUGUI>();
                cell.text.text = column.idx < datum.elements.Count ? datum.elements[column.idx] : "";
                cell.text.fontSize = defaultFontSize;
                cell.text.alignment = column.horAlignment == Column.HorAlignment.LEFT ? TextAlignmentOptions.Left
                    : column.horAlignment == Column.HorAlignment.RIGHT ? TextAlignmentOptions.Right
                    : TextAlignmentOptions.Center;
                cell.background = cellGo.AddComponent<Image>();
                row.cells.Add(cell);
            }
            return row;
        }

        private static void DestroyRow(Row row)
        {
            if (row?.rt != null) Destroy(row.rt.gameObject);
        }

        internal void OnCellClick(Cell cell, PointerEventData eventData)
        {
            if (cell.row.isHeader)
            {
                _headerCallback?.Invoke(cell.column, eventData);
                RefreshHeaderIcons();
                return;
            }
            var datum = cell.row.datum;
            bool additive = _multiSelect && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
            if (!additive) selectedDatumSet.Clear();
            if (additive && selectedDatumSet.Contains(datum)) selectedDatumSet.Remove(datum);
            else selectedDatumSet.Add(datum);
            foreach (var row in rows) row.cells.ForEach(c => c.SetColor());
            selectionCallback?.Invoke(datum, cell.column);
        }

        internal void OnCellHover(Cell cell, bool hovered)
        {
            cell.row.isHovered = hovered;
            cell.row.cells.ForEach(c => c.SetColor());
            if (!cell.row.isHeader) onHoverRowCallback?.Invoke(cell.row, hovered);
        }
    }

    /// <summary>A shown row: its datum and cells.</summary>
    public class Row
    {
        /// <summary>The row's data.</summary>
        public Datum datum;

        /// <summary>The cells, in column order.</summary>
        public List<Cell> cells = new List<Cell>();

        /// <summary>The row's object.</summary>
        public RectTransform rt;

        internal Table table;
        internal bool isHeader;
        internal bool isHovered;
        internal int index;
    }

    /// <summary>A shown cell: its text, background and (in the header) icon; forwards clicks and hovers to the table.</summary>
    public class Cell : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>The cell's text.</summary>
        public TMP_Text text;

        /// <summary>The cell's object.</summary>
        public RectTransform rt;

        internal Row row;
        internal Column column;
        internal Image background;
        internal Image icon;

        /// <summary>Applies the table's colours for the cell's state (header, selected, hovered, alternate row).</summary>
        public void SetColor()
        {
            var table = row?.table;
            if (table == null) return;
            if (row.isHeader)
            {
                if (background != null) background.color = row.isHovered ? table.headerHoverColor : table.headerNormalColor;
                if (text != null) text.color = table.headerTextColor;
                return;
            }
            Color color = table.selectedDatumSet.Contains(row.datum) ? table.rowSelectColor
                : row.isHovered ? table.rowHoverColor
                : row.index % 2 == 1 ? table.rowAltColor
                : table.rowNormalColor;
            if (background != null) background.color = color;
            if (text != null) text.color = table.rowTextColor;
        }

        /// <inheritdoc />
        public void OnPointerClick(PointerEventData eventData)
        {
            row?.table?.OnCellClick(this, eventData);
        }

        /// <inheritdoc />
        public void OnPointerEnter(PointerEventData eventData)
        {
            row?.table?.OnCellHover(this, true);
        }

        /// <inheritdoc />
        public void OnPointerExit(PointerEventData eventData)
        {
            row?.table?.OnCellHover(this, false);
        }
    }
}
