using System.Collections.Generic;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads OfferedLicenceArea records.
    /// </summary>
    public interface IOfferedLicenceAreaIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<IOfferedLicenceArea> Load(string source);
    }
}
