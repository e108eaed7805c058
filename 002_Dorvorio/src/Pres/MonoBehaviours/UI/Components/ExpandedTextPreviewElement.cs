/*
 * Shows a preview that widens out from its element while hovered. Awake centres the preview
 * horizontally, stretches it vertically over its parent, sizes its width to its content and keeps
 * it out of layout. It also wraps the preview in a fader that never takes raycasts, and from then
 * on hover changes call SetPreviewActive. The preview opens only when both ExpandOnHoverActive and
 * the subclass's CanExpand allow it.
 */
using DG.Tweening;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public abstract class ExpandedTextPreviewElement : HoverHandler
    {
        protected abstract RectTransform PreviewOuter { get; }
        public bool ExpandOnHoverActive { get; set; } = true;
        protected abstract bool CanExpand { get; }

        private FadeableElement _previewFader = default!;

        [UsedImplicitly]
        private void Awake()
        {
            PreviewOuter.pivot = new Vector2(0.5f, 0.5f);
            PreviewOuter.SetAnchors(new Vector2(0.5f, 0), new Vector2(0.5f, 1f));
            PreviewOuter.ResetOffset();

            PreviewOuter.EnsureComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            PreviewOuter.EnsureComponent<LayoutElement>().ignoreLayout = true;

            _previewFader = PreviewOuter.EnsureComponent<FadeableElement>();
            _previewFader.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOff;

            // Hover changes use the one-argument overload, so they always animate.
            IsHovered.OnChanged = SetPreviewActive;
            SetPreviewActive(false, false);
        }

        public void SetPreviewActive(bool viewPreview)
        {
            SetPreviewActive(viewPreview, true);
        }

        public void SetPreviewActive(bool viewPreview, bool tween)
        {
            if (!ExpandOnHoverActive) viewPreview = false;
            if (!CanExpand) viewPreview = false;

            var duration = tween ? 0.2f : 0;
            var startScale = 0.5f;

            // Moving the preview to the last sibling makes it draw over the other children.
            PreviewOuter.SetAsLastSibling();

            if (tween)
            {
                _previewFader?.SetVisible(viewPreview);
                // Opening starts at half width and scales to full over 0.2 seconds while fading
                // in; closing starts at full width and shrinks to half while fading out.
                PreviewOuter.localScale = new Vector3(viewPreview ? startScale : 1, 1, 1);
                PreviewOuter.DOScaleX(viewPreview ? 1 : startScale, duration);
            }
            else
            {
                _previewFader?.SetActiveImmediate(viewPreview);
                PreviewOuter.localScale = new Vector3(viewPreview ? 1 : startScale, 1, 1);
            }
        }
    }
}
