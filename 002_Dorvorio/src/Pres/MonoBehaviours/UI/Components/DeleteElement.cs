/*
 * Pairs a delete button with an input element that may be a text, an input field or a dropdown.
 * Theming gives the button the red delete icon and styles whichever field or dropdown is present.
 */
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    public class DeleteElement : MonoBehaviour
    {
        [SerializeField] private Button _button = default!;

        [SerializeField] private RectTransform _inputElement = default!;
        public Button Button => _button;

        public RectTransform InputElement => _inputElement;
        /// <summary>
        /// These look up the component on every access and yield null when the input element lacks
        /// it.
        /// </summary>
        public TMP_Text Text => _inputElement.GetComponent<TMP_Text>();
        public TMP_InputField InputField => _inputElement.GetComponent<TMP_InputField>();
        public Dropdown Dropdown => _inputElement.GetComponent<Dropdown>();

        public void SetTheme(IUiStyle style)
        {
            _button.SetButtonSprite(style.UiIcons.Delete);
            _button.image.color = style.UiRed;

            if (InputField) InputField.StyleInputField(style);
            if (Dropdown) Dropdown.StyleDropdown(style, DropdownStyle.Regular);
        }
    }
}
