// Stand-in for FlexFramework.Excel (Excel workbook reader), written from this project's calls.
using System;
using System.Collections.Generic;

namespace FlexFramework.Excel
{
    /// <summary>
    /// One sheet: its name and rows (row 1 of the sheet is Rows[0]); cells by address such as "B5".
    /// </summary>
    public class WorkSheet
    {
        internal WorkSheet(string name, List<Row> rows)
        {
            Name = name;
            Rows = rows;
        }

        /// <summary>Sheet name.</summary>
        public string Name { get; }

        /// <summary>The rows from row 1 to the last used row.</summary>
        public List<Row> Rows { get; }

        /// <summary>The cell at an A1-style address; an empty cell outside the used range.</summary>
        public Cell this[string address]
        {
            get
            {
                ParseAddress(address, out int row, out int column);
                return this[row, column];
            }
        }

        /// <summary>The cell at a zero-based row and column; an empty cell outside the used range.</summary>
        public Cell this[int row, int column] =>
            row >= 0 && row < Rows.Count && column >= 0 && column < Rows[row].Count ? Rows[row][column] : new Cell(null);

        private static void ParseAddress(string address, out int row, out int column)
        {
            int i = 0;
            column = 0;
            while (i < address.Length && char.IsLetter(address[i]))
            {
                column = column * 26 + (char.ToUpperInvariant(address[i]) - 'A' + 1);
                i++;
            }
            if (i == 0 || i == address.Length || !int.TryParse(address.Substring(i), out row))
            {
                throw new ArgumentException("Not a cell address: " + address, nameof(address));
            }
            row -= 1;
            column -= 1;
        }

        /// <inheritdoc />
        public override string ToString() => Name;
    }

    /// <summary>One row of cells.</summary>
    public class Row : List<Cell>
    {
        internal Row(IEnumerable<Cell> cells) : base(cells)
        {
        }
    }
}
