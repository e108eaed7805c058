using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers for textures.
    /// </summary>
    public static class TextureExtensions
    {
        /// <summary>
        /// A sprite showing the whole texture, pivot in the centre; null for no texture.
        /// </summary>
        public static Sprite GetSprite(this Texture2D texture)
        {
            if (texture == null) return null;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// The texture encoded as PNG.
        /// </summary>
        public static byte[] Bytes(this Texture2D texture)
        {
            return texture.EncodeToPNG();
        }
    }
}
