// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>Index buffer widths.</summary>
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }

    /// <summary>Shadow casting modes.</summary>
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }

}

namespace UnityEngine
{
    /// <summary>Kinds of mesh topology.</summary>
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    /// <summary>Vertex and index data, kept as set; bounds and normals computed from it.</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();
        private Vector3[] m_Normals = Array.Empty<Vector3>();
        private Vector4[] m_Tangents = Array.Empty<Vector4>();
        private Vector2[] m_UV = Array.Empty<Vector2>();
        private Vector2[] m_UV2 = Array.Empty<Vector2>();
        private Color[] m_Colors = Array.Empty<Color>();
        private List<int[]> m_SubMeshes = new List<int[]> { Array.Empty<int>() };
        private List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        private Bounds m_Bounds;

        public Mesh() { }

        public Rendering.IndexFormat indexFormat { get; set; }
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(Array.Empty<int>()); m_Topologies.Add(MeshTopology.Triangles); }
                while (m_SubMeshes.Count > value && m_SubMeshes.Count > 1) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topologies.RemoveAt(m_Topologies.Count - 1); }
            }
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); RecalculateBounds(); }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : Array.Empty<Vector3>(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = value != null ? (Vector4[])value.Clone() : Array.Empty<Vector4>(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>(); }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = value != null ? (Vector2[])value.Clone() : Array.Empty<Vector2>(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value != null ? (Color[])value.Clone() : Array.Empty<Color>(); }
        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set => m_Colors = value != null ? value.Select(c => (Color)c).ToArray() : Array.Empty<Color>();
        }
        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(s => s).ToArray();
            set { m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : Array.Empty<int>() }; m_Topologies = new List<MeshTopology> { MeshTopology.Triangles }; RecalculateBounds(); }
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = Array.Empty<Vector3>();
            m_Normals = Array.Empty<Vector3>();
            m_Tangents = Array.Empty<Vector4>();
            m_UV = Array.Empty<Vector2>();
            m_UV2 = Array.Empty<Vector2>();
            m_Colors = Array.Empty<Color>();
            m_SubMeshes = new List<int[]> { Array.Empty<int>() };
            m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = new Bounds();
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channels 0 and 1 are stored, and other channels are silently dropped, while
            // Unity keeps eight UV channels.
            if (channel == 0) uv = uvs.ToArray();
            else if (channel == 1) uv2 = uvs.ToArray();
        }
        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel == 0) uv = uvs;
            else if (channel == 1) uv2 = uvs;
        }
        /// <summary>
        /// Any channel other than 0 reads the second set, unlike Unity, which returns that
        /// channel's own data.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> result) { result.Clear(); result.AddRange(channel == 0 ? m_UV : m_UV2); }
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents.ToArray();

        public void SetTriangles(int[] tris, int submesh) => SetIndices(tris, MeshTopology.Triangles, submesh);
        /// <summary>
        /// calculateBounds is ignored, and no index setter here updates the bounds, while Unity
        /// recalculates them when calculateBounds is true, its default.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) => SetTriangles(tris, submesh);
        public void SetTriangles(List<int> tris, int submesh) => SetTriangles(tris.ToArray(), submesh);
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) => SetTriangles(tris.ToArray(), submesh);
        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public void GetTriangles(List<int> result, int submesh) { result.Clear(); result.AddRange(m_SubMeshes[submesh]); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = (int[])indices.Clone();
            m_Topologies[submesh] = topology;
        }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) => SetIndices(indices.ToArray(), topology, submesh);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices.ToArray(), topology, submesh);
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public MeshTopology GetTopology(int submesh) => m_Topologies[submesh];

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted vertex normals of the triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_Topologies[s] != MeshTopology.Triangles) continue;
                int[] t = m_SubMeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 fn = Vector3.Cross(b - a, c - a);
                    n[t[i]] += fn;
                    n[t[i + 1]] += fn;
                    n[t[i + 2]] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>
        /// Every vertex gets the same tangent (1, 0, 0, 1) whatever its normal or UVs, while Unity
        /// derives tangents from the normals and UVs.
        /// </summary>
        public void RecalculateTangents()
        {
            m_Tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < m_Tangents.Length; i++) m_Tangents[i] = new Vector4(1f, 0f, 0f, 1f);
        }

        public void Optimize() { }
        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing, so isReadable stays true even with markNoLongerReadable set, while in
        /// Unity that frees the CPU copy and makes the mesh unreadable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

    }

}
