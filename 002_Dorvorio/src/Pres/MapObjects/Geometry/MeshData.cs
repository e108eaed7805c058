/*
 * Holds the mesh arrays for one flat polygon together with its projected outer ring and holes,
 * builds them from lat/lon polygons, and answers 2D point-in-polygon queries. Create narrows each
 * LatLonPolygon's coordinates to floats, projects the ring and every hole to Mercator, and hands
 * them to PolygonGeneration for triangulation. The getters return the stored arrays themselves, so
 * NormalizeUvs changes what GetUvs, GetMeshUvs and a later AssignTo see. Hit tests use the rings
 * as given, not the triangulated vertices.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.Utils;
using GeoJSON.Net.Geometry;
using Dorvorio.Pres.MonoBehaviours.Map.Content;
using Mapbox.Utils;
using LibTessDotNet;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    public class MeshData : IPolygon3D
    {
        readonly Vector3[] _vertices;
        readonly int[] _triangles;
        readonly Vector2[] _uvs;
        readonly Vector3[] _normals;

        public int VertexCount => _vertices.Length;
        public Vector3 this[int index] => _vertices[index];

        public OriginalPolygon OriginalPolygon { get; }

        public MeshData(Vector3[] vertices, int[] triangles, Vector2[] uvs, Vector3[] normals, Vector2[] outerRing, List<Vector2[]> holes)
        {
            _vertices = vertices.CreateCopy();
            _triangles = triangles.CreateCopy();
            _uvs = uvs.CreateCopy();
            _normals = normals.CreateCopy();

            OriginalPolygon = new OriginalPolygon(outerRing, holes);
        }

        public void AssignTo(Mesh mesh)
        {
            // Clearing first keeps the old triangle indices from being checked against a new
            // vertex count. RecalculateNormals then replaces the normals assigned just before.
            mesh.Clear();
            mesh.vertices = _vertices;
            mesh.triangles = _triangles;
            mesh.uv = _uvs;
            mesh.normals = _normals;
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
        }

        public Vector2[] GetMeshUvs() => _uvs;
        public Vector3[] GetMeshNormals() => _normals;

        /// <summary>
        /// Yields one MeshData per input polygon, in the same order. An empty input gives an empty
        /// array.
        /// </summary>
        static MeshData[] CreateWithHoles(LatLonPolygon[] polygons)
        {
            var length = polygons.Length;
            MeshData[] meshDatas = new MeshData[length];

            for (int i = 0; i < length; i++)
            {
                LatLonPolygon polygon = polygons[i];
                // Vertices are narrowed to float before projection, so the Mercator step works on
                // float values.
                Vector2[] vertices = ConvertVertices(polygon.Vertices.ToList()).LatLonToMercatorMapbox();
                var holes = new List<Vector2[]>(polygon.Holes.Count);

                for (int j = 0; j < polygon.Holes.Count; j++)
                {
                    holes.Add(ConvertVertices(polygon.Holes[j]).LatLonToMercatorMapbox());
                }

                meshDatas[i] = PolygonGeneration.GenerateMeshDataWithHoles(vertices, holes);
            }

            return meshDatas;
        }

        static Vector2[] ConvertVertices(IList<Vector2d> vertices)
        {
            int count = vertices.Count;
            var convertedVertices = new Vector2[count];
            for (int d = 0; d < count; d++)
            {
                convertedVertices[d] = new Vector2((float)vertices[d].x, (float)vertices[d].y);
            }

            return convertedVertices;
        }

        public static MeshData[] Create(IGeometryObject geometry) => CreateWithHoles(LatLonPolygon.FromGeometry(geometry));
        public static MeshData[] Create(LatLonPolygon[] polygons) => CreateWithHoles(polygons);

        /// <summary>
        /// Rescales the uvs in place to 0..1 over their bounding box. For example, x values
        /// spanning 10 to 30 put x = 20 at 0.5. If every uv shares one x (or y), that range is 0
        /// and the division yields NaN. An empty array is left untouched.
        /// </summary>
        public void NormalizeUvs()
        {
            var minX = float.MaxValue;
            var minY = float.MaxValue;
            var maxX = float.MinValue;
            var maxY = float.MinValue;

            foreach (var uv in _uvs)
            {
                minX = Mathf.Min(minX, uv.x);
                minY = Mathf.Min(minY, uv.y);
                maxX = Mathf.Max(maxX, uv.x);
                maxY = Mathf.Max(maxY, uv.y);
            }

            var rangeX = maxX - minX;
            var rangeY = maxY - minY;

            for (int i = 0; i < _uvs.Length; i++)
            {
                _uvs[i] = new Vector2((_uvs[i].x - minX) / rangeX, (_uvs[i].y - minY) / rangeY);
            }
        }

        /// <summary>
        /// True if any polygon contains the position; false for an empty array.
        /// </summary>
        public static bool Intersects(MeshData[] polygons, Vector2 position) => polygons.Any(x => x.Intersects2D(position));

        /// <summary>
        /// True when the projected position lies inside the original outer ring and in none of
        /// its holes.
        /// </summary>
        public bool Intersects2D(Vector2 position)
        {
            if (!RingContains(OriginalPolygon.OuterRing, position)) return false;
            return OriginalPolygon.Holes == null || !OriginalPolygon.Holes.Any(hole => RingContains(hole, position));
        }

        /// <summary>
        /// Even-odd ray cast: a ray from p towards +x flips inside at each edge it crosses. The
        /// crossing test guarantees a.y != b.y before the division. For the square
        /// (0,0),(1,0),(1,1),(0,1) and p = (0.5,0.5), only the edges at x = 0 and x = 1 straddle y
        /// = 0.5. Only x = 1 lies right of p, so the result is true. Rings with fewer than 3 points
        /// never contain anything.
        /// </summary>
        private static bool RingContains(Vector2[] ring, Vector2 p)
        {
            if (ring == null || ring.Length < 3) return false;
            var inside = false;
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                var a = ring[i];
                var b = ring[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }

        public Vector3[] GetVertices() => _vertices;

        public int[] GetTriangles() => _triangles;

        public Vector2[] GetUvs() => _uvs;

        public Vector3[] GetNormals() => _normals;
    }

    /// <summary>
    /// Holes can be null when a polygon without holes was built, which Intersects2D allows for.
    /// </summary>
    public struct OriginalPolygon
    {
        public Vector2[] OuterRing;
        public List<Vector2[]> Holes;

        public OriginalPolygon(Vector2[] outerRing, List<Vector2[]> holes)
        {
            OuterRing = outerRing;
            Holes = holes;
        }
    }
}
