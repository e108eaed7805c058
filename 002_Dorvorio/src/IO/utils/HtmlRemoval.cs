namespace Dorvorio.IO.utils
{
    /// <summary>
    /// Removes HTML tags from text.
    /// </summary>
    public static class HtmlRemoval
    {
        /// <summary>
        /// The text without anything between '&lt;' and '&gt;' (the brackets included); entities
        /// and white space are left as they are.
        /// </summary>
        public static string StripTagsCharArray(string source)
        {
            if (string.IsNullOrEmpty(source)) return source;

            var array = new char[source.Length];
            var arrayIndex = 0;
            var inside = false;

            foreach (var let in source)
            {
                if (let == '<')
                {
                    inside = true;
                    continue;
                }
                if (let == '>')
                {
                    inside = false;
                    continue;
                }
                if (!inside)
                {
                    array[arrayIndex++] = let;
                }
            }

            return new string(array, 0, arrayIndex);
        }
    }
}
