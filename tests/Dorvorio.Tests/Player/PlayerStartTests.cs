using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using GeoJSON.Net.Feature;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvorio.Tests.Player
{
    /// <summary>
    /// The player's start against the API stand-in: sign-in through the login panel, the startup steps, the features of
    /// the data source drawn as map objects of its layer and in the map camera's view; then screens opened through
    /// their own controls: a Windows menu toggle row, a double click on a feature (its info panel), File > Import, the
    /// contour interval of a surface out of view and a well's view with its wellpath coloured by its welltops.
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
            // A well with its path (a Petrel trace, the file its content lists) and welltops, on a layer of its own.
            var (wellLayerId, wellId) = (Guid.NewGuid(), Guid.NewGuid());
            Item(store, wellId, "Wellbore", "Wellbore", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ 2.8, 60.7 ] }}, ""properties"": {{
  ""ContentId"": ""{wellId}"", ""ContentType"": ""Wellbore"", ""DataType"": ""Wellbore"", ""Name"": ""W-1"", ""Type"": ""EXPLORATION"", ""TD"": ""2000"", ""PlotSymbol"": ""1"" }} }}", "WellpathRawData.dev");
            Directory.CreateDirectory(Path.Combine(store, "files", wellId.ToString()));
            File.WriteAllText(Path.Combine(store, "files", wellId.ToString(), "WellpathRawData.dev"), "# WELL TRACE FROM PETREL\n# WELL NAME: W-1\n# XYZ TRACE IS GIVEN IN " +
                "COORDINATE SYSTEM ED50-UTM31 Zone 31N\n MD X Y Z\n" + string.Concat(Enumerable.Range(0, 21).Select(i => $" {i * 100} {489000 + i * 10} 6730000 {25 - i * 100}\n")));
            Item(store, Guid.NewGuid(), "InfoPanelData", "InfoPanelData", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""ViewModel"": {{ ""Name"": ""W-1"", ""DataType"": ""Wellbore"", ""Tabs"": [ {{ ""TabType"": ""TextList"", ""Name"": ""General"", ""Content"": {{ }} }} ] }} }}");
            Item(store, Guid.NewGuid(), "WellboreData", "Welltops", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Source"": ""NPD"", ""Type"": ""Welltops"", ""Values"": [
  {{ ""Name"": ""DRAUPNE FM"", ""Top"": 1000, ""Base"": 1200, ""Level"": ""FORMATION"" }}, {{ ""Name"": ""VIKING GP"", ""Top"": 1000, ""Base"": 1500, ""Level"": ""GROUP"" }} ] }}");
            Item(store, sourceId, "DataSource", "DataSource.json", $@"{{ ""Name"": ""Test source"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"",
  ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"", ""Name"": ""Facilities"", ""Description"": """", ""NumberOfObjects"": 3,
    ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""Facility"" }},
    ""SetInfos"": [], ""LayerContent"": [ {string.Join(", ", features)} ] }}, {{ ""ContentId"": ""{wellLayerId}"", ""Name"": ""Wells"", ""Description"": """", ""NumberOfObjects"": 1,
    ""DataTypeInfoDto"": {{ ""Type"": ""Wellbore"", ""Kind"": ""Visualizable"", ""ContentType"": ""Wellbore"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{wellId}"" ] }} ] }}");
            // The user's last session had the layers loaded, so the start loads and draws them.
            Directory.CreateDirectory(Path.Combine(store, "prefs", "11"));
            File.WriteAllText(Path.Combine(store, "prefs", "11", "DataModalSettings.json"),
                $@"{{ ""DataModalSettings"": {{ ""LoadedData"": {{ ""{sourceId}"": [ ""{layerId}"", ""{wellLayerId}"" ] }} }} }}");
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
                InfoPanel DoubleClick(MapObject mapObject)
                {
                    UnityEngine.Input.mousePosition = camera.WorldToScreenPoint(mapObject.ActiveWorldPosition);
                    PlayerLoop.Step(3);
                    for (var i = 0; i < 2; i++)
                    {
                        UnityEngine.Input.SetMouseButton(0, true);
                        PlayerLoop.Step(1);
                        UnityEngine.Input.SetMouseButton(0, false);
                        PlayerLoop.Step(1);
                    }

                    InfoPanel panel = null;
                    Assert.True(PlayerLoop.RunUntil(() => (panel = Object.FindObjectsOfType<InfoPanel>().FirstOrDefault(p => p.MapObject == mapObject && p.gameObject.activeInHierarchy)) != null, 10f));
                    return panel;
                }

                DoubleClick(layer.MapObjects.Single(m => m.NameRef == "A"));

                // File > Import opens the Import modal.
                MenuRow("File", "Import").onClick.Invoke();
                PlayerLoop.Step(20);
                var modals = UiManager.Instance.Canvases.MainCanvas.ModalsContainer;
                Assert.True(modals.CurrentOpenModal is ImportModal && modals.CurrentOpenModal.gameObject.activeInHierarchy);
                ((Button)PlayerStart.Get(modals, "_closeButton")).onClick.Invoke();

                // A surface imported out of view (no visualizer draws it): contours on and an interval typed in its settings.
                var xyz = Path.Combine(dataPath, Guid.NewGuid() + ".xyz");
                File.WriteAllText(xyz, string.Concat(Enumerable.Range(0, 300).Select(i => $"{440000 + i % 20 * 50} {7470000 + i / 20 * 50} {-2000 + i % 20 * 10}\n")));
                FeatureCollection grid = null;
                new SurfaceParser().ParseSurfaceFile(xyz, ConversionInfo.TryParseFromWktString("ED50 31"), Domain.Meter, (c, _) => grid = c);
                Assert.True(PlayerLoop.RunUntil(() => grid != null, 30f));
                var surfaces = Singleton<DataManager>.Instance.CreateAndUploadNewDataSource(Guid.NewGuid(), "Surfaces", string.Empty, new List<SubLayerDto>());
                var tops = Singleton<DataManager>.Instance.CreateSubLayerForDataSource(surfaces, Guid.NewGuid(), "Tops", string.Empty, DataType.Surface, default, "t.xyz", new List<Guid>());
                var model = new FeatureCollectionImportModel(grid);
                model.SetDataType(DataType.Surface, false);
                var import = new ImportLoader(tops, model.GetMappedCollection().Features.ToArray());
                Assert.True(PlayerLoop.RunUntil(() => import.AllFinished.Value, 30f));
                Singleton<ContentManager>.Instance.ContentFactory.EnsureContent(surfaces).LoadData(surfaces.SubLayers);
                GeologicalSurface surface = null;
                Assert.True(PlayerLoop.RunUntil(() => (surface = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().SelectMany(l => l.MapObjects).OfType<GeologicalSurface>().FirstOrDefault()) != null, 30f));
                // Its menu's "Surface settings" row, as the info panel and the right-click list show it.
                var settingsRow = surface.GetOptions(false, (RectTransform)null).OfType<SubMenu>().Single(r => r.Label == "Surface settings");
                var popup = settingsRow.GetSubMenuPopupPanel();
                settingsRow.OnShowSubMenu(popup);
                ((Toggle)PlayerStart.Get(popup, "_contoursToggle")).isOn = true;
                var interval = (TMP_InputField)PlayerStart.Get(popup, "_contoursInputField");
                interval.text = "40";
                interval.onEndEdit.Invoke(interval.text);
                Assert.Equal(40, surface.SurfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange);

                // The well's view from its info panel: the taskbar's colour and label toggles reach the wellpath.
                var well = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Wells").MapObjects.Single();
                ((Button)PlayerStart.Get(PlayerStart.Get(DoubleClick(well), "_content"), "WellViewButton")).onClick.Invoke();
                WellpathViewer viewer = null;
                Assert.True(PlayerLoop.RunUntil(() => (viewer = (PlayerStart.Get(Object.FindObjectOfType<WellpathViewHandler>(), "_activeViewers") as IList)?.Cast<WellpathViewer>()
                    .FirstOrDefault(v => v.HasWelltopSources && v.Wellpath.HasTrajectoryData)) != null, 30f));
                PlayerLoop.Step(10);
                var taskbar = Object.FindObjectOfType<WellpathTaskbar>();
                ((Toggle)PlayerStart.Get(taskbar, "_colorWellpthToggle")).isOn = true;
                ((Toggle)PlayerStart.Get(taskbar, "_labelWellpathColorsToggle")).isOn = true;
                Assert.NotEmpty((Array)PlayerStart.Get(PlayerStart.Get(viewer, "_visualizer"), "SubTubes"));
                Assert.True((bool)PlayerStart.Get(PlayerStart.Get(viewer, "_wellpathColoring"), "ShowLabels"));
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

        /// <summary>A content record of the stand-in's store (listing its files) with one document-store item.</summary>
        private static void Item(string store, Guid id, string type, string fileName, string json, string file = null)
        {
            Directory.CreateDirectory(Path.Combine(store, "content"));
            File.WriteAllText(Path.Combine(store, "content", id + ".json"), $@"{{ ""id"": ""{id}"", ""contentType"": ""{type}"",
  ""tenantId"": {ApiServerFixture.TenantId}, ""creatorUserId"": 11, ""creationTime"": ""2026-01-01T00:00:00Z"", ""files"": [ {(file == null ? "" : $@"""{file}""")} ] }}");
            Directory.CreateDirectory(Path.Combine(store, "cosmos", id.ToString()));
            var item = json.TrimEnd().TrimEnd('}') + $@", ""ContentId"": ""{id}"", ""ContentType"": ""{type}"", ""FileName"": ""{fileName}"", ""TenantId"": {ApiServerFixture.TenantId} }}";
            File.WriteAllText(Path.Combine(store, "cosmos", id.ToString(), fileName + ".json"), item);
        }
    }
}
