/*
 * A read-only multipolygon outline for a discovery, carrying the discovery's names, status, owner,
 * company and HC type as strings and its discovery, field and company NPD ids as ints.
 * DiscoveryYear is a string here, while IDiscovery.Year is an int, so comparing the two needs a
 * conversion.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Discoveries
{
    public interface IDiscoveryArea : IMultiPolygonObject
    {
        string DiscoveryName { get;  }
        string CurrentActivityStatus { get; }
        string  WellboreName { get; }
        string DiscoveryYear { get;}
        string FieldName { get; }
        string DiscoveryDateFromIncludedInField { get;}
        string DiscoveryFactPageUrl { get; }
        string OwnerKind { get;}
        string OwnerName { get; }
        string CompanyLongName { get; }
        string DiscoveryHcType { get; }
        string NgpName { get; }
        string Area { get; }
        string DiscoveryResIncludedInDiscoveryName { get; }
        int DiscoveryNpdId { get; }
        int FieldNpdId { get; }
        int CompanyNpdId { get; }
    }
}
