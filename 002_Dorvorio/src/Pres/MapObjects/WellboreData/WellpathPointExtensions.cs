using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MapObjects.WellboreData
{
    /// <summary>
    /// Geometry on a wellpath given as points ordered from the top of the well down, each with its
    /// depth in z (negative downwards). Depths are taken as -|depth|, as in GetIndexAtDepth, so
    /// positive and negative depths both work. Between points the path is linear.
    /// </summary>
    public static class WellpathPointExtensions
    {
        /// <summary>
        /// The point of the path at the depth, interpolated between the two points around it; above
        /// the first or below the last point, that end point. An empty path gives Vector3.zero.
        /// </summary>
        public static Vector3 GetPointAtDepth(this Vector3[] path, float depth)
        {
            if (path == null || path.Length == 0) return Vector3.zero;
            depth = -Mathf.Abs(depth);
            if (depth >= path[0].z) return path[0];

            for (int i = 1; i < path.Length; i++)
            {
                Vector3 upper = path[i - 1];
                Vector3 lower = path[i];
                if (depth >= lower.z)
                {
                    float span = upper.z - lower.z;
                    float t = span > 0f ? (upper.z - depth) / span : 0f;
                    return Vector3.Lerp(upper, lower, t);
                }
            }

            return path[path.Length - 1];
        }

        /// <summary>
        /// The part of the path between two depths (in either order): the point at the upper
        /// depth, every path point strictly between, and the point at the lower depth. A range
        /// outside the path gives the nearest end point twice.
        /// </summary>
        public static Vector3[] GetPathAtDepth(this Vector3[] path, float fromDepth, float toDepth)
        {
            if (path == null || path.Length == 0) return new Vector3[0];
            float a = -Mathf.Abs(fromDepth);
            float b = -Mathf.Abs(toDepth);
            float top = Mathf.Max(a, b);
            float bottom = Mathf.Min(a, b);

            var points = new List<Vector3> { path.GetPointAtDepth(top) };
            foreach (Vector3 point in path)
            {
                if (point.z < top && point.z > bottom) points.Add(point);
            }
            points.Add(path.GetPointAtDepth(bottom));
            return points.ToArray();
        }

        /// <summary>
        /// The point on the path nearest to a point of the path's vertical plane, given as
        /// (x, depth): the well view draws the path with depth (z) upright, so the path is compared
        /// on x and z. Between path points the path is followed linearly. An empty path gives
        /// Vector3.zero.
        /// </summary>
        public static Vector3 GetClosestPoint(this Vector3[] path, Vector2 point)
        {
            if (path == null || path.Length == 0) return Vector3.zero;
            if (path.Length == 1) return path[0];

            Vector3 closest = path[0];
            float closestDistance = float.PositiveInfinity;
            for (int i = 1; i < path.Length; i++)
            {
                Vector2 a = new Vector2(path[i - 1].x, path[i - 1].z);
                Vector2 b = new Vector2(path[i].x, path[i].z);
                Vector2 ab = b - a;
                float lengthSqr = ab.sqrMagnitude;
                float t = lengthSqr > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSqr) : 0f;
                float distance = (a + ab * t - point).sqrMagnitude;
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = Vector3.Lerp(path[i - 1], path[i], t);
                }
            }

            return closest;
        }
    }
}
