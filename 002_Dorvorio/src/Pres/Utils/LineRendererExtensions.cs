using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Small helpers for line renderers.
    /// </summary>
    public static class LineRendererExtensions
    {
        /// <summary>
        /// The same width at the start and end of the line.
        /// </summary>
        public static void SetWidth(this LineRenderer lineRenderer, float width)
        {
            lineRenderer.SetWidth(width, width);
        }

        /// <summary>
        /// The same color at the start and end of the line.
        /// </summary>
        public static void SetColor(this LineRenderer lineRenderer, Color color)
        {
            lineRenderer.SetColors(color, color);
        }

        /// <summary>
        /// Replaces the line's positions with the map points, each 2D point (x, y) becoming the
        /// point (x, 0, y) on the map plane.
        /// </summary>
        public static void SetPoints(this LineRenderer lineRenderer, Vector2[] points)
        {
            lineRenderer.positionCount = points.Length;
            lineRenderer.SetPositions(points.Select(point => point.ToVector3x0y()).ToArray());
        }
    }
}
