// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;

namespace UnityEngine.UI
{
    /// <summary>
    /// Screen-space tests on RectTransforms for the raycasts.
    /// </summary>
    internal static class UIGeometry
    {
        private static readonly Vector3[] s_Corners = new Vector3[4];

        /// <summary>Whether the screen point lies inside the rect shrunk by the padding (left, bottom, right, top).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam, Vector4 padding)
        {
            if (rect == null)
            {
                return false;
            }

            var r = rect.rect;
            var local = new Vector3[]
            {
                new Vector3(r.xMin + padding.x, r.yMin + padding.y, 0f),
                new Vector3(r.xMin + padding.x, r.yMax - padding.w, 0f),
                new Vector3(r.xMax - padding.z, r.yMax - padding.w, 0f),
                new Vector3(r.xMax - padding.z, r.yMin + padding.y, 0f),
            };

            var screen = new Vector2[4];
            for (int i = 0; i < 4; i++)
            {
                Vector3 world = rect.TransformPoint(local[i]);
                screen[i] = cam == null ? new Vector2(world.x, world.y) : (Vector2)cam.WorldToScreenPoint(world);
            }

            return InsideQuad(screen, screenPoint);
        }

        private static bool InsideQuad(Vector2[] q, Vector2 p)
        {
            bool hasPositive = false;
            bool hasNegative = false;
            for (int i = 0; i < 4; i++)
            {
                var a = q[i];
                var b = q[(i + 1) % 4];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cross > 0f)
                {
                    hasPositive = true;
                }
                else if (cross < 0f)
                {
                    hasNegative = true;
                }
            }

            return !(hasPositive && hasNegative);
        }
    }

    /// <summary>
    /// Order of objects in the hierarchy (drawing order: later objects are on top).
    /// </summary>
    internal static class HierarchyOrder
    {
        /// <summary>Position of t in a depth-first walk of root's subtree (root is 0), or -1.</summary>
        public static int Index(Transform root, Transform t)
        {
            int counter = 0;
            return Walk(root, t, ref counter);
        }

        private static int Walk(Transform node, Transform target, ref int counter)
        {
            if (node == target)
            {
                return counter;
            }

            counter++;
            for (int i = 0; i < node.childCount; i++)
            {
                int found = Walk(node.GetChild(i), target, ref counter);
                if (found >= 0)
                {
                    return found;
                }
            }

            return -1;
        }
    }
}
