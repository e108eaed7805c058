/*
 * Lists the available minerals; TryGetValues returns false when a mineral has no values.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;

namespace Dorvorio.Models.WellLogs
{
    public interface ICuttingsMineralLog
    {
        IEnumerable<Mineral> AvailableMinerals { get; }

        bool TryGetValues(Mineral mineral, out double[] values);
    }
}
