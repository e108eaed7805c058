/*
 * Saves an application area through the application manager and reads it back the way its data
 * modal does. Each asynchronous call reports through a callback, and the test pumps frames until
 * that callback has run. A signed-in session against the shared API server fixture is opened for
 * each test and closed in Dispose. The delete test also uses the session to check stored content
 * directly. One test saves the same area id twice and expects the second values back; the other
 * saves an area, deletes it and expects the stored content to be gone.
 */
using System;
using System.Collections.Generic;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.NOD.Applications;
using Dorvorio.Tests.Api;
using GeoJSON.Net.Geometry;
using Xunit;

namespace Dorvorio.Tests.ApplicationAreas
{
    /// <summary>
    /// An application area saved as its data modal saves it (ApplicationManager.UpdateApplication) and read
    /// back as the modal loads it (GetApplicationAreaRawFromCloud).
    /// </summary>
    public class ApplicationAreaSaveTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        /// <summary>
        /// Opened against the class fixture's server for each test and disposed after it; the
        /// delete test asks it whether content with a given id is still stored.
        /// </summary>
        private readonly Import.SignedInSession _session;

        public ApplicationAreaSaveTests(ApiServerFixture server) => _session = new Import.SignedInSession(server);

        public void Dispose() => _session.Dispose();

        [Fact]
        public void AnAreaSavedAgainIsReadBackWithItsNewValues()
        {
            var applications = (ApplicationManager)DataManagerFactory.GetApplicationManager();
            var id = Guid.NewGuid();
            var outline = new MultiPolygon(new[] { new Polygon(new[] { new LineString(new IPosition[]
            {
                new Position(60.0, 2.0), new Position(60.0, 2.2), new Position(60.2, 2.2), new Position(60.0, 2.0)
            }) }) });

            // Builds a fresh area with the same id and outline on every call, so a second call
            // overwrites the first save instead of adding another area; only the region differs
            // between calls.
            IApplicationArea SaveAndLoad(string region)
            {
                var area = new ApplicationArea("North block", 7, "Acme", Country.Norway, id, outline)
                {
                    ApplicationId = "APA-7", ApplicationYear = 2025, Region = region, Blocks = new[] { "25/1" }, FeePaidBy = "Beta"
                };
                area.AddParticipant("Beta", "P", 40, 30, 50);
                area.WorkProgram.AddPhase(1, 2, "G&G studies", "Drill or Drop");
                // Stays null until the save callback runs, so the frame pump can tell "no reply
                // yet" apart from a failed save.
                bool? saved = null;
                applications.UpdateApplication(id, area, (_, ok) => saved = ok);
                Assert.True(ApiServerFixture.RunFramesUntil(() => saved != null));
                Assert.True(saved);

                IApplicationArea read = null;
                applications.GetApplicationAreaRawFromCloud(id, (loaded, _) => read = loaded);
                // The client reads nothing back when the area has no raw record or more than one.
                Assert.True(ApiServerFixture.RunFramesUntil(() => read != null), "the saved area is read back");
                return read;
            }

            // The first save must read back its own region before the second save replaces it. The
            // read returns nothing when more than one raw record exists, so a passing second read
            // also shows that the save replaced the record.
            Assert.Equal("North Sea", SaveAndLoad("North Sea").Region);
            var read = SaveAndLoad("Barents Sea");
            Assert.Equal(("North block", "APA-7", 2025, "Barents Sea", "Beta"), (read.Name, read.ApplicationId, read.ApplicationYear, read.Region, read.FeePaidBy));
            Assert.Equal(new[] { "25/1" }, read.Blocks);
            var participant = Assert.Single(read.Participants);
            // The participant was added with a whole-number share of 40 and comes back as the
            // double 40.0; the lower and upper shares of 30 and 50 are not checked.
            Assert.Equal(("Beta", "P", 40.0), (participant.CompanyName, participant.OperatorPartner, participant.SharePreferred));
            var phase = Assert.Single(read.WorkProgram.Phases);
            Assert.Equal((1, 2, "G&G studies", "Drill or Drop"), (phase.Phase, phase.DurationYear, phase.WorkProgram, phase.Decision));
        }

        [Fact]
        public void ADeletedAreaIsGoneWhenTheDeleteReportsSuccess()
        {
            var applications = (ApplicationManager)DataManagerFactory.GetApplicationManager();
            var id = Guid.NewGuid();
            var outline = new MultiPolygon(new[] { new Polygon(new[] { new LineString(new IPosition[]
            {
                new Position(61.0, 3.0), new Position(61.0, 3.2), new Position(61.2, 3.2), new Position(61.0, 3.0)
            }) }) });
            bool? saved = null;
            applications.UpdateApplication(id, new ApplicationArea("South block", 8, "Acme", Country.Norway, id, outline), (_, ok) => saved = ok);
            Assert.True(ApiServerFixture.RunFramesUntil(() => saved != null));
            Assert.True(saved);
            Assert.True(_session.ContentExists(id));

            bool? deleted = null;
            // The callback's first argument is the outcome; null until it arrives, so the wait
            // below ends on either success or failure.
            applications.DeleteMultiple(new List<Guid> { id }, (ok, _) => deleted = ok);
            Assert.True(ApiServerFixture.RunFramesUntil(() => deleted != null), "the delete reports its outcome");
            Assert.True(deleted);
            // The delete is checked against storage itself, not against the manager's own state.
            Assert.False(_session.ContentExists(id), "the area is deleted when the delete reports success");
        }
    }
}
