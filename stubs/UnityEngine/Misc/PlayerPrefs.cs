// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Small key/value settings, kept in PlayerPrefs.json under persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static readonly object s_Lock = new object();
        private static Dictionary<string, string> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_LoadedFrom = path;
                    s_Values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Each setter writes the whole file to disk at once in this stub, unlike Unity, which
        /// keeps changes in memory until Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { lock (s_Lock) { Values[key] = "s:" + value; Save(); } }
        public static void SetInt(string key, int value) { lock (s_Lock) { Values[key] = "i:" + value.ToString(CultureInfo.InvariantCulture); Save(); } }
        public static void SetFloat(string key, float value) { lock (s_Lock) { Values[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture); Save(); } }

        public static string GetString(string key) => GetString(key, string.Empty);
        public static string GetString(string key, string defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out string v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out string v) && v.StartsWith("i:") ? int.Parse(v.Substring(2), CultureInfo.InvariantCulture) : defaultValue;
        }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out string v) && v.StartsWith("f:") ? float.Parse(v.Substring(2), CultureInfo.InvariantCulture) : defaultValue;
        }

        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }

        /// <summary>Writes the file.</summary>
        public static void Save()
        {
            lock (s_Lock)
            {
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }
}
