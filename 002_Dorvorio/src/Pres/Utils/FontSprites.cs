using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// A symbol font whose glyphs are drawn as map sprites (the well symbol font), with the scale
    /// the sprites are made at.
    /// </summary>
    public class FontSprites
    {
        /// <summary>The font holding the symbols.</summary>
        public Font Font { get; }

        /// <summary>Pixels per world unit of the sprites.</summary>
        public float PixelsPerUnit { get; }

        /// <summary>
        /// Symbols of the given font at the given scale.
        /// </summary>
        public FontSprites(Font font, float pixelsPerUnit = 100f)
        {
            Font = font;
            PixelsPerUnit = pixelsPerUnit;
        }
    }
}
