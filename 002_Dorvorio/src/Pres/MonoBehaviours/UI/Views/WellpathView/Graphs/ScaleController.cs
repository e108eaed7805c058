/*
 * Animates the value range shown on a plot axis toward a target range, raising OnChanged on every
 * tween step. The target is the locked range while a lock is set; otherwise it is the max range.
 * SetMaxScaleRange, SetLockedScale and SetDynamicScaling each store their input and retarget
 * through RefreshScale, which tweens From and To separately over 0.25 seconds. A max range set
 * while locked is stored but not applied until SetDynamicScaling removes the lock.
 */
using System;
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    public class ScaleController {
        public readonly UnitType Unit;
        public Action OnChanged;
        /// <summary>
        /// This starts at the default range with From and To both 0, so a first target within
        /// 0.0001 of 0..0 starts no tween.
        /// </summary>
        private FloatRange _targetScale;
        private float _tweenTime;

        public FloatRange CurrentScale { get; private set; }
        public FloatRange MaxScaleRange { get; private set; }
        public FloatRange LockedScale { get; private set; }
        public bool HasLockedScale { get; private set; }


        public ScaleController(FloatRange initialScale, UnitType unit) {
            CurrentScale = initialScale;
            Unit = unit;
        }

        public void SetMaxScaleRange(FloatRange scale) {
            MaxScaleRange = scale;
            if (!HasLockedScale) {
                RefreshScale();
            }
        }

        public void SetDynamicScaling() {
            HasLockedScale = false;
            RefreshScale();
        }

        public void SetLockedScale(FloatRange lockedScale) {
            LockedScale = lockedScale;
            HasLockedScale = true;
            RefreshScale();
        }

        /// <summary>
        /// The target counts as unchanged when its From and To are each within 0.0001 of the previous target's.
        /// </summary>
        private void RefreshScale() {
            FloatRange targetScale = HasLockedScale ? LockedScale : MaxScaleRange;
            if (Math.Abs(targetScale.From - _targetScale.From) < 0.0001f && Math.Abs(targetScale.To - _targetScale.To) < 0.0001f) {
                return;
            }

            _targetScale = targetScale;

            // Each setter builds a new range from its own tweened endpoint and the current value
            // of the other endpoint. Because of this, the two parallel tweens never overwrite each
            // other's progress.
            DOTween.To(
                    () => CurrentScale.From,
                    x => {
                        float xOut = GetFixedScale(x);
                        CurrentScale = new FloatRange(xOut, CurrentScale.To);
                        OnChanged?.Invoke();
                    },
                    _targetScale.From,
                    0.25f);

            DOTween.To(
                    () => CurrentScale.To,
                    x => {
                        float xOut = GetFixedScale(x);
                        CurrentScale = new FloatRange(CurrentScale.From, xOut);
                        OnChanged?.Invoke();
                    },
                    _targetScale.To,
                    0.25f);
        }

        /// <summary>
        /// Values above 10 are rounded up to a whole number, for example 12.3 becomes 13. Values of
        /// 10 or less, such as 9.7, pass through unchanged.
        /// </summary>
        private float GetFixedScale(float value) {
            return !(value > 10) ? value : UnityEngine.Mathf.CeilToInt(value);
        }
    }
}
