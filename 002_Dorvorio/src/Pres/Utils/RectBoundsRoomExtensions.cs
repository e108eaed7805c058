using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Placement checks for screen-space bounds.
    /// </summary>
    public static class RectBoundsRoomExtensions
    {
        /// <summary>
        /// True when an element of the given size (canvas units, scaled by the canvas scale) fits
        /// on the screen next to the bounds (screen pixels) on the given side. None always fits.
        /// </summary>
        public static bool HasRoomOnSide(this RectBounds bounds, Vector2 size, Alignment side)
        {
            var scaled = size * MainCanvas.CanvasScale;
            switch (side)
            {
                case Alignment.Left:
                    return bounds.Left - scaled.x >= 0;
                case Alignment.Right:
                    return bounds.Right + scaled.x <= Screen.width;
                case Alignment.Top:
                    return bounds.Top + scaled.y <= Screen.height;
                case Alignment.Bottom:
                    return bounds.Bottom - scaled.y >= 0;
                default:
                    return true;
            }
        }
    }
}
