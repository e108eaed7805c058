// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop of the stand-in engine. The start and the tests step it: <see cref="Step()"/> runs one frame
    /// (async continuations, Start, Update, coroutines, Invoke, LateUpdate, end-of-frame coroutines, Destroy),
    /// <see cref="RunUntil"/> runs frames until a condition or a time limit.
    /// </summary>
    public static partial class PlayerLoop
    {
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_Destroy = new List<KeyValuePair<Object, float>>();
        private static MainThreadContext s_Context;
        private static float s_LastFrameRealtime = -1f;
        private static bool s_InitMethodsRun;
        private static bool s_QuitDone;

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        /// <summary>When above zero, each frame advances the clock by this many seconds instead of the real time passed.</summary>
        public static float FixedFrameTime { get; set; }

        /// <summary>Shortest real time of a frame when RunUntil/RunFor run frames (0: no pause).</summary>
        public static float FrameInterval { get; set; } = 1f / 60f;

        /// <summary>True once Application.Quit has been called.</summary>
        public static bool IsQuitRequested { get; internal set; }

        /// <summary>True while a frame is running.</summary>
        public static bool InFrame { get; private set; }

        /// <summary>The main thread (the one that started the loop).</summary>
        public static int MainThreadId { get; private set; } = -1;

        /// <summary>
        /// Makes the calling thread the main thread: async continuations come back to it, run each frame.
        /// Runs the [RuntimeInitializeOnLoadMethod] methods of the loaded assemblies once (call it after building the scene).
        /// </summary>
        public static void Start()
        {
            BindToCurrentThread();
            if (s_InitMethodsRun) return;
            s_InitMethodsRun = true;
            List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>> methods = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic || !a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine")) continue;
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters)
                            methods.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(attr.loadType, m));
                    }
                }
            }
            // Every [RuntimeInitializeOnLoadMethod] method runs here in one pass, grouped by this
            // order, and only when Start is called after the scene is built. In Unity,
            // SubsystemRegistration, AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad
            // methods run before the first scene loads, so they find no scene objects. Here, even
            // those methods find the scene already built.
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad
            };
            foreach (RuntimeInitializeLoadType lt in order)
                foreach (KeyValuePair<RuntimeInitializeLoadType, MethodInfo> kv in methods.Where(k => k.Key == lt))
                    Messages.Invoke(null, kv.Value, null);
        }

        private static void EnsureContext()
        {
            if (s_Context != null) return;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_Context = new MainThreadContext(MainThreadId);
            SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>The thread that steps the loop is the main thread (tests may step from different threads).</summary>
        private static void BindToCurrentThread()
        {
            EnsureContext();
            int id = Thread.CurrentThread.ManagedThreadId;
            if (id != MainThreadId)
            {
                MainThreadId = id;
                s_Context.ThreadId = id;
            }
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>
        /// Clears the scene for a fresh start (tests): destroys every GameObject (prefab assets too), stops coroutines,
        /// invokes and pending destroys, drops pending async continuations, resets the clock and the quit request.
        /// </summary>
        public static void Reset()
        {
            BindToCurrentThread();
            foreach (GameObject go in GameObject.AllIncludingAssets())
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            lock (s_Coroutines) s_Coroutines.Clear();
            lock (s_Invokes) s_Invokes.Clear();
            lock (s_Destroy) s_Destroy.Clear();
            lock (s_Behaviours) s_Behaviours.Clear();
            s_RectSizes.Clear();
            s_MouseOver = null;
            s_MousePressed = null;
            s_Context.Clear();
            s_LastFrameRealtime = -1f;
            Time.time = 0f;
            Time.unscaledTime = 0f;
            Time.deltaTime = 0f;
            Time.unscaledDeltaTime = 0f;
            Time.timeScale = 1f;
            IsQuitRequested = false;
            s_QuitDone = false;
        }

        /// <summary>The main thread's synchronization context (async continuations run in the frame loop).</summary>
        public static SynchronizationContext MainThreadContext => s_Context;

        /// <summary>Runs the action on the main thread: at once when called there, else in the next frame.</summary>
        public static void RunOnMainThread(Action action)
        {
            if (s_Context == null || Thread.CurrentThread.ManagedThreadId == MainThreadId) action();
            else s_Context.Post(_ => action(), null);
        }

        /// <summary>Runs frames.</summary>
        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            if (InFrame) throw new InvalidOperationException("PlayerLoop.Step called from inside a frame.");
            BindToCurrentThread();
            InFrame = true;
            try
            {
                AdvanceClock();
                s_Context.RunPending();
                RunStarts();
                // FixedUpdate is called exactly once per frame here, using the frame's own
                // deltaTime. Unity instead runs it zero or more times per frame, on its fixed
                // timestep.
                CallOnAll("FixedUpdate");
                RunMouseEvents();
                CallOnAll("Update");
                RunCoroutines(false);
                RunInvokes();
                CallOnAll("LateUpdate");
                s_Context.RunPending();
                RunRectDimensionChecks();
                RunCoroutines(true);
                // Pending destroys take effect after the WaitForEndOfFrame coroutines here, so
                // those coroutines still see objects destroyed earlier in the frame as alive.
                // Unity destroys objects after the Update loop, before rendering and before
                // end-of-frame coroutines resume.
                RunDestroys();
                // A quit request does not stop anything here beyond calling OnApplicationQuit on
                // scripts of active objects and raising quitting once. Frames still run whenever
                // Step is called, and only RunUntil and RunFor stop early. In Unity,
                // Application.Quit ends the player.
                if (IsQuitRequested && !s_QuitDone) RunQuit();
            }
            finally
            {
                InFrame = false;
            }
        }

        /// <summary>Runs frames until the condition holds or the real time limit passes; true when the condition held.</summary>
        public static bool RunUntil(Func<bool> condition, float timeLimitSeconds)
        {
            float end = Time.realtimeSinceStartup + timeLimitSeconds;
            while (true)
            {
                if (condition != null && condition()) return true;
                if (Time.realtimeSinceStartup >= end || (IsQuitRequested && s_QuitDone)) return false;
                float frameStart = Time.realtimeSinceStartup;
                Step();
                Pace(frameStart);
            }
        }

        /// <summary>Runs frames for the given real seconds.</summary>
        public static void RunFor(float seconds) => RunUntil(null, seconds);

        private static void Pace(float frameStart)
        {
            if (FrameInterval <= 0f) return;
            float rest = FrameInterval - (Time.realtimeSinceStartup - frameStart);
            if (rest > 0f) s_Context.WaitForWork((int)(rest * 1000f));
        }

        private static void AdvanceClock()
        {
            float now = Time.realtimeSinceStartup;
            float unscaled = FixedFrameTime > 0f ? FixedFrameTime : (s_LastFrameRealtime < 0f ? 0.02f : now - s_LastFrameRealtime);
            s_LastFrameRealtime = now;
            unscaled = Mathf.Min(unscaled, Time.maximumDeltaTime);
            Time.frameCount++;
            Time.unscaledDeltaTime = unscaled;
            Time.deltaTime = unscaled * Time.timeScale;
            Time.smoothDeltaTime = Time.smoothDeltaTime <= 0f ? Time.deltaTime : Mathf.Lerp(Time.smoothDeltaTime, Time.deltaTime, 0.2f);
            Time.unscaledTime += unscaled;
            Time.time += Time.deltaTime;
        }

        // ---- behaviours ----

        internal static void Register(MonoBehaviour mb)
        {
            lock (s_Behaviours) s_Behaviours.Add(mb);
        }

        internal static void Unregister(MonoBehaviour mb)
        {
            lock (s_Behaviours) s_Behaviours.Remove(mb);
        }

        private static MonoBehaviour[] Behaviours()
        {
            lock (s_Behaviours) return s_Behaviours.ToArray();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Started || !mb.m_Awoken || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                object r = Messages.Call(mb, "Start");
                if (r is IEnumerator routine && mb.isActiveAndEnabled) StartCoroutine(mb, routine, "Start");
            }
        }

        private static void CallOnAll(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                if (Messages.Has(mb.GetType(), message)) Messages.Call(mb, message);
            }
        }

        /// <summary>Calls OnApplicationQuit on every script, then raises Application.quitting.</summary>
        private static void RunQuit()
        {
            s_QuitDone = true;
            foreach (MonoBehaviour mb in Behaviours())
                if (Object.IsAlive(mb) && mb.gameObject != null && mb.gameObject.activeInHierarchy && Messages.Has(mb.GetType(), "OnApplicationQuit")) Messages.Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
        }

        internal static void RequestQuit()
        {
            IsQuitRequested = true;
            if (!InFrame && !s_QuitDone) RunQuit();
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            lock (s_Coroutines) s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Finish(Coroutine c)
        {
            c.Done = true;
            c.Stack.Clear();
            lock (s_Coroutines) s_Coroutines.Remove(c);
        }

        /// <summary>Runs the coroutine to its next wait.</summary>
        private static void Advance(Coroutine c)
        {
            EnsureContext();
            c.Kind = Coroutine.WaitKind.None;
            while (!c.Done)
            {
                if (c.Stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.Owner);
                    Finish(c);
                    return;
                }
                if (c.Done) return;
                if (!moved)
                {
                    c.Stack.Pop();
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case null:
                        Wait(c, Coroutine.WaitKind.NextFrame);
                        return;
                    case WaitForSeconds w:
                        c.ResumeAt = Time.time + w.Seconds;
                        Wait(c, Coroutine.WaitKind.Seconds);
                        return;
                    case WaitForEndOfFrame _:
                        Wait(c, Coroutine.WaitKind.EndOfFrame);
                        return;
                    case Coroutine other:
                        if (other.Done) continue;
                        c.WaitOn = other;
                        Wait(c, Coroutine.WaitKind.Coroutine);
                        return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        c.WaitOn = op;
                        Wait(c, Coroutine.WaitKind.AsyncOperation);
                        return;
                    case IEnumerator nested:
                        c.Stack.Push(nested);
                        continue;
                    default:
                        Wait(c, Coroutine.WaitKind.NextFrame);
                        return;
                }
            }
        }

        private static void Wait(Coroutine c, Coroutine.WaitKind kind)
        {
            c.Kind = kind;
            c.YieldFrame = Time.frameCount;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            Coroutine[] list;
            lock (s_Coroutines) list = s_Coroutines.ToArray();
            foreach (Coroutine c in list)
            {
                if (c.Done) continue;
                bool ready;
                switch (c.Kind)
                {
                    case Coroutine.WaitKind.NextFrame:
                        ready = !endOfFrame && Time.frameCount > c.YieldFrame;
                        break;
                    case Coroutine.WaitKind.Seconds:
                        ready = !endOfFrame && Time.time >= c.ResumeAt;
                        break;
                    case Coroutine.WaitKind.EndOfFrame:
                        ready = endOfFrame;
                        break;
                    case Coroutine.WaitKind.Coroutine:
                        ready = ((Coroutine)c.WaitOn).Done;
                        break;
                    case Coroutine.WaitKind.AsyncOperation:
                        ready = ((AsyncOperation)c.WaitOn).isDone;
                        break;
                    default:
                        ready = false;
                        break;
                }
                if (ready)
                {
                    c.WaitOn = null;
                    Advance(c);
                }
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in CoroutinesOf(owner))
                if (ReferenceEquals(c.Root, routine)) Finish(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.Owner, owner)) Finish(routine);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in CoroutinesOf(owner))
                if (c.MethodName == methodName) Finish(c);
        }

        internal static void StopCoroutinesOf(MonoBehaviour owner)
        {
            foreach (Coroutine c in CoroutinesOf(owner)) Finish(c);
        }

        private static Coroutine[] CoroutinesOf(MonoBehaviour owner)
        {
            lock (s_Coroutines) return s_Coroutines.Where(c => ReferenceEquals(c.Owner, owner)).ToArray();
        }

        // ---- invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (owner.FindMethod(method, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            lock (s_Invokes) s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            lock (s_Invokes) s_Invokes.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            lock (s_Invokes) return s_Invokes.Any(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        private static void RunInvokes()
        {
            InvokeEntry[] list;
            lock (s_Invokes) list = s_Invokes.ToArray();
            foreach (InvokeEntry e in list)
            {
                if (Time.time < e.Due) continue;
                bool stillThere;
                lock (s_Invokes) stillThere = s_Invokes.Contains(e);
                if (!stillThere) continue;
                if (e.Repeat > 0f) e.Due += e.Repeat;
                else lock (s_Invokes) s_Invokes.Remove(e);
                if (!Object.IsAlive(e.Owner)) continue;
                MethodInfo m = e.Owner.FindMethod(e.Method, null);
                if (m != null) Messages.Invoke(e.Owner, m, null);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyPending && delay <= 0f)
            {
                lock (s_Destroy)
                {
                    int i = s_Destroy.FindIndex(kv => ReferenceEquals(kv.Key, obj));
                    if (i >= 0) s_Destroy[i] = new KeyValuePair<Object, float>(obj, Math.Min(s_Destroy[i].Value, Time.time));
                }
                return;
            }
            obj.m_DestroyPending = true;
            lock (s_Destroy) s_Destroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunDestroys()
        {
            List<Object> due = new List<Object>();
            lock (s_Destroy)
            {
                for (int i = 0; i < s_Destroy.Count; i++)
                {
                    if (s_Destroy[i].Value <= Time.time)
                    {
                        due.Add(s_Destroy[i].Key);
                        s_Destroy.RemoveAt(i);
                        i--;
                    }
                }
            }
            foreach (Object o in due)
            {
                if (!Object.IsAlive(o)) continue;
                try
                {
                    o.DestroyNow();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    /// <summary>The main thread's synchronization context: posts run in the frame loop.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> m_Queue = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();
        private readonly SemaphoreSlim m_Signal = new SemaphoreSlim(0);
        private volatile int m_ThreadId;

        public MainThreadContext(int threadId) { m_ThreadId = threadId; }

        public int ThreadId { get => m_ThreadId; set => m_ThreadId = value; }

        /// <summary>Drops what is queued.</summary>
        public void Clear()
        {
            while (m_Queue.TryDequeue(out _)) { }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_Queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
            m_Signal.Release();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_ThreadId)
            {
                d(state);
                return;
            }
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this call.</summary>
        public void RunPending()
        {
            int n = m_Queue.Count;
            for (int i = 0; i < n && m_Queue.TryDequeue(out KeyValuePair<SendOrPostCallback, object> item); i++)
            {
                try
                {
                    item.Key(item.Value);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>Sleeps up to the given milliseconds, waking early when something is posted.</summary>
        public void WaitForWork(int milliseconds)
        {
            if (milliseconds <= 0 || !m_Queue.IsEmpty) return;
            m_Signal.Wait(milliseconds);
            while (m_Signal.CurrentCount > 0) m_Signal.Wait(0);
        }
    }
}
