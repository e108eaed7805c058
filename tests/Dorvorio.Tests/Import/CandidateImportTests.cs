/*
 * Runs a two-polygon GeoJSON file through the same chain as the shape import page. DataManager
 * makes a data source and an empty prospect candidate sublayer, JsonParser reads the file,
 * FeatureCollectionImportModel maps the attributes, and ImportLoader uploads the features. Uploads
 * and record writes finish asynchronously, so the test pumps frames with
 * ApiServerFixture.RunFramesUntil before checking what the signed-in session holds in storage.
 * Each test instance writes its own temporary file and removes it on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorvorio.Core.Import;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.IO.Import.FileParsers;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Import
{
    /// <summary>
    /// A GeoJSON file of two polygons imported into a prospect candidate layer, as the shape page
    /// of the import modal does it.
    /// </summary>
    public class CandidateImportTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// Two closed triangles, each with Name and StructuralElement properties, so two candidates
        /// are expected.
        /// </summary>
        private const string GeoJson = @"{ ""type"": ""FeatureCollection"", ""features"": [
  { ""type"": ""Feature"", ""geometry"": { ""type"": ""Polygon"", ""coordinates"": [ [ [2.0, 60.0], [2.5, 60.0], [2.5, 60.5], [2.0, 60.0] ] ] }, ""properties"": { ""Name"": ""Beta"", ""StructuralElement"": ""Horst"" } },
  { ""type"": ""Feature"", ""geometry"": { ""type"": ""Polygon"", ""coordinates"": [ [ [3.0, 61.0], [3.5, 61.0], [3.5, 61.5], [3.0, 61.0] ] ] }, ""properties"": { ""Name"": ""Gamma"", ""StructuralElement"": ""Graben"" } } ] }";

        private readonly SignedInSession _session;
        /// <summary>
        /// A new GUID in the name keeps this file apart from every other test instance.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), "dorvorio-candidates-" + Guid.NewGuid().ToString("N") + ".geojson");

        public CandidateImportTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
        }

        [Fact]
        public void TwoPolygonsBecomeTwoProspectCandidatesInTheLayer()
        {
            var dataManager = Singleton<DataManager>.Instance;
            var sourceId = Guid.NewGuid();
            var source = dataManager.CreateAndUploadNewDataSource(sourceId, "Screening", string.Empty, new List<SubLayerDto>());
            var layer = dataManager.CreateSubLayerForDataSource(source, Guid.NewGuid(), "Candidates", string.Empty,
                DataType.ProspectCandidate, default, "candidates.geojson", new List<Guid>());
            File.WriteAllText(_path, GeoJson);
            var parser = new JsonParser();
            // No coordinate conversion is asked for, and the conversion info comes from the WKT
            // that CheckValidity reports for the same file.
            var collection = parser.ParseFile(_path, false, ConversionInfo.TryParseFromWktString(parser.CheckValidity(_path).CoordinateSystemWKT));
            var model = new FeatureCollectionImportModel(collection);
            model.SetDataType(DataType.ProspectCandidate);
            // Every imported key is mapped onto a key of the same name. The prospect import test
            // instead matches keys case-insensitively against the data type's keys.
            foreach (var key in model.ImportKeys)
            {
                model.MapAttributes(key, key);
            }
            model.ApplyMapping();

            var loader = new ImportLoader(layer, model.GetMappedCollection().Features.ToArray());
            // The import page disposes the loader as soon as it has finished (BaseImportUi.CheckFinishImport).
            loader.AllFinished.OnTrue += loader.Dispose;
            Assert.True(ApiServerFixture.RunFramesUntil(() => loader.AllFinished.Value), "upload");
            // The message counts both features, so a single missed upload changes the text.
            Assert.Equal("Successfully uploaded 2 prospect candidates", loader.GetStatusMessage());
            // RemappedFeatures carry the ids the features were stored under, in file order, so
            // Beta comes before Gamma.
            var ids = model.RemappedFeatures.Select(f => f.Id).ToArray();
            Assert.Equal(new[] { "Beta", "Gamma" }, ids.Select(id => (string)_session.StoredItems(id).Single()["properties"]["Name"]));
            // The data source record is written back separately, so this waits until its
            // Candidates sublayer lists exactly two content ids.
            Assert.True(ApiServerFixture.RunFramesUntil(() => _session.StoredItems(sourceId).Any(s =>
                s["SubLayers"]?.Any(l => (string)l["Name"] == "Candidates" && l["LayerContent"].Count() == 2) == true)), "the layer lists both");
        }

        /// <summary>
        /// Ends the signed-in session and deletes the temporary GeoJSON file.
        /// </summary>
        public void Dispose()
        {
            _session.Dispose();
            File.Delete(_path);
        }
    }
}
