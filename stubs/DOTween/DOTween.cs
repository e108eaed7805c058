// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Creates generic tweens and keeps the running ones, which the frame loop advances.</summary>
    public static class DOTween
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static DOTweenComponent _component;

        /// <summary>Number of tweens still alive.</summary>
        public static int TotalActiveTweens()
        {
            _tweens.RemoveAll(t => !t.isActive);
            return _tweens.Count;
        }

        /// <summary>Tweens a float from its current value (read at start) to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t), null);
        }

        /// <summary>Tweens a Vector2.</summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped), null);
        }

        /// <summary>Tweens a Vector3.</summary>
        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped), null);
        }

        /// <summary>Tweens a Color.</summary>
        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Add(new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped), null);
        }

        /// <summary>Kills every tween whose target or id is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.isActive) continue;
                if (Equals(tween.target, targetOrId) || Equals(tween.id, targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            _tweens.RemoveAll(t => !t.isActive);
            return count;
        }

        /// <summary>Registers a new tween for its target and makes sure the frame loop advances it.</summary>
        internal static T Add<T>(T tween, object target) where T : Tween
        {
            tween.target = target;
            _tweens.Add(tween);
            EnsureComponent();
            return tween;
        }

        /// <summary>Advances every running tween by one frame (called by DOTweenComponent).</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var tween in _tweens.ToArray())
            {
                tween.Step(tween.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
            _tweens.RemoveAll(t => !t.isActive);
        }

        private static void EnsureComponent()
        {
            if (_component != null) return;
            var go = new GameObject("[DOTween]");
            Object.DontDestroyOnLoad(go);
            _component = go.AddComponent<DOTweenComponent>();
        }
    }

    /// <summary>The hidden component whose Update advances all tweens each frame, as DOTween's own does.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
