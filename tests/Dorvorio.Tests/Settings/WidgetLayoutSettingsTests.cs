/*
 * Loads the signed-in user's cloud settings through UserSettings and checks two cases. First, a
 * widget layout built from no stored settings has its widgets closed. Second, preferences with a
 * well view graph list holding a null entry are stored, and the next load reads them back with the
 * null entries dropped. Loading is reported through the static OnGotCloudUserSettings event, so
 * each load subscribes, waits, then unsubscribes so later loads do not keep stale handlers.
 */
using System;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.Colors;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Settings
{
    /// <summary>
    /// The user's widget layout in the cloud user settings, which the Preferences' widget category reads.
    /// Also the stored preferences, as the next start reads them.
    /// </summary>
    [Collection(SignedInSession.Name)]
    public class WidgetLayoutSettingsTests
    {
        private readonly ApiServerFixture _server;

        public WidgetLayoutSettingsTests(ApiServerFixture server) => _server = server;

        [Fact]
        public void ANewUsersLayoutHasAClosedEntryForEveryWidget()
        {
            SignedInSession.SignIn(_server);
            var loaded = false;
            // Kept in a variable so the same delegate can be removed after the wait.
            Action onLoaded = () => loaded = true;
            UserSettings.OnGotCloudUserSettings += onLoaded;
            var settings = new UserSettings();
            Assert.True(ApiServerFixture.RunFramesUntil(() => loaded));
            UserSettings.OnGotCloudUserSettings -= onLoaded;

            // What Widgets.Init stores for a user without a layout: the current one, no widget built yet.
            settings.WidgetLayoutSettings = new WidgetLayout((IWidgetLayoutSettings)null);
            Assert.False(settings.WidgetLayoutSettings.MapRuler.Open);
            Assert.False(settings.WidgetLayoutSettings.NorthArrow.Open);
        }

        [Fact]
        public void PreferencesWithAWellViewGraphStoredFromNoModelAreReadByTheNextStart()
        {
            SignedInSession.SignIn(_server);
            var wellView = WellViewPreferences.Default;
            // One null log graph and one null pie chart, as stored for a graph that has no model.
            wellView.Logs = new LogPrefs { LogGraphs = new LogGraphModel[] { null }, PieCharts = new PieChartModel[] { null } };
            // Assigning Preferences on a freshly loaded settings object is what stores them; the
            // store is not awaited here.
            Load().Preferences = new UserPreferencesObject
            {
                ColorMappingCloudUserSettings = new WatchableList<ColorMappingCloudUserSetting>(),
                DataSourceModalStarredItems = new WatchableList<Guid>(),
                Theme = 1,
                WellViewPrefs = wellView
            };

            IUserPreferences next = null;
            // Reloads until a fresh settings object reports the stored theme, so the checks below
            // see the saved preferences.
            Assert.True(ApiServerFixture.RunFramesUntil(() => (next = Load().Preferences)?.Theme == 1), "the stored preferences are read");
            // The null entries are gone after the round trip, leaving empty arrays.
            Assert.Empty(next.WellViewPrefs.Logs.LogGraphs);
            Assert.Empty(next.WellViewPrefs.Logs.PieCharts);
        }

        private static UserSettings Load()
        {
            var loaded = false;
            Action onLoaded = () => loaded = true;
            UserSettings.OnGotCloudUserSettings += onLoaded;
            var settings = new UserSettings();
            Assert.True(ApiServerFixture.RunFramesUntil(() => loaded));
            UserSettings.OnGotCloudUserSettings -= onLoaded;
            return settings;
        }
    }
}
