using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// Scales an object (pin, sprite) so it keeps the same size on screen at any zoom, within a
    /// range of scales.
    /// </summary>
    public class ObjectSizeScaler : MonoBehaviour
    {
        [SerializeField] private float _pixelSize = 15f;

        private FloatRange _scaleRange = FloatRange.Infinite;

        /// <summary>
        /// Sets the on-screen size in pixels and the range the scale stays in.
        /// </summary>
        public void Init(float pixelSize, FloatRange scaleRange)
        {
            _pixelSize = pixelSize;
            _scaleRange = scaleRange;
            Refresh();
        }

        private void LateUpdate() => Refresh();

        /// <summary>Sets the scale for the current zoom.</summary>
        public void Refresh()
        {
            var scale = Mathf.Clamp(_pixelSize * ScreenScale.WorldUnitsPerPixel(transform.position), _scaleRange.Min, _scaleRange.Max);
            transform.localScale = Vector3.one * scale;
        }
    }
}
