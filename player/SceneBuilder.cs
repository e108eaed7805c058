using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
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
        private readonly Dictionary<string, string[]> _arrayNames;
        private readonly Dictionary<string, string> _menuFields;
        private readonly Dictionary<string, object> _values;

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
        /// field of an engine or UI library component (or of a program control made from one); the library component's
        /// other fields keep their defaults (art gets placeholders). values
        /// ("Class.field.member") are plain values the inspector sets in a field's [Serializable] struct or class, or ("Control.field")
        /// what Unity's UI menu sets in a library control (a Func makes each control its own), or ("Class.Component.field") what the
        /// prefab sets in a component that extraComponents gives the class; arrayNames
        /// gives the names of an array's elements, where the code finds them by name; holders ("Class.field") names the holder
        /// that objects which the prefab lays out together share, where the code goes to their parent (otherwise each its own).
        /// </summary>
        public SceneBuilder(IEnumerable<Assembly> program, Dictionary<string, Type[]> extraComponents = null,
            Dictionary<string, (string Name, Type[] Components)[]> extraChildren = null, IEnumerable<string> prefabFields = null,
            Dictionary<string, int> arrayLengths = null, Dictionary<string, string> menuFields = null, Dictionary<string, object> values = null,
            Dictionary<string, string[]> arrayNames = null, Dictionary<string, string> holders = null)
        {
            _holderNames = holders ?? new Dictionary<string, string>();
            _arrayNames = arrayNames ?? new Dictionary<string, string[]>();
            _values = values ?? new Dictionary<string, object>();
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

        /// <summary>
        /// A prefab asset (outside the scene) of the component type, made once per type and filled whole wherever it is first met
        /// (a bare GameObject prefab: one per field).
        /// </summary>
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
                // A bare object has no class to tell one prefab from another: each field holds its own.
                return go;
            }

            var component = AddComponent(go, type);
            _assets[type] = component;
            Fill(component, component.GetType(), 0, false);
            return component;
        }

        private Component AddComponent(GameObject go, Type type)
        {
            if (_ownReach == null)
            {
                ReadReaches();
            }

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
                    var extra = AddComponent(go, t);
                    Fill(extra, t, MaxDepth - 2, false);
                    // What the prefab sets in it ("Class.Component.field").
                    foreach (var set in _values.Where(v => v.Key.StartsWith(withExtra + "." + t.Name + ".", StringComparison.Ordinal)))
                    {
                        t.GetField(set.Key.Substring(withExtra.Length + t.Name.Length + 2), InstanceFields)?.SetValue(extra, set.Value);
                    }
                }
            }

            AddChildren(go, names.FirstOrDefault(_extraChildren.ContainsKey) ?? type.Name);
            for (var t = type; t != null && _program.Contains(t.Assembly); t = t.BaseType)
            {
                var reaches = _ownReach.TryGetValue(t, out var own) ? own.Where(r => r.Path.Length > 0 || r.InChildren).ToList() : new List<Reach>();
                MakeReached(go, reaches.Where(r => !r.ShowsParent), null, MaxDepth - 2);
                // An object that shows and hides its own parent is put in a holder of its own under the object it is made in.
                MakeReached(go, reaches.Where(r => r.ShowsParent), _holders.Contains(go.transform.parent) ? null : go.transform.parent, MaxDepth - 2);
            }

            return component;
        }

        /// <summary>The children that extraChildren names for the key (a class, or "Class.field").</summary>
        private void AddChildren(GameObject go, string key)
        {
            // All the children first, then their components, so that their fields can reference each other.
            var made = new List<(Transform, Type[])>();
            var first = 0;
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
                        // A field's own children (an icon button's icon) come before those its control has from the UI menu (a label).
                        if (parent == go.transform && key.Contains('.'))
                        {
                            child.SetSiblingIndex(first++);
                        }
                    }

                    parent = child;
                }

                made.Add((parent, components));
            }

            made.ForEach(m => m.Item2.ToList().ForEach(t => AddComponent(m.Item1.gameObject, t)));
            made.ForEach(m => m.Item2.ToList().ForEach(t => Fill(m.Item1.GetComponent(t), t, MaxDepth - 2, false)));

        }

        /// <summary>
        /// A part the code reaches from an object, read off the IL: a path of child indexes (GetChild), child names
        /// (transform.Find) and ".." (transform.parent), then the component it fetches there with GetComponent&lt;T&gt;(),
        /// or, with InChildren, anywhere below with GetComponentInChildren&lt;T&gt;().
        /// </summary>
        private sealed class Reach
        {
            public object[] Path;
            public Type Component;
            public bool InChildren;
            /// <summary>The class shows and hides its own parent (transform.parent.gameObject.SetActive): a holder of its own.</summary>
            public bool ShowsParent;
        }

        private static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        private readonly Dictionary<Type, Type[]> _fetched = new Dictionary<Type, Type[]>();
        private readonly HashSet<Transform> _holders = new HashSet<Transform>();
        private readonly Dictionary<string, string> _holderNames;
        private Dictionary<Type, List<Reach>> _ownReach;
        private Dictionary<string, List<Reach>> _fieldReach;
        private readonly Dictionary<string, List<string>> _copies = new Dictionary<string, List<string>>();
        private readonly Dictionary<string, int> _minLengths = new Dictionary<string, int>();
        private readonly HashSet<string> _parentFields = new HashSet<string>();
        private readonly HashSet<Type> _switchesOwn = new HashSet<Type>(), _switchedOff = new HashSet<Type>(), _switchedOn = new HashSet<Type>();
        private readonly Dictionary<MethodBase, Dictionary<int, List<FieldInfo>>> _argumentFields = new Dictionary<MethodBase, Dictionary<int, List<FieldInfo>>>();
        private readonly Dictionary<string, List<FieldInfo>> _collections = new Dictionary<string, List<FieldInfo>>();
        private readonly HashSet<string> _ownAliases = new HashSet<string>();
        private readonly HashSet<string> _filledByCode = new HashSet<string>();
        private readonly Dictionary<MethodInfo, FieldInfo> _getters = new Dictionary<MethodInfo, FieldInfo>();

        private static string Key(FieldInfo f) => f.DeclaringType?.FullName + "." + f.Name;

        /// <summary>The instructions of a method body: opcode, and the operand as a number (a token, a constant, a local's index).</summary>
        private static List<(OpCode Op, long Operand)> Decode(byte[] il)
        {
            var list = new List<(OpCode, long)>();
            for (var i = 0; i < il.Length;)
            {
                var value = il[i] == 0xFE && i + 1 < il.Length ? unchecked((short)(0xFE00 | il[i + 1])) : il[i];
                if (!OpCodesByValue.TryGetValue(value, out var op))
                {
                    break;
                }

                i += op.Size;
                long operand = 0;
                switch (op.OperandType)
                {
                    case OperandType.InlineNone:
                        break;
                    case OperandType.ShortInlineBrTarget:
                    case OperandType.ShortInlineVar:
                        operand = il[i++];
                        break;
                    case OperandType.ShortInlineI:
                        operand = (sbyte)il[i++];
                        break;
                    case OperandType.InlineVar:
                        operand = BitConverter.ToUInt16(il, i);
                        i += 2;
                        break;
                    case OperandType.InlineI8:
                    case OperandType.InlineR:
                        operand = BitConverter.ToInt64(il, i);
                        i += 8;
                        break;
                    case OperandType.InlineSwitch:
                        i += 4 + 4 * BitConverter.ToInt32(il, i);
                        break;
                    default:
                        operand = BitConverter.ToInt32(il, i);
                        i += 4;
                        break;
                }

                list.Add((op, operand));
            }

            return list;
        }

        /// <summary>
        /// Reads every method of the program once for the parts its classes reach: from their own object (this.GetComponent,
        /// this.transform.GetChild(0)...), from a field's object (_button.transform.GetChild(0).GetComponent&lt;Image&gt;()),
        /// through a local that holds a field, a copy of a field's prefab (Instantiate) or an element of an array of fields.
        /// </summary>
        private void ReadReaches()
        {
            _ownReach = new Dictionary<Type, List<Reach>>();
            _fieldReach = new Dictionary<string, List<Reach>>();
            var methods = _program.SelectMany(Types).SelectMany(type => type.GetMethods(InstanceFields | BindingFlags.Static).Cast<MethodBase>()
                .Concat(type.GetConstructors(InstanceFields))).ToList();

            // First the parameters that callers pass a field for (SetSortButton(_fileNameSortButton, ...)), then the chains.
            foreach (var pass in new Action<MethodBase>[] { ReadArguments, method => ReadReaches(method, Owner(method.DeclaringType)) })
            {
                foreach (var method in methods)
                {
                    try
                    {
                        pass(method);
                    }
                    catch (Exception)
                    {
                        // A body that can't be read holds no parts.
                    }
                }
            }
        }

        /// <summary>The class a lambda's or coroutine's class acts for: the one it is nested in.</summary>
        private static Type Owner(Type type)
        {
            while (type.IsNested && type.Name.StartsWith("<", StringComparison.Ordinal))
            {
                type = type.DeclaringType;
            }

            return type;
        }

        /// <summary>The argument index that an ldarg at the instruction loads, or null.</summary>
        private static int? Argument((OpCode Op, long Operand) i) => i.Op.Value >= OpCodes.Ldarg_0.Value && i.Op.Value <= OpCodes.Ldarg_3.Value
            ? i.Op.Value - OpCodes.Ldarg_0.Value : i.Op == OpCodes.Ldarg_S || i.Op == OpCodes.Ldarg ? (int)i.Operand : (int?)null;

        /// <summary>Records, for calls to program methods, the arguments that are fields of the caller's object (each a simple load).</summary>
        private void ReadArguments(MethodBase method)
        {
            var il = method.GetMethodBody()?.GetILAsByteArray();
            var ins = il == null ? new List<(OpCode Op, long Operand)>() : Decode(il);
            for (var c = 0; c < ins.Count; c++)
            {
                if (!(ins[c].Op == OpCodes.Call || ins[c].Op == OpCodes.Callvirt))
                {
                    continue;
                }

                MethodBase called;
                // A field that keeps the object's own transform (_rectTr = GetComponent<RectTransform>()) stands for the object itself.
                for (var st = c + 1; st < Math.Min(ins.Count, c + 5) && c >= 1 && ins[c - 1].Op == OpCodes.Ldarg_0; st++)
                {
                    try
                    {
                        var own = method.Module.ResolveMethod((int)ins[c].Operand, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null,
                            method.IsGenericMethod ? method.GetGenericArguments() : null);
                        if ((ins[st].Op == OpCodes.Stfld || ins[st].Op == OpCodes.Stsfld) && Enumerable.Range(c + 1, st - c - 1).All(x => ins[x].Op == OpCodes.Castclass || ins[x].Op == OpCodes.Isinst ||
                                ins[x].Op == OpCodes.Dup || ins[x].Op.Name.StartsWith("stloc", StringComparison.Ordinal) || ins[x].Op.Name.StartsWith("ldloc", StringComparison.Ordinal)) &&
                            (own.Name == "get_transform" || own.Name == "get_rectTransform" || own.Name == "get_RectTr" ||
                            (own.Name == "GetComponent" && own.IsGenericMethod && typeof(Transform).IsAssignableFrom(own.GetGenericArguments()[0]))))
                        {
                            _ownAliases.Add(Key(method.Module.ResolveField((int)ins[st].Operand, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null, null)));
                        }
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }

                try
                {
                    called = method.Module.ResolveMethod((int)ins[c].Operand, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null,
                        method.IsGenericMethod ? method.GetGenericArguments() : null);
                }
                catch (Exception)
                {
                    continue;
                }

                // Back over the arguments, last first: a field of this takes two loads, anything else simple one.
                var j = c - 1;
                var program = _program.Contains(called.Module.Assembly);
                FieldInfo added = null;
                for (var a = called.GetParameters().Length - 1; a >= 0 && j >= 0; a--)
                {
                    var op = ins[j].Op;
                    if (op == OpCodes.Ldfld && j >= 1 && ins[j - 1].Op == OpCodes.Ldarg_0)
                    {
                        try
                        {
                            var field = method.Module.ResolveField((int)ins[j].Operand, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null, null);
                            added = a == called.GetParameters().Length - 1 ? field : added;
                            if (program && field != null)
                            {
                                var index = a + (called.IsStatic ? 0 : 1);
                                var known = _argumentFields.TryGetValue(called, out var map) ? map : _argumentFields[called] = new Dictionary<int, List<FieldInfo>>();
                                (known.TryGetValue(index, out var list) ? list : known[index] = new List<FieldInfo>()).Add(field);
                            }
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        j -= 2;
                    }
                    else if (Argument(ins[j]) != null || op == OpCodes.Ldnull || op == OpCodes.Ldstr || op == OpCodes.Ldsfld || op == OpCodes.Ldloca_S || op == OpCodes.Ldloca ||
                             (op.Value >= OpCodes.Ldc_I4_M1.Value && op.Value <= OpCodes.Ldc_I4.Value) || (op.Value >= OpCodes.Ldloc_0.Value && op.Value <= OpCodes.Ldloc_3.Value) || op == OpCodes.Ldloc_S)
                    {
                        j--;
                    }
                    else if (op == OpCodes.Ldfld && j >= 1 && (ins[j - 1].Op == OpCodes.Ldloc_S || (ins[j - 1].Op.Value >= OpCodes.Ldloc_0.Value && ins[j - 1].Op.Value <= OpCodes.Ldloc_3.Value)))
                    {
                        // A field of a local (a variable a closure captures) takes two loads.
                        j -= 2;
                    }
                    else
                    {
                        break;
                    }
                }

                // A collection field that the code adds fields to (_buttons.Add(PlotType.Bar, _barPlotButton)) holds their objects;
                // a list that it adds other objects to (ones it makes) starts empty.
                if (called.Name == "Add" && j >= 1 && ins[j].Op == OpCodes.Ldfld && ins[j - 1].Op == OpCodes.Ldarg_0)
                {
                    try
                    {
                        var collection = method.Module.ResolveField((int)ins[j].Operand, method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null, null);
                        if (added != null)
                        {
                            (_collections.TryGetValue(Key(collection), out var held) ? held : _collections[Key(collection)] = new List<FieldInfo>()).Add(added);
                        }
                        else if (called.DeclaringType is { IsGenericType: true } list && list.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            _filledByCode.Add(Key(collection));
                        }
                    }
                    catch (Exception)
                    {
                        // Not a field of this class.
                    }
                }
            }
        }

        /// <summary>The field a property getter returns as it is (get => _field), or null.</summary>
        private FieldInfo GetterField(MemberInfo member)
        {
            if (!(member is MethodInfo m) || !m.Name.StartsWith("get_", StringComparison.Ordinal) || m.IsStatic || m.GetParameters().Length > 0 || !_program.Contains(m.Module.Assembly))
            {
                return null;
            }

            if (_getters.TryGetValue(m, out var known))
            {
                return known;
            }

            FieldInfo field = null;
            var il = m.GetMethodBody()?.GetILAsByteArray();
            var ins = il == null ? new List<(OpCode Op, long Operand)>() : Decode(il).Where(i => i.Op != OpCodes.Nop && i.Op != OpCodes.Stloc_0 && i.Op != OpCodes.Ldloc_0 && i.Op != OpCodes.Br_S).ToList();
            if (ins.Count == 3 && ins[0].Op == OpCodes.Ldarg_0 && ins[1].Op == OpCodes.Ldfld && ins[2].Op == OpCodes.Ret)
            {
                try
                {
                    field = m.Module.ResolveField((int)ins[1].Operand, m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, null);
                }
                catch (Exception)
                {
                    field = null;
                }
            }

            return _getters[m] = field;
        }

        /// <summary>The field a property setter stores its value in as it is (set => _field = value), or null.</summary>
        private FieldInfo SetterField(MemberInfo member)
        {
            if (!(member is MethodInfo m) || !m.Name.StartsWith("set_", StringComparison.Ordinal) || m.IsStatic || !_program.Contains(m.Module.Assembly))
            {
                return null;
            }

            var ins = Decode(m.GetMethodBody()?.GetILAsByteArray() ?? Array.Empty<byte>()).Where(i => i.Op != OpCodes.Nop).ToList();
            try
            {
                return ins.Count == 4 && ins[0].Op == OpCodes.Ldarg_0 && ins[1].Op == OpCodes.Ldarg_1 && ins[2].Op == OpCodes.Stfld && ins[3].Op == OpCodes.Ret
                    ? m.Module.ResolveField((int)ins[2].Operand, m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, null)
                    : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The fields a property getter returns: one as it is, or an array made of them (get => new[] { _a, _b }).</summary>
        private List<FieldInfo> GetterFields(MemberInfo member)
        {
            if (GetterField(member) is FieldInfo single)
            {
                return new List<FieldInfo> { single };
            }

            if (!(member is MethodInfo m) || !m.Name.StartsWith("get_", StringComparison.Ordinal) || m.IsStatic || !m.ReturnType.IsArray || !_program.Contains(m.Module.Assembly))
            {
                return null;
            }

            var ins = Decode(m.GetMethodBody()?.GetILAsByteArray() ?? Array.Empty<byte>());
            var fields = new List<FieldInfo>();
            for (var i = 0; i + 2 < ins.Count; i++)
            {
                if (ins[i].Op == OpCodes.Ldarg_0 && ins[i + 1].Op == OpCodes.Ldfld && ins[i + 2].Op == OpCodes.Stelem_Ref)
                {
                    try
                    {
                        fields.Add(m.Module.ResolveField((int)ins[i + 1].Operand, m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, null));
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            return fields.Count > 0 && ins.Any(i => i.Op == OpCodes.Newarr) ? fields : null;
        }

        private void ReadReaches(MethodBase method, Type own)
        {
            var il = method.GetMethodBody()?.GetILAsByteArray();
            if (il == null)
            {
                return;
            }

            var ins = Decode(il);
            var module = method.Module;
            var generic = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
            MemberInfo Member(int k)
            {
                try
                {
                    return k >= 0 && k < ins.Count ? module.ResolveMember((int)ins[k].Operand, generic, method.IsGenericMethod ? method.GetGenericArguments() : null) : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            bool Is(int k, OpCode op) => k >= 0 && k < ins.Count && ins[k].Op == op;
            bool IsCall(int k) => Is(k, OpCodes.Call) || Is(k, OpCodes.Callvirt);
            bool IsClosureThis(int k) => Is(k, OpCodes.Ldfld) && Member(k)?.Name.EndsWith("__this", StringComparison.Ordinal) == true;
            // A captured variable: a field of a lambda's or coroutine's class.
            bool IsCaptured(int k) => (Is(k, OpCodes.Ldfld) || Is(k, OpCodes.Stfld)) && !IsClosureThis(k) && Member(k)?.DeclaringType?.Name.StartsWith("<", StringComparison.Ordinal) == true;
            // ldarg.0 (or a lambda's captured this) then ldfld F.
            bool IsThisField(int k) => Is(k, OpCodes.Ldsfld) || ((Is(k, OpCodes.Ldfld) || Is(k, OpCodes.Ldflda)) && !IsClosureThis(k) && !IsCaptured(k) &&
                (Is(k - 1, OpCodes.Ldarg_0) || (IsClosureThis(k - 1) && Is(k - 2, OpCodes.Ldarg_0))));
            // A local variable (its index) or a captured one (its field) stored or loaded at k.
            object Local(int k, bool store)
            {
                if (k < 0 || k >= ins.Count)
                {
                    return null;
                }

                if (IsCaptured(k) && Is(k, store ? OpCodes.Stfld : OpCodes.Ldfld))
                {
                    return Member(k);
                }

                var v = ins[k].Op.Value;
                if (store)
                {
                    return v >= OpCodes.Stloc_0.Value && v <= OpCodes.Stloc_3.Value ? v - OpCodes.Stloc_0.Value : ins[k].Op == OpCodes.Stloc_S || ins[k].Op == OpCodes.Stloc ? (object)(int)ins[k].Operand : null;
                }

                return v >= OpCodes.Ldloc_0.Value && v <= OpCodes.Ldloc_3.Value ? v - OpCodes.Ldloc_0.Value
                    : ins[k].Op == OpCodes.Ldloc_S || ins[k].Op == OpCodes.Ldloc || ins[k].Op == OpCodes.Ldloca_S || ins[k].Op == OpCodes.Ldloca ? (object)(int)ins[k].Operand : null;
            }

            long? Constant(int k)
            {
                var v = ins[k].Op.Value;
                return v >= OpCodes.Ldc_I4_0.Value && v <= OpCodes.Ldc_I4_8.Value ? v - OpCodes.Ldc_I4_0.Value : ins[k].Op == OpCodes.Ldc_I4_S || ins[k].Op == OpCodes.Ldc_I4 ? ins[k].Operand : (long?)null;
            }

            var locals = new Dictionary<object, (List<FieldInfo> Fields, object[] Prefix)>();

            // What an Instantiate call at c copies: the last field of the first argument's chain of loads, or what a local holds.
            (List<FieldInfo> Fields, object[] Prefix)? PrefabOf(int c)
            {
                var s = c;
                while (s > 0 && c - s < 12 && (Is(s - 1, OpCodes.Ldarg_0) || Is(s - 1, OpCodes.Ldfld) || Is(s - 1, OpCodes.Ldflda) || IsCall(s - 1) || Local(s - 1, false) != null || Constant(s - 1) != null))
                {
                    s--;
                }

                if (((Is(c + 1, OpCodes.Stfld) || (IsCall(c + 1) && Member(c + 1)?.Name.StartsWith("set_", StringComparison.Ordinal) == true)) && Is(s, OpCodes.Ldarg_0)) ||
                    (Local(c + 1, true) is FieldInfo && Local(s, false) is int))
                {
                    s++;
                }

                if (Local(s, false) is object slot && locals.TryGetValue(slot, out var held))
                {
                    return held;
                }

                if (!(Is(s, OpCodes.Ldarg_0) || (IsCall(s) && (Member(s) as MethodBase)?.IsStatic == true)))
                {
                    return null;
                }

                FieldInfo last = null;
                for (var j = s; j < c; j++)
                {
                    if ((Is(j, OpCodes.Ldfld) || Is(j, OpCodes.Ldflda)) && !IsClosureThis(j))
                    {
                        last = Member(j) as FieldInfo;
                    }
                    else if (j > s && !(IsCall(j) && Member(j) is MethodInfo m && !m.IsStatic && m.Name.StartsWith("get_", StringComparison.Ordinal)) && !IsClosureThis(j))
                    {
                        break;
                    }
                    else if (j > s && IsCall(j))
                    {
                        last = GetterField(Member(j)) ?? last;
                    }
                }

                return last != null && (typeof(Component).IsAssignableFrom(last.FieldType) || last.FieldType == typeof(GameObject)) ? (new List<FieldInfo> { last }, Array.Empty<object>()) : null;
            }

            // Locals hold a field's object (or own object, Fields null) with a path from it.
            var pending = new Dictionary<int, (List<FieldInfo>, object[])>();
            List<FieldInfo> array = null;
            for (var k = 0; k < ins.Count; k++)
            {
                // Locals that hold a field, a copy of a field's prefab, an array of fields or an element of one, or a part reached from one.
                if (Is(k, OpCodes.Newarr))
                {
                    array = new List<FieldInfo>();
                }
                else if (array != null && Is(k, OpCodes.Stelem_Ref) && IsThisField(k - 1) && Member(k - 1) is FieldInfo element)
                {
                    array.Add(element);
                }
                else if (Local(k, true) is object stored)
                {
                    locals.Remove(stored);
                    if (pending.TryGetValue(k, out var reached))
                    {
                        locals[stored] = reached;
                    }
                    else if (array != null && array.Count > 0 && Is(k - 1, OpCodes.Stelem_Ref))
                    {
                        locals[stored] = (array, Array.Empty<object>());
                    }
                    else if (IsThisField(k - 1) && Member(k - 1) is FieldInfo held)
                    {
                        locals[stored] = (new List<FieldInfo> { held }, Array.Empty<object>());
                    }
                    else if (Is(k - 1, OpCodes.Ldelem_Ref) && k >= 3 && Local(k - 3, false) is object arrayLocal && locals.TryGetValue(arrayLocal, out var fromArray))
                    {
                        locals[stored] = fromArray;
                    }
                    else if (Is(k - 1, OpCodes.Ldelem_Ref) && IsThisField(k - 3) && Member(k - 3) is FieldInfo arrayField)
                    {
                        locals[stored] = (new List<FieldInfo> { arrayField }, Array.Empty<object>());
                    }
                    else if (Local(k - 1, false) is object copiedLocal && locals.TryGetValue(copiedLocal, out var sameAs))
                    {
                        locals[stored] = sameAs;
                    }
                    else if (IsCall(k - 1) && Member(k - 1)?.Name == "Instantiate" && PrefabOf(k - 1) is { } prefab)
                    {
                        locals[stored] = prefab;
                    }

                    array = null;
                }
                else if ((Is(k, OpCodes.Stfld) || Is(k, OpCodes.Stsfld) || IsCall(k)) && IsCall(k - 1) && Member(k - 1)?.Name == "Instantiate" &&
                         (Is(k, OpCodes.Stfld) || Is(k, OpCodes.Stsfld) ? Member(k) : SetterField(Member(k))) is FieldInfo copy && PrefabOf(k - 1) is { } copied && copied.Prefix.Length == 0)
                {
                    // A field that holds a copy of a prefab: what the code reaches from it, the prefab carries.
                    foreach (var key in copied.Fields.Select(Key))
                    {
                        (_copies.TryGetValue(key, out var list) ? list : _copies[key] = new List<string>()).Add(Key(copy));
                    }
                }
                else if (array != null && !(Is(k, OpCodes.Dup) || Constant(k) != null || Is(k, OpCodes.Ldarg_0) || Is(k, OpCodes.Ldfld) || Is(k, OpCodes.Stelem_Ref)))
                {
                    array = null;
                }

                // A field that holds another field's object (_activeChart = CurrentGraph, or an element of a list: = charts[0]): what the
                // code reaches from it, the other's object carries.
                if (Is(k, OpCodes.Stfld) && Member(k) is FieldInfo holder && typeof(Component).IsAssignableFrom(holder.FieldType) &&
                    (IsThisField(k - 1) ? Member(k - 1) : IsCall(k - 1) && Member(k - 1)?.Name == "get_Item" && k >= 3 && Constant(k - 2) != null && Is(k - 3, OpCodes.Ldfld) ? Member(k - 3) : null)
                    is FieldInfo source && source != holder)
                {
                    (_copies.TryGetValue(Key(source), out var list) ? list : _copies[Key(source)] = new List<string>()).Add(Key(holder));
                }

                // A field that the object itself is put under (transform.SetParent(_parent)) holds the place it lives in: its parent.
                if (IsCall(k) && Member(k)?.Name == "SetParent")
                {
                    var argument = Constant(k - 1) != null ? k - 2 : k - 1;
                    var start = argument - (IsClosureThis(argument - 1) ? 2 : 1);
                    var moved = Member(start - 1)?.Name;
                    if (IsThisField(argument) && Member(argument) is FieldInfo place && (moved == "get_transform" || moved == "get_RectTr" || moved == "get_rectTransform") &&
                        (Is(start - 2, OpCodes.Ldarg_0) || IsClosureThis(start - 2)))
                    {
                        _parentFields.Add(Key(place));
                    }
                }

                // Objects switched on or off (x.gameObject.SetActive(v)): a class's own object, or a field's object from outside.
                if (IsCall(k) && Member(k) is MethodInfo { Name: "SetActive" } set && set.DeclaringType == typeof(GameObject) && IsCall(k - 2) && Member(k - 2)?.Name == "get_gameObject")
                {
                    if ((Is(k - 3, OpCodes.Ldarg_0) && method.DeclaringType == own && !method.IsStatic) || (IsClosureThis(k - 3) && Is(k - 4, OpCodes.Ldarg_0)))
                    {
                        _switchesOwn.Add(own);
                    }
                    else if ((Is(k - 3, OpCodes.Ldfld) || Is(k - 3, OpCodes.Ldsfld)) && Member(k - 3) is FieldInfo switched)
                    {
                        (Is(k - 1, OpCodes.Ldc_I4_0) ? _switchedOff : _switchedOn).Add(switched.FieldType);
                    }
                }

                // The start of a chain: this (own object), a field of this (or a property that returns one), or a local.
                List<FieldInfo> subjects;
                var path = new List<object>();
                int next;
                if (IsThisField(k) && Member(k) is FieldInfo field)
                {
                    subjects = _ownAliases.Contains(Key(field)) ? null : _collections.TryGetValue(Key(field), out var elements) ? elements : new List<FieldInfo> { field };
                    next = k + 1;
                }
                else if ((Is(k, OpCodes.Ldarg_0) || IsClosureThis(k)) && !IsClosureThis(k + 1) && IsCall(k + 1) && GetterFields(Member(k + 1)) is List<FieldInfo> returned)
                {
                    subjects = returned;
                    next = k + 2;
                }
                else if (Argument(ins[k]) is int parameter && (parameter > 0 || method.IsStatic) && _argumentFields.TryGetValue(method, out var arguments) &&
                         arguments.TryGetValue(parameter, out var passed))
                {
                    subjects = passed;
                    next = k + 1;
                }
                else if (Local(k, false) is object loaded && locals.TryGetValue(loaded, out var held2))
                {
                    subjects = held2.Fields;
                    path.AddRange(held2.Prefix);
                    next = k + 1;
                }
                else if (((Is(k, OpCodes.Ldarg_0) && method.DeclaringType == own && !method.IsStatic) || (IsClosureThis(k) && Is(k - 1, OpCodes.Ldarg_0))) && IsCall(k + 1))
                {
                    subjects = null;
                    next = k + 1;
                }
                else
                {
                    continue;
                }

                long? number = null;
                string text = null;
                Reach reach = null;
                var j = next;
                for (; j < ins.Count; j++)
                {
                    if (Constant(j) is long c)
                    {
                        number = c;
                        continue;
                    }

                    if (Is(j, OpCodes.Ldstr))
                    {
                        text = module.ResolveString((int)ins[j].Operand);
                        continue;
                    }

                    // A field (or a property that returns one) of the component reached: the chain goes on from its object.
                    var inner = Is(j, OpCodes.Ldfld) || Is(j, OpCodes.Ldflda) ? Member(j) as FieldInfo : IsCall(j) ? GetterField(Member(j)) : null;
                    if (inner != null && !inner.Name.EndsWith("__this", StringComparison.Ordinal))
                    {
                        subjects = new List<FieldInfo> { inner };
                        path.Clear();
                        continue;
                    }

                    // An element read by a constant index: the array is at least that long.
                    if ((Is(j, OpCodes.Ldelem_Ref) || Is(j, OpCodes.Ldelema)) && number != null && path.Count == 0)
                    {
                        foreach (var key in subjects?.Select(Key) ?? Enumerable.Empty<string>())
                        {
                            _minLengths[key] = Math.Max(_minLengths.TryGetValue(key, out var min) ? min : 0, (int)number.Value + 1);
                        }

                        break;
                    }

                    // An element of a list read by a constant index (charts[1]): the list is at least that long, and the chain goes on from it.
                    if (IsCall(j) && Member(j) is MethodInfo item && item.Name == "get_Item" && item.DeclaringType?.IsGenericType == true &&
                        item.DeclaringType.GetGenericTypeDefinition() == typeof(List<>) && number != null && path.Count == 0)
                    {
                        foreach (var key in subjects?.Select(Key) ?? Enumerable.Empty<string>())
                        {
                            _minLengths[key] = Math.Max(_minLengths.TryGetValue(key, out var min) ? min : 0, (int)number.Value + 1);
                        }

                        number = null;
                        continue;
                    }

                    if (!IsCall(j) || !(Member(j) is MethodInfo called))
                    {
                        break;
                    }

                    var name = called.Name;
                    if (name == "get_transform" || name == "get_gameObject" || name == "get_rectTransform" || name == "get_RectTr" || name == "RectTr" ||
                        (subjects != null && (subjects.Count > 1 || subjects.Any(f => typeof(IEnumerable).IsAssignableFrom(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string))) &&
                         (name == "GetEnumerator" || name == "get_Current" || name == "get_Value" || name == "get_Key" || name == "get_Item")))
                    {
                        continue;
                    }

                    if (name == "get_content" && called.DeclaringType == typeof(UnityEngine.UI.ScrollRect))
                    {
                        path.Add("Viewport/Content");
                        continue;
                    }

                    if (name == "GetChild" && number != null)
                    {
                        path.Add((int)number.Value);
                        number = null;
                        continue;
                    }

                    if (name == "Find" && called.DeclaringType == typeof(Transform) && text != null)
                    {
                        path.Add(text);
                        text = null;
                        continue;
                    }

                    if (name == "get_parent")
                    {
                        path.Add("..");
                        continue;
                    }

                    if ((name == "GetComponent" || name == "GetComponentInChildren") && called.IsGenericMethod &&
                        (called.DeclaringType == typeof(Component) || called.DeclaringType == typeof(GameObject)))
                    {
                        // A fallback for a serialized field of that type (_dropdown ??= _element.GetComponent<Dropdown>()) is no part: the field has its own.
                        var fetched = called.GetGenericArguments()[0];
                        var fallback = Enumerable.Range(j + 1, 4).Any(x => Is(x, OpCodes.Stfld) && Member(x) is FieldInfo kept && IsSerialized(kept) && kept.FieldType.IsAssignableFrom(fetched) &&
                            Enumerable.Range(Math.Max(0, k - 8), 8).Any(y => Is(y, OpCodes.Ldfld) && Equals(Member(y), kept) && Is(y + 1, OpCodes.Dup) && (Is(y + 2, OpCodes.Brtrue_S) || Is(y + 2, OpCodes.Brtrue))));
                        reach = fallback ? null : new Reach { Component = fetched, InChildren = name == "GetComponentInChildren" };
                        path = fallback ? new List<object>() : path;
                    }

                    break;
                }

                // A chain kept in a local (the object reached, or its component) goes on from the local.
                var keptAt = reach == null ? j : reach.InChildren ? -1 : j + 1;
                if (keptAt >= 0 && Local(keptAt, true) != null)
                {
                    pending[keptAt] = (subjects, path.ToArray());
                }

                if (reach == null && path.Count == 0)
                {
                    continue;
                }

                reach = reach ?? new Reach();
                reach.Path = path.ToArray();
                reach.ShowsParent = subjects == null && reach.Component == null && path.Count == 1 && ".." == path[0] as string &&
                    Enumerable.Range(j, 3).Any(x => IsCall(x) && Member(x) is MethodInfo { Name: "SetActive" } shown && shown.DeclaringType == typeof(GameObject));
                if (reach.Component != null && (reach.Component.IsGenericParameter || !typeof(Component).IsAssignableFrom(reach.Component)))
                {
                    reach.Component = null;
                    if (path.Count == 0)
                    {
                        continue;
                    }
                }

                foreach (var key in subjects?.Select(Key) ?? Enumerable.Empty<string>())
                {
                    (_fieldReach.TryGetValue(key, out var list) ? list : _fieldReach[key] = new List<Reach>()).Add(reach);
                }

                // A program class's prefab is the same wherever a field holds one: what the code reaches from the field, the class carries.
                foreach (var held in subjects?.Select(f => ElementType(f.FieldType) ?? f.FieldType).Where(h => _program.Contains(h.Assembly) && !h.IsAbstract &&
                             typeof(Component).IsAssignableFrom(h)) ?? Enumerable.Empty<Type>())
                {
                    (_ownReach.TryGetValue(held, out var list) ? list : _ownReach[held] = new List<Reach>()).Add(reach);
                }

                if (subjects == null)
                {
                    (_ownReach.TryGetValue(own, out var list) ? list : _ownReach[own] = new List<Reach>()).Add(reach);
                }
            }
        }

        /// <summary>A concrete component class for a fetched type (an abstract TMP_Text: the kind that fits a UI object or not).</summary>
        private Type Concrete(Type fetched, bool ui) => fetched.IsAbstract || fetched.IsInterface
            ? ConcreteTypes(fetched).OrderBy(c => IsUi(c) == ui ? 0 : 1).ThenBy(c => c.Assembly == fetched.Assembly ? 0 : 1).FirstOrDefault()
            : fetched;

        /// <summary>
        /// The concrete components that a program class fetches from its own object with GetComponent&lt;T&gt;() (read off its IL,
        /// lambdas and coroutines included): its prefab carries them, though no field names them.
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

            if (_ownReach == null)
            {
                ReadReaches();
            }

            var types = new List<Type>();
            for (var t = type; t != null && _program.Contains(t.Assembly); t = t.BaseType)
            {
                types.Add(t);
            }

            var found = types.SelectMany(t => _ownReach.TryGetValue(t, out var r) ? r : Enumerable.Empty<Reach>())
                .Where(r => r.Path.Length == 0 && !r.InChildren && r.Component != null).Select(r => Concrete(r.Component, IsUi(type)))
                .Where(f => f != null && !f.IsAbstract && !f.IsInterface).Distinct().ToList();

            // A base class asking for one of its other subclasses (am I the wellpath one?) is a check, not a part.
            var bases = types.Where(t => t != type).ToList();
            return _fetched[type] = found.Where(f => !bases.Any(b => b.IsAssignableFrom(f))).ToArray();
        }

        /// <summary>
        /// Makes what the code reaches from an object: the children on the path (an index beyond the children adds
        /// children; a component that can't share a child's object gets a child of its own at that index), a holder of its
        /// own where the code goes to the parent of an object that sits right under owner, and the component at the end.
        /// </summary>
        private void MakeReached(GameObject go, IEnumerable<Reach> reaches, Transform owner, int depth)
        {
            foreach (var reach in reaches)
            {
                var at = go.transform;
                for (var s = 0; at != null && s < reach.Path.Length; s++)
                {
                    var last = s == reach.Path.Length - 1 && !reach.InChildren ? Concrete(reach.Component ?? typeof(Transform), at is RectTransform) : null;
                    switch (reach.Path[s])
                    {
                        case "..":
                            // Only up into holders made here: the parent of an object is not its part.
                            if (owner != null && at.parent == owner)
                            {
                                var name = owner.GetComponents<Component>().Select(c => c.GetType().Name + "._" + at.name).Where(_holderNames.ContainsKey)
                                    .Select(k => _holderNames[k]).FirstOrDefault() ?? at.name + "Holder";
                                var holder = owner.Find(name) is Transform shared && _holders.Contains(shared) ? shared : new GameObject(name, typeof(RectTransform)).transform;
                                if (holder.parent != owner)
                                {
                                    holder.SetParent(owner, false);
                                    holder.SetSiblingIndex(at.GetSiblingIndex());
                                }

                                at.SetParent(holder, false);
                                _holders.Add(holder);
                            }

                            at = _holders.Contains(at.parent) ? at.parent : null;
                            break;
                        case int index:
                            var clash = last != null && index < at.childCount && at.GetChild(index).GetComponent(last) == null &&
                                typeof(UnityEngine.UI.Graphic).IsAssignableFrom(last) && at.GetChild(index).GetComponent<UnityEngine.UI.Graphic>() != null;
                            while (at.childCount <= index || clash)
                            {
                                var child = new GameObject(at.name + "Child" + at.childCount, typeof(RectTransform)).transform;
                                child.SetParent(at, false);
                                if (clash)
                                {
                                    child.SetSiblingIndex(index);
                                    clash = false;
                                }
                            }

                            at = at.GetChild(index);
                            break;
                        case string name:
                            var named = at.Find(name);
                            if (named == null)
                            {
                                named = new GameObject(name, typeof(RectTransform)).transform;
                                named.SetParent(at, false);
                            }

                            at = named;
                            break;
                    }
                }

                var component = reach.Component == null ? null : Concrete(reach.Component, at is RectTransform);
                if (at == null || component == null || component.IsAbstract || typeof(Transform).IsAssignableFrom(component))
                {
                    continue;
                }

                if (reach.InChildren ? at.GetComponentInChildren(component, true) == null : at.GetComponent(component) == null)
                {
                    var host = at.gameObject;
                    if (reach.InChildren)
                    {
                        host = new GameObject(component.Name, typeof(RectTransform));
                        host.transform.SetParent(at, false);
                    }

                    Fill(AddComponent(host, component), component, depth, false);
                }
            }
        }

        /// <summary>
        /// Gives each serialized field of the object (its own class and its bases) its value; a [Serializable] class's
        /// fields get children of owner, the object of the component that holds it, each its own.
        /// </summary>
        private void Fill(object target, Type type, int depth, bool fieldsArePrefabs, GameObject owner = null)
        {
            if (_ownReach == null)
            {
                ReadReaches();
            }

            var go = (target as Component)?.gameObject ?? owner;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                // A field hidden from the inspector holds only what the code puts there.
                foreach (var field in t.GetFields(InstanceFields).Where(f => IsSerialized(f) && f.GetCustomAttribute<HideInInspector>() == null))
                {
                    // What Unity's UI menu sets in a library control it makes (a dropdown's three options), each control its own.
                    if (Library.Contains(t.Assembly) && _values.TryGetValue(t.Name + "." + field.Name, out var menuValue))
                    {
                        field.SetValue(target, menuValue is Func<object> make ? make() : menuValue);
                        continue;
                    }

                    // What the class itself sets up stays (objects already there, plain values from initializers),
                    // except empty lists and arrays of objects, which the loader fills.
                    var present = field.GetValue(target);
                    var programStruct = field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum && _program.Contains(field.FieldType.Assembly);
                    // A [Serializable] object that the class sets up itself keeps its values; its lists that the code reads by a constant
                    // index hold that many elements, as the prefab's data does (a chart's series[0]).
                    if (present != null && !(present is Object) && !(present is IEnumerable) && !present.GetType().IsValueType && present.GetType().GetCustomAttribute<SerializableAttribute>() != null)
                    {
                        foreach (var inner in present.GetType().GetFields(InstanceFields).Where(f => f.GetValue(present) is IList && _minLengths.ContainsKey(Key(f))))
                        {
                            inner.SetValue(present, Lengthen(go, inner.DeclaringType, inner, inner.GetValue(present), depth, fieldsArePrefabs || go == null, false));
                        }
                    }

                    if ((present is Object o ? o : present != null && !programStruct && !(present is ICollection c && c.Count == 0 && IsReference(ElementType(field.FieldType)))) &&
                        !(present is Array { Length: 0 } && _arrayLengths.ContainsKey(t.Name + "." + field.Name)))
                    {
                        continue;
                    }

                    // An engine or UI library component (a Button, a Toggle...) holds only what Unity's UI menu wires into it, and art.
                    if (Library.Contains(t.Assembly))
                    {
                        var part = IsArt(field.FieldType) ? Lengthen(go, t, field, MakeValue(go, field.FieldType, field.Name, depth, true), depth, true, false) : MenuPart(go, type, field);
                        if (part != null)
                        {
                            field.SetValue(target, part);
                        }

                        continue;
                    }

                    if (_filledByCode.Contains(Key(field)) && !_collections.ContainsKey(Key(field)) && !_minLengths.ContainsKey(Key(field)) && !_arrayNames.ContainsKey(t.Name + "." + field.Name) && !field.FieldType.IsArray)
                    {
                        field.SetValue(target, Activator.CreateInstance(field.FieldType));
                        continue;
                    }

                    // A program control made from a menu control holds the menu's part where menuFields names it (its label).
                    if (MenuPart(go, type, field) is object menuPart)
                    {
                        field.SetValue(target, menuPart);
                        continue;
                    }

                    // An object that the code switches off from outside and never on again comes back only through its part that switches
                    // its own object on (the right-click list's fader): that part is a component of its own object.
                    if (target is Component && _switchedOff.Contains(type) && !_switchedOn.Contains(type) && !_switchesOwn.Contains(type) && _switchesOwn.Contains(field.FieldType))
                    {
                        var own = go.GetComponent(field.FieldType);
                        if (own == null)
                        {
                            own = AddComponent(go, field.FieldType);
                            Fill(own, field.FieldType, depth + 1, false);
                        }

                        field.SetValue(target, own);
                        continue;
                    }

                    // A container of prefabs (the scene's PrefabContainer) holds prefabs, and its sub-containers (classes named
                    // *Container) as children that hold prefabs in turn.
                    var isContainer = fieldsArePrefabs && go != null && (ElementType(field.FieldType) ?? field.FieldType).Name.EndsWith("Container", StringComparison.Ordinal);
                    var asPrefab = (fieldsArePrefabs && !isContainer) || go == null || field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        _prefabFields.Contains(t.Name + "." + field.Name);
                    // A GameObject prefab (one per field) is made whole: what the code reaches from it (a toggle prefab's Toggle and label) is its part.
                    var ownPrefab = asPrefab && go != null && field.FieldType == typeof(GameObject);
                    var value = _parentFields.Contains(Key(field)) && field.FieldType.IsInstanceOfType(go?.transform.parent) ? go.transform.parent
                        : Lengthen(go, t, field, MakeValue(go,
                            field.FieldType, field.Name, depth, asPrefab, isContainer, target is Component), depth, asPrefab, isContainer);

                    // The parts the code reaches from the field's object (or from each element's).
                    var reaches = (_copies.TryGetValue(Key(field), out var copies) ? copies : new List<string>()).Prepend(Key(field))
                        .SelectMany(k => _fieldReach.TryGetValue(k, out var r) ? r : Enumerable.Empty<Reach>()).ToList();
                    if (reaches.Count > 0)
                    {
                        foreach (var reached in (value as IList)?.Cast<object>() ?? new[] { value })
                        {
                            var on = (reached as Component)?.gameObject ?? reached as GameObject;
                            if (on != null)
                            {
                                MakeReached(on, reaches, go?.transform, ownPrefab ? 0 : depth + 1);
                            }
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
                    foreach (var set in _values.Where(v => value != null && v.Key.StartsWith(t.Name + "." + field.Name + ".", StringComparison.Ordinal)))
                    {
                        // A path of the value's fields or properties ("_x.Field", "Part.options"), the last one set.
                        var path = set.Key.Substring(t.Name.Length + field.Name.Length + 2).Split('.');
                        var on = path.Take(path.Length - 1).Aggregate(value, (o, name) => o == null ? null : PlayerStart.Get(o, name));
                        var member = on?.GetType().GetMember(path.Last(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault();
                        (member as FieldInfo)?.SetValue(on, set.Value);
                        (member as PropertyInfo)?.SetValue(on, set.Value);
                    }

                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// An array the code reads by index or by name: as long as the highest constant index the code reads (off the IL), or as
        /// arrayLengths says (an index from an enum or another array), its elements named as arrayNames says.
        /// </summary>
        private object Lengthen(GameObject go, Type t, FieldInfo field, object value, int depth, bool asPrefab, bool isContainer)
        {
            var key = t.Name + "." + field.Name;
            // An array of the part that one field of an owner holds ("Owner._part.array"), where that part's own class has another length.
            key = go?.transform.parent?.GetComponents<Component>().Select(c => $"{c.GetType().Name}._{go.name}.{field.Name}").FirstOrDefault(_arrayLengths.ContainsKey) ?? key;
            var names = _arrayNames.TryGetValue(key, out var named) ? named : null;
            var length = names?.Length ?? Math.Max(_arrayLengths.TryGetValue(key, out var l) ? l : 0, _minLengths.TryGetValue(Key(field), out var min) ? min : 0);
            for (var n = (value as Array)?.Length ?? length; n < length; n++)
            {
                var longer = Array.CreateInstance(field.FieldType.GetElementType(), n + 1);
                ((Array)value).CopyTo(longer, 0);
                longer.SetValue(MakeValue(go, field.FieldType.GetElementType(), names?[n] ?? field.Name + n, depth, asPrefab, isContainer), n);
                value = longer;
            }

            // A list grows the same way.
            for (var n = (value as IList)?.Count ?? 0; value is IList && !(value is Array) && IsReference(ElementType(field.FieldType)) && n < length; n++)
            {
                ((IList)value).Add(MakeValue(go, ElementType(field.FieldType), names?[n] ?? field.Name + n, depth, asPrefab, isContainer));
            }

            for (var n = 0; names != null && n < ((value as Array)?.Length ?? 0); n++)
            {
                if (((Array)value).GetValue(n) is Component element && element.transform.parent == go?.transform)
                {
                    element.gameObject.name = names[n];
                }
            }

            // A list the code finds by name gets one element per name, as an array does.
            if (value is IList list && !(value is Array) && names != null)
            {
                for (var n = list.Count; n < names.Length; n++)
                {
                    list.Add(MakeValue(go, ElementType(field.FieldType), names[n], depth, asPrefab, isContainer));
                }

                for (var n = 0; n < list.Count; n++)
                {
                    if (list[n] is Component element && element.transform.parent == go?.transform)
                    {
                        element.gameObject.name = names[n];
                    }
                }
            }

            return value;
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
        private object MakeValue(GameObject owner, Type type, string name, int depth, bool asPrefab, bool holdsPrefabs = false, bool byName = true)
        {
            var element = ElementType(type);
            if (element != null)
            {
                var items = IsReference(element) && depth < MaxDepth
                    ? ConcreteTypes(element, true).Select(t => MakeValue(owner, t, name, depth, asPrefab, holdsPrefabs, byName)).Where(v => v != null).ToList()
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
            if (byName && named != null && (type == typeof(GameObject) ? true : named.GetComponent(declaredType) != null))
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
                return type == typeof(GameObject) && owner?.transform is RectTransform ? PrefabAssets.Create(childName, typeof(RectTransform)) : Prefab(type);
            }

            // A child of a UI object is a UI object too.
            var child = IsUi(type) || owner?.transform is RectTransform ? new GameObject(childName, typeof(RectTransform)) : new GameObject(childName);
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
            Fill(plain, type, depth + 1, asPrefab || owner == null, owner);
            return plain;
        }

        private static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static bool IsReference(Type t) => t != null && ( typeof(Object).IsAssignableFrom(t) || (t.IsClass && t != typeof(string) && t.GetCustomAttribute<SerializableAttribute>() != null));

        // TextMesh Pro's world text is no UI part, though its Graphic base asks for a RectTransform.
        private static bool IsUi(Type t) => t != typeof(Transform) && !(t.Namespace == "TMPro" && t.Name == "TextMeshPro") && (typeof(RectTransform).IsAssignableFrom(t) ||
            t.GetCustomAttributes<RequireComponent>(true).Any(r => r.m_Type0 == typeof(RectTransform)) ||
            t.Namespace?.Contains("UI") == true || t.Namespace == "TMPro");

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
