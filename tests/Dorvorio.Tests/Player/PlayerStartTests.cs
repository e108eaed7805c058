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
            var store = Path.Combine(_server.DataFolder, "store");
            var features = new[] { ("A", "2.1, 60.1"), ("B", "2.5, 60.4"), ("C", "3.0, 61.0") }.Select(f =>
            {
                var id = Guid.NewGuid();
                Item(store, id, "Facility", "Facility", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ {f.Item2} ] }},
  ""properties"": {{ ""ContentId"": ""{id}"", ""ContentType"": ""Facility"", ""DataType"": ""Facility"", ""Name"": ""{f.Item1}"", ""Kind"": ""Concrete Structure"" }} }}");
                return $@"""{id}""";
            }).ToList();
            Item(store, sourceId, "DataSource", "DataSource.json", $@"{{ ""Name"": ""Test source"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"",
  ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"", ""Name"": ""Facilities"", ""Description"": """", ""NumberOfObjects"": 3,
    ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""Facility"" }},
    ""SetInfos"": [], ""LayerContent"": [ {string.Join(", ", features)} ] }} ] }}");
            // The user's last session had the layer loaded, so the start loads and draws it.
            Directory.CreateDirectory(Path.Combine(store, "prefs", "11"));
            File.WriteAllText(Path.Combine(store, "prefs", "11", "DataModalSettings.json"),
                $@"{{ ""DataModalSettings"": {{ ""LoadedData"": {{ ""{sourceId}"": [ ""{layerId}"" ] }} }} }}");

            // The program keeps paths under its data folder after the test, so that folder outlives this class's server.
            var dataPath = Application.persistentDataPath;
            try
            {
                PlayerLoop.Reset();
                PlayerStart.BuildScene(_server.BaseUrl, Path.Combine(dataPath, "player-" + Guid.NewGuid()));
                Assert.True(PlayerStart.Run(ApiServerFixture.Email, ApiServerFixture.Password, 90f));

                Assert.True(SceneInitBase.InitializationFinished);
                var layer = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Facilities");
                Assert.Equal(new[] { "A", "B", "C" }, layer.MapObjects.Select(m => m.NameRef).OrderBy(n => n));
            }
            finally
            {
                Application.persistentDataPath = dataPath;
            }
        }

        /// <summary>A content record of the stand-in's store with one document-store item.</summary>
        private static void Item(string store, Guid id, string type, string fileName, string json)
        {
            Directory.CreateDirectory(Path.Combine(store, "content"));
            File.WriteAllText(Path.Combine(store, "content", id + ".json"), $@"{{ ""id"": ""{id}"", ""contentType"": ""{type}"",
  ""tenantId"": {ApiServerFixture.TenantId}, ""creatorUserId"": 11, ""creationTime"": ""2026-01-01T00:00:00Z"", ""files"": [] }}");
            Directory.CreateDirectory(Path.Combine(store, "cosmos", id.ToString()));
            var item = json.TrimEnd().TrimEnd('}') + $@", ""ContentId"": ""{id}"", ""ContentType"": ""{type}"", ""FileName"": ""{fileName}"", ""TenantId"": {ApiServerFixture.TenantId} }}";
            File.WriteAllText(Path.Combine(store, "cosmos", id.ToString(), fileName + ".json"), item);
        }
    }
}
