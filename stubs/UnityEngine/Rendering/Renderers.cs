// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Base of the renderers: materials and visibility, kept as set (nothing is drawn).</summary>
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = Array.Empty<Material>();
        [SerializeField] private bool m_Enabled = true;
        [NonSerialized] private MaterialPropertyBlock m_Block;
        [NonSerialized] private bool m_Instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Here this only checks that the renderer is enabled and its object active; in Unity it
        /// means that some camera currently sees the renderer.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        /// <summary>
        /// The sorting layer ID and name are stored separately here, so setting one leaves the
        /// other unchanged; in Unity they refer to the same layer.
        /// </summary>
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public bool allowOcclusionWhenDynamic { get; set; } = true;

        /// <summary>The shared material (the first).</summary>
        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value != null ? (Material[])value.Clone() : Array.Empty<Material>();
        }

        /// <summary>
        /// This renderer's own copy of its material (made on first use, as Unity does); a renderer without a
        /// material gets a new default one, as in Unity.
        /// </summary>
        public Material material
        {
            get
            {
                MakeInstances();
                if (sharedMaterial == null) sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
                return m_Materials[0];
            }
            set
            {
                sharedMaterial = value;
                m_Instanced = false;
            }
        }

        public Material[] materials
        {
            get
            {
                MakeInstances();
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                m_Instanced = false;
            }
        }

        private void MakeInstances()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
            {
                if (m_Materials[i] == null) continue;
                Material copy = new Material(m_Materials[i]);
                copy.name = m_Materials[i].name + " (Instance)";
                m_Materials[i] = copy;
            }
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(m_Materials);
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_Block = null;
                return;
            }
            m_Block = new MaterialPropertyBlock();
            properties.CopyTo(m_Block);
        }
        /// <summary>
        /// The material index is ignored here, so the block applies to the whole renderer; Unity
        /// keeps a separate block for each material.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            m_Block?.CopyTo(dest);
        }
        public bool HasPropertyBlock() => m_Block != null;

        /// <summary>World bounds of what it shows.</summary>
        public virtual Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                return TransformBounds(transform, local);
            }
        }

        public Bounds localBounds => LocalBounds();

        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        internal static Bounds TransformBounds(Transform t, Bounds local)
        {
            if (t == null) return local;
            Matrix4x4 m = t.localToWorldMatrix;
            Vector3 c = local.center, e = local.extents;
            Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                b.Encapsulate(m.MultiplyPoint3x4(corner));
            }
            return b;
        }
    }

    /// <summary>Holds the mesh a MeshRenderer shows.</summary>
    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private bool m_Instanced;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                m_Instanced = false;
            }
        }

        /// <summary>This filter's own copy of its mesh (made on first use).</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_Instanced = true;
                }
                else if (!m_Instanced)
                {
                    m_Mesh = Instantiate(m_Mesh);
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Instanced = true;
            }
        }
    }

    /// <summary>Shows the MeshFilter's mesh.</summary>
    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }

        internal override Bounds LocalBounds()
        {
            MeshFilter f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds();
        }
    }

    /// <summary>Shows a skinned mesh (its materials kept as set).</summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>Shows a sprite.</summary>
    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds LocalBounds() => m_Sprite != null ? m_Sprite.bounds : base.LocalBounds();
    }

    /// <summary>Line texture modes.</summary>
    public enum LineTextureMode
    {
        Stretch,
        Tile,
        DistributePerSegment,
        RepeatPerSegment
    }

    /// <summary>Line alignment.</summary>
    public enum LineAlignment
    {
        View,
        TransformZ
    }

    /// <summary>A polyline with widths and colours, kept as set.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] m_Positions = Array.Empty<Vector3>();
        [SerializeField] private bool m_UseWorldSpace = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set
            {
                Vector3[] p = m_Positions;
                Array.Resize(ref p, Math.Max(0, value));
                m_Positions = p;
            }
        }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public bool generateLightingData { get; set; }

        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(positions, m_Positions, n);
        }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        /// <summary>
        /// This does nothing here, so every point is kept; Unity removes points that lie within the
        /// tolerance of the line.
        /// </summary>
        public void Simplify(float tolerance) { }

        internal override Bounds LocalBounds()
        {
            if (m_Positions.Length == 0) return base.LocalBounds();
            Bounds b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            return b;
        }

        public override Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                return m_UseWorldSpace ? local : TransformBounds(transform, local);
            }
        }
    }

    /// <summary>A colour gradient of colour and alpha keys.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// The getter hands out the gradient's own array, so editing its elements changes the
        /// gradient. Unity returns a copy of the keys instead.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set => m_ColorKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set => m_AlphaKeys = value.OrderBy(k => k.time).ToArray(); }
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>The colour at time t in 0..1 (blended or fixed by mode).</summary>
        public Color Evaluate(float time)
        {
            Color c = EvalColor(time);
            c.a = EvalAlpha(time);
            return c;
        }

        private Color EvalColor(float t)
        {
            if (m_ColorKeys.Length == 0) return Color.white;
            if (t <= m_ColorKeys[0].time) return m_ColorKeys[0].color;
            for (int i = 1; i < m_ColorKeys.Length; i++)
            {
                if (t <= m_ColorKeys[i].time)
                {
                    if (mode == GradientMode.Fixed) return m_ColorKeys[i].color;
                    float f = Mathf.InverseLerp(m_ColorKeys[i - 1].time, m_ColorKeys[i].time, t);
                    return Color.Lerp(m_ColorKeys[i - 1].color, m_ColorKeys[i].color, f);
                }
            }
            return m_ColorKeys[m_ColorKeys.Length - 1].color;
        }

        private float EvalAlpha(float t)
        {
            if (m_AlphaKeys.Length == 0) return 1f;
            if (t <= m_AlphaKeys[0].time) return m_AlphaKeys[0].alpha;
            for (int i = 1; i < m_AlphaKeys.Length; i++)
            {
                if (t <= m_AlphaKeys[i].time)
                {
                    if (mode == GradientMode.Fixed) return m_AlphaKeys[i].alpha;
                    float f = Mathf.InverseLerp(m_AlphaKeys[i - 1].time, m_AlphaKeys[i].time, t);
                    return Mathf.Lerp(m_AlphaKeys[i - 1].alpha, m_AlphaKeys[i].alpha, f);
                }
            }
            return m_AlphaKeys[m_AlphaKeys.Length - 1].alpha;
        }
    }

    /// <summary>Gradient blending.</summary>
    public enum GradientMode
    {
        Blend,
        Fixed
    }

    /// <summary>A colour key of a gradient.</summary>
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    /// <summary>An alpha key of a gradient.</summary>
    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

}
