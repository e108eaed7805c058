using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Player;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using UnityEngine;
using Xunit;
using SignedInSession = Dorvorio.Tests.Import.SignedInSession;

namespace Dorvorio.Tests.Colors
{
    /// <summary>
    /// The start's call into ColorManager (MainSceneInit.StartLoadAndDraw) loads the colour library and the saved
    /// colour maps, so a well's HcType value has its saved colour before any screen opens (of the switched-on maps the
    /// later in the user's order, and a built-in value the library's saved colour); the sections' mapping choices it
    /// reads back, kept in the user's preferences; and what a layer loaded before those answers can be coloured by.
    /// </summary>
    public class ColorManagerStartTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly ApiServerFixture _server;
        private readonly SignedInSession _session;

        public ColorManagerStartTests(ApiServerFixture server)
        {
            _server = server;
            _session = new SignedInSession(server);
        }

        [Fact]
        public void StartLoadsTheLibraryAndTheSavedColourMap()
        {
            var dry = Guid.NewGuid();
            Item(dry, "ColorRGB", "CustomRgb.json", @"{ ""Type"": ""HcType"", ""Name"": ""DRY"", ""Color"": { ""R"": 90, ""G"": 90, ""B"": 90 } }");
            Item(Guid.NewGuid(), "ColorMap", "ColorMapping.json", $@"{{ ""Name"": ""Well HC types"", ""DataType"": ""Wellbore"", ""DataAttributeName"": ""HcType"",
  ""MappedValues"": {{ ""OIL"": {{ ""ContentId"": ""{Guid.NewGuid()}"", ""Color"": {{ ""R"": 0, ""G"": 200, ""B"": 0 }} }}, ""DRY"": {{ ""ContentId"": ""{dry}"" }} }} }}");

            // A start runs once per process: the colour singletons that an earlier test's start made are dropped.
            Fresh<ColorManager>();
            Fresh<ColorDataModalServices>();
            var colors = ColorManager.Instance;
            colors.GetAttributeColorMapping();

