/*
 * Runs a surface import end to end against the API server fixture. Each test writes .xyz text into
 * a temporary folder and parses it with SurfaceParser, using ED50 UTM zone 31 and a metre domain.
 * Frames are pumped until the parse callback supplies a feature collection. The first test then
 * creates a data source and a Surface sub-layer and uploads the mapped feature through
 * ImportLoader. It checks the stored metadata, the grid extent, the heightmap and hillshade
 * textures, and the contours. Each test instance signs in a session, and Dispose removes it
 * together with the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Surfaces;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Tests.Api;
using GeoJSON.Net.CoordinateReferenceSystem;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Xunit;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// An .xyz grid (ED50, UTM zone 31) imported as the surface page does it: SurfaceParser sends it to the surface
    /// service through the SurfaceManager and traces its outline, ImportLoader saves the surface with its heightmap
    /// and hillshade, and the SurfaceManager fetches its contours.
    /// </summary>
    public class SurfaceImportTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// Signs in for this test instance and reads back what the server stored.
        /// </summary>
        private readonly SignedInSession _session;
        /// <summary>
        /// A new folder for each test instance, so tests never share input files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorvorio-surface-" + Guid.NewGuid().ToString("N"));

        public SurfaceImportTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
            Directory.CreateDirectory(_folder);
        }

        /// <summary>
        /// Returns the collection and the error text that the parse callback was given.
        /// </summary>
        private (FeatureCollection, string) Parse(string name, string text)
        {
            var path = Path.Combine(_folder, name);
            File.WriteAllText(path, text);
            (FeatureCollection, string) result = default;
            // The callback runs on a later frame, so result stays default until the wait below
            // sees a collection.
            new SurfaceParser().ParseSurfaceFile(path, ConversionInfo.TryParseFromWktString("ED50 31"), Domain.Meter, (c, e) => result = (c, e));
            Assert.True(ApiServerFixture.RunFramesUntil(() => result.Item1 != null), "parse");
            return result;
        }

        [Fact]
        public void XyzGridBecomesASurfaceWithItsExtentHeightsHillshadeAndContours()
        {
            // 20 x 15 nodes 50 m apart from (440000, 6470000), heights from -2000 (west) to -1810 (east).
            var xyz = new StringBuilder("# made grid\n");
            // Columns step east by 50 from 440000 to 440950, and rows step north from 6470000 to
            // 6470700.
            for (var row = 0; row < 15; row++)
            for (var col = 0; col < 20; col++)
                xyz.Append($"{440000 + col * 50} {6470000 + row * 50} {-2000 + col * 10}\n");
            var (collection, error) = Parse("slope.xyz", xyz.ToString());
            // An empty error string marks success.
            Assert.Equal("", error);
            // The single feature is the grid's outline.
            Assert.Single(collection.Features);

            var dataManager = Singleton<DataManager>.Instance;
            // The import needs a data source and a Surface sub-layer to attach to.
            var source = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "Surfaces", string.Empty, new List<SubLayerDto>());
            var layer = dataManager.CreateSubLayerForDataSource(source, Guid.NewGuid(), "Tops", string.Empty,
                DataType.Surface, default, "slope.xyz", new List<Guid>());
            var model = new FeatureCollectionImportModel(collection);
            // The mapped collection is typed as Surface before ImportLoader receives its features.
            model.SetDataType(DataType.Surface, false);
            var loader = new ImportLoader(layer, model.GetMappedCollection().Features.ToArray());
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.AllFinished.Value), "upload");
            // The status message names the file without its .xyz extension.
            Assert.Equal("Successfully uploaded surface: slope", loader.GetStatusMessage(), ignoreCase: true);

            // The remapped feature's Id is the content id under which the surface is stored and
            // fetched.
            var id = model.RemappedFeatures.Single().Id;
            // The service placed the grid in the zone the client sent.
            Assert.Contains("UTM zone 31N", (string)_session.StoredItems(id).Single()["properties"]["Metadata"]["CoordinateSystem"]);
            var surface = DataManagerFactory.GetSurfaceManager().GetSurface(id);
            // The corners are the outer edges of the pixels around the nodes, as GDAL gives them.
            var grid = surface.SurfaceClient.SurfaceCoordinateUtilities;
            Assert.Equal((20, 15), (grid.MaxWidth, grid.MaxHeight));
            // The nodes span 440000 to 440950, and adding half the 50 m spacing on each side gives
            // 439975 to 440975.
            Assert.Equal((439975f, 440975f), (grid.MinX, grid.MaxX));
            // MaxY holds the smaller value, 6470000 - 25 = 6469975, and MinY the larger, 6470700 +
            // 25 = 6470725.
            Assert.Equal((6469975f, 6470725f), (grid.MaxY, grid.MinY));
            Assert.Equal((-2000f, -1810f), (grid.MinValueDepth, grid.MaxValueDepth));
            var heightMap = surface.SurfaceClient.GetHeightmapTexture();
            Assert.Equal((20, 15), (heightMap.width, heightMap.height));
            // Heights are normalised: the west column (-2000) reads 0 in red and the east column
            // (-1810) reads 1.
            Assert.Equal((0f, 1f), (heightMap.GetPixel(0, 0).r, heightMap.GetPixel(19, 0).r));
            Assert.Equal(20, surface.SurfaceClient.GetHillshadeTexture().width);

            SurfaceContours contours = null;
            // A 50 m interval inside -2000 to -1810 is expected to give the levels -1950, -1900
            // and -1850.
            DataManagerFactory.GetSurfaceManager().GetSurfaceContoursFromCloud(surface.SurfaceClient, 50, c => contours = c);
            Assert.True(ApiServerFixture.RunFramesUntil(() => contours != null), "contours");
            Assert.Equal(new[] { -1950f, -1900f, -1850f }, contours.Contours.Select(c => c.Elevation).OrderBy(e => e));
            // The loader is disposed inside the test, before Dispose removes the session.
            loader.Dispose();
        }

        [Fact]
        public void Ed50OutlineInDegreesIsLabelledWithTheGeographicCrs()
        {
            var xyz = new StringBuilder();
            for (var row = 0; row < 15; row++)
            for (var col = 0; col < 20; col++)
                xyz.Append($"{440000 + col * 50} {6470000 + row * 50} {-2000 + col * 10}\n");
            var (collection, error) = Parse("small.xyz", xyz.ToString());
            Assert.Equal("", error);

            var feature = collection.Features.Single();
            // The first point of the first ring of the first polygon.
            var corner = ((MultiPolygon)feature.Geometry).Coordinates[0].Coordinates[0].Coordinates[0];
            // A latitude between 58 and 59 shows that the outline is in degrees, not UTM metres.
            Assert.InRange(corner.Latitude, 58, 59);
            // EPSG:4230 is ED50's geographic CRS.
            Assert.Equal("EPSG:4230", ((NamedCRS)feature.CRS).Properties["name"]);
        }

        [Fact]
        public void XyzOfTextIsReportedAsHoldingNoGrid()
        {
            // Text with no numbers gives an empty collection and an error message, not an
            // exception.
            var (collection, error) = Parse("notes.xyz", "these are notes\nnot points\n");
            Assert.Empty(collection.Features);
            Assert.StartsWith("The file holds no grid", error);
        }

        public void Dispose()
        {
            // The session is removed first, then the folder of input files.
            _session.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
