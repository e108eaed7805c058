/*
 * Wraps a MultiLineString, given directly or parsed from nested coordinate arrays, as a
 * BaseGeoJsonObject.
 */
using System.Collections.Generic;
using GeoJSON.Net;
using GeoJSON.Net.Geometry;

namespace Dorvorio.Shared.Models.GeoJson.Models
{
    public class MultiLineObject : BaseGeoJsonObject
    {
        public override sealed GeoJSONObject Geometry { get; set; }
        public override GeoJSONObjectType Type => GeoJSONObjectType.MultiLineString;

        public MultiLineString GetMultiLineString()
        {
            return (MultiLineString)Geometry;
        }
        public MultiLineObject(MultiLineString line)
        {
            Geometry = line;
        }
        public MultiLineObject(IList<double[][]> points)
        {
            // Each outer entry becomes one line, with index 1 as latitudes and index 0 as
            // longitudes, closed by repeating its first position.
            Geometry = GeoJsonParsingUtils.ParseMultiLineString(points);
        }
    }
}
