namespace Dorvorio.IO.utils
{
    /// <summary>
    /// Removes HTML markup from text read from the registry exports.
    /// </summary>
    public static class HtmlRemoval
    {
        /// <summary>
        /// The text with everything between '&lt;' and '&gt;' (the tags) left out, in one pass over
        /// the characters; "&lt;b&gt;Oil&lt;/b&gt; shows" gives "Oil shows". Null gives an empty
        /// string.
        /// </summary>
        public static string StripTagsCharArray(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            var array = new char[source.Length];
            var length = 0;
            var inside = false;
            foreach (var c in source)
            {
                if (c == '<')
                {
                    inside = true;
                    continue;
                }
                if (c == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[length++] = c;
                }
            }
            return new string(array, 0, length);
        }
    }
}
