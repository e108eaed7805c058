/*
 * Captures the formatting of a TextMeshPro text as a plain TextProperties snapshot, which
 * TextSizeMeasurer later applies to its scratch text so measurements match the source.
 */
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Holds only font, size, weight, style, spacings and margin; text content, color and alignment
    /// are not part of it.
    /// </summary>
    public class TextProperties
    {
        public TMP_FontAsset Font;
        public float FontSize;
        public FontWeight FontWeight;
        public FontStyles FontStyle;
        public float CharacterSpacing;
        public float WordSpacing;
        public float LineSpacing;
        public float LineSpacingAdjustment;
        public float ParagraphSpacing;
        public Vector4 Margin;
    }

    public static class TextSizeMeasureExtensions
    {
        /// <summary>
        /// Creates a new snapshot on each call; the font asset is shared by reference.
        /// </summary>
        public static TextProperties GetProperties(this TMP_Text text) =>
            new TextProperties()
            {
                Font = text.font,
                FontSize = text.fontSize,
                FontWeight = text.fontWeight,
                FontStyle = text.fontStyle,
                CharacterSpacing = text.characterSpacing,
                WordSpacing = text.wordSpacing,
                LineSpacing = text.lineSpacing,
                LineSpacingAdjustment = text.lineSpacingAdjustment,
                ParagraphSpacing = text.paragraphSpacing,
                Margin = text.margin
            };
    }
}
