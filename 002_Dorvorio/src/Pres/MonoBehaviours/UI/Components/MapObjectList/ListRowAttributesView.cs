/*
 * Lays out one row of attribute cells for a map object list, either the header row or a data row,
 * inside a horizontally scrolled content rect. InitHeader or InitRow clears the view, subscribes
 * it to a GridModel.Group section and hands a name-to-value dictionary to SetAttributes.
 * SetAttributes then calls RedrawAttributes, which places pooled cells by the section's sorted
 * column sizes. The section later drives redraws and the shared scroll position through its
 * events. Grabbing a cell's resize handle enables Update, which sets that column's size from the
 * mouse each frame until the resize ends and the section's columns are marked dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using JetBrains.Annotations;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    public class ListRowAttributesView : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _content = null;
        private static ListAttributeCell _attributeCellPrefab;
        private Pool<ListAttributeCell> _attributeCellPool;

        public RectTransform Content => _content;
        
        /// <summary>
        /// The prefab is cached in a static field, so every view shares it; it is looked up through
        /// UiManager on first access.
        /// </summary>
        private static ListAttributeCell AttributeCellPrefab =>
            _attributeCellPrefab ??=
                UiManager.Instance.PrefabContainer.UiContainer.ListAttributeCellPrefab;
        private Pool<ListAttributeCell> AttributeCellPool
        {
            get
            {
                // The pool is built once per view and its cells stay under this view's content, so
                // a cell returned here is handed back by a later Get and goes with the view.
                return _attributeCellPool ??= new Pool<ListAttributeCell>(
                    () => Instantiate(AttributeCellPrefab),
                    c => { }, 
                    c => { c.Clear(); }
                    );
            }
        }

        private RectTransform _rectTr;
        public RectTransform RectTr 
            => gameObject.GetComponent<RectTransform>();
        
        private Dictionary<string, string> _attributes;

        /// <summary>
        /// Keyed by attribute name and holds only the cells currently taken from the pool for this
        /// row.
        /// </summary>
        private readonly Dictionary<string, ListAttributeCell> _visibleCells
            = new Dictionary<string, ListAttributeCell>();

        private GridModel.Group _section;

        /// <summary>
        /// Builds a new array on each access, so callers get a snapshot that later redraws do not
        /// change.
        /// </summary>
        public ListAttributeCell[] Cells => _visibleCells.Values.ToArray();
        
        private ListController.RowModel _rowModel;

        private DataType DataType => _section.DataType;
        public Action<DataType, GridModel.Group.Column> OnSortRows;
        private void OnSortedRows(GridModel.Group.Column col) => OnSortRows?.Invoke(DataType, col);
        
        public Action<GridModel.Group.Column, int> OnColumnRearranged;
        public Action<ListAttributeCell> OnColumnGrabbed;
        public Action OnColumnDropped;

        private void SubscribeSection(GridModel.Group section)
        {
            // Resubscribing to the same section would attach the handlers twice, so an unchanged
            // section is skipped.
            if (_section == section) return;
            
            // The old section's handlers are detached first so its scroll and redraw events no
            // longer reach this view.
            if (_section != null)
            {
                _section.AttributesPosition.OnChanged -= SetAttributesScrollPosition;
                _section.OnColumnRedraw -= RedrawAttributes;
            }

            if (section != null)    
            {
                section.AttributesPosition.OnChanged += SetAttributesScrollPosition;
                section.OnColumnRedraw += RedrawAttributes;
            }

            _section = section;
        }

        /// <summary>
        /// Decides whether cells get rearrange and sort handlers, and whether RedrawAttributes
        /// needs a row model.
        /// </summary>
        private bool _isHeader = false;

        public void InitHeader(GridModel.Group section)
        {
            Clear();
            _isHeader = true;
            _rowModel = null;
            
            SubscribeSection(section);

            // A header maps each attribute name to itself, so its cells show the column names as
            // their values.
            SetAttributes(section.AttributeNames.ToDictionary(a => a, a => a));
        }
        public void InitRow(GridModel.Group section, ListController.RowModel rowModel)
        {
            Clear();
            _isHeader = false;
            _rowModel = rowModel;
            SubscribeSection(section);
            
            // Data rows get their values through the row model's callback rather than from a
            // dictionary passed in here.
            rowModel.CallOnAttributesAssigned(SetAttributes);
        }

        public void SetTheme(IUiStyle style)
        {
            foreach (var c in _visibleCells.Values)
            {
                c.SetTheme(style);
            }
        }
        
        private void SetAttributes(Dictionary<string, string> attributes)
        {
            // Clearing first means a null or empty dictionary leaves the row with no cells and no
            // stored attributes.
            Clear();

            if (attributes == null || !attributes.Any())
            {
                return;
            }

            _attributes = attributes;
            
            RedrawAttributes();
        }
        
        private bool IsResizingColumn => _resizingCell?.IsResizing ?? false;
        
        private float _leftTableBounds;
        private ListAttributeCell _resizingCell = null;

        private void OnColumnResizeGrabbed(ListAttributeCell column)
        {
            _resizingCell = column;
            // The left edge is taken once at grab time, and Update measures the new width from it.
            _leftTableBounds = column.RectTr.GetRectBounds().Left;
            // Enabling the behaviour lets Update run the per-frame resize.
            enabled = true;
        }

        private void OnColumnResizeEnd()
        {
            _resizingCell = null;
            // Marking the section's columns dirty after a resize lets the section pick up the new
            // size; Clear also reaches this line.
            _section?.SetColumnsDirty();
        }

        [UsedImplicitly]
        private void Update()
        {
            if (IsResizingColumn)
            {
                float length = UnityEngine.Input.mousePosition.x - _leftTableBounds;

                // If the pointer moves left of the minimum, for example left of the cell's own
                // edge so that length is negative, the width falls to MinWidth.
                float size = Mathf.Clamp(length, ListAttributeCell.MinWidth, length);
            
                _resizingCell.Column.Size.Value = size;

                FitAttributes();
            }

        }
        
        public void RedrawAttributes()
        {
            ClearCells();
            
            // Returns for a data row whose row model has no attributes yet, or when no section is
            // set; a header needs no row model.
            if (!_isHeader && !_rowModel.HasAssignedAttributes || _section == null)
            {
                return;
            }
            
            var columns = _section.ColumnsSorted;

            float lastCollumnPosition = 0f;
            float totalLength = 0f;
            
            // Hidden columns take no space, while non-hidden columns that are not visible still
            // reserve width. For sizes 100 (visible), 50 (not visible) and 80 (visible), the cells
            // sit at x 0 and x 150 and the content width is 230.
            foreach (var column in columns)
            {
                if (column.IsHidden) continue;

                totalLength += column.Size;
                
                if (column.IsVisible)
                {
                    // Each visible column's attribute must be a key in _attributes, or the
                    // dictionary indexer throws.
                    var cell = GetCell(column.Attribute, _attributes[column.Attribute]);
                    cell.RectTr.SetAsLastSibling();
                
                    cell.RectTr.anchoredPosition = Vector2.right * lastCollumnPosition;
                    cell.RectTr.sizeDelta = Vector2.right * column.Size;
                }

                lastCollumnPosition = totalLength;
            }

            // The content width is set to the summed column widths so the scroll range covers
            // every non-hidden column.
            _content.RectTr().sizeDelta = Vector2.right * lastCollumnPosition;

        }
        
        private void FitAttributes()
        {
            Cells.OrderBy(c => c.Column.OrderIndex).ToArray();
        }
        
        private ListAttributeCell GetCell(string attribute, string value)
        {
            // The cell is bound to the section's column model for this attribute, so the section
            // must hold that attribute.
            var cell = AttributeCellPool
                .Get()
                .Init(_section.Columns[attribute], value, _isHeader);
        
            cell.transform.SetParent(_content);
            cell.name = attribute;
        
            // Dictionary.Add throws on a repeated attribute, so each attribute may be placed only
            // once between clears.
            _visibleCells.Add(attribute, cell);
            
            // Only header cells raise rearrange and sort events; every cell can be resized.
            if (_isHeader)
            {
                cell.OnBeginRearrange += OnColumnGrabbed;
                cell.OnEndRearrange += OnColumnDropped;
                cell.OnSortRows += OnSortedRows;
            }
            
            cell.OnBeginResize += OnColumnResizeGrabbed;
            cell.OnEndResize += OnColumnResizeEnd;
            
            cell.transform.SetAsLastSibling();
            cell.gameObject.SetActive(true);

            return cell;
        }

        private void SetAttributesScrollPosition(float anchoredPositionX)
        {
            // Every row subscribed to the same section gets this position, which keeps header and
            // data rows scrolled together.
            _content.anchoredPosition = Vector2.right * anchoredPositionX;
        }

        private void ClearCells()
        {
            foreach (var c in _visibleCells.Values)
            {
                // All handlers are detached before the cell goes back to the pool, so a reused
                // cell cannot call into this view.
                c.OnBeginRearrange -= OnColumnGrabbed;
                c.OnEndRearrange -= OnColumnDropped;
                c.OnSortRows -= OnSortedRows;
                c.OnBeginResize -= OnColumnResizeGrabbed;
                c.OnEndResize -= OnColumnResizeEnd;
                c.gameObject.SetActive(false);
                AttributeCellPool.Return(c);
            }
        
            _visibleCells.Clear();
        }
        public void Clear()
        {
            ClearCells();
            _attributes = null;
            // Ends any resize in progress, so a cleared view stops driving a column's size from
            // the mouse.
            OnColumnResizeEnd();
        }
    }
}
