// Stand-in for the Mapbox Unity SDK (maps and geo utilities), written from this project's calls.
using UnityEngine;

namespace Mapbox.Unity.Utilities
{
    /// <summary>
    /// Moves between the map plane (x, z in world space) and 2D vectors.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>A world position's x and z as a 2D vector.</summary>
        public static Vector2 ToVector2xz(this Vector3 v) => new Vector2(v.x, v.z);

        /// <summary>A 2D vector laid on the map plane: (x, 0, y).</summary>
        public static Vector3 ToVector3xz(this Vector2 v) => new Vector3(v.x, 0f, v.y);
    }
}
