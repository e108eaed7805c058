/*
 * Wraps another IValueStorage and forwards every call to it unchanged. Only the two GetLatLon
 * overloads and SetLatLon also write a message to the Unity log, after the inner call returns,
 * with the key, the arguments and any result. Its own OnGotData event is separate from the inner
 * storage's event and is not connected to it, so subscribers here hear nothing from the inner
 * storage.
 */
using System;
using System.Linq;
using Mapbox.Utils;

namespace Dorvorio.IO.ValueStorage 
{
    public class LoggingValueStorage : IValueStorage
    {
        /// <summary>
        /// All reads and writes go to this instance; the wrapper holds no values of its own.
        /// </summary>
        private readonly IValueStorage _inner;

        public LoggingValueStorage(IValueStorage inner)
        {
            _inner = inner;
        }

        public event Action<string> OnGotData;

        public string GetString(string key, string defaultValue = "")
        {
            return _inner.GetString(key, defaultValue);
        }

        public void SetString(string key, string value)
        {
            _inner.SetString(key, value);
        }

        public float GetFloat(string key, float defaultValue = 0)
        {
            return _inner.GetFloat(key, defaultValue);
        }
        
        

        public void SetFloat(string key, float value)
        {
            _inner.SetFloat(key, value);
        }
        
        public double GetDouble(string key, double defaultValue = 0)
        {
            return _inner.GetDouble(key, defaultValue);
        }

        public void SetDouble(string key, double value)
        {
            _inner.SetDouble(key, value);
        }
        
        public int GetInt(string key, int defaultValue = 0)
        {
            return _inner.GetInt(key, defaultValue);
        }

        public void SetInt(string key, int value)
        {
            _inner.SetInt(key, value);
        }


        public Vector2d GetLatLon(string key)
        {
            var result = _inner.GetLatLon(key);
            // Logged after the inner call, so an exception from the inner storage skips the log
            // line and propagates unchanged.
            Log($"GetLatLon(key = {key}) --> Result: {result}");
            return result;
        }

        public Vector2d GetLatLon(string key, Vector2d defaultValue)
        {
            var result = _inner.GetLatLon(key, defaultValue);
            Log($"GetLatLon(key = {key}, defaultValue = {defaultValue}) --> Result: {result}");
            return result;
        }

        public void SetLatLon(string key, Vector2d value)
        {
            _inner.SetLatLon(key, value);
            // The message is written only once the inner set has returned, so a throwing set
            // leaves no log entry.
            Log($"SetLatLon(key = {key}, value = {value})");
        }
        
        public object GetObject(string key)
        {
            return _inner.GetObject(key);
        }

        public void SetObject(string key, object value)
        {
            _inner.SetObject(key, value);
        }


        public string[] GetStringArray(string key)
        {
            return _inner.GetStringArray(key);
        }
        
        public string[] GetStringArray(string key, string[] defaultValue)
        {
            return _inner.GetStringArray(key, defaultValue);
        }

        public void SetStringArray(string key, string[] value)
        {
            _inner.SetStringArray(key, value);
        }
        
        private string Combined(string[] array)
        {
            return string.Join(";", array);
        }

        /// <summary>
        /// Every message from this class goes through here to Debug.Log at normal level.
        /// </summary>
        private void Log(string message)
        {
            UnityEngine.Debug.Log(message);
        }
    }
}
