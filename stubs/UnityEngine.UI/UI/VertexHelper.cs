// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Vertices and triangle indices of a UI mesh.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        /// <summary>Creates an empty helper.</summary>
        public VertexHelper()
        {
        }

        /// <summary>Removes every vertex and index.</summary>
        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        /// <summary>Number of vertices.</summary>
        public int currentVertCount => m_Vertices.Count;

        /// <summary>Number of indices.</summary>
        public int currentIndexCount => m_Indices.Count;

        /// <summary>Copies vertex i into vertex.</summary>
        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        /// <summary>Replaces vertex i.</summary>
        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        /// <summary>Adds a vertex.</summary>
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            var v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        /// <summary>Adds a vertex.</summary>
        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        /// <summary>Adds a triangle of three vertex indices.</summary>
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds a quad of four vertices as two triangles.</summary>
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++)
            {
                AddVert(verts[i]);
            }

            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>Adds a list of triangles, three vertices each.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null)
            {
                return;
            }

            int start = currentVertCount;
            for (int i = 0; i < verts.Count; i++)
            {
                m_Vertices.Add(verts[i]);
                m_Indices.Add(start + i);
            }
        }

        /// <summary>Writes the mesh as a list of triangles, three vertices each.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null)
            {
                return;
            }

            stream.Clear();
            foreach (var index in m_Indices)
            {
                stream.Add(m_Vertices[index]);
            }
        }

        /// <summary>Releases the lists.</summary>
        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>
    /// A component that changes a graphic's mesh.
    /// </summary>
    public interface IMeshModifier
    {
        /// <summary>Changes the mesh.</summary>
        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>
    /// Base of the mesh effects (Shadow, Outline and the project's own).
    /// </summary>
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized]
        private Graphic m_Graphic;

        /// <summary>The graphic on the same object.</summary>
        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                {
                    m_Graphic = GetComponent<Graphic>();
                }

                return m_Graphic;
            }
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }

            base.OnDisable();
        }

        /// <summary>Changes the mesh.</summary>
        public abstract void ModifyMesh(VertexHelper vh);
    }
}
