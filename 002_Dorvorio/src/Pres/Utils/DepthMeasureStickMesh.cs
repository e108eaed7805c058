/*
 * Builds a Unity mesh for a square vertical column showing depth. It has a cap at y = 0, one
 * four-sided segment per color-table entry and a bottom cap at the deepest restricted depth. No
 * vertex is shared: every triangle lists its own three points and the indexes are simply 0..n-1.
 * MakeUvs must therefore emit UVs in the order Points emits vertices, which is 6 for the top, 24
 * per entry, then 6 for the bottom.
 */
using System.Linq;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    public class DepthMeasureStickMesh
    {
        private readonly ColorTable _colorTable;
        private readonly ColorTableUvs _colorTableUvs;
        private readonly int _thickness;
        private readonly Vector3 _scale;

        public DepthMeasureStickMesh(ColorTable colorTable, int thickness, Vector3 scale)
        {
            _colorTable = colorTable;
            _colorTableUvs = new ColorTableUvs(_colorTable);
            _thickness = thickness;
            _scale = scale;
        }
    
        public Mesh AsUnityMesh()
        {
            var points = Points();
            return AsUnityMesh(points);
        }

        private Mesh AsUnityMesh(Vector3[] points)
        {
            var mesh = new Mesh
            {
                vertices = AdjustPoints(points),
                triangles = SequentialIndexesFor(points),
                uv = MakeUvs()
            };
            // Since no vertex is shared, each face gets flat normals from its own triangles.
            mesh.RecalculateNormals();
            return mesh;
        }

        private Vector3[] Points()
        {
            // Integer division means odd thicknesses are off-centre. Thickness 5 gives left = -2
            // and right = 3.
            var left = -_thickness / 2;
            var right = left + _thickness;
            var front = -_thickness / 2;
            var back = front + _thickness;
            var zRanges = RestrictedZRanges();
            var top = 0;
            // Depth becomes negative Y, so the smallest To is the deepest point. An empty color
            // table makes Min throw.
            var bottom = zRanges.Min(zRange => zRange.To);
        
            return TopWallVertices(left, right, top, front, back)
                .Concat(AllSideWallVertices(zRanges, left, right, front, back))
                .Concat(BottomWallVertices(left, right, bottom, front, back))
                .ToArray();
        }

        private Vector3[] AdjustPoints(Vector3[] points)
        {
            return points
                .Select(point => point.ScaledTo(_scale))
                .ToArray();
        }

        private IntRange[] RestrictedZRanges()
        {
            var maxAllowedDepth = MaxAllowedDepth();
            return _colorTable.Entries
                .Select(entry => WithRestrictedDepth(entry.DepthRange, maxAllowedDepth))
                .Select(depthRange => new IntRange(DepthToY(depthRange.From), DepthToY(depthRange.To)))
                .ToArray();
        }

        /// <summary>
        /// Example: entries starting at 0, 500 and 2000 give a limit of 3000, so an entry ending at
        /// 10000 is drawn only down to 3000.
        /// </summary>
        private int MaxAllowedDepth()
        {
            // ugly hack so that the deepest entry in the color table will also reach the city grid floor
            return _colorTable.Entries.Max(entry => entry.DepthRange.From) + 1000;
        }
                
        /// <summary>
        /// Only the lower end is clamped. The start depth is kept even if it already lies beyond
        /// the limit.
        /// </summary>
        private IntRange WithRestrictedDepth(IntRange depthRange, int maxAllowedDepth)
        {
            var from = depthRange.From;
            var to = System.Math.Min(depthRange.To, maxAllowedDepth);
            return new IntRange(from, to);
        }

        private int DepthToY(int depth)
        {
            return -depth; // depth is downwards
        }

        /// <summary>
        /// These counts must match the vertex arrays below: two triangles per cap, and eight
        /// triangles for the four faces of one segment.
        /// </summary>
        private static class VertexCounts
        {
            public const int TopWall = 3 * 2;
            public const int BottomWall = 3 * 2;
            public const int SingleColorSideWalls = 3 * 2 * 4;
        }

        private System.Collections.Generic.IEnumerable<Vector3> TopWallVertices(
            int left, int right, int top, int front, int back)
        {
        // triangle 1
            return new[]
            {
                new Vector3(left, top, back),
                new Vector3(right, top, back),
                new Vector3(right, top, front),
                // triangle 2
                new Vector3(right, top, front),
                new Vector3(left, top, front),
                new Vector3(left, top, back)
            };
        }

        /// <summary>
        /// The corner order is reversed relative to the top cap, so the bottom triangles wind the
        /// opposite way and face the other direction.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Vector3> BottomWallVertices(
            int left, int right, int bottom, int front, int back)
        {
            return new[]
            {
                new Vector3(left, bottom, front),
                new Vector3(right, bottom, front),
                new Vector3(right, bottom, back),
                // triangle 2
                new Vector3(right, bottom, back),
                new Vector3(left, bottom, back),
                new Vector3(left, bottom, front)
            };
        }
        
        /// <summary>
        /// Yields one 24-vertex block per range, in color-table order, which is the order MakeUvs
        /// assigns colors in.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Vector3> AllSideWallVertices(System.Collections.Generic.IEnumerable<IntRange> zRanges,
            int left, int right, int front, int back)
        {
            return zRanges.SelectMany(zRange =>
            {
                var top = zRange.From;
                var bottom = zRange.To;
                return SingleColorSideWallVertices(left, right, top, bottom, front, back);
            });
        }


        private System.Collections.Generic.IEnumerable<Vector3> SingleColorSideWallVertices(
            int left, int right, int top, int bottom, int front, int back)
        {
            return new[]
            {
            // north face
            // triangle1
                new Vector3(left, top, front),
                new Vector3(right, top, front),
                new Vector3(right, bottom, front),
                // triangle 2
                new Vector3(right, bottom, front),
                new Vector3(left, bottom, front),
                new Vector3(left, top, front),
                
                // east face
                // triangle 3
                new Vector3(right, top, front),
                new Vector3(right, top, back),
                new Vector3(right, bottom, back),
                // triangle 4
                new Vector3(right, bottom, back),
                new Vector3(right, bottom, front),
                new Vector3(right, top, front),
                
                // south face
                // triangle 5
                new Vector3(right, top, back),
                new Vector3(left, top, back),
                new Vector3(left, bottom, back),
                // triangle 6
                new Vector3(left, bottom, back),
                new Vector3(right, bottom, back),
                new Vector3(right, top, back),
                
                // west face
                // triangle 7
                new Vector3(left, top, back),
                new Vector3(left, top, front),
                new Vector3(left, bottom, front),
                // triangle 8
                new Vector3(left, bottom, front),
                new Vector3(left, bottom, back),
                new Vector3(left, top, back)
            };
        }

        /// <summary>
        /// Each vertex is used once, so the triangle count is points.Length / 3.
        /// </summary>
        private int[] SequentialIndexesFor(Vector3[] points)
        {
            return Enumerable.Range(0, points.Length).ToArray();
        }
        
        /// <summary>
        /// Color i fills the 24 side vertices of segment i. The top cap uses the first color and
        /// the bottom cap the last. The side UVs line up with the walls only when Colors has as
        /// many items as Entries.
        /// </summary>
        private Vector2[] MakeUvs()
        {
            var colorIndexes = AllColorIndexes();
            var uvs = _colorTableUvs.ForColorIndexes(colorIndexes);
            var topUvs = Enumerable.Repeat(uvs.First(), VertexCounts.TopWall);
            var sideUvs = uvs.SelectMany(value => Enumerable.Repeat(value, VertexCounts.SingleColorSideWalls));
            var bottomUvs = Enumerable.Repeat(uvs.Last(), VertexCounts.BottomWall);
            return topUvs.Concat(sideUvs).Concat(bottomUvs).ToArray();
        }

        private int[] AllColorIndexes()
        {
            return Enumerable.Range(0, _colorTable.Colors.Length).ToArray();
        }
    }
}
