using System.Collections.Generic;
using Dorvorio.Models.NPD.Common;

namespace Dorvorio.Models.NPD.Wells
{
    /// <summary>
    /// The history text of a wellbore, split into sections; dates are kept as read.
    /// </summary>
    public class WellHistory : IWellHistory
    {
        public string WellboreName { get; }
        public IList<IHistorySection> Sections { get; }
        public string HistoryDateUpdated { get; }
        public string NpdSyncDate { get; }

        public WellHistory(string wellboreName, IList<IHistorySection> sections, string historyDateUpdated,
            string npdSyncDate)
        {
            WellboreName = wellboreName;
            Sections = sections ?? new List<IHistorySection>();
            HistoryDateUpdated = historyDateUpdated;
            NpdSyncDate = npdSyncDate;
        }
    }
}
