using System.Linq;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Conversions between the engine's colors, byte channels and hex strings, and small color
    /// helpers.
    /// </summary>
    public static class ColorTools
    {
        private static readonly System.Random Rng = new System.Random();

        /// <summary>
        /// The color with its alpha replaced.
        /// </summary>
        public static Color Alpha(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Color from channels 0 to 255.
        /// </summary>
        public static Color ToUnityColor(this int r, int g, int b, float alpha = 1f)
        {
            return new Color(r / 255f, g / 255f, b / 255f, alpha);
        }

        /// <summary>
        /// Color from an RGB of channels 0 to 255.
        /// </summary>
        public static Color ToUnityColor(this RGB rgb, float alpha = 1f)
        {
            return ToUnityColor(rgb.R, rgb.G, rgb.B, alpha);
        }

        /// <summary>
        /// RGB with channels 0 to 255, rounded; alpha is dropped.
        /// </summary>
        public static RGB ToRbg(this Color color)
        {
            return new RGB(Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255), Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255),
                Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255));
        }

        /// <summary>
        /// Parses "#RRGGBB", "#RRGGBBAA" or a color name; text that is not a color gives clear.
        /// </summary>
        public static Color FromHex(string hex)
        {
            return ColorUtility.TryParseHtmlString(hex, out var color) ? color : Color.clear;
        }

        /// <summary>
        /// The average of the colors; none gives clear.
        /// </summary>
        public static Color Combine(params Color[] colors)
        {
            if (colors == null || colors.Length == 0) return Color.clear;
            return new Color(colors.Average(c => c.r), colors.Average(c => c.g), colors.Average(c => c.b), colors.Average(c => c.a));
        }

        /// <summary>
        /// The color with its red, green and blue scaled by the factor (below 1 darker), alpha kept.
        /// </summary>
        public static Color Tint(this Color color, float factor)
        {
            return new Color(color.r * factor, color.g * factor, color.b * factor, color.a);
        }

        /// <summary>
        /// A color of the same hue that stands out against the given one: darker for a light color,
        /// lighter for a dark one.
        /// </summary>
        public static Color GetTintedContrastColor(this Color color)
        {
            Color.RGBToHSV(color, out var h, out var s, out var v);
            var contrastValue = v > 0.5f ? v * 0.5f : v + (1 - v) * 0.5f;
            var contrast = Color.HSVToRGB(h, s, contrastValue);
            contrast.a = color.a;
            return contrast;
        }

        /// <summary>
        /// A random opaque color.
        /// </summary>
        public static Color Random()
        {
            return new Color((float)Rng.NextDouble(), (float)Rng.NextDouble(), (float)Rng.NextDouble(), 1f);
        }

        /// <summary>
        /// A random opaque grey.
        /// </summary>
        public static Color RandomGrey()
        {
            var v = (float)Rng.NextDouble();
            return new Color(v, v, v, 1f);
        }

        /// <summary>
        /// The color as a grey of the same brightness, keeping its alpha.
        /// </summary>
        public static Color Gray(this Color color)
        {
            var v = color.grayscale;
            return new Color(v, v, v, color.a);
        }

        /// <summary>
        /// The color moved toward its grey by the amount (0 keeps it, 1 is fully grey).
        /// </summary>
        public static Color Desaturated(this Color color, float amount)
        {
            return Color.Lerp(color, color.Gray(), amount);
        }
    }
}
