using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Search highlighting in rich texts and scrolling of input fields.
    /// </summary>
    public static class TextHighlightExtensions
    {
        /// <summary>
        /// The text with every occurrence of any of the words (case-insensitive) wrapped in a
        /// color tag. Empty words are ignored; where matches overlap, they are joined.
        /// </summary>
        public static string GetHighlightedRichText(this string text, string[] words, Color color)
        {
            if (string.IsNullOrEmpty(text) || words == null) return text;

            var marked = new bool[text.Length];
            foreach (var word in words.Where(w => !string.IsNullOrEmpty(w)))
            {
                var index = text.IndexOf(word, StringComparison.OrdinalIgnoreCase);
                while (index >= 0)
                {
                    for (int i = index; i < index + word.Length; i++) marked[i] = true;
                    index = text.IndexOf(word, index + word.Length, StringComparison.OrdinalIgnoreCase);
                }
            }

            var open = $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>";
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                if (marked[i] && (i == 0 || !marked[i - 1])) result.Append(open);
                result.Append(text[i]);
                if (marked[i] && (i == text.Length - 1 || !marked[i + 1])) result.Append("</color>");
            }

            return result.ToString();
        }

        /// <summary>
        /// Scrolls the field back so its text shows from the first character.
        /// </summary>
        public static void ResetHorizontalScroll(this TMP_InputField inputField)
        {
            inputField.MoveTextStart(false);
        }
    }
}
