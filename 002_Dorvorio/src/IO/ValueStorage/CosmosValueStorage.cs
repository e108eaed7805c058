/*
 * Stores one named user setting as a key map held in a single piece of remote content. The
 * constructor searches for content whose type is the user-setting type and whose SettingName
 * matches, and SetOrCreateObject either adopts the first hit's fields and ContentId or creates new
 * content under a fresh id. Each setter updates the in-memory map and uploads the serialized map
 * to that content id under the user-settings file name. Getters read only the map, which starts
 * empty, so calls made before the search returns see their defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.API.Content;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Models.API.Filter;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.API.Content.SearchFilter;
using Dorvorio.Shared.Models.Internal;
using Dorvorio.Shared.Models.Internal.Utils;
using Mapbox.Utils;
using Newtonsoft.Json;
using Sirenix.Utilities;
using UnityEngine;

namespace Dorvorio.IO.ValueStorage
{
    public class CosmosValueStorage : IValueStorage
    {
        public event Action<string> OnGotData;

        /// <summary>
        /// The found item's id, or a new one when no item is found and new content is created.
        /// </summary>
        private Guid _contentId;
        private readonly string _settingName;
        private IDictionary<string, object> _json = new Dictionary<string, object>();
        private const char CoordinateSeparator = ';';
        private const string StringValueSeparator = ";";
        private static CultureInfo Culture => CultureInfo.InvariantCulture;
        /// <summary>
        /// Both names are fixed for every instance; only _settingName tells one stored setting from
        /// another.
        /// </summary>
        private string _contentType => ContentTypeConstants.UserSetting;
        private string _fileName => FileNameConstants.UserSettings;
        
        public CosmosValueStorage(string settingName)
        {
            _settingName = settingName;
            
            // The two conditions are joined with AND, so only content of the user-setting type
            // whose SettingName equals this instance's name matches.
            var filter = new SearchFilterDto(new[] {
                new QueryParameterDto("AND", nameof(ContentDto.ContentType), "=", _contentType),
                new QueryParameterDto("AND", nameof(DorvorioUserSettingContent.SettingName), "=", _settingName)
            });
            
            SessionManager.Instance.WebClient.Search(filter, SetOrCreateObject);
            
        }

        /// <summary>
        /// The first item the search finds is taken as the whole settings map. A failed request or
        /// an empty result creates new content.
        /// </summary>
        private void SetOrCreateObject(HTTPRequest req, HTTPResponse res)
        {
            var found = res.IsSuccess ? res.GetDataModelResultAsJsonObjectArray().FirstOrDefault() : null;
            if (found != null)
            {
                // Guid.Parse throws FormatException if the stored ContentId is not valid GUID
                // text.
                _contentId = Guid.Parse(found["ContentId"].ToString());
                // The whole found object becomes the map, so ContentId and any other top-level
                // fields sit beside the setting keys and are uploaded again with every save.
                _json = found.ToObject<Dictionary<string, object>>();
            }
            else
            {
                // The id is generated here and handed to CreateContent, so later saves target it
                // without waiting for the create request to return.
                _contentId = Guid.NewGuid();
                
                SessionManager.Instance.WebClient.CreateContent(_contentId, _contentType, LogResult);
                
                // _json is an empty map until this callback runs, so calls made before it get their
                // defaults.
                _json = new Dictionary<string, object>();
            }
            
        }

        private void SaveToCloud()
        {
            // The entire map is uploaded on every save, not just the changed key; the result is
            // only logged.
            var serializedJson = JsonConvert.SerializeObject(_json);
            var bytes = Encoding.UTF8.GetBytes(serializedJson);

            SessionManager.Instance.WebClient.AddToCosmos(_contentId, _fileName, bytes, LogResult);
        }

        private void LogResult(HTTPRequest req, HTTPResponse res)
        {
            // Serves as the callback for both CreateContent and AddToCosmos, so the same Upload
            // message is logged for either request.
            PlatformSpecificCodeSwitcher.Log("Upload of UserSetting " + _settingName + " returned with message: " +
                                              res.Message);
        }

        #region ISettingsValues Implementations

        public string GetString(string key, string defaultValue = "")
        {
            _json.TryGetValue(key, out var result);
            // A missing key and a stored null both fall back to defaultValue; other values are
            // converted with ToString.
            return result?.ToString() ?? defaultValue;
        }

        public object GetObject(string key)
        {
            _json.TryGetValue(key, out var result);
            return result;
        }

        public void SetString(string key, string value)
        {
            _json[key] = value;
            SaveToCloud();
        }

        public void SetObject(string key, object value)
        {
            _json[key] = value;
            SaveToCloud();
        }
        
        public float GetFloat(string key, float defaultValue = 0)
        {
            // A missing key returns defaultValue.
            if (!_json.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            // A present, non-null value is turned into text before ParseFloat, which also receives
            // defaultValue.
            return value.ToString().ParseFloat(defaultValue);
        }
        
        public void SetFloat(string key, float value)
        {
            _json[key] = value;
           SaveToCloud();
        }
        
        public double GetDouble(string key, double defaultValue = 0)
        {
            if (!_json.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            // A value that cannot be parsed returns defaultValue.
            return Conversions.ParseDouble(value.ToString(), defaultValue);
        }

        public void SetDouble(string key, double value)
        {
            _json[key] = value;
            SaveToCloud();
        }

        
        public int GetInt(string key, int defaultValue = 0)
        {
            if (!_json.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            // Values read back from the search are JSON-parsed objects, so a number saved with
            // SetInt, say 7, comes back as a generic number whose text "7" is parsed here.
            return value.ToString().ParseInt(defaultValue);
        }

        public void SetInt(string key, int value)
        {
            _json[key] = value;
            SaveToCloud();
        }
        
        public Vector2d GetLatLon(string key)
        {
            return GetLatLon(key, new Vector2d(0, 0));
        }

        public Vector2d GetLatLon(string key, Vector2d defaultValue)
        {
            if (!HasKey(key))
                return defaultValue;
            var value = GetString(key);
            return ParseVector2d(value);
        }

        private bool HasKey(string key)
        {
            return _json.ContainsKey(key);
        }
        /// <summary>
        /// Splits at ';' and parses each part, so "48.1;11.6" gives (48.1, 11.6); parts after the
        /// second are ignored, and fewer than two parts throws IndexOutOfRangeException.
        /// </summary>
        private Vector2d ParseVector2d(string value)
        {
            var components = value
                .Split(CoordinateSeparator)
                .Select(Conversions.ParseDouble)
                .ToArray();

            return new Vector2d(components[0], components[1]);
        }

        public void SetLatLon(string key, Vector2d value)
        {
            // Invariant-culture text keeps the decimal point as '.', so it never clashes with the
            // ';' separator.
            SetString(key, ToCoordinateString(value));
            SaveToCloud();

        }

        private static string ToCoordinateString(Vector2d value)
        {
            return ToCoordinateString(value.x, value.y);
        }
        private static string ToCoordinateString(double lat, double lon)
        {
            return $"{DoubleToString(lat)}{CoordinateSeparator}{DoubleToString(lon)}";
        }
        private static string DoubleToString(double value)
        {
            return value.ToString(Culture);
        }
        public string[] GetStringArray(string key)
        {
            return GetStringArray(key, Array.Empty<string>());
        }

        public string[] GetStringArray(string key, string[] defaultValue)
        {
            if (!HasKey(key)) return defaultValue;
            var combined = GetString(key);
            return Splitted(combined);
        }

        /// <summary>
        /// Empty entries are kept, so a stored empty string gives one empty element rather than an
        /// empty array.
        /// </summary>
        private static string[] Splitted(string combined)
        {
            return combined.Split(new []{StringValueSeparator}, StringSplitOptions.None);
        }

        public void SetStringArray(string key, string[] value)
        {
            SetString(key, Combined(value));
            SaveToCloud();
        }
        
        /// <summary>
        /// Elements must not contain ';', or Splitted returns them as several elements.
        /// </summary>
        private static string Combined(IEnumerable<string> elements)
        {
            return string.Join(StringValueSeparator, elements);
        }
        #endregion

    }
}
