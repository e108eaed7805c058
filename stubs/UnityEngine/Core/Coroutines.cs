// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of the things a coroutine can wait on.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yield it to wait for its end.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Root;
        internal readonly string MethodName;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal bool Done;
        internal WaitKind Kind;
        internal int YieldFrame;
        internal float ResumeAt;
        internal object WaitOn;

        internal enum WaitKind
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Coroutine,
            AsyncOperation
        }

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            Owner = owner;
            Root = root;
            MethodName = methodName;
            Stack.Push(root);
        }
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    /// <summary>Waits to the end of the frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Waits to the next physics step (the next frame here).</summary>
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    /// <summary>A wait that lasts while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    /// <summary>Waits the given seconds of real time.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    /// <summary>Waits until the predicate is true.</summary>
    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>Waits while the predicate is true.</summary>
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    /// <summary>An operation that finishes later; a coroutine can wait on it.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> m_Completed;
        private volatile bool m_IsDone;

        public bool isDone => m_IsDone;
        public virtual float progress => m_IsDone ? 1f : 0f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Raised on the main thread when the operation is done (at once when already done).</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_IsDone) value?.Invoke(this);
                else m_Completed += value;
            }
            remove => m_Completed -= value;
        }

        /// <summary>Marks the operation done and raises completed on the main thread.</summary>
        internal void Complete()
        {
            PlayerLoop.RunOnMainThread(() =>
            {
                if (m_IsDone) return;
                m_IsDone = true;
                Action<AsyncOperation> c = m_Completed;
                m_Completed = null;
                try
                {
                    c?.Invoke(this);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }
    }
}
