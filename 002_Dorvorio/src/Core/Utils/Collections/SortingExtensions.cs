using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Alphabetical sorting (case ignored) and inserting at the front of lists.
    /// </summary>
    public static class SortingExtensions
    {
        /// <summary>
        /// The texts in alphabetical order, case ignored, as a new array.
        /// </summary>
        public static string[] SortAlphabetically(this IEnumerable<string> texts)
        {
            return (texts ?? Enumerable.Empty<string>()).OrderBy(t => t, StringComparer.InvariantCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// Sorts the list in place by the selected name, alphabetically with case ignored; the
        /// order of items with equal names is kept.
        /// </summary>
        public static void SortAlphabetically<T>(this List<T> list, Func<T, string> nameSelector)
        {
            if (list == null || list.Count < 2) return;
            var sorted = list.OrderBy(nameSelector, StringComparer.InvariantCultureIgnoreCase).ToList();
            list.Clear();
            list.AddRange(sorted);
        }

        /// <summary>
        /// Inserts the item at the front of the list.
        /// </summary>
        public static void InsertFirst<T>(this List<T> list, T item)
        {
            list.Insert(0, item);
        }
    }
}
