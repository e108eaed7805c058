// Stand-in for TextMesh Pro (TMPro), written from this project's calls.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// TextMesh Pro text input: keeps the text (limited and validated by the content type), shows it
    /// in its text component, raises onValueChanged when it changes (SetTextWithoutNotify does not),
    /// onSelect/onDeselect with selection, and onEndEdit/onSubmit when editing ends.
    /// </summary>
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, ISubmitHandler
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

        /// <summary>How typed text is handled.</summary>
        public enum InputType
        {
            /// <summary>Plain.</summary>
            Standard,
            /// <summary>Autocorrected.</summary>
            AutoCorrect,
            /// <summary>Hidden.</summary>
            Password
        }

        /// <summary>Character validation.</summary>
        public enum CharacterValidation
        {
            /// <summary>None.</summary>
            None,
            /// <summary>Digits.</summary>
            Digit,
            /// <summary>Whole numbers.</summary>
            Integer,
            /// <summary>Decimal numbers.</summary>
            Decimal,
            /// <summary>Letters and digits.</summary>
            Alphanumeric,
            /// <summary>Names.</summary>
            Name,
            /// <summary>Regular expression.</summary>
            Regex,
            /// <summary>E-mail addresses.</summary>
            EmailAddress,
            /// <summary>Custom validator.</summary>
            CustomValidator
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

        /// <summary>Validates one typed character.</summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        /// <summary>Raised with the text at the end of editing or on submit.</summary>
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        /// <summary>Raised with the new text.</summary>
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Raised with the text on select or deselect.</summary>
        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected RectTransform m_TextViewport;
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private bool m_isRichTextEditingAllowed;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        private bool m_AllowInput;
        private int m_StringPosition;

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

        /// <summary>The area the text scrolls in.</summary>
        public RectTransform textViewport
        {
            get => m_TextViewport;
            set => m_TextViewport = value;
        }

        /// <summary>The text component that shows the text.</summary>
        public TMP_Text textComponent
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

        /// <summary>Kind of content; sets the line type, input type and validation that go with it.</summary>
        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                EnforceContentType();
                SetText(m_Text);
            }
        }

        /// <summary>How typed text is handled.</summary>
        public InputType inputType
        {
            get => m_InputType;
            set
            {
                m_InputType = value;
                SetToCustom();
            }
        }

        /// <summary>Line handling.</summary>
        public LineType lineType
        {
            get => m_LineType;
            set
            {
                m_LineType = value;
                if (m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected)
                {
                    SetToCustom();
                }
            }
        }

        /// <summary>Character validation.</summary>
        public CharacterValidation characterValidation
        {
            get => m_CharacterValidation;
            set
            {
                m_CharacterValidation = value;
                SetToCustom();
            }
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

        /// <summary>Caret colour.</summary>
        public Color caretColor
        {
            // Caret colour, caret width and selection colour are only stored in this stub, which
            // draws no caret or selection highlight, while TMP renders both.
            get => m_CaretColor;
            set => m_CaretColor = value;
        }

        /// <summary>Caret width.</summary>
        public int caretWidth
        {
            get => m_CaretWidth;
            set => m_CaretWidth = value;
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

        /// <summary>Whether the text component reads rich-text tags.</summary>
        public bool richText
        {
            get => m_RichText;
            set
            {
                m_RichText = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.richText = value;
                }
            }
        }

        /// <summary>Whether rich-text tags may be typed.</summary>
        public bool isRichTextEditingAllowed
        {
            get => m_isRichTextEditingAllowed;
            set => m_isRichTextEditingAllowed = value;
        }

        /// <summary>Validator of typed characters.</summary>
        public OnValidateInput onValidateInput { get; set; }

        /// <summary>Raised when the text changes.</summary>
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Raised when editing ends.</summary>
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }

        /// <summary>Raised on submit (Enter).</summary>
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }

        /// <summary>Raised when the field is selected.</summary>
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }

        /// <summary>Raised when the field is deselected.</summary>
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }

        /// <summary>Whether the field is being edited.</summary>
        public bool isFocused => m_AllowInput;

        /// <summary>Caret index in the text.</summary>
        public int caretPosition
        {
            get => m_StringPosition;
            set => m_StringPosition = Mathf.Clamp(value, 0, (m_Text ?? string.Empty).Length);
        }

        /// <summary>Caret index in the text.</summary>
        public int stringPosition
        {
            get => caretPosition;
            set => caretPosition = value;
        }

        private void SetToCustom()
        {
            if (m_ContentType == ContentType.Custom)
            {
                return;
            }

            m_ContentType = ContentType.Custom;
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Autocorrected:
                    m_InputType = InputType.AutoCorrect;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Alphanumeric:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Alphanumeric;
                    break;
                case ContentType.Name:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Name;
                    break;
                case ContentType.EmailAddress:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.EmailAddress;
                    break;
                case ContentType.Password:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Pin:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.Digit;
                    break;
            }
        }

        /// <summary>Whether the character may be added at the position.</summary>
        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                // Regex and CustomValidator accept every character in this stub, whereas TMP tests
                // the character against its regular expression or hands it to its input validator.
                case CharacterValidation.None:
                case CharacterValidation.CustomValidator:
                case CharacterValidation.Regex:
                    return ch;
                case CharacterValidation.Digit:
                    return char.IsDigit(ch) ? ch : '\0';
                case CharacterValidation.Integer:
                    if (char.IsDigit(ch))
                    {
                        return ch;
                    }

                    return ch == '-' && pos == 0 && text.IndexOf('-') < 0 ? ch : '\0';
                case CharacterValidation.Decimal:
                    if (char.IsDigit(ch))
                    {
                        return ch;
                    }

                    if (ch == '-' && pos == 0 && text.IndexOf('-') < 0)
                    {
                        return ch;
                    }

                    return (ch == '.' || ch == ',') && text.IndexOfAny(new[] { '.', ',' }) < 0 ? ch : '\0';
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) ? ch : '\0';
                // Name validation only filters characters in this stub, while TMP also sets letter
                // case, capitalising a letter at the start or after a space and lowering the
                // others.
                case CharacterValidation.Name:
                    return char.IsLetter(ch) || ch == ' ' || ch == '\'' || ch == '-' ? ch : '\0';
                case CharacterValidation.EmailAddress:
                    return char.IsLetterOrDigit(ch) || "@.!#$%&'*+-/=?^_`{|}~".IndexOf(ch) >= 0 ? ch : '\0';
                default:
                    return ch;
            }
        }

        private void SetText(string value, bool sendCallback = true)
        {
            string input = value ?? string.Empty;
            if (!multiLine)
            {
                input = input.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            if (m_CharacterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder(input.Length);
                foreach (char c in input)
                {
                    char v = Validate(sb.ToString(), sb.Length, c);
                    if (v != '\0')
                    {
                        sb.Append(v);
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
            m_StringPosition = Mathf.Min(m_StringPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>Shows the text in the components again.</summary>
        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        /// <summary>Shows the text (or the placeholder) in the components.</summary>
        protected void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                // The mask is always '*' in this stub, where TMP draws its configurable asterisk
                // character.
                m_TextComponent.text = m_InputType == InputType.Password
                    ? new string('*', m_Text.Length)
                    : m_Text;
            }

            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        /// <summary>Moves the caret to the end.</summary>
        public void MoveTextEnd(bool shift)
        {
            // shift is ignored here and in MoveTextStart, so no selection is extended as TMP does
            // when shift is held.
            m_StringPosition = (m_Text ?? string.Empty).Length;
        }

        /// <summary>Moves the caret to the start.</summary>
        public void MoveTextStart(bool shift)
        {
            m_StringPosition = 0;
        }

        /// <summary>Starts editing.</summary>
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !isActiveAndEnabled || m_AllowInput)
            {
                return;
            }

            // Editing starts at once in this stub with the caret at the end; TMP defers activation
            // to its next update and, with focus select-all on, selects the whole text.
            m_AllowInput = true;
            m_StringPosition = m_Text.Length;
        }

        /// <summary>Ends editing and raises onEndEdit.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
            {
                return;
            }

            // clearSelection is ignored in this stub.
            m_AllowInput = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        /// <inheritdoc />
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null)
            {
                m_Text = string.Empty;
            }

            EnforceContentType();
            UpdateLabel();
        }

        /// <inheritdoc />
        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Selecting the field raises onSelect and starts editing.</summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            m_OnSelect.Invoke(m_Text);
            ActivateInputField();
        }

        /// <summary>Deselecting the field ends editing and raises onDeselect.</summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            m_OnDeselect.Invoke(m_Text);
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

        /// <summary>Submit starts editing, or when editing raises onSubmit.</summary>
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
            else
            {
                m_OnSubmit.Invoke(m_Text);
            }
        }

        /// <summary>Typed characters arrive through Input.inputString while editing; Enter submits.</summary>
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

            // Typed text is only appended at the end, and a backspace removes the last character
            // whatever the caret position. TMP edits at the caret, replaces a selection and reads
            // keys from the event queue, so arrows, Delete and Escape do nothing here.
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
                    m_OnSubmit.Invoke(m_Text);
                    DeactivateInputField();
                    return;
                }

                // The index passed to onValidateInput is always the end of the text here, since
                // characters are only appended.
                char added = onValidateInput != null ? onValidateInput(current, current.Length, c) : Validate(current, current.Length, c);
                if (added != '\0' && (m_CharacterLimit == 0 || current.Length < m_CharacterLimit))
                {
                    current += added;
                }
            }

            SetText(current);
            m_StringPosition = m_Text.Length;
            eventData.Use();
        }
    }
}
