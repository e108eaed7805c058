using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Pres.MapObjects.Geometry
{
    /// <summary>
    /// Helpers for rings of (x, y) points.
    /// </summary>
    public static class LineStringExtensions
    {
        /// <summary>
        /// True when the ring runs clockwise with x to the right and y up (shoelace sum over the
        /// edges positive). A closed or open ring gives the same answer.
        /// </summary>
        public static bool IsClockwise(IEnumerable<(double X, double Y)> ring)
        {
            var points = ring.ToArray();
            var sum = 0.0;
            for (var i = 0; i < points.Length; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Length];
                sum += (b.X - a.X) * (b.Y + a.Y);
            }
            return sum > 0;
        }
    }
}
