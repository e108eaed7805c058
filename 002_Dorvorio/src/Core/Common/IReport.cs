using System.Collections.Generic;

namespace Dorvorio.Core.Common
{
    /// <summary>
    /// A table of attribute values: each row maps attribute names to their text values.
    /// </summary>
    public interface IReport : IEnumerable<IDictionary<string, string>>
    {
        /// <summary>
        /// Appends a row; the row is kept as given, not copied.
        /// </summary>
        void AddRow(IDictionary<string, string> row);

        /// <summary>The number of rows.</summary>
        int NumRows { get; }

        /// <summary>The row at the index, in the order the rows were added.</summary>
        IDictionary<string, string> this[int index] { get; }
    }
}
