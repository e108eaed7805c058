using System;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Conversions of id strings to Guid.
    /// </summary>
    public static class GuidExtensions
    {
        /// <summary>
        /// Parses the id; null or empty gives Guid.Empty, any other text that is not a Guid throws
        /// FormatException.
        /// </summary>
        public static Guid ToGuid(this string id)
        {
            return string.IsNullOrEmpty(id) ? Guid.Empty : Guid.Parse(id);
        }

        /// <summary>
        /// The id itself, for ids that are already a Guid.
        /// </summary>
        public static Guid ToGuid(this Guid id)
        {
            return id;
        }
    }
}
