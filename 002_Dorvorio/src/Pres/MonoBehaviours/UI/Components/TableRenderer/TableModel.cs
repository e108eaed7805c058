/*
 * Builds a view model over TableData: a RowModel per raw row, and column models in the order given
 * by the render settings, falling back to header order. Rows are sorted by a chosen column through
 * RowComparer, which picks text, name or date comparison based on the cell's value. A Down
 * direction returns rows in the order sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.Utils;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    public class TableModel
    {
        public readonly ColumnModel[] ColumnModels;
        public readonly RowModel[] RowModels;
        public readonly TableData RawData;

        public ScrollRect TableScrollRect;

        private readonly RowComparer _rowComparer;


        public TableModel(TableData rawData, ScrollRect tableScrollRect)
        {
            RawData = rawData;
            TableScrollRect = tableScrollRect;

            RowModels = new RowModel[rawData.Rows.Length];
            for (var i = 0; i < rawData.Rows.Length; i++)
            {
                RowData rawRow = rawData.Rows[i];
                // Each row gets its position in the raw data and a back reference to this model.
                RowModels[i] = new RowModel(i, rawRow, this);
            }

            ColumnModels = GetModels().ToArray();

            _rowComparer = new RowComparer(rawData.Header.Cells);
        }

        private IEnumerable<ColumnModel> GetModels()
        {
            foreach (CellData data in GetCells())
            {
                RenderSettings.ColumnSettings column = RawData.RenderSettings?.OrderedColumns?.FirstOrDefault(c => c.Label == data.Data.Label);
                // Columns that have no settings entry get index 9999 instead of a position in
                // OrderedColumns.
                int index = column == null ? 9999 : RawData.RenderSettings.OrderedColumns.GetIndex(column);

                yield return new ColumnModel(data, column, index);
            }
        }

        private IEnumerable<CellData> GetCells()
        {
            // With configured columns, output follows the settings order and skips ignored labels.
            // Otherwise every header cell is yielded in data order, with no ignore filtering.
            if (RawData.RenderSettings?.OrderedColumns.HasContent() == true)
            {
                var ignoreColumns = RawData.RenderSettings?.IgnoreColumns ?? Array.Empty<string>();
                
                string[] dataOrder = RawData.Header.Cells.Select(c => c.Data.Label).Except(ignoreColumns).ToArray();
                string[] renderOrder = RawData.RenderSettings.OrderedColumns.Select(c => c.Label).Except(ignoreColumns).ToArray();
                
                // A mismatch is only logged. Columns are still yielded for the labels both sides
                // share.
                if (!dataOrder.EqualsCollection(renderOrder))
                {
                    Debug.LogError($"Table data and column settings doesn't match:\n" +
                                   $"Raw data ({dataOrder.Length}): {string.Join(", ", dataOrder)}\n" +
                                   $"Settings ({renderOrder.Length}): {string.Join(", ", renderOrder)}\n");
                }

                foreach (RenderSettings.ColumnSettings column in RawData.RenderSettings.OrderedColumns)
                {
                    // A configured label with no matching header cell is skipped.
                    CellData data = RawData.Header.Cells.FirstOrDefault(c => c.Data.Label == column.Label);
                    if (data == null || ignoreColumns.Contains(data.Data.Label)) continue;
                    
                    yield return data;
                }
            }
            else
            {
                foreach (CellData data in RawData.Header.Cells)
                {
                    yield return data;
                }
            }
        }

        private void RefreshColumns()
        {

        }

        internal RowModel[] GetRowsSorted()
        {
            string columnLabel = RawData.RenderSettings.SortByColumn;
            var direction = RawData.RenderSettings.SortByColumnDirection;
            
            if (direction == ColumnSortDirection.None)
            {
                // Returns the model's own array, not a copy.
                return RowModels;
            }
            
            var headerCells = RawData.Header.Cells;

            int columnIndex = RawData.Header.Cells.GetIndex(c => c.Data.Label == columnLabel);

            // An unknown sort label falls back to the first header column. With no header cells,
            // the index stays -1.
            if (columnIndex < 0)
            {
                columnLabel = RawData.Header.Cells.FirstOrDefault()?.Data.Label;
                columnIndex = RawData.Header.Cells.GetIndex(c => c.Data.Label == columnLabel);
            }

            // When the sort column is the secondary sort column, rows keep their data order for
            // Down and are reversed otherwise, without comparing values.
            if (columnIndex >= 0 && !RawData.RenderSettings.SecondarySortByColumn.IsNullOrEmpty() && headerCells[columnIndex].Data.Label == RawData.RenderSettings.SecondarySortByColumn)
            {
                return direction == ColumnSortDirection.Down 
                    ? RowModels.ToArray() 
                    : RowModels.Reverse().ToArray();
            }

            // OrderBy is stable, so rows with equal cell text keep their data order.
            RowModel[] sortedRawRows = RowModels
                .OrderBy(r => r.DataRaw.Cells[columnIndex].Data.Label, _rowComparer)
                .ToArray();

            // Values ["10","2","9"] in a Number column sort through CompareNames. Any other
            // direction than Down reverses that sorted array.
            return direction == ColumnSortDirection.Down 
                ? sortedRawRows 
                : sortedRawRows.Reverse().ToArray();
        }

        private class RowComparer : IComparer<string>
        {
            private readonly Dictionary<string, TableUtility.ValueType> _headerTypes = new Dictionary<string, TableUtility.ValueType>();

            public RowComparer(CellData[] headerCells)
            {
                foreach (CellData cell in headerCells)
                {
                    if (!_headerTypes.ContainsKey(cell.Data.Label))
                        _headerTypes.Add(cell.Data.Label, TableUtility.GetValueType(cell.Data.Label));
                }
            }
            
            public int Compare(string x, string y)
            {
                // The type comes from x. If x is empty it comes from y, and if both are empty the
                // values compare as text.
                TableUtility.ValueType Type()
                {
                    if (!x.IsNullOrEmpty()) return TableUtility.GetValueType(x);
                    if (!y.IsNullOrEmpty()) return TableUtility.GetValueType(y);
                    return TableUtility.ValueType.String;
                }

                switch (Type())
                {
                    case TableUtility.ValueType.String:
                        return string.CompareOrdinal(x, y);
                    case TableUtility.ValueType.Block:
                    case TableUtility.ValueType.Number:
                        return MapObject.CompareNames(x, y);
                    case TableUtility.ValueType.Date:
                        try
                        {
                            var dateX = DateTime.Parse(x);
                            var dateY = DateTime.Parse(y);

                            // Returns -1 when x is the earlier date and 1 otherwise, so equal
                            // dates also give 1.
                            return dateX < dateY ? -1 : 1;
                        }
                        catch (Exception)
                        {
                            // If either value fails to parse as a date, the values compare as text.
                            return string.CompareOrdinal(x, y);
                        }
                        
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
