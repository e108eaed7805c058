using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Triangulates a simple polygon (one ring, no holes) by ear clipping. The triangles index the
    /// given points and are wound the same way for either ring orientation.
    /// </summary>
    public class Triangulator
    {
        private readonly Vector2[] _points;

        public Triangulator(Vector2[] points)
        {
            _points = points ?? new Vector2[0];
        }

        /// <summary>
        /// Three indices per triangle; empty for fewer than three points. A ring that cannot be
        /// clipped further (self-intersecting) returns the triangles found so far.
        /// </summary>
        public int[] Triangulate()
        {
            var indices = new List<int>();
            int n = _points.Length;
            if (n < 3)
                return indices.ToArray();

            var v = new int[n];
            bool counterClockwise = Area() > 0f;
            for (int i = 0; i < n; i++)
                v[i] = counterClockwise ? i : n - 1 - i;

            int nv = n;
            int count = 2 * nv;
            for (int m = 0, b = nv - 1; nv > 2;)
            {
                if (count-- <= 0)
                    break;

                int a = b;
                if (nv <= a) a = 0;
                b = a + 1;
                if (nv <= b) b = 0;
                int c = b + 1;
                if (nv <= c) c = 0;

                if (Snip(a, b, c, nv, v))
                {
                    indices.Add(v[a]);
                    indices.Add(v[b]);
                    indices.Add(v[c]);
                    m++;
                    for (int s = b, t = b + 1; t < nv; s++, t++)
                        v[s] = v[t];
                    nv--;
                    count = 2 * nv;
                }
            }

            indices.Reverse();
            return indices.ToArray();
        }

        /// <summary>Signed area: positive for a counter-clockwise ring.</summary>
        private float Area()
        {
            int n = _points.Length;
            float area = 0f;
            for (int p = n - 1, q = 0; q < n; p = q++)
            {
                area += _points[p].x * _points[q].y - _points[q].x * _points[p].y;
            }
            return area * 0.5f;
        }

        /// <summary>True when the corner a-b-c is convex and no other point lies inside it.</summary>
        private bool Snip(int u, int v, int w, int n, int[] indices)
        {
            Vector2 a = _points[indices[u]];
            Vector2 b = _points[indices[v]];
            Vector2 c = _points[indices[w]];
            if (Mathf.Epsilon > ((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)))
                return false;
            for (int p = 0; p < n; p++)
            {
                if (p == u || p == v || p == w)
                    continue;
                if (InsideTriangle(a, b, c, _points[indices[p]]))
                    return false;
            }
            return true;
        }

        private static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            float abp = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
            float bcp = (c.x - b.x) * (p.y - b.y) - (c.y - b.y) * (p.x - b.x);
            float cap = (a.x - c.x) * (p.y - c.y) - (a.y - c.y) * (p.x - c.x);
            return abp >= 0f && bcp >= 0f && cap >= 0f;
        }
    }
}
