// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Options of SendMessage.</summary>
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    /// <summary>An object in the scene: a Transform and components.</summary>
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> s_All = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> ComponentList = new List<Component>();
        [NonSerialized] private Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_ActiveInHierarchy;
        [NonSerialized] internal bool m_DontDestroyOnLoad;
        [NonSerialized] internal bool m_IsAsset;
        [NonSerialized] private string m_Tag = "Untagged";
        [NonSerialized] private int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components != null && components.Contains(typeof(RectTransform)))
        {
            if (components == null) return;
            foreach (Type t in components)
            {
                if (t == typeof(Transform) || t == typeof(RectTransform)) continue;
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            ComponentList.Add(m_Transform);
            m_ActiveInHierarchy = true;
            lock (s_All) s_All.Add(this);
        }

        /// <summary>The live objects of the scene (prefab assets are not in it).</summary>
        internal static List<GameObject> AllObjects()
        {
            lock (s_All) return s_All.Where(g => IsAlive(g) && !g.IsAssetPart).ToList();
        }

        internal static List<GameObject> AllIncludingAssets()
        {
            lock (s_All) return s_All.Where(g => IsAlive(g)).ToList();
        }

        internal bool IsAssetPart => m_Transform.root.gameObject.m_IsAsset;

        /// <summary>This object.</summary>
        public GameObject gameObject => this;
        /// <summary>The object's Transform.</summary>
        public Transform transform => m_Transform;
        /// <summary>Whether the object itself is active.</summary>
        public bool activeSelf => m_ActiveSelf;
        /// <summary>Whether the object and all its parents are active.</summary>
        public bool activeInHierarchy => m_ActiveInHierarchy && !m_Destroyed;
        /// <summary>Unity's old name of activeSelf.</summary>
        public bool active { get => activeSelf; set => SetActive(value); }
        public bool isStatic { get; set; }
        /// <summary>The scene it lives in (the one scene).</summary>
        public Scene scene => SceneManager.GetActiveScene();
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        public string tag
        {
            get => m_Tag;
            // Any string is accepted here and null or empty becomes Untagged, unlike Unity, which
            // throws a UnityException for a tag not defined in the tag manager.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }
        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>Activates or deactivates the object; runs OnEnable/Awake or OnDisable as the hierarchy changes.</summary>
        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            UpdateActiveInHierarchy();
        }

        internal void UpdateActiveInHierarchy()
        {
            Transform parent = m_Transform.parent;
            bool parentActive = parent == null || parent.gameObject.m_ActiveInHierarchy;
            SetActiveInHierarchy(!m_IsAsset && parentActive && m_ActiveSelf);
        }

        private void SetActiveInHierarchy(bool value)
        {
            if (m_ActiveInHierarchy == value)
            {
                return;
            }
            m_ActiveInHierarchy = value;
            if (value)
            {
                foreach (Component c in ComponentList.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb) && m_ActiveInHierarchy) mb.OnBecameActive();
            }
            else
            {
                foreach (Component c in ComponentList.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) mb.OnBecameInactive();
            }
            foreach (Transform child in m_Transform.ChildList.ToArray())
            {
                if (child == null) continue;
                GameObject cg = child.gameObject;
                cg.SetActiveInHierarchy(m_ActiveInHierarchy && cg.m_ActiveSelf);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component (and the ones it requires); Awake/OnEnable run when the object is active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed.");
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform existing) return existing;
                return ReplaceWithRectTransform();
            }
            if (componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError("Cannot add component of abstract type " + componentType.Name);
                return null;
            }
            if (componentType.GetCustomAttribute<DisallowMultipleComponent>(true) != null)
            {
                Component present = GetComponent(componentType);
                if (present != null) return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            }
            Component c = CreateComponent(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.OnBecameActive();
            return c;
        }

        /// <summary>Creates and attaches a component without running its messages.</summary>
        internal Component CreateComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            ComponentList.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.Register(mb);
            return c;
        }

        private RectTransform ReplaceWithRectTransform()
        {
            Transform old = m_Transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = this;
            rt.CopyFrom(old);
            int idx = ComponentList.IndexOf(old);
            ComponentList[idx] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal void RemoveComponent(Component c) => ComponentList.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            // A destroyed GameObject gives null here, unlike Unity, which throws a
            // MissingReferenceException when GetComponent is called on it.
            if (m_Destroyed) return null;
            foreach (Component c in ComponentList)
                if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in ComponentList)
                if (IsAlive(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && (!(component is Object o) || o);
        }
        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }
        public Component[] GetComponents(Type type) => ComponentList.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in EnumerateInChildren(type, includeInactive)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => EnumerateInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => EnumerateInChildren(type, includeInactive).ToArray();

        private IEnumerable<Component> EnumerateInChildren(Type type, bool includeInactive)
        {
            if (m_Destroyed) yield break;
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in ComponentList.ToArray())
                if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
            foreach (Transform child in m_Transform.ChildList.ToArray())
            {
                if (!IsAlive(child)) continue;
                foreach (Component c in child.gameObject.EnumerateInChildren(type, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            foreach (Component c in EnumerateInParent(type, includeInactive)) return c;
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => EnumerateInParent(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => EnumerateInParent(type, includeInactive).ToArray();

        private IEnumerable<Component> EnumerateInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                GameObject g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.ComponentList.ToArray())
                    if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && IsAlive(mb)) found |= Messages.Send(mb, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        /// <summary>Calls the named method on this object and its children.</summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            // The options argument is ignored and nothing is logged when no method receives the
            // message, unlike Unity, which logs an error under RequireReceiver.
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(false))
                Messages.Send(mb, methodName, parameter);
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        /// <summary>A GameObject with the primitive's mesh, a MeshRenderer and a fitting collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMeshes.Create(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                // Every type not matched above gets a MeshCollider here; in Unity a Cylinder
                // primitive gets a CapsuleCollider instead.
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
                    break;
            }
            return go;
        }

        // ---- find ----

        /// <summary>Finds an active object by name, or by path "a/b/c".</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in AllObjects())
                {
                    if (go.transform.parent != null || go.name != rootName || !go.activeInHierarchy) continue;
                    if (slash < 0) return go;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in AllObjects())
                if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag)
        {
            // An undefined tag gives null here, unlike Unity, which throws a UnityException when
            // the tag is not defined in the tag manager.
            foreach (GameObject go in AllObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllObjects().Where(go => go.activeInHierarchy && go.m_Tag == tag).ToArray();

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            // OnDisable for what is active, then OnDestroy, children first as Unity does for the subtree.
            if (m_ActiveInHierarchy)
            {
                m_ActiveInHierarchy = false;
                foreach (Component c in ComponentList.ToArray())
                    if (c is MonoBehaviour mb && IsAlive(mb)) mb.OnBecameInactive();
                foreach (Transform child in m_Transform.ChildList.ToArray()) child.gameObject.DeactivateForDestroy();
            }
            DestroyTree();
            Transform parent = m_Transform.parent;
            if (parent != null) parent.ChildList.Remove(m_Transform);
            m_Transform.m_Parent = null;
        }

        private void DeactivateForDestroy()
        {
            if (!m_ActiveInHierarchy) return;
            m_ActiveInHierarchy = false;
            foreach (Component c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && IsAlive(mb)) mb.OnBecameInactive();
            foreach (Transform child in m_Transform.ChildList.ToArray()) child.gameObject.DeactivateForDestroy();
        }

        private void DestroyTree()
        {
            // Every OnDestroy of the subtree runs while the subtree is still alive (as in Unity, a parent's
            // OnDestroy can still use its children), then the whole subtree is destroyed.
            SendOnDestroy();
            MarkDestroyed();
        }

        private void SendOnDestroy()
        {
            foreach (Transform child in m_Transform.ChildList.ToArray())
                if (IsAlive(child)) child.gameObject.SendOnDestroy();
            foreach (Component c in ComponentList.ToArray())
                if (c is MonoBehaviour mb && IsAlive(mb)) mb.RunOnDestroy();
        }

        private void MarkDestroyed()
        {
            foreach (Transform child in m_Transform.ChildList.ToArray())
                if (IsAlive(child)) child.gameObject.MarkDestroyed();
            foreach (Component c in ComponentList.ToArray()) c.m_Destroyed = true;
            m_Destroyed = true;
            lock (s_All) s_All.Remove(this);
        }

        /// <summary>All root objects of the scene.</summary>
        internal static GameObject[] Roots() => AllObjects().Where(g => g.transform.parent == null).ToArray();
    }

    /// <summary>Thrown on use of a destroyed object.</summary>
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

}
