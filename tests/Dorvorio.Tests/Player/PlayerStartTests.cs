using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.ViewModes;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MapObjects.GeoJson.Visualizers;
using Dorvorio.Pres.MapObjects.GeoJson.Models;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Core.Import;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.WellLogs;
using LogType = UnityEngine.LogType;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ProspectData;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.MonoBehaviours.UI.Widgets.ToolsWidget;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.Selection;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.Generic.Time;
using Dorvorio.Shared.Models.ProductionProfiles;
using PrimitiveUI;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Surfaces;
using GeoJSON.Net.Feature;
using TMPro;
using Mapbox.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvorio.Tests.Player
{
    /// <summary>
    /// The player's start against the API stand-in: sign-in through the login panel, the startup steps, the features of
    /// the one data source drawn as map objects of its layers and in the map camera's view with no camera move; then screens
    /// opened through their own controls: a Windows menu toggle row, a panel dragged by its header onto another's bottom edge (it
    /// docks below), a double click on a feature (its info panel), a saved prospect's info panel (its fields and side menu) and
    /// its data modal's rename, File > Import, the contour interval of a surface out of view (and its outline moved), a right-click on a wellbore (the
    /// list under the pointer, its row's position and well view buttons), the well view's pie and scatter widgets, its wellpath
    /// coloured by its welltops, the portfolio view (also of an asset with cash flow only), a surface saved by an earlier start (its zoom, settings, contours and info panel), a layer deleted,
    /// a shape file's import preview once its data type is chosen, a library colour changed in the colour editor and saved with its section,
    /// a drawn polygon's Edit shape (its first corner dragged, saved and stored), a tagged feature deselected while shown by its tag,
    /// files the page delivers attached to a feature, a discovery deleted, facilities deleted while their visualizers are made, a bar graph of two prospects in the prospect plot, and the news feed docked.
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
                Item(store, id, "NpdFacility", "Facility", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ {f.Item2} ] }},
  ""properties"": {{ ""ContentId"": ""{id}"", ""ContentType"": ""NpdFacility"", ""DataType"": ""Facility"", ""Name"": ""{f.Item1}"", ""Kind"": ""Concrete Structure"" }} }}");
                // What its info panel shows.
                Item(store, Guid.NewGuid(), "InfoPanelData", "InfoPanelData", $@"{{ ""ReferenceContentType"": ""NpdFacility"", ""ReferenceContentId"": ""{id}"", ""ReferenceDataType"": ""Facility"",
  ""ReferenceContentName"": ""{f.Item1}"", ""ViewModel"": {{ ""Name"": ""{f.Item1}"", ""DataType"": ""Facility"", ""Tabs"": [ {{ ""TabType"": ""TextList"", ""Name"": ""General"", ""Content"": {{ ""Kind"": ""Concrete Structure"" }} }} ] }} }}");
                return $@"""{id}""";
            }).ToList();
            // A wellbore with its path (a Petrel trace, the file its content lists), a cuttings XRF file (a document reference whose
            // stored link has expired: the program asks for a new one) and welltops of two levels, the second the longer.
            var (wellId, docId, wellLayerId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            Item(store, wellId, "NpdWellbore", "Wellbore", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ 2.3, 60.4 ] }},
  ""properties"": {{ ""ContentId"": ""{wellId}"", ""ContentType"": ""NpdWellbore"", ""DataType"": ""Wellbore"", ""Name"": ""W-1"", ""Type"": ""EXPLORATION"", ""TD"": 2500, ""PlotSymbol"": ""1"" }} }}", "WellpathRawData.dev",
                "# WELL TRACE FROM PETREL\n# WELL NAME: W-1\n# XYZ TRACE IS GIVEN IN COORDINATE SYSTEM ED50-UTM31 Zone 31N\n MD X Y Z\n" +
                string.Concat(Enumerable.Range(0, 21).Select(i => $" {i * 100} {489000 + i * 10} 6730000 {25 - i * 100}\n")));
            Item(store, docId, "DocumentReference", "documentReference", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Name"": ""CUTTINGS_XRF_1.LAS"", ""Extension"": "".LAS"",
  ""Url"": ""{_server.BaseUrl}files/{docId}/CUTTINGS_XRF_1.LAS"", ""Tag"": ""xrf"", ""Source"": ""Lanmedex"" }}", "CUTTINGS_XRF_1.LAS", "~Well information\n WELL. W-1 :\n" +
                "~Curve information\n DEPTH.M :\n MgO.% :\n Al2O3.% :\n SiO2.% :\n K2O.% :\n CaO.% :\n TiO2.% :\n Fe2O3.% :\n~A\n 1000 2 15 60 3 5 1 6\n 1010 3 18 55 3 7 1 7\n");
            // and the main and raw files of a QEMSCAN analysis, which the program lists together as one combined log too.
            foreach (var qemscan in new[] { "W1_QEMSCAN_1.LAS", "W1_QEMSCAN_RAW_1.LAS" })
            {
                var id = Guid.NewGuid();
                Item(store, id, "DocumentReference", "documentReference", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Name"": ""{qemscan}"", ""Extension"": "".LAS"",
  ""Url"": ""{_server.BaseUrl}files/{id}/{qemscan}"", ""Tag"": ""qemscan"", ""Source"": ""Lanmedex"" }}", qemscan, "~Well information\n WELL. W-1 :\n" +
                    "~Curve information\n Depth.M :\n Quartz.% :\n~A\n 1000 50\n 1010 40\n");
            }
            Item(store, Guid.NewGuid(), "WellboreData", "welltops", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Source"": ""NPD"", ""Type"": ""Welltops"", ""Values"": [
  {{ ""Name"": ""NORDLAND GP"", ""Top"": 900, ""Base"": 1100, ""Level"": ""GROUP"" }}, {{ ""Name"": ""UTSIRA FM"", ""Top"": 900, ""Base"": 1000, ""Level"": ""FORMATION"" }},
  {{ ""Name"": ""SKADE FM"", ""Top"": 1000, ""Base"": 1100, ""Level"": ""FORMATION"" }} ] }}");
            // and a field, an asset that has production profiles, in a layer of its own.
            var fieldId = Guid.NewGuid();
            var fieldLayerId = Guid.NewGuid();
            Item(store, fieldId, "NpdField", "Field", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [3.5, 61.5], [3.8, 61.5], [3.8, 61.7], [3.5, 61.5] ] ] }},
  ""properties"": {{ ""ContentId"": ""{fieldId}"", ""ContentType"": ""NpdField"", ""DataType"": ""Field"", ""Name"": ""Frigg"" }} }}");
            // A second field, out of view, whose only profile will hold cash flow and no production.
            var (cashFieldId, cashFieldLayerId) = (Guid.NewGuid(), Guid.NewGuid());
            Item(store, cashFieldId, "NpdField", "Field", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [5.5, 63.5], [5.8, 63.5], [5.8, 63.7], [5.5, 63.5] ] ] }},
  ""properties"": {{ ""ContentId"": ""{cashFieldId}"", ""ContentType"": ""NpdField"", ""DataType"": ""Field"", ""Name"": ""Heimdal"" }} }}");
            // A discovery, out of view, in a layer of its own.
            var (discoveryId, discoveryLayerId) = (Guid.NewGuid(), Guid.NewGuid());
            Item(store, discoveryId, "NpdDiscovery", "Discovery", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [5.0, 62.0], [5.3, 62.0], [5.3, 62.2], [5.0, 62.0] ] ] }},
  ""properties"": {{ ""ContentId"": ""{discoveryId}"", ""ContentType"": ""NpdDiscovery"", ""DataType"": ""Discovery"", ""Name"": ""Gamma"" }} }}");
            // A prospect as a save through the program leaves it: its drawing feature and its raw record.
            var (prospectId, prospectLayerId) = (Guid.NewGuid(), Guid.NewGuid());
            Item(store, prospectId, "Prospect", "DrawingData.json", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [4.0, 59.6], [4.4, 59.6], [4.4, 60.0], [4.0, 59.6] ] ] }},
  ""properties"": {{ ""ContentId"": ""{prospectId}"", ""ContentType"": ""Prospect"", ""DataType"": ""Prospect"", ""Name"": ""Alpha"" }} }}");
            var ring = new LineString(new IPosition[] { new Position(59.6, 4.0), new Position(59.6, 4.4), new Position(60.0, 4.4), new Position(59.6, 4.0) });
            var raw = JObject.FromObject(new NpdProspectCases("Alpha", 0, prospectId, ProspectType.Prospect, new MultiPolygon(new[] { new Polygon(new[] { ring }) })) { Block = "6507/3" });
            (raw["ReferenceContentId"], raw["DataType"]) = (prospectId, "Prospect");
            raw.Remove("ContentId");
            raw.Remove("ContentType");
            Item(store, Guid.NewGuid(), "ProspectRaw", "RawData.json", raw.ToString());
            // A second prospect, out of view, that alone has a depth to its top, and its temperature stored as text.
            var betaId = Guid.NewGuid();
            Item(store, betaId, "Prospect", "DrawingData.json", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [6.0, 62.0], [6.4, 62.0], [6.4, 62.4], [6.0, 62.0] ] ] }},
  ""properties"": {{ ""ContentId"": ""{betaId}"", ""ContentType"": ""Prospect"", ""DataType"": ""Prospect"", ""Name"": ""Beta"" }} }}");
            var beta = new NpdProspectCases("Beta", 0, betaId, ProspectType.Prospect, new MultiPolygon(new[] { new Polygon(new[] { ring }) }));
            beta.Parameters.DepthToTopOfProspect.Base = 2200;
            raw = JObject.FromObject(beta);
            (raw["ReferenceContentId"], raw["DataType"], raw["TemperatureTopRes"]) = (betaId, "Prospect", "85.5");
            raw.Remove("ContentId");
            raw.Remove("ContentType");
            Item(store, Guid.NewGuid(), "ProspectRaw", "RawData.json", raw.ToString());
            // A surface as an earlier start's import left it: its drawing feature (a 20 x 15 grid, ED50, UTM zone 31; its GDAL metadata places
            // its contours) and its images under its ContentId.
            var (surfaceId, surfaceLayerId, png) = (Guid.NewGuid(), Guid.NewGuid(), "iVBORw0KGgoAAAANSUhEUgAAABQAAAAPCAYAAADkmO9VAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAAKUlEQVR4nGNhYGD4z8vLy8DHx8eAjSZWDEaDDKQqGDVw1MBRA0cNxAoABUIEOcFkpwMAAAAASUVORK5CYII=");
            Item(store, surfaceId, "Surface", "DrawingData.json", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""MultiPolygon"", ""coordinates"": [ [ [ [1.97387, 58.37193],
  [1.97405, 58.36564], [1.99029, 58.36577], [1.99011, 58.37206], [1.97387, 58.37193] ] ] ] }}, ""properties"": {{ ""ContentId"": ""{surfaceId}"", ""ContentType"": ""Surface"",
  ""Name"": ""top_res"", ""DataType"": 5, ""UtmZone"": 31, ""UtmPosition"": {{ ""UtmX"": 439975.0, ""UtmY"": 6470725.0, ""Depth"": -2000.0, ""UtmZone"": 31 }}, ""Domain"": 1,
  ""GeodeticDatum"": ""ED50"", ""SurfaceCoordinateUtilities"": {{ ""MaxWidth"": 20, ""MaxHeight"": 15, ""MinX"": 439975.0, ""MaxX"": 440975.0, ""MinY"": 6470725.0,
  ""MaxY"": 6469975.0, ""MinValueDepth"": -2000.0, ""MaxValueDepth"": -1810.0 }}, ""OriginalImagePng"": ""{png}"", ""Metadata"": {{ ""Band1_Statistics_Min"": -2000.0,
  ""Band1_Statistics_Max"": -1810.0, ""CornerCoordinates"": {{ ""UpperLeft"": ""439975,6470725"", ""LowerRight"": ""440975,6469975"" }} }} }} }}", "SurfaceMetadataRaw.json",
                $@"{{ ""ContentId"": ""{surfaceId}"", ""OriginalSurfaceImage"": ""{png}"", ""HeightMap"": ""{png}"", ""HillShade"": ""iVBORw0KGgoAAAANSUhEUgAAABQAAAAPCAYAAADkmO9VAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAANElEQVR4nO3MoQ0AMAwDQUcK9f7ynBnARWWRSgr98MG1JM8MtqoKtp/vRhKNzwUMGDDg2gFnHAwH9ZACwgAAAABJRU5ErkJggg=="" }}");
            // A library colour of the user's own (the colour editor's HcType section), and a colour map that uses it.
            var oilColour = Guid.NewGuid();
            Item(store, oilColour, "ColorRGB", "CustomRgb.json", @"{ ""Type"": ""HcType"", ""Name"": ""OIL"", ""Color"": { ""R"": 0, ""G"": 200, ""B"": 0 } }");
            Item(store, Guid.NewGuid(), "ColorMap", "ColorMapping.json", $@"{{ ""Name"": ""Well HC types"", ""DataType"": ""Wellbore"", ""DataAttributeName"": ""HcType"",
  ""MappedValues"": {{ ""OIL"": {{ ""ContentId"": ""{oilColour}"" }} }} }}");
            // The user's grants on the source and the prospect (the stand-in gives hand-written content its creator's at its start, before this).
            File.WriteAllText(Path.Combine(store, "permissions.json"), "[" + string.Join(",", new[] { sourceId, prospectId, surfaceId }.Select(c => $@"{{ ""id"": ""{Guid.NewGuid()}"",
  ""contentId"": ""{c}"", ""type"": 0, ""ownerId"": 11, ""tenantId"": {ApiServerFixture.TenantId}, ""canWrite"": true, ""isAdmin"": true }}")) + "]");
            Item(store, sourceId, "DataSource", "DataSource.json", $@"{{ ""Name"": ""Test source"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"",
  ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"", ""Name"": ""Facilities"", ""Description"": """", ""NumberOfObjects"": 3,
    ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdFacility"" }},
    ""SetInfos"": [], ""LayerContent"": [ {string.Join(", ", features)} ] }}, {{ ""ContentId"": ""{wellLayerId}"", ""Name"": ""Wellbores"", ""Description"": """",
    ""NumberOfObjects"": 1, ""DataTypeInfoDto"": {{ ""Type"": ""Wellbore"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdWellbore"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{wellId}"" ] }},
    {{ ""ContentId"": ""{fieldLayerId}"", ""Name"": ""Fields"", ""Description"": """", ""NumberOfObjects"": 1,
    ""DataTypeInfoDto"": {{ ""Type"": ""Field"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdField"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{fieldId}"" ] }},
    {{ ""ContentId"": ""{cashFieldLayerId}"", ""Name"": ""Economic fields"", ""Description"": """", ""NumberOfObjects"": 1,
    ""DataTypeInfoDto"": {{ ""Type"": ""Field"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdField"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{cashFieldId}"" ] }},
    {{ ""ContentId"": ""{prospectLayerId}"", ""Name"": ""Prospects"", ""Description"": """", ""NumberOfObjects"": 2,
    ""DataTypeInfoDto"": {{ ""Type"": ""Prospect"", ""Kind"": ""Visualizable"", ""ContentType"": ""Prospect"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{prospectId}"", ""{betaId}"" ] }},
    {{ ""ContentId"": ""{surfaceLayerId}"", ""Name"": ""Saved tops"", ""Description"": """", ""NumberOfObjects"": 1,
    ""DataTypeInfoDto"": {{ ""Type"": ""Surface"", ""Kind"": ""Visualizable"", ""ContentType"": ""Surface"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{surfaceId}"" ] }},
    {{ ""ContentId"": ""{discoveryLayerId}"", ""Name"": ""Discoveries"", ""Description"": """", ""NumberOfObjects"": 1,
    ""DataTypeInfoDto"": {{ ""Type"": ""Discovery"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdDiscovery"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{discoveryId}"" ] }} ] }}");
            // The user's last session had the layers loaded, so the start loads and draws them.
            Directory.CreateDirectory(Path.Combine(store, "prefs", "11"));
            File.WriteAllText(Path.Combine(store, "prefs", "11", "DataModalSettings.json"),
                $@"{{ ""DataModalSettings"": {{ ""LoadedData"": {{ ""{sourceId}"": [ ""{layerId}"", ""{wellLayerId}"", ""{fieldLayerId}"", ""{cashFieldLayerId}"", ""{prospectLayerId}"", ""{surfaceLayerId}"", ""{discoveryLayerId}"" ] }} }} }}");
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

                // Windows > Inspector, its header dragged onto the docked Layers panel's bottom edge (screen (75, 4)): it docks below Layers,
                // and keeps their column (not the map) when Layers closes.
                MenuRow("Windows", "Inspector").onClick.Invoke();
                PlayerLoop.Step(20);
                var inspector = MainPanels.GetPanel<InspectorPanel>();
                DragHeaderTo(inspector, new Vector2(75, 4));
                Assert.Same(MainPanels.GetPanel<LayersPanel>(), inspector.GetAlignBlock(Alignment.Top));
                var width = inspector.Width;
                layersRow.onClick.Invoke();
                PlayerLoop.Step(20);
                Assert.False(MainPanels.IsOpen<LayersPanel>());
                Assert.Equal(width, inspector.Width);

                // A double click on a feature opens its info panel; its close button closes it (it would lie over the wellbore).
                var feature = layer.MapObjects.Single(m => m.NameRef == "A");
                DoubleClick(camera.WorldToScreenPoint(feature.ActiveWorldPosition));
                Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<InfoPanel>().Any(p => p.MapObject == feature && p.gameObject.activeInHierarchy), 10f));
                var info = Object.FindObjectsOfType<InfoPanel>().Single(p => p.MapObject == feature);
                info.Header.ClosePanelButton.onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => !info.IsOpen, 5f));
                RulerMeasuresBetweenTwoClickedPoints();
                PolygonDrawnWithTheToolsIsShown();

                // The saved prospect's info panel (a double click) shows its fields and its side menu.
                var prospect = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Prospects").MapObjects.Single(m => m.ContentId == prospectId);
                DoubleClick(camera.WorldToScreenPoint(prospect.ActiveWorldPosition));
                InfoPanel panel = null;
                Assert.True(PlayerLoop.RunUntil(() => (panel = Object.FindObjectsOfType<InfoPanel>().FirstOrDefault(p => p.MapObject == prospect && p.gameObject.activeInHierarchy)) != null, 10f));
                Assert.True(PlayerLoop.RunUntil(() => SideMenu(panel).ContainsKey("View and edit data") && Fields(panel).GetValueOrDefault("Block") == "6507/3", 10f), "prospect panel: " + string.Join(",", SideMenu(panel).Keys));

                // Its side menu's "View and edit data": a new name saved reaches the map object, the modal and the panel.
                SideMenu(panel)["View and edit data"].onClick.Invoke();
                var dataModal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ProspectDataModal>();
                var name = ((LabeledElement)PlayerStart.Get(dataModal, "_nameInput")).InputFieldTmp;
                Assert.True(PlayerLoop.RunUntil(() => dataModal.IsOpen.Value && name.text == "Alpha", 10f), "data modal: " + name.text);
                name.text = "Alpha North";
                name.onEndEdit.Invoke(name.text);
                var save = (Button)PlayerStart.Get(dataModal, "_saveButton");
                Assert.True(PlayerLoop.RunUntil(() => save.interactable, 5f), "save offered");
                save.onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => prospect.NameRef == "Alpha North" && Fields(panel).GetValueOrDefault("Name") == "Alpha North", 10f),
                    $"renamed: {prospect.NameRef}, {Fields(panel).GetValueOrDefault("Name")}");
                Assert.Equal(("Alpha North", "Alpha North"), (dataModal.ModalHeader, panel.Header.HeaderText.text));
                panel.Header.ClosePanelButton.onClick.Invoke();

                // File > Import opens the Import modal.
                MenuRow("File", "Import").onClick.Invoke();
                PlayerLoop.Step(20);
                var modal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.CurrentOpenModal;
                Assert.True(modal is ImportModal && modal.gameObject.activeInHierarchy);
                ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.ModalsContainer, "_closeButton")).onClick.Invoke();

                // A right-click on the wellbore lists what is under the pointer; its row's position button centres and zooms on it.
                var well = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Wellbores").MapObjects.Single();
                UnityEngine.Input.mousePosition = camera.WorldToScreenPoint(well.ActiveWorldPosition);
                PlayerLoop.Step(10);
                UnityEngine.Input.SetMouseButton(1, true);
                PlayerLoop.Step(1);
                UnityEngine.Input.SetMouseButton(1, false);
                PlayerLoop.Step(20);
                var row = UiManager.Instance.Canvases.MainCanvas.HoveredMapObjectList.GetComponentsInChildren<MapObjectActionLayout>().Single(a => PlayerStart.Get(a, "_mapObject") == well);
                var size = camera.orthographicSize;
                ((Button)PlayerStart.Get(row, "_positionButton")).onClick.Invoke();
                PlayerLoop.Step(120);
                var offset = camera.transform.position - well.ActiveWorldPosition;
                Assert.True(camera.orthographicSize < size && Mathf.Abs(offset.x) < 0.1f && Mathf.Abs(offset.z) < 0.1f, $"{offset}, {camera.orthographicSize}");

                // Its well view button opens the well view, where the well label's plot button > Cuttings > pie (scatter) > major elements adds a widget.
                ((Button)PlayerStart.Get(row, "_3dViewButton")).onClick.Invoke();
                var view = Object.FindObjectOfType<WellpathViewHandler>();
                Assert.True(PlayerLoop.RunUntil(() => view.ActiveWellViewLabels.Keys.Any(v => !v.IsLoading.Value && v.HasPlottableLanmedexData), 30f));
                // A saved plot of the combined QEMSCAN log is one the view waits on, as for any of the well's logs.
                var combined = new PlotSource(Dorvorio.Models.WellLogs.LogType.QemScan, "QEMSCAN combined", "Lanmedex", PlotItemType.Mineral, PlotInputType.Selection);
                Assert.NotNull(((Wellbore)well).LanmedexData.WaitForData(new[] { combined }));
                foreach (var plotType in new[] { "_piePlotButton", "_scatterPlotButton" })
                {
                    Click((Component)PlayerStart.Get(view.ActiveWellViewLabels.Values.Single(), "_plotButton"));
                    Click((Component)PlayerStart.Get(((IDictionary)PlayerStart.Get(Object.FindObjectOfType<PlotDataSourcePopup>(), "_activeItems"))["Cuttings"], "_trigger"));
                    var cuttings = Object.FindObjectOfType<CuttingsPlotSourcePopup>();
                    ((Button)PlayerStart.Get(PlayerStart.Get(cuttings, "_plotTypeSelector"), plotType)).onClick.Invoke();
                    ((Button)PlayerStart.Get(PlayerStart.Get(cuttings, "_majorElements"), "_button")).onClick.Invoke();
                    PlayerLoop.Step(5);
                }

                Assert.True(Object.FindObjectOfType<PieChartWidget>().gameObject.activeInHierarchy && Object.FindObjectOfType<ScatterPlotWidget>().gameObject.activeInHierarchy);

                // Its taskbar's colour and label toggles reach the wellpath.
                WellpathViewer viewer = null;
                Assert.True(PlayerLoop.RunUntil(() => (viewer = (PlayerStart.Get(view, "_activeViewers") as IList)?.Cast<WellpathViewer>()
                    .FirstOrDefault(v => v.HasWelltopSources && v.Wellpath.HasTrajectoryData)) != null, 30f));
                PlayerLoop.Step(10);
                var taskbar = Object.FindObjectOfType<WellpathTaskbar>();
                ((Toggle)PlayerStart.Get(taskbar, "_colorWellpthToggle")).isOn = true;
                ((Toggle)PlayerStart.Get(taskbar, "_labelWellpathColorsToggle")).isOn = true;
                Assert.NotEmpty((Array)PlayerStart.Get(PlayerStart.Get(viewer, "_visualizer"), "SubTubes"));
                Assert.True((bool)PlayerStart.Get(PlayerStart.Get(viewer, "_wellpathColoring"), "ShowLabels"));
                // A label per welltop of the chosen source, gone when the toggle is off.
                var wellLabels = (RectTransform)PlayerStart.Get(view, "_labelsContainer");
                Assert.Equal(new[] { "NORDLAND GP: 900m" }, wellLabels.GetComponentsInChildren<WellpathLabel>().Select(l => l.Text));
                ((Toggle)PlayerStart.Get(taskbar, "_labelWellpathColorsToggle")).isOn = false;
                Assert.Empty(wellLabels.GetComponentsInChildren<WellpathLabel>());
                // Pooled labels destroyed meanwhile give way to live ones, with no blank label left over.
                foreach (var pooled in wellLabels.GetComponentsInChildren<WellpathLabel>(true)) Object.DestroyImmediate(pooled.gameObject);
                ((Toggle)PlayerStart.Get(taskbar, "_labelWellpathColorsToggle")).isOn = true;
                Assert.Equal(new[] { "NORDLAND GP: 900m" }, wellLabels.GetComponentsInChildren<WellpathLabel>().Select(l => l.Text));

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
                Assert.True(PlayerLoop.RunUntil(() => (surface = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().SelectMany(l => l.MapObjects).OfType<GeologicalSurface>().FirstOrDefault(s => s.ContentId != surfaceId)) != null, 30f));
                // Its menu's "Surface settings" row, as the info panel and the right-click list show it.
                var settingsRow = surface.GetOptions(false, (RectTransform)null).OfType<SubMenu>().Single(r => r.Label == "Surface settings");
                var popup = settingsRow.GetSubMenuPopupPanel();
                settingsRow.OnShowSubMenu(popup);
                ((Toggle)PlayerStart.Get(popup, "_contoursToggle")).isOn = true;
                var interval = (TMP_InputField)PlayerStart.Get(popup, "_contoursInputField");
                interval.text = "40";
                interval.onEndEdit.Invoke(interval.text);
                Assert.Equal(40, surface.SurfaceObject2D.SurfacePopupUserSettings.ContoursIntervalRange);
                // Its outline moved, as a refresh of its content applies it: the map's renderer of its layer finds it where it now is.
                Singleton<ContentManager>.Instance.RefreshAndDrawFeatures(new[] { new Feature(new Polygon(new[] { new LineString(new IPosition[] { new Position(66, 1),
                    new Position(66, 1.1), new Position(66.1, 1.1), new Position(66, 1) }) }), surface.Feature.Properties, surface.Feature.Id) }, surfaces, tops);
                var topsRenderer = Singleton<ContentManager>.Instance.ViewTypes.OfType<ViewMode2D>().Single().LayerRenderers[(MapObjectSubLayer)surface.Layer];
                Assert.Contains(surface, topsRenderer.GetVisibleInArea(surface.BoundingBox.BoundsWorld, true));

                // File > Load data, the surfaces layer's menu > Move layer: the first source the user can write to is shown, and Move moves the layer there.
                MenuRow("File", "Load data").onClick.Invoke();
                PlayerLoop.Step(20);
                var layerRow = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.CurrentOpenModal.GetComponentsInChildren<LayerInputButton>(true).Single(b => PlayerStart.Get(b, "_layer") == tops);
                ((Button)PlayerStart.Get(layerRow.GetComponentsInParent<LayerInputButton>(true)[1], "_expandButton")).onClick.Invoke();
                PlayerLoop.Step(2);
                ExecuteEvents.Execute(((Button)PlayerStart.Get(layerRow, "_menuButton")).gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                var moveRow = ((IEnumerable)PlayerStart.Get(PlayerStart.Get(((Delegate)PlayerStart.Get(typeof(LayerInputButton), "OptionsPopup")).DynamicInvoke(), "_optionsLayout"), "_activeItems"))
                    .Cast<object>().Single(e => ((IMenuRow)PlayerStart.Get(e, "Key")).Label == "Move layer");
                Click((Component)PlayerStart.Get(PlayerStart.Get(moveRow, "Value"), "_trigger"));
                var move = (Button)PlayerStart.Get(Object.FindObjectOfType<ReParentLayerPopup>(), "_moveButton");
                Assert.True(PlayerLoop.RunUntil(() => move.interactable, 10f), "move offered");
                move.onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => tops.Parent.Name == "Test source" && tops.Parent.SubLayers.Contains(tops), 10f), tops.Parent.Name);
                ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.ModalsContainer, "_closeButton")).onClick.Invoke();

                OwnershipEditorForAnAssetWithoutOwnerHidesItsLoadingBars(LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Fields").MapObjects.Single());
                PortfolioViewPlotsAssetsAndSavedScenarios(LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Fields").MapObjects.Single(), prospect);
                PortfolioViewPlotsAnAssetWithCashFlowOnly(LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Economic fields").MapObjects.Single());
                SavedSurfaceZoomsSettingsAndInfoPanel(LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Saved tops").MapObjects.OfType<GeologicalSurface>().Single());
                DeletedLayersRendererIsCalledNoMore(cashFieldLayerId);
                ProspectOutlineImportedFromAFileReplacesIt(prospect);
                ShapeImportPreviewIsEditableOnceADataTypeIsChosen();
                LibraryColourChangedInOneSectionIsSavedWithItsSection(store, oilColour);
                // Last, as the edit view zooms onto the polygon.
                PolygonCornerDraggedInEditShapeIsSaved(store);
                DeselectingAFeatureShownByItsTagKeepsItShown(feature);
                FileFromTheBrowserIsAttachedToTheFeature(feature, store);
                DeletedDiscoveryNoLongerListensForFieldData();
                FacilitiesDeletedWhileTheirVisualizersAreMadeKeepNone(layer, store);
                ProspectPlotBarsTheProspectsThatHaveTheAttribute(prospect, LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Prospects").MapObjects.Single(m => m.ContentId == betaId));
                NewsFeedListIsAsWideAsItsDockedHeader(_server.BaseUrl);
            }
            finally
            {
                Application.persistentDataPath = dataPath;
            }
        }

        /// <summary>
        /// The field alone, the selection taskbar's ownership button: no owner is known for it, so no asset is left to show, and once the
        /// editor has said so, neither of its loading bars shows.
        /// </summary>
        private static void OwnershipEditorForAnAssetWithoutOwnerHidesItsLoadingBars(MapObject field)
        {
            SelectionManager.Instance.SelectMapObject(field);
            ((Button)PlayerStart.Get(Object.FindObjectOfType<SelectionTaskbar>(true), "_openOwnershipsButton")).onClick.Invoke();
            var editor = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.CurrentOpenModal;
            var loadingBar = (GameObject)PlayerStart.Get(editor, "_loadingBar");
            Assert.True(PlayerLoop.RunUntil(() => ((ICollection)PlayerStart.Get(editor, "_tooltipCache")).Count > 0 && !loadingBar.activeSelf, 20f), "no owner");
            Assert.False(((GameObject)PlayerStart.Get(editor, "_assetsAffectedLoadingBar")).activeSelf);
            ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.ModalsContainer, "_closeButton")).onClick.Invoke();
            SelectionManager.Instance.ClearSelection();
        }

        /// <summary>
        /// A profile saved for the field and one for the prospect (as the profile import saves one); the field's "Open in Portfolio view"
        /// plots its own (one asset is stacked Linear), and so does the view saved as a scenario and loaded from Views > Portfolio view: the
        /// view stays open. Then both assets, as the selection taskbar opens them, in each stacking and a saved scenario stacked by Phase.
        /// </summary>
        private static void PortfolioViewPlotsAssetsAndSavedScenarios(MapObject field, MapObject prospect)
        {
            var portfolio = (PortfolioManager)DataManagerFactory.GetPortfolioManager();
            var set = portfolio.CreateNewProfileSet("Base", "");
            var saved = 0;
            portfolio.UploadProfileSet(set, (_, ok, __) => saved += ok ? 1 : 0);
            foreach (var asset in new[] { field, prospect })
            {
                var profile = new ProductionProfile(asset.ReferenceDataType, asset.ContentId, asset.ReferenceDataType, asset.NameRef, "RNB", "rnb.xlsx", "NodProfiles", "Base case", TimeUnit.Years,
                    CurrencyCode.NOK, CurrencyUnit.Millions, ResourceClass.Two, ProjectCategory.A, new AuditInfo("ann", DateTime.Now), Guid.NewGuid());
                profile.AssignProfileSet(set);
                profile.AddProductionValues(2030, 5, 2, 0, 0.5, 3, 7.5);
                profile.AddProductionValues(2031, 4, 1.5, 0, 0.25, 2, 5.75);
                profile.AddCashFlowValues(2030, 10, 50, 0, 0, 20, 40, 120, 40);
                portfolio.UploadProductionProfile(profile, (_, ok, __) => saved += ok ? 1 : 0);
            }
            Assert.True(PlayerLoop.RunUntil(() => saved == 3, 10f));

            field.GetOptions(true, (RectTransform)null).OfType<LabeledAction>().Single(r => r.Label == "Open in Portfolio view").CallAction();
            var view = Object.FindObjectsOfType<PortfolioViewModal>(true).Single();
            var plot = (AxisPlotRenderer)PlayerStart.Get(view, "_mainPlotRenderer");
            // The plot's bars: one per year and production series.
            bool Plotted() => view.gameObject.activeInHierarchy && plot.HasDrawnPlot &&
                plot.GetComponentsInChildren<PrimitiveCanvas>(true).SelectMany(c => c.primitives).Any(p => p.kind == PrimitiveKind.Rectangle);
            Assert.True(PlayerLoop.RunUntil(Plotted, 20f));

            // Save scenario (the view's menu row, a name and the overlay's save button), then Views > Portfolio view and its Load.
            var overlay = PlayerStart.Get(view, "_overlay");
            var previews = (IDictionary)PlayerStart.Get(overlay, "_activeScenarioPreview");
            void SaveAndLoad(string name)
            {
                view.Options.OfType<LabeledAction>().Single(r => r.Label == "Save scenario").CallAction();
                ((TMPro.TMP_InputField)PlayerStart.Get(PlayerStart.Get(overlay, "_nameInput"), "InputFieldTmp")).text = name;
                ((Button)PlayerStart.Get(overlay, "_saveScenarioButton")).onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => portfolio.LoadedScenarios?.Any(s => s.Name == name) == true, 10f));
                view.Close();
                PlayerLoop.Step(20);
                MenuRow("Views", "Portfolio view").onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => previews.Keys.Cast<Scenario>().Any(s => s.Name == name), 10f));
                ((Button)PlayerStart.Get(previews[previews.Keys.Cast<Scenario>().Single(s => s.Name == name)], "_loadScenarioButton")).onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(Plotted, 20f));
            }
            SaveAndLoad("Frigg case");

            // Both assets selected, the selection taskbar's portfolio button: stacked by Company (the companies' series, the types' legend),
            // then by Asset, Profile and Company again, then Economics by Phase saved and loaded: each draws, and nothing throws.
            view.Close();
            PlayerLoop.Step(20);
            var exceptions = 0;
            Application.logMessageReceived += (text, _, type) => exceptions += type != LogType.Log && text.Contains("Exception") ? 1 : 0;
            SelectionManager.Instance.SelectMapObject(field);
            SelectionManager.Instance.SelectMapObject(prospect);
            ((Button)PlayerStart.Get(Object.FindObjectOfType<SelectionTaskbar>(true), "_openProductionProfilesButton")).onClick.Invoke();
            // A drawn series by its stack's name and its own.
            bool Drawn(string series) => Plotted() && ((AxisPlotRenderer.TickStack[])PlayerStart.Get(plot, "RenderedTickStackModels"))
                .SelectMany(t => t.SubStacks).Any(m => m.Graphs.Any(g => m.Name + "/" + g.Name == series));
            Assert.True(PlayerLoop.RunUntil(() => Drawn("/Unlicensed") && plot.PlotLegendSelection.LayoutItems.Any(i => i.Label == "Oil"), 20f));
            var stackBy = (Button[])PlayerStart.Get(view, "_stackByButtons");
            foreach (var (stacking, series) in new[] { (DataStackingType.Asset, "Frigg/Oil"), (DataStackingType.Profile, "Oil/Base case"), (DataStackingType.Company, "/Unlicensed") })
            {
                stackBy[(int)stacking].onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => Drawn(series), 20f), stacking.ToString());
            }

            ((TabsController)PlayerStart.Get(view, "_plotTypeTabController")).Tabs[(int)TabType.Economics].Button.onClick.Invoke();
            PlayerLoop.Step(5);
            stackBy[(int)DataStackingType.Phase].onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => Drawn("Cash flow a.t./Combined"), 20f));
            SaveAndLoad("Phase case");
            Assert.True(PlayerLoop.RunUntil(() => Drawn("Cash flow a.t./Combined"), 20f));
            Assert.Equal(0, exceptions);
        }

        /// <summary>
        /// A field whose only profile holds cash flow and no production: its "Open in Portfolio view" plots it on the Economics tab, the
        /// only one with data, and nothing throws.
        /// </summary>
        private static void PortfolioViewPlotsAnAssetWithCashFlowOnly(MapObject field)
        {
            var portfolio = (PortfolioManager)DataManagerFactory.GetPortfolioManager();
            var set = portfolio.CreateNewProfileSet("Economics", "");
            var saved = 0;
            portfolio.UploadProfileSet(set, (_, ok, __) => saved += ok ? 1 : 0);
            var profile = new ProductionProfile(field.ReferenceDataType, field.ContentId, field.ReferenceDataType, field.NameRef, "RNB", "rnb.xlsx", "NodProfiles", "Economics", TimeUnit.Years,
                CurrencyCode.NOK, CurrencyUnit.Millions, ResourceClass.Two, ProjectCategory.A, new AuditInfo("ann", DateTime.Now), Guid.NewGuid());
            profile.AssignProfileSet(set);
            profile.AddCashFlowValues(2030, 10, 50, 0, 0, 20, 40, 120, 40);
            profile.AddCashFlowValues(2031, 12, 0, 0, 0, 25, 60, 140, 60);
            portfolio.UploadProductionProfile(profile, (_, ok, __) => saved += ok ? 1 : 0);
            Assert.True(PlayerLoop.RunUntil(() => saved == 2, 10f));

            var exceptions = new List<string>();
            Application.logMessageReceived += (text, _, type) => { if (type != LogType.Log && text.Contains("Exception")) exceptions.Add(text); };
            field.GetOptions(true, (RectTransform)null).OfType<LabeledAction>().Single(r => r.Label == "Open in Portfolio view").CallAction();
            var view = Object.FindObjectsOfType<PortfolioViewModal>(true).Single();
            var plot = (AxisPlotRenderer)PlayerStart.Get(view, "_mainPlotRenderer");
            Assert.True(PlayerLoop.RunUntil(() => view.gameObject.activeInHierarchy && plot.HasDrawnPlot, 20f), string.Join("\n", exceptions));
            Assert.Equal(TabType.Economics, PlayerStart.Get(view, "_currentTab"));
            Assert.Empty(exceptions);
        }

        /// <summary>
        /// Back on the map (the well view's exit button), the saved surface, out of view: its menu's "Zoom to position" brings it into view
        /// drawn with its height map, "Surface settings" opens on it (its contours on draw a line per level, an interval typed redraws them),
        /// and "Open info window" opens its info panel with its side menu.
        /// </summary>
        private static void SavedSurfaceZoomsSettingsAndInfoPanel(GeologicalSurface surface)
        {
            ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.MainTaskbar.ViewTaskbars, "_exitButton")).onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => !CameraManager.Instance.InCameraSwitchTransition, 5f));
            bool Drawn() => Object.FindObjectsOfType<SurfaceVisualizer>().Any(v => v.MapObject == surface &&
                v.GetComponentsInChildren<Renderer>().Any(r => r.sharedMaterial?.GetTexture("_HeightMap")?.width == 20));
            Assert.False(Drawn());
            var rows = surface.GetOptions(true, (RectTransform)null);
            rows.OfType<LabeledAction>().Single(r => r.Label == "Zoom to position").CallAction();
            Assert.True(PlayerLoop.RunUntil(Drawn, 10f));
            var settingsRow = rows.OfType<SubMenu>().Single(r => r.Label == "Surface settings");
            var popup = settingsRow.GetSubMenuPopupPanel();
            settingsRow.OnShowSubMenu(popup);
            Assert.Equal("top_res", ((TMP_Text)PlayerStart.Get(popup, "_surfaceNameText")).text);
            // Its contours on: a line at each 25 m level (its images found by its ContentId); an interval of 50 typed redraws them.
            var contours = (GameObject)PlayerStart.Get(Object.FindObjectsOfType<SurfaceVisualizer>().Single(v => v.MapObject == surface), "_surfaceContour");
            string[] levels = null;
            bool Levels(params int[] expected) => PlayerLoop.RunUntil(() => (levels = contours.GetComponentsInChildren<LineRenderer>().Select(l => l.name).Distinct().ToArray())
                .SequenceEqual(expected.Select(e => "Contour " + e)), 10f);
            ((Toggle)PlayerStart.Get(popup, "_contoursToggle")).isOn = true;
            Assert.True(Levels(-1975, -1950, -1925, -1900, -1875, -1850, -1825), string.Join(", ", levels));
            var interval = (TMP_InputField)PlayerStart.Get(popup, "_contoursInputField");
            interval.text = "50";
            interval.onEndEdit.Invoke(interval.text);
            Assert.True(Levels(-1950, -1900, -1850), string.Join(", ", levels));
            rows.OfType<LabeledAction>().Single(r => r.Label == "Open info window").CallAction();
            InfoPanel panel = null;
            Assert.True(PlayerLoop.RunUntil(() => (panel = Object.FindObjectsOfType<InfoPanel>().FirstOrDefault(p => p.MapObject == surface && p.gameObject.activeInHierarchy)) != null &&
                SideMenu(panel).ContainsKey("Surface settings"), 10f));
        }

        /// <summary>
        /// A layer deleted, as its menu's Delete does once confirmed: its map renderer goes with it, and the camera's view and the user's
        /// preferences no longer call it.
        /// </summary>
        private static void DeletedLayersRendererIsCalledNoMore(Guid layerId)
        {
            var renderer = Singleton<ContentManager>.Instance.ViewTypes.OfType<ViewMode2D>().Single().LayerRenderers.Single(p => p.Key.ContentId == layerId).Value;
            var layer = Singleton<DataManager>.Instance.DataSources.SelectMany(d => d.SubLayers).Single(l => l.ContentId == layerId);
            Singleton<DataManager>.Instance.DeleteSubLayerAndObjects(layer.Parent, layer, null);
            PlayerLoop.Step(2);
            Assert.False(renderer);
            Assert.DoesNotContain(CameraManager.Instance.CurrentViewType.OnValueChanged.GetInvocationList(), d => d.Target == renderer);
            Assert.DoesNotContain(ApplicationSettings.UserPreferences._wHighlightFadeMapObjects.OnValueChanged.GetInvocationList(), d => d.Target == renderer);
        }

        /// <summary>
        /// Widgets > Tools and the Tools widget's Ruler row, then the pointer on the map beside its centre (where the tool's label and its controls sit): a
        /// click (the tool starts on release) and a click again (the first point), a double click 60 px to the right (the second point,
        /// and the end): the ruler has two points and its total label shows the distance between the clicked spots in km.
        /// </summary>
        private static void RulerMeasuresBetweenTwoClickedPoints()
        {
            MenuRow("Widgets", "Tools").onClick.Invoke();
            PlayerLoop.Step(10);
            ((ToolsWidgetGroup)PlayerStart.Get(Object.FindObjectOfType<ToolsWidget>(), "_rulersGroup")).Buttons[0].onClick.Invoke();
            var spots = new[] { -30, 30 }.Select(dx => new Vector3(Screen.width / 2f + dx, Screen.height / 2f + 20)).ToList();
            spots.ForEach(p => DoubleClick(p));
            var ruler = Object.FindObjectsOfType<RulerToolObject>().Single();
            var geo = spots.Select(p => MapManager.Instance.WorldToGeoPosition(MapManager.Instance.ScreenRayToWorldPosition(p))).ToList();
            var total = (PlayerStart.Get(ruler, "_totalLengthLabel") as TMP_Text)?.text;
            Assert.True(ruler.PointsCount == 2 && total.EndsWith(" km") && Math.Abs(double.Parse(total.Split(' ')[1]) - geo[0].GetGeoDistance(geo[1])) < 0.5,
                $"{ruler.PointsCount} points: {total}");
        }

        /// <summary>
        /// The Tools widget's Click draw row, then three points clicked above the ruler (a click starts the tool, a double click on the
        /// last point ends it): the polygon is drawn in the custom polygons layer, which a user with no stored setting for it has on.
        /// </summary>
        private static void PolygonDrawnWithTheToolsIsShown()
        {
            ((ToolsWidgetGroup)PlayerStart.Get(Object.FindObjectOfType<ToolsWidget>(), "_drawGroup")).Buttons[1].onClick.Invoke();
            var centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
            DoubleClick(centre + new Vector3(-30, 70));
            DoubleClick(centre + new Vector3(30, 70), 1);
            DoubleClick(centre + new Vector3(0, 120));
            Assert.True(PlayerLoop.RunUntil(() => Object.FindObjectsOfType<PolygonVisualizer>().Any(v => v.MapObject?.Layer == ToolsManager.Instance.PolygonsLayer), 5f));
        }

        /// <summary>
        /// The prospect's menu > "View and edit data", the data modal's "Import shape" and a GeoJSON file picked whose first feature has
        /// no polygon: with one polygon after it, Confirm is offered at once; with two, the second one's toggle. The confirmed polygon
        /// becomes the outline.
        /// </summary>
        private static void ProspectOutlineImportedFromAFileReplacesIt(MapObject prospect)
        {
            var dataModal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ProspectDataModal>();
            foreach (var (wests, pick) in new[] { (new[] { 4.05 }, 0), (new[] { 4.05, 4.1 }, 1) })
            {
                prospect.GetOptions(true, (RectTransform)null).OfType<LabeledAction>().Single(r => r.Label == "View and edit data").CallAction();
                Assert.True(PlayerLoop.RunUntil(() => dataModal.IsOpen.Value, 10f));

                using var dialog = new Dorvorio.Tests.Excel.SaveDialog("outline.geojson");
                File.WriteAllText(dialog.Target, @"{ ""type"": ""FeatureCollection"", ""features"": [ { ""type"": ""Feature"", ""properties"": { ""Name"": ""Empty"" },
  ""geometry"": { ""type"": ""MultiPolygon"", ""coordinates"": [] } }" + string.Concat(wests.Select(w => FormattableString.Invariant($@", {{ ""type"": ""Feature"",
  ""properties"": {{ ""Name"": ""West {w}"" }}, ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [{w}, 59.65], [4.35, 59.65], [4.35, 59.95], [{w}, 59.65] ] ] }} }}"))) + " ] }");
                dataModal.Options.OfType<LabeledAction>().Single(r => r.Label == "Import shape").CallAction();
                var window = (OverwritePolygonWindow)PlayerStart.Get(dataModal, "_overwritePolygonWindow");
                if (wests.Length > 1)
                {
                    ((List<Toggle>)PlayerStart.Get(window, "_togglesPreview"))[pick].isOn = true;
                }

                Assert.True(window.Confirm.interactable, "confirm offered");
                window.Confirm.onClick.Invoke();
                PlayerLoop.Step(5);
                var outline = Dorvorio.Pres.MapObjects.Geometry.LatLonPolygon.FromGeometry(prospect.Feature.Geometry).Single();
                Assert.Equal(wests[pick], outline.Vertices.Min(v => v.x), 6);
            }
        }

        /// <summary>
        /// File > Import > shape, a GeoJSON file of two polygons picked and the first data type chosen: until the upload starts the
        /// preview is editable (each shape offers its include toggle).
        /// </summary>
        private static void ShapeImportPreviewIsEditableOnceADataTypeIsChosen()
        {
            MenuRow("File", "Import").onClick.Invoke();
            PlayerLoop.Step(20);
            var modal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ImportModal>();
            ((Button)PlayerStart.Get(PlayerStart.Get(modal, "_shapeImportButton"), "_button")).onClick.Invoke();
            var content = (ImportModalContent)PlayerStart.Get(modal.ShapeImport, "_importModalContent");
            using (var dialog = new Dorvorio.Tests.Excel.SaveDialog("candidates.geojson"))
            {
                File.WriteAllText(dialog.Target, @"{ ""type"": ""FeatureCollection"", ""features"": [" + string.Join(",", new[] { 4.6, 4.8 }.Select(w => FormattableString.Invariant(
                    $@" {{ ""type"": ""Feature"", ""properties"": {{ ""Name"": ""West {w}"" }}, ""geometry"": {{ ""type"": ""Polygon"", ""coordinates"": [ [ [{w}, 59.6], [5.0, 59.6], [5.0, 59.9], [{w}, 59.6] ] ] }} }}"))) + " ] }");
                content.ImportFileButton.onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => modal.ShapeImport.ImportState.Value == BaseImportUi.State.ImportDataValid, 10f), "file read");
            }

            content.ImportDataType.DropdownTmp.value = 1;
            PlayerLoop.Step(5);
            Assert.Equal(new[] { PreviewState.Editable, PreviewState.Editable }, modal.ShapeImport.RemappedFeatures.Select(f => f.PreviewState.Value));
            content.HomeButton.onClick.Invoke();
            ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.ModalsContainer, "_closeButton")).onClick.Invoke();
        }

        /// <summary>
        /// Edit > Color editor (beta): a library colour changed in the HcType section stays unsaved while the Status section is shown and
        /// saved, and is stored when its own section is saved.
        /// </summary>
        private static void LibraryColourChangedInOneSectionIsSavedWithItsSection(string store, Guid oil)
        {
            MenuRow(MenuBar.Edit, "Color editor (beta)").onClick.Invoke();
            var modal = UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<ColorDataModal>();
            Assert.True(PlayerLoop.RunUntil(() => modal.IsOpen.Value && !modal.DataLoadingBar.gameObject.activeSelf, 10f), "colour editor");
            var sections = ((IEnumerable)PlayerStart.Get(modal.Content.ColorLibraryMenuScrollRect.content.GetComponent<Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout.OptionsLayout>(), "_activeItems")).Cast<object>()
                .ToDictionary(e => ((IMenuRow)PlayerStart.Get(e, "Key")).Label, e => (Button)PlayerStart.Get(PlayerStart.Get(e, "Value"), "_button"));
            sections["HcType"].onClick.Invoke();
            // The colour picked for OIL in its grid (the picker is offered to the "Default" tenant's users only).
            ColorManager.Instance.AddUnsavedModifiedPresetRGBColor(oil, Color.blue);
            sections["Status"].onClick.Invoke();
            modal.Content.SaveColorRgbButton.onClick.Invoke();
            sections["HcType"].onClick.Invoke();
            modal.Content.SaveColorRgbButton.onClick.Invoke();
            var file = Path.Combine(store, "cosmos", oil.ToString(), "CustomRgb.json.json");
            Assert.True(PlayerLoop.RunUntil(() => (int)JToken.Parse(File.ReadAllText(file))["Color"]["B"] == 255, 10f), File.ReadAllText(file));
            ((Button)PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.ModalsContainer, "_closeButton")).onClick.Invoke();
        }

        /// <summary>
        /// The drawn polygon's menu > Edit shape: one handle per corner; the first corner dragged 40 px through the pointer and the edit
        /// view's exit confirmed: the polygon's ring, and the one stored for the next start, is closed by the moved corner, not the old one.
        /// </summary>
        private static void PolygonCornerDraggedInEditShapeIsSaved(string store)
        {
            var polygon = (AbstractPolygonMapObject)ToolsManager.Instance.PolygonsLayer.MapObjects.Single();
            var old = polygon.Polygons[0].Vertices.First();
            polygon.GetOptions(true, (RectTransform)null).OfType<LabeledAction>().Single(r => r.Label == "Edit shape").CallAction();
            var tool = Object.FindObjectsOfType<PolygonToolObject>().Single(t => t.name == "Edit polygon");
            Assert.Equal(3, tool.PointsCount);
            PlayerLoop.RunFor(2.5f);
            var corner = CameraManager.Instance.MapCamera.Camera.WorldToScreenPoint(tool.Points.First().WorldPosition);
            UnityEngine.Input.mousePosition = corner;
            PlayerLoop.Step(3);
            UnityEngine.Input.SetMouseButton(0, true);
            PlayerLoop.Step(1);
            UnityEngine.Input.mousePosition = corner += new Vector3(40, 0);
            PlayerLoop.Step(3);
            UnityEngine.Input.SetMouseButton(0, false);
            PlayerLoop.Step(2);
            var moved = MapManager.Instance.WorldToGeoPosition(MapManager.Instance.ScreenRayToWorldPosition(corner));
            ((Button)PlayerStart.Get(PlayerStart.Get(UiManager.Instance.Canvases.MainCanvas.PolygonEditView, "_taskbar"), "_exitButton")).onClick.Invoke();
            UiManager.Instance.Canvases.MainCanvas.ModalsContainer.GetModal<WarningModal>().Confirm.onClick.Invoke();
            // A ring of 4 (longitude, latitude) positions, closed by the moved corner (a latitude, longitude), none at the old corner.
            bool Saved(IEnumerable<Vector2d> ring) => ring.Count() == 4 && Vector2d.Distance(ring.First(), new Vector2d(moved.y, moved.x)) < 1e-4 &&
                ring.Last().Equals(ring.First()) && ring.All(v => Vector2d.Distance(v, old) > 1e-3);
            Assert.True(Saved(polygon.Polygons[0].Vertices), string.Join(" ", polygon.Polygons[0].Vertices));
            var file = Path.Combine(store, "prefs", "11", "polyToolSettings.json");
            Vector2d[] Stored() => JToken.Parse(File.ReadAllText(file)).SelectTokens("$..coordinates").Single()[0].Select(p => new Vector2d((double)p[0], (double)p[1])).ToArray();
            Assert.True(PlayerLoop.RunUntil(() => Saved(Stored()), 15f), string.Join(" ", Stored()));
        }

        /// <summary>
        /// The feature shown alone by its tag (the tags' show-only mode), selected and deselected as a click on its list row does: it stays shown.
        /// </summary>
        private static void DeselectingAFeatureShownByItsTagKeepsItShown(MapObject feature)
        {
            var tag = TagsManager.Instance.NewTag("Shown", string.Empty, 0, Color.red);
            tag.VisibilityControlType = TagVisibilityControlType.ExclusivelyVisible;
            TagsManager.Instance.TagMapObject(tag, feature);
            TagsManager.Instance.SetTagVisibility(TagVisibilityControlType.ExclusivelyVisible);
            Assert.True(feature.IsActive);
            SelectionManager.Instance.ToggleSelect(feature);
            SelectionManager.Instance.ToggleSelect(feature);
            Assert.True(feature.IsActive);
            TagsManager.Instance.SetTagVisibility(TagVisibilityControlType.None);
            TagsManager.Instance.DeleteTag(tag);
        }

        /// <summary>
        /// Two attachment uploads for the feature whose files the page delivers (one file reported, then its name and data; the desktop
        /// dialog is cancelled): the document reference stored maps each file to the feature, once.
        /// </summary>
        private static void FileFromTheBrowserIsAttachedToTheFeature(MapObject feature, string store)
        {
            using var dialog = new Dorvorio.Tests.Excel.SaveDialog("none");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(dialog.Target), "zenity"), "#!/bin/sh\nexit 1\n");
            var bridge = Object.FindObjectOfType<BrowserBridge>();
            int Mapped(string name) => Directory.EnumerateFiles(Path.Combine(store, "cosmos"), "documentReference.json.json", SearchOption.AllDirectories).Select(File.ReadAllText)
                .Count(t => t.Contains(name) && t.Contains(feature.ContentId.ToString()));
            foreach (var name in new[] { "notes.txt", "more.txt" })
            {
                Singleton<ContentManager>.Instance.UploadFile(feature, Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments.FileSection.Document, null, new string[0]);
                bridge.ReceiveNumberOfFiles("1");
                bridge.ReceiveFileName(name);
                bridge.ReceiveFile(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("notes")));
                Assert.True(PlayerLoop.RunUntil(() => Mapped(name) > 0, 15f));
                PlayerLoop.RunFor(2f);
                Assert.Equal(1, Mapped(name));
            }
        }

        /// <summary>
        /// Both prospects selected, Windows > Prospect plot and its "Replace selection": a bar graph of the depth to top, which only the
        /// second has, keeps a hidden slot for the first and a bar for the second, also as the only (x) attribute; a value stored as text
        /// is read where the decimal separator is a comma.
        /// </summary>
        private static void ProspectPlotBarsTheProspectsThatHaveTheAttribute(MapObject first, MapObject second)
        {
            SelectionManager.Instance.SelectMapObject(first);
            SelectionManager.Instance.SelectMapObject(second);
            MenuRow("Windows", "Prospect plot").onClick.Invoke();
            PlayerLoop.Step(20);
            var plot = MainPanels.GetPanel<ProspectPlotPanel>();
            plot.LeftPanel.SetSelectionButton.onClick.Invoke();
            Assert.True(PlayerLoop.RunUntil(() => (PlayerStart.Get(plot, "_filterResult") as Array)?.Length == 2, 10f), "plot data");
            var data = plot.GetMapobjectGraphData((new[] { "" }, new[] { "Parameters: Depth to top of prospect" }, E2C.E2Chart.ChartType.BarChart));
            Assert.Equal(new[] { first.NameRef, "Beta" }, data.Categories);
            Assert.Equal(new[] { false, true }, data.Series.Single().dataShow);
            Assert.Equal(-2200f, data.Series.Single().dataY[1]);
            // The same attribute as the only (x) attribute: the first keeps its hidden slot.
            data = plot.GetMapobjectGraphData((new[] { "Parameters: Depth to top of prospect" }, new string[0], E2C.E2Chart.ChartType.BarChart));
            Assert.Equal(new[] { false, true }, data.Series.Single().dataShow);
            // A value stored as text, read where the decimal separator is a comma.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
            try
            {
                data = plot.GetMapobjectGraphData((new[] { "" }, new[] { "Temperature top res." }, E2C.E2Chart.ChartType.BarChart));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(85.5f, data.Series.Single().dataY[1]);
        }

        /// <summary>
        /// Windows > News feed (its feeds asked of the stand-in, which serves none), its header laid across the top 8 in from each side,
        /// docked by its header dragged below the docked Inspector: the news list is as wide as the header.
        /// </summary>
        private static void NewsFeedListIsAsWideAsItsDockedHeader(string feedServer)
        {
            var header = UiManager.Instance.UiContainer.Panels.NewsFeedPanelContentPrefab.HeaderRectTransform;
            (header.anchorMin, header.anchorMax, header.offsetMin, header.offsetMax) = (new Vector2(0, 1), Vector2.one, new Vector2(8, -30), new Vector2(-8, 0));
            ModernProgramming.RSSReader.FeedServer = feedServer;
            try
            {
                MenuRow("Windows", "News feed").onClick.Invoke();
                PlayerLoop.Step(20);
            }
            finally
            {
                ModernProgramming.RSSReader.FeedServer = null;
            }

            var panel = MainPanels.GetPanel<NewsFeedPanel>();
            DragHeaderTo(panel, new Vector2(75, 4));
            var content = (NewsFeedPanelContent)PlayerStart.Get(panel, "_content");
            Assert.True(panel.IsDocked, "docked");
            Assert.Equal(content.HeaderRectTransform.rect.width, content.FlexVerticalLayout.MinWidth);
        }

        /// <summary>The discovery deleted, as its menu's Delete does once confirmed: it no longer listens for the licence manager's field data.</summary>
        private static void DeletedDiscoveryNoLongerListensForFieldData()
        {
            var discovery = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().Single(l => l.Name == "Discoveries").MapObjects.Single();
            discovery.DeleteData();
            Assert.True(PlayerLoop.RunUntil(() => discovery.IsRemoved, 10f));
            Assert.DoesNotContain(DataManagerFactory.GetJallatorLicenceManager().OnFieldDataLoaded?.GetInvocationList() ?? new Delegate[0], d => d.Target == discovery);
        }

        /// <summary>
        /// Eight facilities across the view added to the layer (as a refresh of its source that lists them does), and deleted as their menu's
        /// Delete does while the map still makes their visualizers, five a frame: none keeps a visualizer.
        /// </summary>
        private static void FacilitiesDeletedWhileTheirVisualizersAreMadeKeepNone(MapObjectSubLayer layer, string store)
        {
            var ids = Enumerable.Range(1, 8).Select(i =>
            {
                var (id, geo) = (Guid.NewGuid(), MapManager.Instance.WorldToGeoPosition(MapManager.Instance.ScreenRayToWorldPosition(new Vector3(Screen.width * i / 9f, Screen.height / 2f))));
                Item(store, id, "NpdFacility", "Facility", FormattableString.Invariant($@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ {geo.y}, {geo.x} ] }},
  ""properties"": {{ ""ContentId"": ""{id}"", ""ContentType"": ""NpdFacility"", ""DataType"": ""Facility"", ""Name"": ""New {i}"", ""Kind"": ""Concrete Structure"" }} }}"));
                return id;
            }).ToList();
            Singleton<DataManager>.Instance.DataSources.SelectMany(d => d.SubLayers).Single(l => l.ContentId == layer.ContentId).AddContent(ids, false);
            int Drawn() => Object.FindObjectsOfType<PointVisualizer>().Count(v => ids.Contains(v.MapObject?.ContentId ?? Guid.Empty));
            Assert.True(PlayerLoop.RunUntil(() => Drawn() > 0, 10f), "drawn");
            Assert.True(Drawn() < ids.Count, "made over frames");
            foreach (var id in ids) layer.FindById(id).DeleteData();
            PlayerLoop.Step(5);
            Assert.Equal(0, Drawn());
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

        /// <summary>A panel's header dragged to a screen point (where the panel docks onto the block under it).</summary>
        private static void DragHeaderTo(UiPanel panel, Vector2 screenPoint)
        {
            var pointer = new PointerEventData(EventSystem.current) { position = screenPoint };
            UnityEngine.Input.mousePosition = panel.Header.RectTransform.position;
            ExecuteEvents.Execute(panel.Header.gameObject, pointer, ExecuteEvents.beginDragHandler);
            UnityEngine.Input.mousePosition = pointer.position;
            var hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointer, hits);
            for (var t = hits[0].gameObject.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
            PlayerLoop.Step(2);
            ExecuteEvents.Execute(panel.Header.gameObject, pointer, ExecuteEvents.endDragHandler);
            PlayerLoop.Step(5);
        }

        /// <summary>A click on an object's EventTrigger.</summary>
        private static void Click(Component trigger) => trigger.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));

        /// <summary>
        /// Two clicks (or as many as given) of the left mouse button at a screen point, a 60 fps frame apart whatever a frame takes
        /// here, so that a slow machine's frames don't stretch a double click past its time.
        /// </summary>
        private static void DoubleClick(Vector3 screenPoint, int clicks = 2)
        {
            UnityEngine.Input.mousePosition = screenPoint;
            PlayerLoop.Step(3);
            PlayerLoop.FixedFrameTime = 1f / 60f;
            try
            {
                for (var i = 0; i < clicks; i++)
                {
                    UnityEngine.Input.SetMouseButton(0, true);
                    PlayerLoop.Step(1);
                    UnityEngine.Input.SetMouseButton(0, false);
                    PlayerLoop.Step(1);
                }
            }
            finally
            {
                PlayerLoop.FixedFrameTime = 0f;
            }
        }

        /// <summary>An info panel's side menu buttons by their labels.</summary>
        private static Dictionary<string, Button> SideMenu(InfoPanel panel) => ((IEnumerable)PlayerStart.Get(panel, "_activeSideMenuButtons")).Cast<object>()
            .GroupBy(b => ((TMP_Text)PlayerStart.Get(b, "_label")).text).ToDictionary(g => g.Key, g => (Button)PlayerStart.Get(g.First(), "_button"));

        /// <summary>The fields an info panel's tabs list, by label.</summary>
        private static Dictionary<string, string> Fields(InfoPanel panel) => ((IEnumerable)PlayerStart.Get(panel, "_tabs") ?? new object[0]).Cast<object>()
            .SelectMany(t => (IEnumerable<InfoPanelList.ItemData>)PlayerStart.Get(PlayerStart.Get(t, "ViewModel"), "List") ?? new InfoPanelList.ItemData[0])
            .GroupBy(i => i.Label).ToDictionary(g => g.Key, g => g.First().GetContent());

        /// <summary>A content record of the stand-in's store with one document-store item, and a file of its own if given.</summary>
        private static void Item(string store, Guid id, string type, string fileName, string json, string file = null, string text = null)
        {
            Directory.CreateDirectory(Path.Combine(store, "content"));
            File.WriteAllText(Path.Combine(store, "content", id + ".json"), $@"{{ ""id"": ""{id}"", ""contentType"": ""{type}"",
  ""tenantId"": {ApiServerFixture.TenantId}, ""creatorUserId"": 11, ""creationTime"": ""2026-01-01T00:00:00Z"", ""files"": [{(file == null ? "" : $@"""{file}""")}] }}");
            if (file != null)
            {
                Directory.CreateDirectory(Path.Combine(store, "files", id.ToString()));
                File.WriteAllText(Path.Combine(store, "files", id.ToString(), file), text);
            }

            Directory.CreateDirectory(Path.Combine(store, "cosmos", id.ToString()));
            var item = json.TrimEnd().TrimEnd('}') + $@", ""ContentId"": ""{id}"", ""ContentType"": ""{type}"", ""FileName"": ""{fileName}"", ""TenantId"": {ApiServerFixture.TenantId} }}";
            File.WriteAllText(Path.Combine(store, "cosmos", id.ToString(), fileName + ".json"), item);
        }
    }
}
