using System.Collections.Generic;
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Fields
{
    /// <summary>
    /// A field outline: the registry attributes and the multipolygon parsed from its WKT.
    /// </summary>
    public class FieldArea : MultiPolygonObject, IFieldArea
    {
        public string FieldName { get; set; }
        public string CurrentActivityStatus { get; set; }
        public string WellboreName { get; set; }
        public int FieldDiscoveryYear { get; set; }
        public string FieldFactUrl { get; set; }
        public string FieldMapUrl { get; set; }
        public string FieldOwnerKind { get; set; }
        /// <summary>
        /// Owner name as given in the outline file.
        /// </summary>
        public string FieldOwnerName { get; set; }
        public string CompanyLongName { get; set; }
        public string FieldHydrocarbonType { get; set; }
        public string MainArea { get; set; }
        public string MainSupplyBase { get; set; }
        public int FieldNpdId { get; set; }
        public int WellboreNpdId { get; set; }
        public int CompanyNpdId { get; set; }

        /// <summary>
        /// The columns in the order the CSV reader passes them; each coordinate array becomes one
        /// polygon.
        /// </summary>
        public FieldArea(string fieldName, string fieldHydrocarbonType, string currentActivityStatus,
            string companyLongName, string mainArea, int fieldDiscoveryYear, string mainSupplyBase,
            string wellboreName, string fieldFactUrl, string fieldOwnerKind, string fieldOwnerName,
            int fieldNpdId, int wellboreNpdId, int companyNpdId, IList<double[][]> geometry) : base(geometry)
        {
            FieldName = fieldName;
            FieldHydrocarbonType = fieldHydrocarbonType;
            CurrentActivityStatus = currentActivityStatus;
            CompanyLongName = companyLongName;
            MainArea = mainArea;
            FieldDiscoveryYear = fieldDiscoveryYear;
            MainSupplyBase = mainSupplyBase;
            WellboreName = wellboreName;
            FieldFactUrl = fieldFactUrl;
            FieldOwnerKind = fieldOwnerKind;
            FieldOwnerName = fieldOwnerName;
            FieldNpdId = fieldNpdId;
            WellboreNpdId = wellboreNpdId;
            CompanyNpdId = companyNpdId;
        }
    }
}
