/*
 * Turns a projected 2D polygon into MeshData lying flat in the XZ plane. Without holes, the outer
 * ring is de-duplicated and simplified once it has more than 1000 points. It is then triangulated
 * by Triangulator and given per-vertex edge normals. With holes, the ring and holes go unreduced
 * to a pooled LibTessDotNet tessellator, and every normal points up. Both branches use the 2D
 * coordinates as uvs and store the unreduced rings for hit testing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using LibTessDotNet;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    public static class PolygonGeneration
    {
        private static Tess _tess;

        /// <summary>
        /// Maps 2D y to z, so the polygon sits at height 0.
        /// </summary>
        private static Vector3 ToVertex(Vector2 point) => new(point.x, 0, point.y);

        /// <summary>
        /// De-duplication always runs; Douglas-Peucker reduction with tolerance 0.01 runs only
        /// above 1000 remaining points.
        /// </summary>
        public static Vector2[] TryReducePointCount(Vector2[] points)
        {
            Vector2[] reducedVertices = RemovedDuplicatePoints(points);
            if (reducedVertices.Length <= 1000)
            {
                return reducedVertices;
            }

            return reducedVertices.DouglasPeuckerReduction(0.01);
        }

        private static Vector2[] RemovedDuplicatePoints(Vector2[] points)
        {
            var reducedPoints = MergePoints(points);
            RemoveLastPointIfSameAsFirst(reducedPoints);
            return reducedPoints.ToArray();
        }

        /// <summary>
        /// Drops consecutive repeats. points[0] is seeded and then compared with itself, so it is
        /// not doubled: [A,A,B,B,A] gives [A,B,A]. An empty array throws at points[0].
        /// </summary>
        static List<Vector2> MergePoints(Vector2[] points)
        {
            var reducedPoints = new List<Vector2>(points.Length) { points[0] };
            foreach (Vector2 p in points)
            {
                if (reducedPoints.Last() != p)
                {
                    reducedPoints.Add(p);
                }
            }

            return reducedPoints;
        }

        /// <summary>
        /// Removes only one closing point: [A,B,A] becomes [A,B]. A single-point list [A] becomes
        /// empty.
        /// </summary>
        static void RemoveLastPointIfSameAsFirst(List<Vector2> points)
        {
            var firstIndex = 0;
            var laskIndex = points.Count - 1;

            if (points[firstIndex] == points[laskIndex])
            {
                points.RemoveAt(laskIndex);
            }
        }

        /// <summary>
        /// Each normal starts as the bisector of the directions to the two neighbours. If the
        /// neighbours are opposite (a straight run), it is the perpendicular to the edge in the XZ
        /// plane. Its sign then follows the perpendicular of the chord from previous to next.
        /// orientation sums (x2 - x1)(z2 + z1) over the edges; a negative total flips every normal,
        /// tying the final direction to the ring's winding.
        /// </summary>
        private static Vector3[] GenerateNormals(Vector3[] vertices)
        {
            float orientation = 0;

            var normals = new Vector3[vertices.Length];
            for (var i = 0; i < vertices.Length; i++)
            {
                var previous = (i + vertices.Length - 1) % vertices.Length;
                var next = (i + 1) % vertices.Length;

                Vector3 v1 = vertices[previous];
                Vector3 v2 = vertices[next];
                Vector3 v = vertices[i];

                Vector3 dir1 = (v1 - v).normalized;
                Vector3 dir2 = (v2 - v).normalized;
                Vector3 normal = dir1 == -dir2 ? Vector3.Cross(dir2, Vector3.up) : (dir1 + dir2).normalized;

                Vector3 normalStraight = Vector3.Cross((v2 - v1).normalized, Vector3.up);
                normal *= Mathf.Sign(Vector3.Dot(normal, normalStraight));

                normals[i] = normal;
                orientation += (v2.x - v.x) * (v2.z + v.z);
            }

            // correct normals.
            if (orientation < 0)
            {
                Invert(normals);
            }

            return normals;
        }

        private static void Invert(Vector3[] normals)
        {
            for (var i = 0; i < normals.Length; i++)
            {
                normals[i] = -normals[i];
            }
        }

        public static MeshData GenerateMeshDataWithHoles(Vector2[] outerRing, List<Vector2[]> holes)
        {
            // True for a null or an empty hole list.
            if (holes is not { Count: not 0 })
            {
                var reducedRing = TryReducePointCount(outerRing);
                
                var vertices = new Vector3[reducedRing.Length];
                for (int i = 0; i < reducedRing.Length; i++)
                    vertices[i] = ToVertex(reducedRing[i]);
                // Triangle indices refer to reducedRing positions, which match the vertices array
                // one to one.
                var triangles = new Triangulator(reducedRing).Triangulate();
                var uvs = reducedRing;
                var normals = GenerateNormals(vertices);
                // The original outerRing, not the reduced one, is kept for Intersects2D.
                var meshData = new MeshData(vertices, triangles, uvs, normals, outerRing, holes);
                return meshData;
            }

            Tess tess = TessPool.Get();
            tess.AddContour(ToContourVertices(outerRing));
            for (int i = 0; i < holes.Count; i++)
            {
                tess.AddContour(ToContourVertices(holes[i]));
            }

            // Holes are cut out by the tessellator's winding rule from the separate contours. Its
            // output vertices replace the input points, so there is no reduction on this path.
            tess.Tessellate();

            var newVertices = new Vector3[tess.Vertices.Length];
            var newUvs = new Vector2[tess.Vertices.Length];
            var newNormals = new Vector3[tess.Vertices.Length];

            for (int i = 0; i < newVertices.Length; i++)
            {
                var position = tess.Vertices[i].Position;
                newVertices[i] = new Vector3(position.X, 0, position.Y);
                newUvs[i] = new Vector2(position.X, position.Y);
                newNormals[i] = Vector3.up;
            }

            var newTriangles = new int[tess.Elements.Length];
            // Vertices and Elements are copied before Release, because Release resets the
            // tessellator for reuse by the next caller.
            Array.Copy(tess.Elements, newTriangles, newTriangles.Length);

            TessPool.Release(tess);

            return new MeshData(newVertices, newTriangles, newUvs, newNormals, outerRing, holes);
        }

        static ContourVertex[] ToContourVertices(Vector2[] points)
        {
            var vertices = new ContourVertex[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                vertices[i].Position.X = points[i].x;
                vertices[i].Position.Y = points[i].y;
                vertices[i].Position.Z = 0;
            }

            return vertices;
        }
    }

    /// <summary>
    /// Static stack of tessellators shared by all callers. Release resets each one before pushing
    /// it, so Get returns either a reset or a new instance.
    /// </summary>
    public static class TessPool
    {
        static readonly Stack<Tess> Pool = new();

        public static Tess Get() => Pool.Count > 0 ? Pool.Pop() : new Tess();

        public static void Release(Tess tess)
        {
            tess.Reset();
            Pool.Push(tess);
        }
    }
}
