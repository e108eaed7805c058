// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Sizes its RectTransform to its own minimum or preferred layout size.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>Size used on an axis.</summary>
        public enum FitMode
        {
            /// <summary>Left alone.</summary>
            Unconstrained,
            /// <summary>Minimum size.</summary>
            MinSize,
            /// <summary>Preferred size.</summary>
            PreferredSize
        }

        [SerializeField]
        protected FitMode m_HorizontalFit = FitMode.Unconstrained;

        [SerializeField]
        protected FitMode m_VerticalFit = FitMode.Unconstrained;

        private RectTransform m_Rect;

        /// <summary>Horizontal fit.</summary>
        public FitMode horizontalFit
        {
            get => m_HorizontalFit;
            set
            {
                if (m_HorizontalFit == value)
                {
                    return;
                }

                m_HorizontalFit = value;
                SetDirty();
            }
        }

        /// <summary>Vertical fit.</summary>
        public FitMode verticalFit
        {
            get => m_VerticalFit;
            set
            {
                if (m_VerticalFit == value)
                {
                    return;
                }

                m_VerticalFit = value;
                SetDirty();
            }
        }

        private RectTransform rectTransform => m_Rect != null ? m_Rect : (m_Rect = GetComponent<RectTransform>());

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <inheritdoc />
        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = axis == 0 ? horizontalFit : verticalFit;
            if (fitting == FitMode.Unconstrained)
            {
                return;
            }

            float size = fitting == FitMode.MinSize
                ? LayoutUtility.GetMinSize(rectTransform, axis)
                : LayoutUtility.GetPreferredSize(rectTransform, axis);
            // Unity's ContentSizeFitter registers the sizeDelta axis it sets as driven through a
            // DrivenRectTransformTracker; this stub registers nothing, so the size it writes is
            // not marked as controlled by the fitter.
            rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        /// <summary>Sizes the width.</summary>
        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        /// <summary>Sizes the height.</summary>
        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        /// <summary>Marks the layout for rebuild.</summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    /// <summary>
    /// Keeps its RectTransform at an aspect ratio, by width, by height, or fitted in the parent.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>How the ratio is kept.</summary>
        public enum AspectMode
        {
            /// <summary>Not kept.</summary>
            None,
            /// <summary>Height follows the width.</summary>
            WidthControlsHeight,
            /// <summary>Width follows the height.</summary>
            HeightControlsWidth,
            /// <summary>As large as fits in the parent.</summary>
            FitInParent,
            /// <summary>As small as covers the parent.</summary>
            EnvelopeParent
        }

        [SerializeField]
        private AspectMode m_AspectMode = AspectMode.None;

        [SerializeField]
        private float m_AspectRatio = 1;

        private RectTransform m_Rect;
        private bool m_DelayedSetDirty;

        /// <summary>Mode.</summary>
        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set
            {
                if (m_AspectMode == value)
                {
                    return;
                }

                m_AspectMode = value;
                SetDirty();
            }
        }

        /// <summary>Width divided by height.</summary>
        public float aspectRatio
        {
            get => m_AspectRatio;
            set
            {
                if (m_AspectRatio == value)
                {
                    return;
                }

                m_AspectRatio = value;
                SetDirty();
            }
        }

        private RectTransform rectTransform => m_Rect != null ? m_Rect : (m_Rect = GetComponent<RectTransform>());

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            SetDirty();
        }

        /// <summary>Applies a ratio change asked for during a layout pass.</summary>
        protected virtual void Update()
        {
            if (m_DelayedSetDirty)
            {
                m_DelayedSetDirty = false;
                SetDirty();
            }
        }

        /// <inheritdoc />
        protected override void OnRectTransformDimensionsChange()
        {
            UpdateRect();
        }

        /// <inheritdoc />
        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            UpdateRect();
        }

        private void UpdateRect()
        {
            // A ratio of zero or less leaves the rect untouched in this stub, while Unity's
            // UpdateRect makes no such check on the ratio.
            if (!IsActive() || m_AspectRatio <= 0)
            {
                return;
            }

            switch (m_AspectMode)
            {
                case AspectMode.HeightControlsWidth:
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.height * m_AspectRatio);
                    break;
                case AspectMode.WidthControlsHeight:
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.width / m_AspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rectTransform.parent as RectTransform;
                    if (parent == null)
                    {
                        break;
                    }

                    rectTransform.anchorMin = Vector2.zero;
                    rectTransform.anchorMax = Vector2.one;
                    rectTransform.anchoredPosition = Vector2.zero;
                    Vector2 sizeDelta = Vector2.zero;
                    Vector2 parentSize = parent.rect.size;
                    if ((parentSize.y * m_AspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent))
                    {
                        sizeDelta.y = parentSize.x / m_AspectRatio - parentSize.y;
                    }
                    else
                    {
                        sizeDelta.x = parentSize.y * m_AspectRatio - parentSize.x;
                    }

                    rectTransform.sizeDelta = sizeDelta;
                    break;
            }
        }

        /// <inheritdoc />
        public virtual void SetLayoutHorizontal() { }

        /// <inheritdoc />
        public virtual void SetLayoutVertical() { }

        /// <summary>Applies the ratio now (or next frame during a layout pass).</summary>
        protected void SetDirty()
        {
            if (LayoutRebuilder.isRebuilding)
            {
                m_DelayedSetDirty = true;
                return;
            }

            UpdateRect();
        }
    }

    /// <summary>
    /// Overrides the layout sizes of its object, or takes it out of the layout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1;
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;
        [SerializeField] private float m_FlexibleWidth = -1;
        [SerializeField] private float m_FlexibleHeight = -1;
        [SerializeField] private int m_LayoutPriority = 1;

        /// <summary>Whether the layout groups skip the object.</summary>
        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => Set(ref m_IgnoreLayout, value); }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputHorizontal() { }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputVertical() { }

        /// <summary>Minimum width (negative: unset).</summary>
        public virtual float minWidth { get => m_MinWidth; set => Set(ref m_MinWidth, value); }

        /// <summary>Minimum height (negative: unset).</summary>
        public virtual float minHeight { get => m_MinHeight; set => Set(ref m_MinHeight, value); }

        /// <summary>Preferred width (negative: unset).</summary>
        public virtual float preferredWidth { get => m_PreferredWidth; set => Set(ref m_PreferredWidth, value); }

        /// <summary>Preferred height (negative: unset).</summary>
        public virtual float preferredHeight { get => m_PreferredHeight; set => Set(ref m_PreferredHeight, value); }

        /// <summary>Flexible width (negative: unset).</summary>
        public virtual float flexibleWidth { get => m_FlexibleWidth; set => Set(ref m_FlexibleWidth, value); }

        /// <summary>Flexible height (negative: unset).</summary>
        public virtual float flexibleHeight { get => m_FlexibleHeight; set => Set(ref m_FlexibleHeight, value); }

        /// <summary>Priority over the other layout elements of the object.</summary>
        public virtual int layoutPriority { get => m_LayoutPriority; set => Set(ref m_LayoutPriority, value); }

        private void Set<T>(ref T field, T value)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            SetDirty();
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <inheritdoc />
        protected override void OnTransformParentChanged()
        {
            SetDirty();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        /// <summary>Marks the layout for rebuild.</summary>
        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }
    }
}
