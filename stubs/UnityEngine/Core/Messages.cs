// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Finds and calls Unity's messages by name, whatever their access.</summary>
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_NoArg = new ConcurrentDictionary<(Type, string), MethodInfo>();

        /// <summary>The most derived parameterless method of that name, or null.</summary>
        public static MethodInfo Find(Type type, string name)
        {
            return s_NoArg.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == key.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
                }
                return null;
            });
        }

        public static bool Has(Type type, string name) => Find(type, name) != null;

        /// <summary>Calls the message; exceptions are logged, as Unity does. Returns what the method returned.</summary>
        public static object Call(MonoBehaviour target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            return Invoke(target, m, null);
        }

        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
                return null;
            }
        }

        /// <summary>SendMessage: a method of that name with no parameter or one parameter.</summary>
        public static bool Send(MonoBehaviour target, string name, object value)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0)
                    {
                        Invoke(target, m, null);
                        return true;
                    }
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        Invoke(target, m, new[] { value });
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
