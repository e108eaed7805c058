using System.Collections.Generic;
using Dorvorio.Models.NPD.Licences;

namespace Dorvorio.IO.NPD.Licences
{
    /// <summary>
    /// Reads LicenceLicensee records.
    /// </summary>
    public interface ILicenceLicenceeIo
    {
        /// <summary>
        /// Reads every record from the file at source.
        /// </summary>
        IList<ILicenceLicensee> Load(string source);
    }
}
