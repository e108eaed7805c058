// Stand-in for Triangle.NET (Delaunay triangulation, Unity flavour), written from this project's calls.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate;
using Triangle = TriangleNet.Data.Triangle;
using Vertex = TriangleNet.Data.Vertex;

namespace TriangleNet
{
    /// <summary>
    /// A Delaunay triangulation of a point set.
    /// </summary>
    public class Mesh
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();

        /// <summary>The triangles by id.</summary>
        public Dictionary<int, Triangle> triangles { get; } = new Dictionary<int, Triangle>();

        private readonly Dictionary<int, Vertex> vertices = new Dictionary<int, Vertex>();

        /// <summary>Triangulates the points (repeated points count once).</summary>
        public void Triangulate(IEnumerable<UnityEngine.Vector2> points)
        {
            triangles.Clear();
            vertices.Clear();
            var byPosition = new Dictionary<(double, double), Vertex>();
            foreach (var p in points)
            {
                var key = ((double)p.x, (double)p.y);
                if (!byPosition.ContainsKey(key))
                {
                    var vertex = new Vertex(vertices.Count, p.x, p.y);
                    byPosition[key] = vertex;
                    vertices[vertex.id] = vertex;
                }
            }
            if (vertices.Count < 3)
            {
                return;
            }

            var builder = new DelaunayTriangulationBuilder();
            builder.SetSites(vertices.Values.Select(v => new Coordinate(v.x, v.y)).ToArray());
            var result = builder.GetTriangles(Factory);
            for (int i = 0; i < result.NumGeometries; i++)
            {
                var ring = ((Polygon)result.GetGeometryN(i)).ExteriorRing.Coordinates;
                var corners = new Vertex[3];
                for (int k = 0; k < 3; k++)
                {
                    corners[k] = byPosition[(ring[k].X, ring[k].Y)];
                }
                // Triangle ids in this stub follow the order in which NetTopologySuite returns the
                // triangles, and corners follow its ring order, so neither need match the ids or
                // orientation Triangle.NET gives.
                triangles[triangles.Count] = new Triangle(triangles.Count, corners);
            }
        }
    }
}
