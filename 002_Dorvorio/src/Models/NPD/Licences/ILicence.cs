/*
 * A settable record of a production licence: its name, activity, area, status, grant and expiry
 * dates, original and current area in km2, phase, id, fact page and map links, and update and sync
 * dates. It also owns a replaceable list of the licence's area outlines.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.NPD.Licences
{
    public interface ILicence
    {
        string ProductionLicense { get; set; }
        string LicensingActivity { get; set; }
        string MainArea { get; set; }
        string Status { get; set; }
        string StratigraphicalLicencing { get; set; }
        DateTime DateGranted { get; set; }
        DateTime ProductionLicenceExpiryDate { get; set; }
        /// <summary>
        /// Areas here are doubles in km2, while ILicenceArea.OriginalArea is a string.
        /// </summary>
        double OriginalAreaKm2 { get; set; }
        double CurrentAreaKm2 { get; set; }
        string CurrentPhase { get; set; }
        int ProductionLicenceId { get; set; }
        string FactPage { get; set; }
        string FactMaps { get; set; }
        DateTime DateMainLevelUpdated { get; set; }
        DateTime DateAllUpdated { get; set; }
        DateTime DateSynchedNpd { get; set; }
        IList<ILicenceArea> LicenceAreas { get; set; }

    }
}
