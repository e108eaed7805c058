/*
 * Pairs a label with one input control and applies theme styling to both. Each control's
 * serialized field may be left empty. Its accessor then falls back to GetComponent on
 * _inputElement and stores the result in that field. SetTheme styles the label and whichever
 * control fields hold a value. The overload that takes a DropdownStyle restyles only the label and
 * the dropdown kinds.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class LabeledElement : MonoBehaviour
    {
        private RectTransform _rectTr;
        
        [SerializeField] private TMP_Text _label = default;
        [SerializeField] private RectTransform _inputElement = default;
        [Header("Input element (one only)")]
        [SerializeField] private TMP_Text _textElement = default;
        [SerializeField] private InputField _inputField = default;
        [SerializeField] private TMP_InputField _inputFieldTmp = default;
        [SerializeField] private Dropdown _dropdown = default;
        [SerializeField] private TMP_Dropdown _dropdownTmp = default;
        [SerializeField] private SearchableDropdown _searchableDropdown = default;
        [SerializeField] private Slider _slider = default;
        [SerializeField] private Utility.RangeSlider _rangeSlider = default;
        [SerializeField] private RadioButtonGroup _radioButtonGroup = default;

        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        public TMP_Text LabelElement => _label;

        public string Label
        {
            get => _label.text;
            set => _label.text = value;
        }

        /// <summary>
        /// ??= writes the found component back into the field, so later SetTheme calls style it
        /// too.
        /// </summary>
        public TMP_Text Text => _textElement ??= _inputElement.GetComponent<TMP_Text>();
        public InputField InputField => _inputField ??= _inputElement.GetComponent<InputField>();
        public TMP_InputField InputFieldTmp => _inputFieldTmp ??= _inputElement.GetComponent<TMP_InputField>();
        public Dropdown Dropdown => _dropdown ??= _inputElement.GetComponent<Dropdown>();
        public TMP_Dropdown DropdownTmp => _dropdownTmp ??= _inputElement.GetComponent<TMP_Dropdown>();
        public SearchableDropdown SearchableDropdown => _searchableDropdown ??= _inputElement.GetComponent<SearchableDropdown>();
        public Slider Slider => _slider ??= _inputElement.GetComponent<Slider>();
        public Utility.RangeSlider RangeSlider => _rangeSlider ??= _inputElement.GetComponent<Utility.RangeSlider>();
        public RadioButtonGroup RadioButtonGroup => _radioButtonGroup ??= _inputElement.GetComponent<RadioButtonGroup>();

        public void SetTheme(IUiStyle style)
        {
            // The label's colour from the menu text style is overridden with the theme's icon
            // colour.
            _label.StyleText(TextType.Menu, null);
            _label.color = style.IconColor;
            _textElement?.StyleText(TextType.Menu, null);
            _inputField?.StyleInputField(style);
            _inputFieldTmp?.StyleInputField(style);
            _dropdown?.StyleDropdown(style);
            _dropdownTmp?.StyleDropdown(style);
            _searchableDropdown?.SetTheme(style, DropdownStyle.Regular);
            _slider?.StyleSlider(style);
            _rangeSlider?.StyleRangeSlider(style);
            _radioButtonGroup?.SetTheme(style);
        }
        
        /// <summary>
        /// Unlike the other overload, this one leaves the text element, input fields, sliders and
        /// radio group unstyled.
        /// </summary>
        public void SetTheme(IUiStyle style, DropdownStyle dropdownStyle)
        {
            _label.StyleText(TextType.Menu, null);
            _label.color = style.IconColor;
            _dropdown?.StyleDropdown(style, dropdownStyle);
            _dropdownTmp?.StyleDropdown(style, dropdownStyle);

            _searchableDropdown?.SetTheme(style, dropdownStyle);
        }
    }
}
