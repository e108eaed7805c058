using System.Collections.Generic;
using Dorvorio.Models.NPD.Companies;

namespace Dorvorio.IO.NPD.Companies
{
    /// <summary>
    /// Reads each company's share of the field reserves.
    /// </summary>
    public interface ICompanyReservesIo
    {
        /// <summary>
        /// Reads every reserve share from the file at source.
        /// </summary>
        IList<ICompanyReserve> Load(string source);
    }
}
