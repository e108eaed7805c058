/*
 * A wellbore's history, held as an ordered list of history sections along with string update and
 * sync dates.
 */
using System.Collections.Generic;
using Dorvorio.Models.NPD.Common;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellHistory
    {
        string WellboreName { get; }
        IList<IHistorySection> Sections { get; }
        string HistoryDateUpdated { get; }
        string NpdSyncDate { get; }
    }

}
