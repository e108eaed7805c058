/*
 * Saves two prospects through the prospect manager on the test API server. It then calls the plot
 * endpoints on the session's web client in the order the plot panel does: first the plottable
 * attribute names, then each prospect's values for all of those names. Every call reports through
 * a callback, so each step waits with ApiServerFixture.RunFramesUntil until its callback has set a
 * local. A signed-in session is made for each test instance and disposed after the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.NOD.Prospect;
using Dorvorio.Tests.Api;
using GeoJSON.Net.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SignedInSession = Dorvorio.Tests.Import.SignedInSession;
using Xunit;

namespace Dorvorio.Tests.Plotting
{
    /// <summary>
    /// The prospect plot's data (Windows > Prospect plot): the attributes it may plot and two saved prospects' values,
    /// read as the plot panel reads them.
    /// </summary>
    public class ProspectPlotTests : IClassFixture<ApiServerFixture>, IDisposable
    {
        private readonly SignedInSession _session;

        public ProspectPlotTests(ApiServerFixture server)
        {
            _session = new SignedInSession(server);
        }

        [Fact]
        public void TwoProspectsGiveTheirDepthAndPg()
        {
            var saved = 0;
            var prospects = new[] { ("Alpha", 1500.0, 0.3), ("Beta", 2200.0, 0.45) }.Select(p =>
            {
                // A closed ring whose first and last positions match, so the outline forms a
                // polygon. Only the depth and probability values are read back.
                var outline = new MultiPolygon(new List<Polygon> { new Polygon(new List<LineString> { new LineString(new[] { new Position(60, 2), new Position(60, 2.5), new Position(60.5, 2.5), new Position(60, 2) }) }) });
                var prospect = new NpdProspectCases(p.Item1, 1, Guid.NewGuid(), ProspectType.Prospect, outline);
                // Alpha gets 1500 and 0.3, Beta 2200 and 0.45; these are the values expected from
                // the plot query.
                prospect.Parameters.DepthToTopOfProspect.Base = p.Item2;
                prospect.Probability.TotalCase = p.Item3;
                // Only successful saves are counted, so the wait below times out and fails if
                // either save fails.
                DataManagerFactory.GetProspectManager().AddProspect(prospect, (_, success) => saved += success ? 1 : 0);
                return prospect;
            }).ToList();
            Assert.True(ApiServerFixture.RunFramesUntil(() => saved == 2));
            var client = SessionManager.Instance.WebClient;

            List<PlottableProspectAttributeValue> attributes = null;
            // The attribute list comes wrapped under a "result" property of the response body.
            client.GetPossiblePlottableAttributes((_, res) => attributes = JObject.Parse(res.DataAsText)["result"].ToObject<List<PlottableProspectAttributeValue>>());
            Assert.True(ApiServerFixture.RunFramesUntil(() => attributes != null));
            var names = attributes.Select(a => a.AttributeName).ToList();
            Assert.Contains("Parameters: Depth to top of prospect", names);
            Assert.Contains("Probability: Total case", names);
            // Bookkeeping ids such as tenant and content ids must not be offered as plot
            // attributes.
            Assert.DoesNotContain(names, n => n.Contains("TenantId") || n.Contains("ContentId"));

            ProspectPlottingValues[] values = null;
            // Asks for every offered attribute, not just the two checked below.
            client.GetProspectPlottingValues(prospects.Select(p => p.ContentId).ToList(), names, (_, res) =>
                values = JsonConvert.DeserializeObject<ProspectPlottingValues[]>(JsonConvert.DeserializeObject<GetCosmosItemsAsStringModel>(res.DataAsText).result.ToString()));
            Assert.True(ApiServerFixture.RunFramesUntil(() => values != null));
            foreach (var prospect in prospects)
            {
                // ReferenceContentId comes back as a string and is parsed before comparing it with
                // the Guid.
                var value = values.Single(v => new Guid(v.ReferenceContentId) == prospect.ContentId);
                Assert.Equal(prospect.Name, value.ReferenceContentName);
                var depth = value.Values.Single(v => v.AttributeName == "Parameters: Depth to top of prospect");
                // The depth arrives as a JSON object holding a "base" entry, not as a bare number.
                Assert.Equal(prospect.Parameters.DepthToTopOfProspect.Base, (double)((JObject)depth.AttributeValue)["base"]);
                Assert.Equal(ProspectUnitType.Meter, depth.AttributeUnit);
                // The total case arrives as a plain number, so it is converted rather than read as
                // a JObject.
                Assert.Equal(prospect.Probability.TotalCase, Convert.ToDouble(value.Values.Single(v => v.AttributeName == "Probability: Total case").AttributeValue));
            }
        }

        public void Dispose()
        {
            _session.Dispose();
        }
    }
}
