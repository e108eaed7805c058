// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader, found by name.</summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        internal Shader(string name) { this.name = name; }

        /// <summary>The shader of that name (each name is one shader here; nothing is compiled).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                // Any non-empty name yields a shader, made on first request and reused afterwards,
                // whereas Unity returns null when no shader of that name exists.
                if (!s_Shaders.TryGetValue(name, out Shader s) || !s) s_Shaders[name] = s = new Shader(name);
                return s;
            }
        }

        /// <summary>A number per property name.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        internal static string IdToName(int id)
        {
            lock (s_Ids)
            {
                foreach (KeyValuePair<string, int> kv in s_Ids)
                    if (kv.Value == id) return kv.Key;
                return "#" + id;
            }
        }

        /// <summary>
        /// Fixed values: every shader counts as supported and reports queue 2000, while Unity takes
        /// both from the shader and the platform.
        /// </summary>
        public bool isSupported => true;
        public int renderQueue => 2000;
        public static void SetGlobalFloat(string name, float value) => Globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => Globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => Globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => Globals[name] = value;
        internal static readonly Dictionary<string, object> Globals = new Dictionary<string, object>();
    }

    /// <summary>A shader with property values (colours, floats, textures, vectors, keywords), kept as set.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value;
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }

        internal Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        /// <summary>
        /// Always 1, where Unity counts the passes of the shader.
        /// </summary>
        public int passCount => 1;
        public string[] shaderKeywords { get => new List<string>(m_Keywords).ToArray(); set { m_Keywords.Clear(); foreach (string k in value) m_Keywords.Add(k); } }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        private T Get<T>(string name, T fallback) => m_Props.TryGetValue(name, out object v) && v is T t ? t : fallback;

        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.IdToName(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public int GetInteger(string name) => GetInt(name);
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(Shader.IdToName(nameID));
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        public void SetFloatArray(string name, float[] values) => m_Props[name] = values;
        public void SetFloatArray(string name, List<float> values) => m_Props[name] = values.ToArray();
        public void SetColorArray(string name, Color[] values) => m_Props[name] = values;
        public void SetColorArray(string name, List<Color> values) => m_Props[name] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => m_Props[name] = values;
        public void SetVectorArray(string name, List<Vector4> values) => m_Props[name] = values.ToArray();
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        /// <summary>
        /// True for every name once a shader is set, while Unity checks whether the shader declares
        /// the property.
        /// </summary>
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || (shader != null);
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, object> kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
        }
        /// <summary>
        /// Returns true without doing anything, whereas in Unity it activates that pass for the
        /// next draw.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    /// <summary>Per-renderer property overrides, kept as set.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();

        public bool isEmpty => m_Props.Count == 0;
        public void Clear() => m_Props.Clear();
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => m_Props.TryGetValue(name, out object v) && v is Color c ? c : Color.clear;
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => m_Props.TryGetValue(name, out object v) ? v as Texture : null;
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public void SetFloatArray(string name, float[] values) => m_Props[name] = values;
        public void SetVectorArray(string name, Vector4[] values) => m_Props[name] = values;
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.m_Props.Clear();
            foreach (KeyValuePair<string, object> kv in m_Props) other.m_Props[kv.Key] = kv.Value;
        }
    }
}
