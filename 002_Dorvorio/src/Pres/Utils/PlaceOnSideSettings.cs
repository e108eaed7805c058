using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// How a popup or tooltip is placed beside its target (RectTransform.PlaceOnSide): the gap to
    /// the target and the optional arrow that points at it.
    /// </summary>
    public class PlaceOnSideSettings
    {
        /// <summary>Gap between the target and the placed rect, in canvas units.</summary>
        public float Spacing = 10f;

        /// <summary>Arrow pointing at the target; null for none.</summary>
        public RectTransform Arrow;
    }
}
