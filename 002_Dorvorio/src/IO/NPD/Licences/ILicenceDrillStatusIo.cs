using System.Collections.Generic;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads LicenceDrillStatus records.
    /// </summary>
    public interface ILicenceDrillStatusIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<ILicenceDrillStatus> Load(string source);
    }
}
