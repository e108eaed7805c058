using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.IO.ApplicationSettings
{
    /// <summary>
    /// The signed-in user's settings kept in the cloud: layer settings, preferences, widget layout
    /// and the data sources loaded last time.
    /// </summary>
    public interface IUserSettings
    {
        IMainLayerSettings[] MainLayerSettingsInfos { get; set; }
        IUserPreferences Preferences { get; set; }
        IWidgetLayoutSettings WidgetLayoutSettings { get; set; }
        ILoadedDataSourcesSettings LoadedDataSourcesSettings { get; set; }
    }
}
