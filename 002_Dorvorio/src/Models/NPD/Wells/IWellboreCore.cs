/*
 * A settable record of one core from a wellbore: its number, interval top and bottom, the
 * interval's unit of measure, total length, core count, NPD id, sample availability and dates.
 * Interval values carry no unit of their own, so CoreIntervalUnitOfMeasurement must be read with
 * them.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellboreCore
    {
        string WellboreName { get; set; }
        int CoreNumber { get; set; }
        double CoreIntervalTop { get; set; }
        double CoreIntervalBottom { get; set; }
        string CoreIntervalUnitOfMeasurement { get; set; }
        double CoreTotalLength { get; set; }
        int NumberOfCores { get; set; }
        int WellboreNpdId { get; set; }
        string CoreSampleAvailable { get; set; }
        DateTime CoreDate { get; set; }
        DateTime DateUpdated { get; set; }
    }
}
