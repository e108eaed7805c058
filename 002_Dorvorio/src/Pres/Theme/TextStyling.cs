using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Theme
{
    /// <summary>
    /// Font and size of one text type.
    /// </summary>
    [Serializable]
    public class TextStyle
    {
        /// <summary>The text type this entry styles.</summary>
        public TextType Type;

        /// <summary>TextMesh Pro font.</summary>
        public TMP_FontAsset FontFile;

        /// <summary>Font for legacy UI texts.</summary>
        public Font LegacyFontFile;

        /// <summary>Font size in points.</summary>
        public int FontSize = 14;
    }

    /// <summary>
    /// The text styles of a theme, one for each text type.
    /// </summary>
    public class TextStyling
    {
        /// <summary>The style of each text type.</summary>
        public IReadOnlyDictionary<TextType, TextStyle> Styles { get; }

        /// <summary>
        /// Takes the given entries; a text type without an entry gets the regular font at its
        /// default size.
        /// </summary>
        public TextStyling(IEnumerable<TextStyle> styles, TMP_FontAsset regularFont, TMP_FontAsset boldFont, Font legacyFont)
        {
            var dict = new Dictionary<TextType, TextStyle>();
            if (styles != null)
            {
                foreach (var style in styles)
                {
                    if (style != null)
                    {
                        dict[style.Type] = style;
                    }
                }
            }

            foreach (TextType type in Enum.GetValues(typeof(TextType)))
            {
                if (!dict.TryGetValue(type, out var style))
                {
                    style = new TextStyle { Type = type, FontSize = DefaultSize(type) };
                    dict[type] = style;
                }

                if (style.FontFile == null)
                {
                    style.FontFile = IsHeader(type) ? boldFont : regularFont;
                }

                if (style.LegacyFontFile == null)
                {
                    style.LegacyFontFile = legacyFont;
                }
            }

            Styles = dict;
        }

        private static bool IsHeader(TextType type) => type is TextType.Header1 or TextType.Header2 or TextType.Header3;

        private static int DefaultSize(TextType type)
        {
            return type switch
            {
                TextType.Header1 => 24,
                TextType.Header2 => 18,
                TextType.Header3 => 16,
                TextType.SmallLabel => 12,
                TextType.TinyLabel => 10,
                _ => 14
            };
        }
    }
}
