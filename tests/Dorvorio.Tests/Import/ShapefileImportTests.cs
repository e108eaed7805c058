/*
 * Writes shapefiles with NetTopologySuite into a temporary folder and reads them back through
 * ShapeParser. Each test first checks CheckValidity's report and then the GeoJSON features that
 * ParseFile returns. One test uses a geographic polygon with a hole and no .prj, so no conversion
 * is involved. The other adds a .prj for a UTM projection and checks that ParseFile, given the
 * ConversionInfo built from the reported WKT, returns longitudes and latitudes. Each test gets its
 * own folder, removed in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Pres.Utils;
using GeoJsonMultiPolygon = GeoJSON.Net.Geometry.MultiPolygon;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using Xunit;
using Shapefile = NetTopologySuite.IO.Esri.Shapefile;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// A shapefile read by ShapeParser, the parser the import takes for .shp files: a polygon with
    /// a hole and two attributes, written here with NetTopologySuite.
    /// </summary>
    public sealed class ShapefileImportTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so shapefile sets from different tests never collide.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorvorio-shp-" + Guid.NewGuid().ToString("N"));

        public ShapefileImportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void PolygonWithAHoleIsReadWithItsAttributes()
        {
            var factory = new GeometryFactory();
            // The outer ring spans 2 to 3 degrees east and 60 to 61 north, closed by repeating its
            // first point.
            var shell = factory.CreateLinearRing(new[]
                { new Coordinate(2, 60), new Coordinate(2, 61), new Coordinate(3, 61), new Coordinate(3, 60), new Coordinate(2, 60) });
            // A closed square hole from 2.25 to 2.75 east and 60.25 to 60.75 north, inside the
            // shell.
            var hole = factory.CreateLinearRing(new[]
                { new Coordinate(2.25, 60.25), new Coordinate(2.75, 60.25), new Coordinate(2.75, 60.75), new Coordinate(2.25, 60.75), new Coordinate(2.25, 60.25) });
            var attributes = new AttributesTable { { "Name", "Alpha" }, { "Block", "34/4" } };
            var path = Path.Combine(_folder, "alpha.shp");
            // Writes alpha.shp and its companion files for the one feature; no .prj is written.
            Shapefile.WriteAllFeatures(new[] { new Feature(factory.CreatePolygon(shell, new[] { hole }), attributes) }, path);

            var parser = new ShapeParser();
            var validity = parser.CheckValidity(path);
            Assert.True(validity.IsValid);
            Assert.Equal(1, validity.NumberOfEntries);
            // GeometryTypes lists shapefile shape types, here the single type Polygon.
            Assert.Equal(EGIS.ShapeFileLib.ShapeType.Polygon, validity.GeometryTypes.Single());
            Assert.False(validity.NeedCoordinateConversion);
            // Without a .prj there is no projection info and nothing to convert.
            Assert.False(validity.HasProjectionInfo);

            var collection = parser.ParseFile(path, validity.NeedCoordinateConversion, ConversionInfo.TryParseFromWktString(validity.CoordinateSystemWKT));
            var feature = collection.Features.Single();
            // Both attributes written above come back as feature properties under the same names.
            Assert.Equal("Alpha", feature.Properties["Name"]);
            Assert.Equal("34/4", feature.Properties["Block"]);

            // Two rings make a multipolygon whose one polygon has the outer ring first, then the hole.
            var polygon = Assert.IsType<GeoJsonMultiPolygon>(feature.Geometry).Coordinates.Single();
            Assert.Equal(2, polygon.Coordinates.Count);
            var outer = polygon.Coordinates[0].Coordinates;
            // Bounds are checked to five decimals. The outer ring's smallest longitude is 2 and
            // its largest latitude 61, and the hole's smallest longitude, 2.25, tells it apart
            // from the shell.
            Assert.Equal(2.0, outer.Min(p => p.Longitude), 5);
            Assert.Equal(61.0, outer.Max(p => p.Latitude), 5);
            Assert.Equal(2.25, polygon.Coordinates[1].Coordinates.Min(p => p.Longitude), 5);
        }

        [Fact]
        public void Ed50UtmShapefileWhosePrjCarriesTowgs84IsPlacedInItsZone()
        {
            // ED50 / UTM zone 31N as EPSG gives it, with the usual TOWGS84 clause in its datum.
            const string prj = "PROJCS[\"ED50 / UTM zone 31N\",GEOGCS[\"ED50\",DATUM[\"European_Datum_1950\",SPHEROID[\"International 1924\",6378388,297,AUTHORITY[\"EPSG\",\"7022\"]],TOWGS84[-87,-98,-121,0,0,0,0],AUTHORITY[\"EPSG\",\"6230\"]],PRIMEM[\"Greenwich\",0,AUTHORITY[\"EPSG\",\"8901\"]],UNIT[\"degree\",0.0174532925199433,AUTHORITY[\"EPSG\",\"9122\"]],AUTHORITY[\"EPSG\",\"4230\"]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",3],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1,AUTHORITY[\"EPSG\",\"9001\"]],AXIS[\"Easting\",EAST],AXIS[\"Northing\",NORTH],AUTHORITY[\"EPSG\",\"23031\"]]";
            var factory = new GeometryFactory();
            // A 10 km square in projected metres with no hole, so a single ring.
            var shell = factory.CreateLinearRing(new[]
                { new Coordinate(450000, 6650000), new Coordinate(450000, 6660000), new Coordinate(460000, 6660000), new Coordinate(460000, 6650000), new Coordinate(450000, 6650000) });
            var path = Path.Combine(_folder, "gamma.shp");
            Shapefile.WriteAllFeatures(new[] { new Feature(factory.CreatePolygon(shell), new AttributesTable { { "Name", "Gamma" } }) }, path);
            // The .prj is written after the shapefile, beside it with the same base name.
            File.WriteAllText(Path.Combine(_folder, "gamma.prj"), prj);

            var parser = new ShapeParser();
            var validity = parser.CheckValidity(path);
            Assert.True(validity.HasProjectionInfo);
            Assert.True(validity.NeedCoordinateConversion);
            var conversion = ConversionInfo.TryParseFromWktString(validity.CoordinateSystemWKT);
            // The WKT reported by CheckValidity must parse into datum ED50, zone 31 and EPSG
            // 23031, all named in the .prj text.
            Assert.Equal(("ED50", 31, 23031), (conversion.Datum, conversion.Zone, conversion.EpsgCode));

            // 450000 E, 6650000 N in zone 31 lies near 2.1 E, 60 N.
            var collection = parser.ParseFile(path, validity.NeedCoordinateConversion, conversion);
            // A single ring comes back as a Polygon, not the MultiPolygon that the holed shape
            // gave.
            var ring = Assert.IsType<GeoJSON.Net.Geometry.Polygon>(collection.Features.Single().Geometry).Coordinates[0].Coordinates;
            // Ranges are used because the values come out of projection arithmetic; both minima
            // come from the ring's western and southern edges.
            Assert.InRange(ring.Min(p => p.Longitude), 2.0, 2.2);
            Assert.InRange(ring.Min(p => p.Latitude), 59.9, 60.0);
        }

        /// <summary>
        /// Deletes the folder and every file the tests wrote into it.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
