// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Object.Instantiate: copies a GameObject hierarchy with its components' fields; references to objects inside the
    /// copied hierarchy point to their copies. The program's own types copy as Unity serializes them (public or
    /// [SerializeField] fields, [Serializable] classes deep (theirs and the engine's), lists and arrays); the stand-ins' types copy all their fields
    /// except [NonSerialized] ones.
    /// </summary>
    internal static class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Assemblies whose types copy by Unity's serialization rules (the rest copy all their fields).</summary>
        private static bool IsUserAssembly(Assembly a)
        {
            string n = a.GetName().Name;
            return n == "Dorvorio" || n.StartsWith("Dorvorio.", StringComparison.Ordinal);
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, worldPositionStays, position, rotation);
            if (original is Component comp)
            {
                GameObject copy = CloneGameObject(comp.gameObject, parent, worldPositionStays, position, rotation, out Dictionary<object, object> map);
                return (Object)map[comp];
            }
            return CloneAsset(original);
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
            => CloneGameObject(original, parent, worldPositionStays, position, rotation, out _);

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = BuildCopy(original, null, map, pairs);
            foreach (KeyValuePair<Component, Component> kv in pairs) CopyFields(kv.Key, kv.Value, map);
            root.name = original.name + "(Clone)";

            Transform rt = root.transform, ot = original.transform;
            if (position.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = position.Value;
                rt.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent != null)
            {
                rt.SetParent(parent, false);
                if (worldPositionStays)
                {
                    rt.position = ot.position;
                    rt.rotation = ot.rotation;
                }
            }
            else if (ot.parent != null && !(rt is RectTransform))
            {
                rt.localPosition = ot.position;
                rt.localRotation = ot.rotation;
            }
            // Activation last, so that Awake/OnEnable see the whole copy.
            if (original.m_ActiveSelf) root.SetActive(true);
            return root;
        }

        private static GameObject BuildCopy(GameObject original, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(original.name, original.transform is RectTransform);
            copy.m_ActiveSelf = false;
            copy.m_ActiveInHierarchy = false;
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.hideFlags = original.hideFlags;
            map[original] = copy;
            map[original.transform] = copy.transform;
            pairs.Add(new KeyValuePair<Component, Component>(original.transform, copy.transform));
            foreach (Component c in original.ComponentList.ToArray())
            {
                if (!Object.IsAlive(c) || c is Transform) continue;
                Component cc = copy.CreateComponent(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            if (parent != null)
            {
                copy.transform.m_Parent = parent;
                parent.ChildList.Add(copy.transform);
            }
            foreach (Transform child in original.transform.ChildList.ToArray())
            {
                if (!Object.IsAlive(child)) continue;
                GameObject cc = BuildCopy(child.gameObject, copy.transform, map, pairs);
                cc.m_ActiveSelf = child.gameObject.m_ActiveSelf;
            }
            return copy;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            try
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
            }
            catch (MissingMethodException)
            {
                copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map, true);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) ScriptableObject.Track(so);
            return copy;
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] fields)) return fields;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                {
                    bool user = IsUserAssembly(t.Assembly);
                    foreach (FieldInfo f in t.GetFields(FieldFlags))
                    {
                        if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (user)
                        {
                            if (f.IsInitOnly) continue;
                            bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                            if (!serialized) continue;
                        }
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                fields = list.ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool asset = false)
        {
            foreach (FieldInfo f in FieldsOf(from.GetType()))
            {
                object value = f.GetValue(from);
                if (TryCloneValue(value, f.FieldType, map, out object copy, IsUserAssembly(f.DeclaringType.Assembly)))
                {
                    try
                    {
                        f.SetValue(to, copy);
                    }
                    catch (FieldAccessException)
                    {
                    }
                }
            }
        }

        private static bool TryCloneValue(object value, Type declared, Dictionary<object, object> map, out object copy, bool userContext)
        {
            copy = null;
            // Where the original held null, Unity's serializer gives the copy an empty string,
            // array or list, or a new instance of the program's Serializable class; this stub
            // copies null as null.
            if (value == null) return true;
            if (value is Object uo)
            {
                copy = map.TryGetValue(uo, out object mapped) ? mapped : uo;
                return true;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal)
            {
                copy = value;
                return true;
            }
            if (value is Delegate) return false;
            if (type.IsValueType)
            {
                // Structs: copied by value; their reference fields remapped.
                object boxed = RuntimeHelpers.GetObjectValue(value);
                if (HasReferenceFields(type)) CopyStructFields(value, boxed = CopyBox(value), map, userContext);
                copy = boxed;
                return true;
            }
            // Unity serializes the program's Serializable class fields by value, so two fields
            // that share one instance get two separate copies; through this map the stub keeps
            // them shared in the copy.
            if (map.TryGetValue(value, out object known))
            {
                copy = known;
                return true;
            }
            if (value is UnityEventBase ev)
            {
                UnityEventBase ne = (UnityEventBase)Activator.CreateInstance(type, true);
                ne.CopyPersistentFrom(ev, map);
                map[value] = ne;
                copy = ne;
                return true;
            }
            if (type.IsArray)
            {
                Array src = (Array)value;
                // Unity does not serialize multidimensional arrays in the program's fields, so its
                // copy keeps whatever value the field got on creation; this stub gives the copy a
                // shallow clone whose elements are not remapped.
                if (src.Rank != 1) { copy = src.Clone(); return true; }
                Array dst = Array.CreateInstance(type.GetElementType(), src.Length);
                map[value] = dst;
                for (int i = 0; i < src.Length; i++)
                    if (TryCloneValue(src.GetValue(i), type.GetElementType(), map, out object e, userContext)) dst.SetValue(e, i);
                copy = dst;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(type, src.Count);
                map[value] = dst;
                foreach (object item in src)
                    dst.Add(TryCloneValue(item, type.GetGenericArguments()[0], map, out object e, userContext) ? e : null);
                copy = dst;
                return true;
            }
            if (!userContext && value is IDictionary dict && type.IsGenericType)
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(type, true);
                map[value] = nd;
                foreach (DictionaryEntry de in dict)
                    nd[de.Key] = TryCloneValue(de.Value, typeof(object), map, out object dv, userContext) ? dv : null;
                copy = nd;
                return true;
            }
            // Unity serializes the program's [Serializable] classes and the engine's own (a Gradient, an AnimationCurve).
            if (userContext ? !((type.Attributes & TypeAttributes.Serializable) != 0 && (IsUserAssembly(type.Assembly) || type.Assembly == typeof(Object).Assembly)) || type.IsAbstract : value is IEnumerable)
                return false;
            object c;
            try
            {
                // Unity serializes such a field by its declared type, so an instance of a derived
                // class comes back as the declared type and loses its extra fields; here the copy
                // takes the value's runtime type and keeps them.
                c = Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                c = RuntimeHelpers.GetUninitializedObject(type);
            }
            map[value] = c;
            CopyFields(value, c, map);
            copy = c;
            return true;
        }

        private static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();

        private static bool HasReferenceFields(Type t)
        {
            lock (s_HasRefs)
            {
                if (s_HasRefs.TryGetValue(t, out bool b)) return b;
                b = false;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsValueType) { b = true; break; }
                s_HasRefs[t] = b;
                return b;
            }
        }

        private static object CopyBox(object value) => RuntimeHelpers.GetObjectValue(value);

        private static void CopyStructFields(object from, object to, Dictionary<object, object> map, bool userContext)
        {
            foreach (FieldInfo f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType.IsValueType) continue;
                if (TryCloneValue(f.GetValue(from), f.FieldType, map, out object c, userContext)) f.SetValue(to, c);
            }
        }
    }
}
