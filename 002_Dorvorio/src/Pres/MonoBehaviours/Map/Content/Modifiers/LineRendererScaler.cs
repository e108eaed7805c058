using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// Keeps a line renderer's width the same number of pixels on screen at any zoom.
    /// </summary>
    public class LineRendererScaler : MonoBehaviour
    {
        private LineRenderer _line;

        /// <summary>Width of the line in screen pixels.</summary>
        public float LineWidth { get; set; } = 1f;

        private LineRenderer Line => _line ??= GetComponent<LineRenderer>();

        private void LateUpdate() => Refresh();

        /// <summary>Sets the width for the current zoom.</summary>
        public void Refresh()
        {
            if (Line == null)
            {
                return;
            }
            Line.widthMultiplier = LineWidth * ScreenScale.WorldUnitsPerPixel(transform.position);
        }
    }
}
