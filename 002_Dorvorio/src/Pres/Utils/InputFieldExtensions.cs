using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers on TextMeshPro input fields.
    /// </summary>
    public static class InputFieldExtensions
    {
        /// <summary>
        /// How far a multi-line field is scrolled: 0 at the top, 1 at the bottom. A text that fits
        /// the viewport gives 0.
        /// </summary>
        public static float GetScrollPosition(this TMP_InputField inputField)
        {
            var text = inputField.textComponent;
            var viewport = inputField.textViewport != null ? inputField.textViewport : inputField.RectTr();
            var scrollableHeight = text.preferredHeight - viewport.rect.height;
            if (scrollableHeight <= 0) return 0;
            // The field scrolls by moving the text up inside the viewport.
            return Mathf.Clamp01(text.rectTransform.anchoredPosition.y / scrollableHeight);
        }
    }
}
