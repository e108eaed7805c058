// Stand-in for GeoJSON.Net (GeoJSON objects read and written through Newtonsoft.Json), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using GeoJSON.Net.CoordinateReferenceSystem;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GeoJSON.Net.Converters
{
    /// <summary>
    /// Reads and writes the GeoJSON geometries ({"type": ..., "coordinates": ...} or a
    /// collection's "geometries"), positions
    /// through PositionConverter and lines through PositionEnumerableConverter.
    /// </summary>
    public class GeometryConverter : JsonConverter
    {
        private static readonly PositionConverter PositionConverter = new PositionConverter();
        private static readonly PositionEnumerableConverter PositionsConverter = new PositionEnumerableConverter();
        private static readonly CrsConverter CrsConverter = new CrsConverter();

        /// <inheritdoc />
        public override bool CanConvert(Type objectType)
        {
            return typeof(IGeometryObject).IsAssignableFromType(objectType);
        }

        /// <summary>
        /// Reads a geometry object; JSON null gives null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // An array token is not accepted here, because JObject.Load fails on it. GeoJSON.Net's
            // GeometryConverter differs: it reads a JSON array of geometry objects into a
            // read-only collection of geometries.
            var obj = JObject.Load(reader);
            var typeName = obj["type"]?.Value<string>();
            if (!Enum.TryParse(typeName, true, out GeoJSONObjectType type))
            {
                throw new JsonSerializationException($"Unknown geometry type '{typeName}'.");
            }

            GeoJSONObject geometry;
            if (type == GeoJSONObjectType.GeometryCollection)
            {
                var geometries = obj["geometries"] as JArray
                                 ?? throw new JsonSerializationException("The GeometryCollection has no geometries array.");
                geometry = new GeometryCollection(geometries.Select(g => (IGeometryObject)ReadJson(g.CreateReader(), typeof(IGeometryObject), null, serializer)));
            }
            else
            {
                var coordinates = obj["coordinates"] as JArray
                                  ?? throw new JsonSerializationException($"The {type} has no coordinates array.");
                geometry = ReadGeometry(type, coordinates, serializer);
            }
            geometry.BoundingBoxes = obj["bbox"]?.ToObject<double[]>();
            if (obj.TryGetValue("crs", out var crs))
            {
                geometry.CRS = (ICRSObject)CrsConverter.ReadJson(crs.CreateReader(), typeof(ICRSObject), crs, serializer);
            }
            return geometry;
        }

        /// <summary>
        /// Writes a geometry object with its type, coordinates, bbox and crs.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is not GeoJSONObject geometry || value is not IGeometryObject)
            {
                throw new ArgumentException("GeometryConverter: unsupported value type");
            }

            writer.WriteStartObject();
            writer.WritePropertyName("type");
            writer.WriteValue(geometry.Type.ToString());
            if (geometry is GeometryCollection collection)
            {
                writer.WritePropertyName("geometries");
                writer.WriteStartArray();
                foreach (var member in collection.Geometries)
                {
                    WriteJson(writer, member, serializer);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WritePropertyName("coordinates");
                WriteCoordinates(writer, geometry, serializer);
            }
            if (geometry.BoundingBoxes != null)
            {
                writer.WritePropertyName("bbox");
                serializer.Serialize(writer, geometry.BoundingBoxes);
            }
            if (geometry.CRS != null)
            {
                writer.WritePropertyName("crs");
                CrsConverter.WriteJson(writer, geometry.CRS, serializer);
            }
            writer.WriteEndObject();
        }

        private static GeoJSONObject ReadGeometry(GeoJSONObjectType type, JArray coordinates, JsonSerializer serializer)
        {
            switch (type)
            {
                case GeoJSONObjectType.Point:
                    return new Point(ReadPosition(coordinates, serializer));
                case GeoJSONObjectType.MultiPoint:
                    return new MultiPoint(coordinates.Select(p => new Point(ReadPosition(p, serializer))));
                case GeoJSONObjectType.LineString:
                    return ReadLine(coordinates, serializer);
                case GeoJSONObjectType.MultiLineString:
                    return new MultiLineString(coordinates.Select(l => ReadLine(l, serializer)));
                case GeoJSONObjectType.Polygon:
                    return ReadPolygon(coordinates, serializer);
                case GeoJSONObjectType.MultiPolygon:
                    return new MultiPolygon(coordinates.Select(p => ReadPolygon(p, serializer)));
                default:
                    throw new NotSupportedException($"Reading a {type} geometry is not supported.");
            }
        }

        private static IPosition ReadPosition(JToken token, JsonSerializer serializer)
        {
            return (IPosition)PositionConverter.ReadJson(token.CreateReader(), typeof(IPosition), token, serializer);
        }

        private static LineString ReadLine(JToken token, JsonSerializer serializer)
        {
            var positions = (IEnumerable<IPosition>)PositionsConverter.ReadJson(token.CreateReader(), typeof(IEnumerable<IPosition>), token, serializer);
            return new LineString(positions);
        }

        private static Polygon ReadPolygon(JToken token, JsonSerializer serializer)
        {
            return new Polygon(token.Select(ring => ReadLine(ring, serializer)));
        }

        private static void WriteCoordinates(JsonWriter writer, GeoJSONObject geometry, JsonSerializer serializer)
        {
            switch (geometry)
            {
                case Point point:
                    PositionConverter.WriteJson(writer, point.Coordinates, serializer);
                    break;
                case MultiPoint multiPoint:
                    PositionsConverter.WriteJson(writer, multiPoint.Coordinates.Select(p => p.Coordinates), serializer);
                    break;
                case LineString line:
                    PositionsConverter.WriteJson(writer, line.Coordinates, serializer);
                    break;
                case MultiLineString multiLine:
                    WriteLines(writer, multiLine.Coordinates, serializer);
                    break;
                case Polygon polygon:
                    WriteLines(writer, polygon.Coordinates, serializer);
                    break;
                case MultiPolygon multiPolygon:
                    writer.WriteStartArray();
                    foreach (var polygon in multiPolygon.Coordinates)
                    {
                        WriteLines(writer, polygon.Coordinates, serializer);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    throw new NotSupportedException($"Writing a {geometry.Type} geometry is not supported.");
            }
        }

        private static void WriteLines(JsonWriter writer, IEnumerable<LineString> lines, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var line in lines)
            {
                PositionsConverter.WriteJson(writer, line.Coordinates, serializer);
            }
            writer.WriteEndArray();
        }
    }
}
