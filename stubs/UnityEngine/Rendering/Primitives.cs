// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Built-in primitive shapes.</summary>
    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    /// <summary>Low-level drawing state (nothing is drawn; clears reach the active render texture).</summary>
    public static class GL
    {
        /// <summary>
        /// Unlike Unity, where these set up or push and pop the matrices that GL drawing uses,
        /// these calls do nothing in this stub.
        /// </summary>
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }

        /// <summary>Clears the active render texture to the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            // The depth flag is ignored here, and with no active render texture nothing happens at
            // all, whereas Unity clears the current render target, which may be the screen.
            if (clearColor && RenderTexture.active != null) RenderTexture.active.ClearColor = backgroundColor;
        }
        /// <summary>
        /// The depth value is ignored here, whereas Unity clears depth to it.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) => Clear(clearDepth, clearColor, backgroundColor);
    }

    /// <summary>Meshes of the primitives (unit size, centred), as Unity's.</summary>
    internal static class PrimitiveMeshes
    {
        public static Mesh Create(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Cube:
                    return Box();
                case PrimitiveType.Quad:
                    return Grid(1f, 1, false);
                case PrimitiveType.Plane:
                    return Grid(10f, 10, true);
                case PrimitiveType.Cylinder:
                    return Lathe(type, 24, 1);
                case PrimitiveType.Capsule:
                    return Lathe(type, 24, 12);
                default:
                    return Lathe(type, 24, 16);
            }
        }

        /// <summary>
        /// Meshes made here get only vertices, triangles, normals and bounds, with no UVs, and the
        /// cylinder built by Lathe has no end caps; Unity's primitive meshes carry UVs and its
        /// cylinder is capped.
        /// </summary>
        private static Mesh Box()
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 n in normals)
            {
                Vector3 a = Math.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                Vector3 b = Vector3.Cross(n, a);
                int i = v.Count;
                v.Add((n - a - b) * 0.5f);
                v.Add((n - a + b) * 0.5f);
                v.Add((n + a + b) * 0.5f);
                v.Add((n + a - b) * 0.5f);
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            return Finish(v, t);
        }

        private static Mesh Grid(float size, int cells, bool horizontal)
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            for (int y = 0; y <= cells; y++)
                for (int x = 0; x <= cells; x++)
                {
                    float fx = (x / (float)cells - 0.5f) * size, fy = (y / (float)cells - 0.5f) * size;
                    v.Add(horizontal ? new Vector3(fx, 0f, fy) : new Vector3(fx, fy, 0f));
                }
            for (int y = 0; y < cells; y++)
                for (int x = 0; x < cells; x++)
                {
                    int i = y * (cells + 1) + x;
                    t.AddRange(new[] { i, i + cells + 1, i + 1, i + 1, i + cells + 1, i + cells + 2 });
                }
            return Finish(v, t);
        }

        private static Mesh Lathe(PrimitiveType type, int segments, int rings)
        {
            List<Vector3> v = new List<Vector3>();
            List<int> t = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                float f = r / (float)rings;
                float y, radius;
                if (type == PrimitiveType.Cylinder)
                {
                    y = f * 2f - 1f;
                    radius = 0.5f;
                }
                else
                {
                    float a = (float)Math.PI * f;
                    y = -(float)Math.Cos(a) * 0.5f;
                    radius = (float)Math.Sin(a) * 0.5f;
                    if (type == PrimitiveType.Capsule) y += y > 0f ? 0.5f : -0.5f;
                }
                for (int s = 0; s <= segments; s++)
                {
                    float a = 2f * (float)Math.PI * s / segments;
                    v.Add(new Vector3((float)Math.Cos(a) * radius, y, (float)Math.Sin(a) * radius));
                }
            }
            for (int r = 0; r < rings; r++)
                for (int s = 0; s < segments; s++)
                {
                    int i = r * (segments + 1) + s;
                    t.AddRange(new[] { i, i + segments + 1, i + 1, i + 1, i + segments + 1, i + segments + 2 });
                }
            return Finish(v, t);
        }

        private static Mesh Finish(List<Vector3> v, List<int> t)
        {
            Mesh m = new Mesh();
            m.vertices = v.ToArray();
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }
    }

    /// <summary>Rectangle helpers of UI transforms.</summary>
    public static class RectTransformUtility
    {
        /// <summary>Bounds of a transform's RectTransforms (itself and below), in the space of root.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Matrix4x4 toLocal = root.worldToLocalMatrix;
            Vector3[] corners = new Vector3[4];
            foreach (RectTransform rt in rects)
            {
                rt.GetWorldCorners(corners);
                for (int j = 0; j < 4; j++)
                {
                    Vector3 p = toLocal.MultiplyPoint3x4(corners[j]);
                    vMin = Vector3.Min(p, vMin);
                    vMax = Vector3.Max(p, vMax);
                }
            }
            Bounds b = new Bounds(vMin, Vector3.zero);
            b.Encapsulate(vMax);
            return b;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        /// <summary>A screen point as a world point on the rectangle's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float dist = 0f;
            float denom = Vector3.Dot(ray.direction, plane.normal);
            if (Math.Abs(denom) < 1e-6f) return false;
            dist = -(Vector3.Dot(ray.origin, plane.normal) + plane.distance) / denom;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        /// <summary>A screen point in the rectangle's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            Vector3 pos = screenPos;
            pos.z -= 100f;
            return new Ray(pos, Vector3.forward);
        }

        /// <summary>
        /// Here the point is always rounded, and the transform and canvas are ignored; Unity
        /// returns the point unchanged unless the canvas is pixel-perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) => new Vector2(Mathf.Round(point.x), Mathf.Round(point.y));
        /// <summary>
        /// The rectangle comes back unadjusted here, and the canvas is ignored.
        /// </summary>
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
    }
}
