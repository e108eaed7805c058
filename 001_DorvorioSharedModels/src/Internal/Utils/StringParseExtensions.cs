namespace Dorvorio.Shared.Models.Internal.Utils
{
    /// <summary>
    /// The parsers of Conversions in the extension form on text. Conversions keeps its plain static
    /// methods, which files reach through "using static".
    /// </summary>
    public static class StringParseExtensions
    {
        /// <summary>
        /// The text as an int (see Conversions.ParseInt).
        /// </summary>
        public static int ParseInt(this string text)
        {
            return Conversions.ParseInt(text);
        }

        /// <summary>
        /// The text as an int, or the default value (see Conversions.ParseInt).
        /// </summary>
        public static int ParseInt(this string text, int defaultValue)
        {
            return Conversions.ParseInt(text, defaultValue);
        }

        /// <summary>
        /// The text as a float, or the default value (see Conversions.ParseFloat).
        /// </summary>
        public static float ParseFloat(this string text, float defaultValue)
        {
            return Conversions.ParseFloat(text, defaultValue);
        }

        /// <summary>
        /// The text as a double (see Conversions.ParseDouble).
        /// </summary>
        public static double ParseDouble(this string text)
        {
            return Conversions.ParseDouble(text);
        }
    }
}
