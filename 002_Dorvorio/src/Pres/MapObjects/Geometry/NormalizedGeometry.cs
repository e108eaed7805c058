using System.Collections.Generic;
using System.Linq;
using Mapbox.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    /// <summary>
    /// A polygon and its holes scaled into a reference box, each point between (0, 0) at the box's
    /// minimum and (1, 1) at its maximum, for drawing previews.
    /// </summary>
    public class NormalizedGeometry
    {
        public Vector2[] Points { get; }

        public Vector2[][] Holes { get; }

        /// <summary>
        /// Width over height of the reference box (1 for a box without height).
        /// </summary>
        public float AspectRatio { get; }

        public NormalizedGeometry(IEnumerable<Vector2d> vertices, Rect boundingBox, IEnumerable<Vector2d[]> holes)
        {
            AspectRatio = boundingBox.height > 0 ? boundingBox.width / boundingBox.height : 1f;
            Points = Normalize(vertices, boundingBox);
            Holes = holes?.Select(h => Normalize(h, boundingBox)).ToArray() ?? new Vector2[0][];
        }

        private static Vector2[] Normalize(IEnumerable<Vector2d> points, Rect box)
        {
            var width = box.width > 0 ? box.width : 1f;
            var height = box.height > 0 ? box.height : 1f;
            return points.Select(p => new Vector2(((float)p.x - box.xMin) / width, ((float)p.y - box.yMin) / height)).ToArray();
        }
    }
}
