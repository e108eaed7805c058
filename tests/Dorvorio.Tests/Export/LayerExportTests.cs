/*
 * Imports three prospect polygons into a new layer and exports that layer in full to one GeoJSON
 * file. The test runs the same steps the program needs before export. It creates and saves a data
 * source with a sub-layer, imports the features, waits for the data sources to reload, and reads
 * the user and data settings. It then builds the map and wellpath navigation scene if none exists
 * and loads the source onto the map. Every step is asynchronous, so each one waits by pumping
 * frames until its effect shows. The export goes through the file browser, which a SaveDialog
 * stands in for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Player;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using Dorvorio.Tests.Api;
using Dorvorio.Tests.Excel;
using GeoJSON.Net.Feature;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using UnityEngine;
using SignedInSession = Dorvorio.Tests.Import.SignedInSession;
using Xunit;

namespace Dorvorio.Tests.Export
{
    /// <summary>
    /// A layer's full export (layer settings > Export): every feature's raw file fetched and written as one GeoJSON
    /// file, for features the program's own import saved.
    /// </summary>
    public class LayerExportTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// Opened against the fixture's server in the constructor and closed in Dispose; also used
        /// to read the stored data source records.
        /// </summary>
        private readonly SignedInSession _session;

        public LayerExportTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
        }

        [Fact]
        public void ALayerOfThreeImportedProspectsExportsTheThree()
        {
            var dataManager = Singleton<DataManager>.Instance;
            // The source starts with no sub-layers; a prospect sub-layer with its own content id
            // is then added to it.
            var source = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "Exported", string.Empty, new List<SubLayerDto>());
            var layer = dataManager.CreateSubLayerForDataSource(source, Guid.NewGuid(), "Prospects", string.Empty, DataType.Prospect, default,
                "p.geojson", new List<Guid>());
            // Waits until the stored data source record lists a sub-layer, so the layer is saved
            // before anything is imported into it.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(source.ContentId).Any(s => s["SubLayers"]?.Any() == true)), "layer saved");
            // Three triangles, each shifted one degree of longitude by its index; every feature
            // gets a new content id to be stored under.
            var features = new[] { "Alpha", "Beta", "Gamma" }.Select((name, i) => new Feature(
                new Polygon(new List<LineString> { new LineString(new[] { new Position(60, 2 + i), new Position(60, 2.5 + i), new Position(60.5, 2.5 + i), new Position(60, 2 + i) }) }),
                new Dictionary<string, object> { ["Name"] = name, ["ContentId"] = Guid.NewGuid().ToString(), ["StructuralElement"] = "Horst" })).ToArray();
            var loader = new ImportLoader(layer, features);
            // The import ends by saving the data source and reading the data sources again: the layer lists the three.
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.AllFinished.Value && !dataManager.IsLoadingDataSources.Value &&
                dataManager.DataSources.SelectMany(s => s.SubLayers).Any(l => l.ContentId == layer.ContentId && l.LayerContent.Count == 3)), "import");
            // Disposed only after every item has finished and the reload shows three contents in
            // the layer.
            loader.Dispose();

            // The layer as the map holds it once its source is loaded: after sign-in the user's settings are read, and
            // the map's layers follow the scene's map and wellpath cameras.
            var gotSettings = 0;
            // One handler counts both settings events, so a count of 2 means both arrived. It is
            // removed again so later settings reads do not keep adding to the count.
            Action got = () => gotSettings++;
            UserSettings.OnGotCloudUserSettings += got;
            DataSettings.OnGotCloudDataSettings += got;
            ApplicationSettings.Init();
            Assert.True(ApiServerFixture.RunFramesUntil(() => gotSettings == 2), "user settings");
            UserSettings.OnGotCloudUserSettings -= got;
            DataSettings.OnGotCloudDataSettings -= got;
            // The scene is built only when no map navigation handler exists yet, since an earlier
            // test may have built it. The map camera is tagged MainCamera so lookups of the main
            // camera find it.
            if (UnityEngine.Object.FindObjectOfType<MapNavigationHandler>() == null)
            {
                var builder = new SceneBuilder(new[] { typeof(MapNavigationHandler).Assembly });
                builder.AddToScene("MapNavigation", false, null, typeof(MapNavigationHandler)).GetComponentInChildren<Camera>(true).tag = "MainCamera";
                builder.AddToScene("WellpathNavigation", false, null, typeof(WellpathNavigationHandler), typeof(WellpathViewHandler));
                builder.ActivateScene();
            }
            // Loads the source's sub-layers onto the map, after which the layer manager holds a
            // map layer with the same content id.
            Singleton<ContentManager>.Instance.ContentFactory.EnsureContent(source).LoadData(source.SubLayers);
            SubLayer mapLayer = null;
            // The assignment inside the condition keeps the found layer for the export call.
            Assert.True(ApiServerFixture.RunFramesUntil(() => (mapLayer = LayerManager.Instance.SubLayers.FirstOrDefault(l => l.ContentId == layer.ContentId)) != null));

            using var dialog = new SaveDialog("Prospects.geojson");
            Singleton<ContentManager>.Instance.ExportLayerFullFileBrowser(mapLayer);
            // The export fetches every feature's raw file before writing, so the test waits until
            // the file exists.
            Assert.True(ApiServerFixture.RunFramesUntil(() => File.Exists(dialog.Target)), "export written");
            var exported = JsonConvert.DeserializeObject<FeatureCollection>(File.ReadAllText(dialog.Target));
            // Names are sorted before comparing because the export does not fix the feature order.
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, exported.Features.Select(f => f.Properties["Name"].ToString()).OrderBy(n => n));
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
