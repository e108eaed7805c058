// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>How a persistent listener is called.</summary>
    public enum UnityEventCallState
    {
        Off,
        EditorAndRuntime,
        RuntimeOnly
    }

    /// <summary>
    /// Base of UnityEvent: runtime listeners (AddListener) and persistent ones (a target object and a method name, as a
    /// scene or prefab holds them; copied by Instantiate with the target remapped).
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private sealed class PersistentCall
        {
            public Object Target;
            public string Method;
            public UnityEventCallState State = UnityEventCallState.RuntimeOnly;
        }

        /// <summary>
        /// Persistent listeners here live in a non-serialized list filled only through
        /// AddPersistentListener; in Unity they are serialized with the event and added in the
        /// editor through UnityEventTools.
        /// </summary>
        [NonSerialized] private readonly List<PersistentCall> m_Persistent = new List<PersistentCall>();
        [NonSerialized] internal readonly List<Delegate> m_Calls = new List<Delegate>();

        /// <summary>Number of persistent listeners.</summary>
        public int GetPersistentEventCount() => m_Persistent.Count;
        public Object GetPersistentTarget(int index) => m_Persistent[index].Target;
        public string GetPersistentMethodName(int index) => m_Persistent[index].Method;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_Persistent[index].State = state;

        /// <summary>Adds a persistent listener (as the editor would): the target's method, called by name.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            m_Persistent.Add(new PersistentCall { Target = target, Method = methodName });
        }

        /// <summary>Removes the runtime listeners (persistent ones stay).</summary>
        public void RemoveAllListeners() => m_Calls.Clear();

        internal void CopyPersistentFrom(UnityEventBase other, Dictionary<object, object> map)
        {
            foreach (PersistentCall pc in other.m_Persistent)
            {
                Object target = pc.Target != null && map.TryGetValue(pc.Target, out object t) ? (Object)t : pc.Target;
                m_Persistent.Add(new PersistentCall { Target = target, Method = pc.Method, State = pc.State });
            }
        }

        protected void AddCall(Delegate d)
        {
            if (d != null) m_Calls.Add(d);
        }

        protected void RemoveCall(Delegate d)
        {
            m_Calls.RemoveAll(x => Equals(x, d));
        }

        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall pc in m_Persistent.ToArray())
            {
                if (pc.State == UnityEventCallState.Off || !pc.Target) continue;
                // The first method up the type chain that has this name and either no parameters
                // or as many as the event passes is called; Unity's persistent calls also carry a
                // stored argument mode and constant argument, which this stub lacks.
                MethodInfo m = FindMethod(pc.Target.GetType(), pc.Method, args.Length);
                if (m == null) continue;
                object[] a = m.GetParameters().Length == 0 ? null : args;
                m.Invoke(pc.Target, a);
            }
            foreach (Delegate d in m_Calls.ToArray()) d.DynamicInvoke(args);
        }

        private static MethodInfo FindMethod(Type t, string name, int argCount)
        {
            for (; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && (m.GetParameters().Length == argCount || m.GetParameters().Length == 0)) return m;
            }
            return null;
        }

        public override string ToString() => base.ToString() + " " + GetType().FullName;
    }

    /// <summary>An event without arguments.</summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        /// <summary>Calls the listeners in order.</summary>
        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction)d)();
        }

        private void InvokePersistent()
        {
            if (GetPersistentEventCount() > 0) InvokePersistentOnly(Array.Empty<object>());
        }

        internal void InvokePersistentOnly(object[] args)
        {
            List<Delegate> saved = new List<Delegate>(m_Calls);
            m_Calls.Clear();
            try
            {
                InvokeAll(args);
            }
            finally
            {
                m_Calls.AddRange(saved);
            }
        }
    }

    /// <summary>An event with one argument.</summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            if (GetPersistentEventCount() > 0) InvokePersistentOnly(new object[] { arg0 });
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction<T0>)d)(arg0);
        }

        private void InvokePersistentOnly(object[] args)
        {
            List<Delegate> saved = new List<Delegate>(m_Calls);
            m_Calls.Clear();
            try { InvokeAll(args); } finally { m_Calls.AddRange(saved); }
        }
    }

    /// <summary>An event with two arguments.</summary>
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            if (GetPersistentEventCount() > 0) InvokePersistentOnly(new object[] { arg0, arg1 });
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }

        private void InvokePersistentOnly(object[] args)
        {
            List<Delegate> saved = new List<Delegate>(m_Calls);
            m_Calls.Clear();
            try { InvokeAll(args); } finally { m_Calls.AddRange(saved); }
        }
    }

    /// <summary>An event with three arguments.</summary>
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            if (GetPersistentEventCount() > 0) InvokePersistentOnly(new object[] { arg0, arg1, arg2 });
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
        }

        private void InvokePersistentOnly(object[] args)
        {
            List<Delegate> saved = new List<Delegate>(m_Calls);
            m_Calls.Clear();
            try { InvokeAll(args); } finally { m_Calls.AddRange(saved); }
        }
    }

    /// <summary>An event with four arguments.</summary>
    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveCall(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            if (GetPersistentEventCount() > 0) InvokePersistentOnly(new object[] { arg0, arg1, arg2, arg3 });
            foreach (Delegate d in m_Calls.ToArray()) ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
        }

        private void InvokePersistentOnly(object[] args)
        {
            List<Delegate> saved = new List<Delegate>(m_Calls);
            m_Calls.Clear();
            try { InvokeAll(args); } finally { m_Calls.AddRange(saved); }
        }
    }
}
