using System.Collections;
using System.Collections.Generic;

namespace Dorvorio.Core.Common
{
    /// <summary>
    /// The managers' report: rows of attribute name to value, in the order they were added.
    /// </summary>
    public class Report : IReport
    {
        private readonly List<IDictionary<string, string>> _rows;

        /// <summary>
        /// An empty report.
        /// </summary>
        public Report()
        {
            _rows = new List<IDictionary<string, string>>();
        }

        /// <summary>
        /// An empty report with room for the expected number of rows.
        /// </summary>
        public Report(int capacity)
        {
            _rows = new List<IDictionary<string, string>>(capacity);
        }

        /// <summary>
        /// A report of one row.
        /// </summary>
        public Report(IDictionary<string, string> row) : this()
        {
            AddRow(row);
        }

        public void AddRow(IDictionary<string, string> row)
        {
            _rows.Add(row);
        }

        public int NumRows => _rows.Count;

        public IDictionary<string, string> this[int index] => _rows[index];

        public IEnumerator<IDictionary<string, string>> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
