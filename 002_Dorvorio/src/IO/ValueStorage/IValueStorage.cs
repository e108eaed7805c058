using System;
using Mapbox.Utils;

namespace Dorvorio.IO.ValueStorage
{
    /// <summary>
    /// A key-value store for settings (a JSON file, the cloud, PlayerPrefs...). OnGotData is
    /// raised with the store's name when its data has arrived.
    /// </summary>
    public interface IValueStorage
    {
        event Action<string> OnGotData;

        string GetString(string key, string defaultValue = "");
        void SetString(string key, string value);
        object GetObject(string key);
        void SetObject(string key, object value);
        float GetFloat(string key, float defaultValue = 0);
        void SetFloat(string key, float value);
        double GetDouble(string key, double defaultValue = 0);
        void SetDouble(string key, double value);
        int GetInt(string key, int defaultValue = 0);
        void SetInt(string key, int value);
        Vector2d GetLatLon(string key);
        Vector2d GetLatLon(string key, Vector2d defaultValue);
        void SetLatLon(string key, Vector2d value);
        string[] GetStringArray(string key);
        string[] GetStringArray(string key, string[] defaultValue);
        void SetStringArray(string key, string[] value);
    }
}
