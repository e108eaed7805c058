// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Legacy text input: keeps the text (limited and validated by the content type), shows it in its
    /// text component, raises onValueChanged when it changes (SetTextWithoutNotify does not) and
    /// onEndEdit when editing ends.
    /// </summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
    {
        /// <summary>Kinds of content.</summary>
        public enum ContentType
        {
            /// <summary>Any text.</summary>
            Standard,
            /// <summary>Any text, autocorrected.</summary>
            Autocorrected,
            /// <summary>Whole numbers.</summary>
            IntegerNumber,
            /// <summary>Decimal numbers.</summary>
            DecimalNumber,
            /// <summary>Letters and digits.</summary>
            Alphanumeric,
            /// <summary>Names.</summary>
            Name,
            /// <summary>E-mail addresses.</summary>
            EmailAddress,
            /// <summary>Hidden text.</summary>
            Password,
            /// <summary>Hidden digits.</summary>
            Pin,
            /// <summary>Set by the other properties.</summary>
            Custom
        }

        /// <summary>Line handling.</summary>
        public enum LineType
        {
            /// <summary>One line.</summary>
            SingleLine,
            /// <summary>Several lines; Enter submits.</summary>
            MultiLineSubmit,
            /// <summary>Several lines; Enter adds a line.</summary>
            MultiLineNewline
        }

        /// <summary>Raised with the new text.</summary>
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Raised with the text at the end of editing.</summary>
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        /// <summary>Validates one typed character.</summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool m_AllowInput;
        private int m_CaretPosition;

        /// <summary>The text; setting it raises onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        /// <summary>Sets the text without raising onValueChanged.</summary>
        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        /// <summary>The text component that shows the text.</summary>
        public Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        /// <summary>Shown while the text is empty.</summary>
        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        /// <summary>Kind of content.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set => m_ContentType = value;
        }

        /// <summary>Line handling.</summary>
        public LineType lineType
        {
            get => m_LineType;
            set => m_LineType = value;
        }

        /// <summary>Whether several lines are allowed.</summary>
        public bool multiLine => m_LineType == LineType.MultiLineNewline || m_LineType == LineType.MultiLineSubmit;

        /// <summary>Maximum number of characters (0: none).</summary>
        public int characterLimit
        {
            get => m_CharacterLimit;
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                SetText(m_Text);
            }
        }

        /// <summary>Colour of the selection highlight.</summary>
        public Color selectionColor
        {
            get => m_SelectionColor;
            set => m_SelectionColor = value;
        }

        /// <summary>Whether the text cannot be edited.</summary>
        public bool readOnly
        {
            get => m_ReadOnly;
            set => m_ReadOnly = value;
        }

        /// <summary>Validator of typed characters.</summary>
        public OnValidateInput onValidateInput { get; set; }

        /// <summary>Raised when the text changes.</summary>
        public OnChangeEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        /// <summary>Raised when editing ends.</summary>
        public SubmitEvent onEndEdit
        {
            get => m_OnEndEdit;
            set => m_OnEndEdit = value;
        }

        /// <summary>Whether the field is being edited.</summary>
        public bool isFocused => m_AllowInput;

        /// <summary>Caret index in the text.</summary>
        public int caretPosition
        {
            get => m_CaretPosition;
            set => m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length);
        }

        private void SetText(string value, bool sendCallback = true)
        {
            string input = value ?? string.Empty;
            if (!multiLine)
            {
                input = input.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            if (m_ContentType == ContentType.IntegerNumber || m_ContentType == ContentType.DecimalNumber || m_ContentType == ContentType.Pin)
            {
                var sb = new System.Text.StringBuilder();
                foreach (char c in input)
                {
                    if (char.IsDigit(c) || (c == '-' && sb.Length == 0)
                        || (m_ContentType == ContentType.DecimalNumber && (c == '.' || c == ',') && sb.ToString().IndexOfAny(new[] { '.', ',' }) < 0))
                    {
                        sb.Append(c);
                    }
                }

                input = sb.ToString();
            }

            if (m_CharacterLimit > 0 && input.Length > m_CharacterLimit)
            {
                input = input.Substring(0, m_CharacterLimit);
            }

            if (m_Text == input)
            {
                UpdateLabel();
                return;
            }

            m_Text = input;
            m_CaretPosition = Mathf.Min(m_CaretPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Shows the text (or the placeholder) in the components.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string('*', m_Text.Length)
                    : m_Text;
            }

            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        /// <summary>Starts editing.</summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled)
            {
                return;
            }

            m_AllowInput = true;
            m_CaretPosition = m_Text.Length;
        }

        /// <summary>Ends editing and raises onEndEdit.</summary>
        public void DeactivateInputField()
        {
            if (!m_AllowInput)
            {
                return;
            }

            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Selecting the field starts editing.</summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        /// <summary>Deselecting the field ends editing.</summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        /// <summary>A click starts editing.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            ActivateInputField();
        }

        /// <summary>Submit starts editing when not editing.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            if (!isFocused)
            {
                ActivateInputField();
            }
        }

        /// <summary>Typed characters arrive through Input.inputString while editing.</summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused || m_ReadOnly)
            {
                return;
            }

            string typed = Input.inputString;
            if (string.IsNullOrEmpty(typed))
            {
                return;
            }

            string current = m_Text;
            foreach (char c in typed)
            {
                if (c == '\b')
                {
                    if (current.Length > 0)
                    {
                        current = current.Substring(0, current.Length - 1);
                    }

                    continue;
                }

                if ((c == '\n' || c == '\r') && m_LineType != LineType.MultiLineNewline)
                {
                    SetText(current);
                    DeactivateInputField();
                    return;
                }

                char added = onValidateInput != null ? onValidateInput(current, current.Length, c) : c;
                if (added != 0)
                {
                    current += added;
                }
            }

            SetText(current);
            m_CaretPosition = m_Text.Length;
            eventData.Use();
        }
    }
}
