// Stand-in for SLS Widgets Table (SLS.Widgets.Table, a data table for Unity UI), written from this project's calls.
using System.Collections;
using System.Collections.Generic;

namespace SLS.Widgets.Table
{
    /// <summary>One row of data: a unique id and the cell values in column order.</summary>
    public class Datum
    {
        /// <summary>Unique id of the row.</summary>
        public string uid;

        /// <summary>Cell values, one per column.</summary>
        public List<string> elements = new List<string>();

        /// <summary>Whether this is a body (data) row, not the header.</summary>
        public bool isBody;

        /// <summary>A new body row with the given id.</summary>
        public static Datum Body(string uid)
        {
            return new Datum { uid = uid, isBody = true };
        }

        /// <summary>The header row.</summary>
        internal static Datum Header()
        {
            return new Datum { uid = "Header", isBody = false };
        }
    }

    /// <summary>The table's rows of data; the table shows changes at the end of the frame (or on DirtyNow).</summary>
    public class DatumList : IEnumerable<Datum>
    {
        private readonly List<Datum> _items = new List<Datum>();
        private readonly Table _table;

        internal DatumList(Table table)
        {
            _table = table;
        }

        /// <summary>Number of rows.</summary>
        public int Count => _items.Count;

        /// <summary>Row at an index.</summary>
        public Datum this[int index] => _items[index];

        /// <summary>Adds a row. The flag is taken for the callers' sake: the table re-renders once at the end of the frame either way.</summary>
        public void Add(Datum datum, bool silent = false)
        {
            _items.Add(datum);
            _table.OnDataChanged();
        }

        /// <summary>Removes a row.</summary>
        public bool Remove(Datum datum)
        {
            bool removed = _items.Remove(datum);
            if (removed) _table.OnDataChanged();
            return removed;
        }

        /// <summary>Removes all rows (re-rendered at the end of the frame, like Add).</summary>
        public void Clear(bool silent = false)
        {
            _items.Clear();
            _table.OnDataChanged();
        }

        /// <inheritdoc />
        public IEnumerator<Datum> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>A column: its header, width and alignment.</summary>
    public class Column
    {
        /// <summary>Horizontal text alignment.</summary>
        public enum HorAlignment
        {
            LEFT,
            CENTER,
            RIGHT
        }

        /// <summary>Index of the column.</summary>
        public int idx;

        /// <summary>Header text.</summary>
        public string headerText;

        /// <summary>Key of the header icon in the table's icon set, or null for none.</summary>
        public string headerIcon;

        /// <summary>Alignment of the column's text.</summary>
        public HorAlignment horAlignment = HorAlignment.CENTER;

        /// <summary>Fixed width, or -1 to measure.</summary>
        public float columnWidth = -1;

        /// <summary>Minimum width, or -1 for none.</summary>
        public float minWidth = -1;

        /// <summary>Width measured by the render engine (header and cell texts), once it has run.</summary>
        public float? rawWidth;
    }
}
