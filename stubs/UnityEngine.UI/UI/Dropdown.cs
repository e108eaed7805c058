// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems), written from this project's calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Legacy dropdown: keeps the options and the chosen index; setting value raises onValueChanged
    /// (SetValueWithoutNotify does not) and shows the chosen option in the caption.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>One option: a text and an image.</summary>
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            /// <summary>Creates an empty option.</summary>
            public OptionData() { }

            /// <summary>Creates a text option.</summary>
            public OptionData(string text) { this.text = text; }

            /// <summary>Creates an image option.</summary>
            public OptionData(Sprite image) { this.image = image; }

            /// <summary>Creates an option with text and image.</summary>
            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            /// <summary>Text.</summary>
            public string text { get => m_Text; set => m_Text = value; }

            /// <summary>Image.</summary>
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        /// <summary>List of options.</summary>
        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();

            /// <summary>The options.</summary>
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        /// <summary>Raised with the new index.</summary>
        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Text m_ItemText;
        [SerializeField] private Image m_ItemImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private bool m_Expanded;

        /// <summary>Template of the list.</summary>
        public RectTransform template { get => m_Template; set { m_Template = value; RefreshShownValue(); } }

        /// <summary>Text showing the chosen option.</summary>
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

        /// <summary>Image showing the chosen option.</summary>
        public Image captionImage { get => m_CaptionImage; set { m_CaptionImage = value; RefreshShownValue(); } }

        /// <summary>Text of an item in the template.</summary>
        public Text itemText { get => m_ItemText; set { m_ItemText = value; RefreshShownValue(); } }

        /// <summary>Image of an item in the template.</summary>
        public Image itemImage { get => m_ItemImage; set { m_ItemImage = value; RefreshShownValue(); } }

        /// <summary>The options.</summary>
        public List<OptionData> options
        {
            get => m_Options.options;
            set
            {
                m_Options.options = value;
                RefreshShownValue();
            }
        }

        /// <summary>Raised when the value changes.</summary>
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        /// <summary>Index of the chosen option; setting it raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set => Set(value);
        }

        /// <summary>Whether the list is open.</summary>
        public bool IsExpanded => m_Expanded;

        /// <summary>Sets the value without raising onValueChanged.</summary>
        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        private void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0)
            {
                return;
            }

            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();
            if (m_Template)
            {
                m_Template.gameObject.SetActive(false);
            }
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option in the caption.</summary>
        public void RefreshShownValue()
        {
            OptionData data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
            if (m_CaptionText)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            }

            if (m_CaptionImage)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        /// <summary>Adds options.</summary>
        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        /// <summary>Adds text options.</summary>
        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        /// <summary>Adds image options.</summary>
        public void AddOptions(List<Sprite> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        /// <summary>Removes every option and resets the value to 0.</summary>
        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Opens the list.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            m_Expanded = true;
        }

        /// <summary>Closes the list.</summary>
        public void Hide()
        {
            m_Expanded = false;
        }

        /// <summary>A click opens the list.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        /// <summary>Submit opens the list.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Show();
        }

        /// <summary>Cancel closes the list.</summary>
        public virtual void OnCancel(BaseEventData eventData)
        {
            Hide();
        }
    }
}
