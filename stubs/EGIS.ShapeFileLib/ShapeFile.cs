// Stand-in for EGIS.ShapeFileLib (Esri shapefile reader), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf;

namespace EGIS.ShapeFileLib
{
    /// <summary>
    /// A shapefile (.shp with its .dbf) read at once into memory: records, their parts and their
    /// attribute values.
    /// </summary>
    public class ShapeFile : IDisposable
    {
        private readonly List<ReadOnlyCollection<PointF[]>> _shapes = new List<ReadOnlyCollection<PointF[]>>();
        private readonly List<string[]> _values = new List<string[]>();
        private readonly string[] _fieldNames;

        /// <summary>Kept for the callers: the files are always read into memory.</summary>
        public static bool MapFilesInMemory { get; set; }

        /// <summary>Opens and reads the shapefile at <paramref name="path"/> (.shp, or the name without extension).</summary>
        public ShapeFile(string path)
        {
            FilePath = path;
            string shpPath = path.EndsWith(".shp", StringComparison.OrdinalIgnoreCase) ? path : path + ".shp";
            ShapeType = (ShapeType)(int)Shapefile.GetShapeType(shpPath);
            using (var reader = Shapefile.OpenRead(shpPath))
            {
                var fields = reader.Fields.ToList();
                _fieldNames = fields.Select(f => f.Name).ToArray();
                var descriptions = fields.Select(f => new DbfFieldDesc
                {
                    FieldName = f.Name,
                    FieldType = (char)(byte)f.FieldType,
                    FieldLength = f.Length,
                    DecimalCount = f.NumericScale
                }).ToList();
                RenderSettings = new RenderSettings(new DbfReader(new DbfFileHeader(descriptions)));

                var box = reader.BoundingBox;
                Extent = box == null || box.IsNull ? new RectangleD() : new RectangleD(box.MinX, box.MinY, box.Width, box.Height);

                while (reader.Read())
                {
                    _shapes.Add(new ReadOnlyCollection<PointF[]>(Parts(reader.Geometry)));
                    _values.Add(fields.Select(f => ValueText(f.Value)).ToArray());
                }
            }
        }

        /// <summary>The path the file was opened from.</summary>
        public string FilePath { get; }

        /// <summary>Number of records.</summary>
        public int RecordCount => _shapes.Count;

        /// <summary>The shape type of the file.</summary>
        public ShapeType ShapeType { get; }

        /// <summary>The bounding box of all records.</summary>
        public RectangleD Extent { get; }

        /// <summary>Rendering settings; gives the attribute table.</summary>
        public RenderSettings RenderSettings { get; }

        /// <summary>The names of the attribute fields.</summary>
        public string[] GetAttributeFieldNames() => (string[])_fieldNames.Clone();

        /// <summary>The attribute values of record <paramref name="recordNumber"/> as text.</summary>
        public string[] GetAttributeFieldValues(int recordNumber) => (string[])_values[recordNumber].Clone();

        /// <summary>The parts (rings, lines or point sets) of record <paramref name="recordNumber"/>.</summary>
        public ReadOnlyCollection<PointF[]> GetShapeData(int recordNumber) => _shapes[recordNumber];

        /// <summary>Closes the file; the data read stays available.</summary>
        public void Close()
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Close();
        }

        private static string ValueText(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static List<PointF[]> Parts(Geometry geometry)
        {
            var parts = new List<PointF[]>();
            if (geometry == null || geometry.IsEmpty)
            {
                return parts;
            }
            switch (geometry)
            {
                case Polygon polygon:
                    parts.Add(ToPoints(polygon.ExteriorRing.Coordinates));
                    parts.AddRange(polygon.InteriorRings.Select(r => ToPoints(r.Coordinates)));
                    break;
                case MultiPoint multiPoint:
                    parts.Add(ToPoints(multiPoint.Coordinates));
                    break;
                case GeometryCollection collection:
                    for (int i = 0; i < collection.NumGeometries; i++)
                    {
                        parts.AddRange(Parts(collection.GetGeometryN(i)));
                    }
                    break;
                default:
                    parts.Add(ToPoints(geometry.Coordinates));
                    break;
            }
            return parts;
        }

        private static PointF[] ToPoints(Coordinate[] coordinates) =>
            coordinates.Select(c => new PointF((float)c.X, (float)c.Y)).ToArray();
    }
}
