using System.Collections.Generic;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Reads WellHistory records.
    /// </summary>
    public interface IWellHistoryIo
    {
        /// <summary>
        /// Reads every record from source.
        /// </summary>
        List<IWellHistory> Load(string source);
    }
}
