/*
 * Fades a UI element in and out through a CanvasGroup's alpha with DOTween, and can deactivate its
 * GameObject when hidden. SetVisible sets QueuedVisible to the target, restarts the fade and
 * updates raycasting at once. When HiddenAlpha is zero or below, showing activates the object
 * first and hiding deactivates it when the fade completes. The Immediate methods go through
 * SetActive, which jumps the alpha, updates raycasting and WIsVisible and calls OnShow or OnHide.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    [RequireComponent(typeof(CanvasGroup))]
    public class FadeableElement : MonoBehaviour
    {
        private CanvasGroup _canvasGroup = default!;
        public const float DefaultTransitionTime = 0.2f;
        
        public float TransitionOn { get; set; } = DefaultTransitionTime;
        public float TransitionOff { get; set; } = DefaultTransitionTime;
        public virtual float VisibleAlpha { get; set; } = 1;
        
        public Action? OnShow = null;
        public Action? OnHide = null;
        
        public readonly BoolWatchable WIsVisible = new BoolWatchable();

        private CanvasGroup CanvasGroup => _canvasGroup
            ?? (_canvasGroup = gameObject.EnsureComponent<CanvasGroup>());

        public virtual float HiddenAlpha { get; set; }
        /// <summary>
        /// Holds the visibility most recently asked for; it is set as soon as a fade starts, while
        /// the alpha may still be changing.
        /// </summary>
        public bool QueuedVisible { get; private set; }

        /// <summary>
        /// This is also true mid-fade: with HiddenAlpha 0, a fade-out at alpha 0.3 still counts as
        /// visible.
        /// </summary>
        public bool IsVisible => isActiveAndEnabled && CanvasGroup.alpha > HiddenAlpha;

        public bool KeepActiveWhenInvisible { get; set; }
        /// <summary>
        /// Only a hidden alpha of zero or less deactivates the GameObject; a half-transparent
        /// hidden state stays active.
        /// </summary>
        private bool DisableWhenInvisible => HiddenAlpha <= 0;

        [SerializeField] private RaycastSetting _raycastSettings;

        public RaycastSetting RaycastSettings
        {
            get => _raycastSettings;
            set
            {
                _raycastSettings = value;
                SetRaycast();
            }
        }

        private Tween? _fadeTween;

        [UsedImplicitly]
        private void Start()
        {
            // Enables interaction whatever RaycastSettings says; the setting applies again at the
            // next visibility change.
            CanvasGroup.enabled = true;
            CanvasGroup.interactable = true;
        }


        #region Public Visibility 

        public enum RaycastSetting
        {
            MatchVisibility,
            AlwaysOn,
            AlwaysOff,
            /// <summary>
            /// The element itself always takes raycasts (so a click on it still reaches the input
            /// handling), but its children are not interactable.
            /// </summary>
            OnlyRaycastIfRootElement
        }

        public void ToggleVisible()
        {
            SetVisible(!QueuedVisible);
        }

        public void Show()
        {
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        public void SetVisible(bool isVisible)
        {
            SetVisible(isVisible, null);
        }


        public void SetVisible(bool isVisible, Action? onFinished)
        {
            QueuedVisible = isVisible;
            // Killing the previous fade also drops its OnComplete, so a hide interrupted by a show
            // does not deactivate the object later.
            _fadeTween?.Kill();
            _fadeTween = CanvasGroup.DOFade(isVisible ? VisibleAlpha : HiddenAlpha,
                isVisible ? TransitionOn : TransitionOff);

            SetRaycast();

            if (isVisible && DisableWhenInvisible)
            {
                // SetActive would jump the alpha to VisibleAlpha, so the current alpha is put back
                // and the fade runs on from it.
                var startAlpha = CanvasGroup.alpha;
                SetActive(true);
                CanvasGroup.alpha = startAlpha;
            }

            // When HiddenAlpha is above zero and no callback is given, nothing is attached on
            // completion, so WIsVisible, OnShow and OnHide change only through the Immediate
            // methods.
            if (onFinished != null || DisableWhenInvisible)
                _fadeTween.OnComplete(() =>
                {
                    if (!isVisible && DisableWhenInvisible)
                        SetActive(false);

                    onFinished?.Invoke();
                });
        }

        public static void SetMultipleVisible(FadeableElement[] faders, bool visible, bool tween = true)
        {
            foreach (var fader in faders)
            {
                if (tween)
                    fader.SetVisible(visible);
                else
                    fader.SetActiveImmediate(visible);
            }
        }

        private void SetRaycast()
        {
            bool GetRaycast()
            {
                // MatchVisibility follows the queued state, so raycasts stop as soon as a hide
                // starts rather than when it ends; values outside the enum throw.
                return _raycastSettings switch
                {
                    RaycastSetting.MatchVisibility => QueuedVisible,
                    RaycastSetting.AlwaysOn => true,
                    RaycastSetting.AlwaysOff => false,
                    RaycastSetting.OnlyRaycastIfRootElement => true,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }

            var raycast = GetRaycast();
            CanvasGroup.blocksRaycasts = raycast;
            // OnlyRaycastIfRootElement blocks raycasts but leaves the group, and so its children,
            // non-interactable.
            CanvasGroup.interactable = raycast && _raycastSettings != RaycastSetting.OnlyRaycastIfRootElement;
            CanvasGroup.enabled = true;
        }

        #endregion

        #region Direct Visibility

        public void SetActiveImmediate(bool visible)
        {
            SetActive(visible);
        }

        public void HideImmediate()
        {
            SetActive(false);
        }

        public void ShowImmediate()
        {
            SetActive(true);
        }

        #endregion

        private void SetActive(bool active)
        {
            QueuedVisible = active;

            // KeepActiveWhenInvisible takes precedence and keeps the object active even when
            // HiddenAlpha is zero.
            if (KeepActiveWhenInvisible)
                gameObject.SetActive(true);
            else if (DisableWhenInvisible)
                gameObject.SetActive(active);

            CanvasGroup.alpha = active ? VisibleAlpha : HiddenAlpha;

            SetRaycast();
            WIsVisible.Value = active;
            if (!active) OnHide?.Invoke();
            else OnShow?.Invoke();
        }
    }
}
