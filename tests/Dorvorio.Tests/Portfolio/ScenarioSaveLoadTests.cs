/*
 * Signs in to the test API server and saves a portfolio scenario through PortfolioManager with a
 * full set of portfolio view settings. It reads all scenarios back, checks that every setting
 * survives, then renames the scenario and checks that the rename kept its content id. Saving,
 * renaming and loading all report through callbacks, so each one is awaited with RunFramesUntil on
 * a nullable local. Load turns a failed fetch into an empty array, so the following Single fails
 * instead of the wait hanging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Portfolio
{
    /// <summary>
    /// Portfolio scenarios saved through PortfolioManager and read back from the API.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class ScenarioSaveLoadTests
    {
        private readonly ApiServerFixture _server;

        public ScenarioSaveLoadTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void ASavedScenarioIsReadBackWithItsSettingsAndRenamedInPlace()
        {
            SignedInSession.SignIn(_server);
            var portfolio = (PortfolioManager)DataManagerFactory.GetPortfolioManager();
            var setId = Guid.NewGuid();
            var fieldId = Guid.NewGuid();
            // One expanded field asset in the asset hierarchy holds one active profile set with
            // 0.4 risking. The same set id is prioritized in the ownership settings, so both
            // sections refer to one set.
            var settings = new PortfolioViewSettings(new MapObject[0],
                new HierarchySettings(new Dictionary<HierarchyType, HierarchyItemSettings[]>
                {
                    [HierarchyType.Asset] = new[]
                    {
                        new HierarchyItemSettings
                        {
                            IsAsset = true, IsExpanded = true,
                            AssetId = new MapObjectIdentifier("Frigg", fieldId, "Field", DataType.Field),
                            ChildrenSettings = new[] { new HierarchyItemSettings { IsProfileSet = true, IsActive = true, RiskingPercentage = 0.4f, ProfileOrSetId = setId } }
                        }
                    }
                }),
                new OwnershipSettings(new[] { new OwnershipSetSettings(setId, true) }, new[] { "Equinor" }),
                TabType.Economics, DataStackingType.Phase, StackGroups.CompareProfileSets, HcUnit.millSm3oe,
                new[] { "Oil" }, 2025, 2030, 0.08, true);

            // Stays null until the callback runs, so the wait can tell "not yet" apart from a
            // failed save.
            bool? saved = null;
            // The callback gives only a success flag, so the saved scenario is found again by name
            // below.
            portfolio.SaveScenario("North Sea", "base case", settings, ok => saved = ok);
            Assert.True(ApiServerFixture.RunFramesUntil(() => saved != null));
            Assert.True(saved);

            var scenario = Load(portfolio).Single(s => s.Name == "North Sea");
            Assert.Equal("base case", scenario.Description);
            var read = scenario.Settings;
            Assert.Equal((TabType.Economics, DataStackingType.Phase, StackGroups.CompareProfileSets, HcUnit.millSm3oe),
                (read.Tab, read.StackingType, read.StackGroups, read.HcUnit));
            // CustomYearFrom and CustomYearTo come back nullable, so .Value throws if the years
            // were lost.
            Assert.Equal((2025, 2030, true), (read.CustomYearFrom.Value, read.CustomYearTo.Value, read.NpvAllYears));
            Assert.Equal(0.08, read.NpvDiscountRate);
            Assert.Equal(new[] { "Oil" }, read.LegendSelection);
            Assert.Equal(setId, read.Ownership.PrioritizedSets.Single().SetId);
            Assert.Equal(new[] { "Equinor" }, read.Ownership.SelectedCompanies);
            var asset = read.Hierarchy.Hierarchy[HierarchyType.Asset].Single();
            // Only the asset's content id and data type are compared, not its display name.
            Assert.Equal((fieldId, DataType.Field), (asset.AssetId.ContentId, asset.AssetId.DataType));
            var set = asset.ChildrenSettings.Single();
            // RiskingPercentage is read back as nullable; 0.4f must return unchanged.
            Assert.Equal((true, true, 0.4f, setId), (set.IsProfileSet, set.IsActive, set.RiskingPercentage.Value, set.ProfileOrSetId));

            // A rename uploads the same scenario again: it replaces the saved one.
            bool? renamed = null;
            portfolio.RenameScenario(scenario, "North Sea 2", ok => renamed = ok);
            Assert.True(ApiServerFixture.RunFramesUntil(() => renamed != null));
            Assert.True(renamed);
            // Looking the scenario up by its unchanged content id shows the rename replaced it
            // rather than adding a second one.
            Assert.Equal("North Sea 2", Load(portfolio).Single(s => s.ContentId == scenario.ContentId).Name);
        }

        private static Scenario[] Load(PortfolioManager portfolio)
        {
            Scenario[] scenarios = null;
            // A failed fetch still sets an empty array, so the wait below ends either way.
            portfolio.GetScenarios((result, ok) => scenarios = ok ? result : new Scenario[0]);
            Assert.True(ApiServerFixture.RunFramesUntil(() => scenarios != null));
            return scenarios;
        }
    }
}
