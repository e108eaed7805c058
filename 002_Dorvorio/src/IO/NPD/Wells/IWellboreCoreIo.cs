using System.Collections.Generic;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Reads WellboreCore records.
    /// </summary>
    public interface IWellboreCoreIo
    {
        /// <summary>
        /// Reads every record from source.
        /// </summary>
        List<IWellboreCore> Load(string source);
    }
}
