/*
 * A new instance is built for each test, and its constructor writes three wellbores, two
 * facilities with one raw record each, and a licence into the shared server's data folder through
 * Seed. The server stays up for the whole class, so the store grows from test to test, and checks
 * that count or list items are narrowed to this instance's ids. Each test starts client or manager
 * calls whose callbacks fire only while ApiServerFixture.RunFramesUntil steps the frame loop. Send
 * wraps that wait for a single request and returns the answer's "result" token. Dispose ends the
 * signed-in session, while the fixture keeps the server running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BestHTTP;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Shared.Models.Internal.Table;
using Dorvorio.Shared.Models.NOD.Prospect;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.Api
{
    /// <summary>
    /// What the cloud answers the program's managers and client calls, against the API stand-in with content written
    /// into its store (wells, a licence, facilities with raw records): projected fields, filter groups, the raw data
    /// list, saved prospects, derived filter and table documents (read as FilterManager and ContentManager read them),
    /// permission batches and the shapefile export.
    /// </summary>
    public class CloudAnswersTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly ApiServerFixture _server;
        private readonly Import.SignedInSession _session;
        /// <summary>
        /// Filled in seed order 1/2-3, 1/2-4, 1/2-5, so _wells[0] and _wells[2] are the two
        /// PRODUCING wells and _wells[1] is P&amp;A.
        /// </summary>
        private readonly List<Guid> _wells = new List<Guid>();
        /// <summary>
        /// Content ids of this instance's facilities, which their FacilityRaw records point back to
        /// through ReferenceContentId.
        /// </summary>
        private readonly List<Guid> _facilities = new List<Guid>();

        public CloudAnswersTests(ApiServerFixture server)
        {
            _server = server;
            // Made before any seeding, because seeding a wellbore sends a permission request
            // through SessionManager.Instance.WebClient.
            _session = new Import.SignedInSession(server);
            foreach (var (name, status) in new[] { ("1/2-3", "PRODUCING"), ("1/2-4", "P&A"), ("1/2-5", "PRODUCING") })
            {
                // Seed replaces $ID with the new content id. Every well sits at the same point
                // with TD 2500, and the shapefile test checks exactly that.
                _wells.Add(Seed("Wellbore", $@"{{""type"":""Feature"",""geometry"":{{""type"":""Point"",""coordinates"":[2.2,60.2]}},""properties"":{{
                    ""ContentId"":""$ID"",""ContentType"":""Wellbore"",""DataType"":""Wellbore"",""Name"":""{name}"",""Status"":""{status}"",""TD"":2500}}}}"));
            }

            foreach (var name in new[] { "Alpha A", "Alpha B" })
            {
                var id = Seed("Facility", $@"{{""type"":""Feature"",""geometry"":{{""type"":""Point"",""coordinates"":[2.1,60.1]}},""properties"":{{
                    ""ContentId"":""$ID"",""ContentType"":""Facility"",""DataType"":""Facility"",""Name"":""{name}"",""Kind"":""Jacket""}}}}");
                _facilities.Add(id);
                // Raw record only, with no geometry; the raw-data-list test reads its Operator and
                // ReferenceContentId.
                Seed("FacilityRaw", $@"{{""Name"":""{name}"",""Operator"":""Acme"",""WaterDepth"":120.5,""ReferenceContentId"":""{id}"",""DataType"":""Facility""}}");
            }

            // Seed appends ".json", so this item is written as DrawingData.json.json, and its
            // FileName property is "DrawingData.json".
            Seed("NpdLicence", @"{""type"":""Feature"",""geometry"":{""type"":""Polygon"",""coordinates"":[[[2,60],[3,60],[3,61],[2,60]]]},""properties"":{
                ""ContentId"":""$ID"",""ContentType"":""NpdLicence"",""DataType"":""Licence"",""Name"":""PL001"",""Licensees"":[{""CompanyName"":""Equinor""},{""CompanyName"":""Aker BP""}]}}", "DrawingData.json");
        }

        [Fact]
        public void LicenseesAreReadFromTheProjectedLastName()
        {
            // Stays null until the callback runs, which is the condition the frame loop waits on.
            List<string> licensees = null;
            new LicenceManager().GetLicenseesFromCloud(list => licensees = list);
            Assert.True(ApiServerFixture.RunFramesUntil(() => licensees != null));
            Assert.Equal(new[] { "Equinor", "Aker BP" }, licensees);
        }

        [Fact]
        public void ASavedFilterEditorGroupFindsTheProducingWells()
        {
            // As the filter editor makes it (the data type's INITIAL group, then the attribute's PRIMITIVE group), saves it
            // (FilterManager.SaveAndAddFilter) and the Advanced filters panel loads it back (FilterManager.LoadCustomFilters).
            var made = new FilterSpecs(Guid.NewGuid(), DataType.Wellbore) { Name = "Producing" };
            // An outer PRIMITIVE group on Status holding one AND condition, Status = PRODUCING.
            made.FilterQueries.Add(new FilterQuery(true, new QueryParameterDto("PRIMITIVE", "Status", string.Empty, null,
                new[] { new QueryParameterDto("AND", "Status", "=", "PRODUCING") })));
            Send(cb => SessionManager.Instance.WebClient.CreateAndAddToCosmos(made.ContentId, "Filter",
                System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(made)), "Filter.json", cb));
            // Lists every Filter document in the store; Single picks this test's filter by its
            // fresh ContentId.
            var saved = Send(cb => SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("Filter", cb)).result;
            var filter = JsonConvert.DeserializeObject<FilterSpecs[]>(saved.ToString()).Single(f => f.ContentId == made.ContentId);
            Guid[] found = null;
            var handler = new CloudFilterHandler<bool>(filter);
            // A failed run yields an empty array rather than null, so the wait ends and the
            // intersection assert fails instead of timing out.
            handler.OnGotFilterResult += (_, ids, success) => found = success ? ids : Array.Empty<Guid>();
            handler.TryRunFilter(true);
            Assert.True(ApiServerFixture.RunFramesUntil(() => found != null));
            // Each test seeds its own wells into the class's store.
            Assert.Equal(new[] { _wells[0], _wells[2] }, _wells.Intersect(found));
        }

        [Fact]
        public void TheRawDataListHoldsOnlyRawRecordsOfTheContents()
        {
            // Asks only for this instance's facility ids; rows are compared after sorting, so the
            // order the server answers in does not matter.
            var rows = Send(cb => SessionManager.Instance.WebClient.GetRawDataItemList("Facility", _facilities, cb)).result;
            Assert.Equal(_facilities.OrderBy(i => i), rows.Select(r => Guid.Parse((string)r["ReferenceContentId"])).OrderBy(i => i));
            Assert.All(rows, r => Assert.Equal("Acme", (string)r["Operator"]));
        }

        [Fact]
        public void ASavedProspectReopensWithItsSavedValuesAndName()
        {
            var manager = new ProspectManager();
            var id = Guid.NewGuid();
            // GeoJSON.Net's Position takes latitude first, so this is latitude 60, longitude 2;
            // the last position repeats the first to close the ring.
            var ring = new LineString(new IPosition[] { new Position(60, 2), new Position(60, 2.5), new Position(60.5, 2.5), new Position(60, 2) });
            var prospect = new NpdProspectCases("Alpha", 0, id, ProspectType.Prospect, new MultiPolygon(new[] { new Polygon(new[] { ring }) }));
            // Two saves of the same id in turn, each awaited before the next; the second must
            // replace the first's name and block.
            foreach (var (name, block) in new[] { ("Alpha", "6507/3"), ("Alpha North", "6507/4") })
            {
                prospect.Name = name;
                prospect.Block = block;
                bool? saved = null;
                manager.UpdateProspect(id, prospect, (_, ok) => saved = ok);
                // Passes only when a callback came and it reported success.
                Assert.True(ApiServerFixture.RunFramesUntil(() => saved != null) && saved == true);
            }

            INpdProspect reopened = null;
            manager.GetNpdProspectRawFromCloud(id, (p, ok) => reopened = p);
            Assert.True(ApiServerFixture.RunFramesUntil(() => reopened != null));
            // All three values must come from the second save.
            Assert.Equal(("Alpha North", "6507/4", ProspectType.Prospect), (reopened.Name, reopened.Block, reopened.ProspectType));
            // The layer draws the prospect from its drawing feature, which carries the new name.
            var drawn = Send(cb => SessionManager.Instance.WebClient.GetListCosmosItems(new List<Guid> { id }, cb)).result.Single();
            Assert.Equal("Alpha North", (string)drawn["properties"]["Name"]);
        }

        [Fact]
        public void FilterAndTableAttributesSummariseTheStoredContent()
        {
            // Wells seeded by earlier tests carry the same two statuses, so the summary does not
            // change as the store grows.
            var listed = Send(cb => SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("FilterAttributes", cb));
            var attributes = JsonConvert.DeserializeObject<List<FilterAttributes>>(listed.result.ToString());
            var status = attributes.Single(a => a.FilterDataType == "Wellbore").Attributes.Single(a => a.Name == "Status");
            Assert.Equal(("STRING", "PRIMITIVE"), (status.ValueType, status.Operation));
            // Three wells with two PRODUCING give two distinct values; they are sorted because the
            // server's order is not fixed.
            Assert.Equal(new[] { "P&A", "PRODUCING" }, ((JArray)status.Value).Values<string>().OrderBy(v => v));

            listed = Send(cb => SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("TableAttributes", cb));
            var table = JsonConvert.DeserializeObject<List<TableAttributesContent>>(listed.result.ToString()).Single();
            Assert.Equal(("Facility", "Facility"), (table.TableDataType, table.TableContentType));
            Assert.Equal(new[] { "Name", "Operator", "WaterDepth" }, table.Attributes.Single(a => a.Type == "COLUMN").Columns);
        }

        [Fact]
        public void ContentManagerTellsItsListenersWhenTheTableAttributesCame()
        {
            // The content manager asks for the table documents as it is made.
            var content = new ContentManager();
            bool? got = null;
            // Attached after construction; this works because the answer is handled only while
            // frames are stepped below.
            content.OnGotTableAttribute += ok => got = ok;
            Assert.True(ApiServerFixture.RunFramesUntil(() => got != null));
            Assert.True(got.Value && content.IsTableAttributeAvailable(DataType.Facility, "Facility"));
        }

        [Fact]
        public void ADateFieldIsSummarisedAsOneDateRange()
        {
            // Two dates give a range from 2010-05-01 to 2012-03-04; Field items seeded by repeat
            // runs carry the same dates, so the bounds hold.
            foreach (var (name, date) in new[] { ("Alpha", "2010-05-01T00:00:00"), ("Beta", "2012-03-04T00:00:00") })
            {
                Seed("Field", $@"{{""type"":""Feature"",""geometry"":{{""type"":""Point"",""coordinates"":[2.3,60.3]}},""properties"":{{
                    ""ContentId"":""$ID"",""ContentType"":""Field"",""DataType"":""Field"",""Name"":""{name}"",""DiscoveryDate"":""{date}""}}}}");
            }

            var listed = Send(cb => SessionManager.Instance.WebClient.GetAllCosmosItemsOfType("FilterAttributes", cb));
            var attributes = JsonConvert.DeserializeObject<List<FilterAttributes>>(listed.result.ToString());
            var discovered = attributes.Single(a => a.FilterDataType == "Field").Attributes.Single(a => a.Name == "DiscoveryDate");
            Assert.Equal(("DATETIME", "PRIMITIVE"), (discovered.ValueType, discovered.Operation));
            Assert.Equal((new DateTime(2010, 5, 1), new DateTime(2012, 3, 4)), (Convert.ToDateTime(discovered.Range.Min), Convert.ToDateTime(discovered.Range.Max)));
        }

        [Fact]
        public void APermissionBatchAnswersEachContent()
        {
            var errors = new List<string>();
            // Collects only Error-level messages, so a failing permission batch shows up through
            // PermissionManager's log even if both callbacks report success.
            Application.logMessageReceived += (text, _, type) => errors.AddRange(type == LogType.Error ? new[] { text } : Array.Empty<string>());
            var answers = new Dictionary<Guid, bool>();
            var permissions = new PermissionManager();
            // Two requests for different ids; the wait ends only when both have written their
            // answer, keyed by id.
            foreach (var id in _wells.Take(2))
            {
                // True only when the request succeeded and the grant is admin.
                permissions.GetAllPermissionsForContent(id, "well", (ok, granted) => answers[id] = ok && granted.IsAdmin);
            }

            Assert.True(ApiServerFixture.RunFramesUntil(() => answers.Count == 2));
            Assert.All(answers.Values, Assert.True);
            Assert.DoesNotContain(errors, e => e.Contains("PermissionManager"));
        }

        [Fact]
        public void AShapefileExportDownloadsAZipOfTheFeatures()
        {
            // Built from this instance's three wells only, so the export holds exactly their
            // names.
            var url = Send(cb => SessionManager.Instance.WebClient.GetShapefileDownloadUrl(_wells, "Wells", cb)).result.ToString();
            HTTPResponse download = null;
            SessionManager.Instance.WebClient.GetContentFromUrl(url, (_, res) => download = res);
            Assert.True(ApiServerFixture.RunFramesUntil(() => download != null) && download.IsSuccess);

            var folder = Directory.CreateTempSubdirectory("dorvorio-shapefile").FullName;
            // The download is a zip in memory, extracted into a fresh temp folder that is deleted
            // at the end of the test.
            new ZipArchive(new MemoryStream(download.Data)).ExtractToDirectory(folder);
            // The four shapefile parts, named after the requested "Wells" and sorted.
            Assert.Equal(new[] { "Wells.dbf", "Wells.prj", "Wells.shp", "Wells.shx" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f));
            var features = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(Path.Combine(folder, "Wells.shp"));
            Assert.Equal(new[] { "1/2-3", "1/2-4", "1/2-5" }, features.Select(f => (string)f.Attributes["Name"]).OrderBy(n => n));
            // Coordinates are longitude then latitude, as seeded: X 2.2, Y 60.2, with TD read back
            // as a double.
            Assert.All(features, f => Assert.Equal((2.2, 60.2, 2500d), (f.Geometry.Coordinate.X, f.Geometry.Coordinate.Y, (double)f.Attributes["TD"])));
            Directory.Delete(folder, true);
        }

        /// <summary>Writes a content record and its document-store item into the stand-in's store ($ID in the JSON is the content id).</summary>
        private Guid Seed(string contentType, string json, string fileName = "Item")
        {
            var id = Guid.NewGuid();
            var store = Path.Combine(_server.DataFolder, "store");
            Directory.CreateDirectory(Path.Combine(store, "content"));
            // Content record owned by tenant 3 and user 11, with no files.
            File.WriteAllText(Path.Combine(store, "content", id + ".json"),
                $@"{{""id"":""{id}"",""contentType"":""{contentType}"",""tenantId"":{ApiServerFixture.TenantId},""creatorUserId"":11,""files"":[]}}");
            var item = JObject.Parse(json.Replace("$ID", id.ToString()));
            // These four properties are written after parsing, so they override any values the
            // JSON brings.
            item["ContentId"] = id;
            item["ContentType"] = contentType;
            item["FileName"] = fileName;
            item["TenantId"] = ApiServerFixture.TenantId;
            Directory.CreateDirectory(Path.Combine(store, "cosmos", id.ToString()));
            // Item path store/cosmos/<id>/<fileName>.json.
            File.WriteAllText(Path.Combine(store, "cosmos", id.ToString(), fileName + ".json"), item.ToString());
            // Only wellbores get a grant, and only the permission test needs one.
            if (contentType == "Wellbore")
            {
                // The batch answer needs the owner's grant, which the stand-in gives hand-written content when it starts.
                Send(cb => SessionManager.Instance.WebClient.UserContentPermissions_Create(true, true, 11, id, cb));
            }

            return id;
        }

        /// <summary>
        /// Runs one callback-style call, waits for its response, fails the test on a non-success
        /// answer (with the body as the message) and returns the answer's "result" token with the
        /// raw response.
        /// </summary>
        private static (JToken result, HTTPResponse response) Send(Action<OnRequestFinishedDelegate> call)
        {
            HTTPResponse response = null;
            call((_, res) => response = res);
            Assert.True(ApiServerFixture.RunFramesUntil(() => response != null));
            Assert.True(response.IsSuccess, response.DataAsText);
            return (JObject.Parse(response.DataAsText)["result"], response);
        }

        public void Dispose()
        {
            // Only the session ends here; the fixture stops the server after the class.
            _session.Dispose();
        }
    }
}
