// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll position 0..1 with a handle of a given size; setting value raises onValueChanged.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Scrollbar : Selectable
    {
        /// <summary>Direction the value grows in.</summary>
        public enum Direction
        {
            /// <summary>Left to right.</summary>
            LeftToRight,
            /// <summary>Right to left.</summary>
            RightToLeft,
            /// <summary>Bottom to top.</summary>
            BottomToTop,
            /// <summary>Top to bottom.</summary>
            TopToBottom
        }

        /// <summary>The value-changed event.</summary>
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// Only UpdateVisuals reads the handle. In this stub, dragging the handle or pressing the
        /// bar never changes value, unlike Unity, where either one moves the scrollbar and raises
        /// onValueChanged.
        /// </summary>
        [SerializeField]
        private RectTransform m_HandleRect;

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;

        [Range(0f, 1f)]
        [SerializeField]
        private float m_Value;

        [Range(0f, 1f)]
        [SerializeField]
        private float m_Size = 0.2f;

        [SerializeField]
        private int m_NumberOfSteps;

        [SerializeField]
        private ScrollEvent m_OnValueChanged = new ScrollEvent();

        /// <summary>The handle.</summary>
        public RectTransform handleRect
        {
            get => m_HandleRect;
            set
            {
                m_HandleRect = value;
                UpdateVisuals();
            }
        }

        /// <summary>Direction.</summary>
        public Direction direction
        {
            get => m_Direction;
            set
            {
                m_Direction = value;
                UpdateVisuals();
            }
        }

        /// <summary>Scroll position 0..1; setting it raises onValueChanged.</summary>
        public float value
        {
            get
            {
                float val = m_Value;
                if (m_NumberOfSteps > 1)
                {
                    val = Mathf.Round(val * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }

                return val;
            }
            set => Set(value);
        }

        /// <summary>Sets the value without raising onValueChanged.</summary>
        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        /// <summary>Handle size 0..1.</summary>
        public float size
        {
            get => m_Size;
            set
            {
                m_Size = Mathf.Clamp01(value);
                UpdateVisuals();
            }
        }

        /// <summary>Number of steps (0 for continuous).</summary>
        public int numberOfSteps
        {
            get => m_NumberOfSteps;
            set
            {
                m_NumberOfSteps = value;
                Set(m_Value);
                UpdateVisuals();
            }
        }

        /// <summary>Raised when the value changes.</summary>
        public ScrollEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        private void Set(float input, bool sendCallback = true)
        {
            float currentValue = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (currentValue == value)
            {
                return;
            }

            UpdateVisuals();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(value);
            }
        }

        private int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;

        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private void UpdateVisuals()
        {
            if (m_HandleRect == null)
            {
                return;
            }

            Vector2 anchorMin = Vector2.zero;
            Vector2 anchorMax = Vector2.one;
            float movement = Mathf.Clamp01(value) * (1 - size);
            if (reverseValue)
            {
                anchorMin[axis] = 1 - movement - size;
                anchorMax[axis] = 1 - movement;
            }
            else
            {
                anchorMin[axis] = movement;
                anchorMax[axis] = movement + size;
            }

            m_HandleRect.anchorMin = anchorMin;
            m_HandleRect.anchorMax = anchorMax;
        }
    }
}
