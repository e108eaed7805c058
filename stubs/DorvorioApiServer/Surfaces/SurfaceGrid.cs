// Stand-in for the Dorvorio cloud API's GDAL surface service (grids read, written as heightmap PNGs, hillshaded), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using BitMiracle.LibTiff.Classic;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace DorvorioApiServer.Surfaces
{
    /// <summary>
    /// A single-band height grid, placed as GDAL places a raster: row 0 is the northern row, Left/Top is the outer
    /// corner of the first pixel and each pixel is PixelWidth by PixelHeight; NaN where there is no data.
    /// </summary>
    public sealed class SurfaceGrid
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public double[] Values { get; private set; }
        public double Left { get; private set; }
        public double Top { get; private set; }
        public double PixelWidth { get; private set; } = 1;
        public double PixelHeight { get; private set; } = 1;

        /// <summary>The GDAL driver that would have read the file (XYZ, GTiff, PNG).</summary>
        public string Driver { get; private set; }

        public double Min => Values.Where(v => !double.IsNaN(v)).Min();
        public double Max => Values.Where(v => !double.IsNaN(v)).Max();

        /// <summary>
        /// Whether the heights are depths (none below 0), which the heightmap turns over so that shallower is
        /// lighter, as the program does with a ZMAP+ grid's depths (SurfaceCoordinateUtilitiesClient, whose rule
        /// leaves values from 1 to 255 as image levels).
        /// </summary>
        public static bool AreDepths(double min, double max) => min >= 0 && !(min >= 1 && max <= 255);

        /// <summary>An uploaded grid: a GeoTIFF (by its byte-order mark) or xyz text; null when it holds no grid.</summary>
        public static SurfaceGrid Read(byte[] data) =>
            data.Length > 4 && (data[0] == 'I' && data[1] == 'I' || data[0] == 'M' && data[1] == 'M') ? FromGeoTiff(data) : FromXyz(Encoding.UTF8.GetString(data));

        /// <summary>
        /// Points "x y z" (spaces, commas or semicolons) on a regular lattice, in any order; lines that are not three
        /// numbers are passed over. Null with fewer than two columns or rows, a point off the lattice, or a lattice
        /// more than 16 times larger than the points (scattered numbers, not a grid).
        /// </summary>
        private static SurfaceGrid FromXyz(string text)
        {
            var points = new List<double[]>();
            foreach (var line in text.Split('\n'))
            {
                var parts = line.Split(new[] { ' ', '\t', ',', ';', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                var numbers = parts.Take(3).Select(p => double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN).ToArray();
                if (numbers.Length == 3 && !numbers.Any(double.IsNaN))
                {
                    points.Add(numbers);
                }
            }

            var dx = Spacing(points.Select(p => p[0]));
            var dy = Spacing(points.Select(p => p[1]));
            if (dx == 0 || dy == 0)
            {
                return null;
            }

            double minX = points.Min(p => p[0]), maxY = points.Max(p => p[1]);
            var cols = points.Select(p => (p[0] - minX) / dx).ToArray();
            var rows = points.Select(p => (maxY - p[1]) / dy).ToArray();
            if (cols.Concat(rows).Any(k => Math.Abs(k - Math.Round(k)) > 1e-3) || (cols.Max() + 1) * (rows.Max() + 1) > 16.0 * points.Count)
            {
                return null;
            }

            var grid = new SurfaceGrid
            {
                Driver = "XYZ", Width = (int)Math.Round(cols.Max()) + 1, Height = (int)Math.Round(rows.Max()) + 1,
                Left = minX - dx / 2, Top = maxY + dy / 2, PixelWidth = dx, PixelHeight = dy
            };
            grid.Values = Enumerable.Repeat(double.NaN, grid.Width * grid.Height).ToArray();
            for (var i = 0; i < points.Count; i++)
            {
                grid.Values[(int)Math.Round(rows[i]) * grid.Width + (int)Math.Round(cols[i])] = points[i][2];
            }

            return grid;
        }

        /// <summary>The smallest gap between the distinct values; 0 when there are fewer than two.</summary>
        private static double Spacing(IEnumerable<double> values)
        {
            var distinct = values.Distinct().OrderBy(v => v).ToArray();
            return distinct.Length < 2 ? 0 : distinct.Zip(distinct.Skip(1), (a, b) => b - a).Min();
        }

        /// <summary>
        /// A stripped single-band GeoTIFF placed by its ModelPixelScale and ModelTiepoint tags, its GDAL_NODATA value
        /// left out; null for anything else.
        /// </summary>
        private static SurfaceGrid FromGeoTiff(byte[] data)
        {
            using var tif = Tiff.ClientOpen("upload", "r", new MemoryStream(data), new TiffStream());
            var scale = tif?.GetField(TiffTag.GEOTIFF_MODELPIXELSCALETAG)?[1].ToDoubleArray();
            var tie = tif?.GetField(TiffTag.GEOTIFF_MODELTIEPOINTTAG)?[1].ToDoubleArray();
            if (scale == null || tie == null || tif.IsTiled() || (tif.GetField(TiffTag.SAMPLESPERPIXEL)?[0].ToInt() ?? 1) != 1)
            {
                return null;
            }

            var bits = tif.GetField(TiffTag.BITSPERSAMPLE)?[0].ToInt() ?? 1;
            Func<byte[], int, double> sample = ((SampleFormat)(tif.GetField(TiffTag.SAMPLEFORMAT)?[0].ToInt() ?? 1), bits) switch
            {
                (SampleFormat.IEEEFP, 32) => (line, col) => BitConverter.ToSingle(line, col * 4),
                (SampleFormat.IEEEFP, 64) => (line, col) => BitConverter.ToDouble(line, col * 8),
                (SampleFormat.INT, 16) => (line, col) => BitConverter.ToInt16(line, col * 2),
                (SampleFormat.INT, 32) => (line, col) => BitConverter.ToInt32(line, col * 4),
                (SampleFormat.UINT, 8) => (line, col) => line[col],
                (SampleFormat.UINT, 16) => (line, col) => BitConverter.ToUInt16(line, col * 2),
                (SampleFormat.UINT, 32) => (line, col) => BitConverter.ToUInt32(line, col * 4),
                _ => null
            };
            if (sample == null)
            {
                return null;
            }

            var noData = double.TryParse(tif.GetField(TiffTag.GDAL_NODATA)?.Last().ToString()?.Trim('\0', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.NaN;
            var grid = new SurfaceGrid
            {
                Driver = "GTiff", Width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt(), Height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt(),
                Left = tie[3] - tie[0] * scale[0], Top = tie[4] + tie[1] * scale[1], PixelWidth = scale[0], PixelHeight = scale[1]
            };
            grid.Values = new double[grid.Width * grid.Height];
            var buffer = new byte[tif.ScanlineSize()];
            for (var row = 0; row < grid.Height; row++)
            {
                tif.ReadScanline(buffer, row);
                for (var col = 0; col < grid.Width; col++)
                {
                    var value = sample(buffer, col);
                    grid.Values[row * grid.Width + col] = value == noData ? double.NaN : value;
                }
            }

            return grid;
        }

        /// <summary>
        /// A heightmap PNG back as a grid: without metadata its grey levels on pixels of size 1 (as GDAL reads a PNG
        /// without georeference); with the surface's GDAL metadata, the heights between the band's minimum and
        /// maximum (as <see cref="ToPng"/> wrote them), placed at its corner coordinates.
        /// </summary>
        public static SurfaceGrid FromPng(byte[] png, JsonObject metadata = null)
        {
            using var image = Image.Load<Rgba32>(png);
            var grid = new SurfaceGrid { Driver = "PNG", Width = image.Width, Height = image.Height, Values = new double[image.Width * image.Height] };
            double min = 0, max = 255;
            if (metadata != null)
            {
                min = (double)Store.Get(metadata, "Band1_Statistics_Min");
                max = (double)Store.Get(metadata, "Band1_Statistics_Max");
                var upperLeft = Corner(metadata, "UpperLeft");
                var lowerRight = Corner(metadata, "LowerRight");
                grid.Left = upperLeft[0];
                grid.Top = upperLeft[1];
                grid.PixelWidth = (lowerRight[0] - upperLeft[0]) / grid.Width;
                grid.PixelHeight = (upperLeft[1] - lowerRight[1]) / grid.Height;
            }

            var depths = metadata != null && AreDepths(min, max);
            for (var y = 0; y < grid.Height; y++)
            for (var x = 0; x < grid.Width; x++)
            {
                var level = image[x, y].R / 255.0;
                grid.Values[y * grid.Width + x] = image[x, y].A == 0 ? double.NaN : depths ? max - level * (max - min) : min + level * (max - min);
            }

            return grid;
        }

        private static double[] Corner(JsonObject metadata, string name) =>
            ((string)Store.Get(metadata, "CornerCoordinates." + name)).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// The heightmap: each height as a grey level from the band's minimum (black) to its maximum (white), depths
        /// the other way round (<see cref="AreDepths"/>), transparent where there is no data.
        /// </summary>
        public byte[] ToPng()
        {
            double min = Min, max = Max;
            var depths = AreDepths(min, max);
            return Png((x, y) =>
            {
                var value = Values[y * Width + x];
                var level = (byte)Math.Round(255 * (depths ? max - value : value - min) / (max - min));
                return double.IsNaN(value) ? new Rgba32(0, 0, 0, 0) : new Rgba32(level, level, level, 255);
            });
        }

        /// <summary>
        /// The hillshade as GDAL's gdaldem draws it by default: Horn's slope, the sun from the north-west (azimuth
        /// 315°) 45° up, a z factor of 1, shades from 1 to 255; transparent where there is no data. A missing
        /// neighbour takes the centre's height.
        /// </summary>
        public byte[] HillShade()
        {
            double azimuth = 315 * Math.PI / 180, altitude = 45 * Math.PI / 180;
            return Png((x, y) =>
            {
                var centre = Values[y * Width + x];
                if (double.IsNaN(centre))
                {
                    return new Rgba32(0, 0, 0, 0);
                }

                double At(int dx, int dy)
                {
                    var value = Values[Math.Clamp(y + dy, 0, Height - 1) * Width + Math.Clamp(x + dx, 0, Width - 1)];
                    return double.IsNaN(value) ? centre : value;
                }

                var ew = (At(-1, -1) + 2 * At(-1, 0) + At(-1, 1) - At(1, -1) - 2 * At(1, 0) - At(1, 1)) / (8 * PixelWidth);
                var ns = (At(-1, -1) + 2 * At(0, -1) + At(1, -1) - At(-1, 1) - 2 * At(0, 1) - At(1, 1)) / (8 * PixelHeight);
                var cang = (Math.Sin(altitude) - (ns * Math.Cos(azimuth) - ew * Math.Sin(azimuth)) * Math.Cos(altitude)) / Math.Sqrt(1 + ew * ew + ns * ns);
                var shade = (byte)(cang <= 0 ? 1 : 1 + 254 * cang);
                return new Rgba32(shade, shade, shade, 255);
            });
        }

        private byte[] Png(Func<int, int, Rgba32> pixel)
        {
            using var image = new Image<Rgba32>(Width, Height);
            for (var y = 0; y < Height; y++)
            for (var x = 0; x < Width; x++)
            {
                image[x, y] = pixel(x, y);
            }

            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }
    }
}
