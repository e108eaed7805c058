/*
 * Writes presentation JSON straight into cloud content through the session's web client: one file
 * in the current layout, one in an older layout, and one with a malformed slide.
 * PresentationManager then loads from the cloud, and the test checks names, slide order, enter
 * speeds and audit info. Upload must create the content item before it uploads the file, and it
 * waits for each step. Loading is asynchronous, so each test waits until its own ids appear among
 * GetAll's presentations.
 */
using System;
using System.Linq;
using System.Text;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Presentations
{
    /// <summary>
    /// Presentations loaded by PresentationManager from their JSON files in cloud content.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class PresentationLoadTests
    {
        private readonly ApiServerFixture _server;

        public PresentationLoadTests(ApiServerFixture server) => _server = server;

        /// <summary>
        /// A shared audit block with all four fields, spliced into each JSON body below.
        /// </summary>
        private const string Audit = @"""AuditInfo"": { ""CreatedBy"": ""Ann"", ""DateCreated"": ""2024-05-02T10:00:00Z"", ""LastUpdated"": ""2024-05-03T10:00:00Z"", ""LastUpdatedBy"": ""Ann"" }";

        [Fact]
        public void CurrentAndOldPresentationFilesAreLoaded()
        {
            var session = SignedInSession.SignIn(_server);
            var currentId = Guid.NewGuid();
            var oldId = Guid.NewGuid();
            // Doubled braces are literal braces in this interpolated string. The first slide has
            // an EnterSpeed of 2.5 and the second has none.
            Upload(session, currentId, $@"{{ ""ContentId"": ""{currentId}"", ""Name"": ""Q3 review"", {Audit},
                ""Slides"": [ {{ ""Name"": ""Overview"", ""Number"": 1, ""EnterSpeed"": 2.5 }}, {{ ""Name"": ""Wells"", ""Number"": 2 }} ] }}");
            // The old layout: "Id" instead of "ContentId", and layer settings keyed by layer names,
            // which the current layout cannot read.
            Upload(session, oldId, $@"{{ ""Id"": ""{oldId}"", ""Name"": ""2019 deck"", {Audit},
                ""Slides"": [ {{ ""Name"": ""Intro"", ""EnterSpeed"": 1.5, ""LayerSettingIds"": [ ""Wellbores"" ] }} ] }}");

            var presentations = PresentationManager.Instance;
            presentations.LoadPresentationsFromCloud();
            // Counts only the two ids made here, since other tests' presentations share the
            // server.
            Assert.True(ApiServerFixture.RunFramesUntil(() =>
                presentations.GetAll().Count(p => p.ContentId == currentId || p.ContentId == oldId) == 2));

            var current = presentations.GetAll().Single(p => p.ContentId == currentId);
            Assert.Equal("Q3 review", current.Name);
            Assert.Equal(new[] { "Overview", "Wells" }, current.Slides.Select(s => s.Name));
            // The JSON value 2.5 is read as a float.
            Assert.Equal(2.5f, current.Slides.First().EnterSpeed);
            Assert.Equal("Ann", current.AuditInfo.CreatedBy);

            var old = presentations.GetAll().Single(p => p.ContentId == oldId);
            Assert.Equal("2019 deck", old.Name);
            // The old-layout slide has no Number, so it is found by its name.
            Assert.Equal(1.5f, old.Slides.Single(s => s.Name == "Intro").EnterSpeed);
        }

        [Fact]
        public void APresentationWithASlideInNeitherLayoutLoadsWithItsOtherSlides()
        {
            var session = SignedInSession.SignIn(_server);
            var id = Guid.NewGuid();
            // The middle slide is a bare string, which fits neither slide layout.
            Upload(session, id, $@"{{ ""ContentId"": ""{id}"", ""Name"": ""Q1 review"", {Audit},
                ""Slides"": [ {{ ""Name"": ""Overview"", ""Number"": 1 }}, ""broken"", {{ ""Name"": ""Wells"", ""Number"": 2 }} ] }}");

            var presentations = PresentationManager.Instance;
            presentations.LoadPresentationsFromCloud();
            Assert.True(ApiServerFixture.RunFramesUntil(() => presentations.GetAll().Any(p => p.ContentId == id)));
            // Only the two object slides survive, and they keep their original order.
            Assert.Equal(new[] { "Overview", "Wells" }, presentations.GetAll().Single(p => p.ContentId == id).Slides.Select(s => s.Name));
        }

        private static void Upload(Dorvorio.Core.Managers.AppManagers.SessionManager session, Guid id, string json)
        {
            bool? created = null, uploaded = null;
            // The content item has to exist before a file can be uploaded to it.
            session.WebClient.CreateContent(id, ContentTypeConstants.Presentation, (_, res) => created = res.IsSuccess);
            Assert.True(ApiServerFixture.RunFramesUntil(() => created != null));
            Assert.True(created);
            // The file name is the id followed by _presentation.json.
            session.WebClient.Upload(id, Encoding.UTF8.GetBytes(json), id + "_presentation.json", (_, res) => uploaded = res.IsSuccess);
            Assert.True(ApiServerFixture.RunFramesUntil(() => uploaded != null));
            Assert.True(uploaded);
        }
    }
}
