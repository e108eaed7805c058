using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Null-safe checks on sequences.
    /// </summary>
    public static class EnumerableContentExtensions
    {
        /// <summary>
        /// True when the sequence is not null and holds at least one item (a string: at least one
        /// character).
        /// </summary>
        public static bool HasContent<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// True when the sequence is not null and holds at least one item.
        /// </summary>
        public static bool HasAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// True when the sequence is not null and any item matches.
        /// </summary>
        public static bool HasAny<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source != null && source.Any(predicate);
        }
    }
}
