/*
 * Lets the user pick a color from a library of named color sections. A dropdown chooses the
 * section, a scroll grid shows one button per element with its swatch and name, and a search field
 * filters those buttons by name. BaseInit, run through Init, loads the section names, fills the
 * grid for the first section and subscribes to dropdown and search changes. A click resolves the
 * element name through the preset color mappings of the selected section and raises ColorPicked
 * with the mapped content id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class LibraryColorPicker : MonoBehaviour
    {
        [SerializeField] private SearchableDropdown _colorSectionDropDown;
        [SerializeField] private ScrollRect _presetColorScrollView;
        [SerializeField] private Button _colorSectionElementButton;
        [SerializeField] private Button _overriddenColorButton;
        [SerializeField] private Image _colorPreview;
        [SerializeField] private TMP_InputField _searchField;
        [SerializeField] private Button _clearSearchButton;

        /// <summary>
        /// Holds a single empty name until BaseInit replaces it with the sorted section names;
        /// dropdown indexes refer to this array.
        /// </summary>
        private string[] _colorSectionDropDownValue = new[] { "" };
        private List<Button> _activeItems;

        public Action<Guid> ColorPicked;

        private bool _baseInited = false;
        private void BaseInit()
        {
            if(_baseInited)
                return;
            _baseInited = true;
            
            _activeItems = new List<Button>();
            _colorPreview.gameObject.SetActive(false);
            // The dropdown receives this same sorted array, so a dropdown index is also an index
            // into it.
            _colorSectionDropDownValue = Singleton<ColorManager>.Instance.ColorRgbSections.OrderBy(item => item).ToArray();
            _colorSectionDropDown.SetOptions(_colorSectionDropDownValue);
            // Buttons fill column by column, with the fixed column count set elsewhere.
            _presetColorScrollView.content.GetComponent<GridLayoutGroup>().startAxis = GridLayoutGroup.Axis.Vertical;
            _presetColorScrollView.content.GetComponent<GridLayoutGroup>().constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // The first section is shown before the dropdown handler is attached, so at least one
            // section must exist.
            SetColorSectionElements(0);
            _colorSectionDropDown.OnValueChanged += SetColorSectionElements;
            _searchField.onValueChanged.AddListener((SearchOptions));
            _clearSearchButton.onClick.AddListener((ClearSearch));
        }

        public void Init()
        {
            BaseInit();
            // The theme is reapplied on every Init, while setup runs only once.
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }
        
        private void SetColorSectionElements(int index)
        {
            Singleton<ColorManager>.Instance.GetSectionDefaultContent(_colorSectionDropDownValue[index], out var sectionElementNames, out var sectionContentIds);
            SetGridButtons(sectionElementNames, sectionContentIds);
        }

        private void SetGridButtons(IEnumerable<string> sectionNames, IEnumerable<Guid> gridColors)
        {
            Clear();
            // Materializing once avoids enumerating the inputs again per index. Names and ids pair
            // by index, so ids need at least as many entries as names.
            var names = sectionNames as string[] ?? sectionNames.ToArray();
            var colors = gridColors as Guid[] ?? gridColors.ToArray();
            for (int i = 0; i < names.Count(); i++)
            {
                Button button = Instantiate(_colorSectionElementButton, _presetColorScrollView.content);
                button.gameObject.SetActive(true);
                RGB color = Singleton<ColorManager>.Instance.GetSectionElementColorFromId(colors[i]);
                // Child 0 of the prefab is the swatch image and child 1 the name label; the search
                // and click handlers rely on that layout.
                button.transform.GetChild(0).GetComponent<Image>().color = ColorTools.ToUnityColor(color);
                button.transform.GetChild(1).GetComponent<TMP_Text>().text = names[i];
                button.transform.GetChild(1).GetComponent<TMP_Text>().StyleText(TextType.Regular);
                button.onClick.AddListener(() =>
                {
                    // Reads the label at click time, and ColorSelected resolves the id from the
                    // name alone.
                    ColorSelected(button.transform.GetChild(1).GetComponent<TMP_Text>().text,
                        button.transform.GetChild(0).GetComponent<Image>().color);
                });
				
                _activeItems.Add(button);
            }
        }

        private void ClearSearch()
        {
            SearchOptions(string.Empty);
        }

        private void SearchOptions(string searchText)
        {
            // Whitespace-only input shows all buttons; otherwise labels are matched
            // case-insensitively as substrings, so "gr" keeps "Green" and "Grey".
            var inputIsNull = searchText.IsNullOrWhitespace();
            _searchField.SetTextWithoutNotify(searchText);
            _clearSearchButton?.gameObject.SetActive(!inputIsNull);
            
            foreach (var option in _activeItems)
            {
                var active = inputIsNull || option.transform.GetChild(1).GetComponent<TMP_Text>().text.ToLower().Contains(searchText.ToLower());
                option.gameObject.SetActive(active);
            }
            // Rebuilds the grid now so hidden buttons leave no gaps.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_presetColorScrollView.content);
        }

        private void SetGridButtons(IEnumerable<RGB> gridColors)
        {
            Clear();
            foreach (var color in gridColors)
            {
                // These buttons are not added to _activeItems, so search never filters them.
                var button = Instantiate(_overriddenColorButton, _presetColorScrollView.content);
                button.gameObject.SetActive(true);
                button.image.color = ColorTools.ToUnityColor(color);
                button.onClick.AddListener(() =>
                {
                    ColorSelected(button.transform.GetChild(1).GetComponent<TMP_Text>().text,
                        button.image.color);
                });
            }
        }

        private void ColorSelected(string sectionElementName, Color customColor)
        {
            // Keeps only mappings whose DataAttributeName exactly equals the selected section
            // name, case included.
            var presetSchemeMapping = Singleton<ColorManager>.Instance.PresetColorMappings.Where(x => string.Equals(x.DataAttributeName, _colorSectionDropDownValue[_colorSectionDropDown.ValueIndex])).ToList() ;
            // A mapping named Default wins; otherwise the first match is used, and with none,
            // nothing is raised. For example, mappings Custom and then Default for the section
            // resolve through Default.
            var defaultPresetSchemeMapping = presetSchemeMapping.FirstOrDefault(item => item.Name == "Default");
            if (defaultPresetSchemeMapping != null)
            {
                // The element name is the key into MappedValues, and its ContentId is what
                // listeners receive.
                var guid = defaultPresetSchemeMapping.MappedValues[sectionElementName].ContentId;
                ColorPicked?.Invoke(guid);
                return;
            }
            var presetSchemeMapping2 = presetSchemeMapping.FirstOrDefault();
            if (presetSchemeMapping2 == null) return;
            var guid2 = presetSchemeMapping2.MappedValues[sectionElementName].ContentId;
            ColorPicked?.Invoke(guid2);
        }

        private void SetTheme(IUiStyle style)
        {
            _colorSectionDropDown.SetTheme(style, DropdownStyle.Regular);
            _presetColorScrollView.StyleScrollRect(style);
            _searchField.StyleInputField(style);
            _clearSearchButton.StyleButton(style, SelectableStyle.Icon);
        }

        private void Clear()
        {
            // Every child of the content is treated as a button: its listeners are removed, then
            // the object is destroyed, which Unity completes at the end of the frame.
            _activeItems.Clear();
            foreach (Transform c in _presetColorScrollView.content) 
            {
                c.GetComponent<Button>().onClick.RemoveAllListeners();
                Destroy(c.gameObject);
            }
        }
    }
}
