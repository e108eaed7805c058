using System;
using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// A production licence; the readers fill its properties one by one.
    /// </summary>
    public class Licence : ILicence
    {
        /// <summary>
        /// The date given to blank date columns: an open end, later than any real date.
        /// </summary>
        public static readonly DateTime DATE_NOT_SPECIFIED = DateTime.MaxValue;

        public string ProductionLicense { get; set; }
        public string LicensingActivity { get; set; }
        public string MainArea { get; set; }
        public string Status { get; set; }
        public string StratigraphicalLicencing { get; set; }
        public DateTime DateGranted { get; set; }
        public DateTime ProductionLicenceExpiryDate { get; set; }
        public double OriginalAreaKm2 { get; set; }
        public double CurrentAreaKm2 { get; set; }
        public string CurrentPhase { get; set; }
        public int ProductionLicenceId { get; set; }
        public string FactPage { get; set; }
        public string FactMaps { get; set; }
        public DateTime DateMainLevelUpdated { get; set; }
        public DateTime DateAllUpdated { get; set; }
        public DateTime DateSynchedNpd { get; set; }
        public IList<ILicenceArea> LicenceAreas { get; set; } = new List<ILicenceArea>();
    }
}
