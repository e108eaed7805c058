/*
 * Checks that DataManager writes a new data source and its sublayer to cloud storage. A newly
 * constructed DataManager must then read both back with their names, description, data type,
 * content ids and set info. The file also checks the validity flags of the new sublayer and new
 * data source forms, both of which require a name. Cloud work finishes asynchronously, so the
 * round trip waits by pumping frames with ApiServerFixture.RunFramesUntil.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Layers;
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
            // The source starts with no sublayers; the sublayer is added to it in the next call.
            var source = dataManager.CreateAndUploadNewDataSource(sourceId, "Wells 2026", "Our wells", new List<SubLayerDto>());
            dataManager.CreateSubLayerForDataSource(source, layerId, "Exploration", "First picks", DataType.Prospect, default,
                "wells.geojson", new List<Guid> { contentId });
            // Waits until the stored source record has a non-empty SubLayers array. On timeout the
            // message lists every stored version of that record.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(sourceId).Any(s => s["SubLayers"]?.Any() == true)),
                "the sublayer is written with its source: " + string.Join("\n", _session.StoredItems(sourceId).Select(s => s.ToString())));

            // A separate DataManager, not the singleton, so the values below come from what it
            // loads rather than from the objects created above.
            var fresh = new DataManager();
            var loaded = false;
            // The callback runs once its dependencies have loaded, which is when DataSources is
            // read below.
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
            // The set info's owner name must equal the fixture's tenancy name.
            Assert.Equal(ApiServerFixture.TenancyName, setInfo.GetOwnerName());
        }

        [Fact]
        public void ASubLayerFormWithoutANameIsNotValid()
        {
            var settings = new LayersLayout.Settings { AvailableDataTypes = new[] { DataType.Prospect } };
            // Only Prospect is offered as a data type, and the second argument is null.
            var model = new NewSubLayerModel(settings, null);

            model.DataType.Value = DataType.Prospect;
            model.Description.Value = "First picks";

            // Type and description are set but the name is not, so the form is invalid. Setting
            // the name alone makes it valid, which shows IsValid follows the fields as they
            // change.
            Assert.False(model.IsValid.Value);
            model.Name.Value = "Exploration";
            Assert.True(model.IsValid.Value);
        }

        [Fact]
        public void ADataSourceFormWithoutANameIsNotValid()
        {
            var model = new NewDataSourceModel();

            model.Description.Value = "Our wells";

            // With only a description set, the flag is false; it turns true once a name is given.
            Assert.False(model.IsValidByNameAndDescription.Value);
            model.Name.Value = "Wells 2026";
            Assert.True(model.IsValidByNameAndDescription.Value);
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
