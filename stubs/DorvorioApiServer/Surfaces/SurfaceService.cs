// Stand-in for the Dorvorio cloud API's GDAL surface service (the Surface/...FromGdalZip and ...ContoursZip routes), written from this project's calls.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace DorvorioApiServer.Surfaces
{
    /// <summary>
    /// What the surface routes answer in their envelope's result: a zip as base64 text, holding one JSON file
    /// (the images and metadata) or the contour shapefile, as the program's SurfaceManager unpacks them.
    /// </summary>
    public static class SurfaceService
    {
        /// <summary>The bytes of the request's uploaded file ("file").</summary>
        public static async Task<byte[]> UploadedFile(HttpContext ctx)
        {
            var file = (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault() ?? throw new ArgumentException("A file is required.");
            using var buffer = new MemoryStream();
            await file.CopyToAsync(buffer);
            return buffer.ToArray();
        }

        /// <summary>
        /// TiffPngFromGdalZip: the uploaded grid's GDAL metadata (gdalinfo's size, origin, pixel size, corner
        /// coordinates and band statistics; the coordinate system from the datum and UTM zone the client names),
        /// its heightmap PNG, and whether its heights were taken as they are (not depths to turn over); or an Error
        /// for a file that holds no grid.
        /// </summary>
        public static string TiffPng(byte[] file, string fileName, string datum, int utmZone)
        {
            var grid = SurfaceGrid.Read(file);
            if (grid == null)
            {
                return JsonZip(new JsonObject { ["Error"] = "The file holds no grid: neither xyz points on a regular lattice nor a single-band GeoTIFF." });
            }

            double min = grid.Min, max = grid.Max, right = grid.Left + grid.Width * grid.PixelWidth, bottom = grid.Top - grid.Height * grid.PixelHeight;
            var metadata = new JsonObject
            {
                ["Driver"] = grid.Driver, ["Files"] = fileName, ["Size"] = $"{grid.Width},{grid.Height}",
                ["CoordinateSystem"] = datum == "WGS84" ? Wgs84 : Ed50Utm(utmZone),
                ["Origin"] = Pair(grid.Left, grid.Top), ["PixelSize"] = Pair(grid.PixelWidth, -grid.PixelHeight),
                ["CornerCoordinates"] = new JsonObject
                {
                    ["UpperLeft"] = Pair(grid.Left, grid.Top), ["LowerLeft"] = Pair(grid.Left, bottom),
                    ["UpperRight"] = Pair(right, grid.Top), ["LowerRight"] = Pair(right, bottom),
                    ["Center"] = Pair((grid.Left + right) / 2, (grid.Top + bottom) / 2)
                },
                ["Band1_Statistics_Min"] = min, ["Band1_Statistics_Max"] = max
            };
            return JsonZip(new JsonObject
            {
                ["MetaData"] = metadata, ["OriginalPngImage"] = Convert.ToBase64String(grid.ToPng()),
                ["CorrectDepthValue"] = !SurfaceGrid.AreDepths(min, max)
            });
        }

        /// <summary>HillShadeFromGdalZip: the hillshade of the uploaded heightmap PNG.</summary>
        public static string HillShade(byte[] heightMap) =>
            JsonZip(new JsonObject { ["HillShading"] = Convert.ToBase64String(SurfaceGrid.FromPng(heightMap).HillShade()) });

        /// <summary>HeightMapHillShadeFromGdalZip: the uploaded heightmap PNG as it is, and its hillshade.</summary>
        public static string HeightMapHillShade(byte[] heightMap) => JsonZip(new JsonObject
        {
            ["HeightMap"] = Convert.ToBase64String(heightMap), ["HillShade"] = Convert.ToBase64String(SurfaceGrid.FromPng(heightMap).HillShade())
        });

        /// <summary>
        /// RawContoursZip: the contours of the surface's stored raw file (the zip the client uploads); null when that
        /// holds no grid the service reads (a ZMAP+ file), so the client asks PngContoursZip.
        /// </summary>
        public static string RawContours(byte[] rawZip, int interval)
        {
            using var archive = new ZipArchive(new MemoryStream(rawZip));
            using var raw = new MemoryStream();
            archive.Entries.First().Open().CopyTo(raw);
            var grid = SurfaceGrid.Read(raw.ToArray());
            return grid == null ? null : Convert.ToBase64String(SurfaceContours.ShapefileZip(grid, interval));
        }

        /// <summary>PngContoursZip: the contours of the uploaded heightmap PNG, placed by the stored surface's metadata.</summary>
        public static string PngContours(byte[] heightMap, JsonObject metadata, int interval) =>
            Convert.ToBase64String(SurfaceContours.ShapefileZip(SurfaceGrid.FromPng(heightMap, metadata), interval));

        private static string Pair(double x, double y) => x.ToString("R", CultureInfo.InvariantCulture) + "," + y.ToString("R", CultureInfo.InvariantCulture);

        private const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0]," +
                                     "UNIT[\"degree\",0.0174532925199433],AUTHORITY[\"EPSG\",\"4326\"]]";

        private static string Ed50Utm(int zone) =>
            $"PROJCS[\"ED50 / UTM zone {zone}N\",GEOGCS[\"ED50\",DATUM[\"European_Datum_1950\",SPHEROID[\"International 1924\",6378388,297]]," +
            "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0]," +
            $"PARAMETER[\"central_meridian\",{zone * 6 - 183}],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000]," +
            $"PARAMETER[\"false_northing\",0],UNIT[\"metre\",1],AUTHORITY[\"EPSG\",\"{23000 + zone}\"]]";

        /// <summary>The JSON zipped (one entry) and given as base64 text.</summary>
        private static string JsonZip(JsonObject json)
        {
            using var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(archive.CreateEntry("result.json").Open()))
            {
                writer.Write(json.ToJsonString());
            }

            return Convert.ToBase64String(zip.ToArray());
        }
    }
}
