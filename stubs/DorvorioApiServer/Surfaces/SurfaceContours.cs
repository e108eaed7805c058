// Stand-in for the Dorvorio cloud API's GDAL surface service (contour lines as gdal_contour draws them), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;
using NetTopologySuite.Operation.Linemerge;

namespace DorvorioApiServer.Surfaces
{
    /// <summary>
    /// Contour lines of a grid at every multiple of an interval, through the pixel centres (marching squares,
    /// cells with a missing corner left out), joined into lines by NetTopologySuite's LineMerger.
    /// </summary>
    public static class SurfaceContours
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>
        /// The contours as a zipped polyline shapefile (surfaceContours.shp, .shx, .dbf) with the height of each line
        /// in its ELEV field, in the grid's coordinates.
        /// </summary>
        public static byte[] ShapefileZip(SurfaceGrid grid, int interval)
        {
            if (interval <= 0)
            {
                throw new ArgumentException("The contour interval must be above 0.");
            }

            var features = new List<IFeature>();
            for (var level = Math.Ceiling(grid.Min / interval) * interval; level <= grid.Max; level += interval)
            {
                var merger = new LineMerger();
                foreach (var segment in Segments(grid, level))
                {
                    merger.Add(Factory.CreateLineString(segment));
                }

                features.AddRange(merger.GetMergedLineStrings().Select(line => new Feature(line, new AttributesTable { { "ELEV", level } })));
            }

            using MemoryStream shp = new MemoryStream(), shx = new MemoryStream(), dbf = new MemoryStream();
            using (var writer = Shapefile.OpenWrite(shp, shx, dbf, null, new ShapefileWriterOptions(ShapeType.PolyLine, new DbfNumericDoubleField("ELEV"))))
            {
                writer.Write(features);
            }

            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var (extension, stream) in new[] { ("shp", shp), ("shx", shx), ("dbf", dbf) })
                {
                    using var entry = archive.CreateEntry("surfaceContours." + extension).Open();
                    entry.Write(stream.ToArray());
                }
            }

            return zip.ToArray();
        }

        /// <summary>
        /// The pieces of the level's line in each cell of four pixel centres. A crossing on an edge is worked out from
        /// the edge's two centres in the same order for both cells beside it, so pieces meet exactly.
        /// </summary>
        private static IEnumerable<Coordinate[]> Segments(SurfaceGrid grid, double level)
        {
            Coordinate Centre(int col, int row) =>
                new Coordinate(grid.Left + (col + 0.5) * grid.PixelWidth, grid.Top - (row + 0.5) * grid.PixelHeight);
            double Value(int col, int row) => grid.Values[row * grid.Width + col];

            Coordinate Crossing(int col1, int row1, int col2, int row2)
            {
                double v1 = Value(col1, row1), v2 = Value(col2, row2);
                if (v1 >= level == v2 >= level)
                {
                    return null;
                }

                var t = (level - v1) / (v2 - v1);
                Coordinate p1 = Centre(col1, row1), p2 = Centre(col2, row2);
                return new Coordinate(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
            }

            for (var row = 0; row + 1 < grid.Height; row++)
            for (var col = 0; col + 1 < grid.Width; col++)
            {
                double a = Value(col, row), b = Value(col + 1, row), c = Value(col + 1, row + 1), d = Value(col, row + 1);
                if (double.IsNaN(a) || double.IsNaN(b) || double.IsNaN(c) || double.IsNaN(d))
                {
                    continue;
                }

                // Top, right, bottom and left edge.
                var edges = new[]
                {
                    Crossing(col, row, col + 1, row), Crossing(col + 1, row, col + 1, row + 1),
                    Crossing(col, row + 1, col + 1, row + 1), Crossing(col, row, col, row + 1)
                };
                var crossed = edges.Where(e => e != null).ToArray();
                if (crossed.Length == 2)
                {
                    yield return crossed;
                }
                else if (crossed.Length == 4)
                {
                    // A saddle: the cell's mean decides whether the corners a and c are joined through the middle.
                    var joined = (a + b + c + d) / 4 >= level == a >= level;
                    yield return joined ? new[] { edges[0], edges[1] } : new[] { edges[3], edges[0] };
                    yield return joined ? new[] { edges[2], edges[3] } : new[] { edges[1], edges[2] };
                }
            }
        }
    }
}
