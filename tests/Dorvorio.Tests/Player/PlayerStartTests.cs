using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.Import;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvorio.Tests.Player
{
    /// <summary>
    /// The player's start against the API stand-in: sign-in through the login panel, the startup steps, the features of
    /// the one data source drawn as map objects of its layer and in the map camera's view; then screens opened through
    /// their own controls: a Windows menu toggle row, a panel dragged by its header onto another's bottom edge (it docks
    /// below), a double click on a feature (its info panel), File > Import, a right-click on a wellbore (the list under the
    /// pointer, its row's position and well view buttons) and the well view's pie and scatter widgets.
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
            // A wellbore with a cuttings XRF file (a document reference whose stored link has expired: the program asks for a new
            // one) and welltops of two levels, the second the longer.
            var (wellId, docId, wellLayerId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            Item(store, wellId, "NpdWellbore", "Wellbore", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ 2.3, 60.4 ] }},
  ""properties"": {{ ""ContentId"": ""{wellId}"", ""ContentType"": ""NpdWellbore"", ""DataType"": ""Wellbore"", ""Name"": ""W-1"", ""Type"": ""EXPLORATION"", ""TD"": 2500, ""PlotSymbol"": ""1"" }} }}");
            Item(store, docId, "DocumentReference", "documentReference", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Name"": ""CUTTINGS_XRF_1.LAS"", ""Extension"": "".LAS"",
  ""Url"": ""{_server.BaseUrl}files/{docId}/CUTTINGS_XRF_1.LAS"", ""Tag"": ""xrf"", ""Source"": ""Lanmedex"" }}", "CUTTINGS_XRF_1.LAS", "~Well information\n WELL. W-1 :\n" +
                "~Curve information\n DEPTH.M :\n MgO.% :\n Al2O3.% :\n SiO2.% :\n K2O.% :\n CaO.% :\n TiO2.% :\n Fe2O3.% :\n~A\n 1000 2 15 60 3 5 1 6\n 1010 3 18 55 3 7 1 7\n");
            Item(store, Guid.NewGuid(), "WellboreData", "welltops", $@"{{ ""ReferenceContentId"": ""{wellId}"", ""Source"": ""NPD"", ""Type"": ""Welltops"", ""Values"": [
  {{ ""Name"": ""NORDLAND GP"", ""Top"": 900, ""Base"": 1100, ""Level"": ""GROUP"" }}, {{ ""Name"": ""UTSIRA FM"", ""Top"": 900, ""Base"": 1000, ""Level"": ""FORMATION"" }},
  {{ ""Name"": ""SKADE FM"", ""Top"": 1000, ""Base"": 1100, ""Level"": ""FORMATION"" }} ] }}");
            Item(store, sourceId, "DataSource", "DataSource.json", $@"{{ ""Name"": ""Test source"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"",
  ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"", ""Name"": ""Facilities"", ""Description"": """", ""NumberOfObjects"": 3,
    ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdFacility"" }},
    ""SetInfos"": [], ""LayerContent"": [ {string.Join(", ", features)} ] }}, {{ ""ContentId"": ""{wellLayerId}"", ""Name"": ""Wellbores"", ""Description"": """",
    ""NumberOfObjects"": 1, ""DataTypeInfoDto"": {{ ""Type"": ""Wellbore"", ""Kind"": ""Visualizable"", ""ContentType"": ""NpdWellbore"" }}, ""SetInfos"": [], ""LayerContent"": [ ""{wellId}"" ] }} ] }}");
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

                // Windows > Inspector, its header dragged onto the docked Layers panel's bottom edge (screen (75, 4)): it docks below Layers,
                // and keeps their column (not the map) when Layers closes.
                MenuRow("Windows", "Inspector").onClick.Invoke();
                PlayerLoop.Step(20);
                var inspector = MainPanels.GetPanel<InspectorPanel>();
                var pointer = new PointerEventData(EventSystem.current) { position = new Vector2(75, 4) };
                UnityEngine.Input.mousePosition = inspector.Header.RectTransform.position;
                ExecuteEvents.Execute(inspector.Header.gameObject, pointer, ExecuteEvents.beginDragHandler);
                UnityEngine.Input.mousePosition = pointer.position;
                var hits = new List<RaycastResult>();
                EventSystem.current.RaycastAll(pointer, hits);
                for (var t = hits[0].gameObject.transform; t != null; t = t.parent) ExecuteEvents.Execute(t.gameObject, pointer, ExecuteEvents.pointerEnterHandler);
                PlayerLoop.Step(2);
                ExecuteEvents.Execute(inspector.Header.gameObject, pointer, ExecuteEvents.endDragHandler);
                PlayerLoop.Step(5);
                Assert.Same(MainPanels.GetPanel<LayersPanel>(), inspector.GetAlignBlock(Alignment.Top));
                var width = inspector.Width;
                layersRow.onClick.Invoke();
                PlayerLoop.Step(20);
                Assert.False(MainPanels.IsOpen<LayersPanel>());
                Assert.Equal(width, inspector.Width);

                // A double click on a feature opens its info panel; its close button closes it (it lies over the wellbore).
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
                var info = Object.FindObjectsOfType<InfoPanel>().Single(p => p.MapObject == feature);
                info.Header.ClosePanelButton.onClick.Invoke();
                Assert.True(PlayerLoop.RunUntil(() => !info.IsOpen, 5f));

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

        /// <summary>A click on an object's EventTrigger.</summary>
        private static void Click(Component trigger) => trigger.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current));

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
