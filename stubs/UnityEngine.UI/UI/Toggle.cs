// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// An on/off switch: setting isOn raises onValueChanged (SetIsOnWithoutNotify does not); a click
    /// flips it; in a ToggleGroup turning one on turns the others off.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>How the checkmark appears.</summary>
        public enum ToggleTransition
        {
            /// <summary>At once.</summary>
            None,
            /// <summary>Fading.</summary>
            Fade
        }

        /// <summary>The value-changed event.</summary>
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        /// <summary>How the checkmark appears.</summary>
        public ToggleTransition toggleTransition = ToggleTransition.Fade;

        /// <summary>The checkmark graphic, shown while on.</summary>
        public Graphic graphic;

        [SerializeField]
        private ToggleGroup m_Group;

        /// <summary>Raised when isOn changes.</summary>
        public ToggleEvent onValueChanged = new ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        /// <summary>The group the toggle belongs to.</summary>
        public ToggleGroup group
        {
            get => m_Group;
            set
            {
                SetToggleGroup(value, true);
                PlayEffect(true);
            }
        }

        /// <summary>Whether the toggle is on; setting it raises onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        /// <summary>Sets the value without raising onValueChanged.</summary>
        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
            PlayEffect(true);
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            SetToggleGroup(null, false);
            base.OnDisable();
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            PlayEffect(true);
        }

        private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }

            if (setMemberValue)
            {
                m_Group = newGroup;
            }

            if (newGroup != null && IsActive())
            {
                newGroup.RegisterToggle(this);
            }

            if (newGroup != null && isOn && IsActive())
            {
                newGroup.NotifyToggleOn(this);
            }
        }

        private void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value)
            {
                return;
            }

            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }

            PlayEffect(toggleTransition == ToggleTransition.None);
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        private void PlayEffect(bool instant)
        {
            if (graphic == null)
            {
                return;
            }

            graphic.CrossFadeAlpha(m_IsOn ? 1f : 0f, instant ? 0f : 0.1f, true);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            isOn = !isOn;
        }

        /// <summary>A left click flips the toggle.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            InternalToggle();
        }

        /// <summary>Submit flips the toggle.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            InternalToggle();
        }
    }

    /// <summary>
    /// Keeps at most one of its toggles on (and one always on unless allowSwitchOff).
    /// </summary>
    [DisallowMultipleComponent]
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        /// <summary>The toggles of the group.</summary>
        protected List<Toggle> m_Toggles = new List<Toggle>();

        /// <summary>Whether all toggles may be off.</summary>
        public bool allowSwitchOff
        {
            get => m_AllowSwitchOff;
            set => m_AllowSwitchOff = value;
        }

        /// <inheritdoc />
        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        private void ValidateToggleIsInGroup(Toggle toggle)
        {
            if (toggle == null || !m_Toggles.Contains(toggle))
            {
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", new object[] { toggle, this }));
            }
        }

        /// <summary>Turns the other toggles off because this one is on.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            ValidateToggleIsInGroup(toggle);
            for (var i = 0; i < m_Toggles.Count; i++)
            {
                if (m_Toggles[i] == toggle)
                {
                    continue;
                }

                if (sendCallback)
                {
                    m_Toggles[i].isOn = false;
                }
                else
                {
                    m_Toggles[i].SetIsOnWithoutNotify(false);
                }
            }
        }

        /// <summary>Removes a toggle from the group.</summary>
        public void UnregisterToggle(Toggle toggle)
        {
            if (m_Toggles.Contains(toggle))
            {
                m_Toggles.Remove(toggle);
            }
        }

        /// <summary>Adds a toggle to the group.</summary>
        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        /// <summary>Turns one toggle on when none is and switching off is not allowed.</summary>
        public void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && m_Toggles.Count != 0)
            {
                m_Toggles[0].isOn = true;
                NotifyToggleOn(m_Toggles[0]);
            }

            var activeToggles = ActiveToggles().ToList();
            if (activeToggles.Count > 1)
            {
                var firstActive = GetFirstActiveToggle();
                foreach (var toggle in activeToggles)
                {
                    if (toggle == firstActive)
                    {
                        continue;
                    }

                    toggle.isOn = false;
                }
            }
        }

        /// <summary>Whether any toggle is on.</summary>
        public bool AnyTogglesOn()
        {
            return m_Toggles.Find(x => x.isOn) != null;
        }

        /// <summary>The toggles that are on.</summary>
        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_Toggles.Where(x => x.isOn);
        }

        /// <summary>The first toggle that is on.</summary>
        public Toggle GetFirstActiveToggle()
        {
            return ActiveToggles().FirstOrDefault();
        }

        /// <summary>Turns every toggle off.</summary>
        public void SetAllTogglesOff(bool sendCallback = true)
        {
            bool oldAllowSwitchOff = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            for (var i = 0; i < m_Toggles.Count; i++)
            {
                if (sendCallback)
                {
                    m_Toggles[i].isOn = false;
                }
                else
                {
                    m_Toggles[i].SetIsOnWithoutNotify(false);
                }
            }

            m_AllowSwitchOff = oldAllowSwitchOff;
        }
    }
}
