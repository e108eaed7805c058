// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A set of layers as bits.</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] s_Names = new string[32];

        static LayerMask()
        {
            s_Names[0] = "Default";
            s_Names[1] = "TransparentFX";
            s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water";
            s_Names[5] = "UI";
        }

        [SerializeField] private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Names a user layer (the project's layers, which Unity keeps in its settings; set by the start).</summary>
        public static void SetLayerName(int layer, string name) => s_Names[layer] = name;

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? string.Empty : string.Empty;
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    /// <summary>Trigger interaction of queries.</summary>
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>A ray hit.</summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// These are always zero and -1 here because no triangles are tested; Unity gives the
        /// texture coordinate and triangle index of a mesh collider hit.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public int triangleIndex => -1;
        public Transform transform => collider != null ? collider.transform : null;
    }

    /// <summary>A body for physics, kept as set (nothing is simulated).</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    /// <summary>Base of the colliders: the ray tests run against their world bounds.</summary>
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;

        /// <summary>World bounds.</summary>
        public Bounds bounds => Renderer.TransformBounds(transform, LocalBounds());

        internal virtual Bounds LocalBounds()
        {
            Renderer r = GetComponent<Renderer>();
            return r != null ? r.LocalBounds() : new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// This is the nearest point on the world bounding box, so for a sphere or capsule it lies
        /// on that box rather than on the shape's surface as in Unity.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>Ray against this collider (its world bounds; a box collider's oriented box).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!Intersect(ray, out float d, out Vector3 normal) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, normal = normal, collider = this };
            return true;
        }

        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            normal = default;
            if (!b.IntersectRay(ray, out distance)) return false;
            normal = FaceNormal(b, ray.GetPoint(distance));
            return true;
        }

        private static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            Vector3 local = p - b.center, e = b.extents;
            float bx = e.x > 0f ? Math.Abs(local.x / e.x) : 0f, by = e.y > 0f ? Math.Abs(local.y / e.y) : 0f, bz = e.z > 0f ? Math.Abs(local.z / e.z) : 0f;
            if (bx >= by && bx >= bz) return new Vector3(Math.Sign(local.x), 0f, 0f);
            if (by >= bz) return new Vector3(0f, Math.Sign(local.y), 0f);
            return new Vector3(0f, 0f, Math.Sign(local.z) == 0 ? -1f : Math.Sign(local.z));
        }
    }

    /// <summary>A box collider.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() => new Bounds(center, size);

        /// <summary>The box turned and scaled with its transform, as Unity's box collider (slab test along its axes).</summary>
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 scale = Vector3.Scale(transform.lossyScale, size), delta = transform.TransformPoint(center) - ray.origin;
            Vector3[] axes = { transform.right, transform.up, transform.forward };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0f;
            normal = default;
            for (int i = 0; i < 3; i++)
            {
                float half = Math.Abs(scale[i]) / 2f, e = Vector3.Dot(axes[i], delta), f = Vector3.Dot(axes[i], ray.direction);
                if (Math.Abs(f) < 1e-9f)
                {
                    if (Math.Abs(e) > half) return false;
                    continue;
                }
                float t1 = (e - half) / f, t2 = (e + half) / f;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = -Math.Sign(f) * axes[i];
                }
                far = Math.Min(far, t2);
                if (near > far || far < 0f) return false;
            }
            // A ray that starts inside the box hits it here at distance 0, at the ray's origin,
            // while Unity's raycasts do not detect a collider that the ray starts inside.
            distance = Math.Max(near, 0f);
            return true;
        }
    }

    /// <summary>A sphere collider.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Rays and overlaps meet the box around the sphere, so a ray through a corner of that box
        /// hits here even though it misses the sphere in Unity.
        /// </summary>
        internal override Bounds LocalBounds() => new Bounds(center, Vector3.one * radius * 2f);
    }

    /// <summary>A capsule collider.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds()
        {
            Vector3 s = Vector3.one * radius * 2f;
            s[direction] = Math.Max(height, radius * 2f);
            return new Bounds(center, s);
        }
    }

    /// <summary>A mesh collider: the mesh's bounds.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds();
    }

    /// <summary>Ray queries against the colliders of active objects (their world bounds).</summary>
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;

        private static IEnumerable<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (!triggers && c.isTrigger)) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (c.Raycast(ray, out RaycastHit hit, maxDistance)) yield return hit;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool any = false;
            foreach (RaycastHit h in Hits(ray, maxDistance, layerMask, queryTriggerInteraction))
            {
                if (!any || h.distance < hitInfo.distance) hitInfo = h;
                any = true;
            }
            return any;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray, out _, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray, out _, maxDistance);
        public static bool Raycast(Ray ray) => Raycast(ray, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(new Ray(origin, direction), maxDistance);
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(new Ray(origin, direction));

        /// <summary>
        /// Hits come back nearest first here, while Unity returns them in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Hits(ray, maxDistance, layerMask, q).OrderBy(h => h.distance).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, float.PositiveInfinity);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(new Ray(origin, direction), maxDistance);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask, q);
            // Because the hits are sorted, a results array that is too short keeps the nearest
            // ones; Unity gives no such order.
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(ray, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(ray, results, maxDistance, DefaultRaycastLayers);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results) => RaycastNonAlloc(ray, results, float.PositiveInfinity);

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        /// <summary>
        /// Triggers are included here whatever queriesHitTriggers says, and the test uses distance
        /// to each collider's world bounds rather than its shape, unlike Unity.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
            => Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            // The orientation is ignored and the box stays aligned with the world axes, whereas
            // Unity turns the box by it.
            Bounds box = new Bounds(center, halfExtents * 2f);
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0 && c.bounds.Intersects(box)).ToArray();
        }
        public static void SyncTransforms() { }
        /// <summary>
        /// This does nothing here; in Unity, Simulate steps the physics scene by the given time.
        /// </summary>
        public static void Simulate(float step) { }
    }
}
