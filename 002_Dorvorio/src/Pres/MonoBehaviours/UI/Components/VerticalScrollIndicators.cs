/*
 * Shows fade elements at the top and bottom of a vertical ScrollRect when more content lies above
 * or below. When the content fits, it hides both fades and disables scrolling. Size changes of
 * this rect or its content, scroll movement and enabling all call DirtyIndicators. DirtyIndicators
 * schedules RefreshIndicators for the next frame through InputHandler, keyed by this object's
 * instance ID. When MaxDynamicSize is positive, the refresh also sets this rect's height to the
 * content height, capped at that maximum.
 */
using DG.Tweening;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class VerticalScrollIndicators : MonoBehaviour
    {
        private RectTransform _rectTr;
        private UnityEngine.UI.ScrollRect _scrollRect;
        private RectTransform _content;

        [SerializeField] private FadeableElement _top;
        [SerializeField] private FadeableElement _bottom;
        [SerializeField] private BackgroundColorType _backgroundColor;

        /// <summary>
        /// Zero or negative, as the default -1, turns dynamic height off.
        /// </summary>
        public float MaxDynamicSize = -1;

        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public UnityEngine.UI.ScrollRect ScrollRect => _scrollRect ?? (_scrollRect = GetComponent<UnityEngine.UI.ScrollRect>());
        public RectTransform Content => _content ?? (_content = ScrollRect.content);
        private bool UseDynamicScaling => MaxDynamicSize > 0;

        [UsedImplicitly]
        private void Start()
        {
            RectTr.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = DirtyIndicators;
            Content.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = DirtyIndicators;

            ScrollRect.onValueChanged.AddListener(_ => DirtyIndicators());

            DirtyIndicators();
        }

        /// <summary>
        /// With None, the fades keep their own colors; otherwise both take the style's background
        /// color and stop catching raycasts. Each fade needs an Image component.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (_backgroundColor == BackgroundColorType.None)
            {
                return;
            }

            Color backgroundColor = style.GetBackgroundColor(_backgroundColor);
            foreach (FadeableElement element in new[] { _top, _bottom })
            {
                UnityEngine.UI.Graphic graphic = element.GetComponent<UnityEngine.UI.Image>();
                graphic.raycastTarget = false;
                graphic.color = backgroundColor;
            }
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            DirtyIndicators();
        }

        private void DirtyIndicators()
        {
            InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(), RefreshIndicators);
        }

        /// <summary>
        /// Content no taller than the view turns scrolling off and hides both fades. Otherwise a
        /// normalized position of 1 is the top: at 0.5 both fades show, and at 1.0 only the bottom
        /// one shows.
        /// </summary>
        private void RefreshIndicators()
        {
            float rectTrHeight = RectTr.Height();
            float contentHeight = Content.Height();
            
            bool indicatorsAreUnneeded = rectTrHeight >= contentHeight;
            ScrollRect.vertical = !indicatorsAreUnneeded;
            ScrollRect.enabled = !indicatorsAreUnneeded;
            
            if (indicatorsAreUnneeded)
            {
                _top.SetVisible(false);
                _bottom.SetVisible(false);
            }
            else
            {
                bool bot = ScrollRect.verticalNormalizedPosition > 0.01f;
                bool top = ScrollRect.verticalNormalizedPosition < 0.99f;
                
                _top.SetVisible(top);
                _bottom.SetVisible(bot);
            }

            if (UseDynamicScaling)
            {
                // For example, with MaxDynamicSize 300, content 120 high gives a height of 120 and
                // content 500 high gives 300.
                RectTr.SetDeltaHeight(Mathf.Min(MaxDynamicSize, contentHeight));
            }
        }
    }
}
