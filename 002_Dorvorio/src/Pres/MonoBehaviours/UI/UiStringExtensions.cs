namespace Dorvorio.Pres.MonoBehaviours.UI
{
    /// <summary>
    /// Text checks for the UI. Lives in this enclosing namespace so that files which also import
    /// Sirenix.Utilities (which has the same check) resolve it here, without ambiguity.
    /// </summary>
    public static class UiStringExtensions
    {
        /// <summary>
        /// True for null, empty or only white space.
        /// </summary>
        public static bool IsNullOrWhitespace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }
    }
}
