using PrimitiveUI;
using UnityEngine;

using Dorvorio.Pres.MonoBehaviours.UI.Utility;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Gets a drawing canvas for an element.
    /// </summary>
    public static class PrimitiveCanvasExtensions
    {
        /// <summary>
        /// A new primitive canvas as a child of the element, to draw lines on.
        /// </summary>
        public static PrimitiveCanvas GetPrimitiveCanvas(this RectTransform rectTr)
        {
            return UiSetupProvider.CreatePrimitiveCanvas("PrimitiveCanvas", rectTr);
        }
    }
}
