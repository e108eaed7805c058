using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.Map.Content.Modifiers
{
    /// <summary>
    /// Keeps the "_OutlineWidth" of the renderer's material the same number of pixels on screen at
    /// any zoom; the width the material had when the component started is taken as pixels.
    /// </summary>
    public class OutlineMaterialScaler : MonoBehaviour
    {
        private const string OutlineWidthKey = "_OutlineWidth";

        private Renderer _renderer;
        private float _pixelWidth = -1f;

        private void LateUpdate()
        {
            _renderer ??= GetComponent<Renderer>();
            var material = _renderer != null ? _renderer.material : null;
            if (material == null || !material.HasProperty(OutlineWidthKey))
            {
                return;
            }
            if (_pixelWidth < 0f)
            {
                _pixelWidth = material.GetFloat(OutlineWidthKey);
            }
            material.SetFloat(OutlineWidthKey, _pixelWidth * ScreenScale.WorldUnitsPerPixel(transform.position));
        }
    }
}
