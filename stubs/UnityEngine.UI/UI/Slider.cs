// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A value between minValue and maxValue: setting value raises onValueChanged
    /// (SetValueWithoutNotify does not) and moves the fill and handle anchors.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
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
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private RectTransform m_FillRect;

        [SerializeField]
        private RectTransform m_HandleRect;

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;

        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1;

        [SerializeField]
        private bool m_WholeNumbers;

        [SerializeField]
        protected float m_Value;

        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>The fill, stretched to the value.</summary>
        public RectTransform fillRect
        {
            get => m_FillRect;
            set
            {
                m_FillRect = value;
                UpdateVisuals();
            }
        }

        /// <summary>The handle, placed at the value.</summary>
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

        /// <summary>Lowest value.</summary>
        public float minValue
        {
            get => m_MinValue;
            set
            {
                if (m_MinValue == value)
                {
                    return;
                }

                m_MinValue = value;
                Set(m_Value);
                UpdateVisuals();
            }
        }

        /// <summary>Highest value.</summary>
        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                if (m_MaxValue == value)
                {
                    return;
                }

                m_MaxValue = value;
                Set(m_Value);
                UpdateVisuals();
            }
        }

        /// <summary>Whether the value is rounded to whole numbers.</summary>
        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set
            {
                if (m_WholeNumbers == value)
                {
                    return;
                }

                m_WholeNumbers = value;
                Set(m_Value);
                UpdateVisuals();
            }
        }

        /// <summary>The value; setting it raises onValueChanged.</summary>
        public virtual float value
        {
            get => wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        /// <summary>The value as 0..1 between min and max.</summary>
        public float normalizedValue
        {
            get
            {
                if (Mathf.Approximately(minValue, maxValue))
                {
                    return 0;
                }

                return Mathf.InverseLerp(minValue, maxValue, value);
            }
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        /// <summary>Raised when the value changes.</summary>
        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Sets the value without raising onValueChanged.</summary>
        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            Set(m_Value, false);
            UpdateVisuals();
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, minValue, maxValue);
            if (wholeNumbers)
            {
                newValue = Mathf.Round(newValue);
            }

            return newValue;
        }

        /// <summary>Sets the value, raising onValueChanged if asked and it changed.</summary>
        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }

            m_Value = newValue;
            UpdateVisuals();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        private int axis => (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) ? 0 : 1;

        private bool reverseValue => m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;

        private void UpdateVisuals()
        {
            float n = normalizedValue;
            // When the fill holds an Image of type Filled, Unity sets that image's fillAmount
            // instead of moving anchors; this stub always stretches the fill's anchors.
            if (m_FillRect != null && m_FillRect != (RectTransform)transform)
            {
                Vector2 anchorMin = Vector2.zero;
                Vector2 anchorMax = Vector2.one;
                if (reverseValue)
                {
                    anchorMin[axis] = 1 - n;
                }
                else
                {
                    anchorMax[axis] = n;
                }

                m_FillRect.anchorMin = anchorMin;
                m_FillRect.anchorMax = anchorMax;
            }

            if (m_HandleRect != null && m_HandleRect != (RectTransform)transform)
            {
                Vector2 anchorMin = Vector2.zero;
                Vector2 anchorMax = Vector2.one;
                anchorMin[axis] = anchorMax[axis] = reverseValue ? (1 - n) : n;
                m_HandleRect.anchorMin = anchorMin;
                m_HandleRect.anchorMax = anchorMax;
            }
        }

        /// <summary>Dragging the handle: sets the value from the pointer position.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            // Unity's Slider also handles pointer down, so a press on the track moves the value
            // there before any drag begins; this stub changes the value only in OnDrag.
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Unity maps the pointer into local coordinates through the press event camera with
            // RectTransformUtility, prefers the handle's parent rect over the fill's, and keeps
            // the offset at which the handle was grabbed; this stub reads the screen position as a
            // world point, prefers the fill's parent and keeps no offset, so the value snaps to
            // the pointer.
            var rt = m_FillRect != null && m_FillRect.parent != null ? (RectTransform)m_FillRect.parent : (RectTransform)transform;
            Vector3 local = rt.InverseTransformPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
            var rect = rt.rect;
            float size = axis == 0 ? rect.width : rect.height;
            if (size <= 0)
            {
                return;
            }

            float pos = axis == 0 ? (local.x - rect.xMin) / size : (local.y - rect.yMin) / size;
            pos = Mathf.Clamp01(pos);
            normalizedValue = reverseValue ? 1f - pos : pos;
        }

        /// <summary>Drags start without a threshold.</summary>
        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }
    }
}
