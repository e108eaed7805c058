using System.Collections.Generic;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads LicenceArea records.
    /// </summary>
    public interface ILicenceAreaIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<ILicenceArea> Load(string source);
    }
}
