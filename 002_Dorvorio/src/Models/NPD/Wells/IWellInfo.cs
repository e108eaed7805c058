/*
 * A settable point object holding the full attribute set of one wellbore: ids and names, field and
 * licence, operator and facilities, dates, content and status, depths, formations and ages, many
 * URL fields, and a run of Has flags saying which kinds of data exist. Position is exposed three
 * ways, through the point geometry, through Latitude and Longitude, and through UTM coordinates
 * with zone and datum; the interface itself does not relate them.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Wells
{
    public interface IWellInfo : IPointObject
    {
        /// <summary>
        /// Two separate integer ids; the interface does not say how they relate.
        /// </summary>
        int ObjectId { get; set; }
        int IdWellbore { get; set; }
        string WellName { get; set; }
        string WellboreName { get; set; }
        string Field { get; set; }
        string ProductionLicense { get; set; }
        string WellType { get; set; }
        string DrillingOperator { get; set; }
        bool IsMultilateral { get; set; }
        string DrillingFacility { get; set; }
        string ProductionFacility { get; set; }
        /// <summary>
        /// Dates are strings here, while EntryYear and CompletionYear are ints, so any date
        /// arithmetic needs parsing first.
        /// </summary>
        string EntryDate { get; set; }
        string CompletionDate { get; set; }
        string Content { get; set; }
        string Status { get; set; }
        int PlotSymbol { get; set; }
        string Purpose { get; set; }
        double WaterDepth { get; set; }
        string FactUrl { get; set; }
        string MapUrl { get; set; }
        string DiscosWellbore { get; set; }
        string DiskosUrl { get; set; }
        string DrillingPermit { get; set; }
        double FinalVerticalDepth { get; set; }
        string FormationAtTd { get; set; }
        string FormationAtHc1 { get; set; }
        string FormationAtHc2 { get; set; }
        string FormationAtHc3 { get; set; }
        string ProductionLicenseUrl { get; set; }
        string LicenseRound { get; set; }
        /// <summary>
        /// A block of availability flags, one per kind of wellbore data, so a UI can check whether
        /// data exists before asking for it.
        /// </summary>
        bool HasCasingAndLot { get; set; }
        bool HasCompletionLog { get; set; }
        bool HasCorePhoto { get; set; }
        bool HasCores { get; set; }
        bool HasCuttings { get; set; }
        bool HasDocumetationByLicense { get; set; }
        bool HasDrillStemTest { get; set; }
        bool HasFormationTops { get; set; }
        bool HasGeochemicalInfo { get; set; }
        bool HasLogs { get; set; }
        bool HasMud { get; set; }
        bool HasNpdPaper { get; set; }
        bool HasOilSample { get; set; }
        bool HasOldWellDataSummarySheet { get; set; }
        bool HasPalySlide { get; set; }
        bool HasWellboreHistory { get; set; }
        string CRSMPLAVAI { get; set; }
        string CTSMPLAVAI { get; set; }
        /// <summary>
        /// A second set of URL strings alongside FactUrl, MapUrl, DiskosUrl and
        /// ProductionLicenseUrl; each is set on its own.
        /// </summary>
        string FactUrl2 { get; set; }
        string MapUrl2 { get; set; }
        string DiscUrl2 { get; set; }
        string ProductionLicenseUrl2 { get; set; }
        string CompletionDateGis { get; set; }
        string EntryDateGis { get; set; }
        string Date_Uploaded { get; set; }
        double Latitude { get; set; }
        double Longitude { get; set; }
	    bool IsSubsea { get; set; }
	    string Discovery { get; set; }
	    bool IsDiscoveryWellbore { get; set; }
	    double KbElevation { get; set; }
	    double TotalDepth { get; set; }
	    double KickOffPoint { get; set; }
	    string MainArea { get; set; }
        string TypeOfDrillingFacility { get; set; }
        bool IsDrillingFacilityMovable { get; set; }
	    int EntryYear { get; set; }
	    int CompletionYear { get; set; }
        string GeodeticDatum { get; set; }
        /// <summary>
        /// UTM easting and northing are only meaningful together with UtmZone and GeodeticDatum.
        /// </summary>
        double UtmXEw { get; set; }
        double UtmYNs { get; set; }
        int UtmZone { get; set; }
        double BottomHoleTemperature { get; set; }
        string SeismicLocation { get; set; }
        double MaxInclination { get; set; }
        string AgeAtTd { get; set; }
        string AgeOfFormationWithHc1 { get; set; }
        string AgeOfFormationWithHc2 { get; set; }
        string AgeOfFormationWithHc3 { get; set; }
    }
}
