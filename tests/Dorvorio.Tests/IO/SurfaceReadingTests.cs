/*
 * Reads surfaces in the two JSON forms the surface reader accepts: a GeoJSON feature loaded from a
 * file by the surface manager, and a flat object with its polygon under its own key loaded from
 * text. The file test writes a temporary file and deletes it in a finally block.
 */
using System;
using System.IO;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Shared.Models.Surfaces;
using Xunit;

namespace Dorvorio.Tests.IO
{
    /// <summary>
    /// Surfaces read by the SurfaceManager's SurfaceIoJson, in the GeoJSON feature form the manager saves to
    /// the cloud.
    /// </summary>
    public class SurfaceReadingTests
    {
        [Fact]
        public void SurfaceFeatureFileBecomesASurfaceWithItsPropertiesAndOutline()
        {
            var id = Guid.NewGuid();
            // Surface fields sit in the feature's properties, with the UTM position as a nested
            // object holding easting, northing, depth and zone.
            var json = "{\"type\":\"Feature\"," +
                       "\"geometry\":{\"type\":\"Polygon\",\"coordinates\":[[[2.0,58.0],[2.5,58.0],[2.5,58.4],[2.0,58.0]]]}," +
                       "\"properties\":{\"Name\":\"Top Brent\",\"ContentId\":\"" + id + "\",\"ContentType\":\"Surface\"," +
                       "\"GeodeticDatum\":\"ED50\",\"Domain\":\"Meter\"," +
                       "\"UtmPosition\":{\"UtmX\":435050.5,\"UtmY\":6478572.0,\"Depth\":-2500.0,\"UtmZone\":31}}}";
            var path = Path.Combine(Path.GetTempPath(), "dorvorio-surface-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json);
            try
            {
                var manager = new SurfaceManager();
                // After loading, the surface is found by the ContentId from its properties.
                manager.LoadSurfaceFromFile(path);

                var surface = manager.GetSurfaceById(id);
                Assert.NotNull(surface);
                Assert.Equal("Top Brent", surface.Name);
                Assert.Equal("Surface", surface.ContentType);
                Assert.Equal("ED50", surface.GeodeticDatum);
                Assert.Equal(Domain.Meter, surface.Domain);
                Assert.Equal(31, surface.UtmZone);
                Assert.Equal(-2500.0, surface.UtmPosition.Depth);
                // GeoJSON lists longitude then latitude, so the third vertex [2.5, 58.4] has
                // latitude 58.4.
                Assert.Equal(58.4, surface.GetMultiPolygon().Coordinates[0].Coordinates[0].Coordinates[2].Latitude);
                // The raw properties are also kept as a dictionary keyed by property name.
                Assert.Equal("Top Brent", surface.SurfaceProperty["Name"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SurfaceDtoFileKeepsItsDomain()
        {
            // Here the name is under SurfaceName, the polygon under surfacePolygon, and Domain is
            // the string "Feet".
            var json = "{\"ContentId\":\"" + Guid.NewGuid() + "\",\"ContentType\":\"Surface\",\"SurfaceName\":\"Base Cretaceous\"," +
                       "\"DataType\":\"Surface\",\"UtmZone\":31,\"Domain\":\"Feet\",\"GeodeticDatum\":\"ED50\"," +
                       "\"surfacePolygon\":{\"type\":\"Polygon\",\"coordinates\":[[[2.0,58.0],[2.5,58.0],[2.5,58.4],[2.0,58.0]]]}}";

            // Parses text directly, without a file or a manager.
            var surface = new SurfaceIoJson().LoadFromText(json);

            Assert.Equal("Base Cretaceous", surface.Name);
            Assert.Equal(Domain.Feet, surface.Domain);
        }
    }
}
