/*
 * Shows a TableData as a sortable, selectable table and links its rows back to the map objects
 * they describe. Init stores the data, builds the sort-arrow icons and the table, then applies the
 * theme. Each row's uid is its position in TableData.Rows, and hover, click and sort all turn that
 * uid back into a map object with ElementAt, so that dictionary must not be reordered while the
 * table is shown. Hovering a row sets the map object's IsHovered flag, clicks collect map objects
 * into one list passed to OnRowDelete, and header clicks re-sort the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using SLS.Widgets.Table;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.DataTablePanel
{
    public class MapObjectTableView : MonoBehaviour
    {
        public Table Table;

        [FormerlySerializedAs("_loadingIndicator")]
        public Image LoadingIndicator;

        [Header("Errors")]
        public TMPro.TMP_Text ErrorText;

        /// <summary>
        /// Receives the collected list itself, not a copy, so later clicks and OnDeleteRowClicked
        /// change what a listener holds.
        /// </summary>
        public Action<List<MapObject>> OnRowDelete;

        private string[][] _tableDataRaw;
        /// <summary>
        /// Map objects chosen by row clicks; filled in OnRowClick and emptied by InitTable and
        /// OnDeleteRowClicked.
        /// </summary>
        private List<MapObject> _rowToDelete = new List<MapObject>();

        /// <summary>
        /// Sort icons keyed by the names that OnTableHeaderClick writes to Column.headerIcon.
        /// </summary>
        private Dictionary<string, Sprite> _tableIcons;

        private TableData _mapObjectTableData = new TableData();
        private MapObject _hoveredMapObject;
        private int _tooltipHoverId;

        public void Init(TableData tableData)
        {
            _mapObjectTableData = tableData;
            // The icons must exist before InitTable runs, because it hands this dictionary to
            // Table.Initialize.
            _tableIcons = new Dictionary<string, Sprite>
            {
                { "up", ApplicationSettings.Theme.UiStyle.UiIcons.TableSortUp },
                { "down", ApplicationSettings.Theme.UiStyle.UiIcons.TableSortDown },
            };
            InitTable(_mapObjectTableData);
            SetTheme1(ApplicationSettings.Theme.UiStyle);
        }

        public void SetTheme1(IUiStyle style)
        {
            if (Table != null)
            {
                ComponentStyling.StyleTable(Table, style);

                // Only theme indices 0 and 1 set the row and body colors; any other index keeps
                // the colors the table already had.
                switch (ApplicationSettings.Theme.Index)
                {
                    //Dark
                    case 0:
                        Table.rowAltColor = style.UiDark;
                        Table.rowNormalColor = style.UiMedium;
                        Table.bodySizer.transform.parent.GetComponent<Image>().color =
                            style.UiDark;
                        break;

                    case 1:
                        Table.rowAltColor = style.UiBorderColor;
                        Table.rowNormalColor = style.UiLight;
                        Table.bodySizer.transform.parent.GetComponent<Image>().color =
                            style.UiLight;
                        break;
                }

                ComponentStyling.StyleTableScrollRectHandles(Table, style);
                Table.rowTextColor = style.UiMainFontColor;
                Table.headerTextColor = style.UiMainFontColor;
                Table.headerBorderColor = style.UiMainFontColor;
                Table.rowHoverColor = style.UiActivePrimary;

                //update table theme
                foreach (Cell cell in Table.headerRow.cells)
                {
                    cell.SetColor();
                }

                foreach (Row row in Table.rows)
                {
                    foreach (var cell in row.cells)
                    {
                        cell.SetColor();
                    }
                }
            }

            Table?.DirtyNow();
            Table?.StartRenderEngine();

            ComponentStyling.StyleText(ErrorText, TextType.Regular,
                style.UiMainFontColor);
            LoadingIndicator.color = style.IconColor.Alpha(0.75f);
        }

        private void InitTable(TableData tableData)
        {
            Table.ResetTable();
            // Removing the hover handler here, before it is added again at the end, keeps repeated
            // Init calls from subscribing OnTableRowHover more than once.
            Table.onHoverRowCallback -= OnTableRowHover;
            Table.selectionCallback = null;
            _rowToDelete.Clear();

            //Add columns
            foreach (var col in tableData.Columns)
            {
                // Columns are added before Table.Initialize and in TableData.Columns order, so a
                // cell's position equals the column index used when sorting.
                Table.AddTextColumn(col, null, -1, -1).horAlignment = Column.HorAlignment.LEFT;
            }

            // Init it with the data
            Table.Initialize(OnRowClick, _tableIcons, true, OnTableHeaderClick);

            //Add Data
            Datum datum;
            // Each datum's uid is the row's enumeration position in tableData.Rows; for example,
            // the third entry gets "2". OnTableRowHover and OnRowClick parse it back and use it
            // with ElementAt.
            int index = 0;
            foreach (var row in tableData.Rows)
            {
                datum = Datum.Body(index.ToString());
                foreach (var element in row.Value)
                {
                    datum.elements!.Add(element);
                }

                index += 1;
                Table.data.Add(datum, true);
            }

            Table.minHeaderHeight = 20;
            Table.minRowHeight = 20;
            Table.columnLineWidth = 5;

            foreach (Row row in Table.rows)
            {
                foreach (Cell cell in row.cells)
                {
                    cell.text.enableWordWrapping = true;
                    cell.text.overflowMode = TMPro.TextOverflowModes.Ellipsis;
                }
            }

            ComponentStyling.StyleTableScrollRectHandles(Table, ApplicationSettings.Theme.UiStyle);

            Table.onHoverRowCallback += OnTableRowHover;

            Table.StartRenderEngine();
        }

        public void OnDeleteRowClicked()
        {
            // Only the table's displayed data loses the selected rows; TableData.Rows is left as
            // is, so the uids of the remaining rows still point to the right entries.
            foreach (Datum datum in Table.selectedDatumSet)
            {
                Table.data.Remove(datum);
            }

            _rowToDelete.Clear();
        }

        void OnTableRowHover(Row hoveredrow, bool isHovered)
        {
            if (hoveredrow != null)
            {
                // Header rows carry a uid containing "Header" and have no map object, so they are
                // skipped; a null row clears the hovered object instead.
                if (!hoveredrow.datum.uid.Contains("Header"))
                {
                    KeyValuePair<MapObject, List<string>> mapObject = _mapObjectTableData.Rows.ElementAt(int.Parse(hoveredrow.datum.uid));
                    SetMapObjectHovered(mapObject.Key, isHovered);
                }
            }
            else
                SetMapObjectHovered(null, false);
        }

        void SetMapObjectHovered(MapObject mapObject, bool isHovered)
        {
            // The previous object is unhovered first, so at most one map object is hovered through
            // this view at a time.
            if (_hoveredMapObject != null)
                _hoveredMapObject.IsHovered.Value = false;
            
            if(mapObject != null)
                mapObject.IsHovered.Value = isHovered;
            
            _hoveredMapObject = mapObject;
        }

        private void OnTableHeaderClick(Column column, PointerEventData e)
        {
            foreach (Column col in Table._columns)
            {
                if (col != column)
                {
                    col.headerIcon = null;
                }
            }

            // A column showing "down" switches to "up" and sorts ascending. Any other state,
            // including a first click with no icon, switches to "down" and sorts descending.
            bool growing = column.headerIcon == "down";
            column.headerIcon = growing ? "up" : "down";

            int columnIndex = column.idx;
            var rows = _mapObjectTableData.Rows.Values.ToList();
            // Sorting a list of indices rather than the rows themselves keeps each row's original
            // position, which becomes its uid below.
            var order = Enumerable.Range(0, rows.Count).ToList();
            order.Sort((index1, index2) =>
            {
                var row1 = rows[index1];
                var row2 = rows[index2];
                // Values with exactly two dots are compared as day.month.year dates by reordering
                // them to year, month, day; for example, "05.03.2021" becomes "20210305". If
                // either value has another shape, both are compared as plain strings.
                if (row1[columnIndex].Split('.').Length == 3 && row2[columnIndex].Split('.').Length == 3)
                {
                    string[] row1Date = row1[columnIndex].Split('.');
                    string row1Value = row1Date[2] + row1Date[1] + row1Date[0];

                    string[] row2Date = row2[columnIndex].Split('.');
                    string row2Value = row2Date[2] + row2Date[1] + row2Date[0];

                    return growing ? row1Value.CompareTo(row2Value) : row2Value.CompareTo(row1Value);
                }
                else if (growing)
                {
                    return row1[columnIndex].CompareTo(row2[columnIndex]);
                }
                else
                {
                    return row2[columnIndex].CompareTo(row1[columnIndex]);    
                }
            });
            // Rows are rebuilt in the sorted order, but each uid stays the row's position in
            // TableData.Rows, which keeps its original order, so hover and click still find the
            // right entry.
            _tableDataRaw = order.Select(i => rows[i].ToArray()).ToArray();

            // The table data is cleared and refilled in the sorted order, in the same way
            // InitTable fills it.
            Table.data.Clear(true);
            for (var i = 0; i < _tableDataRaw.Length; i++)
            {
                var datum = Datum.Body(order[i].ToString());
                foreach (var itrData in _tableDataRaw[i])
                {
                    datum.elements!.Add(itrData);
                }

                Table.data.Add(datum, true);
            }
        }

        void OnRowClick(Datum datum, Column column)
        {
            KeyValuePair<MapObject, List<string>> row = _mapObjectTableData.Rows.ElementAt(int.Parse(datum.uid));

            // A map object that is already collected is ignored, so it is neither added twice nor
            // reported again.
            if (!_rowToDelete.Contains(row.Key))
            {
                // With more than one table row selected, the object is appended; with a single
                // selection, the list is replaced by just this object.
                if (Table.selectedDatumSet.Count > 1)
                {
                    _rowToDelete.Add(row.Key);
                }
                else
                {
                    _rowToDelete.Clear();
                    _rowToDelete.Add(row.Key);
                    _tooltipHoverId = int.Parse(datum.uid);
                }

                OnRowDelete?.Invoke(_rowToDelete);
            }
        }
    }
}