            Assert.True(ApiServerFixture.RunFramesUntil(() => colors.ColorRgbSections.Contains("HcType")), "library loaded");
            var section = colors.ColorAttributeName("HcType");
            Assert.Equal(new RGB(0, 200, 0), colors.GetColor(section, "OIL"));
            // A value mapped to a library colour takes the library's colour.
            Assert.Equal(new RGB(90, 90, 90), colors.GetColor(section, "DRY"));
        }

        [Fact]
        public void ALibraryColourSavedForABuiltInValueIsTheOneTheValueTakes()
        {
            // The library's Status "producing" (built in as green), recoloured and saved in the colour editor.
            Item(Guid.NewGuid(), "ColorRGB", "CustomRgb.json", @"{ ""Type"": ""Status"", ""Name"": ""producing"", ""Color"": { ""R"": 0, ""G"": 0, ""B"": 255 } }");

            Fresh<ColorManager>();
            Fresh<ColorDataModalServices>();
            ColorManager.Instance.GetAttributeColorMapping();
            Assert.True(ApiServerFixture.RunFramesUntil(() => ColorManager.Instance.ColorRgbSections.Contains("Status")), "library loaded");
            Assert.Equal(new RGB(0, 0, 255), ColorManager.Instance.GetColor("Status", "producing"));
        }

        [Fact]
        public void ObjectsColouredWithoutALayerKeepTheirOwnColours()
        {
            // E.g. two discoveries of different HcTypes, each coloured from its own value.
            var oil = MaterialFactory.UnlitHighlightable(new Color(0, 0.8f, 0));
            MaterialFactory.UnlitHighlightable(new Color(0.9f, 0, 0));
            Assert.Equal(new Color(0, 0.8f, 0), oil.GetColor("_mainColor"));
        }

        [Fact]
        public void AMappingChoiceMadeInTheEditorIsReadBackAtTheNextStart()
        {
            ReadUserSettings();

            // The editor switches a mapping off and keeps the section's choices; the next start reads them back.
            var mapping = Guid.NewGuid();
            Fresh<ColorManager>();
            ColorManager.Instance.AddUpdateColorMappingSetting("HcType", mapping, false);
            ColorManager.Instance.AddUpdateColorMappingUserSetting("HcType");
            Fresh<ColorManager>();
            ColorManager.Instance.GetAttributeColorMapping();
            Assert.False(ColorManager.Instance.GetSectionLocalSetting("HcType").ColorSectionLocalUserSetting[mapping]);
        }

        [Fact]
        public void OfTheSwitchedOnMappingsTheLaterInTheUsersOrderWinsAndTheDefaultIsUnderThem()
        {
            // The library's GAS (the section's "Default" mapping, made at the start) and two saved maps of GAS.
            Item(Guid.NewGuid(), "ColorRGB", "CustomRgb.json", @"{ ""Type"": ""HcType"", ""Name"": ""GAS"", ""Color"": { ""R"": 220, ""G"": 0, ""B"": 0 } }");
            var maps = new[] { ("Green gas", 200, 0), ("Blue gas", 0, 200) }.Select(m =>
            {
                var id = Guid.NewGuid();
                Item(id, "ColorMap", "ColorMapping.json", $@"{{ ""Name"": ""{m.Item1}"", ""DataType"": ""Wellbore"", ""DataAttributeName"": ""HcType"",
  ""MappedValues"": {{ ""GAS"": {{ ""ContentId"": ""{Guid.NewGuid()}"", ""Color"": {{ ""R"": 0, ""G"": {m.Item2}, ""B"": {m.Item3} }} }} }} }}");
                return id;
            }).ToArray();

            // The user's order, as the start reads it back (the editor adds a new map at the end).
            Fresh<ColorManager>();
            Fresh<ColorDataModalServices>();
            foreach (var id in maps)
                ColorManager.Instance.AddUpdateColorMappingSetting("HcType", id, true);
            ColorManager.Instance.GetAttributeColorMapping();
            Assert.True(ApiServerFixture.RunFramesUntil(() => ColorManager.Instance.ColorRgbSections.Contains("HcType")), "library loaded");
            Assert.Equal(new RGB(0, 0, 200), ColorManager.Instance.GetColor("HcType", "GAS"));
        }

        [Fact]
        public void ALayerLoadedBeforeTheColourAnswersOffersTheSectionsTheyBring()
        {
            // A colour map of the facilities' Kind; the library (with the built-in Status colours) loads after the maps.
            Item(Guid.NewGuid(), "ColorMap", "ColorMapping.json", @"{ ""Name"": ""Rig kinds"", ""DataType"": ""Facility"", ""DataAttributeName"": ""Kind"", ""MappedValues"": { } }");
            Guid rig = Guid.NewGuid(), sourceId = Guid.NewGuid(), layerId = Guid.NewGuid();
            Item(rig, "Facility", "Facility", $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ 2.1, 60.1 ] }},
  ""properties"": {{ ""ContentId"": ""{rig}"", ""ContentType"": ""Facility"", ""DataType"": ""Facility"", ""Name"": ""A"", ""Kind"": ""Concrete Structure"", ""Status"": ""producing"" }} }}");
            Item(sourceId, "DataSource", "DataSource.json", $@"{{ ""Name"": ""Rigs"", ""Description"": """", ""UpdatedOn"": ""2026-01-01T00:00:00Z"", ""SubLayers"": [ {{ ""ContentId"": ""{layerId}"",
  ""Name"": ""Rigs"", ""Description"": """", ""NumberOfObjects"": 1, ""DataTypeInfoDto"": {{ ""Type"": ""Facility"", ""Kind"": ""Visualizable"", ""ContentType"": ""Facility"" }},
  ""SetInfos"": [], ""LayerContent"": [ ""{rig}"" ] }} ] }}");

            // As at the start (the user's settings, the map's cameras), but with the filter attributes in and the layer
            // loaded before the colour answers are asked for.
            ReadUserSettings();
            if (UnityEngine.Object.FindObjectOfType<MapNavigationHandler>() == null)
            {
                var builder = new SceneBuilder(new[] { typeof(MapNavigationHandler).Assembly });
                builder.AddToScene("MapNavigation", false, null, typeof(MapNavigationHandler)).GetComponentInChildren<Camera>(true).tag = "MainCamera";
                builder.AddToScene("WellpathNavigation", false, null, typeof(WellpathNavigationHandler), typeof(WellpathViewHandler));
                builder.ActivateScene();
            }
            FilterManager.Instance.GetAdvancedFilterAttributesFromCloud();
            Assert.True(ApiServerFixture.RunFramesUntil(() => FilterManager.Instance.AdvancedFilterAttributes.Any(a => a.Attributes.Any(x => x.Name == "Status"))), "filter attributes");
            Fresh<ColorManager>();
            Fresh<ColorDataModalServices>();
            var dataManager = Singleton<DataManager>.Instance;
            dataManager.GetDataSources();
            DataSource source = null;
            Assert.True(ApiServerFixture.RunFramesUntil(() => (source = dataManager.DataSources.FirstOrDefault(d => d.ContentId == sourceId)) != null), "source");
            Singleton<ContentManager>.Instance.ContentFactory.EnsureContent(source).LoadData(source.SubLayers);
            MapObjectSubLayer layer = null;
            Assert.True(ApiServerFixture.RunFramesUntil(() =>
                (layer = LayerManager.Instance.SubLayers.OfType<MapObjectSubLayer>().FirstOrDefault(l => l.ContentId == layerId))?.ColorableAttribute != null), "layer");

            ColorManager.Instance.GetAttributeColorMapping();
            Assert.True(ApiServerFixture.RunFramesUntil(() => layer.ColorableAttribute.AttributeWithPresetColor.Contains("Status")), "colour attributes");
            Assert.Equal(new[] { "Kind", "Status" }, layer.ColorableAttribute.AttributeWithPresetColor.OrderBy(a => a));
        }

        private static void ReadUserSettings()
        {
            var gotSettings = 0;
            Action got = () => gotSettings++;
            UserSettings.OnGotCloudUserSettings += got;
            DataSettings.OnGotCloudDataSettings += got;
            ApplicationSettings.Init();
            Assert.True(ApiServerFixture.RunFramesUntil(() => gotSettings == 2), "user settings");
            UserSettings.OnGotCloudUserSettings -= got;
            DataSettings.OnGotCloudDataSettings -= got;
        }

        private static void Fresh<T>() where T : new() =>
            typeof(Singleton<T>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        /// <summary>A content record of the stand-in's store with one document-store item.</summary>
        private void Item(Guid id, string type, string fileName, string json)
        {
            var store = Path.Combine(_server.DataFolder, "store");
            Directory.CreateDirectory(Path.Combine(store, "content"));
            File.WriteAllText(Path.Combine(store, "content", id + ".json"), $@"{{ ""id"": ""{id}"", ""contentType"": ""{type}"",
  ""tenantId"": {ApiServerFixture.TenantId}, ""creatorUserId"": 11, ""creationTime"": ""2026-01-01T00:00:00Z"", ""files"": [] }}");
            Directory.CreateDirectory(Path.Combine(store, "cosmos", id.ToString()));
            var item = json.TrimEnd().TrimEnd('}') + $@", ""ContentId"": ""{id}"", ""ContentType"": ""{type}"", ""FileName"": ""{fileName}"", ""TenantId"": {ApiServerFixture.TenantId} }}";
            File.WriteAllText(Path.Combine(store, "cosmos", id.ToString(), fileName + ".json"), item);
        }

        public void Dispose() => _session.Dispose();
    }
}
