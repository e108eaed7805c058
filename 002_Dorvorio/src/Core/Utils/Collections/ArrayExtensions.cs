/*
 * Small array and sequence helpers: copying whole arrays or ranges, building arrays from an index
 * function, filling arrays or lists from a sequence of known size, and finding the first matching
 * index, with -1 meaning not found.
 */
using System;
using System.Collections.Generic;

namespace Dorvorio.Core.Utils.Collections
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Index of the first element equal to value, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value) => Array.IndexOf(array, value);

        /// <summary>
        /// Shallow copy: a new array of the same length, so reference elements are shared with the
        /// source. A null array throws when Length is read.
        /// </summary>
        public static T[] CreateCopy<T>(this T[] arrayToCopy)
        {
            var length = arrayToCopy.Length;
            var copy = new T[length];
            Array.Copy(arrayToCopy, copy, length);
            return copy;
        }

        /// <summary>
        /// Copies length items starting at startIndex. For example, {a,b,c,d} with 1 and 2 gives
        /// {b,c}. Array.Copy throws when the range runs past the end of the source.
        /// </summary>
        public static T[] CreateCopy<T>(this T[] arrayToCopy,
            int startIndex, int length)
        {
            var copy = new T[length];
            Array.Copy(arrayToCopy, startIndex, copy, 0, length);
            return copy;
        }

        /// <summary>
        /// Calls itemSelector once per index, in ascending order. For example, length 3 with i
        /// =&gt; i * i gives {0,1,4}.
        /// </summary>
        public static T[] Create<T>(int length, Func<int, T> itemSelector)
        {
            var array = new T[length];
            for (var i = 0; i < array.Length; i++)
            {
                array[i] = itemSelector(i);
            }
            return array;
        }

        /// <summary>
        /// count sets the result size. Fewer items leave default values at the end; more items
        /// throw IndexOutOfRangeException on the write.
        /// </summary>
        public static T[] ToArray<T>(this IEnumerable<T> source, int count)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (count < 0) throw new ArgumentOutOfRangeException("count");

            var array = new T[count];
            var index = 0;

            foreach (var item in source)
            {
                array[index++] = item;
            }

            return array;
        }

        public static List<T> ToList<T>(this IEnumerable<T> source, int count)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (count < 0) throw new ArgumentOutOfRangeException("count");

            // Here count is only the starting capacity. Every item is added, so the list may end
            // up longer or shorter than count.
            var list = new List<T>(count);

            foreach (var item in source)
            {
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Index of the first item equal to the value; -1 if there is none.
        /// </summary>
        public static int GetIndex<T>(this T[] array, T value)
        {
            // Unlike IndexOf, a null array gives -1 instead of throwing.
            return array == null ? -1 : Array.IndexOf(array, value);
        }

        /// <summary>
        /// Index of the first item that matches; -1 if there is none.
        /// </summary>
        public static int GetIndex<T>(this T[] array, Func<T, bool> predicate)
        {
            if (array == null) return -1;
            for (var i = 0; i < array.Length; i++)
            {
                if (predicate(array[i])) return i;
            }
            return -1;
        }
    }
}
