// Stand-in for LibTessDotNet (polygon tessellation), written from this project's calls.
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.Triangulate.Polygon;

namespace LibTessDotNet
{
    /// <summary>A position in the plane (Z is carried along).</summary>
    public struct Vec3
    {
        /// <summary>X.</summary>
        public float X;
        /// <summary>Y.</summary>
        public float Y;
        /// <summary>Z.</summary>
        public float Z;

        /// <summary>Creates the position.</summary>
        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>One vertex of a contour.</summary>
    public struct ContourVertex
    {
        /// <summary>The vertex position.</summary>
        public Vec3 Position;
        /// <summary>Caller data carried with the vertex.</summary>
        public object Data;
    }

    /// <summary>
    /// Tessellates contours into triangles by the even-odd rule: the first contour is the outline,
    /// contours inside it are holes. Output: <see cref="Vertices"/> and, three per triangle,
    /// <see cref="Elements"/> indexing them.
    /// </summary>
    public class Tess
    {
        private static readonly GeometryFactory Factory = new GeometryFactory();
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();

        /// <summary>The output vertices.</summary>
        public ContourVertex[] Vertices { get; private set; } = new ContourVertex[0];

        /// <summary>The output triangles, as three vertex indices each.</summary>
        public int[] Elements { get; private set; } = new int[0];

        /// <summary>Number of output triangles.</summary>
        public int ElementCount => Elements.Length / 3;

        /// <summary>Adds a closed contour (the last point need not repeat the first).</summary>
        public void AddContour(ContourVertex[] vertices)
        {
            if (vertices != null && vertices.Length >= 3)
            {
                _contours.Add((ContourVertex[])vertices.Clone());
            }
        }

        /// <summary>Tessellates the contours added so far.</summary>
        public void Tessellate()
        {
            var vertices = new List<ContourVertex>();
            var elements = new List<int>();
            var index = new Dictionary<(double, double), int>();
            foreach (var polygon in BuildPolygons())
            {
                var triangles = PolygonTriangulator.Triangulate(polygon);
                for (int t = 0; t < triangles.NumGeometries; t++)
                {
                    var ring = ((Polygon)triangles.GetGeometryN(t)).ExteriorRing.Coordinates;
                    for (int k = 0; k < 3; k++)
                    {
                        var key = (ring[k].X, ring[k].Y);
                        if (!index.TryGetValue(key, out int i))
                        {
                            i = vertices.Count;
                            index[key] = i;
                            vertices.Add(new ContourVertex { Position = new Vec3((float)ring[k].X, (float)ring[k].Y, 0f) });
                        }
                        elements.Add(i);
                    }
                }
            }
            Vertices = vertices.ToArray();
            Elements = elements.ToArray();
        }

        /// <summary>Clears contours and output so the instance can be used again.</summary>
        public void Reset()
        {
            _contours.Clear();
            Vertices = new ContourVertex[0];
            Elements = new int[0];
        }

        private IEnumerable<Polygon> BuildPolygons()
        {
            if (_contours.Count == 0)
            {
                yield break;
            }
            Geometry area = null;
            foreach (var contour in _contours)
            {
                Geometry ring = Factory.CreatePolygon(Closed(contour)).Buffer(0);
                area = area == null ? ring : area.SymmetricDifference(ring);
            }
            for (int i = 0; i < area.NumGeometries; i++)
            {
                if (area.GetGeometryN(i) is Polygon polygon && !polygon.IsEmpty)
                {
                    yield return polygon;
                }
            }
        }

        private static Coordinate[] Closed(ContourVertex[] contour)
        {
            var coordinates = contour.Select(v => new Coordinate(v.Position.X, v.Position.Y)).ToList();
            if (!coordinates[0].Equals2D(coordinates[coordinates.Count - 1]))
            {
                coordinates.Add(coordinates[0].Copy());
            }
            return coordinates.ToArray();
        }
    }
}
