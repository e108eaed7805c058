/*
 * A settable multipolygon outline of a licence area, carrying its licence, operator and activity
 * ids, status, grant, expiry, change, update and validity dates, operator name, activity, main
 * area and phase. Ids and dates are typed, but OriginalArea and InitialPeriod are strings, so
 * numeric use needs parsing.
 */
using System;
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Licences
{
    public interface ILicenceArea : IMultiPolygonObject
    {
        int ProductionLicenceId { get; set; }
        int LastOperatorId { get; set; }
        int IcaLicencingActivityId { get; set; }

        string Name { get; set; }
	    string Status { get; set; }
        string StatusCurrentArea { get; set; }
        DateTime DateGranted { get; set; }
        DateTime DateInitialPeriodExpires { get; set; }
        DateTime DateLastChanged { get; set; }
        DateTime DateUpdated { get; set; }
        DateTime DateValidTo { get; set; }
        string Stratigraphical { get; set; }
        string LastOperatorNameLong { get; set; }
        string InitialPeriod { get; set; }
        string LicensingActivityName { get; set; }
        string MainArea { get; set; }
        string OriginalArea { get; set; }
        string PhaseCurrent { get; set; }
    }
}
