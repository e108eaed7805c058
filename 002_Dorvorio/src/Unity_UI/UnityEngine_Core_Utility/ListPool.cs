/*
 * Lends List<T> instances from one static pool per element type, so callers avoid new allocations.
 * The pool clears lists through the action it is given, and Release returns a list for later Get
 * calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Dorvorio.Unity_UI.UnityEngine_Core_Utility
{
    /// <summary>
	/// Object pool for lists.
	/// </summary>
	internal static class ListPool<T>
    {
        // Object pool to avoid allocations.
        private static readonly ObjectPool<List<T>> s_ListPool = new ObjectPool<List<T>>(null, l => l.Clear());

        public static List<T> Get()
        {
            return s_ListPool.Get();
        }

        public static void Release(List<T> toRelease)
        {
            s_ListPool.Release(toRelease);
        }
    }
}
