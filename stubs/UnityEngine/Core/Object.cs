// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Flags that hide or keep an object.</summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>
    /// Base of every engine object. A destroyed object compares equal to null and is false as a bool.
    /// </summary>
    public class Object
    {
        private static int s_NextInstanceId;

        [NonSerialized] internal int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] internal bool m_DestroyPending;
        [NonSerialized] private string m_Name;
        [NonSerialized] private HideFlags m_HideFlags;

        public Object()
        {
            // Instance IDs here count up from 1 in creation order. Unity hands out negative IDs
            // for objects created at runtime.
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
            m_Name = string.Empty;
        }

        /// <summary>The object's name (for components, their GameObject's).</summary>
        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) { m_Name = value ?? string.Empty; }

        /// <summary>Hide flags, kept as set.</summary>
        public HideFlags hideFlags
        {
            // The flags are only stored: nothing in this stub reads them. Unity uses them to hide
            // objects in the editor and to keep objects from being saved or unloaded.
            get => m_HideFlags;
            set => m_HideFlags = value;
        }

        /// <summary>A number unique to this object.</summary>
        public int GetInstanceID() => m_InstanceID;

        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            return other == null && !IsAlive(this);
        }
        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        private static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a);
            bool bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Instantiate ----

        /// <summary>Copies the object (a GameObject or a component: its whole hierarchy).</summary>
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, position, rotation);

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            // allowDestroyingAssets is ignored here, so prefab assets are destroyed like scene
            // objects. Unity refuses to destroy assets unless that flag is true.
            obj.DestroyNow();
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        /// <summary>Keeps the object across scene loads (there is one scene here: kept as a flag).</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in EnumerateObjects(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in EnumerateObjects(typeof(T), includeInactive)) result.Add((T)o);
            return result.ToArray();
        }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(EnumerateObjects(type, includeInactive)).ToArray();

        private static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in GameObject.AllObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
                yield break;
            }
            // A search for Object itself yields only live components and ScriptableObjects here,
            // never GameObjects. Unity's search for Object returns every loaded object,
            // GameObjects included.
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in GameObject.AllObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.ComponentList)
                    {
                        if (!IsAlive(c) || !type.IsInstanceOfType(c)) continue;
                        yield return c;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
            {
                foreach (ScriptableObject so in ScriptableObject.AllInstances())
                    if (type.IsInstanceOfType(so)) yield return so;
            }
        }
    }
}
