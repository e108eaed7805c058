/*
 * Adds wellbore registry attributes to a point placed on the map. The constructor hands latitude
 * and longitude to the PointObject base and also stores them, with the wellbore name, in this
 * class. Every other attribute is a settable property that readers fill in after construction, and
 * nothing here derives one property from another.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Wells
{
    /// <summary>
    /// A wellbore point; the readers set the registry attributes after building it from its name and
    /// position.
    /// </summary>
    public class WellInfo : PointObject, IWellInfo
    {
        public int ObjectId { get; set; }
        public int IdWellbore { get; set; }
        public string WellName { get; set; }
        public string WellboreName { get; set; }
        public string Field { get; set; }
        public string ProductionLicense { get; set; }
        public string WellType { get; set; }
        public string DrillingOperator { get; set; }
        /// <summary>
        /// IsMultilateral and the Has flags start false and stay false unless a reader sets them.
        /// </summary>
        public bool IsMultilateral { get; set; }
        public string DrillingFacility { get; set; }
        public string ProductionFacility { get; set; }
        /// <summary>
        /// Entry and completion dates are kept as text. EntryYear and CompletionYear are separate
        /// integers that nothing here keeps in step with them.
        /// </summary>
        public string EntryDate { get; set; }
        public string CompletionDate { get; set; }
        public string Content { get; set; }
        public string Status { get; set; }
        public int PlotSymbol { get; set; }
        public string Purpose { get; set; }
        /// <summary>
        /// WaterDepth, FinalVerticalDepth, TotalDepth, KbElevation and KickOffPoint are plain
        /// doubles with no unit recorded in this class.
        /// </summary>
        public double WaterDepth { get; set; }
        /// <summary>
        /// FactUrl2, MapUrl2, DiscUrl2 and ProductionLicenseUrl2 are separate strings, not derived
        /// from the first set of URLs.
        /// </summary>
        public string FactUrl { get; set; }
        public string MapUrl { get; set; }
        public string DiscosWellbore { get; set; }
        public string DiskosUrl { get; set; }
        public string DrillingPermit { get; set; }
        public double FinalVerticalDepth { get; set; }
        public string FormationAtTd { get; set; }
        public string FormationAtHc1 { get; set; }
        public string FormationAtHc2 { get; set; }
        public string FormationAtHc3 { get; set; }
        public string ProductionLicenseUrl { get; set; }
        public string LicenseRound { get; set; }
        public bool HasCasingAndLot { get; set; }
        public bool HasCompletionLog { get; set; }
        public bool HasCorePhoto { get; set; }
        public bool HasCores { get; set; }
        public bool HasCuttings { get; set; }
        public bool HasDocumetationByLicense { get; set; }
        public bool HasDrillStemTest { get; set; }
        public bool HasFormationTops { get; set; }
        public bool HasGeochemicalInfo { get; set; }
        public bool HasLogs { get; set; }
        public bool HasMud { get; set; }
        public bool HasNpdPaper { get; set; }
        public bool HasOilSample { get; set; }
        public bool HasOldWellDataSummarySheet { get; set; }
        public bool HasPalySlide { get; set; }
        public bool HasWellboreHistory { get; set; }
        public string CRSMPLAVAI { get; set; }
        public string CTSMPLAVAI { get; set; }
        public string FactUrl2 { get; set; }
        public string MapUrl2 { get; set; }
        public string DiscUrl2 { get; set; }
        public string ProductionLicenseUrl2 { get; set; }
        /// <summary>
        /// The GIS date strings are separate from EntryDate and CompletionDate and are not kept in
        /// step with them.
        /// </summary>
        public string CompletionDateGis { get; set; }
        public string EntryDateGis { get; set; }
        public string Date_Uploaded { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool IsSubsea { get; set; }
        public string Discovery { get; set; }
        public bool IsDiscoveryWellbore { get; set; }
        public double KbElevation { get; set; }
        public double TotalDepth { get; set; }
        public double KickOffPoint { get; set; }
        public string MainArea { get; set; }
        public string TypeOfDrillingFacility { get; set; }
        public bool IsDrillingFacilityMovable { get; set; }
        public int EntryYear { get; set; }
        public int CompletionYear { get; set; }
        public string GeodeticDatum { get; set; }
        /// <summary>
        /// UTM easting, northing and zone are stored independently of Latitude and Longitude; this
        /// class never converts between them.
        /// </summary>
        public double UtmXEw { get; set; }
        public double UtmYNs { get; set; }
        public int UtmZone { get; set; }
        public double BottomHoleTemperature { get; set; }
        public string SeismicLocation { get; set; }
        public double MaxInclination { get; set; }
        public string AgeAtTd { get; set; }
        public string AgeOfFormationWithHc1 { get; set; }
        public string AgeOfFormationWithHc2 { get; set; }
        public string AgeOfFormationWithHc3 { get; set; }

        /// <summary>
        /// A wellbore at latitude and longitude in decimal degrees.
        /// </summary>
        public WellInfo(string wellboreName, double latitude, double longitude) : base(latitude, longitude)
        {
            WellboreName = wellboreName;
            // These are copies: assigning Latitude or Longitude later changes only these
            // properties, not the values already given to the base constructor.
            Latitude = latitude;
            Longitude = longitude;
        }
    }
}
