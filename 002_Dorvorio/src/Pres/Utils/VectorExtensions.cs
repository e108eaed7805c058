using Dorvorio.Core.Utils;
using UnityEngine;

namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// Swizzles and component changes of vectors. The map lies in the world's x/z plane, so a 2D
    /// map point (x, y) is the world point (x, 0, y).
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// The vector with y replaced.
        /// </summary>
        public static Vector3 SetY(this Vector3 vector, float y) => new Vector3(vector.x, y, vector.z);

        /// <summary>
        /// The vector with z replaced.
        /// </summary>
        public static Vector3 SetZ(this Vector3 vector, float z) => new Vector3(vector.x, vector.y, z);

        /// <summary>
        /// (x, y), dropping z.
        /// </summary>
        public static Vector2 ToVector2xy(this Vector3 vector) => new Vector2(vector.x, vector.y);

        /// <summary>
        /// (x, 0, z): the world position moved onto the map plane.
        /// </summary>
        public static Vector3 ToVector3x0z(this Vector3 vector) => new Vector3(vector.x, 0, vector.z);

        /// <summary>
        /// (x, y, 0).
        /// </summary>
        public static Vector3 ToVector3xy0(this Vector3 vector) => new Vector3(vector.x, vector.y, 0);

        /// <summary>
        /// (x, 0, y): the world position of a map point.
        /// </summary>
        public static Vector3 ToVector3x0y(this Vector2 vector) => new Vector3(vector.x, 0, vector.y);

        /// <summary>
        /// (x, y, 0): a screen point as a position.
        /// </summary>
        public static Vector3 ToVector3xy0(this Vector2 vector) => new Vector3(vector.x, vector.y, 0);

        /// <summary>
        /// The component along the axis: x for horizontal, y for vertical.
        /// </summary>
        public static float FromAxis(this Vector2 vector, AlignmentAxis axis) => axis == AlignmentAxis.Horizontal ? vector.x : vector.y;

        /// <summary>
        /// The component along the axis: x for horizontal, y for vertical.
        /// </summary>
        public static float FromAxis(this Vector3 vector, AlignmentAxis axis) => axis == AlignmentAxis.Horizontal ? vector.x : vector.y;

        /// <summary>
        /// The point halfway between the two.
        /// </summary>
        public static Vector2 Center(this Vector2 a, Vector2 b) => (a + b) / 2f;

        /// <summary>
        /// The point halfway between the two.
        /// </summary>
        public static Vector3 Center(this Vector3 a, Vector3 b) => (a + b) / 2f;

        /// <summary>
        /// The vector multiplied component by component with the scale.
        /// </summary>
        public static Vector3 ScaledTo(this Vector3 vector, Vector3 scale) => Vector3.Scale(vector, scale);

        /// <summary>
        /// Sets the local y position to 0.
        /// </summary>
        public static void ResetLocalPositionY(this Transform transform)
        {
            transform.localPosition = transform.localPosition.SetY(0);
        }

        /// <summary>
        /// True when each component is approximately equal (Mathf.Approximately).
        /// </summary>
        public static bool EqualsApprox(this Vector3 vector, Vector3 other)
        {
            return Mathf.Approximately(vector.x, other.x) && Mathf.Approximately(vector.y, other.y)
                && Mathf.Approximately(vector.z, other.z);
        }

        /// <summary>
        /// The vector with x and y swapped, e.g. (lon, lat) into (lat, lon).
        /// </summary>
        public static Mapbox.Utils.Vector2d Reverse(this Mapbox.Utils.Vector2d vector)
        {
            return new Mapbox.Utils.Vector2d(vector.y, vector.x);
        }
    }
}
