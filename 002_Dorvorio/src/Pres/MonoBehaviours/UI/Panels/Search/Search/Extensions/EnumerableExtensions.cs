using System;
using System.Collections.Generic;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Search.Search.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Returns the set difference between two sequences by using the provided function to check for a match in TTwo.
        /// For instance, if one sequences contains a list with IDs and other a list of objects which contained an ID property -
        /// You can get all except the objects with the matching ID by using this method instead of <see cref="Enumerable.Except" />.
        /// </summary>
        /// <param name="first">The source collection</param>
        /// <param name="second">The collection of objects that will be filtered out</param>
        /// <param name="selector">A function selector which returns a value to use for the matching</param>
        /// <returns>All items except the items that match the selectors from the second collection</returns>
        public static IEnumerable<TFirst> Except<TFirst, TSecond>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond> selector)
        {
            // Items from second and selectors already yielded both go into the set. So output is
            // also de-duplicated by selector: [1,1,2] except [2] yields one item with key 1.
            var exists = new HashSet<TSecond>();
            foreach (var secondItem in second)
            {
                exists.Add(secondItem);
            }
            foreach (var firstItem in first)
            {
                if (exists.Add(selector(firstItem)))
                {
                    yield return firstItem;
                }
            }
        }
    }
}
