/*
 * Converts GeoJSON.Net geometries into the project's coordinate types and derives summary values
 * from them: flattened position lists, midpoints, bounding boxes, validity checks, CRS names, and
 * typed geometry parsed from JSON text. Most geometry methods switch on geo.Type, cast to the
 * concrete class, and flatten nested lines or rings into one position sequence, so a polygon's
 * holes and every part of a multi-geometry count the same as its outer boundary. GetPositions
 * feeds GetBboxCoordinates and HasValidGeometry, and the midpoint methods hand flattened positions
 * to GeoConversions.Centroid. Positions are read latitude first, longitude second throughout, and
 * the class keeps no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GeoJSON.Net;
using GeoJSON.Net.CoordinateReferenceSystem;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.GeoJson;
using Mapbox.Utils;
using Newtonsoft.Json;

namespace Dorvorio.IO.utils
{
    public static class GeoJsonUtils
    {
        #region Serialization

        /// <summary>
        /// Writes the object as JSON with default JsonSerializer settings; File.Create replaces any
        /// existing file at the path.
        /// </summary>
        public static void SerializeAsJson(string path, object toBeSerialized)
        {
            var serializer = new JsonSerializer();

            // Disposing the writer at the end of the using block flushes the buffered text and
            // closes the file.
            using (var sw = new StreamWriter(File.Create(path), Encoding.UTF8))
            {
                serializer.Serialize(sw, toBeSerialized);
            }
        }

        #endregion

        #region String helpers

        public static string StringEncodingConvert(
            string strText, string strSrcEncoding
        )
        {
            // Encoding.GetEncoding throws ArgumentException for an unknown encoding name.
            Encoding srcEncoding = Encoding.GetEncoding(strSrcEncoding);
            // Characters the source encoding cannot represent are replaced by its fallback
            // characters at this step, so they stay lost after conversion.
            byte[] bytes = srcEncoding.GetBytes(strText);
            byte[] convertedBytes = Encoding.Convert(
                srcEncoding, Encoding.UTF8, bytes
            );

            return Encoding.UTF8.GetString(convertedBytes);
        }

        #endregion

        #region Extraction coordinates

        /// <summary>
        /// Except for Point, the result is a deferred LINQ query, so it reads the geometry again
        /// each time it is enumerated. Types outside the six simple geometries throw
        /// FormatException.
        /// </summary>
        public static IEnumerable<LatLonCoordinate> GetCoordinates(this IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.Point:
                    var p = (Point)geo;
                    return new[] { ToLatLonCoordinate(p.Coordinates) };
                case GeoJSONObjectType.MultiPoint:
                    return GetLatLonCoordinates(((MultiPoint)geo).Coordinates.Select(x => x.Coordinates));
                case GeoJSONObjectType.LineString:
                    return GetLatLonCoordinates(((LineString)geo).Coordinates);
                case GeoJSONObjectType.MultiLineString:
                    return GetLatLonCoordinates(((MultiLineString)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.Polygon:
                    // All rings are flattened together, so interior rings are included with the
                    // outer one.
                    return GetLatLonCoordinates(((Polygon)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.MultiPolygon:
                    return GetLatLonCoordinates(((MultiPolygon)geo).Coordinates.SelectMany(x => x.Coordinates.SelectMany(x => x.Coordinates)));

                default:
                    throw new FormatException(string.Format("{0} is not supported.", geo.Type));
            }
        }

        /// <summary>
        /// Latitude goes into x and longitude into y.
        /// </summary>
        public static Vector2d ToVector2d(this IPosition coord)
        {
            return new Vector2d(coord.Latitude, coord.Longitude);
        }

        #region Helpers

        public static LatLonCoordinate ToLatLonCoordinate(this IPosition coordinate)
        {
            return new LatLonCoordinate(coordinate.Latitude, coordinate.Longitude);
        }

        /// <summary>
        /// Projects lazily, one LatLonCoordinate per position, in input order.
        /// </summary>
        private static IEnumerable<LatLonCoordinate> GetLatLonCoordinates(this IEnumerable<IPosition> coordinates)
        {
            return coordinates.Select(x => ToLatLonCoordinate(x));
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns the geometry's own positions, not copies of them; Point yields a single-element
        /// array. Any other type throws NotSupportedException, which GetBboxCoordinates and
        /// HasValidGeometry pass on to their callers.
        /// </summary>
        public static IEnumerable<IPosition> GetPositions(this IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.Point:
                    var p = (Point)geo;
                    return new[] { p.Coordinates };
                case GeoJSONObjectType.MultiPoint:
                    return ((MultiPoint)geo).Coordinates.Select(x => x.Coordinates);
                case GeoJSONObjectType.LineString:
                    return ((LineString)geo).Coordinates;
                case GeoJSONObjectType.MultiLineString:
                    return ((MultiLineString)geo).Coordinates.SelectMany(x => x.Coordinates);
                case GeoJSONObjectType.Polygon:
                    return ((Polygon)geo).Coordinates.SelectMany(x => x.Coordinates);
                case GeoJSONObjectType.MultiPolygon:
                    return ((MultiPolygon)geo).Coordinates.SelectMany(x => x.Coordinates.SelectMany(x => x.Coordinates));

                default:
                    throw new NotSupportedException(
                        $"GetPositions for {geo.Type} is not supported"
                    );
            }
        }

        /// <summary>
        /// A Point gives back its own position; every other supported type goes through the
        /// centroid helper. Unsupported types such as GeometryCollection yield (0, 0) instead of
        /// throwing.
        /// </summary>
        public static LatLonCoordinate FindMidPointLatLonPosition(this IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.Point:
                    var p = (Point)geo;
                    return GetMidPointLatLon(p.Coordinates);
                case GeoJSONObjectType.MultiPoint:
                    return GetMidPointLatLon(((MultiPoint)geo).Coordinates.Select(x => x.Coordinates));
                case GeoJSONObjectType.LineString:
                    return GetMidPointLatLon(((LineString)geo).Coordinates);
                case GeoJSONObjectType.MultiLineString:
                    return GetMidPointLatLon(((MultiLineString)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.Polygon:
                    return GetMidPointLatLon(((Polygon)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.MultiPolygon:
                    return GetMidPointLatLon(((MultiPolygon)geo).Coordinates.SelectMany(x => x.Coordinates.SelectMany(x => x.Coordinates)));

                default:
                    return new LatLonCoordinate(0, 0);
            }
        }

        /// <summary>
        /// Follows the same type dispatch as FindMidPointLatLonPosition, returning UtmCoordinate(0,
        /// 0, 0, 0) for unsupported types.
        /// </summary>
        public static UtmCoordinate FindMidPointUtmPosition(IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.Point:
                    var p = (Point)geo;
                    return GetMidPointUtm(p.Coordinates);
                case GeoJSONObjectType.MultiPoint:
                    return GetMidPointUtm(((MultiPoint)geo).Coordinates.Select(x => x.Coordinates));
                case GeoJSONObjectType.LineString:
                    return GetMidPointUtm(((LineString)geo).Coordinates);
                case GeoJSONObjectType.MultiLineString:
                    return GetMidPointUtm(((MultiLineString)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.Polygon:
                    return GetMidPointUtm(((Polygon)geo).Coordinates.SelectMany(x => x.Coordinates));
                case GeoJSONObjectType.MultiPolygon:
                    return GetMidPointUtm(((MultiPolygon)geo).Coordinates.SelectMany(x => x.Coordinates.SelectMany(x => x.Coordinates)));

                default:
                    return new UtmCoordinate(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns the CRS's name or href property as text and "unspecified" for every other CRS
        /// type. The Properties indexer throws KeyNotFoundException if that key is absent.
        /// </summary>
        public static string ParseCrs(ICRSObject crsObject)
        {
            switch (crsObject.Type)
            {
                case CRSType.Name:
                    return GetNamedCrsObject(crsObject)
                        .Properties["name"].ToString();
                case CRSType.Link:
                    return GetLinkedCrsObject(crsObject)
                        .Properties["href"].ToString();
                case CRSType.Unspecified:
                    return "unspecified";
                default:
                    return "unspecified";
            }
        }

        #region Midpoint helpers

        private static NamedCRS GetNamedCrsObject(ICRSObject input)
        {
            return (NamedCRS)input;
        }

        private static LinkedCRS GetLinkedCrsObject(ICRSObject input)
        {
            return (LinkedCRS)input;
        }

        private static LatLonCoordinate GetMidPointLatLon(IPosition coordinate)
        {
            return new LatLonCoordinate(coordinate.Latitude, coordinate.Longitude);
        }

        private static UtmCoordinate GetMidPointUtm(IPosition coordinate)
        {
            // Passes latitude, longitude and zeros straight to the UtmCoordinate constructor; no
            // conversion happens in this method.
            return new UtmCoordinate(coordinate.Latitude, coordinate.Longitude, 0d, 0);
        }

        /// <summary>
        /// Materialises the positions into a list of Vector2d (latitude as x, longitude as y)
        /// before calling Centroid, then maps x and y back to latitude and longitude.
        /// </summary>
        private static LatLonCoordinate GetMidPointLatLon(IEnumerable<IPosition> coordinates)
        {
            var centroid =
                GeoConversions.Centroid(
                    coordinates.Select(x => new Vector2d(x.Latitude, x.Longitude))
                        .ToList()
                );

            return new LatLonCoordinate(centroid.x, centroid.y);
        }

        /// <summary>
        /// Same centroid path as the lat/lon overload, packing the result into UtmCoordinate with
        /// zeros for the remaining two arguments.
        /// </summary>
        private static UtmCoordinate GetMidPointUtm(IEnumerable<IPosition> coordinates)
        {
            var centroid =
                GeoConversions.Centroid(
                    coordinates.Select(x => new Vector2d(x.Latitude, x.Longitude))
                        .ToList()
                );

            return new UtmCoordinate(centroid.x, centroid.y, 0, 0);
        }

        #endregion

        // https://github.com/mapbox/mapbox-geojson-csharp/blob/6f360f76802eeb3007f773adf2c3e90cbd415ace/GeoJSON.Net/BBox.cs
        public static (LatLonCoordinate leftBottom, LatLonCoordinate rightTop) GetBboxCoordinates(
            IGeometryObject geo)
        {
            // Inherits GetPositions' NotSupportedException for types it does not handle.
            var coordinates = GetPositions(geo);
            return GetBboxCoordinates(coordinates);
        }

        public static (LatLonCoordinate leftBottom, LatLonCoordinate rightTop) GetBboxCoordinates(
            IEnumerable<IPosition> coordinates)
        {
            // Materialising once keeps a deferred sequence from being enumerated four times by the
            // Min and Max calls below. An empty sequence makes Min throw
            // InvalidOperationException.
            var collection = coordinates as IPosition[] ?? coordinates.ToArray();
            // Here X stands for latitude and Y for longitude.
            var minX = collection.Min(p => p.Latitude);
            var maxX = collection.Max(p => p.Latitude);
            var minY = collection.Min(p => p.Longitude);
            var maxY = collection.Max(p => p.Longitude);

            // For positions (lat 10, lon 20) and (lat 12, lon 18), leftBottom is (10, 18) and
            // rightTop is (12, 20).
            return (new LatLonCoordinate(minX, minY), new LatLonCoordinate(maxX, maxY));
        }
        
        

        /// <summary>
        /// Checks structure only, not coordinate values: Point and MultiPoint always pass, and the
        /// multi and collection types recurse so that every member must pass. An empty collection
        /// passes because All returns true on no elements. Null geo throws NullReferenceException,
        /// and unlisted types throw ArgumentOutOfRangeException.
        /// </summary>
        public static bool IsValidGeometry(IGeometryObject geo)
        {
            switch (geo.Type)
            {
                case GeoJSONObjectType.Point:
                    return true;
                case GeoJSONObjectType.MultiPoint:
                    return true;
                case GeoJSONObjectType.LineString:
                    // A line needs at least two positions; this branch is also reached for each
                    // member of a MultiLineString.
                    return ((geo as LineString).Coordinates.Count >= 2);
                case GeoJSONObjectType.MultiLineString:
                    return (geo as MultiLineString).Coordinates.All(IsValidGeometry);
                case GeoJSONObjectType.Polygon:
                    // Every ring, holes included, must satisfy LineString.IsLinearRing.
                    return !((geo as Polygon).Coordinates.Any(linearRing => !linearRing.IsLinearRing()));
                case GeoJSONObjectType.MultiPolygon:
                    return (geo as MultiPolygon).Coordinates.All(IsValidGeometry);
                case GeoJSONObjectType.GeometryCollection:
                    return (geo as GeometryCollection).Geometries.All(IsValidGeometry);
                case GeoJSONObjectType.Feature:
                    return IsValidGeometry((geo as Feature).Geometry);
                case GeoJSONObjectType.FeatureCollection:
                    return (geo as FeatureCollection).Features.All(f => IsValidGeometry(f.Geometry));
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A numeric string such as "5" is cast to the enum without checking that the value is
        /// defined; otherwise the text is parsed by name, case-sensitively, so an unknown name
        /// throws ArgumentException.
        /// </summary>
        public static GeoJSONObjectType TryParseType(string type)
        {
            if (int.TryParse(type, out var typeNumber))
            {
                return (GeoJSONObjectType)typeNumber;
            }

            return (GeoJSONObjectType)Enum.Parse(typeof(GeoJSONObjectType), type);
        }

        /// <summary>
        /// The given type, not the text, decides which class Newtonsoft deserializes into;
        /// GeometryCollection and non-geometry types throw NotImplementedException.
        /// </summary>
        public static IGeometryObject Parse(GeoJSONObjectType type, string geoString)
        {
            switch (type)
            {
                case GeoJSONObjectType.Point:
                    return JsonConvert.DeserializeObject<Point>(geoString);

                case GeoJSONObjectType.MultiPoint:
                    return JsonConvert.DeserializeObject<MultiPoint>(geoString);

                case GeoJSONObjectType.LineString:
                    return JsonConvert.DeserializeObject<LineString>(geoString);

                case GeoJSONObjectType.MultiLineString:
                    return JsonConvert.DeserializeObject<MultiLineString>(geoString);

                case GeoJSONObjectType.Polygon:
                    return JsonConvert.DeserializeObject<Polygon>(geoString);

                case GeoJSONObjectType.MultiPolygon:
                    return JsonConvert.DeserializeObject<MultiPolygon>(geoString);
                
                default:
                    throw new NotImplementedException("geoString doesn't match any supported geo-types");
            }
        }
        
        /// <summary>
        /// Replaces the feature's BoundingBoxes with the box of geo, which need not be the
        /// feature's own geometry, and returns the same feature so calls can be chained. Geometry
        /// with no positions throws from GetBboxCoordinates.
        /// </summary>
        public static Feature CreateAndAddBoundingBox(this Feature f, IGeometryObject geo)
        {
            var (min, max) = GetBboxCoordinates(geo);
            var bbox = new Vector2dBounds(min.ToVector2D(), max.ToVector2D());
            f.BoundingBoxes = bbox.ToArray();
            return f;
        }

        /// <summary>
        /// Null returns false, and a geometry with no positions returns true.
        /// </summary>
        public static bool HasValidGeometry(this IGeometryObject geo)
        {
            if (geo == null) return false;
            
            var positions = GetPositions(geo);

            // Stops at the first position whose latitude or longitude fails IsValidValue.
            foreach (var position in positions)
            {
                if (!position.Latitude.IsValidValue() || !position.Longitude.IsValidValue())
                {
                    return false;
                }
            }
            
            return true;
        }
    }
}
