/*
 * Stores values in Unity's PlayerPrefs, which offer only string, float and int slots. Strings,
 * floats and ints map directly onto those slots; doubles, coordinates and string arrays are packed
 * into strings with invariant-culture formatting and ';' separators, and objects are stored as
 * JSON text. Nothing is cached here, so each read goes straight to PlayerPrefs, and no Save call
 * is made, leaving persistence to PlayerPrefs.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Globalization;
using Dorvorio.Shared.Models.Internal.Utils;

using Mapbox.Utils;
using UnityEngine;
using Newtonsoft.Json;

namespace Dorvorio.IO.ValueStorage
{
    public class PlayerPrefsValueStorage : IValueStorage
    {
        public event Action<string> OnGotData;

        private const char CoordinateSeparator = ';';
        private const string StringValueSeparator = ";";

        private static CultureInfo Culture => CultureInfo.InvariantCulture;

        #region ISettingsValues Implementations

        public string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }
        public void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }
        
        public void SetFloat(string key, float value)
        {
            PlayerPrefs.SetFloat(key, value);
        }
        
        /// <summary>
        /// Doubles live in the string slot because PlayerPrefs has no double slot. Reading accepts
        /// thousands separators under the invariant culture and falls back to defaultValue on a
        /// parse failure, so "1,234.5" gives 1234.5 and "abc" gives defaultValue.
        /// </summary>
        public double GetDouble(string key, double defaultValue = 0)
        {
            if (!HasKey(key))
                return defaultValue;
            var value = GetString(key);
            return double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, Culture, out var result)
                ? result
                : defaultValue;
        }
        
        private bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }
        
        /// <summary>
        /// Unlike GetDouble, this throws FormatException on bad text, so a malformed coordinate
        /// string makes GetLatLon throw instead of returning its default.
        /// </summary>
        private static double ParseDouble(string value)
        {
            return double.Parse(value, Culture.NumberFormat);
        }

        public void SetDouble(string key, double value)
        {
            SetString(key, DoubleToString(value));
        }

        
        public int GetInt(string key, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        public void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        private static string DoubleToString(double value)
        {
            return value.ToString(Culture);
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

        /// <summary>
        /// Splits at ';', so "52.5;13.4" gives (52.5, 13.4); parts after the second are ignored,
        /// and fewer than two parts throws IndexOutOfRangeException.
        /// </summary>
        private Vector2d ParseVector2d(string value)
        {
            var components = value
                .Split(CoordinateSeparator)
                .Select(ParseDouble)
                .ToArray();

            return new Vector2d(components[0], components[1]);
        }

        public void SetLatLon(string key, Vector2d value)
        {
            SetString(key, ToCoordinateString(value));
        }
        
        public object GetObject(string key)
        {
            // The value comes back as a Json.NET value, such as a JObject for an object, rather
            // than as its original type; a missing key passes an empty string.
            return JsonConvert.DeserializeObject(GetString(key));
        }

        public void SetObject(string key, object value)
        {
            // Serialized to JSON text so any object fits the string slot; GetObject parses it
            // back.
            var valueString = JsonConvert.SerializeObject(value);
            SetString(key, valueString);
        }

        private static string ToCoordinateString(Vector2d value)
        {
            return ToCoordinateString(value.x, value.y);
        }
        private static string ToCoordinateString(double lat, double lon)
        {
            return $"{DoubleToString(lat)}{CoordinateSeparator}{DoubleToString(lon)}";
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
