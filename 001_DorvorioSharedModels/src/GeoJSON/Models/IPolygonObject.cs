/*
 * Contract for objects that can present their geometry as a GeoJSON.Net Polygon.
 */
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models;

public interface IPolygonObject
{
    Polygon GetPolygon();
}
