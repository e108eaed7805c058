// Stand-in for Odin Inspector and Serializer (Sirenix.OdinInspector, Sirenix.Utilities), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.Utilities
{
    // Class names differ from the project's own ListExtensions and RectExtensions, which some
    // files name explicitly alongside this namespace; callers here only use extension syntax.

    /// <summary>List helpers.</summary>
    public static class ListSizeExtensions
    {
        /// <summary>Grows the list with default values, or trims it from the end, to the given length.</summary>
        public static void SetLength<T>(this IList<T> list, int length)
        {
            if (list is List<T> concrete && concrete.Count > length)
            {
                concrete.RemoveRange(length, concrete.Count - length);
                return;
            }
            while (list.Count > length) list.RemoveAt(list.Count - 1);
            while (list.Count < length) list.Add(default);
        }
    }

    /// <summary>Collection helpers.</summary>
    public static class LinqExtensions
    {
        /// <summary>Whether the list is null or has no items.</summary>
        public static bool IsNullOrEmpty<T>(this IList<T> list)
        {
            return list == null || list.Count == 0;
        }

        /// <summary>Runs the action on each item; returns the source.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source) action(item);
            return source;
        }

        /// <summary>Runs the action on each item with its index; returns the source.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int index = 0;
            foreach (var item in source) action(item, index++);
            return source;
        }
    }

    /// <summary>Rect helpers.</summary>
    public static class RectGrowExtensions
    {
        /// <summary>The rect grown by the amount on every side (shrunk when negative).</summary>
        public static Rect Expand(this Rect rect, float expand)
        {
            return new Rect(rect.x - expand, rect.y - expand, rect.width + expand * 2, rect.height + expand * 2);
        }
    }
}
