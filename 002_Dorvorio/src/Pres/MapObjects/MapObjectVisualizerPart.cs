/*
 * Base for the renderable pieces of a visualizer: it looks up the Renderer on the same GameObject
 * once and caches it, and it lets callers swap its material or override a single float value, such
 * as an alpha, through a property block.
 */
using UnityEngine;

namespace Dorvorio.Pres.MapObjects
{
    public abstract class MapObjectVisualizerPart : MonoBehaviour
    {
        private Renderer _renderer;

        public Renderer Renderer =>
            _renderer ?? (_renderer = GetComponent<Renderer>());

        public void AssignMaterial(Material material)
        {
            Renderer.material = material;
        }

        /// <summary>
        /// With reset true all property block overrides are removed; otherwise the current block is
        /// read first so its other values survive, and alpha is clamped, e.g. 1.4 becomes 1 and
        /// -0.2 becomes 0.
        /// </summary>
        public void UpdateMaterialPropertyBlock(bool reset, string alphaKey, float alpha)
        {
            if (!reset)
            {
                var propertyBlock = new MaterialPropertyBlock();
                _renderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetFloat(alphaKey, Mathf.Clamp(alpha,0,1));
                _renderer.SetPropertyBlock(propertyBlock);
            }
            else
            {
                _renderer.SetPropertyBlock(null);
            }
        }
    }
}
