using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Core.Utils.Collections
{
     public static class EnumerableExtensions
    {
        /// <summary>
        /// Yields items whose selected key is neither in second nor already yielded, so duplicate
        /// keys in first are dropped after the first occurrence.
        /// </summary>
        public static IEnumerable<TFirst> Except<TFirst, TSecond>(
        this IEnumerable<TFirst> first,
        IEnumerable<TSecond> second,
        Func<TFirst, TSecond> selector)
        {
            var set = new HashSet<TSecond>();
            foreach (var item in second)
            {
                set.Add(item);
            }

            foreach (var item in first)
            {
                if (set.Add(selector(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Clamps a float range to the min/max of a collection of values.
        /// </summary>
        /// <param name="values">The values to measure.</param>
        /// <param name="minValue">The minimum allowed value in the range.</param>
        /// <param name="maxValue">The maximum allowed value in the range.</param>
        /// <returns>The clamped range of the values.</returns>
        public static FloatRange ValueRange(this IEnumerable<float> values, float minValue = float.MinValue, float maxValue = float.MaxValue)
        {
            return new FloatRange(
                Math.Max(minValue, values.Min()),
                Math.Min(maxValue, values.Max()));
        }

        public static FloatRange ValueRange(this IEnumerable<double> values)
        {
            // Double values are narrowed to float, so large values lose precision.
            return new FloatRange(
                (float)values.Min(),
                (float)values.Max());
        }

        /// <summary>
        /// Alternates a0, b0, a1, b1 and stops when either sequence runs out, so trailing items of
        /// the longer one are dropped.
        /// </summary>
        public static IEnumerable<T> Interleave<T>(this IEnumerable<T> a, IEnumerable<T> b)
        {
            using (IEnumerator<T> enumeratorA = a.GetEnumerator(), enumeratorB = b.GetEnumerator())
            {
                while (enumeratorA.MoveNext() && enumeratorB.MoveNext())
                {
                    yield return enumeratorA.Current;
                    yield return enumeratorB.Current;
                }
            }
        }

        /// <summary>
        /// Brings a mirror collection up to date with the source: calls doOnAdd for each source item
        /// missing from current, doOnRemove for each item of current no longer in the source, and
        /// doOnExisting for items in both. Works on snapshots, so the actions may change current.
        /// </summary>
        public static void SyncCollection<T>(this IEnumerable<T> source, IEnumerable<T> current, Action<T> doOnAdd,
            Action<T> doOnRemove, Action<T> doOnExisting = null, IEqualityComparer<T> comparer = null)
        {
            var wantedItems = source?.ToArray() ?? Array.Empty<T>();
            var existing = current?.ToArray() ?? Array.Empty<T>();
            var wanted = new HashSet<T>(wantedItems, comparer);
            foreach (var item in existing)
            {
                if (!wanted.Contains(item)) doOnRemove?.Invoke(item);
            }

            var had = new HashSet<T>(existing, comparer);
            foreach (var item in wantedItems.Distinct(comparer))
            {
                if (had.Contains(item)) doOnExisting?.Invoke(item);
                else doOnAdd?.Invoke(item);
            }
        }
    }
}
