using TMPro;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility
{
    /// <summary>
    /// Measuring text as a given text component would draw it.
    /// </summary>
    public static class TextWidthExtensions
    {
        /// <summary>
        /// Width of the given text drawn with this component's settings (through TextSizeMeasurer).
        /// </summary>
        public static float MeasureWidth(this TMP_Text textComponent, string text)
        {
            return TextSizeMeasurer.MeasureWidth(textComponent, text);
        }
    }
}
