namespace Dorvorio.IO.utils
{
    /// <summary>
    /// String checks for the readers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// True for null, empty or only white space.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
