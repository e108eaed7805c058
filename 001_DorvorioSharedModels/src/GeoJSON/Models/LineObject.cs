/*
 * Wraps a LineString, given directly or parsed from nested coordinate arrays, as a
 * BaseGeoJsonObject.
 */
using System.Collections.Generic;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models
{
    public class LineObject : BaseGeoJsonObject
    {
        public override sealed GeoJSONObject Geometry { get; set; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.LineString;

        public LineString GetLineString()
        {
            return (LineString)Geometry;
        }
        public LineObject(LineString geometry)
        {
            Geometry = geometry;
        }
        public LineObject(IList<double[][]> points)
        {
            // The parser pairs array[1] latitudes with array[0] longitudes and repeats the first
            // position if the ends differ.
            Geometry = GeoJsonParsingUtils.ParseLineString(points);
        }
    }
}
