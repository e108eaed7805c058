namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// String checks for the presentation code.
    /// </summary>
    public static class TextExtensions
    {
        /// <summary>
        /// True for null or empty.
        /// </summary>
        public static bool IsNullOrEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }
    }
}
