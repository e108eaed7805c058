/*
 * Gives each chart series name a stable color for the life of this manager. Names take colors from
 * a fixed table in order, and once the table is used up, new colors come from stepping the hue and
 * preferring candidates far from the colors already handed out. colorIndex is shared by both paths
 * and only grows, so the colors depend on the order in which names are first requested.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class SeriesColorManager
    {
        private readonly Dictionary<string, Color> seriesColors = new Dictionary<string, Color>();
        private readonly Color[] defaultColors = new Color[]
        {
            new Color32(125,180,240,255), 
            new Color32(255,125,80,255), 
            new Color32(144,237,125,255), 
            new Color32(247,163,92,255), 
            new Color32(128,133,233,255), 
            new Color32(241,92,128,255), 
            new Color32(228,211,84,255), 
            new Color32(43,144,143,255), 
            new Color32(244,91,91,255), 
            new Color32(190,110,240,255), 
            new Color32(170,240,240,255)
        };
        private int colorIndex = 0;

        public Color GetColor(string seriesName)
        {
            // A name asked for again gets its stored color back without advancing colorIndex.
            if (seriesColors.TryGetValue(seriesName, out Color color))
                return color;

            if (colorIndex < defaultColors.Length)
            {
                color = defaultColors[colorIndex];
                colorIndex++;
            }
            else
                color = GenerateContrastingColor();

            seriesColors[seriesName] = color;
            return color;
        }

        private Color GenerateContrastingColor()
        {
            Color newColor = Color.black;
            // Starting at -1 means the first candidate always replaces black, since a contrast is
            // never negative.
            float maxMinContrast = -1f;

            for (int i = 0; i < 10; i++)
            {
                // Hue steps by a fixed fraction per index, wrapped into 0..1. For example,
                // colorIndex 11 with i 0 gives 6.798374, so the hue is 0.798374.
                float hue = ((colorIndex + i) * 0.618034f) % 1.0f;
                float saturation = 0.45f;
                float value = 0.9f;
                Color color = Color.HSVToRGB(hue, saturation, value);
                if (HasGoodContrast(color))
                {
                    // Moving past the accepted candidate keeps the next call from testing the same
                    // hue again.
                    colorIndex += i + 1;
                    return color;
                }
                float minContrast = GetMinContrast(color);
                if (minContrast > maxMinContrast)
                {
                    maxMinContrast = minContrast;
                    newColor = color;
                }
            }
            colorIndex += 10;
            return newColor;
        }
        private bool HasGoodContrast(Color color)
        {
            foreach (var existingColor in seriesColors.Values)
            {
                // Rejects a color whose summed channel distance to any stored color is under 1.
                // For example, channels that each differ by 0.3 sum to 0.9 and fail.
                if (Mathf.Abs(color.r - existingColor.r) + Mathf.Abs(color.g - existingColor.g) + Mathf.Abs(color.b - existingColor.b) < 1f)
                    return false;
            }
            return true;
        }

        private float GetMinContrast(Color color)
        {
            float minContrast = float.MaxValue;

            foreach (var existingColor in seriesColors.Values)
            {
                // Compares weighted luminance here, unlike the per-channel test in
                // HasGoodContrast.
                float luminance = 0.299f * color.r + 0.587f * color.g + 0.114f * color.b;
                float existingLuminance = 0.299f * existingColor.r + 0.587f * existingColor.g + 0.114f * existingColor.b;
                float contrast = Mathf.Abs(luminance - existingLuminance);
                if (contrast < minContrast)
                    minContrast = contrast;
            }

            // With no stored colors, the contrast counts as the full 1.0.
            return minContrast != float.MaxValue ? minContrast : 1.0f;
        }
    }
}
