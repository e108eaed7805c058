using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.GeoJson
{
    public static class GeoJsonParsingUtils
    {
        /// <summary>
        /// When given a list of doubles that includes two coordinates, parse them into a GeoJSON Point and return it.
        /// This format of list comes from using the surveymonkey widget for creating GeoJSON features.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Point ParsePoint(IList<double[][]> points)
        {
            // Only the first entry of the list is read; any further entries are ignored, and an
            // empty list throws.
            var coords = points[0];
            // Latitude comes from the first value of the second array and longitude from the first
            // value of the first array, so each inner array must hold at least one value.
            var y = coords[1][0];
            var x = coords[0][0];
            return new Point(new Position(lat: y, lon: x, altitude: null));
        }

        /// <summary>
        /// When given a list of doubles that includes an list of coordinates parse them into a GeoJSON MultiPoint and return it.
        /// This format of list comes from using the surveymonkey widget for creating GeoJSON features.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static MultiPoint ParseMultiPoint(IList<double[][]> points)
        {
            IList<Point> point = new List<Point>();
            foreach (var coords in points)
            {
                // Each entry must have an inner array of at least three values; index 2 becomes
                // latitude and index 1 longitude, while index 0 is never read.
                var x = coords[0][2];
                var y = coords[0][1];
                // Unlike ParsePoint, this reads a single inner array per entry, so the two methods
                // expect differently shaped input.
                IPosition pos = new Position(lat: x, lon: y, altitude: null);
                var p = new Point(pos);
                point.Add(p);
            }

            return new MultiPoint(point);
        }

        /// <summary>
        /// When given a list of doubles that includes an list of coordinates parse them into a GeoJSON Polygon and return it.
        /// This format of list comes from using the surveymonkey widget for creating GeoJSON features.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Polygon? ParsePolygon(IList<double[][]>? points)
        {
            IList<IPosition> positions = new List<IPosition>();
            // A null list throws here despite the nullable parameter, and an empty list makes
            // First() below throw.
            foreach (var coords in points)
            {
                // swapped to accomodate user gps data.
                var x = coords[0][2];
                // Index 0 of the inner array is skipped, so each inner array needs at least three
                // values.
                var y = coords[0][1];
                IPosition pos = new Position(lat: x, lon: y, altitude: null);
                positions.Add(pos);
            }


            //positions must have the same start and end coords if not then add a connecting coordinate.
            if (!positions.First().Equals(positions.Last()))
            {
                var firstCoord = positions.First();
                positions.Add(firstCoord);
            }

            // The result is a single ring with no holes.
            return new Polygon(new List<LineString>() { new LineString(positions) });
        }

        /// <summary> Parses a list of points into a LineString
        /// </summary>
        /// <param name="points"> array outer most positions (assume 2 in nested)
        /// double[0] is longitude, double[1] is latitude
        /// </param>
        /// <returns></returns>
        public static LineString? ParseLineString(IList<double[][]> points)
        {
            IList<IPosition> positions = new List<IPosition>();
            for (int i = 0; i < points.Count; i++)
            {
                var array = points[i];

                // The array within an array (Position)
                for (int j = 0; j < array[1].Length; j++)
                {
                    var key = array[1][j];
                    var value = array[0][j];

                    // array[1] supplies latitudes and array[0] longitudes, pairwise by index
                    // across every entry in order.
                    var position = new Position(lat: key, lon: value, altitude: null);

                    positions.Add(position);
                }
            }

            //linestring is just a bunch of coordinates if it creates an odd shape then you are missing a coord.
            if (!positions.First().Equals(positions.Last()))
            {
                var firstCoord = positions.First();
                positions.Add(firstCoord);
            }

            return new LineString(positions);
        }




        /// <summary>
        /// Parses an list of list of numbers
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static MultiLineString ParseMultiLineString(IList<double[][]> points)
        {
            List<LineString> lineStrings = new();
            for (int coordSet = 0; coordSet < points.Count; coordSet++)
            {
                IList<IPosition> positions = new List<IPosition>();
                // Despite the names, index 1 holds latitudes and index 0 longitudes, matching the
                // lat/lon arguments below.
                var longitudes = points[coordSet][1];
                var latitudes = points[coordSet][0];
                for (int i = 0; i < longitudes.Length; i++)
                {
                    var lat = longitudes[i];
                    var lon = latitudes[i];
                    var pos = new Position(lat, lon, null);

                    positions.Add(pos);
                }

                // Every line is closed to its own start, and an entry with no positions throws at
                // First().
                if (!positions.First().Equals(positions.Last()))
                {
                    var firstCoord = positions.First();
                    positions.Add(firstCoord);
                }
                lineStrings.Add(new LineString(positions));
            }

            return new MultiLineString(lineStrings);
        }




        /// <summary>
        /// Parses an list of list of numbers
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static MultiPolygon ParseMultiPolygon(IList<double[][]> points)
        {
            List<Polygon> polygons = new();
            for (int coordSet = 0; coordSet < points.Count; coordSet++)
            {
                IList<IPosition> positions = new List<IPosition>();
                // Same layout as the multi-line parser: index 1 gives latitude, index 0 longitude,
                // one polygon per entry.
                var longitudes = points[coordSet][1];
                var latitudes = points[coordSet][0];
                for (int i = 0; i < longitudes.Length; i++)
                {
                    var lat = longitudes[i];
                    var lon = latitudes[i];
                    var pos = new Position(lat, lon, null);

                    positions.Add(pos);
                }

                // Each ring is closed separately so that every polygon has matching first and last
                // positions.
                if (!positions.First().Equals(positions.Last()))
                {
                    var firstCoord = positions.First();
                    positions.Add(firstCoord);
                }
                var polygon = new Polygon(new List<LineString>() { new LineString(positions) });

                polygons.Add(polygon);
            }

            return new MultiPolygon(polygons);
        }

        /// <summary>
        /// MultiLineString and MultiPolygon keep only their first part and drop the rest; an empty
        /// one gives null or throws.
        /// </summary>
        public static Polygon ToPolygon(IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                    return (Polygon)geo;
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                    // A LineString is used as the outer ring as it stands, with no check that it
                    // is closed.
                    return new Polygon(new[] { (LineString)geo });
                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    var multiLineString = (MultiLineString)geo;
                    return ToPolygon(multiLineString.Coordinates.FirstOrDefault());
                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    var multiPolygon = (MultiPolygon)geo;
                    return multiPolygon.Coordinates.FirstOrDefault();
                default:
                    throw new NotImplementedException($"{geo.Type}");
            }
        }

        /// <summary>
        /// Converts an <code>IGeometryObject</code> with type polygon, LineString or MultiLineString to a multiPolygon.
        /// For LineString the polygon has a single LineString, and for MultiLineString we take the first LineString.
        /// </summary>
        /// <param name="geo">Geographical object with type polygon, LineString or MultiLineString.</param>
        /// <returns></returns>
        public static MultiPolygon ToMultiPolygon(this IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    return (MultiPolygon)geo;
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                    return new MultiPolygon(new[] { ToPolygon(geo) });
                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    var multiLineString = (MultiLineString)geo;
                    // Each line of a MultiLineString becomes its own polygon here, unlike
                    // ToPolygon, which keeps only the first.
                    return new MultiPolygon(multiLineString.Coordinates.Select(ToPolygon));
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                    return new MultiPolygon(new[] { (Polygon)geo });
                default:
                    throw new NotImplementedException($"{geo.Type}");
            }
        }

        /// <summary>
        /// Transforms the <code>IGeometryObject</code> into its corresponding <code>GeoType</code>.
        /// </summary>
        /// <param name="geo"></param>
        /// <returns>The <code>GeoType</code></returns>
        /// <exception cref="NotImplementedException"></exception>
        public static GeoType GetGeoType(this IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.Point:
                    return GeoType.Point;
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                // Single and multi forms map to the same GeoType, so the conversion cannot be
                // reversed.
                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    return GeoType.Line;
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    return GeoType.Polygon;
                default:
                    // Point is mapped but MultiPoint falls through to this exception.
                    throw new NotImplementedException($"GeoType for {geo.Type} is not supported");
            }
        }

        /// <summary>
        /// Parses a string to an geometry object if it matches an supported Geo Type. Points, LineObjects, Polygons and the MultiTypes.
        /// </summary>
        /// <param name="geoString"></param>
        /// <returns>IGeometryObject</returns>
        public static IGeometryObject Parse(string geoString)
        {
            // Matching is by substring on the whole text, so any string containing "Point",
            // including inside a property, is taken as a point before polygons or lines are
            // checked.
            if (geoString.Contains("Point"))
            {
                // The multi form is checked first within each branch because "MultiPoint" also
                // contains "Point".
                return geoString.Contains("MultiPoint") ? JsonConvert.DeserializeObject<MultiPoint>(geoString) : JsonConvert.DeserializeObject<Point>(geoString);
            }

            if (geoString.Contains("Polygon"))
            {
                return geoString.Contains("MultiPolygon") ? JsonConvert.DeserializeObject<MultiPolygon>(geoString) : JsonConvert.DeserializeObject<Polygon>(geoString);
            }

            if (geoString.Contains("LineString"))
            {
                return geoString.Contains("MultiLineString") ? JsonConvert.DeserializeObject<MultiLineString>(geoString) : JsonConvert.DeserializeObject<LineString>(geoString);
            }
            throw new NotImplementedException("geoString doesn't match any supported geo-types");
        }


        /// <summary>
        /// Transforms the <code>IGeometryObject</code> into a list of <code>GeoCoord</code>.
        /// This is used to map between the GeoJSON geometry object and the geoCoding.
        /// </summary>
        /// <param name="geo" >The geometry.</param>
        /// <returns>A list of GeoCoords</returns>
        /// <exception cref="FormatException"></exception>
        public static List<LatLonCoordinate> GetCoordinates(IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.Point:
                    // A Point yields a one-item list so every case returns the same shape.
                    return GetLatLonCoordinates(((Point)geo).Coordinates);
                case GeoJSON.Net.GeoJSONObjectType.MultiPoint:
                    var coordinates = ((MultiPoint)geo).Coordinates.Select(x => x.Coordinates);
                    return GetLatLonCoordinates(coordinates.ToList());
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                    return GetLatLonCoordinates(((LineString)geo).Coordinates.ToList());
                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    return GetLatLonCoordinates(((MultiLineString)geo).Coordinates.SelectMany(x => x.Coordinates).ToList());
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                    return GetLatLonCoordinates(((Polygon)geo).Coordinates.SelectMany(x => x.Coordinates).ToList());
                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    // Ring and polygon structure is flattened away; closing positions appear twice
                    // in the result.
                    return GetLatLonCoordinates(((MultiPolygon)geo).Coordinates.SelectMany(x => x.Coordinates).SelectMany(x => x.Coordinates).ToList());
                default:
                    throw new FormatException($"{geo.Type} is not supported.");
            }
        }
        /// <summary>
        /// LatLonCoordinate only logs out-of-range values, so wrong-axis data passes through
        /// without failing.
        /// </summary>
        private static List<LatLonCoordinate> GetLatLonCoordinates(IPosition coordinate)
        {
            return new List<LatLonCoordinate>()
            {
                new LatLonCoordinate(coordinate.Latitude, coordinate.Longitude)
            };
        }
        private static List<LatLonCoordinate> GetLatLonCoordinates(List<IPosition> coordinates)
        {
            return coordinates.Select(x => new LatLonCoordinate(x.Latitude, x.Longitude)).ToList();
        }



        /// <summary>
        /// Transforms the <code>IGeometryObject</code> into a list of <code>Position</code>.
        /// The position contains the altitude, latitude, and longitude coordinates.
        /// </summary>
        /// <param name="geo">The geometry.</param>
        /// <returns>A list of Position</returns>
        /// <exception cref="NotSupportedException"></exception>
        public static IPosition[] GetPositions(IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSON.Net.GeoJSONObjectType.Point:
                    var point = (Point)geo;
                    return new[] { point.Coordinates };
                case GeoJSON.Net.GeoJSONObjectType.MultiPoint:
                    var multiPoint = (MultiPoint)geo;
                    return multiPoint.Coordinates.Select(x => x.Coordinates).ToArray();
                case GeoJSON.Net.GeoJSONObjectType.LineString:
                    var lineString = (LineString)geo;
                    return lineString.Coordinates.ToArray();
                case GeoJSON.Net.GeoJSONObjectType.MultiLineString:
                    var multiLineString = (MultiLineString)geo;
                    // Boundaries between lines, rings and polygons are lost in the flat array.
                    return multiLineString.Coordinates.SelectMany(x => x.Coordinates).ToArray();
                case GeoJSON.Net.GeoJSONObjectType.Polygon:
                    var polygon = (Polygon)geo;
                    return polygon.Coordinates.SelectMany(x => x.Coordinates).ToArray();
                case GeoJSON.Net.GeoJSONObjectType.MultiPolygon:
                    var multiPolygon = (MultiPolygon)geo;
                    return multiPolygon.Coordinates.SelectMany(x => x.Coordinates).SelectMany(x => x.Coordinates).ToArray();
                default:
                    throw new NotSupportedException($"GetPositions for {geo.Type} is not supported");
            }
        }

        public static string TryParseString(object? input)
        {
            // Null input gives an empty string rather than null.
            var result = "";
            if (input != null)
                result = input.ToString();
            return result;
        }

        public static string[] TryParseStringArray(object? input)
        {
            var parsedResult = new string[] { };
            if (input != null)
                parsedResult = JsonConvert.DeserializeObject<string[]>(input.ToString());
            return parsedResult;
        }
    }

    /// <summary>
    /// Represents a latitude and longitude coordinate.
    /// </summary>
    public class LatLonCoordinate
    {
        public double Latitude { get; }
        public double Longitude { get; }

        public LatLonCoordinate(double latitude, double longitude)
        {
            // Out-of-range values are only written to the console and are still stored.
            GuardInRange(nameof(Latitude), latitude, min: -90, max: 90);
            GuardInRange(nameof(Longitude), longitude, min: -180, max: 180);

            Latitude = latitude;
            Longitude = longitude;
        }

        private static void GuardInRange(string name, double value, double min, double max)
        {
            if (value < min || max < value)
                Console.WriteLine($"{name} must be in range [{min}; {max}], but was {value}.");
        }

        public override string ToString()
        {
            // Two decimals, so nearby points can print the same.
            return $"Lat: {Latitude:0.00}  Lon: {Longitude:0.00}";
        }
    }

    /// <summary>
    /// No zone or range checks are made; the values are stored as given.
    /// </summary>
    public class UtmCoordinate
    {
        public double UtmX { get; }
        public double UtmY { get; }
        public double Depth { get; }
        public int UtmZone { get; }

        public UtmCoordinate(double utmX, double utmY, double depth, int utmZone)
        {
            UtmX = utmX;
            UtmY = utmY;
            Depth = depth;
            UtmZone = utmZone;
        }
        public override string ToString()
        {
            return $"UtmX: {UtmX:0.00}  UtmY: {UtmY:0.00}  Depth: {Depth:0.00}";
        }
    }

}
