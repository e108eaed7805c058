/*
 * Loads five sets of map data (custom polygons, linear rulers, radius rulers, search history and
 * map object tags) from cloud-backed JSON storage and exposes each as a read/write property. Each
 * CloudJsonValueStorage is named by a JSON file and wrapped in a typed stored reference. Its
 * OnGotData callback goes to CheckLoading, which compares the string it receives with the five
 * file names. When all five have reported, the shared OnGotCloudDataSettings event fires. Getters
 * read through the reference's Value() and setters hand the new value to ChangeTo, so nothing is
 * cached in this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Search;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.Tags;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapTools;
using GeoJSON.Net.Feature;

namespace Dorvorio.IO.ApplicationSettings
{
    /// <inheritdoc />
    public class DataSettings : IDataSettings
    {
        private readonly IReferenceTo<ISearchHistory> _searchHistory;
        private readonly IReferenceTo<IEnumerable<MapObjectTag>> _mapObjectTags;
        private readonly IReferenceTo<Feature[]> _storedCustomPolygons;
        private readonly IReferenceTo<Feature[]> _storedLinearRulers;
        private readonly IReferenceTo<Feature[]> _storedRadiusRulers;

        /// <summary>
        /// One flag per storage, set by CheckLoading when that file reports. The flags are never
        /// cleared.
        /// </summary>
        private bool _gotPolyToolSettings;
        private bool _gotLinearRulers;
        private bool _gotRadiusRulers;
        private bool _gotSearchHistory;
        private bool _gotMapObjectTags;

        /// <summary>
        /// Static, so every DataSettings instance raises this same event, and listeners can
        /// subscribe without holding an instance.
        /// </summary>
        public static event Action OnGotCloudDataSettings;

        public DataSettings()
        {
            var polyToolValues = new CloudJsonValueStorage("polyToolSettings.json");
            polyToolValues.OnGotData += CheckLoading;
            _storedCustomPolygons = new StoredCustomPolygons(polyToolValues);

            var linearRulerSettings = new CloudJsonValueStorage("linearRulers.json");
            linearRulerSettings.OnGotData+=CheckLoading;
            _storedLinearRulers = new StoredLinearRulers(linearRulerSettings);

            var radiusRulerSettings = new CloudJsonValueStorage("radiusRulers.json");
            radiusRulerSettings.OnGotData+=CheckLoading;
            _storedRadiusRulers = new StoredRadiusRulers(radiusRulerSettings);

            var searchHistoryValues = new CloudJsonValueStorage("searchHistory.json");
            searchHistoryValues.OnGotData += CheckLoading;
            _searchHistory = new StoredSearchHistorySettings(searchHistoryValues);
            
            var mapObjectTagValues = new CloudJsonValueStorage("mapObjectTags.json");
            mapObjectTagValues.OnGotData += CheckLoading;
            _mapObjectTags = new StoredMapObjectTags(mapObjectTagValues);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and a null argument would throw. The order of
        /// arrival does not matter: after, say, radiusRulers.json, then searchHistory.json, then
        /// the other three, the event fires on the fifth call. Because the flags stay set, any
        /// later callback raises the event again.
        /// </summary>
        private void CheckLoading(string data)
        {
            if (data.Equals("polyToolSettings.json")) _gotPolyToolSettings = true;
            if (data.Equals("linearRulers.json")) _gotLinearRulers = true;
            if (data.Equals("radiusRulers.json")) _gotRadiusRulers = true;
            if (data.Equals("searchHistory.json")) _gotSearchHistory = true;
            if (data.Equals("mapObjectTags.json")) _gotMapObjectTags = true;
            if (_gotPolyToolSettings && _gotLinearRulers && _gotSearchHistory && _gotRadiusRulers && _gotMapObjectTags)
            {
                OnGotCloudDataSettings?.Invoke();
            }
        }
        
        public ISearchHistory SearchHistory 
        { 
            get => _searchHistory.Value(); 
            set => _searchHistory.ChangeTo(value); 
        }
        public MapObjectTag[] MapObjectTags 
        { 
            // ToArray builds a new array on every read, so changing the returned array does not
            // change the stored tags unless it is assigned back. If Value() returned null, ToArray
            // would throw ArgumentNullException.
            get => _mapObjectTags.Value().ToArray(); 
            set => _mapObjectTags.ChangeTo(value); 
        }
        public Feature[] CustomPolygons
        {
            get => _storedCustomPolygons.Value();
            set => _storedCustomPolygons.ChangeTo(value);
        }

        public Feature[] LinearRulers
        {
            get => _storedLinearRulers.Value();
            set => _storedLinearRulers.ChangeTo(value);
        }

        public Feature[] RadiusRulers
        {
            get => _storedRadiusRulers.Value();
            set => _storedRadiusRulers.ChangeTo(value);
        }
    }
}
