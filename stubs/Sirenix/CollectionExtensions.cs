// Stand-in for Odin Inspector and Serializer (Sirenix.OdinInspector, Sirenix.Utilities), written from this project's calls.
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    /// <summary>List helpers.</summary>
    public static class ListExtensions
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
    }
}
