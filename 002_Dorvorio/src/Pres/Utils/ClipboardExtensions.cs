using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Copying text to the system clipboard.
    /// </summary>
    public static class ClipboardExtensions
    {
        /// <summary>
        /// Puts the text on the system clipboard (null copies an empty text).
        /// </summary>
        public static void CopyToClipboard(this string text)
        {
            GUIUtility.systemCopyBuffer = text ?? string.Empty;
        }
    }
}
