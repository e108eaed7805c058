// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Scrolls its content inside its viewport. The normalized positions are worked out from the
    /// content's bounds against the viewport; setting one moves the content; the wheel scrolls;
    /// onValueChanged is raised in LateUpdate when the content has moved, as in Unity.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ILayoutElement, ILayoutGroup
    {
        /// <summary>What happens at the edges.</summary>
        public enum MovementType
        {
            /// <summary>No limit.</summary>
            Unrestricted,
            /// <summary>Springs back.</summary>
            Elastic,
            /// <summary>Stops at the edges.</summary>
            Clamped
        }

        /// <summary>When scrollbars show.</summary>
        public enum ScrollbarVisibility
        {
            /// <summary>Always.</summary>
            Permanent,
            /// <summary>Only when the content is larger.</summary>
            AutoHide,
            /// <summary>Only when needed, and the viewport grows when hidden.</summary>
            AutoHideAndExpandViewport
        }

        /// <summary>The value-changed event.</summary>
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        /// <summary>
        /// The elasticity, inertia and decelerationRate values are stored and returned but never
        /// read in this stub. Content therefore never glides on after a drag and never springs
        /// back, unlike Unity, whose LateUpdate applies all three.
        /// </summary>
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1.0f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollbarVisibility m_HorizontalScrollbarVisibility;
        [SerializeField] private ScrollbarVisibility m_VerticalScrollbarVisibility;
        /// <summary>
        /// Both spacing values and the AutoHideAndExpandViewport mode have no effect here, because
        /// the layout methods at the end of this class are empty. In Unity, SetLayoutHorizontal and
        /// SetLayoutVertical resize the viewport and place the scrollbars.
        /// </summary>
        [SerializeField] private float m_HorizontalScrollbarSpacing;
        [SerializeField] private float m_VerticalScrollbarSpacing;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        /// <summary>
        /// In this stub the velocity is only ever zeroed or set through the velocity property, and
        /// nothing reads it to move the content. Unity measures it from the drag and moves the
        /// content by it each frame.
        /// </summary>
        private Vector2 m_Velocity;
        private bool m_Dragging;
        private Vector2 m_PointerStartLocalCursor;
        private Vector2 m_ContentStartPosition;
        private Vector2 m_PrevPosition;
        private bool m_HasPrev;
        private Bounds m_ContentBounds;
        private Bounds m_ViewBounds;
        private RectTransform m_Rect;

        /// <summary>The scrolled content.</summary>
        public RectTransform content { get => m_Content; set => m_Content = value; }

        /// <summary>Whether it scrolls horizontally.</summary>
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }

        /// <summary>Whether it scrolls vertically.</summary>
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }

        /// <summary>Behaviour at the edges.</summary>
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }

        /// <summary>Spring strength of the elastic mode.</summary>
        public float elasticity { get => m_Elasticity; set => m_Elasticity = value; }

        /// <summary>Whether the content keeps moving after a drag.</summary>
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }

        /// <summary>Slowing of the inertia.</summary>
        public float decelerationRate { get => m_DecelerationRate; set => m_DecelerationRate = value; }

        /// <summary>Wheel sensitivity.</summary>
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }

        /// <summary>The visible area (the ScrollRect itself when none).</summary>
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }

        /// <summary>Horizontal scrollbar.</summary>
        public Scrollbar horizontalScrollbar
        {
            get => m_HorizontalScrollbar;
            set
            {
                if (m_HorizontalScrollbar)
                {
                    m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                }

                m_HorizontalScrollbar = value;
                if (m_Horizontal && m_HorizontalScrollbar)
                {
                    m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
                }
            }
        }

        /// <summary>Vertical scrollbar.</summary>
        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set
            {
                if (m_VerticalScrollbar)
                {
                    m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                }

                m_VerticalScrollbar = value;
                if (m_Vertical && m_VerticalScrollbar)
                {
                    m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
                }
            }
        }

        /// <summary>When the horizontal scrollbar shows.</summary>
        public ScrollbarVisibility horizontalScrollbarVisibility { get => m_HorizontalScrollbarVisibility; set => m_HorizontalScrollbarVisibility = value; }

        /// <summary>When the vertical scrollbar shows.</summary>
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }

        /// <summary>Space between the horizontal scrollbar and the viewport.</summary>
        public float horizontalScrollbarSpacing { get => m_HorizontalScrollbarSpacing; set => m_HorizontalScrollbarSpacing = value; }

        /// <summary>Space between the vertical scrollbar and the viewport.</summary>
        public float verticalScrollbarSpacing { get => m_VerticalScrollbarSpacing; set => m_VerticalScrollbarSpacing = value; }

        /// <summary>Raised when the content has moved.</summary>
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Speed of the content.</summary>
        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        private RectTransform rectTransform => m_Rect != null ? m_Rect : (m_Rect = GetComponent<RectTransform>());

        /// <summary>The viewport, or the ScrollRect's own rect.</summary>
        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : rectTransform;

        /// <summary>Scroll position: (0,0) bottom left, (1,1) top right.</summary>
        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        /// <summary>Horizontal scroll position: 0 left, 1 right.</summary>
        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        /// <summary>Vertical scroll position: 0 bottom, 1 top.</summary>
        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        private void SetHorizontalNormalizedPosition(float value) => SetNormalizedPosition(value, 0);

        private void SetVerticalNormalizedPosition(float value) => SetNormalizedPosition(value, 1);

        /// <summary>Stops the content's movement.</summary>
        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = m_ContentBounds.size[axis];
            float viewSize = m_ViewBounds.size[axis];
            if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize))
            {
                return (m_ViewBounds.min[axis] > m_ContentBounds.min[axis]) ? 1 : 0;
            }

            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / (contentSize - viewSize);
        }

        /// <summary>Moves the content so the position on the axis is value (0..1).</summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }

            // Unlike Unity, this does not force a pending layout rebuild before reading the
            // bounds. Content that a layout group resizes later in the frame is measured at its
            // earlier size.
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentBoundsMinPosition = m_ViewBounds.min[axis] - value * hiddenLength;
            float newAnchoredPosition = m_Content.anchoredPosition[axis] + contentBoundsMinPosition - m_ContentBounds.min[axis];
            Vector2 anchoredPosition = m_Content.anchoredPosition;
            if (Mathf.Abs(anchoredPosition[axis] - newAnchoredPosition) > 0.01f)
            {
                anchoredPosition[axis] = newAnchoredPosition;
                m_Content.anchoredPosition = anchoredPosition;
                m_Velocity[axis] = 0;
                UpdateBounds();
            }
        }

        /// <summary>Moves the content by the wheel delta.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null)
            {
                return;
            }

            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (vertical && !horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    delta.y = delta.x;
                }

                delta.x = 0;
            }

            if (horizontal && !vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
                {
                    delta.x = delta.y;
                }

                delta.y = 0;
            }

            Vector2 position = m_Content.anchoredPosition;
            position += delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped)
            {
                position += CalculateOffset(position - m_Content.anchoredPosition);
            }

            SetContentAnchoredPosition(position);
            UpdateBounds();
        }

        /// <summary>Stops the movement before a drag.</summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            m_Velocity = Vector2.zero;
        }

        /// <summary>Starts dragging the content.</summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }

            UpdateBounds();
            // The start point is kept in screen pixels, not in viewport-local coordinates as in
            // Unity. So the content moves one unit per screen pixel whatever the canvas scale or
            // rotation.
            m_PointerStartLocalCursor = eventData.position;
            m_ContentStartPosition = m_Content.anchoredPosition;
            m_Dragging = true;
        }

        /// <summary>Ends the drag.</summary>
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            m_Dragging = false;
        }

        /// <summary>Drags the content with the pointer.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }

            UpdateBounds();
            var pointerDelta = eventData.position - m_PointerStartLocalCursor;
            Vector2 position = m_ContentStartPosition + pointerDelta;
            // The edge offset is added in Elastic mode as well as Clamped, so while dragging,
            // Elastic stops hard at the edges. Unity instead lets elastic content overshoot with
            // growing resistance.
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            SetContentAnchoredPosition(position);
        }

        /// <summary>Sets the content position on the scrolling axes.</summary>
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal)
            {
                position.x = m_Content.anchoredPosition.x;
            }

            if (!m_Vertical)
            {
                position.y = m_Content.anchoredPosition.y;
            }

            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        /// <summary>Raises onValueChanged and moves the scrollbars when the content has moved.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }

            UpdateBounds();
            Vector2 position = m_Content.anchoredPosition;
            if (!m_HasPrev)
            {
                m_PrevPosition = position;
                m_HasPrev = true;
                UpdateScrollbars();
                return;
            }

            // Only a change of the content's anchored position raises the event here. A resized
            // content or viewport raises nothing, and the first call only records the position.
            // Unity also compares the content and view bounds from the previous frame.
            if (position != m_PrevPosition)
            {
                m_PrevPosition = position;
                UpdateScrollbars();
                m_OnValueChanged.Invoke(normalizedPosition);
            }
        }

        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar)
            {
                m_HorizontalScrollbar.size = m_ContentBounds.size.x > 0 ? Mathf.Clamp01(m_ViewBounds.size.x / m_ContentBounds.size.x) : 1;
                m_HorizontalScrollbar.SetValueWithoutNotify(horizontalNormalizedPosition);
            }

            if (m_VerticalScrollbar)
            {
                m_VerticalScrollbar.size = m_ContentBounds.size.y > 0 ? Mathf.Clamp01(m_ViewBounds.size.y / m_ContentBounds.size.y) : 1;
                m_VerticalScrollbar.SetValueWithoutNotify(verticalNormalizedPosition);
            }

            SetScrollbarActive(m_HorizontalScrollbar, m_HorizontalScrollbarVisibility, 0);
            SetScrollbarActive(m_VerticalScrollbar, m_VerticalScrollbarVisibility, 1);
        }

        private void SetScrollbarActive(Scrollbar bar, ScrollbarVisibility visibility, int axis)
        {
            // A Permanent bar is left as it is in this stub. Unity hides a Permanent bar whose
            // axis is switched off and shows it again when the axis is on.
            if (!bar || visibility == ScrollbarVisibility.Permanent)
            {
                return;
            }

            bool needed = m_ContentBounds.size[axis] > m_ViewBounds.size[axis] + 0.01f;
            if (bar.gameObject.activeSelf != needed)
            {
                bar.gameObject.SetActive(needed);
            }
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Horizontal && m_HorizontalScrollbar)
            {
                m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }

            if (m_Vertical && m_VerticalScrollbar)
            {
                m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar)
            {
                m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            }

            if (m_VerticalScrollbar)
            {
                m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }

            m_Dragging = false;
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        /// <summary>Recomputes the bounds of the content and the viewport in viewport space.</summary>
        protected void UpdateBounds()
        {
            var view = viewRect;
            var viewLocal = view.rect;
            m_ViewBounds = new Bounds(viewLocal.center, viewLocal.size);
            if (m_Content == null)
            {
                m_ContentBounds = new Bounds();
                return;
            }

            var r = m_Content.rect;
            var corners = new[]
            {
                new Vector3(r.xMin, r.yMin, 0f), new Vector3(r.xMin, r.yMax, 0f),
                new Vector3(r.xMax, r.yMax, 0f), new Vector3(r.xMax, r.yMin, 0f)
            };
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                var v = view.InverseTransformPoint(m_Content.TransformPoint(corner));
                min = Vector3.Min(v, min);
                max = Vector3.Max(v, max);
            }

            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);

            Vector3 contentSize = bounds.size;
            Vector3 contentPos = bounds.center;
            var contentPivot = m_Content.pivot;
            Vector3 excess = m_ViewBounds.size - contentSize;
            if (excess.x > 0)
            {
                contentPos.x -= excess.x * (contentPivot.x - 0.5f);
                contentSize.x = m_ViewBounds.size.x;
            }

            if (excess.y > 0)
            {
                contentPos.y -= excess.y * (contentPivot.y - 0.5f);
                contentSize.y = m_ViewBounds.size.y;
            }

            m_ContentBounds = new Bounds(contentPos, contentSize);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
            {
                return offset;
            }

            Vector2 min = m_ContentBounds.min;
            Vector2 max = m_ContentBounds.max;
            if (m_Horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                float maxOffset = m_ViewBounds.max.x - max.x;
                float minOffset = m_ViewBounds.min.x - min.x;
                if (minOffset < -0.001f)
                {
                    offset.x = minOffset;
                }
                else if (maxOffset > 0.001f)
                {
                    offset.x = maxOffset;
                }
            }

            if (m_Vertical)
            {
                min.y += delta.y;
                max.y += delta.y;
                float maxOffset = m_ViewBounds.max.y - max.y;
                float minOffset = m_ViewBounds.min.y - min.y;
                if (maxOffset > 0.001f)
                {
                    offset.y = maxOffset;
                }
                else if (minOffset < -0.001f)
                {
                    offset.y = minOffset;
                }
            }

            return offset;
        }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputHorizontal() { }

        /// <inheritdoc />
        public virtual void CalculateLayoutInputVertical() { }

        /// <inheritdoc />
        public virtual float minWidth => -1;

        /// <inheritdoc />
        public virtual float preferredWidth => -1;

        /// <inheritdoc />
        public virtual float flexibleWidth => -1;

        /// <inheritdoc />
        public virtual float minHeight => -1;

        /// <inheritdoc />
        public virtual float preferredHeight => -1;

        /// <inheritdoc />
        public virtual float flexibleHeight => -1;

        /// <inheritdoc />
        public virtual int layoutPriority => -1;

        /// <inheritdoc />
        public virtual void SetLayoutHorizontal() { }

        /// <inheritdoc />
        public virtual void SetLayoutVertical() { }
    }
}
