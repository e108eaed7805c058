// Stand-in for Triangle.NET (Delaunay triangulation, Unity flavour), written from this project's calls.
using System;
using System.Collections.Generic;

namespace TriangleNet.Data
{
    /// <summary>A mesh vertex.</summary>
    public class Vertex
    {
        internal Vertex(int id, double x, double y)
        {
            this.id = id;
            this.x = x;
            this.y = y;
        }

        /// <summary>Vertex id.</summary>
        public int id { get; }

        /// <summary>X coordinate.</summary>
        public double x { get; }

        /// <summary>Y coordinate.</summary>
        public double y { get; }

        /// <summary>The vertex as a Unity vector (the same floats it was made from).</summary>
        public UnityEngine.Vector2 ToVector2() => new UnityEngine.Vector2((float)x, (float)y);
    }

    /// <summary>A mesh triangle.</summary>
    public class Triangle
    {
        private readonly Vertex[] _vertices;

        internal Triangle(int id, Vertex[] vertices)
        {
            this.id = id;
            _vertices = vertices;
        }

        /// <summary>Triangle id.</summary>
        public int id { get; }

        /// <summary>The three corners.</summary>
        public IEnumerable<Vertex> Vertices() => _vertices;

        /// <summary>Whether every edge is shorter than <paramref name="length"/>.</summary>
        public bool HasEdgesShorterThan(float length)
        {
            for (int i = 0; i < 3; i++)
            {
                var a = _vertices[i];
                var b = _vertices[(i + 1) % 3];
                double dx = a.x - b.x, dy = a.y - b.y;
                if (Math.Sqrt(dx * dx + dy * dy) >= length)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
