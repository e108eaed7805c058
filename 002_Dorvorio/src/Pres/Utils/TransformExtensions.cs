using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Helpers for transforms.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// The direct children in sibling order, as a snapshot, so children can be destroyed or
        /// moved while looping.
        /// </summary>
        public static IEnumerable<Transform> Children(this Transform transform)
        {
            var children = new Transform[transform.childCount];
            for (var i = 0; i < children.Length; i++)
            {
                children[i] = transform.GetChild(i);
            }
            return children;
        }
    }
}
