using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Models.Colors;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AppManagers = Dorvorio.Core.Managers.AppManagers;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorRgbCrud
{
    /// <summary>
    /// Popup for creating a custom named colour in a section, or editing and deleting an existing
    /// one. Call InitBase once, then InitializeComponents each time it opens.
    /// </summary>
    public class CreateRgbPopup : PopupPanel
    {
        [SerializeField]
        private TMP_Text _header;

        [SerializeField]
        private TMP_Text _headerMissingColors;

        [SerializeField]
        private LabeledElement _sectionNameLabeledElement;

        [SerializeField]
        private SearchableDropdown _missingColorsDropdown;

        [SerializeField]
        private LabeledElement _colorNameLabeledElement;

        [SerializeField]
        private ColorPicker _colorPicker;

        [SerializeField]
        private Button _createButton;

        [SerializeField]
        private Image _colorPreviewImage;

        [SerializeField]
        private Button _updateButton;

        [SerializeField]
        private Button _deleteButton;

        [SerializeField]
        private RectTransform _updateDeleteContainer;

        public Action<Color> ColorRgbUpdated;

        private ColorRGB _updateColorRgb;

        private bool _isEditMode = false;

        private bool _baseInited;

        public CreateRgbPopup InitBase()
        {
            // Guard so the listeners are added only once. Calling this on every show would add
            // duplicate handlers, and one click would then create or delete the colour more than
            // once.
            if (_baseInited) return this;
            _baseInited = true;
            RectTr.sizeDelta = new Vector2(220, 350);
            PreferredAlignment = Alignment.Right;

            _colorPicker.onValueChanged.AddListener(ColorPicked);
            _createButton.onClick.AddListener(OnCreateButton);
            _updateButton.onClick.AddListener(OnUpdateButton);
            _deleteButton.onClick.AddListener(OnDeleteButton);
            // Picking a missing attribute value copies its text into the colour-name field, so a
            // new colour is named exactly after the value it will cover.
            _missingColorsDropdown.OnValueChanged += _ =>
            {
                _colorNameLabeledElement.InputFieldTmp.text = _missingColorsDropdown.ValueText;
            };
            SetTheme2(ApplicationSettings
                .Theme
                .UiStyle);

            return this;
        }

        public void PopulateMissingColors(List<string> attributesWithoutColors)
        {
            // Duplicates that differ only in letter case are collapsed, and the first spelling
            // seen is kept. For example, "Red", "red" and "Blue" give "Blue", "Red".
            attributesWithoutColors = attributesWithoutColors.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(s => s).ToList();
            _missingColorsDropdown.SetOptions(attributesWithoutColors);
        }

        private void OnDeleteButton()
        {
            // The colour is taken out of the local preset list and mapping right away.
            // HideImmediate and the deleted event run only when the service calls
            // OnColorRgbDeleted back.
            AppManagers.Singleton<ColorDataModalServices>.Instance.DeleteRgb(_updateColorRgb);
            AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.Remove(_updateColorRgb);

            var colorMapping = AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings
                .FirstOrDefault(item => item.DataAttributeName == _updateColorRgb.Type);
            colorMapping?.MappedValues.Remove(_updateColorRgb.Name);

            // This callback is assigned after DeleteRgb has been called. It therefore only runs if
            // the service raises it later than the DeleteRgb call itself.
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorRgbDeleted =
                () =>
                {
                    AppManagers.Singleton<ColorManager>.Instance.OnColorRgbDeleted?.Invoke(_updateColorRgb);
                    HideImmediate();
                };
        }

        private void OnUpdateButton()
        {
            // The mapping entry is removed under the old Type and Name before they are
            // overwritten. Once the fields change, the old entry could no longer be found.
            var colorMapping = AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings
                .FirstOrDefault(item => item.DataAttributeName == _updateColorRgb.Type);
            colorMapping?.MappedValues.Remove(_updateColorRgb.Name);

            _updateColorRgb.Name = _colorNameLabeledElement.InputFieldTmp.text;
            _updateColorRgb.Type = _sectionNameLabeledElement.InputFieldTmp.text;
            _updateColorRgb.Color = _colorPicker.CurrentColor.ToRbg();

            AppManagers.Singleton<ColorDataModalServices>.Instance.EditColorRgb(_updateColorRgb);
            AppManagers.Singleton<ColorManager>.Instance.OnColorRgbUpdated?.Invoke(_updateColorRgb);

            HideImmediate();
        }

        private void SetUpdateVisibility(bool isVisible)
        {
            _header.text = isVisible ? "Update/Delete new color" : "Create new color";
            _createButton.gameObject.SetActive(!isVisible);
            _updateDeleteContainer.gameObject.SetActive(isVisible);
        }

        private void OnCreateButton()
        {
            // A fresh Guid is used on every create, so the lookup below only finds a match if that
            // id is already in the list.
            var newColor = new ColorRGB(Guid.NewGuid(), _sectionNameLabeledElement.InputFieldTmp.text,
                    _colorNameLabeledElement.InputFieldTmp.text, _colorPreviewImage.color.ToRbg());
            newColor.IsCustom = true;
            // The colour is added to the list before saving, so it shows up at once. The saved
            // callback looks it up again and only updates its Color, so it is not added twice.
            var existingColor = AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.FirstOrDefault(item => item.ContentId.Equals(newColor.ContentId));
            if (existingColor == null)
            {
                AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.Add(newColor);
            }
                
            // The callback is set before SaveColorRgb runs, so it is already in place if the
            // service calls it during the save.
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorRgbSaved = () =>
            {
                
                var existingColor = AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.FirstOrDefault(item => Equals(item.ContentId, newColor.ContentId));
                    
                if (existingColor != null)
                {
                    existingColor.Color = newColor.Color;
                }
                else
                {
                    AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.Add(newColor);
                }
                AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingSetting(newColor.Name, newColor.ContentId);
                
                AppManagers.Singleton<ColorManager>.Instance.OnColorRgbUpdated?.Invoke(newColor);

                var colorMapping = AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings
                    .FirstOrDefault(item => item.DataAttributeName == newColor.Type);
                // Only the mapping whose DataAttributeName equals the new colour's section gets
                // the entry. If no mapping has that name, nothing is mapped there.
                colorMapping?.AddUpdateMapping(newColor.Name,
                    new ColorFromColorPicker(newColor.ContentId, newColor.Color));
                HideImmediate();
            };
                
            AppManagers.Singleton<ColorDataModalServices>.Instance.SaveColorRgb(newColor);

        }

        private void ColorPicked(Color selectedColor)
        {
            _colorPreviewImage.color = selectedColor;
            SetColorPickerColor(selectedColor);
            // ColorRgbUpdated fires only in edit mode, so listeners can preview changes to an
            // existing colour. A colour being created is never broadcast.
            if (_isEditMode)
            {
                ColorRgbUpdated?.Invoke(selectedColor);
            }
        }

        public Guid GetUpdateContentId()
        {
            // Returns Guid.Empty when no colour is being edited.
            return _updateColorRgb?.ContentId ?? Guid.Empty;
        }

        private void SetColorPickerColor(Color color)
        {
            _colorPicker.CurrentColor = color;
        }

        protected override void SetTheme2(Theme.IUiStyle style)
        {
            _sectionNameLabeledElement.SetTheme(style);
            _colorNameLabeledElement.SetTheme(style);
            ComponentStyling.StyleColorPicker(_colorPicker, style);
            ComponentStyling.StyleText(_header, Theme.TextType.Header2);
            ComponentStyling.StyleText(_headerMissingColors, Theme.TextType.Header2);
            
            ComponentStyling.StyleButton(_createButton, style);
            ComponentStyling.StyleButton(_updateButton, style);
            ComponentStyling.StyleButton(_deleteButton, style);
            _missingColorsDropdown.SetTheme(style);
        }

        /// <summary>
        /// In update mode, if no preset colour has rgbContentId, the fields and the picker keep
        /// their previous values, while the header already says update/delete.
        /// </summary>
        public void InitializeComponents(string sectionName = null, bool isUpdate = false, Guid rgbContentId = default)
        {
            SetUpdateVisibility(isUpdate);
            _isEditMode = isUpdate;
            if (isUpdate)
            {
                _updateColorRgb = AppManagers
                    .Singleton<ColorManager>
                    .Instance
                    .PresetRGBColor
                    .FirstOrDefault(item => item.ContentId == rgbContentId);
                if (_updateColorRgb != null)
                {
                    // Setting CurrentColor may trigger onValueChanged and so ColorPicked.
                    // _isEditMode is set first, so that path would already raise ColorRgbUpdated.
                    _colorPicker.CurrentColor = _updateColorRgb.Color.ToUnityColor();

                    SetInputFieldValues(_updateColorRgb.Type, _updateColorRgb.Name);
                    return;
                }
            }
            else
            {
                SetInputFieldValues(sectionName, "");
            }
        }

        private void SetInputFieldValues(string sectionName, string colorName)
        {
            _sectionNameLabeledElement.InputFieldTmp.text = sectionName;
            _colorNameLabeledElement.InputFieldTmp.text = colorName;
        }
    }
}
