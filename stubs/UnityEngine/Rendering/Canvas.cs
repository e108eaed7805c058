// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>How a canvas is placed.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>Extra vertex channels of a canvas.</summary>
    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16
    }

    /// <summary>The root of UI elements; a root canvas in screen space covers the screen (divided by its scale factor).</summary>
    public sealed class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private float m_ScaleFactor = 1f;

        public delegate void WillRenderCanvases();

        /// <summary>Raised by ForceUpdateCanvases (layout hooks).</summary>
        public static event WillRenderCanvases willRenderCanvases;

        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        /// <summary>The UI's scale; a root screen space overlay canvas takes it as its transform's scale, as in Unity.</summary>
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = value > 0f ? value : 1f;
                if (m_RenderMode == RenderMode.ScreenSpaceOverlay && isRootCanvas) transform.localScale = Vector3.one * m_ScaleFactor;
            }
        }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public bool pixelPerfect { get; set; }
        public int targetDisplay { get; set; }
        /// <summary>
        /// Always 0 here, where Unity gives each canvas its place in the draw order.
        /// </summary>
        public int renderOrder => 0;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public float normalizedSortingGridSize { get; set; } = 0.1f;

        /// <summary>True when no parent has an enabled canvas.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) return false;
                }
                return true;
            }
        }

        /// <summary>The outermost canvas above (or this).</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) root = c;
                }
                return root;
            }
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>Size of a root canvas: the screen over the scale factor (world space: its own size delta).</summary>
        internal Vector2 RootSize()
        {
            if (m_RenderMode == RenderMode.WorldSpace) return ((RectTransform)transform).sizeDelta;
            return new Vector2(Screen.width / m_ScaleFactor, Screen.height / m_ScaleFactor);
        }

        /// <summary>Runs the layout hooks.</summary>
        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();

        /// <summary>
        /// Builds a new material on every call, so two calls never return the same object, while
        /// Unity hands back one shared built-in material.
        /// </summary>
        public static Material GetDefaultCanvasMaterial() => new Material(Shader.Find("UI/Default"));
        public static Material GetETC1SupportedCanvasMaterial() => GetDefaultCanvasMaterial();
    }

    /// <summary>Alpha and interaction of a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => m_BlocksRaycasts;
    }

    /// <summary>What a UI element hands to the canvas: colour, alpha, material, mesh; kept as set.</summary>
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private Color m_Color = Color.white;
        [NonSerialized] private readonly List<Material> m_Materials = new List<Material>();
        [NonSerialized] private Mesh m_Mesh;

        public bool cull { get; set; }
        public bool cullTransparentMesh { get; set; }
        public bool hasMoved => false;
        public int absoluteDepth => 0;
        public int relativeDepth => 0;
        public bool hasPopInstruction { get; set; }
        public int popMaterialCount { get; set; }
        public int materialCount { get => m_Materials.Count; set { while (m_Materials.Count < value) m_Materials.Add(null); } }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                a *= g.alpha;
                if (g.ignoreParentGroups) break;
            }
            return a;
        }
        public void SetMaterial(Material material, int index)
        {
            materialCount = Math.Max(materialCount, index + 1);
            m_Materials[index] = material;
        }
        public void SetMaterial(Material material, Texture texture) => SetMaterial(material, 0);
        public Material GetMaterial() => m_Materials.Count > 0 ? m_Materials[0] : null;
        public Material GetMaterial(int index) => index < m_Materials.Count ? m_Materials[index] : null;
        /// <summary>
        /// The texture is dropped here, while Unity draws the mesh with it.
        /// </summary>
        public void SetTexture(Texture texture) { }
        public void SetMesh(Mesh mesh) => m_Mesh = mesh;
        public Mesh GetMesh() => m_Mesh;
        public void Clear()
        {
            m_Mesh = null;
            m_Materials.Clear();
        }
        /// <summary>
        /// Both clipping calls do nothing, so no rectangle ever clips the mesh, unlike Unity.
        /// </summary>
        public void EnableRectClipping(Rect rect) { }
        public void DisableRectClipping() { }
    }

    /// <summary>Font styles.</summary>
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    /// <summary>A font, by name; metrics are estimated from the size (no glyphs are rasterised).</summary>
    public sealed class Font : Object
    {
        public Font() : this("Arial") { }
        public Font(string name)
        {
            this.name = name;
            fontNames = new[] { name };
        }

        public string[] fontNames { get; set; }
        public int fontSize { get; set; } = 16;
        public int lineHeight => (int)Math.Ceiling(fontSize * 1.15f);
        public int ascent => fontSize;
        public bool dynamic => true;
        public Material material { get; set; }

        public static event Action<Font> textureRebuilt;

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames.Length > 0 ? fontnames[0] : "Arial") { fontSize = size, fontNames = fontnames };
        /// <summary>
        /// Always the single name Arial, where Unity lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial" };
        public static int GetMaxVertsForString(string str) => str.Length * 4 + 4;

        /// <summary>
        /// True for any character that is not a control character, with no glyph lookup, while
        /// Unity answers from the font's own characters.
        /// </summary>
        public bool HasCharacter(char c) => !char.IsControl(c);
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

    }
}
