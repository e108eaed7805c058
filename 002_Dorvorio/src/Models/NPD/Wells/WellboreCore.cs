/*
 * Holds one core record of a wellbore, with its depth interval, length, sample availability and
 * dates. Every property is settable, and the constructor fills them all.
 */
using System;

namespace Dorvorio.Models.NPD.Wells
{
    /// <summary>
    /// One core taken from a wellbore.
    /// </summary>
    public class WellboreCore : IWellboreCore
    {
        public string WellboreName { get; set; }
        public int CoreNumber { get; set; }
        /// <summary>
        /// Top and bottom are in the unit held by CoreIntervalUnitOfMeasurement. Nothing here
        /// checks that top lies above bottom or that CoreTotalLength matches their difference.
        /// </summary>
        public double CoreIntervalTop { get; set; }
        public double CoreIntervalBottom { get; set; }
        public string CoreIntervalUnitOfMeasurement { get; set; }
        public double CoreTotalLength { get; set; }
        /// <summary>
        /// NumberOfCores is stored as given, separately from CoreNumber.
        /// </summary>
        public int NumberOfCores { get; set; }
        public int WellboreNpdId { get; set; }
        public string CoreSampleAvailable { get; set; }
        /// <summary>
        /// The date the core record was last updated in the registry.
        /// </summary>
        public DateTime CoreDate { get; set; }
        /// <summary>
        /// The date the registry data was synchronised.
        /// </summary>
        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// coreSampleAvailable comes before wellboreNpdId here, the reverse of the property order,
        /// so callers must follow the parameter list rather than the properties.
        /// </summary>
        public WellboreCore(string wellboreName, int coreNumber, double coreIntervalTop, double coreIntervalBottom,
            string coreIntervalUnitOfMeasurement, double coreTotalLength, int numberOfCores,
            string coreSampleAvailable, int wellboreNpdId, DateTime coreDate, DateTime dateUpdated)
        {
            WellboreName = wellboreName;
            CoreNumber = coreNumber;
            CoreIntervalTop = coreIntervalTop;
            CoreIntervalBottom = coreIntervalBottom;
            CoreIntervalUnitOfMeasurement = coreIntervalUnitOfMeasurement;
            CoreTotalLength = coreTotalLength;
            NumberOfCores = numberOfCores;
            CoreSampleAvailable = coreSampleAvailable;
            WellboreNpdId = wellboreNpdId;
            CoreDate = coreDate;
            DateUpdated = dateUpdated;
        }
    }
}
