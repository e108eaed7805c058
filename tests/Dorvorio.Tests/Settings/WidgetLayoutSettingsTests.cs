using System;
using Dorvorio.IO.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Tests.Api;
using Xunit;

namespace Dorvorio.Tests.Settings
{
    /// <summary>
    /// The user's widget layout in the cloud user settings, which the Preferences' widget category reads.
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
    }
}
