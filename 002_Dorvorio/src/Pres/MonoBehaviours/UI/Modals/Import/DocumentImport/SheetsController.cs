/*
 * Builds the sheet list in the import modal, with one ProfileSheetPrefab row per production
 * profile, and keeps the selection counter up to date. Init removes the old rows, creates new ones
 * in list order and keys each by its position, so a row index and the profile's index in
 * ProductionProfiles are the same number. Rows report their toggles through ToggleSelectedProfile,
 * which updates the import UI's selection and the counter. The select-all toggle and
 * RefreshToggleUi push state the other way, into the rows through UpdateToggle.
 */
using System.Collections.Generic;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Currency;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Import.DocumentImport
{
    public class SheetsController : MonoBehaviour
    {
        /// <summary>
        /// Row GameObjects keyed by creation order from 0 to count minus 1; Init clears the
        /// dictionary so keys start again at zero.
        /// </summary>
        private readonly Dictionary<int, GameObject> _rowDictionary = new Dictionary<int, GameObject>();

        [SerializeField]
        private Transform _contentTransform;

        [SerializeField]
        private ProfileSheetPrefab _sheetPrefab;

        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private TMP_Text _counterText;

        [SerializeField]
        private Toggle _toggleAll;

        [SerializeField]
        private List<TMP_Text> _headerTexts;

        private ProductionProfileImportUi _productionProfileImportUI;

        public void Init(ProductionProfileImportUi productionProfileImportUI)
        {
            _rowDictionary.Clear();
            _productionProfileImportUI = productionProfileImportUI;
            _toggleAll.onValueChanged.AddListener(ToggleAll);
            // Unity's Destroy takes effect at the end of the frame, but this loop finishes before
            // any new row is added, so only the old rows are removed.
            foreach (Transform item in _contentTransform)
            {
                Object.Destroy(item.gameObject);
            }
            foreach (IProductionProfile productionProfile in _productionProfileImportUI.ProductionProfiles)
            {
                CreateRow(productionProfile as ProductionProfile);
            }
            UpdateCounterText();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Each row's UpdateToggle fires that row's own listener when its state changes, so every
        /// changed row is reported to ToggleSelectedProfile and the counter is refreshed once per
        /// row.
        /// </summary>
        private void ToggleAll(bool isOn)
        {
            foreach (KeyValuePair<int, GameObject> row in _rowDictionary)
            {
                row.Value.GetComponent<ProfileSheetPrefab>().UpdateToggle(isOn);
            }
        }

        private void CreateRow(ProductionProfile profile)
        {
            // Count is read before Add, so the first row gets index 0 and the third gets 2, which
            // matches the order of ProductionProfiles.
            GameObject obj = Object.Instantiate(_sheetPrefab.gameObject, _contentTransform);
            obj.GetComponent<ProfileSheetPrefab>().Init(this, _rowDictionary.Count, profile);
            _rowDictionary.Add(_rowDictionary.Count, obj);
        }

        /// <summary>
        /// index must be a key created by CreateRow; the dictionary indexer throws
        /// KeyNotFoundException for any other value.
        /// </summary>
        public void RefreshToggleUi(int index, bool isSelected)
        {
            _rowDictionary[index].GetComponent<ProfileSheetPrefab>().UpdateToggle(isSelected, updateController: true);
        }

        private void UpdateCounterText()
        {
            // Reads the static selection on ProductionProfileImportUi rather than a count kept
            // here; for example, three selected profiles give "3 selected".
            int count = ProductionProfileImportUi.SelectedProductionProfiles.Count;
            if (count == 0)
            {
                _counterText.text = "Zero profiles/sheets selected. Select at least one to continue import.";
            }
            else
            {
                _counterText.text = count + " selected";
            }
        }

        public void ToggleSelectedProfile(int index, bool isSelected)
        {
            // Maps the row index to that profile's ContentId before passing the new state on.
            _productionProfileImportUI.UpdateSelectedProductionProfiles(isSelected, _productionProfileImportUI.ProductionProfiles[index].ContentId);
            UpdateCounterText();
        }

        public void UpdateProductionProfile(int listIndex, CurrencyCode currency, CurrencyUnit currencyUnit)
        {
            // listIndex is a row index, so it indexes the full ProductionProfiles list.
            ProductionProfile profile = _productionProfileImportUI.ProductionProfiles[listIndex] as ProductionProfile;
            profile.UpdateCurrency(currency);
            profile.UpdateCurrencyUnit(currencyUnit);
        }

        /// <summary>
        /// Unlike the rows, this controller does not subscribe to theme changes; its styling is
        /// applied by Init and whenever this public method is called.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleText(_counterText, TextType.Regular);
            foreach (TMP_Text headerText in _headerTexts)
            {
                ComponentStyling.StyleText(headerText, TextType.Header3);
            }
            ComponentStyling.StyleScrollRect(_scrollRect, style, restartPosition: false);
        }
    }
}
