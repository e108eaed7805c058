using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SelectionInputUi = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Popups
{
    /// <summary>
    /// A shared popup holding a list selection input; callers set its layout and events each time
    /// they open it. An optional details text and a clear button sit below the list.
    /// </summary>
    public class ListSelectionPopup : PopupPanel
    {
        [SerializeField] private SelectionInputUi _selectionInput;
        [SerializeField] private TMP_Text _detailsText;
        [SerializeField] private Button _clearButton;
        [SerializeField] private TMP_Text _clearButtonText;

        /// <summary>The list the user picks from.</summary>
        public SelectionInputUi SelectionInput => _selectionInput;

        /// <summary>
        /// Sets the details text (hidden when empty) and shows or hides the clear button, which
        /// clears the selection with the given label.
        /// </summary>
        public void SetDetailsAndControls(string details, bool showClearButton, string clearButtonLabel)
        {
            BaseInit();
            if (_detailsText != null)
            {
                _detailsText.text = details ?? string.Empty;
                _detailsText.gameObject.SetActive(!string.IsNullOrEmpty(details));
            }
            if (_clearButton != null)
            {
                _clearButton.gameObject.SetActive(showClearButton);
                _clearButton.onClick.RemoveAllListeners();
                _clearButton.onClick.AddListener(() => _selectionInput.ClearSelection());
                if (_clearButtonText != null)
                {
                    _clearButtonText.text = clearButtonLabel ?? string.Empty;
                }
            }
        }

        /// <inheritdoc />
        protected override void SetTheme2(IUiStyle style)
        {
            if (_selectionInput != null) _selectionInput.SetTheme(style);
            if (_detailsText != null) _detailsText.StyleText(TextType.SmallLabel, style.UiSecondaryFontColor);
            if (_clearButton != null) _clearButton.StyleSelectable(style, DropdownStyle.Secondary);
        }
    }
}
