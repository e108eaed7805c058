/*
 * Runs against a signed-in session on the shared API server fixture. Each test loads the user's
 * DataSettings, assigns tool data to it, then loads fresh DataSettings frame by frame until the
 * cloud copy shows that data, proving the assignment was saved. Load waits on the static
 * OnGotCloudDataSettings event, so each instance is used only after its cloud fetch has finished.
 */
using System;
using System.Linq;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Tools;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using GeoJSON.Net.Geometry;
using Mapbox.Utils;
using Xunit;

namespace Dorvorio.Tests.Tools
{
    /// <summary>
    /// The map tools' saved settings: rulers and drawn polygons kept by ToolsManager in the user's DataSettings
    /// (linearRulers.json, polyToolSettings.json) and read back by the next start's DataSettings.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class ToolSettingsTests
    {
        /// <summary>
        /// The collection's shared server; SignIn is given it before any settings are loaded.
        /// </summary>
        private readonly ApiServerFixture _server;

        public ToolSettingsTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void RulerAndPolygonSavedInTheUsersSettingsAreReadByTheNextStart()
        {
            SignedInSession.SignIn(_server);
            // Vector2d holds latitude in x and longitude in y: P passes x and y to Position, and
            // the last assertion rebuilds vectors from Latitude and Longitude.
            var a = new Vector2d(60.2, 2.2);
            var b = new Vector2d(60.5, 2.6);
            var c = new Vector2d(60.6, 2.3);
            Position P(Vector2d v) => new Position(v.x, v.y);

            // As ToolsManager saves them: a ruler's line (closed back to its start) and a polygon's feature.
            var settings = Load();
            // The ruler line returns to its start a, yet the parsed ruler below is expected to
            // hold only a and b.
            settings.LinearRulers = new[] { FeatureExtensions.CreateBaseDrawingData("Prospect", Guid.NewGuid(), "Wells", DataType.None, new LineString(new[] { P(a), P(b), P(a) })) };
            settings.CustomPolygons = new[] { FeatureExtensions.CreateBaseDrawingData("Prospect", Guid.NewGuid(), "Area", DataType.None,
                new Polygon(new[] { new LineString(new[] { P(a), P(b), P(c), P(a) }) })) };

            DataSettings next = null;
            // Assigning the properties is the only step before this, so that assignment has to
            // trigger the save; the loop keeps reloading until both arrays come back with one
            // entry each, and Assert.True fails the test if that never happens.
            Assert.True(ApiServerFixture.RunFramesUntil(() => (next = Load()).LinearRulers?.Length == 1 && next.CustomPolygons?.Length == 1));
            var ruler = LinearRulerDataDto.ParseFeature(next.LinearRulers[0]);
            Assert.Equal("Wells", ruler.Name);
            Assert.Equal(new[] { a, b }, ruler.Positions);
            var polygon = (Polygon)next.CustomPolygons[0].Geometry;
            // Unlike the ruler, the polygon keeps its closing point, so all four corners come back
            // in order.
            Assert.Equal(new[] { a, b, c, a }, polygon.Coordinates[0].Coordinates.Select(p => new Vector2d(p.Latitude, p.Longitude)));
        }

        [Fact]
        public void TagsSavedInTheUsersSettingsKeepTheirIdsAtTheNextStart()
        {
            SignedInSession.SignIn(_server);
            var id = Guid.NewGuid();
            var settings = Load();
            // The id is fixed up front so the next load can be checked to carry that same id
            // rather than a new one.
            settings.MapObjectTags = new[] { new MapObjectTag(id, "Drill next", "Candidates", UnityEngine.Color.red, 2) };

            DataSettings next = null;
            // Matched by name rather than by count, so other tags already in the list do not
            // affect the check.
            Assert.True(ApiServerFixture.RunFramesUntil(() => (next = Load()).MapObjectTags.Any(t => t.Name == "Drill next")));
            Assert.Equal(id, next.MapObjectTags.Single(t => t.Name == "Drill next").Id);
        }

        /// <summary>
        /// Subscribes before constructing so a load that completes during construction is not
        /// missed, and unsubscribes afterwards so later loads no longer set this call's flag.
        /// </summary>
        private static DataSettings Load()
        {
            var loaded = false;
            Action onLoaded = () => loaded = true;
            DataSettings.OnGotCloudDataSettings += onLoaded;
            var settings = new DataSettings();
            Assert.True(ApiServerFixture.RunFramesUntil(() => loaded));
            DataSettings.OnGotCloudDataSettings -= onLoaded;
            return settings;
        }
    }
}
