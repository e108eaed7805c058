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
    }
}
