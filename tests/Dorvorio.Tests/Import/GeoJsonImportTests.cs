/*
 * Imports a one-feature GeoJSON prospect into a new data source's layer and follows the result
 * through cloud storage. The checks cover the stored drawing feature, the raw prospect record read
 * by ProspectManager, and the layer content listed in the data source record. A second test reads
 * a UTM multipolygon with a hole through JsonParser alone and checks that both rings survive.
 * Uploads and reads finish asynchronously, so the tests pump frames with
 * ApiServerFixture.RunFramesUntil. Each test instance gets its own temporary folder, deleted on
 * Dispose along with ending the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// A GeoJSON file imported as prospects into a new data source's layer, the way the import
    /// modal does it: JsonParser checks and reads the file, the attributes are mapped onto the
    /// prospect keys, and ImportLoader uploads each feature and adds it to the layer.
    /// </summary>
    public class GeoJsonImportTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// One closed square in longitude and latitude. Its lower-case name property and the extra
        /// Remark property exercise the key mapping.
        /// </summary>
        private const string GeoJson = @"{ ""type"": ""FeatureCollection"", ""features"": [ {
  ""type"": ""Feature"",
  ""geometry"": { ""type"": ""Polygon"", ""coordinates"": [ [ [2.0, 60.0], [2.5, 60.0], [2.5, 60.5], [2.0, 60.5], [2.0, 60.0] ] ] },
  ""properties"": { ""name"": ""Alpha"", ""StructuralElement"": ""Horst"", ""Block"": ""34/4"", ""Remark"": ""not a prospect key"" } } ] }";

        private readonly SignedInSession _session;
        /// <summary>
        /// xUnit creates one instance per test, so a fresh GUID here gives every test its own
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorvorio-geojson-" + Guid.NewGuid().ToString("N"));

        public GeoJsonImportTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void GeoJsonProspectsAreUploadedIntoTheNewLayer()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var sourceId = Guid.NewGuid();
            var source = dataManager.CreateAndUploadNewDataSource(sourceId, "Imported", string.Empty, new List<SubLayerDto>());
            var layer = dataManager.CreateSubLayerForDataSource(source, Guid.NewGuid(), "Prospects", string.Empty,
                DataType.Prospect, default, "alpha.geojson", new List<Guid>());

            var path = Path.Combine(_folder, "alpha.geojson");
            File.WriteAllText(path, GeoJson);
            var parser = new JsonParser();
            var validity = parser.CheckValidity(path);
            Assert.True(validity.IsValid, validity.Message);
            Assert.Equal(1, validity.NumberOfEntries);
            // The coordinates are already geographic, so no conversion is reported.
            Assert.False(validity.NeedCoordinateConversion);

            var collection = parser.ParseFile(path, validity.NeedCoordinateConversion, ConversionInfo.TryParseFromWktString(validity.CoordinateSystemWKT));
            var model = new FeatureCollectionImportModel(collection);
            model.SetDataType(DataType.Prospect);
            // The modal maps each imported key onto the prospect key of the same name, ignoring case.
            foreach (var key in model.ImportKeys)
            {
                // name matches Name. Remark matches no prospect key, so FirstOrDefault yields null
                // and that null is passed as its target.
                var target = model.DataTypeKeys.FirstOrDefault(k => k.Equals(key, StringComparison.OrdinalIgnoreCase));
                model.MapAttributes(key, target);
            }
            model.ApplyMapping();

            var loader = new ImportLoader(layer, model.GetMappedCollection().Features.ToArray());
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.AllFinished.Value), "upload");
            // Alpha in the message comes from the lower-case name property through its mapping
            // onto Name.
            Assert.Equal("Successfully uploaded prospect: Alpha", loader.GetStatusMessage(), ignoreCase: true);

            var id = model.RemappedFeatures.Single().Id;
            // The id is the one the remapped feature was stored under.
            Assert.True(_session.ContentExists(id));
            // The prospect's layer draws its drawing feature; the data modal reads its raw record back.
            Assert.Equal("Alpha", (string)_session.StoredItems(id).Single()["properties"]["Name"]);
            INpdProspect prospect = null;
            // The callback's second argument is not checked; the wait ends as soon as a prospect
            // arrives.
            new ProspectManager().GetNpdProspectRawFromCloud(id, (p, ok) => prospect = p);
            Assert.True(ApiServerFixture.RunFramesUntil(() => prospect != null));
            // StructuralElement matches its prospect key exactly, and its value Horst comes
            // through on the raw record.
            Assert.Equal(("Alpha", "Horst"), (prospect.Name, prospect.StructuralElement));

            // The layer's new content is written back with its data source.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(sourceId).Any(s =>
                s["SubLayers"]?.Any(l => (string)l["Name"] == "Prospects" && l["LayerContent"].Values<string>().Contains(id.ToString())) == true)),
                "data source lists the import: " + string.Join("\n", _session.StoredItems(sourceId).Select(s => s.ToString())));
            // The loader is disposed only after the data source record has been seen listing the
            // import.
            loader.Dispose();
        }

        [Fact]
        public void UtmMultiPolygonWithAHoleKeepsItsRings()
        {
            // Projected coordinates around 450000 E, 6650000 N. One polygon has an outer square
            // with 10 km sides and a 2 km square hole, each ring closed with five positions.
            const string utm = @"{ ""type"": ""FeatureCollection"", ""features"": [ {
  ""type"": ""Feature"",
  ""geometry"": { ""type"": ""MultiPolygon"", ""coordinates"": [ [
    [ [450000, 6650000], [460000, 6650000], [460000, 6660000], [450000, 6660000], [450000, 6650000] ],
    [ [452000, 6652000], [454000, 6652000], [454000, 6654000], [452000, 6654000], [452000, 6652000] ] ] ] },
  ""properties"": { ""name"": ""Beta"" } } ] }";
            var path = Path.Combine(_folder, "beta.geojson");
            File.WriteAllText(path, utm);

            // Conversion is requested here, since these coordinates are projected metres rather
            // than degrees.
            var collection = new JsonParser().ParseFile(path, true, ConversionInfo.TryParseFromWktString(string.Empty));

            var multiPolygon = Assert.IsType<GeoJSON.Net.Geometry.MultiPolygon>(Assert.Single(collection.Features).Geometry);
            var polygon = Assert.Single(multiPolygon.Coordinates);
            Assert.Equal(2, polygon.Coordinates.Count);
            // Each ring keeps all five positions, the closing point included.
            Assert.All(polygon.Coordinates, ring => Assert.Equal(5, ring.Coordinates.Count));
        }

        /// <summary>
        /// Ends the session and deletes the folder with everything written to it.
        /// </summary>
        public void Dispose()
        {
            _session.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
