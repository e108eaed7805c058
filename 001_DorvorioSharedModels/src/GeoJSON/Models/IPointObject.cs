/*
 * Contract for objects that can present their geometry as a GeoJSON.Net Point.
 */
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models;

public interface IPointObject
{
    Point GetPoint();
}
