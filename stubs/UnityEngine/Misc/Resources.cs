// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Text or bytes of a resource file.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        public TextAsset() : this(string.Empty) { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? Array.Empty<byte>(); }

        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    /// <summary>
    /// Loads assets from the Resources folder (Application.dataPath/Resources unless <see cref="Folder"/> is set):
    /// text files as TextAsset, images as Texture2D or Sprite, objects registered by the start with <see cref="Register"/>.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static string s_Folder;

        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".gif" };
        private static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".md", ".las" };

        /// <summary>The folder the resources are read from.</summary>
        public static string Folder
        {
            get => s_Folder ?? Path.Combine(Application.dataPath, "Resources");
            set
            {
                s_Folder = value;
                s_Cache.Clear();
            }
        }

        /// <summary>Makes an object loadable at the path (the start does this for assets built in code: fonts, prefabs...).</summary>
        public static void Register(string path, Object asset) => s_Registered[Normalize(path)] = asset;

        private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = Normalize(path);
            if (s_Registered.TryGetValue(key, out Object reg) && reg && systemTypeInstance.IsInstanceOfType(reg)) return reg;
            string cacheKey = key + "|" + systemTypeInstance.FullName;
            if (s_Cache.TryGetValue(cacheKey, out Object cached) && cached) return cached;
            Object loaded = LoadFile(key, systemTypeInstance);
            if (loaded != null) s_Cache[cacheKey] = loaded;
            return loaded;
        }

        private static Object LoadFile(string key, Type type)
        {
            string folder = Folder;
            if (!Directory.Exists(folder)) return null;
            string basePath = Path.Combine(folder, key.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(basePath);
            if (dir == null || !Directory.Exists(dir)) return null;
            string name = Path.GetFileName(basePath);
            // Unity paths have no extension; a name like "x.json" is the file "x.json.*" or "x.json" itself.
            IEnumerable<string> files = Directory.GetFiles(dir).Where(f =>
                string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
            foreach (string file in files)
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Object o = null;
                if (ImageExtensions.Contains(ext))
                {
                    if (type == typeof(Sprite))
                    {
                        Texture2D tex = LoadTexture(file, key);
                        o = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                        o.name = Path.GetFileNameWithoutExtension(file);
                    }
                    else if (type.IsAssignableFrom(typeof(Texture2D)))
                    {
                        o = LoadTexture(file, key);
                    }
                }
                else if ((TextExtensions.Contains(ext) || ext == string.Empty) && type.IsAssignableFrom(typeof(TextAsset)))
                {
                    o = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
                }
                else if ((ext == ".ttf" || ext == ".otf") && type.IsAssignableFrom(typeof(Font)))
                {
                    o = new Font(Path.GetFileNameWithoutExtension(file));
                }
                if (o != null) return o;
            }
            return null;
        }

        private static Texture2D LoadTexture(string file, string key)
        {
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(File.ReadAllBytes(file));
            tex.name = Path.GetFileNameWithoutExtension(file);
            return tex;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            List<Object> result = new List<Object>();
            string key = Normalize(path ?? string.Empty);
            foreach (KeyValuePair<string, Object> kv in s_Registered)
                if ((key.Length == 0 || kv.Key.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase) || kv.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) && type.IsInstanceOfType(kv.Value))
                    result.Add(kv.Value);
            string dir = Path.Combine(Folder, key);
            if (Directory.Exists(dir))
            {
                foreach (string f in Directory.GetFiles(dir).Select(f => Path.GetFileNameWithoutExtension(f)).Distinct())
                {
                    Object o = Load(key.Length == 0 ? f : key + "/" + f, type);
                    if (o != null && !result.Contains(o)) result.Add(o);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// The body is empty, so nothing is freed, unlike Unity, which unloads the asset from
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// This stub returns an operation that is already complete and frees nothing, unlike Unity,
        /// which unloads unused assets over the following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

}
