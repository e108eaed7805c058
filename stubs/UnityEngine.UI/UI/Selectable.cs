// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the interactive controls: interactable flag, selection and pointer states, and the
    /// colour tint of the target graphic per state.
    /// </summary>
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>How the state is shown.</summary>
        public enum Transition
        {
            /// <summary>Not shown.</summary>
            None,
            /// <summary>Tint of the target graphic.</summary>
            ColorTint,
            /// <summary>Sprite swap of the target image.</summary>
            SpriteSwap,
            /// <summary>Animator triggers.</summary>
            Animation
        }

        /// <summary>States of a Selectable.</summary>
        protected enum SelectionState
        {
            /// <summary>Normal.</summary>
            Normal,
            /// <summary>Pointer over it.</summary>
            Highlighted,
            /// <summary>Pressed.</summary>
            Pressed,
            /// <summary>Selected.</summary>
            Selected,
            /// <summary>Not interactable.</summary>
            Disabled
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        /// <summary>
        /// The navigation mode is read only by OnPointerDown here. OnMove has an empty body, so
        /// arrow keys or a gamepad never move the selection to a neighbouring control, unlike
        /// Unity.
        /// </summary>
        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Graphic m_TargetGraphic;

        private bool m_GroupsAllowInteraction = true;

        /// <summary>Every enabled Selectable.</summary>
        public static Selectable[] allSelectablesArray => s_Selectables.ToArray();

        /// <summary>Number of enabled Selectables.</summary>
        public static int allSelectableCount => s_Selectables.Count;

        /// <summary>Navigation settings.</summary>
        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        /// <summary>How the state is shown.</summary>
        public Transition transition
        {
            get => m_Transition;
            set
            {
                m_Transition = value;
                OnSetProperty();
            }
        }

        /// <summary>Tint colours.</summary>
        public ColorBlock colors
        {
            get => m_Colors;
            set
            {
                m_Colors = value;
                OnSetProperty();
            }
        }

        /// <summary>Graphic tinted by the state.</summary>
        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set
            {
                m_TargetGraphic = value;
                OnSetProperty();
            }
        }

        /// <summary>Whether the control takes input.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }

                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }

                OnSetProperty();
            }
        }

        /// <summary>The target graphic as an Image.</summary>
        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        /// <summary>Whether the pointer is over the control.</summary>
        protected bool isPointerInside { get; set; }

        /// <summary>Whether the pointer is pressed on the control.</summary>
        protected bool isPointerDown { get; set; }

        /// <summary>Whether the control is selected.</summary>
        protected bool hasSelection { get; set; }

        /// <summary>The state now.</summary>
        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }

                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }

                if (hasSelection)
                {
                    return SelectionState.Selected;
                }

                if (isPointerInside)
                {
                    return SelectionState.Highlighted;
                }

                return SelectionState.Normal;
            }
        }

        /// <inheritdoc />
        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this))
            {
                s_Selectables.Add(this);
            }

            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }

            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            InstantClearState();
            base.OnDisable();
        }

        /// <inheritdoc />
        protected override void OnCanvasGroupChanged()
        {
            m_GroupsAllowInteraction = ParentGroupAllowsInteraction();
            OnSetProperty();
        }

        private bool ParentGroupAllowsInteraction()
        {
            Transform t = transform;
            while (t != null)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }

                    if (group.ignoreParentGroups)
                    {
                        return true;
                    }
                }

                t = t.parent;
            }

            return true;
        }

        /// <summary>Whether the control takes input: interactable and no CanvasGroup above forbids it.</summary>
        public virtual bool IsInteractable()
        {
            // The CanvasGroup chain is walked again on every call here. Unity returns a value
            // cached when the groups change, so in this stub a change to a group shows at once
            // even without OnCanvasGroupChanged.
            m_GroupsAllowInteraction = ParentGroupAllowsInteraction();
            return m_GroupsAllowInteraction && m_Interactable;
        }

        private void OnSetProperty()
        {
            // Property changes always switch the tint instantly in this stub. In play mode Unity
            // fades to the new colour over the colour block's fadeDuration.
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>Clears pointer and selection states.</summary>
        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            switch (m_Transition)
            {
                case Transition.ColorTint:
                    StartColorTween(Color.white, true);
                    break;
            }
        }

        /// <summary>Shows the state: tints the target graphic by the colour block.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            Color tintColor;
            switch (state)
            {
                case SelectionState.Normal:
                    tintColor = m_Colors.normalColor;
                    break;
                case SelectionState.Highlighted:
                    tintColor = m_Colors.highlightedColor;
                    break;
                case SelectionState.Pressed:
                    tintColor = m_Colors.pressedColor;
                    break;
                case SelectionState.Selected:
                    tintColor = m_Colors.selectedColor;
                    break;
                case SelectionState.Disabled:
                    tintColor = m_Colors.disabledColor;
                    break;
                default:
                    tintColor = Color.black;
                    break;
            }

            // Only ColorTint shows anything in this stub; SpriteSwap and Animation leave the
            // control unchanged. Unity swaps the Image's sprite or fires an Animator trigger for
            // those transitions, both here and in InstantClearState.
            if (m_Transition == Transition.ColorTint)
            {
                StartColorTween(tintColor * m_Colors.colorMultiplier, instant);
            }
        }

        private void StartColorTween(Color targetColor, bool instant)
        {
            if (m_TargetGraphic == null)
            {
                return;
            }

            m_TargetGraphic.CrossFadeColor(targetColor, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        /// <summary>Re-applies the state.</summary>
        protected void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            DoStateTransition(currentSelectionState, false);
        }

        /// <summary>Whether the control is highlighted.</summary>
        protected bool IsHighlighted()
        {
            return IsActive() && IsInteractable() && isPointerInside && !isPointerDown && !hasSelection;
        }

        /// <summary>Whether the control is pressed.</summary>
        protected bool IsPressed()
        {
            return IsActive() && IsInteractable() && isPointerDown;
        }

        /// <summary>Selects the control in the EventSystem.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }

            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>Navigation move (not followed here).</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
        }

        /// <summary>Press: selects the control and shows the pressed state.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }

            isPointerDown = true;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Release.</summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            isPointerDown = false;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Pointer enters.</summary>
        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Pointer leaves.</summary>
        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Selected.</summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Deselected.</summary>
        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }
    }
}
