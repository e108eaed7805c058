using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dorvorio.Player
{
    /// <summary>
    /// Does what Unity's scene and prefab loader does, generically: each serialized field (public, or
    /// [SerializeField]) of a component or ScriptableObject that holds a component, GameObject, Transform,
    /// ScriptableObject, or an array/list of them, gets a new object of the field's type, filled the same way.
    /// An abstract element type gets one of each concrete class of the program that derives from it.
    /// Art (sprites, textures, fonts, materials...) gets blank placeholders; [Serializable] classes are made
    /// and filled; lists and arrays of anything else are empty, as Unity leaves them.
    /// </summary>
    public sealed class SceneBuilder
    {
        private const int MaxDepth = 12;
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly Assembly[] _program;
        private readonly Dictionary<Type, object> _assets = new Dictionary<Type, object>();
        private readonly Dictionary<string, Type[]> _extraComponents;
        private readonly Dictionary<string, (string Name, Type[] Components)[]> _extraChildren;
        private readonly List<GameObject> _scene = new List<GameObject>();

        /// <summary>
        /// A builder for the types of the given assemblies. extraComponents names, per component class name
        /// ("Class") or field ("Class.field"), the components its object carries without a field for them (the
        /// code looks them up with GetComponent). extraChildren names, per component class name, the children its
        /// object carries as Unity's UI menu makes them (a button's label, a toggle's background and label).
        /// </summary>
        public SceneBuilder(IEnumerable<Assembly> program, Dictionary<string, Type[]> extraComponents = null,
            Dictionary<string, (string Name, Type[] Components)[]> extraChildren = null)
        {
            _program = program.ToArray();
            _extraComponents = extraComponents ?? new Dictionary<string, Type[]>();
            _extraChildren = extraChildren ?? new Dictionary<string, (string Name, Type[] Components)[]>();
        }

        /// <summary>
        /// A scene object with the given components, made inactive and filled; ActivateScene activates it, so Awake
        /// and OnEnable see the fields set as in a loaded scene. With fieldsArePrefabs the objects of its fields are prefab
        /// assets (a container of prefabs) instead of scene children. configure runs before activation. Null
        /// when a component type is missing (not compiled).
        /// </summary>
        public GameObject AddToScene(string name, bool fieldsArePrefabs, Action<GameObject> configure, params Type[] components)
        {
            if (components.Any(t => t == null))
            {
                Console.WriteLine("[player] " + name + " not built: its class is not compiled");
                return null;
            }

            var go = components.Contains(typeof(RectTransform)) ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.SetActive(false);
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
            {
                var component = AddComponent(go, type);
                Fill(component, component.GetType(), 0, fieldsArePrefabs);
            }

            configure?.Invoke(go);
            _scene.Add(go);
            return go;
        }

        /// <summary>Activates the scene objects made so far, in order (Awake and OnEnable run), as a scene load does once all are read.</summary>
        public void ActivateScene()
        {
            _scene.ForEach(go => go.SetActive(true));
            _scene.Clear();
        }

        /// <summary>A prefab asset (outside the scene) of the component type, made once per type.</summary>
        public object Prefab(Type type, int depth = 0)
        {
            if (_assets.TryGetValue(type, out var made))
            {
                return made;
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var asset = ScriptableObject.CreateInstance(type);
                asset.name = type.Name;
                _assets[type] = asset;
                Fill(asset, type, depth + 1, true);
                return asset;
            }

            var go = PrefabAssets.Create(type.Name, IsUi(type) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (type == typeof(GameObject))
            {
                return _assets[type] = go;
            }

            var component = AddComponent(go, type);
            _assets[type] = component;
            Fill(component, component.GetType(), depth + 1, false);
            return component;
        }

        private Component AddComponent(GameObject go, Type type)
        {
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            if (_extraComponents.TryGetValue(type.Name, out var extra))
            {
                foreach (var t in extra.Where(t => go.GetComponent(t) == null))
                {
                    Fill(go.AddComponent(t), t, MaxDepth, false);
                }
            }

            // All the children first, then their components, so that their fields can reference each other.
            var made = new List<(Transform, Type[])>();
            foreach (var (path, components) in _extraChildren.TryGetValue(type.Name, out var children) ? children : Array.Empty<(string, Type[])>())
            {
                var parent = go.transform;
                foreach (var name in path.Split('/'))
                {
                    var child = parent.Find(name);
                    if (child == null)
                    {
                        child = new GameObject(name, typeof(RectTransform)).transform;
                        child.SetParent(parent, false);
                    }

                    parent = child;
                }

                made.Add((parent, components));
            }

            made.ForEach(m => m.Item2.ToList().ForEach(t => AddComponent(m.Item1.gameObject, t)));
            made.ForEach(m => m.Item2.ToList().ForEach(t => Fill(m.Item1.GetComponent(t), t, MaxDepth, false)));

            return component;
        }

        /// <summary>Gives each serialized field of the object (its own class and its bases) its value.</summary>
        private void Fill(object target, Type type, int depth, bool fieldsArePrefabs)
        {
            var go = (target as Component)?.gameObject;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(InstanceFields).Where(IsSerialized))
                {

                    // What the class itself sets up stays (objects already there, plain values from initializers),
                    // except empty lists and arrays of objects, which the loader fills.
                    var present = field.GetValue(target);
                    if (present is Object o ? o : present != null && !(present is ICollection c && c.Count == 0 && IsReference(ElementType(field.FieldType))))
                    {
                        continue;
                    }

                    var asPrefab = fieldsArePrefabs || go == null || field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                    var value = MakeValue(go, field.FieldType, field.Name, depth, asPrefab);
                    if (value is Component made && _extraComponents.TryGetValue(t.Name + "." + field.Name, out var extra))
                    {
                        foreach (var e in extra.Where(e => made.gameObject.GetComponent(e) == null))
                        {
                            made.gameObject.AddComponent(e);
                        }
                    }
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        /// <summary>The value Unity's loader would give a field of this type (null: leave it).</summary>
        private object MakeValue(GameObject owner, Type type, string name, int depth, bool asPrefab)
        {
            var element = ElementType(type);
            if (element != null)
            {
                var items = IsReference(element) && depth < MaxDepth
                    ? ConcreteTypes(element).Select(t => MakeValue(owner, t, name, depth, asPrefab)).Where(v => v != null).ToList()
                    : new List<object>();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                items.ForEach(i => list.Add(i));
                if (!type.IsArray)
                {
                    return list;
                }

                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }

            if (!typeof(Object).IsAssignableFrom(type))
            {
                return MakePlain(type, owner, depth, asPrefab);
            }

            if (typeof(ScriptableObject).IsAssignableFrom(type) || (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)))
            {
                var made = ConcreteTypes(type).FirstOrDefault();
                return made == null ? null : typeof(ScriptableObject).IsAssignableFrom(type) ? Prefab(made, depth) : Placeholder(made);
            }

            if (type.IsAbstract || type.IsInterface)
            {
                var ui = owner != null && owner.transform is RectTransform;
                var declared = type.Assembly;
                type = ConcreteTypes(type).OrderBy(t => IsUi(t) == ui ? 0 : 1).ThenBy(t => t.Assembly == declared ? 0 : 1).FirstOrDefault();
                if (type == null)
                {
                    return null;
                }
            }

            // A part of a hierarchy that is already there (a panel's canvas, an object's own transform) is referenced.
            var ancestor = owner == null || type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type) ? null : owner.transform.parent?.gameObject.GetComponentInParent(type, true);
            if (ancestor != null)
            {
                return ancestor;
            }

            var childName = string.IsNullOrEmpty(name) ? type.Name : name.TrimStart('_');
            // A child that the object already has under the field's name (a control's template, label...) is referenced.
            var named = owner?.GetComponentsInChildren<Transform>(true)?.FirstOrDefault(c => c != owner.transform &&
                string.Equals(c.name.Replace(" ", ""), childName.StartsWith("m_") ? childName.Substring(2) : childName, StringComparison.OrdinalIgnoreCase));
            if (named != null && (type == typeof(GameObject) ? true : named.GetComponent(type) != null))
            {
                return type == typeof(GameObject) ? named.gameObject : named.GetComponent(type);
            }

            if (depth >= MaxDepth)
            {
                return null;
            }

            // A ScriptableObject (no owner object) can only reference assets.
            if (asPrefab || owner == null)
            {
                return Prefab(type, depth + 1);
            }

            var child = IsUi(type) ? new GameObject(childName, typeof(RectTransform)) : new GameObject(childName);
            if (owner != null)
            {
                child.transform.SetParent(owner.transform, false);
            }

            if (type == typeof(GameObject))
            {
                return child;
            }

            var component = AddComponent(child, type);
            Fill(component, component.GetType(), depth + 1, false);
            return component;
        }

        private object MakePlain(Type type, GameObject owner, int depth, bool asPrefab)
        {
            if (!type.IsClass || type == typeof(string) || type.IsAbstract || type.IsGenericType ||
                type.GetCustomAttribute<SerializableAttribute>() == null || typeof(Delegate).IsAssignableFrom(type) || depth >= MaxDepth ||
                type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }

            var plain = Activator.CreateInstance(type, true);
            Fill(plain, type, depth + 1, asPrefab || owner == null);
            return plain;
        }

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static bool IsReference(Type t) => t != null && ( typeof(Object).IsAssignableFrom(t) || (t.IsClass && t != typeof(string) && t.GetCustomAttribute<SerializableAttribute>() != null));

        private static bool IsUi(Type t) => t != typeof(Transform) && (typeof(RectTransform).IsAssignableFrom(t) ||
            t.GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == typeof(RectTransform)) ||
            t.Namespace?.Contains("UI") == true || t.Namespace == "TMPro");

        /// <summary>The type itself when it can be made, else one of each concrete class of the program deriving from it.</summary>
        private IEnumerable<Type> ConcreteTypes(Type type)
        {
            if (!type.IsAbstract && !type.IsInterface)
            {
                return new[] { type };
            }

            return _program.Append(type.Assembly).Distinct().SelectMany(Types)
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName);
        }

        private static IEnumerable<Type> Types(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>A blank asset of an art type (sprite, texture, font, material, mesh...), one per type.</summary>
        private object Placeholder(Type type)
        {
            if (_assets.TryGetValue(type, out var made))
            {
                return made;
            }

            Object asset;
            if (type == typeof(Sprite))
            {
                asset = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }
            else if (type == typeof(Texture) || type == typeof(Texture2D))
            {
                asset = new Texture2D(4, 4);
            }
            else if (type == typeof(Material))
            {
                asset = new Material(Shader.Find("Standard"));
            }
            else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            else
            {
                return null;
            }

            asset.name = type.Name;
            _assets[type] = asset;
            return asset;
        }
    }
}
