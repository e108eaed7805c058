using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// Stand-ins for art a theme asset leaves unassigned: a blank sprite, a blank texture and the
    /// default font, so a missing asset never leaves a styled element with nothing.
    /// </summary>
    public static class ThemeArt
    {
        private static Sprite _blankSprite;
        private static Texture2D _blankTexture;
        private static Font _defaultFont;
        private static TMP_FontAsset _defaultFontAsset;

        /// <summary>A blank white 4x4 texture.</summary>
        public static Texture2D BlankTexture
        {
            get
            {
                if (_blankTexture == null)
                {
                    _blankTexture = new Texture2D(4, 4) { name = "Blank" };
                    var pixels = new Color[16];
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        pixels[i] = Color.white;
                    }
                    _blankTexture.SetPixels(pixels);
                    _blankTexture.Apply();
                }
                return _blankTexture;
            }
        }

        /// <summary>A blank sprite over the blank texture.</summary>
        public static Sprite BlankSprite
        {
            get
            {
                if (_blankSprite == null)
                {
                    _blankSprite = Sprite.Create(BlankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                    _blankSprite.name = "Blank";
                }
                return _blankSprite;
            }
        }

        /// <summary>The application's regular font from Resources ("Fonts/OpenSans-Regular").</summary>
        public static Font DefaultFont
        {
            get
            {
                if (_defaultFont == null)
                {
                    _defaultFont = Resources.Load<Font>("Fonts/OpenSans-Regular") ?? new Font("OpenSans-Regular");
                }
                return _defaultFont;
            }
        }

        /// <summary>A TextMesh Pro font over the default font.</summary>
        public static TMP_FontAsset DefaultFontAsset
        {
            get
            {
                if (_defaultFontAsset == null)
                {
                    _defaultFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    _defaultFontAsset.name = "OpenSans-Regular SDF";
                    _defaultFontAsset.sourceFontFile = DefaultFont;
                }
                return _defaultFontAsset;
            }
        }

        /// <summary>The sprite, or the blank sprite when it is unassigned.</summary>
        public static Sprite OrBlank(this Sprite sprite) => sprite != null ? sprite : BlankSprite;

        /// <summary>The texture, or the blank texture when it is unassigned.</summary>
        public static Texture2D OrBlank(this Texture2D texture) => texture != null ? texture : BlankTexture;

        /// <summary>The font asset, or the default one when it is unassigned.</summary>
        public static TMP_FontAsset OrDefault(this TMP_FontAsset font) => font != null ? font : DefaultFontAsset;

        /// <summary>The font, or the default one when it is unassigned.</summary>
        public static Font OrDefault(this Font font) => font != null ? font : DefaultFont;
    }
}
