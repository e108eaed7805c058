using System.Collections.Generic;
using Dorvorio.Pres.MapObjects;
using UnityEngine;

namespace Dorvorio.Pres.ViewModes
{
    /// <summary>
    /// A way of showing the content (the 2D map); finds the map objects under screen positions.
    /// </summary>
    public interface IViewType
    {
        /// <summary>The objects under a screen point, the topmost layer first.</summary>
        IEnumerable<MapObject> ScreenPointSelect(Vector2 screenPosition);

        /// <summary>The objects inside a screen rectangle.</summary>
        IEnumerable<MapObject> ScreenBoxSelect(Rect screenBounds);
    }
}
