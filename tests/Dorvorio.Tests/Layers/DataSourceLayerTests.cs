using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Player;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.MonoBehaviours.UI.Components.DataQuickLoader;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using UnityEngine;
using SignedInSession = Dorvorio.Tests.Import.SignedInSession;
using Xunit;

namespace Dorvorio.Tests.Layers
{
    /// <summary>
    /// A data source's layers loaded, unloaded and loaded again, a layer moved to another source,
    /// and a source deleted, through the data manager and loader the Layers modal uses; and a data type's change of its
    /// active objects passed on by the content manager.
    /// </summary>
    public class DataSourceLayerTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly SignedInSession _session;

        public DataSourceLayerTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
        }

        [Fact]
        public void ASourceLoadsAgainAfterItWasUnloaded()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var stored = 0;
            foreach (var id in ids)
            {
                var feature = $@"{{ ""type"": ""Feature"", ""geometry"": {{ ""type"": ""Point"", ""coordinates"": [ 2.1, 60.1 ] }},
                    ""properties"": {{ ""ContentId"": ""{id}"", ""DataType"": ""Facility"", ""Name"": ""F {id}"" }} }}";
                SessionManager.Instance.WebClient.CreateAndAddToCosmos(id, "Facility", Encoding.UTF8.GetBytes(feature), "Facility", (_, res) => stored += res.IsSuccess ? 1 : 0);
            }
            Assert.True(ApiServerFixture.RunFramesUntil(() => stored == 2), "stored");
            var dataManager = Singleton<DataManager>.Instance;
            var sourceId = Guid.NewGuid();
            var written = 0;
            Action<IEditableDataSource> onWritten = s => written += s.ContentId == sourceId ? 1 : 0;
            dataManager.DataSourceUploaded += onWritten;
            var source = dataManager.CreateAndUploadNewDataSource(sourceId, "Rigs", string.Empty, new List<SubLayerDto>());
            Assert.True(ApiServerFixture.RunFramesUntil(() => written > 0), "source created");
            dataManager.DataSourceUploaded -= onWritten;
            // A refresh that lists the source as it was must not take away the layer added before it is written.
            dataManager.GetDataSources();
            dataManager.CreateSubLayerForDataSource(source, Guid.NewGuid(), "Platforms", string.Empty, DataType.Facility, default, "rigs.geojson", ids.ToList());
            // The stand-in reads every stored file for a list, so the source's own write is let finish first.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(source.ContentId).Any(s => s["SubLayers"]?.Any() == true)), "source written");

            var loader = new DataSourceLoader(source);
            var drawn = 0;
            loader.OnDataAdded += (features, _) => drawn += features.Count();
            loader.LoadData(source.SubLayers);
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.Loading.Value == ContentLoadingState.Loaded && drawn == 2), $"loaded: {loader.Loading.Value}, {drawn}");

            loader.UnloadAll();
            // The data sources modal reads the source's state as a layer state, which has one for "not loaded".
            Assert.Equal(LoadingState.NotInitialized, source.State.Value.LoadingState());
            loader.LoadData(source.SubLayers);
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.Loading.Value == ContentLoadingState.Loaded && drawn == 4), $"loaded again: {loader.Loading.Value}, {drawn}");
        }

        [Fact]
        public void AChangeOfADataTypesActiveObjectsIsPassedOnByTheContentManager()
        {
            var content = new ContentManager();
            var changes = 0;
            content.OnActiveMapObjectsChanged += () => changes++;
            // What a data type's content raises a frame after its layers' objects were shown or hidden.
            content.EnsureDataType(DataType.Facility).OnActiveMapObjectsChanged();
            Assert.True(ApiServerFixture.RunFramesUntil(() => changes == 1));
        }

        [Fact]
        public void AMovedLayerIsUnderTheOtherSourceAndBothAreSaved()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var from = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "Old", string.Empty, new List<SubLayerDto>());
            var to = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "New", string.Empty, new List<SubLayerDto>());
            var contentId = Guid.NewGuid();
            var layer = dataManager.CreateSubLayerForDataSource(from, Guid.NewGuid(), "Prospects", string.Empty, DataType.Prospect, default,
                "p.geojson", new List<Guid> { contentId });
            var staying = dataManager.CreateSubLayerForDataSource(from, Guid.NewGuid(), "Leads", string.Empty, DataType.Prospect, default,
                "l.geojson", new List<Guid>());
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(from.ContentId).Any(s => s["SubLayers"]?.Count() == 2)));

            dataManager.MoveSubLayerToNewDataSource(layer, from, to);

            Assert.True(ApiServerFixture.RunFramesUntil(() =>
                _session.StoredItems(to.ContentId).Any(s => s["SubLayers"]?.Any(l => (string)l["Name"] == "Prospects") == true)
                && _session.StoredItems(from.ContentId).Any(s => s["SubLayers"]?.Count() == 1)), "both sources are written");
            // The layer itself moves, so the rows and loaded content that know it follow.
            Assert.Same(layer, to.SubLayers.Single());
            Assert.Same(to, layer.Parent);
            Assert.Same(staying, from.SubLayers.Single());
            Assert.Equal(new[] { contentId }, to.SubLayers.Single().LayerContent);
        }

        [Fact]
        public void ADeletedSourceStaysGoneWhenAFetchSentBeforeTheDeleteAnswersAfterIt()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var source = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "Doomed", string.Empty, new List<SubLayerDto>());
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(source.ContentId).Any()), "source written");

            // The Layers modal asks for the sources again when a source unloads, which the delete of a loaded one does first.
            dataManager.GetDataSources();
            dataManager.DeleteDataSourceAndAllContent(source);
            Assert.True(ApiServerFixture.RunFramesUntil(() => !dataManager.IsLoadingDataSources.Value && !_session.ContentExists(source.ContentId)), "deleted");
            Assert.DoesNotContain(dataManager.DataSources, d => d.ContentId == source.ContentId);
        }

        [Fact]
        public void ALayerThatAFetchListsButThisClientLacksIsAddedToTheSource()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var source = dataManager.CreateAndUploadNewDataSource(Guid.NewGuid(), "Wells", string.Empty, new List<SubLayerDto>());
            var layer = new SubLayerDto(Guid.NewGuid(), "Exploration", string.Empty, new DataTypeInfoDto(DataType.Facility, default, "Facility"),
                Array.Empty<DataSetInfoDto>(), new List<Guid> { Guid.NewGuid() });

            // What the cloud sends once another user has added a layer to the source.
            source.UpdateFromDto(new DataSourceDto(source.ContentId, "Wells", string.Empty, DateTime.UtcNow, new List<SubLayerDto> { layer }));

            Assert.Equal(new[] { layer.ContentId }, source.SubLayers.Select(l => l.ContentId));
        }

        [Fact]
        public void TheQuickLoadersFirstRowSitsInItsListAtThePrefabsPlaceAndSize()
        {
            var source = Singleton<DataManager>.Instance.CreateAndUploadNewDataSource(Guid.NewGuid(), "Rigs", string.Empty, new List<SubLayerDto>());
            var builder = ProgramUi.Builder();
            var list = builder.AddToScene("Quick loader", false, null, typeof(RectTransform), typeof(QuickLoaderLayout)).GetComponent<QuickLoaderLayout>();
            builder.ActivateScene();
            // The list where a panel places it, on a canvas scaled to the screen.
            list.transform.localPosition = new Vector3(400, 300, 0);
            list.transform.localScale = new Vector3(0.5f, 0.5f, 1);

            list.Init(new[] { source });

            var row = list.GetComponentInChildren<LayerQuickLoaderUi>().transform;
            var prefab = ((LayerQuickLoaderUi)PlayerStart.Get(list, "_layerPrefab")).transform;
            Assert.Same(list.transform, row.parent);
            Assert.Equal((prefab.localPosition, prefab.localScale), (row.localPosition, row.localScale));
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
