// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Tween shortcuts on engine objects (Transform, Camera, Material, CanvasGroup).</summary>
    public static class ShortcutExtensions
    {
        private static float Lerp(float a, float b, float t) => a + (b - a) * t;

        private static Tweener Float(object target, Core.DOGetter<float> get, Core.DOSetter<float> set, float end, float duration)
        {
            return DOTween.Add(new ValueTweener<float>(get, set, end, duration, Lerp), target);
        }

        private static Tweener Vec3(object target, Core.DOGetter<Vector3> get, Core.DOSetter<Vector3> set, Vector3 end, float duration)
        {
            return DOTween.Add(new ValueTweener<Vector3>(get, set, end, duration, Vector3.LerpUnclamped), target);
        }

        private static Tweener Col(object target, Core.DOGetter<Color> get, Core.DOSetter<Color> set, Color end, float duration)
        {
            return DOTween.Add(new ValueTweener<Color>(get, set, end, duration, Color.LerpUnclamped), target);
        }

        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        /// <summary>Tweens the field of view.</summary>
        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Float(target, () => target.fieldOfView, x => target.fieldOfView = x, endValue, duration);
        }

        /// <summary>Tweens the group's alpha.</summary>
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);
        }

        /// <summary>Tweens the material's colour.</summary>
        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return Col(target, () => target.color, x => target.color = x, endValue, duration);
        }

        /// <summary>Tweens the alpha of the material's colour.</summary>
        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, x =>
            {
                var c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration);
        }

        /// <summary>Tweens the world position.</summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vec3(target, () => target.position, x => target.position = snapping ? Round(x) : x, endValue, duration);
        }

        /// <summary>Tweens the world Y position.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.y, y =>
            {
                var p = target.position;
                p.y = snapping ? (float)Math.Round(y) : y;
                target.position = p;
            }, endValue, duration);
        }

        /// <summary>Tweens the local X position.</summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x =>
            {
                var p = target.localPosition;
                p.x = snapping ? (float)Math.Round(x) : x;
                target.localPosition = p;
            }, endValue, duration);
        }

        /// <summary>Tweens the local scale.</summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vec3(target, () => target.localScale, x => target.localScale = x, endValue, duration);
        }

        /// <summary>Tweens the local scale to the same value on all axes.</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Tweens the local X scale.</summary>
        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x =>
            {
                var s = target.localScale;
                s.x = x;
                target.localScale = s;
            }, endValue, duration);
        }

        /// <summary>Tweens the local Y scale.</summary>
        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y =>
            {
                var s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, endValue, duration);
        }

        /// <summary>Tweens the world rotation to the given Euler angles (shortest way).</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Vec3(target, () => target.eulerAngles, x => target.eulerAngles = x, endValue, duration, mode);
        }

        /// <summary>Tweens the local rotation to the given Euler angles (shortest way).</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Vec3(target, () => target.localEulerAngles, x => target.localEulerAngles = x, endValue, duration, mode);
        }

        private static Tweener Vec3(object target, Core.DOGetter<Vector3> get, Core.DOSetter<Vector3> set, Vector3 end, float duration, RotateMode mode)
        {
            // With WorldAxisAdd or LocalAxisAdd this stub still treats endValue as absolute Euler
            // angles and lerps straight to them, whereas DOTween adds endValue to the current
            // rotation.
            Func<Vector3, Vector3, float, Vector3> lerp = mode == RotateMode.Fast
                ? (a, b, t) => new Vector3(Mathf.LerpAngle(a.x, b.x, t), Mathf.LerpAngle(a.y, b.y, t), Mathf.LerpAngle(a.z, b.z, t))
                : Vector3.LerpUnclamped;
            return DOTween.Add(new ValueTweener<Vector3>(get, set, end, duration, lerp), target);
        }

        /// <summary>
        /// Punches the local scale by punch and springs back: the offset swings vibrato times,
        /// shrinking to nothing, so the scale ends where it started.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            // This stub computes the punch as a continuous decaying sine of raw progress, whereas
            // DOTween moves the scale through a list of precomputed waypoints.
            int swings = Math.Max(1, vibrato);
            return DOTween.Add(new OffsetTweener<Vector3>(() => target.localScale, x => target.localScale = x, duration, (start, t) =>
            {
                if (t >= 1f) return start;
                float decay = 1f - t;
                float wave = (float)Math.Sin(t * swings * Math.PI);
                float factor = wave >= 0f ? wave : wave * Mathf.Clamp01(elasticity);
                return start + punch * (factor * decay);
            }), target);
        }

        private static Vector3 Round(Vector3 v)
        {
            return new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z));
        }

        internal static Tweener FloatTween(object target, Core.DOGetter<float> get, Core.DOSetter<float> set, float end, float duration) => Float(target, get, set, end, duration);

        internal static Tweener ColorTween(object target, Core.DOGetter<Color> get, Core.DOSetter<Color> set, Color end, float duration) => Col(target, get, set, end, duration);
    }

    /// <summary>Tween shortcuts on UI objects (Graphic, RectTransform, LayoutElement, Slider).</summary>
    public static class DOTweenModuleUI
    {
        private static Tweener Vec2(object target, Core.DOGetter<Vector2> get, Core.DOSetter<Vector2> set, Vector2 end, float duration, bool snapping)
        {
            return DOTween.Add(new ValueTweener<Vector2>(get, v => set(snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v), end, duration, Vector2.LerpUnclamped), target);
        }

        /// <summary>Tweens the graphic's alpha.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.FloatTween(target, () => target.color.a, x =>
            {
                var c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration);
        }

        /// <summary>Tweens the graphic's colour.</summary>
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.ColorTween(target, () => target.color, x => target.color = x, endValue, duration);
        }

        /// <summary>Tweens the anchored X position.</summary>
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.x, x =>
            {
                var p = target.anchoredPosition;
                p.x = snapping ? (float)Math.Round(x) : x;
                target.anchoredPosition = p;
            }, endValue, duration);
        }

        /// <summary>Tweens the anchored Y position.</summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.anchoredPosition.y, y =>
            {
                var p = target.anchoredPosition;
                p.y = snapping ? (float)Math.Round(y) : y;
                target.anchoredPosition = p;
            }, endValue, duration);
        }

        /// <summary>Tweens the size delta.</summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vec2(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, snapping);
        }

        /// <summary>Tweens the min anchor.</summary>
        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vec2(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration, snapping);
        }

        /// <summary>Tweens the max anchor.</summary>
        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vec2(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration, snapping);
        }

        /// <summary>Tweens the preferred width and height.</summary>
        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vec2(target, () => new Vector2(target.preferredWidth, target.preferredHeight), x =>
            {
                target.preferredWidth = x.x;
                target.preferredHeight = x.y;
            }, endValue, duration, snapping);
        }

        /// <summary>Tweens the slider's value.</summary>
        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.FloatTween(target, () => target.value, x => target.value = snapping ? (float)Math.Round(x) : x, endValue, duration);
        }
    }
}
