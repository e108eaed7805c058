/*
 * Fills three optional texts and a reset button from an IInputValidationElement. Each text goes
 * through SetText, which hides it when its flag is false or its value is empty. The reset button
 * shows only while the element reports unsaved changes. When pressed, it calls ResetChanges on the
 * stored element and hides the popup.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// The popup beside a validated input: the rule the value must follow, an example, the last
    /// saved value and a button that puts the saved value back.
    /// </summary>
    public class InputValidationPopup : PopupPanel
    {
        [SerializeField] private TMP_Text _validationText;
        [SerializeField] private TMP_Text _exampleText;
        [SerializeField] private TMP_Text _savedValueText;
        [SerializeField] private Button _resetButton;

        /// <summary>
        /// Read when the reset button is clicked, so it resets the element of the latest
        /// InitValidation call.
        /// </summary>
        private IInputValidationElement _element;

        /// <summary>
        /// Shows the texts of the given element; the reset button resets that element.
        /// </summary>
        public void InitValidation(IInputValidationElement element)
        {
            BaseInit();
            _element = element;
            PreferredAlignment = Core.Utils.Alignment.Right;

            // The rule text is shown only while the element's HasError value is true.
            SetText(_validationText, element.ValidationText, element.HasError.Value);
            // The flag is always true, so this text hides only when ExampleText is null or empty,
            // which makes the value passed null.
            SetText(_exampleText, string.IsNullOrEmpty(element.ExampleText) ? null : $"Example: {element.ExampleText}", true);
            // The prefix keeps the value non-empty, so visibility depends on HasUnsavedChanged
            // alone. A null saved value shows just the prefix.
            SetText(_savedValueText, $"Saved value: {element.PreviousSavedValueText}", element.HasUnsavedChanged.Value);

            if (_resetButton != null)
            {
                _resetButton.gameObject.SetActive(element.HasUnsavedChanged.Value);
                // Clearing first stops reopened popups from stacking reset handlers.
                _resetButton.onClick.RemoveAllListeners();
                _resetButton.onClick.AddListener(() =>
                {
                    _element?.ResetChanges();
                    HideImmediate();
                });
            }
        }

        private static void SetText(TMP_Text text, string value, bool show)
        {
            if (text == null)
            {
                return;
            }
            text.text = value ?? string.Empty;
            // A text is shown only when both the flag is set and the value is non-empty.
            text.gameObject.SetActive(show && !string.IsNullOrEmpty(value));
        }

        /// <inheritdoc />
        protected override void SetTheme2(IUiStyle style)
        {
            if (_validationText != null) _validationText.StyleText(TextType.Regular, style.UiRed);
            if (_exampleText != null) _exampleText.StyleText(TextType.SmallLabel);
            if (_savedValueText != null) _savedValueText.StyleText(TextType.SmallLabel, style.UiSecondaryFontColor);
            if (_resetButton != null) _resetButton.StyleSelectable(style);
        }
    }
}
