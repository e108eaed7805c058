// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A running animation. Advanced by the frame loop (see DOTweenComponent): waits its delay,
    /// fires OnStart, sets the eased values in between, lands on the end value, fires OnComplete
    /// and is then killed (OnKill). A zero duration finishes on the next step.
    /// </summary>
    public abstract class Tween
    {
        /// <summary>The object the tween animates (used by DOTween.Kill(target)).</summary>
        public object target;

        /// <summary>Optional id (used by DOTween.Kill(id)).</summary>
        public object id;

        /// <summary>Seconds the tween runs (after its delay).</summary>
        public float duration;

        /// <summary>Seconds before the tween starts.</summary>
        public float delay;

        /// <summary>Ease applied to the progress.</summary>
        public Ease easeType = Ease.OutQuad;

        /// <summary>Whether the tween is killed when it completes.</summary>
        public bool autoKill = true;

        /// <summary>Whether the tween advances with unscaled time.</summary>
        public bool isIndependentUpdate;

        /// <summary>Callbacks.</summary>
        public TweenCallback onStart, onUpdate, onComplete, onKill;

        internal bool isActive = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        private bool _started;
        private float _elapsed;
        private float _delayElapsed;

        /// <summary>Reads the start value (first step after the delay).</summary>
        internal abstract void Startup();

        /// <summary>Sets the value for the given eased progress (0 to 1).</summary>
        internal abstract void Apply(float easedProgress, float rawProgress);

        /// <summary>Advances the tween by dt seconds.</summary>
        internal void Step(float dt)
        {
            if (!isActive || !isPlaying || isComplete) return;
            if (IsTargetDestroyed())
            {
                Kill(false);
                return;
            }
            if (_delayElapsed < delay)
            {
                _delayElapsed += dt;
                if (_delayElapsed < delay) return;
                dt = _delayElapsed - delay;
            }
            if (!_started)
            {
                _started = true;
                if (!SafeStartup()) return;
                Invoke(onStart);
                if (!isActive) return;
            }
            _elapsed += dt;
            if (duration <= 0f || _elapsed >= duration)
            {
                Finish();
                return;
            }
            float raw = _elapsed / duration;
            SafeApply(EaseEvaluator.Evaluate(easeType, raw), raw);
            Invoke(onUpdate);
        }

        /// <summary>Jumps to the end value and completes (OnUpdate, OnComplete, then kill if autoKill).</summary>
        internal void Finish()
        {
            if (!isActive || isComplete) return;
            if (!_started)
            {
                _started = true;
                if (!SafeStartup()) return;
                Invoke(onStart);
                if (!isActive) return;
            }
            _elapsed = duration;
            SafeApply(1f, 1f);
            isComplete = true;
            isPlaying = false;
            Invoke(onUpdate);
            Invoke(onComplete);
            if (autoKill) Kill(false);
        }

        /// <summary>Stops the tween (optionally completing it first) and fires OnKill.</summary>
        internal void Kill(bool complete)
        {
            if (!isActive) return;
            if (complete && !isComplete)
            {
                bool keep = autoKill;
                autoKill = false;
                Finish();
                autoKill = keep;
            }
            isActive = false;
            isPlaying = false;
            Invoke(onKill);
        }

        private bool IsTargetDestroyed()
        {
            return target is UnityEngine.Object unityObject && unityObject == null;
        }

        /// <summary>Reads the start value; like SafeApply, a target that throws kills the tween (false).</summary>
        private bool SafeStartup()
        {
            try
            {
                Startup();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target threw and the tween was killed: " + e.Message);
                Kill(false);
                return false;
            }
        }

        private void SafeApply(float eased, float raw)
        {
            try
            {
                Apply(eased, raw);
            }
            catch (Exception e)
            {
                // Like DOTween's safe mode: a tween whose target went away is killed, not thrown.
                Debug.LogWarning("DOTween: a tween's target threw and the tween was killed: " + e.Message);
                Kill(false);
            }
        }

        private static void Invoke(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>A tween that animates one value from its current to an end value.</summary>
    public class Tweener : Tween
    {
        internal override void Startup()
        {
        }

        internal override void Apply(float easedProgress, float rawProgress)
        {
        }
    }

    /// <summary>Tweener over a value of type T, read by a getter and written by a setter.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Core.DOGetter<T> _getter;
        private readonly Core.DOSetter<T> _setter;
        private readonly T _endValue;
        private readonly Func<T, T, float, T> _lerp;
        private T _startValue;

        /// <summary>Creates the tweener; lerp(start, end, t) gives the value at eased progress t.</summary>
        public ValueTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _endValue = endValue;
            _lerp = lerp;
            this.duration = duration;
        }

        internal override void Startup()
        {
            _startValue = _getter();
        }

        internal override void Apply(float easedProgress, float rawProgress)
        {
            _setter(easedProgress >= 1f ? _lerp(_startValue, _endValue, 1f) : _lerp(_startValue, _endValue, easedProgress));
        }
    }

    /// <summary>Tweener whose value is an offset from the start value that depends on the raw progress (punch).</summary>
    internal sealed class OffsetTweener<T> : Tweener
    {
        private readonly Core.DOGetter<T> _getter;
        private readonly Core.DOSetter<T> _setter;
        private readonly Func<T, float, T> _valueAt;
        private T _startValue;

        /// <summary>Creates the tweener; valueAt(start, progress) gives the value.</summary>
        public OffsetTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, float duration, Func<T, float, T> valueAt)
        {
            _getter = getter;
            _setter = setter;
            _valueAt = valueAt;
            this.duration = duration;
        }

        internal override void Startup()
        {
            _startValue = _getter();
        }

        internal override void Apply(float easedProgress, float rawProgress)
        {
            _setter(_valueAt(_startValue, rawProgress));
        }
    }
}
