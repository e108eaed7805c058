using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers for line renderers that draw map lines.
    /// </summary>
    public static class LineRendererExtensions
    {
        /// <summary>
        /// Sets the line's positions from 2D map points; the map lies in the x/z plane, so (x, y)
        /// becomes (x, 0, y).
        /// </summary>
        public static void SetPoints(this LineRenderer lineRenderer, Vector2[] points)
        {
            points ??= new Vector2[0];
            var positions = new Vector3[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                positions[i] = new Vector3(points[i].x, 0, points[i].y);
            }
            lineRenderer.positionCount = positions.Length;
            lineRenderer.SetPositions(positions);
        }

        /// <summary>
        /// Gives the whole line one color (start and end).
        /// </summary>
        public static void SetColor(this LineRenderer lineRenderer, Color color)
        {
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
        }
    }
}
