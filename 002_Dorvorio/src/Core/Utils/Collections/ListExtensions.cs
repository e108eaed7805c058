using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Helpers for lists: returning pooled items, and sorted inserts.
    /// </summary>
    public static class ListExtensions
    {
        /// <summary>
        /// Returns every item of the list (or set) to the pool, then empties it.
        /// </summary>
        public static void ReturnToPoolAndClear<T>(this ICollection<T> list, Pool<T> pool)
        {
            if (list == null) return;
            foreach (var item in list)
            {
                pool.Return(item);
            }
            list.Clear();
        }

        /// <summary>
        /// Returns every item to the pool. The collection itself is left as it is.
        /// </summary>
        public static void ReturnToPool<T>(this IEnumerable<T> items, Pool<T> pool)
        {
            if (items == null) return;
            foreach (var item in items.ToArray())
            {
                pool.Return(item);
            }
        }

        /// <summary>
        /// Inserts the item after the last item that sorts before or equal to it (the items'
        /// default comparer), so a sorted list stays sorted.
        /// </summary>
        public static void AddAlphabetically<T>(this List<T> list, T item)
        {
            list.Insert(SortedIndex(list, item), item);
        }

        /// <summary>
        /// Inserts each item at its sorted place.
        /// </summary>
        public static void AddRangeAlphabetically<T>(this List<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.AddAlphabetically(item);
            }
        }

        /// <summary>
        /// True when both sequences hold equal items in the same order; null counts as empty.
        /// </summary>
        public static bool EqualsCollection<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (ReferenceEquals(first, second)) return true;
            return (first ?? Enumerable.Empty<T>()).SequenceEqual(second ?? Enumerable.Empty<T>());
        }

        /// <summary>
        /// The first item, or the default value when there is none.
        /// </summary>
        public static T GetFirst<T>(this IEnumerable<T> items)
        {
            if (items is IList<T> list) return list.Count > 0 ? list[0] : default;
            return items.FirstOrDefault();
        }

        /// <summary>
        /// The last item, or the default value when there is none.
        /// </summary>
        public static T GetLast<T>(this IEnumerable<T> items)
        {
            if (items is IList<T> list) return list.Count > 0 ? list[list.Count - 1] : default;
            return items.LastOrDefault();
        }

        /// <summary>
        /// Removes the item by moving the last item into its place (no shifting, so the order
        /// changes). False when the item is not in the list.
        /// </summary>
        public static bool SwapRemove<T>(this List<T> list, T item)
        {
            var index = list.IndexOf(item);
            if (index < 0) return false;
            list.SwapRemove(index);
            return true;
        }

        /// <summary>
        /// Removes the item at the index by moving the last item into its place.
        /// </summary>
        public static void SwapRemove<T>(this List<T> list, int index)
        {
            var last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        /// <summary>
        /// A copy rotated so that it starts at the given index, e.g. [a, b, c, d] from 2 gives
        /// [c, d, a, b].
        /// </summary>
        public static T[] ShiftArray<T>(this T[] array, int startIndex)
        {
            var length = array.Length;
            var shifted = new T[length];
            if (length == 0) return shifted;
            startIndex = ((startIndex % length) + length) % length;
            for (var i = 0; i < length; i++)
            {
                shifted[i] = array[(startIndex + i) % length];
            }
            return shifted;
        }

        private static int SortedIndex<T>(List<T> list, T item)
        {
            var comparer = Comparer<T>.Default;
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (comparer.Compare(list[mid], item) <= 0) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }
    }
}
