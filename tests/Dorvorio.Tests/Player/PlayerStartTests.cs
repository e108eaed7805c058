using System;
using System.Collections;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvorio.Tests.Player
{
    /// <summary>
    /// The player's start against the API stand-in: sign-in through the login panel, the startup steps, the features of
    /// the one data source drawn as map objects of its layer and in the map camera's view, with no camera move; then screens opened through
    /// their own controls: a Windows menu toggle row, a double click on a feature (its info panel) and File > Import.
    /// </summary>
    public class PlayerStartTests : IClassFixture<ApiServerFixture>
    {
        private readonly ApiServerFixture _server;

        public PlayerStartTests(ApiServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void StartSignsInDrawsTheFeaturesInViewAndOpensScreensFromTheirControls()
        {
            var sourceId = Guid.NewGuid();
            var layerId = Guid.NewGuid();
            var store = Path.Combine(_server.DataFolder, "store");
            var features = new[] { ("A", "2.1, 60.1"), ("B", "2.5, 60.4"), ("C", "3.0, 61.0") }.Select(f =>
            {
                var id = Guid.NewGuid();
                Item(store, id, "Facility", "Facility", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ {f.Item2} ] }},
  ""properties"": {{ ""ContentId"": ""{id}"", ""ContentType"": ""Facility"", ""DataType"": ""Facility"", ""Name"": ""{f.Item1}"", ""Kind"": ""Concrete Structure"" }} }}");
                // What its info panel shows.
                Item(store, Guid.NewGuid(), "InfoPanelData", "InfoPanelData", $@"{{ ""ReferenceContentType"": ""Facility"", ""ReferenceContentId"": ""{id}"", ""ReferenceDataType"": ""Facility"",
  ""ReferenceContentName"": ""{f.Item1}"", ""ViewModel"": {{ ""Name"": ""{f.Item1}"", ""DataType"": ""Facility"", ""Tabs"": [ {{ ""TabType"": ""TextList"", ""Name"": ""General"", ""Content"": {{ ""Kind"": ""Concrete Structure"" }} }} ] }} }}");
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
            // and its map view over the features: zoom 7 at (2.5 E, 60.5 N), in world units of the map's Web Mercator square.
            File.WriteAllText(Path.Combine(store, "prefs", "11", "preferences.json"),
                @"{ ""Preferences"": { ""Navigation"": { ""ViewType"": ""Map"", ""X"": 1013.89, ""Y"": 0, ""Z"": 1424.8, ""Zoom"": 7, ""HasValue"": true } } }");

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
                // They are drawn, a visualizer each, with no move of the camera (once their clusters are made).
                Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<PointVisualizer>().Count(v => v.MapObject?.Layer == layer) == 3, 10f));

                // The map camera looks down on them: each is on the screen.
                var camera = CameraManager.Instance.MapCamera.Camera;
                var onScreen = layer.MapObjects.Select(m => camera.WorldToScreenPoint(m.ActiveWorldPosition)).ToList();
                Assert.All(onScreen, p => Assert.True(p.x > 0 && p.x < Screen.width && p.y > 0 && p.y < Screen.height && p.z > 0, $"on screen: {p}"));

                // Windows > Layers opens its panel, and a second click closes it.
                var layersRow = MenuRow("Windows", "Layers");
                layersRow.onClick.Invoke();
                PlayerLoop.Step(20);
                Assert.True(MainPanels.IsOpen<LayersPanel>() && MainPanels.GetPanel<LayersPanel>().gameObject.activeInHierarchy);
                layersRow.onClick.Invoke();
                PlayerLoop.Step(20);
                Assert.False(MainPanels.IsOpen<LayersPanel>());

                // A double click on a feature opens its info panel.
                var feature = layer.MapObjects.Single(m => m.NameRef == "A");
                UnityEngine.Input.mousePosition = camera.WorldToScreenPoint(feature.ActiveWorldPosition);
                PlayerLoop.Step(3);
                for (var i = 0; i < 2; i++)
                {
                    UnityEngine.Input.SetMouseButton(0, true);
                    PlayerLoop.Step(1);
                    UnityEngine.Input.SetMouseButton(0, false);
                    PlayerLoop.Step(1);
                }

                Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<InfoPanel>().Any(p => p.MapObject == feature && p.gameObject.activeInHierarchy), 10f));

                // File > Import opens the Import modal.
                MenuRow("File", "Import").onClick.Invoke();
                PlayerLoop.Step(20);
                var modal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.CurrentOpenModal;
                Assert.True(modal is ImportModal && modal.gameObject.activeInHierarchy);
            }
            finally
            {
                Application.persistentDataPath = dataPath;
            }
        }

        /// <summary>The button of a menu row (built at runtime by the menu bar), with its group opened as a click on the group would.</summary>
        private static Button MenuRow(string group, string label)
        {
            var groupButton = ((IEnumerable)PlayerStart.Get(Object.FindObjectOfType<MenuBar>(), "_mainButtons")).Cast<MenuBarButtonPrefab>().Single(b => b.gameObject.name == group);
            ((Button)PlayerStart.Get(groupButton, "_button")).onClick.Invoke();
            var item = ((IEnumerable)PlayerStart.Get(PlayerStart.Get(groupButton, "_optionsLayout"), "_activeItems")).Cast<object>()
                .Single(e => ((IMenuRow)PlayerStart.Get(e, "Key")).Label == label);
            return (Button)PlayerStart.Get(PlayerStart.Get(item, "Value"), "_button");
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
