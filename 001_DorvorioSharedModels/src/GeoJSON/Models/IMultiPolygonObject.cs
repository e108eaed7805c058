/*
 * Contract for objects that can present their geometry as a GeoJSON.Net MultiPolygon.
 */
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models;

public interface IMultiPolygonObject
{
    MultiPolygon GetMultiPolygon();
}
