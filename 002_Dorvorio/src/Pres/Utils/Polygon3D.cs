/*
 * Wraps a Vector3 array as an enumerable polygon with a vertex count and an indexer. It holds the
 * caller's array, so later edits to that array show through.
 */
using Dorvorio.Core.Utils.Collections;
using UnityEngine;

#nullable enable

namespace Dorvorio.Pres.Utils
{
    public class Polygon3D : TypedEnumerable<Vector3>, IPolygon3D
    {
        private readonly Vector3[] _points;

        public int VertexCount => _points.Length;

        public Vector3 this[int index] => _points[index];

        public Dorvorio.Pres.MapObjects.Geometry.OriginalPolygon OriginalPolygon { get; }

        public Polygon3D(Vector3[] points) : base(points)
        {
            _points = points;
        }
    }
}
