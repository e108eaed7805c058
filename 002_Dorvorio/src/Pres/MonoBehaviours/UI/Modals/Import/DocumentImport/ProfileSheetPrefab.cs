/*
 * Shows one importable production profile as a row with a selection toggle, and reports each check
 * or uncheck to the owning SheetsController under the row index it was given. Init must run once
 * before the row is used: it fills the labels from the profile, wires the toggle listener and
 * subscribes to theme changes, and OnDestroy drops that subscription. The controller can also
 * drive the toggle through UpdateToggle; setting isOn there fires the same listener, so the
 * controller hears about the change whichever side started it. Text colours follow the theme's
 * main font colour when the row is checked and plain grey when it is not.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport
{
    public class ProfileSheetPrefab : MonoBehaviour
    {
        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private TMP_Text _profileNameInput;

        [SerializeField]
        private TMP_Text _sheetNameText;

        [SerializeField]
        private TMP_Text _resourceClassText;

        [SerializeField]
        private TMP_Text _currencyText;

        [SerializeField]
        private List<TMP_Text> _stylableTexts;

        private LabeledElement CurrencyInput;

        private LabeledElement CurrencyUnitInput;

        private SheetsController _sheetsController;

        private int _index;

        private Color _activeColor;

        private Color _inactiveColor;

        private bool _isRefreshUi;

        /// <summary>
        /// The listener captures rowIndex, and the controller uses it to index ProductionProfiles,
        /// so it must equal the profile's position in that list. The toggle is set on before the
        /// listener is added, so that first change does not call back into the controller.
        /// </summary>
        public void Init(SheetsController sheetsController, int rowIndex, ProductionProfile profile)
        {
            _sheetsController = sheetsController;
            _index = rowIndex;
            _isRefreshUi = false;
            _profileNameInput.text = profile.Name;
            _sheetNameText.text = profile.SheetName;
            _resourceClassText.text = profile.ResourceClass.GetDescription();
            // Currency code and unit share one label, joined by a single space.
            _currencyText.text = $"{profile.Currency} {profile.CurrencyUnit}";
            _toggle.isOn = true;
            // Recolours the texts first, then reports the new state under the stored index.
            _toggle.onValueChanged.AddListener(delegate(bool isOn)
            {
                ToggleHighlight(isOn);
                _sheetsController.ToggleSelectedProfile(_index, isOn);
            });
            // Loads the theme colours that ToggleHighlight uses later and styles the texts for the
            // first time.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            // Removed again in OnDestroy, so a destroyed item is not kept by the static event.
            ApplicationSettings.OnSetTheme += OnThemeChanged;
        }

        /// <summary>
        /// Setting isOn raises onValueChanged only when the value really changes, and the listener
        /// from Init then recolours the row and reports to the controller. The direct
        /// ToggleHighlight call afterwards keeps the colours right even when the toggle already had
        /// that value.
        /// </summary>
        public void UpdateToggle(bool isOn, bool updateController = false)
        {
            _isRefreshUi = updateController;
            _toggle.isOn = isOn;
            ToggleHighlight(isOn);
        }

        /// <summary>
        /// Every text in _stylableTexts gets the same colour: the main font colour stored by
        /// SetTheme when checked, grey otherwise.
        /// </summary>
        private void ToggleHighlight(bool isOn)
        {
            Color color = (isOn ? _activeColor : Color.gray);
            foreach (TMP_Text stylableText in _stylableTexts)
            {
                stylableText.color = color;
            }
        }

        /// <summary>
        /// Fills the unit dropdown from the CurrencyUnit enum names and the currency dropdown from
        /// a fixed list of codes, sorts both lists by text, then selects the entries whose text
        /// matches the profile's values.
        /// </summary>
        private void InitDropdowns(ProductionProfile profile)
        {
            ComponentStyling.SetOptions(CurrencyUnitInput.DropdownTmp, System.Enum.GetNames(typeof(CurrencyUnit)));
            List<string> options = new List<string> { "EUR", "GBP", "NOK", "USD" };
            ComponentStyling.SetOptions(CurrencyInput.DropdownTmp, options);
            // Sorting happens after the options are set, so the entries no longer follow enum
            // order, and the selections below are looked up by text.
            List<TMP_Dropdown.OptionData> sortedCurrencyUnitOptions = CurrencyUnitInput.DropdownTmp.options.OrderBy((TMP_Dropdown.OptionData option) => option.text).ToList();
            CurrencyUnitInput.DropdownTmp.options = sortedCurrencyUnitOptions;
            List<TMP_Dropdown.OptionData> sortedCurrencyOptions = CurrencyInput.DropdownTmp.options.OrderBy((TMP_Dropdown.OptionData option) => option.text).ToList();
            CurrencyInput.DropdownTmp.options = sortedCurrencyOptions;
            string currencyEnumMemberValue = profile.Currency.GetEnumMemberValue();
            int currencyIndex = CurrencyInput.DropdownTmp.options.FindIndex((TMP_Dropdown.OptionData option) => option.text == currencyEnumMemberValue);
            CurrencyInput.DropdownTmp.value = currencyIndex;
            string currencyUnitName = profile.CurrencyUnit.ToString();
            int currencyUnitIndex = CurrencyUnitInput.DropdownTmp.options.FindIndex((TMP_Dropdown.OptionData option) => option.text == currencyUnitName);
            CurrencyUnitInput.DropdownTmp.value = currencyUnitIndex;
            CurrencyInput.DropdownTmp.onValueChanged.AddListener(delegate(int value)
            {
                _sheetsController.UpdateProductionProfile(_index, (CurrencyCode)value, (CurrencyUnit)value);
            });
            CurrencyUnitInput.DropdownTmp.onValueChanged.AddListener(delegate(int value)
            {
                _sheetsController.UpdateProductionProfile(_index, (CurrencyCode)value, (CurrencyUnit)value);
            });
        }

        /// <summary>
        /// Runs on every theme switch while the row exists, refreshing the stored colours and the
        /// text styles.
        /// </summary>
        private void OnThemeChanged(ITheme theme) => SetTheme(theme.UiStyle);

        private void OnDestroy() => ApplicationSettings.OnSetTheme -= OnThemeChanged;

        /// <summary>
        /// Stores colours for later highlight changes and restyles each stylable text as regular
        /// text; it does not recolour the texts by toggle state.
        /// </summary>
        private void SetTheme(IUiStyle style)
        {
            _activeColor = style.UiMainFontColor;
            _inactiveColor = style.UiSecondaryFontColor;
            foreach (TMP_Text stylableText in _stylableTexts)
            {
                ComponentStyling.StyleText(stylableText, TextType.Regular);
            }
        }
    }
}
