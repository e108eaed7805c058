// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
namespace DG.Tweening.Core
{
    /// <summary>Reads the current value of a tweened property.</summary>
    public delegate T DOGetter<out T>();

    /// <summary>Writes a new value to a tweened property.</summary>
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    /// <summary>Callback without arguments, used by OnStart, OnUpdate, OnComplete and OnKill.</summary>
    public delegate void TweenCallback();

    /// <summary>Easing curves.</summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash
    }

    /// <summary>How a rotation tween reaches its end angles.</summary>
    public enum RotateMode
    {
        Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd
    }
}
