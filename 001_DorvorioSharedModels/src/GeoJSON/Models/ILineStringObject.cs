/*
 * Contract for objects that can present their geometry as a GeoJSON.Net LineString.
 */
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models;

public interface ILineStringObject
{
    LineString GetLineString();
}
