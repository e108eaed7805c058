/*
 * Keeps one named preferences file as a key-to-object map in memory and mirrors it to the current
 * user's cloud storage. The constructor captures the user's email and starts an asynchronous
 * fetch: user info first, then the file. OnGotCloudJson fills _json from the response's result
 * member, or with an empty map when the body reports BlobNotFound, then raises OnGotData with the
 * file name. Each setter writes into _json and uploads the whole map as UTF-8 JSON, unless the
 * static pause flag set by DeleteAllCloudPrefs is on. Getters read only the in-memory map, so they
 * depend on the fetch having completed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BestHTTP;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.ApplicationSettings;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Utils;
using Mapbox.Utils;
using Newtonsoft.Json;
using Sirenix.Utilities;

namespace Dorvorio.IO.ValueStorage
{
    public class CloudJsonValueStorage : IValueStorage
    {
        /// <summary>
        /// Static, so once DeleteAllCloudPrefs sets it, every instance stops uploading; nothing in
        /// this class sets it back to false.
        /// </summary>
        private static bool _pauseCloudSave;
        
        /// <summary>
        /// Raised with the file name once fetched data, or an empty map, is in place; it is not
        /// raised when the request fails.
        /// </summary>
        public event Action<string> OnGotData;

        /// <summary>
        /// Assigned only in OnGotCloudJson, so it stays null until a successful response arrives;
        /// reads and writes belong after OnGotData fires.
        /// </summary>
        private IDictionary<string, object> _json;
        private readonly string _jsonFileName;
        /// <summary>
        /// Captured once at construction, so later uploads go to the user who was signed in when
        /// this storage was created.
        /// </summary>
        private readonly string _email;
        /// <summary>
        /// Separators for the two packed string formats: latitude;longitude pairs and joined string
        /// arrays.
        /// </summary>
        private const char CoordinateSeparator = ';';
        private const string StringValueSeparator = ";";

        private static CultureInfo Culture => CultureInfo.InvariantCulture;
        
        public CloudJsonValueStorage(string jsonFileName)
        {
            _jsonFileName = jsonFileName;
            _email = SessionManager.Instance.CurrentUserEmail;
            GetCloudJson(jsonFileName);
        }

        private void GetCloudJson(string jsonFileName)
        {
            // The file request is sent only inside the user-info callback, which orders the two
            // requests; the user-info result itself is ignored.
            SessionManager.Instance.GetUserInfo(_ =>
            {
                SessionManager.Instance.WebClient.GetUnityPreferencesFile(_email, jsonFileName, OnGotCloudJson);
            });
        }
        
        private void OnGotCloudJson(HTTPRequest req, HTTPResponse res)
        {
            // On a failed or missing response _json is left as it was and OnGotData is not raised.
            if (res.IsNonNullAndSuccess())
            {
                var data = res.DataAsText;

                // A missing file is detected by searching the body text for BlobNotFound, not by
                // status code, so a successful response can still mean there is no file.
                var blobNotFound = data.Contains("BlobNotFound");

                if (!blobNotFound)
                {
                    // The indexer throws KeyNotFoundException for a file name that is not a key of
                    // PrefsFileToObjectMap, so only those names can be loaded.
                    var jsonObject = GetSpecificPrefs(data, PrefsFileToObjectMap[_jsonFileName]);
                    // The text of the result member is parsed into the flat key map that all
                    // getters and setters use.
                    _json = JsonConvert.DeserializeObject<IDictionary<string, object>>(jsonObject ?? string.Empty);
                    OnGotData?.Invoke(_jsonFileName);
                }
                else
                {
                    UnityEngine.Debug.LogWarning(_jsonFileName + " blob not found");
                    _json = new Dictionary<string, object>();
                    OnGotData?.Invoke(_jsonFileName);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("response error with \n" + res?.StatusCode);
            }
        }
        
        private static string GetSpecificPrefs(string data, string type)
        {
            // The response body is itself a JSON object; its result member is turned back into
            // text with ToString so the caller can parse it again. A body that deserializes to
            // null returns null, and a body without a result member throws KeyNotFoundException.
            var dataDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
            
            return dataDict?["result"].ToString();
        }

        /// <summary>
        /// Maps each known preferences file name to an object name. DeleteAllCloudPrefs takes its
        /// keys as the list of files to delete, and OnGotCloudJson requires the instance's file
        /// name to be one of them.
        /// </summary>
        private static readonly Dictionary<string, string> PrefsFileToObjectMap = new()
        {
            { "layerSettings.json", "LayerInfos" },
            { "preferences.json", "Preferences" },
            { "widgetLayoutSettings.json", "_widgetLayoutSettings" },
            { "DataModalSettings.json", "DataModalSettings" },
            { "polyToolSettings.json", "PolyToolSettings" },
            { "linearRulers.json", "LinearRulers" },
            { "radiusRulers.json", "RadiusRulers" },
            { "searchHistory.json", "SearchHistory" },
            { "mapObjectTags.json", "MapObjectTags" }
        };

        /// <summary>
        /// Sets the pause flag before sending anything, so no instance uploads while deletions are
        /// in flight, then sends one delete request per known file and quits the application from
        /// the callbacks.
        /// </summary>
        public static void DeleteAllCloudPrefs()
        {
            _pauseCloudSave = true;
            UnityEngine.Debug.LogError("Pausing Prefs Cloud Save!");
            
            Dictionary<string, string> prefFiles = new Dictionary<string, string>();
            
            // Every file starts with an empty value; a successful delete replaces it with the
            // response text, so the map tracks which deletes have returned successfully.
            PrefsFileToObjectMap.ForEach(x => prefFiles.Add(x.Key,""));
            var requestCount = 0;
            foreach (var set in prefFiles)
            {
                SessionManager.Instance.WebClient.DeleteUnityPreferencesFile(SessionManager.Instance.CurrentUserInfo.EmailAddress, set.Key, (request, response) =>
                {
                    if (!response.IsNonNullAndSuccess())
                    {
                        UnityEngine.Debug.LogError($"request not success with status code {response?.StatusCode}");
                    }
                    else
                    {
                        UnityEngine.Debug.Log(set.Key + " deleted from cloud!");
                        prefFiles[set.Key] = response.DataAsText;
                        // Quits as soon as no entry still holds an empty value, that is once every
                        // delete has succeeded.
                        if (!prefFiles.Values.Contains(""))
                        {
                            PlatformSpecificCodeSwitcher.QuitApplication();
                        }
                    }
                    // Counts every callback, success or failure, so the application also quits
                    // after the last response when some deletes failed. Example: with the nine
                    // mapped files and one failure, the ninth callback brings the count to nine
                    // and triggers the quit.
                    requestCount++;
                    if (requestCount >= prefFiles.Count)
                    {
                        //all requests processed
                        PlatformSpecificCodeSwitcher.QuitApplication();
                    }
                });
            }
        }
        /// <summary>
        /// Reads a local JSON file into a key map; a missing file gives an empty map without
        /// logging, and any other exception is logged and also gives an empty map.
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
            // A missing key leaves result null, and a stored null also falls back to defaultValue;
            // any other value is converted with ToString.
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
            // Each set uploads the whole map, so several sets in a row send several full uploads.
            _json[key] = value;
            SerializeToCloudJson();
        }

        public void SetObject(string key, object value)
        {
            _json[key] = value;
            SerializeToCloudJson();
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            // A missing key returns defaultValue, as does a value that fails to parse.
            if (!_json.TryGetValue(key, out var value)) return defaultValue;
            // Values parsed from the cloud JSON are generic objects such as a long or double, so
            // they are turned into text before ParseFloat.
            return value.ToString().ParseFloat(defaultValue);
        }
        
        public void SetFloat(string key, float value)
        {
            _json[key] = value;
            SerializeToCloudJson();
        }
        
        public double GetDouble(string key, double defaultValue = 0)
        {
            if (!_json.TryGetValue(key, out var value)) return defaultValue;
            // A value that fails to parse returns defaultValue.
            return Conversions.ParseDouble(value.ToString(), defaultValue);
        }

        public void SetDouble(string key, double value)
        {
            _json[key] = value;
            SerializeToCloudJson();
        }

        
        public int GetInt(string key, int defaultValue = 0)
        {
            if (!_json.TryGetValue(key, out var value)) return defaultValue;
            return value.ToString().ParseInt(defaultValue);
        }

        public void SetInt(string key, int value)
        {
            _json[key] = value;
            SerializeToCloudJson();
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
        /// Splits at ';' and parses each part, so "52.5;13.4" gives (52.5, 13.4); parts after the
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
            // The pair is stored as invariant-culture text, so the decimal point is always '.' and
            // cannot clash with the ';' separator.
            SetString(key, ToCoordinateString(value));
            SerializeToCloudJson();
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
        /// Empty entries are kept, so a stored empty string gives an array with one empty element
        /// rather than an empty array.
        /// </summary>
        private static string[] Splitted(string combined)
        {
            return combined.Split(new []{StringValueSeparator}, StringSplitOptions.None);
        }

        public void SetStringArray(string key, string[] value)
        {
            SetString(key, Combined(value));
            SerializeToCloudJson();
        }
        
        /// <summary>
        /// Elements must not contain ';', since Splitted would split them and return more elements
        /// than were stored.
        /// </summary>
        private static string Combined(IEnumerable<string> elements)
        {
            return string.Join(StringValueSeparator, elements);
        }
        #endregion
        
        private void SerializeToCloudJson()
        {

            // While the pause flag is on, _json still changes in memory but nothing is uploaded.
            if (!_pauseCloudSave)
            {
                var json = JsonConvert.SerializeObject(_json);
                SessionManager.Instance.WebClient.UploadUnityPreferenceFile(_email, _jsonFileName, Encoding.UTF8.GetBytes(json), (request, response) =>
                {
                    // Upload failures are only logged; the in-memory value stays, and the next
                    // successful upload sends the whole map again.
                    if (!response.IsSuccess)
                    {
                        UnityEngine.Debug.LogError("Failed saving " + _jsonFileName + " to cloud. " + response.FormatMessage());
                    }
                });
            }
            else UnityEngine.Debug.Log(_jsonFileName + " not saved to cloud due to enabled deletion state!");
        }
    }
}
