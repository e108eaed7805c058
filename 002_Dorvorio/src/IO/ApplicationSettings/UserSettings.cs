/*
 * Loads four sets of user settings (layer settings, preferences, widget layout and loaded data
 * sources) from cloud-backed JSON storage and exposes each as a read/write property. Each
 * CloudJsonValueStorage is named by a JSON file and wrapped in a typed stored reference. Its
 * OnGotData callback goes to CheckLoading, which flags the matching file. When all four have
 * reported, the shared OnGotCloudUserSettings event fires. Every getter goes through GetValue,
 * which turns any exception into a logged error and a default result. Setters pass values straight
 * to ChangeTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.UserPreferences;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;

namespace Dorvorio.IO.ApplicationSettings
{
    /// <inheritdoc />
    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// The layer storage is kept as a field, unlike the other three, which are held only
        /// through their references and callbacks.
        /// </summary>
        private readonly IValueStorage _layerSettingsValueStorage;
        private readonly IReferenceTo<IEnumerable<IMainLayerSettings>> _layerSettings;
        private readonly IReferenceTo<IUserPreferences> _preferences;
        private readonly IReferenceTo<IWidgetLayoutSettings> _widgetLayoutSettings;
        private readonly IReferenceTo<ILoadedDataSourcesSettings> _dataSourceModalSettings;

        private bool _gotLayerSettings;
        private bool _gotPreferences;
        private bool _gotWidgets;
        private bool _gotDataHistory;
        
        /// <summary>
        /// Static, so every UserSettings instance raises this same event.
        /// </summary>
        public static event Action OnGotCloudUserSettings;

        public UserSettings()
        {
            _layerSettingsValueStorage = new CloudJsonValueStorage("layerSettings.json");
            _layerSettingsValueStorage.OnGotData += CheckLoading;
            _layerSettings = new StoredLayerInfos(_layerSettingsValueStorage, "LayerInfos");

            var prefStorage = new CloudJsonValueStorage("preferences.json");
            prefStorage.OnGotData+=CheckLoading;
            _preferences = new StoredPreferences(prefStorage);
            
            var widgetStorage = new CloudJsonValueStorage("widgetLayoutSettings.json");
            widgetStorage.OnGotData+=CheckLoading;
            _widgetLayoutSettings = new StoredWidgetLayoutSettings(widgetStorage);
            
            var dataHistoryStorage = new CloudJsonValueStorage("DataModalSettings.json");
            dataHistoryStorage.OnGotData+=CheckLoading;
            _dataSourceModalSettings = new StoredDataSourceModalSettings(dataHistoryStorage);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "DataModalSettings.json" must keep its capital
        /// letters to match its storage name. The flags are never reset, so once all four are set,
        /// any later callback raises the event again.
        /// </summary>
        private void CheckLoading(string data)
        {
            if (data.Equals("layerSettings.json")) _gotLayerSettings = true;
            if (data.Equals("preferences.json")) _gotPreferences = true;
            if (data.Equals("widgetLayoutSettings.json")) _gotWidgets = true;
            if (data.Equals("DataModalSettings.json")) _gotDataHistory = true;
            if (_gotLayerSettings && _gotPreferences && _gotWidgets && _gotDataHistory)
            {
                OnGotCloudUserSettings?.Invoke();
            }
        }

        public IMainLayerSettings[] MainLayerSettingsInfos
        {
            // The null-conditional operator turns a failed or null read into a null array instead
            // of a second exception from ToArray.
            get => GetValue(_layerSettings)?.ToArray();
            set => _layerSettings.ChangeTo(value);
        }

        public IUserPreferences Preferences 
        { 
            get => GetValue(_preferences);
            set => _preferences.ChangeTo(value); 
        }

        public IWidgetLayoutSettings WidgetLayoutSettings 
        { 
            get => GetValue(_widgetLayoutSettings);
            set => _widgetLayoutSettings.ChangeTo(value); 
        }

        public ILoadedDataSourcesSettings LoadedDataSourcesSettings
        {
            get => GetValue(_dataSourceModalSettings);
            // A null assignment stores a new, default LoadedDataSourcesSettings, so a stored null
            // never reaches the storage.
            set => _dataSourceModalSettings.ChangeTo(value??new LoadedDataSourcesSettings());
        }
        
        /// <summary>
        /// Catches every exception, logs it with its stack trace and returns default, which is null
        /// for these interface types. Callers must therefore handle null rather than an exception.
        /// </summary>
        private TValue GetValue<TValue>(IReferenceTo<TValue> reference)
        {
            try
            {
                return reference.Value();
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"Failed getting value in UserSettings.\n{ex}");
                return default;
            }
        }

        private string[] GetSorted(IEnumerable<IMainLayerSettings> layers)
        {   
            // Sorts ascending by OrderIndex and keeps only the names. OrderBy is stable, so ties
            // keep their input order. For example, A(2), B(0) and C(1) give [B, C, A].
            return layers.OrderBy(l=>l.OrderIndex).Select(l=>l.LayerName).ToArray();
        }
    }
}
