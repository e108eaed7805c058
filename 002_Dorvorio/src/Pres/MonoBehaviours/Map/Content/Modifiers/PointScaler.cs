using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// Scales a map point symbol with the zoom: its size is a multiple of the pixel size, kept
    /// within a range.
    /// </summary>
    public class PointScaler : MonoBehaviour
    {
        private const float BasePixelSize = 10f;

        private float _multiplier = 1f;
        private FloatRange _sizeRange = FloatRange.Infinite;

        /// <summary>Sets the size multiplier and the range the scale stays in.</summary>
        public void Init(float multiplier, FloatRange sizeRange)
        {
            _multiplier = multiplier;
            _sizeRange = sizeRange;
        }

        private void LateUpdate() => Refresh();

        /// <summary>Sets the scale for the current zoom.</summary>
        public void Refresh()
        {
            var scale = Mathf.Clamp(BasePixelSize * _multiplier * ScreenScale.WorldUnitsPerPixel(transform.position), _sizeRange.Min, _sizeRange.Max);
            transform.localScale = Vector3.one * scale;
        }
    }
}
