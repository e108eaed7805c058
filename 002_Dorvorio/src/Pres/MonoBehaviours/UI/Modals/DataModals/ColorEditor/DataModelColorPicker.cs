/*
 * Runs a popup color chooser for one attribute value, with two tabs: a free color picker, and a
 * library picker that maps to color-section ids. InitBase wires the tab, reset, random and picker
 * events once and opens the first tab. InitializeComponent is then called per attribute to set the
 * value being edited and an optional starting color. Picks flow out through OnColorSelected with a
 * Color or OnLibraryColorSelected with a content id, both tagged with the current attribute value.
 * ToggleFooterButton switches between the random and reset footer buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class DataModelColorPicker : PopupPanel
    {
        /// <summary>
        /// Only Single lets InitializeComponent push a starting color into the preview.
        /// </summary>
        public enum SelectionType
        {
            Single,
            Multiple
        }
        
        [SerializeField] private List<Button> _tabButton;
        [SerializeField] private Button _setRandomColorButton;
        [SerializeField] private Button _resetColorButton;
        [SerializeField] private LibraryColorPicker _libraryColorPicker;
        [Space]
        [SerializeField] private Image _colorPreview;
        [SerializeField] private ColorPicker _colorPicker;
        
        public Action<string, Color> OnColorSelected = default;
        public Action<string, Guid> OnLibraryColorSelected = default;
        public Action<bool> OnRandomButtonClicked = default;
        private Action _onResetButtonClicked = default;
        
        public SelectionType ColorSelectionType = SelectionType.Single;
        public bool _baseInitialized;
        private string _attributeValue;
        private string _colorSectionName;

        public void InitBase()
        {
            if (_baseInitialized)
                return;
            _baseInitialized = true;
            foreach (var button in _tabButton)
            {
                // The foreach variable is fresh on each iteration, so each listener passes its own
                // button.
                button.onClick.AddListener(() => SetTabButtonState(button));
            }
            _libraryColorPicker.Init();
            _resetColorButton.onClick.AddListener(ResetButtonClicked);
            _libraryColorPicker.ColorPicked += LibraryColorPicked;
            _colorPicker.onValueChanged.AddListener(ColorPicked);
            _setRandomColorButton.onClick.AddListener(() => OnRandomButtonClicked?.Invoke(true));
            // The first tab button is opened by default, so the list must not be empty.
            SetTabButtonState(_tabButton[0]);
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Styles the controls this panel adds on top of the base popup.
        /// </summary>
        protected override void SetTheme2(IUiStyle style)
        {
            _setRandomColorButton.StyleButton(style, SelectableStyle.Standard);
            _resetColorButton.StyleButton(style, SelectableStyle.Standard);
            _colorPicker.StyleColorPicker(style);
        }

        /// <summary>
        /// Also stores the section name that the reset button later looks up.
        /// </summary>
        public void InitializeComponent(string attributeValue, string colorSectionName , Color defaultColor = default)
        {
            _attributeValue = attributeValue;
            _colorSectionName = colorSectionName;
            SetAttributeValue(attributeValue, defaultColor);
        }

        /// <summary>
        /// Exactly one footer button is visible: reset when true, random otherwise.
        /// </summary>
        public void ToggleFooterButton(bool isResetButtonActive)
        {
            //invert bool to set correct button active
            _setRandomColorButton.gameObject.SetActive(!isResetButtonActive);
            _resetColorButton.gameObject.SetActive(isResetButtonActive);
        }

        private void ResetButtonClicked()
        {
            // Falls back to gray when the section is missing or does not list the attribute value.
            var color = ColorTools.ToUnityColor(ColorManager.FallbackGrayColor);
            if (Singleton<ColorManager>.Instance.TryGetColorSection(_colorSectionName))
            {
                Singleton<ColorManager>.Instance.GetSectionDefaultContent(_colorSectionName, out var sectionElementNames, out var sectionContentIds);

                // Element names are matched ignoring case, and the color comes from the content id
                // at the matched name's index; for example, value "steel" with names
                // ["Wood","Steel"] uses the color of the second id.
                var comparer = StringComparer.OrdinalIgnoreCase;
                if (sectionElementNames.Contains(_attributeValue, comparer))
                {
                    var colorSectionElementIndex = Array.FindIndex(sectionElementNames, name => comparer.Equals(name, _attributeValue));
                    if (colorSectionElementIndex >= 0)
                        color = ColorTools.ToUnityColor(Singleton<ColorManager>.Instance.GetSectionElementColorFromId(sectionContentIds[colorSectionElementIndex]));
                }
            }
            
            // The preview and picker update first, then the reset callback runs, then listeners
            // receive the restored color.
            SetPreviewColor(color);
            _onResetButtonClicked?.Invoke();
            OnColorSelected?.Invoke(_attributeValue, color);
        }

        private void SetAttributeValue(string selectedAttributeValue, Color defaultColor = default)
        {
            _attributeValue = selectedAttributeValue;
            // A starting color applies only in single mode while the free picker tab is shown, and
            // only when it is not transparent black. Transparent black is also default(Color), so
            // omitting defaultColor leaves the preview unchanged.
            if (ColorSelectionType == SelectionType.Single
                && _colorPicker.gameObject.activeSelf && 
                !defaultColor.Equals(new Color(0f,0f,0f,0f)))
            {
                SetPreviewColor(defaultColor);
            }
        }

        private void ColorPicked(Color color)
        {
            SetPreviewColor(color);
            OnColorSelected?.Invoke(_attributeValue, color);
        }

        /// <summary>
        /// Library picks report the content id rather than the color, while the preview still shows
        /// that id's RGB.
        /// </summary>
        private void LibraryColorPicked(Guid mappedColorId)
        {
            RGB color = Singleton<ColorManager>.Instance.GetSectionElementColorFromId(mappedColorId);
            SetPreviewColor(ColorTools.ToUnityColor(color));
            OnLibraryColorSelected?.Invoke(_attributeValue, mappedColorId);
        }

        /// <summary>
        /// Keeps the preview swatch and the free picker showing the same color.
        /// </summary>
        private void SetPreviewColor(Color customColor)
        {
            _colorPreview.color = customColor;
            _colorPicker.CurrentColor = customColor;
        }
        
        private void SetTabButtonState(Button button)
        {
            // Indicators update for any button, but only the two names below switch which picker
            // is visible; any other name leaves both pickers as they are.
            ToggleColorPickerVisibility(button.name);
            
            switch (button.name)
            {
                case "Case1TabButton":
                    _colorPicker.transform.gameObject.SetActive(true);
                    _libraryColorPicker.transform.gameObject.SetActive(false);
                    break;
                case "Case2TabButton":
                    _libraryColorPicker.transform.gameObject.SetActive(true);
                    _colorPicker.transform.gameObject.SetActive(false);
                    break;
            }
        }

        private void ToggleColorPickerVisibility(string buttonName)
        {
            foreach (var button in _tabButton)
            {
                // A tab's first child is its selected marker, shown only on the button whose name
                // matches.
                button.transform.GetChild(0).gameObject.SetActive(button.name == buttonName);
            }
        }
        
        /// <summary>
        /// Detaches the reset, library and picker handlers, but tab and random listeners stay.
        /// _baseInitialized also stays true, so InitBase will not attach the handlers again.
        /// </summary>
        private void Clear()
        {
            _resetColorButton.onClick.RemoveListener(ResetButtonClicked);
            _libraryColorPicker.ColorPicked -= LibraryColorPicked;
            _colorPicker.onValueChanged.RemoveListener(ColorPicked);
        }
    }
}
