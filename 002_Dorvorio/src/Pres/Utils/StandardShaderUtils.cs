using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Sets the render mode of a material on the Standard shader.
    /// </summary>
    public static class StandardShaderUtils
    {
        /// <summary>
        /// Render modes of the Standard shader.
        /// </summary>
        public enum BlendMode
        {
            Opaque
        }

        /// <summary>
        /// Sets the blend, depth-write and keyword settings of the material for the render mode.
        /// </summary>
        public static void ChangeRenderMode(Material material, BlendMode blendMode)
        {
            switch (blendMode)
            {
                case BlendMode.Opaque:
                    // Source blend One, destination blend Zero: the material replaces what is behind it.
                    material.SetInt("_SrcBlend", 1);
                    material.SetInt("_DstBlend", 0);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = -1;
                    break;
            }
        }
    }
}
