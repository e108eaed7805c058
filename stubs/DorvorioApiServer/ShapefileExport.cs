// Stand-in for the Dorvorio cloud API (the server the program's API client talks to), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Converters;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace DorvorioApiServer
{
    /// <summary>
    /// Writes GeoJSON features as an Esri shapefile (.shp, .shx, .dbf, .prj in WGS84) in a zip, through
    /// NetTopologySuite.IO.Esri.Shapefile; one shapefile per shape type when the features mix them. The dBASE
    /// fields are the features' scalar properties (names cut to ten characters), numeric where every value is, else
    /// text as long as the longest value (at most 254 bytes).
    /// </summary>
    public static class ShapefileExport
    {
        private const string Wgs84 = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]]," +
                                     "PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]]";

        private static readonly JsonSerializerOptions GeoJson = new JsonSerializerOptions { Converters = { new GeoJsonConverterFactory() } };

        /// <summary>The zipped shapefile(s) of the features, named after name.</summary>
        public static byte[] Zip(IEnumerable<JsonObject> features, string name)
        {
            var shapes = features.Select(f => (Geometry: f["geometry"]?.Deserialize<Geometry>(GeoJson), Properties: f["properties"] as JsonObject ?? new JsonObject()))
                .Where(f => f.Geometry != null && ShapeOf(f.Geometry) != ShapeType.NullShape).GroupBy(f => ShapeOf(f.Geometry)).ToList();
            using var buffer = new MemoryStream();
            using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
            {
                foreach (var group in shapes)
                {
                    var keys = group.SelectMany(f => f.Properties.Where(p => p.Value is JsonValue).Select(p => p.Key)).Distinct().ToList();
                    var numeric = keys.Where(k => group.All(f => f.Properties[k] is not JsonValue v || v.TryGetValue(out double _))).ToHashSet();
                    var fields = FieldNames(keys);
                    var options = new ShapefileWriterOptions(group.Key) { Projection = Wgs84, Encoding = Encoding.UTF8 };
                    foreach (var key in keys)
                    {
                        if (numeric.Contains(key))
                        {
                            options.AddNumericDoubleField(fields[key]);
                        }
                        else
                        {
                            options.AddCharacterField(fields[key], Math.Max(1, group.Max(f => f.Properties[key] is JsonValue v ? Encoding.UTF8.GetByteCount(Text(v)) : 0)));
                        }
                    }

                    var files = new[] { ".shp", ".shx", ".dbf", ".prj" }.ToDictionary(e => e, _ => new MemoryStream());
                    using (var writer = Shapefile.OpenWrite(files[".shp"], files[".shx"], files[".dbf"], files[".prj"], options))
                    {
                        foreach (var (geometry, properties) in group)
                        {
                            var attributes = new AttributesTable();
                            foreach (var key in keys)
                            {
                                var value = properties[key] as JsonValue;
                                attributes.Add(fields[key], value == null ? null : numeric.Contains(key) ? value.GetValue<double>() : Text(value));
                            }

                            writer.Write(new Feature(geometry, attributes));
                        }
                    }

                    var file = shapes.Count > 1 ? $"{name}_{group.Key}" : name;
                    foreach (var (extension, stream) in files)
                    {
                        using var entry = zip.CreateEntry(file + extension).Open();
                        entry.Write(stream.ToArray());
                    }
                }
            }

            return buffer.ToArray();
        }

        private static ShapeType ShapeOf(Geometry geometry) => geometry switch
        {
            Point => ShapeType.Point,
            MultiPoint => ShapeType.MultiPoint,
            LineString or MultiLineString => ShapeType.PolyLine,
            Polygon or MultiPolygon => ShapeType.Polygon,
            _ => ShapeType.NullShape
        };

        /// <summary>dBASE field names: ASCII letters, digits and '_', at most ten characters, unique.</summary>
        private static Dictionary<string, string> FieldNames(IEnumerable<string> keys)
        {
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var names = new Dictionary<string, string>();
            foreach (var key in keys)
            {
                var stem = new string(key.Where(c => c < 128 && (char.IsLetterOrDigit(c) || c == '_')).Take(10).ToArray());
                stem = stem.Length == 0 ? "FIELD" : stem;
                var name = stem;
                for (var i = 1; !taken.Add(name); i++)
                {
                    name = stem.Substring(0, Math.Min(stem.Length, 10 - i.ToString().Length)) + i;
                }

                names[key] = name;
            }

            return names;
        }

        /// <summary>A value as dBASE text: at most 254 bytes.</summary>
        private static string Text(JsonValue value)
        {
            var text = value.ToString();
            while (Encoding.UTF8.GetByteCount(text) > 254)
            {
                text = text.Substring(0, text.Length - 1);
            }

            return text;
        }
    }
}
