using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Small helpers for UI components: alpha, aspect ratio, slider ranges and hidden text.
    /// </summary>
    public static class UiComponentExtensions
    {
        /// <summary>
        /// Replaces the alpha of the graphic's color, keeping its RGB.
        /// </summary>
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            if (graphic == null) return;
            graphic.color = graphic.color.Alpha(alpha);
        }

        /// <summary>
        /// Keeps the image at its sprite's aspect ratio with the given mode, through an
        /// AspectRatioFitter on the image (added if missing).
        /// </summary>
        public static void SetAspectRatio(this Image image, AspectRatioFitter.AspectMode mode)
        {
            if (image == null) return;
            var fitter = image.gameObject.EnsureComponent<AspectRatioFitter>();
            fitter.aspectMode = mode;
            var sprite = image.sprite;
            if (sprite != null && sprite.rect.height > 0)
            {
                fitter.aspectRatio = sprite.rect.width / sprite.rect.height;
            }
        }

        /// <summary>
        /// The slider's range, from minValue to maxValue.
        /// </summary>
        public static FloatRange Range(this Slider slider)
        {
            return new FloatRange(slider.minValue, slider.maxValue);
        }

        /// <summary>
        /// True while the input field has the focus (is being edited).
        /// </summary>
        public static bool IsSelected(this TMP_InputField inputField)
        {
            return inputField != null && inputField.isFocused;
        }

        /// <summary>
        /// True when the text does not fit its rect, so part of it is cut off: wider than the rect
        /// for text without wrapping, taller than it for wrapped text.
        /// </summary>
        public static bool HasHiddenText(this TMP_Text text)
        {
            if (text == null || string.IsNullOrEmpty(text.text)) return false;
            var rect = text.rectTransform.rect;
            var margin = text.margin;
            if (!text.enableWordWrapping)
            {
                return text.preferredWidth > rect.width - margin.x - margin.z + 0.5f;
            }
            return text.preferredHeight > rect.height - margin.y - margin.w + 0.5f;
        }
    }
}
