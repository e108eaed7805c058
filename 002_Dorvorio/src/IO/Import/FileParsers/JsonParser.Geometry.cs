using System.Collections.Generic;
using System.Globalization;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json.Linq;

namespace Dorvorio.IO.Import.FileParsers
{
    /// <summary>
    /// The point and line geometries of Esri-style JSON: each coordinate array holds x (longitude)
    /// then y (latitude), read with the invariant culture as ParsePolygon does.
    /// </summary>
    public partial class JsonParser
    {
        /// <summary>
        /// The first coordinate pair as a point.
        /// </summary>
        private static Point ParsePoint(List<JArray> value)
        {
            return new Point(ToPosition(value[0]));
        }

        /// <summary>
        /// Every coordinate pair as one point of a multipoint.
        /// </summary>
        private static MultiPoint ParseMultiPoint(List<JArray> value)
        {
            var points = new List<Point>();
            foreach (JArray item in value)
            {
                points.Add(new Point(ToPosition(item)));
            }
            return new MultiPoint(points);
        }

        /// <summary>
        /// The coordinate pairs, in order, as one line.
        /// </summary>
        private static LineString ParseLineString(List<JArray> value)
        {
            var positions = new List<Position>();
            foreach (JArray item in value)
            {
                positions.Add(ToPosition(item));
            }
            return new LineString(positions);
        }

        private static Position ToPosition(JArray item)
        {
            double latitude = double.Parse(item[1].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
            double longitude = double.Parse(item[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture);
            return new Position(latitude, longitude, (double?)null);
        }
    }
}
