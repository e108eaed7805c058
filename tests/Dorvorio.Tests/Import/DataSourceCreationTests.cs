using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// A data source and a sublayer made through DataManager are written to the cloud, and a data
    /// manager that starts afresh reads them back.
    /// </summary>
    public class DataSourceCreationTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly SignedInSession _session;

        public DataSourceCreationTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
        }

        [Fact]
        public void NewDataSourceAndSubLayerAreReadBack()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var sourceId = Guid.NewGuid();
            var layerId = Guid.NewGuid();
            var contentId = Guid.NewGuid();
            var source = dataManager.CreateAndUploadNewDataSource(sourceId, "Wells 2026", "Our wells", new List<SubLayerDto>());
            dataManager.CreateSubLayerForDataSource(source, layerId, "Exploration", "First picks", DataType.Prospect, default,
                "wells.geojson", new List<Guid> { contentId });
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(sourceId).Any(s => s["SubLayers"]?.Any() == true)),
                "the sublayer is written with its source: " + string.Join("\n", _session.StoredItems(sourceId).Select(s => s.ToString())));

            var fresh = new DataManager();
            var loaded = false;
            fresh.CallOnDependenciesLoaded(() => loaded = true);
            Assert.True(ApiServerFixture.RunFramesUntil(() => loaded));

            var readBack = fresh.DataSources.Single(d => d.ContentId == sourceId);
            Assert.Equal("Wells 2026", readBack.Name);
            Assert.Equal("Our wells", readBack.Description);
            var layer = readBack.SubLayers.Single();
            Assert.Equal(layerId, layer.ContentId);
            Assert.Equal("Exploration", layer.Name);
            Assert.Equal(DataType.Prospect, layer.DataTypeInfo.Type);
            Assert.Equal(new[] { contentId }, layer.LayerContent);
            var setInfo = layer.SetInfos.Single();
            Assert.Equal("wells.geojson", setInfo.FileName);
            Assert.Equal(ApiServerFixture.TenancyName, setInfo.GetOwnerName());
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
