/*
 * Abstract base for geometry wrappers: each subclass holds a GeoJSON geometry and reports one
 * fixed GeoJSON type.
 */
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models
{
    public abstract class BaseGeoJsonObject : IGeometryObject
    {
        public abstract GeoJSONObject Geometry { get; set; }
        public abstract GeoJSONObjectType Type { get; }

        protected BaseGeoJsonObject()
        {
        }
    }
}
