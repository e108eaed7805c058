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
        private const int MaxDepth = 16;
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private readonly Assembly[] _program;
        private readonly Dictionary<Type, object> _assets = new Dictionary<Type, object>();
        private readonly Dictionary<string, Type[]> _extraComponents;
        private readonly Dictionary<string, (string Name, Type[] Components)[]> _extraChildren;
        private readonly HashSet<string> _prefabFields;
        private readonly Dictionary<string, int> _arrayLengths;
        private readonly Dictionary<string, string> _menuFields;

        /// <summary>The engine's and UI library's own assemblies: their components' fields are left as Unity's UI menu leaves them.</summary>
        private static readonly Assembly[] Library = { typeof(GameObject).Assembly, typeof(UnityEngine.UI.Graphic).Assembly, typeof(TMPro.TMP_Text).Assembly };
        private readonly List<GameObject> _scene = new List<GameObject>();

        /// <summary>
        /// A builder for the types of the given assemblies. extraComponents names, per component class name
        /// ("Class") or field ("Class.field"), the components its object carries without a field for them (the
        /// code looks them up with GetComponent). extraChildren names, per component class name, the children its
        /// object carries as Unity's UI menu makes them (a button's label, a toggle's background and label).
        /// prefabFields ("Class.field") are fields that hold a prefab without saying so in their name; arrayLengths
        /// gives the length of arrays whose elements the code reads by index (otherwise one of each kind). menuFields
        /// ("Class.field") names the child (path, "." for the control's own object) that Unity's UI menu wires into a
        /// field of an engine or UI library component; its other fields keep their defaults (art gets placeholders).
        /// </summary>
        public SceneBuilder(IEnumerable<Assembly> program, Dictionary<string, Type[]> extraComponents = null,
            Dictionary<string, (string Name, Type[] Components)[]> extraChildren = null, IEnumerable<string> prefabFields = null,
            Dictionary<string, int> arrayLengths = null, Dictionary<string, string> menuFields = null)
        {
            _menuFields = menuFields ?? new Dictionary<string, string>();
            _arrayLengths = arrayLengths ?? new Dictionary<string, int>();
            _prefabFields = new HashSet<string>(prefabFields ?? Enumerable.Empty<string>());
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

        /// <summary>A prefab asset (outside the scene) of the component type, made once per type and filled whole wherever it is first met.</summary>
        public object Prefab(Type type)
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
                Fill(asset, type, 0, true);
                return asset;
            }

            var go = PrefabAssets.Create(type.Name, IsUi(type) ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (type == typeof(GameObject))
            {
                return _assets[type] = go;
            }

            var component = AddComponent(go, type);
            _assets[type] = component;
            Fill(component, component.GetType(), 0, false);
            return component;
        }

        private Component AddComponent(GameObject go, Type type)
        {
            var component = go.GetComponent(type) ?? go.AddComponent(type);
            foreach (var t in FetchedComponents(type).Where(t => go.GetComponent(t) == null && !(t == typeof(Transform) || t == typeof(RectTransform))))
            {
                Fill(AddComponent(go, t), t, MaxDepth - 2, false);
            }

            // A subclass of a control (a Button, a Toggle) is made as the control is.
            var names = new List<string>();
            for (var t = type; t != null; t = t.BaseType)
            {
                names.Add(t.Name);
            }

            if (names.FirstOrDefault(_extraComponents.ContainsKey) is string withExtra)
            {
                foreach (var t in _extraComponents[withExtra].Where(t => go.GetComponent(t) == null))
                {
                    Fill(AddComponent(go, t), t, MaxDepth - 2, false);
                }
            }

            AddChildren(go, names.FirstOrDefault(_extraChildren.ContainsKey) ?? type.Name);
            return component;
        }

        /// <summary>The children that extraChildren names for the key (a class, or "Class.field").</summary>
        private void AddChildren(GameObject go, string key)
        {
            // All the children first, then their components, so that their fields can reference each other.
            var made = new List<(Transform, Type[])>();
            foreach (var (path, components) in _extraChildren.TryGetValue(key, out var children) ? children : Array.Empty<(string, Type[])>())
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
            made.ForEach(m => m.Item2.ToList().ForEach(t => Fill(m.Item1.GetComponent(t), t, MaxDepth - 2, false)));

        }

        private readonly Dictionary<Type, Type[]> _fetched = new Dictionary<Type, Type[]>();
        private readonly Dictionary<FieldInfo, Type[]> _fieldFetched = new Dictionary<FieldInfo, Type[]>();

        /// <summary>The field of the class whose object the call at the offset is made on (this._field.GetComponent, or through .gameObject).</summary>
        private static FieldInfo OnField(MethodBase method, byte[] il, int at)
        {
            FieldInfo Field(int end)
            {
                try
                {
                    return end >= 6 && il[end - 5] == 0x7B && il[end - 6] == 0x02 ? method.Module.ResolveField(BitConverter.ToInt32(il, end - 4)) : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            var direct = Field(at);
            if (direct != null || at < 5 || (il[at - 5] != 0x28 && il[at - 5] != 0x6F))
            {
                return direct;
            }

            try
            {
                return method.Module.ResolveMember(BitConverter.ToInt32(il, at - 4), null, null).Name == "get_gameObject" ? Field(at - 5) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The concrete components that a program class fetches with GetComponent&lt;T&gt;() (read off its IL, lambdas and
        /// coroutines included): its prefab carries them, though no field names them.
        /// </summary>
        private Type[] FetchedComponents(Type type)
        {
            if (!_program.Contains(type.Assembly))
            {
                return Type.EmptyTypes;
            }

            if (_fetched.TryGetValue(type, out var known))
            {
                return known;
            }

            var found = new HashSet<Type>();
            var types = new List<Type>();
            for (var t = type; t != null && _program.Contains(t.Assembly); t = t.BaseType)
            {
                types.Add(t);
            }

            for (var i = 0; i < types.Count; i++)
            {
                types.AddRange(types[i].GetNestedTypes(BindingFlags.NonPublic | BindingFlags.Public));
                foreach (var method in types[i].GetMethods(InstanceFields | BindingFlags.Static).Cast<MethodBase>().Concat(types[i].GetConstructors(InstanceFields)))
                {
                    var il = method.GetMethodBody()?.GetILAsByteArray() ?? Array.Empty<byte>();
                    for (var at = 0; at + 4 < il.Length; at++)
                    {
                        if (il[at] != 0x28 && il[at] != 0x6F)
                        {
                            continue;
                        }

                        try
                        {
                            var called = method.Module.ResolveMethod(BitConverter.ToInt32(il, at + 1), types[i].IsGenericType ? types[i].GetGenericArguments() : null, method.IsGenericMethod ? method.GetGenericArguments() : null);
                            if (called.Name == "GetComponent" && called.IsGenericMethod && (called.DeclaringType == typeof(Component) || called.DeclaringType == typeof(GameObject)))
                            {
                                var fetched = called.GetGenericArguments()[0];
                                if ((fetched.IsAbstract || fetched.IsInterface) && !fetched.IsGenericParameter && typeof(Component).IsAssignableFrom(fetched))
                                {
                                    // An abstract one (a TMP_Text) is the concrete kind that fits the object.
                                    fetched = ConcreteTypes(fetched).OrderBy(c => IsUi(c) == IsUi(type) ? 0 : 1).ThenBy(c => c.Assembly == fetched.Assembly ? 0 : 1).FirstOrDefault() ?? fetched;
                                }

                                if (!fetched.IsAbstract && !fetched.IsInterface && !fetched.IsGenericParameter && typeof(Component).IsAssignableFrom(fetched))
                                {
                                    if (OnOwnObject(method, il, at))
                                    {
                                        found.Add(fetched);
                                    }
                                    else if (OnField(method, il, at) is FieldInfo field)
                                    {
                                        _fieldFetched[field] = (_fieldFetched.TryGetValue(field, out var list) ? list : Type.EmptyTypes).Append(fetched).Distinct().ToArray();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Not a method token.
                        }
                    }
                }
            }

            // A base class asking for one of its other subclasses (am I the wellpath one?) is a check, not a part.
            var bases = types.Where(t => t != type && !t.IsNested).ToList();
            return _fetched[type] = found.Where(f => !bases.Any(b => b.IsAssignableFrom(f))).ToArray();
        }

        /// <summary>
        /// Whether the call at the offset is made on the class's own object: this.GetComponent, this.gameObject.GetComponent,
        /// or the same through a lambda's or coroutine's captured this.
        /// </summary>
        private static bool OnOwnObject(MethodBase method, byte[] il, int at)
        {
            bool Resolves(int offset, Func<MemberInfo, bool> check)
            {
                try
                {
                    return offset > 0 && check(method.Module.ResolveMember(BitConverter.ToInt32(il, offset), null, null));
                }
                catch (Exception)
                {
                    return false;
                }
            }

            bool IsThis(int end) => end >= 1 && (il[end - 1] == 0x02 ||
                (end >= 6 && il[end - 5] == 0x7B && il[end - 6] == 0x02 && Resolves(end - 4, m => m.Name.EndsWith("__this", StringComparison.Ordinal))));
            var afterGameObject = at >= 5 && (il[at - 5] == 0x28 || il[at - 5] == 0x6F) && Resolves(at - 4, m => m.Name == "get_gameObject");
            return IsThis(at) || (afterGameObject && IsThis(at - 5));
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
                    var programStruct = field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum && _program.Contains(field.FieldType.Assembly);
                    if (present is Object o ? o : present != null && !programStruct && !(present is ICollection c && c.Count == 0 && IsReference(ElementType(field.FieldType))))
                    {
                        continue;
                    }

                    // An engine or UI library component (a Button, a Toggle...) holds only what Unity's UI menu wires into it, and art.
                    if (Library.Contains(t.Assembly))
                    {
                        var part = IsArt(field.FieldType) ? MakeValue(go, field.FieldType, field.Name, depth, true) : MenuPart(go, type, field);
                        if (part != null)
                        {
                            field.SetValue(target, part);
                        }

                        continue;
                    }

                    // A container of prefabs (the scene's PrefabContainer) holds prefabs, and its sub-containers (classes named
                    // *Container) as children that hold prefabs in turn.
                    var isContainer = fieldsArePrefabs && go != null && (ElementType(field.FieldType) ?? field.FieldType).Name.EndsWith("Container", StringComparison.Ordinal);
                    var asPrefab = (fieldsArePrefabs && !isContainer) || go == null || field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        _prefabFields.Contains(t.Name + "." + field.Name);
                    var value = MakeValue(go, field.FieldType, field.Name, depth, asPrefab, isContainer);
                    for (var n = (value as Array)?.Length ?? 0; n > 0 && _arrayLengths.TryGetValue(t.Name + "." + field.Name, out var length) && n < length; n++)
                    {
                        var longer = Array.CreateInstance(field.FieldType.GetElementType(), n + 1);
                        ((Array)value).CopyTo(longer, 0);
                        longer.SetValue(MakeValue(go, field.FieldType.GetElementType(), field.Name + n, depth, asPrefab, isContainer), n);
                        value = longer;
                    }

                    FetchedComponents(t);
                    if (value is Component fetchedOn && _fieldFetched.TryGetValue(field, out var fetchedTypes))
                    {
                        foreach (var e in fetchedTypes.Where(e => fetchedOn.gameObject.GetComponent(e) == null))
                        {
                            Fill(AddComponent(fetchedOn.gameObject, e), e, MaxDepth, false);
                        }
                    }

                    var madeObject = (value as Component)?.gameObject ?? value as GameObject;
                    if (madeObject != null && _extraComponents.TryGetValue(t.Name + "." + field.Name, out var extra))
                    {
                        foreach (var e in extra.Where(e => madeObject.GetComponent(e) == null))
                        {
                            AddComponent(madeObject, e);
                        }
                    }

                    if (madeObject != null)
                    {
                        AddChildren(madeObject, t.Name + "." + field.Name);
                    }
                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>The child (or the control's own object) that Unity's UI menu wires into a field of a library control.</summary>
        private object MenuPart(GameObject go, Type type, FieldInfo field)
        {
            for (var c = type; go != null && c != null; c = c.BaseType)
            {
                if (_menuFields.TryGetValue(c.Name + "." + field.Name, out var path))
                {
                    var part = path == "." ? go.transform : go.transform.Find(path);
                    return part == null ? null : field.FieldType == typeof(GameObject) ? part.gameObject : part.GetComponent(field.FieldType);
                }
            }

            return null;
        }

        /// <summary>Art: assets that are no scene object (sprites, materials, fonts...), or arrays of them.</summary>
        private static bool IsArt(Type t)
        {
            var e = ElementType(t) ?? t;
            return typeof(Object).IsAssignableFrom(e) && !typeof(Component).IsAssignableFrom(e) && e != typeof(GameObject);
        }

        private static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        /// <summary>The value Unity's loader would give a field of this type (null: leave it).</summary>
        private object MakeValue(GameObject owner, Type type, string name, int depth, bool asPrefab, bool holdsPrefabs = false)
        {
            var element = ElementType(type);
            if (element != null)
            {
                var items = IsReference(element) && depth < MaxDepth
                    ? ConcreteTypes(element, true).Select(t => MakeValue(owner, t, name, depth, asPrefab, holdsPrefabs)).Where(v => v != null).ToList()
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
                return made == null ? null : typeof(ScriptableObject).IsAssignableFrom(type) ? Prefab(made) : Placeholder(made);
            }

            var declaredType = type;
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

            // A part of a hierarchy that is already there (a panel's canvas, an object's own transform) is referenced; a
            // control or graphic field is the object's own (an action bar's buttons are not the row's button).
            var ancestor = owner == null || type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type) || typeof(UnityEngine.UI.Selectable).IsAssignableFrom(type) ||
                typeof(UnityEngine.UI.Graphic).IsAssignableFrom(type) ? null : owner.transform.parent?.gameObject.GetComponentInParent(type, true);
            if (ancestor != null)
            {
                return ancestor;
            }

            var childName = string.IsNullOrEmpty(name) ? type.Name : name.TrimStart('_');
            // A child that the object already has under the field's name (a control's template, label...) is referenced.
            var named = owner?.GetComponentsInChildren<Transform>(true)?.FirstOrDefault(c => c != owner.transform &&
                string.Equals(c.name.Replace(" ", ""), childName.StartsWith("m_") ? childName.Substring(2) : childName, StringComparison.OrdinalIgnoreCase));
            if (named != null && (type == typeof(GameObject) ? true : named.GetComponent(declaredType) != null))
            {
                return type == typeof(GameObject) ? named.gameObject : named.GetComponent(declaredType);
            }

            if (depth >= MaxDepth)
            {
                return null;
            }

            // A ScriptableObject (no owner object) can only reference assets.
            if (asPrefab || owner == null)
            {
                return Prefab(type);
            }

            // A GameObject field of a UI object is a UI object too.
            var child = IsUi(type) || (type == typeof(GameObject) && owner?.transform is RectTransform) ? new GameObject(childName, typeof(RectTransform)) : new GameObject(childName);
            if (owner != null)
            {
                child.transform.SetParent(owner.transform, false);
            }

            if (type == typeof(GameObject))
            {
                return child;
            }

            var component = AddComponent(child, type);
            Fill(component, component.GetType(), depth + 1, holdsPrefabs);
            return component;
        }

        private object MakePlain(Type type, GameObject owner, int depth, bool asPrefab)
        {
            // [Serializable] classes and structs of the program (a struct is filled boxed).
            var isStruct = type.IsValueType && !type.IsPrimitive && !type.IsEnum && _program.Contains(type.Assembly);
            if (!(type.IsClass || isStruct) || type == typeof(string) || type.IsAbstract || type.IsGenericType ||
                type.GetCustomAttribute<SerializableAttribute>() == null || typeof(Delegate).IsAssignableFrom(type) || depth >= MaxDepth ||
                (!isStruct && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null))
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
            t.Namespace?.Contains("UI") == true || (t.Namespace == "TMPro" && t.Name != "TextMeshPro"));

        /// <summary>The type itself when it can be made, else one of each concrete class of the program deriving from it.</summary>
        private IEnumerable<Type> ConcreteTypes(Type type, bool subclasses = false)
        {
            // A list of a program class that others derive from (popups, widgets...) holds one of each.
            if (!type.IsAbstract && !type.IsInterface && !(subclasses && _program.Contains(type.Assembly) && typeof(Object).IsAssignableFrom(type)))
            {
                return new[] { type };
            }

            return _program.Append(type.Assembly).Distinct().SelectMany(Types)
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && !t.ContainsGenericParameters && type.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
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
