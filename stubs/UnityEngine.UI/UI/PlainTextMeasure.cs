// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Text size without fonts: each character is half the font size wide and each line 1.2 font
    /// sizes high. Lines break at newlines and, given a width, at spaces (long words are cut).
    /// </summary>
    internal static class PlainTextMeasure
    {
        /// <summary>
        /// Unity's text generator takes character widths from the font's glyph metrics, but this
        /// stub gives every character, spaces included, the same fixed width, so measured sizes
        /// differ from what Unity lays out.
        /// </summary>
        public const float CharWidthFactor = 0.5f;
        public const float LineHeightFactor = 1.2f;

        /// <summary>Width of the longest line, unwrapped.</summary>
        public static float Width(string text, float fontSize)
        {
            int longest = 0;
            foreach (var line in (text ?? string.Empty).Split('\n'))
            {
                longest = Mathf.Max(longest, line.TrimEnd('\r').Length);
            }

            return longest * fontSize * CharWidthFactor;
        }

        /// <summary>Height of the lines, wrapped at the width when the width is positive.</summary>
        public static float Height(string text, float fontSize, float width, float lineSpacing)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0f;
            }

            int lines = Lines(text, fontSize, width).Count;
            return lines * fontSize * LineHeightFactor * lineSpacing;
        }

        /// <summary>The lines the text breaks into.</summary>
        public static List<string> Lines(string text, float fontSize, float width)
        {
            var result = new List<string>();
            float charWidth = fontSize * CharWidthFactor;
            int maxChars = width > 0f && charWidth > 0f ? Mathf.Max(1, Mathf.FloorToInt(width / charWidth + 0.001f)) : int.MaxValue;
            foreach (var rawLine in (text ?? string.Empty).Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                if (line.Length <= maxChars)
                {
                    result.Add(line);
                    continue;
                }

                var current = new StringBuilder();
                foreach (var word in line.Split(' '))
                {
                    string w = word;
                    while (w.Length > maxChars)
                    {
                        if (current.Length > 0)
                        {
                            result.Add(current.ToString());
                            current.Clear();
                        }

                        result.Add(w.Substring(0, maxChars));
                        w = w.Substring(maxChars);
                    }

                    int needed = current.Length == 0 ? w.Length : current.Length + 1 + w.Length;
                    if (needed > maxChars)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                    }

                    if (current.Length > 0)
                    {
                        current.Append(' ');
                    }

                    current.Append(w);
                }

                result.Add(current.ToString());
            }

            return result;
        }
    }

    /// <summary>
    /// Removes rich-text tags (&lt;b&gt;, &lt;color=...&gt;, ...) for measuring.
    /// </summary>
    internal static class RichText
    {
        public static string Strip(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('<') < 0)
            {
                return text ?? string.Empty;
            }

            var sb = new StringBuilder(text.Length);
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '<')
                {
                    int end = text.IndexOf('>', i + 1);
                    if (end > i + 1 && IsTag(text.Substring(i + 1, end - i - 1)))
                    {
                        i = end + 1;
                        continue;
                    }
                }

                sb.Append(c);
                i++;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Any tag name made only of letters and hyphens is treated as a tag and removed here,
        /// whereas Unity's Text leaves tags it does not support visible as plain text.
        /// </summary>
        private static bool IsTag(string inner)
        {
            string name = inner.TrimStart('/', '#');
            if (inner.StartsWith("#"))
            {
                return true;
            }

            int stop = name.IndexOfAny(new[] { '=', ' ' });
            if (stop >= 0)
            {
                name = name.Substring(0, stop);
            }

            if (name.Length == 0)
            {
                return false;
            }

            foreach (char ch in name)
            {
                if (!char.IsLetter(ch) && ch != '-')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
