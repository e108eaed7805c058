/*
 * A settable multipolygon outline of a field, carrying its name, status, discovery wellbore and
 * year, fact and map URLs, owner kind, company, HC type, main area, supply base, and field,
 * wellbore and company NPD ids. FieldDiscoveryYear is an int, unlike the string DiscoveryYear on
 * IDiscoveryArea.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Fields
{
    public interface IFieldArea : IMultiPolygonObject
    {
        string FieldName { get; set; }
        string CurrentActivityStatus { get; set; }
        string WellboreName { get; set; }
        int FieldDiscoveryYear { get; set; }
        string FieldFactUrl { get; set; }
        string FieldMapUrl { get; set; }
        string FieldOwnerKind { get; set; }
        string CompanyLongName { get; set; }
        string FieldHydrocarbonType { get; set; }
        string MainArea { get; set; }
        string MainSupplyBase { get; set; }
        int FieldNpdId { get; set; }
        int WellboreNpdId { get; set; }
        int CompanyNpdId { get; set; }
    }
}
