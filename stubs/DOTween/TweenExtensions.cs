// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
namespace DG.Tweening
{
    /// <summary>Chained settings of a tween.</summary>
    public static class TweenSettingsExtensions
    {
        /// <summary>Sets the ease.</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.easeType = ease;
            return t;
        }

        /// <summary>Sets the object the tween belongs to, which DOTween.Kill(target) and DOKill find.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null) t.target = target;
            return t;
        }

        /// <summary>Called when the tween starts (after its delay).</summary>
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onStart = action;
            return t;
        }

        /// <summary>Called each time the tween sets a value.</summary>
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onUpdate = action;
            return t;
        }

        /// <summary>Called when the tween reaches its end value.</summary>
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }
    }

    /// <summary>Control and state of a tween.</summary>
    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete, it first jumps to its end value and fires OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.Kill(complete);
        }

        /// <summary>Whether the tween is alive (not killed).</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.isActive;
        }

        /// <summary>Whether the tween is alive and running.</summary>
        public static bool IsPlaying(this Tween t)
        {
            return t != null && t.isActive && t.isPlaying && !t.isComplete;
        }
    }
}
