/*
 * A company's history, held as an ordered list of history sections along with a string update
 * date.
 */
using System.Collections.Generic;
using Dorvorio.Models.NPD.Common;

namespace Dorvorio.Models.NPD.Companies
{
    public interface ICompanyHistory
    {
        string CompanyName { get; }
        IList<IHistorySection> Sections { get; }
        string HistoryDateUpdated { get; }
    }
}
