/*
 * Animates its RectTransform's sizeDelta with DOTween between a hidden size of (HiddenWidth, 0)
 * and an expanded size of (ExpandedWidth, GetExpandedHeight()). The object is activated before a
 * show and deactivated after a hide. Each tween step and each immediate change raise
 * OnSizeUpdated, and Start adds a handler there that marks the layout for rebuild. QueuedExpanded
 * holds the last requested state, set before the animation ends.
 */
using System;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// Attach to a Layout element with Vertical ContentSizeFitter in
    /// <see cref="ContentSizeFitter.FitMode.MinSize"/> or <see cref="LayoutGroup"/>.
    /// Can tween heigh of this element using <see cref="SetExpanded"/>.
    /// </summary>
    public class TweenHeightElement : MonoBehaviour
    {
        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        /// <summary>
        /// GetExpandedHeight uses the smaller of this and MaxExpandedHeight; for example, 300 and
        /// 200 give 200.
        /// </summary>
        public float ExpandedHeight = 200;
        public float MaxExpandedHeight = 200;
        public float HiddenWidth;
        public float ExpandedWidth;

        private Tween _tween;
        public Action OnSizeUpdated;
        public bool QueuedExpanded { get; private set; }

        public float TransitionShow { get; set; } = 0.2f;
        public float TransitionHide { get; set; } = 0.2f;

        public void ToggleVisible() => SetExpanded(!QueuedExpanded);

        public void Show() => SetExpanded(true);
        public void Hide() => SetExpanded(false);

        [UsedImplicitly]
        private void Start()
        {
            OnSizeUpdated += () => LayoutRebuilder.MarkLayoutForRebuild(RectTr);
        }

        public void SetExpanded(bool expanded, bool tween = true, Action onComplete = null)
        {
            // The immediate path also kills any running tween first, so a tween in progress
            // cannot override this result.
            if (!tween)
            {
                _tween?.Kill();
                SetExpandedImmediate(expanded);
                return;
            }

            QueuedExpanded = expanded;
            if (expanded)
                gameObject.SetActive(true);

            // DOTween's Kill does not run the killed tween's OnComplete by default, so a hide
            // interrupted by a show never deactivates the object.
            _tween?.Kill();
            _tween = RectTr.DOSizeDelta(GetExpandTargetSize(expanded), expanded ? TransitionShow : TransitionHide)
                .OnUpdate(() => OnSizeUpdated?.Invoke())
                .OnComplete(() =>
                {
                    if (!expanded)
                        gameObject.SetActive(false);

                    onComplete?.Invoke();
                });
        }

        public void SetExpandedImmediate(bool expanded)
        {
            QueuedExpanded = expanded;
            RectTr.sizeDelta = GetExpandTargetSize(expanded);
            // Unlike the tweened path, the object is switched on or off right away.
            gameObject.SetActive(expanded);
            OnSizeUpdated?.Invoke();
        }

        public float GetExpandedHeight() => Mathf.Min(MaxExpandedHeight, ExpandedHeight);

        private Vector2 GetExpandTargetSize(bool expanded) => expanded
            ? new Vector2(ExpandedWidth, GetExpandedHeight())
            : new Vector2(HiddenWidth, 0);
    }
}
