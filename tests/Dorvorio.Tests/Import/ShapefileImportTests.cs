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
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorvorio-shp-" + Guid.NewGuid().ToString("N"));

        public ShapefileImportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void PolygonWithAHoleIsReadWithItsAttributes()
        {
            var factory = new GeometryFactory();
            var shell = factory.CreateLinearRing(new[]
                { new Coordinate(2, 60), new Coordinate(2, 61), new Coordinate(3, 61), new Coordinate(3, 60), new Coordinate(2, 60) });
            var hole = factory.CreateLinearRing(new[]
                { new Coordinate(2.25, 60.25), new Coordinate(2.75, 60.25), new Coordinate(2.75, 60.75), new Coordinate(2.25, 60.75), new Coordinate(2.25, 60.25) });
            var attributes = new AttributesTable { { "Name", "Alpha" }, { "Block", "34/4" } };
            var path = Path.Combine(_folder, "alpha.shp");
            Shapefile.WriteAllFeatures(new[] { new Feature(factory.CreatePolygon(shell, new[] { hole }), attributes) }, path);

            var parser = new ShapeParser();
            var validity = parser.CheckValidity(path);
            Assert.True(validity.IsValid);
            Assert.Equal(1, validity.NumberOfEntries);
            Assert.Equal(EGIS.ShapeFileLib.ShapeType.Polygon, validity.GeometryTypes.Single());
            Assert.False(validity.NeedCoordinateConversion);
            Assert.False(validity.HasProjectionInfo);

            var collection = parser.ParseFile(path, validity.NeedCoordinateConversion, ConversionInfo.TryParseFromWktString(validity.CoordinateSystemWKT));
            var feature = collection.Features.Single();
            Assert.Equal("Alpha", feature.Properties["Name"]);
            Assert.Equal("34/4", feature.Properties["Block"]);

            // Two rings make a multipolygon whose one polygon has the outer ring first, then the hole.
            var polygon = Assert.IsType<GeoJsonMultiPolygon>(feature.Geometry).Coordinates.Single();
            Assert.Equal(2, polygon.Coordinates.Count);
            var outer = polygon.Coordinates[0].Coordinates;
            Assert.Equal(2.0, outer.Min(p => p.Longitude), 5);
            Assert.Equal(61.0, outer.Max(p => p.Latitude), 5);
            Assert.Equal(2.25, polygon.Coordinates[1].Coordinates.Min(p => p.Longitude), 5);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }
    }
}
