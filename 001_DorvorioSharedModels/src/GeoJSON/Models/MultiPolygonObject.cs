/*
 * Wraps a MultiPolygon, given directly or parsed from nested coordinate arrays, as a
 * BaseGeoJsonObject.
 */
using System.Collections.Generic;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models
{
    public class MultiPolygonObject : BaseGeoJsonObject
    {
        public override sealed GeoJSONObject Geometry { get; set; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiPolygon;

        public MultiPolygon GetMultiPolygon()
        {
            return (MultiPolygon)Geometry;
        }
        public MultiPolygonObject(MultiPolygon geometry)
        {
            Geometry = geometry;
        }
        public MultiPolygonObject(IList<double[][]> points)
        {
            // Each outer entry becomes a single-ring polygon, with index 1 as latitudes and index
            // 0 as longitudes, closed by repeating its first position.
            Geometry = GeoJsonParsingUtils.ParseMultiPolygon(points);
        }
    }
}
