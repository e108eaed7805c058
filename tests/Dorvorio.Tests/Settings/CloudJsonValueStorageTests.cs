/*
 * Checks that CloudJsonValueStorage saves its named JSON file through the signed-in session, and
 * that a newly built storage reads back what the first one set. Values reach the cloud
 * asynchronously, so the test keeps building new storages until one of them sees the expected
 * value. Load waits for OnGotData before it returns a storage.
 */
using Dorvorio.IO.ValueStorage;
using Dorvorio.Tests.Api;
using Mapbox.Utils;
using Xunit;

namespace Dorvorio.Tests.Settings
{
    /// <summary>
    /// User settings kept in the cloud: CloudJsonValueStorage through the session's web client.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class CloudJsonValueStorageTests
    {
        private readonly ApiServerFixture _server;

        public CloudJsonValueStorageTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void ValuesSavedToTheCloudAreReadBackByANewStorage()
        {
            SignedInSession.SignIn(_server);

            // No file yet: the storage starts empty.
            var first = Load();
            Assert.Equal("none", first.GetString("mapStyle", "none"));

            first.SetString("mapStyle", "satellite");
            // Each attempt builds a new storage, so the check reads what the cloud holds rather
            // than the first storage's memory.
            Assert.True(ApiServerFixture.RunFramesUntil(() => Load().GetString("mapStyle") == "satellite"));

            first.SetLatLon("lastPosition", new Vector2d(60.5, 4.25));
            CloudJsonValueStorage second = null;
            // The assignment keeps the storage that passed, so its other values are checked from
            // that same read.
            Assert.True(ApiServerFixture.RunFramesUntil(() => (second = Load()).GetLatLon("lastPosition").x == 60.5));
            Assert.Equal(4.25, second.GetLatLon("lastPosition").y);
            Assert.Equal("satellite", second.GetString("mapStyle"));
        }

        private static CloudJsonValueStorage Load()
        {
            var loaded = false;
            var storage = new CloudJsonValueStorage("preferences.json");
            // Subscribes right after construction, since the data arrives during a later frame.
            storage.OnGotData += _ => loaded = true;
            Assert.True(ApiServerFixture.RunFramesUntil(() => loaded));
            return storage;
        }
    }
}
