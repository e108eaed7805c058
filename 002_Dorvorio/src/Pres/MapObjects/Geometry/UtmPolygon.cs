/*
 * Keeps a snapshot of a polygon's 3D vertices and projects them onto the XZ plane to get a 2D
 * bounding box.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    public class UtmPolygon
    {
        readonly Vector3[] _vertices;

        public IEnumerable<Vector3> Vertices => _vertices;

        public UtmPolygon(IEnumerable<Vector3> vertices)
        {
            _vertices = vertices.ToArray();
        }

        public Rect GetBoundingBox()
        {
            return RectExtensions.CreateFrom(ToVector2s());
        }

        /// <summary>
        /// Drops y: x and z become the 2D x and y, the same plane PolygonGeneration uses.
        /// </summary>
        public IEnumerable<Vector2> ToVector2s() => Vertices.Select(x => new Vector2(x.x, x.z));
    }
}
