/*
 * Builds a triangle list from a 3D point cloud. Points are projected onto XY by dropping z and
 * triangulated with TriangleNet. Triangles are filtered by HasEdgesShorterThan against a
 * spacing-based limit, and each vertex is mapped back to its 3D point, three per triangle.
 */
#nullable enable
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Data;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public static class PointCloudTriangulator
    {
        public static Vector3[] Triangulate(Vector3[] points3D)
        {
            return GroupOriginalPointsByTriangles(points3D, FilterOutBadTriangles(Triangulate(points3D.Select(ProjectTo2D)), points3D)).ToArray();
        }

        private static Vector2 ProjectTo2D(Vector3 original)
        {
            return new Vector2(original.x, original.y);
        }

        private static IEnumerable<Triangle> Triangulate(IEnumerable<Vector2> points2D)
        {
            var mesh = new TriangleNet.Mesh();
            mesh.Triangulate(points2D);

            return mesh.triangles.Values;
        }

        private static IEnumerable<Triangle> FilterOutBadTriangles(IEnumerable<Triangle> allTriangles, Vector3[] points3D)
        {
            var maxEdgeLength = MaxTriangleEdgeLength(points3D);

            return allTriangles.Where(triangle => triangle.HasEdgesShorterThan(maxEdgeLength));
        }

        /// <summary>
        /// Uses the distance between the first two points as the spacing and returns that square's
        /// diagonal plus ten percent; a spacing of 10 gives about 15.56.
        /// </summary>
        private static float MaxTriangleEdgeLength(Vector3[] points)
        {
            var spacing = Vector3.Distance(points[0], points[1]);

            return Mathf.Sqrt(spacing * spacing + spacing * spacing) * 1.1f;
        }

        private static IEnumerable<Vector3> GroupOriginalPointsByTriangles(Vector3[] points3D, IEnumerable<Triangle> triangles)
        {
            // Points that share x and y give duplicate keys, which makes ToDictionary throw.
            var points3DWithProjectedPoints2D = points3D.ToDictionary(ProjectTo2D);

            return triangles
                .SelectMany(triangle => triangle.Vertices())
                .Select(vertex => points3DWithProjectedPoints2D[vertex.ToVector2()]);
        }
    }
}
