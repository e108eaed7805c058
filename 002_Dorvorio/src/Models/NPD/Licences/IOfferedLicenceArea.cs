/*
 * A multipolygon outline of an offered licence area with an id, Strat and PL_nr.
 */
using Dorvorio.Shared.Models.GeoJson.Models;

namespace Dorvorio.Models.NPD.Licences
{
    public interface IOfferedLicenceArea : IMultiPolygonObject
    {
        int Id { get; set; }
        string Strat { get; set; }
        string PL_nr { get; set; }
    }
}
