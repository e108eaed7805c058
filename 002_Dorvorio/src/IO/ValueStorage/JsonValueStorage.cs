/*
 * Keeps a key map in memory backed by one local JSON file. The constructor loads the file once; a
 * missing file yields an empty map, and another read or parse error yields one after logging.
 * Every setter updates the map and immediately rewrites the whole file from it. Getters never
 * touch the disk, so changes made to the file by others after construction are not seen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dorvorio.Shared.Models.Internal.Utils;
using Mapbox.Utils;
using Newtonsoft.Json;

namespace Dorvorio.IO.ValueStorage
{
    public class JsonValueStorage : IValueStorage
    {
        public event Action<string> OnGotData;

        /// <summary>
        /// The reference is readonly but the contents change with every set; the file is only
        /// written after construction, never reread.
        /// </summary>
        private readonly IDictionary<string, object> _json;
        private readonly string _jsonFilePath;
        private const char CoordinateSeparator = ';';
        private const string StringValueSeparator = ";";

        private static CultureInfo Culture => CultureInfo.InvariantCulture;
        
        public JsonValueStorage(string jsonFilePath)
        {
            _jsonFilePath = jsonFilePath;
            _json = TryParseJson(jsonFilePath);
        }

        /// <summary>
        /// A missing file is not logged; any other exception, such as invalid JSON, is logged
        /// before an empty map is returned.
        /// </summary>
        private IDictionary<string, object> TryParseJson(string jsonFilePath)
        {
            try
            {
                var jsonFile = File.ReadAllText(jsonFilePath);
                return JsonConvert.DeserializeObject<IDictionary<string, object>>(jsonFile);
            }
            catch (FileNotFoundException)
            {
                return new Dictionary<string, object>();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                return new Dictionary<string, object>();
            }
        }

        #region ISettingsValues Implementations

        public string GetString(string key, string defaultValue = "")
        {
            _json.TryGetValue(key, out var result);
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
            SerializeToJson();
        }

        public void SetObject(string key, object value)
        {
            _json[key] = value;
            SerializeToJson();
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            // defaultValue applies when the key is missing or parsing fails.
            if (!HasKey(key))
                return defaultValue;
            // HasKey was checked first, so the indexer cannot throw here.
            var value = _json[key];
            return value.ToString().ParseFloat(defaultValue);
        }
        
        public void SetFloat(string key, float value)
        {
            _json[key] = value;
            SerializeToJson();
        }
        
        public double GetDouble(string key, double defaultValue = 0)
        {
            if (!HasKey(key))
                return defaultValue;
            // Converting with the invariant culture keeps the decimal point as '.', so a stored
            // 1.5 becomes "1.5" on any device culture; GetFloat and GetInt use plain ToString
            // instead.
            var value = _json[key];
            // defaultValue applies when the key is missing or parsing fails.
            return Conversions.ParseDouble(Convert.ToString(value, Culture), defaultValue);
        }

        public void SetDouble(string key, double value)
        {
            _json[key] = value;
            SerializeToJson();
        }

        
        public int GetInt(string key, int defaultValue = 0)
        {
            if (!HasKey(key))
                return defaultValue;
            var value = _json[key];
            return value.ToString().ParseInt(defaultValue);
        }

        public void SetInt(string key, int value)
        {
            _json[key] = value;
            SerializeToJson();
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
        /// Splits at ';' and parses each part, so "40.7;-74.0" gives (40.7, -74.0); parts after the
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
            // Invariant-culture text keeps '.' as the decimal point, so it never clashes with the
            // ';' separator.
            SetString(key, ToCoordinateString(value));
            SerializeToJson();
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
            SerializeToJson();
        }
        
        /// <summary>
        /// Elements must not contain ';', or Splitted returns them as several elements.
        /// </summary>
        private static string Combined(IEnumerable<string> elements)
        {
            return string.Join(StringValueSeparator, elements);
        }
        #endregion
        
        private void SerializeToJson()
        {
            // The whole map is written each time, replacing any existing file; file system
            // exceptions are not caught and reach the setter's caller.
            var json = JsonConvert.SerializeObject(_json);
            
            if (File.Exists(_jsonFilePath))
                File.Delete(_jsonFilePath);
            
            File.WriteAllText(_jsonFilePath, json);
        }
    }
}
