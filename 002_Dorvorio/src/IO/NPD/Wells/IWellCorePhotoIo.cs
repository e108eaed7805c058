using System.Collections.Generic;
using Dorvorio.Models.NPD.Wells;

namespace Dorvorio.IO.NPD.Wells
{
    /// <summary>
    /// Reads WellboreCorePhoto records.
    /// </summary>
    public interface IWellCorePhotoIo
    {
        /// <summary>
        /// Reads every record from source.
        /// </summary>
        List<IWellboreCorePhoto> Load(string source);
    }
}
