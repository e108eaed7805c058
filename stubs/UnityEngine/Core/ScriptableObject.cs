// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A data object not attached to a GameObject.</summary>
    public class ScriptableObject : Object
    {
        private static readonly List<WeakReference<ScriptableObject>> s_All = new List<WeakReference<ScriptableObject>>();

        public ScriptableObject()
        {
            Track(this);
        }

        internal static void Track(ScriptableObject so)
        {
            lock (s_All)
            {
                if (s_All.Any(w => w.TryGetTarget(out ScriptableObject t) && ReferenceEquals(t, so))) return;
                s_All.Add(new WeakReference<ScriptableObject>(so));
            }
        }

        internal static List<ScriptableObject> AllInstances()
        {
            lock (s_All)
            {
                s_All.RemoveAll(w => !w.TryGetTarget(out _));
                return s_All.Select(w => w.TryGetTarget(out ScriptableObject t) ? t : null).Where(t => IsAlive(t)).ToList();
            }
        }

        /// <summary>Creates an instance; runs its Awake and OnEnable.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            CallMessage(so, "Awake");
            CallMessage(so, "OnEnable");
            return so;
        }

        /// <summary>
        /// An unknown class name gives null here without any console message; Unity also returns
        /// null but logs that no script with that name exists.
        /// </summary>
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetTypes().FirstOrDefault(x => x.Name == className && typeof(ScriptableObject).IsAssignableFrom(x));
                if (t != null) return CreateInstance(t);
            }
            return null;
        }

        private static void CallMessage(ScriptableObject so, string name)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                System.Reflection.MethodInfo m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    Messages.Invoke(so, m, null);
                    return;
                }
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            CallMessage(this, "OnDisable");
            CallMessage(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
