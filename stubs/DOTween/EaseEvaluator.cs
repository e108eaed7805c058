// Stand-in for DOTween (DG.Tweening, tweening engine), written from this project's calls.
using System;

namespace DG.Tweening
{
    /// <summary>The easing equations (Robert Penner's), progress 0 to 1 in, eased progress out.</summary>
    internal static class EaseEvaluator
    {
        /// <summary>
        /// In this stub the Back eases always use this fixed overshoot, whereas DOTween lets a
        /// tween pass its own overshoot through SetEase.
        /// </summary>
        private const float C1 = 1.70158f;
        private const float C2 = C1 * 1.525f;
        private const float C3 = C1 + 1f;
        private const float PiF = (float)Math.PI;

        /// <summary>Eases t (0 to 1).</summary>
        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * PiF / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * PiF / 2f);
                case Ease.InOutSine: return -((float)Math.Cos(PiF * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - Pow(-2f * t + 2f, 5) / 2f;
                case Ease.InExpo: return (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo: return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - Pow(t - 1f, 2));
                case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1f - Pow(2f * t, 2))) / 2f : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InBack: return C3 * t * t * t - C1 * t * t;
                case Ease.OutBack: return 1f + C3 * Pow(t - 1f, 3) + C1 * Pow(t - 1f, 2);
                case Ease.InOutBack: return t < 0.5f ? Pow(2f * t, 2) * ((C2 + 1f) * 2f * t - C2) / 2f : (Pow(2f * t - 2f, 2) * ((C2 + 1f) * (t * 2f - 2f) + C2) + 2f) / 2f;
                case Ease.InElastic: return -(float)Math.Pow(2, 10 * t - 10) * (float)Math.Sin((t * 10f - 10.75f) * (2f * PiF / 3f));
                case Ease.OutElastic: return (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * 10f - 0.75f) * (2f * PiF / 3f)) + 1f;
                case Ease.InOutElastic:
                    return t < 0.5f
                        ? -((float)Math.Pow(2, 20 * t - 10) * (float)Math.Sin((20f * t - 11.125f) * (2f * PiF / 4.5f))) / 2f
                        : (float)Math.Pow(2, -20 * t + 10) * (float)Math.Sin((20f * t - 11.125f) * (2f * PiF / 4.5f)) / 2f + 1f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                // In this stub, Flash, InFlash, OutFlash and InOutFlash fall through to here and
                // run linear, whereas DOTween makes them flash back and forth.
                default: return t;
            }
        }

        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f;
            const float d1 = 2.75f;
            if (t < 1f / d1) return n1 * t * t;
            if (t < 2f / d1) return n1 * (t -= 1.5f / d1) * t + 0.75f;
            if (t < 2.5f / d1) return n1 * (t -= 2.25f / d1) * t + 0.9375f;
            return n1 * (t -= 2.625f / d1) * t + 0.984375f;
        }

        private static float Pow(float v, int p)
        {
            return (float)Math.Pow(v, p);
        }
    }
}
