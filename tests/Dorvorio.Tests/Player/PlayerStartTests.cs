using System;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Player
{
    /// <summary>
    /// The player's start against the API stand-in: sign-in through the login panel, the startup steps, and the
    /// features of the one data source drawn as map objects of its layer.
    /// </summary>
    public class PlayerStartTests : IClassFixture<ApiServerFixture>
    {
        private readonly ApiServerFixture _server;

        public PlayerStartTests(ApiServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StartSignsInAndDrawsTheDataSourceFeatures()
        {
            var sourceId = Guid.NewGuid();
            var layerId = Guid.NewGuid();
            var featuresId = Guid.NewGuid();
            var store = Path.Combine(_server.DataFolder, "store");
            Content(store, featuresId, "Facility", "features.geojson", @"{ ""type"": ""FeatureCollection"", ""features"": [
  { ""type"": ""Feature"", ""properties"": { ""name"": ""A"" }, ""geometry"": { ""type"": ""Point"", ""coordinates"": [ 2.1, 60.1 ] } },
  { ""type"": ""Feature"", ""properties"": { ""name"": ""B"" }, ""geometry"": { ""type"": ""Point"", ""coordinates"": [ 2.5, 60.4 ] } },
  { ""type"": ""Feature"", ""properties"": { ""name"": ""C"" }, ""geometry"": { ""type"": ""Point"", ""coordinates"": [ 3.0, 61.0 ] } } ] }");
            Content(store, sourceId, "DataSource", null, null);
            Directory.CreateDirectory(Path.Combine(store, "cosmos", sourceId.ToString()));
            File.WriteAllText(Path.Combine(store, "cosmos", sourceId.ToString(), "DataSource.json.json"), $@"{{
  ""ContentId"": ""{sourceId}"", ""ContentType"": ""DataSource"", ""FileName"": ""DataSource.json"", ""TenantId"": {ApiServerFixture.TenantId},
  ""Name"": ""Test source"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"",
  ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"", ""Name"": ""Facilities"", ""Description"": """", ""NumberOfObjects"": 3,
    ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""Facility"" }},
    ""SetInfos"": [], ""LayerContent"": [ ""{featuresId}"" ] }} ]
}}");

            PlayerLoop.Reset();
            PlayerStart.BuildScene(_server.BaseUrl, Path.Combine(_server.DataFolder, "player"));
            Assert.True(PlayerStart.Run(ApiServerFixture.Email, ApiServerFixture.Password, 90f));

            Assert.True(SceneInitBase.InitializationFinished);
            var layer = DataManager.Instance.DataSources.Single().SubLayers.OfType<MapObjectSubLayer>().Single();
            Assert.Equal(3, layer.MapObjects.Count());
        }

        /// <summary>A content record of the stand-in's store, with one file.</summary>
        private static void Content(string store, Guid id, string type, string fileName, string file)
        {
            Directory.CreateDirectory(Path.Combine(store, "content"));
            File.WriteAllText(Path.Combine(store, "content", id + ".json"), $@"{{ ""id"": ""{id}"", ""contentType"": ""{type}"",
  ""tenantId"": {ApiServerFixture.TenantId}, ""creatorUserId"": 11, ""creationTime"": ""2026-01-01T00:00:00Z"", ""files"": [{(fileName == null ? "" : $@"""{fileName}""")}] }}");
            if (fileName != null)
            {
                Directory.CreateDirectory(Path.Combine(store, "files", id.ToString()));
                File.WriteAllText(Path.Combine(store, "files", id.ToString(), fileName), file);
            }
        }
    }
}
