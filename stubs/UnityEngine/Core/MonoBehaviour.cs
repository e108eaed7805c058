// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of the scripts. The engine calls Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy and
    /// OnApplicationQuit by name, whatever their access.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_Started;
        [NonSerialized] internal bool m_EnableCalled;
        [NonSerialized] internal bool m_DestroyCalled;

        /// <summary>Kept as set.</summary>
        public bool useGUILayout { get; set; } = true;

        internal void OnBecameActive()
        {
            if (m_Destroyed) return;
            if (!m_Awoken)
            {
                m_Awoken = true;
                Messages.Call(this, "Awake");
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) return;
            }
            if (m_Enabled && !m_EnableCalled)
            {
                m_EnableCalled = true;
                Messages.Call(this, "OnEnable");
            }
        }

        internal void OnBecameInactive()
        {
            if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Call(this, "OnDisable");
            }
            PlayerLoop.StopCoroutinesOf(this);
        }

        internal void RunOnDestroy()
        {
            if (m_DestroyCalled) return;
            m_DestroyCalled = true;
            PlayerLoop.StopCoroutinesOf(this);
            PlayerLoop.CancelInvokes(this, null);
            if (m_Awoken) Messages.Call(this, "OnDestroy");
            PlayerLoop.Unregister(this);
        }

        internal override void OnEnabledChanged()
        {
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed) return;
            if (m_Enabled)
            {
                OnBecameActive();
            }
            else if (m_EnableCalled)
            {
                m_EnableCalled = false;
                Messages.Call(this, "OnDisable");
            }
        }

        // ---- coroutines ----

        /// <summary>Runs the routine to its first yield now, then on with the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        /// <summary>Starts the named IEnumerator method of this script.</summary>
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMethod(methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) => PlayerLoop.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.StopCoroutine(this, routine);
        public void StopCoroutine(string methodName) => PlayerLoop.StopCoroutine(this, methodName);
        public void StopAllCoroutines() => PlayerLoop.StopCoroutinesOf(this);

        // ---- invoke ----

        /// <summary>Calls the named method after time seconds.</summary>
        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);
        /// <summary>Calls the named method after time seconds, then every repeatRate seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => PlayerLoop.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvokes(this, methodName);
        public bool IsInvoking() => PlayerLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);

        /// <summary>Debug.Log under another name.</summary>
        public static void print(object message) => Debug.Log(message);

        internal MethodInfo FindMethod(string methodName, object value)
        {
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 || (n == 1 && value != null)) return m;
                }
            }
            return null;
        }
    }
}
