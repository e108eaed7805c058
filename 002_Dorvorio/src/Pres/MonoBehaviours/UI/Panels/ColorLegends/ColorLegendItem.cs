/*
 * Shows one color legend entry: a two-image swatch with a label, which can be edited through the
 * shared attribute color picker popup and deleted after a warning. Init must run before use and
 * may be run again on a pooled instance. It reads the ColorManager's modal state to decide
 * editability, attaches or detaches the picker trigger, stores the base colors that SetTint fades
 * from, and sizes the label according to the parent's layout. A picked color updates both images,
 * turns the edited indicator yellow, goes out through CustomColorSelected and is recorded as an
 * unsaved change in ColorManager.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.Colors;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FlexVerticalLayout = Dorvorio.Pres.MonoBehaviours.UI.Components.FlexVerticalLayout;
using Image = UnityEngine.UI.Image;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends
{
    public class ColorLegendItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private RectTransform _rectTr;
        /// <summary>
        /// Falls back to looking up the RectTransform when the serialized field was left empty.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= gameObject.GetComponent<RectTransform>();

        /// <summary>
        /// The code reads indexes 0 and 1, so at least two images are needed; index 0 is the swatch
        /// whose color is read back, and index 1 is kept in step with it.
        /// </summary>
        [SerializeField] private Image[] _image;
        [SerializeField] private TMP_Text _label;
        public Button _editColorButton;
        public EventTrigger _editColorTrigger;

        [SerializeField] private Image _editButtonOptionIcon;
        [SerializeField] private Image _legendColorChangeIndicator;

        private AttributeColorPickerPopup _customColorPickerPopupPopup;
        public Action<string, string, Color> CustomColorSelected;
        public Action EditButtonClicked;

        public bool IsSelected;
        private string _attributeName;
        public Guid ColorRgbContentId;
        public bool IsEditable;

        /// <summary>
        /// The two untinted colors that SetTint fades from, one per image; Init replaces the array.
        /// </summary>
        private Color[] _baseColor = new Color[2];
        public bool UnsavedChangesExist;
        [SerializeField] private Button _deleteButton;

        [JetBrains.Annotations.UsedImplicitly]
        private void OnEnable()
        {
        }

        private void OnDestroy()
        {
           CustomColorSelected = null;
        }

        public ColorLegendItem Init(NamedColor color, string attributeName, bool isEditable, Guid contentId)
        {
            IsSelected = false;
            // A pooled item can be initialised more than once, and the listener is added again
            // below when the item is editable, so removing it first keeps clicks from firing
            // twice.
            _editColorButton.onClick.RemoveListener(OnEditButtonClicked);
            ColorRgbContentId = contentId;
            _deleteButton.onClick.RemoveAllListeners();
            _deleteButton.onClick.AddListener(DeletePopup);

            // Only editable items in ViewingLibrary get the picker trigger and a visible delete
            // button. Every other case detaches the trigger from this item's EventTrigger and
            // hides delete. This choice uses the raw isEditable argument, not the IsEditable
            // computed below.
            if (isEditable && AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState ==
                ColorDataModalState.ViewingLibrary)
            {
                _customColorPickerPopupPopup =
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                        .GetPopup<AttributeColorPickerPopup>();
                _customColorPickerPopupPopup.InitBase();
                _customColorPickerPopupPopup.AddTrigger(_editColorTrigger, SubscribeColorPicker);
                _deleteButton.gameObject.SetActive(true);
            }
            else
            {
                _customColorPickerPopupPopup =
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                        .GetPopup<AttributeColorPickerPopup>();
                _customColorPickerPopupPopup.RemoveTrigger(_editColorTrigger);
                _deleteButton.gameObject.SetActive(false);
            }

            // MappingLayers makes an item read-only whatever the caller passed.
            IsEditable = AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState !=
                         ColorDataModalState.MappingLayers && isEditable;

            // A StrippedColor of two or more entries is used as is (only the first two are read);
            // otherwise the single color is doubled, so a length of 1 gives [Color, Color].
            if (color.StrippedColor.Length > 1)
                _baseColor = color.StrippedColor;
            else
                _baseColor = new[] { color.Color, color.Color };

            EnableUpdatedIndicator(AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState != ColorDataModalState.ViewingLibrary);
            // Full saturation, full opacity and zero duration, so the images take their base
            // colors at once.
            SetTint(1f, 1f, false);
            SetLabelText(color.Name, IsEditable);
            _editColorButton.enabled = IsEditable;

            if (IsEditable)
            {
                // Library items with a content id hide the edit button and retarget its graphic to
                // the option icon; SetTheme and SetColorLegendButtonActiveIndicator test that
                // target to choose their styling branch.
                if (!contentId.Equals(Guid.Empty) && AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState ==
                    ColorDataModalState.ViewingLibrary)
                {
                    _editColorButton.gameObject.SetActive(false);
                    _editColorButton.targetGraphic = _editButtonOptionIcon;
                    SetColorLegendButtonActiveIndicator(false);
                }

                _editColorButton.onClick.AddListener(OnEditButtonClicked);
            }

            _editColorButton.GetComponent<Image>().color = ApplicationSettings.Theme.UiStyle.UiDark;

            // Taken from the label after SetLabelText, so it holds the displayed text (capitalized
            // for read-only items), not the attributeName argument.
            _attributeName = _label.text;

            // The layout mode follows the current parent, so the item has to be parented before
            // Init.
            if (transform.parent.TryGetComponent<FlexVerticalLayout>(out _))
                AddComponentsForFlexLayout();
            else
                RemoveComponentsForFlexLayout();
            
            SetColorLegendButtonActiveIndicator(IsSelected);
            return this;
        }

        /// <summary>
        /// Components are added only when missing, so repeated Init calls do not stack
        /// ContentSizeFitters; the label wraps and overflows so its width follows its preferred
        /// size.
        /// </summary>
        private void AddComponentsForFlexLayout()
        {
            if (!gameObject.TryGetComponent<ContentSizeFitter>(out _))
            {
                gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
            
            if (!_label.gameObject.TryGetComponent<ContentSizeFitter>(out _))
            {
                _label.enableWordWrapping = true;
                _label.overflowMode = TextOverflowModes.Overflow;
                _label.gameObject.AddComponent<ContentSizeFitter>().horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }

        /// <summary>
        /// Returns the label to a fixed width of 90 with no wrapping, so text overlaps rather than
        /// widening the item.
        /// </summary>
        private void RemoveComponentsForFlexLayout()
        {
            gameObject.TryRemoveComponent<ContentSizeFitter>();
            _label.gameObject.TryRemoveComponent<ContentSizeFitter>();
            _label.transform.RectTr().sizeDelta = new Vector2(90, _label.transform.RectTr().sizeDelta.y);
            _label.enableWordWrapping = false;
            _label.overflowMode = TextOverflowModes.Overlap;
        }

        /// <summary>
        /// Toggles selection and raises EditButtonClicked in both states; only ViewingLibrary also
        /// reveals the change indicator.
        /// </summary>
        private void OnEditButtonClicked()
        {
            IsSelected = !IsSelected;

            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.ViewingLibrary)
            {
                EditButtonClicked?.Invoke();
                _legendColorChangeIndicator.gameObject.SetActive(true);
            }
            else
            {
                EditButtonClicked?.Invoke();
            }
        }

        private void DeletePopup()
        {
            // On confirm, a ColorRGB is built from the content id, an empty second argument, the
            // label-derived attribute name and the current swatch color, then handed to DeleteRgb.
            string warningLabel =
                "You will permanently delete this color. This action cannot be undone";
            AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                _deleteButton.RectTr(),
                confirmAction: () =>
                {
                    ColorRGB rgb = new ColorRGB(ColorRgbContentId, "", _attributeName, GetColorLegendActiveColor().ToRbg());
                    AppManagers.Singleton<ColorDataModalServices>.Instance.DeleteRgb(rgb);
                }, "Delete", "Cancel", warningLabel, 125f);
        }

        public void SetTheme(IUiStyle style)
        {
            _label.StyleText(TextType.Regular);
            // The button is restyled only when its target graphic has the option icon's name; the
            // indicator reset below is a no-op for read-only items.
            if (_editColorButton.targetGraphic.name == _editButtonOptionIcon.name)
            {
                _editColorButton.StyleButton(style, SelectableStyle.Standard);
            }
            SetColorLegendButtonActiveIndicator(false);
            _deleteButton.StyleButton(style, SelectableStyle.Icon);
        }

        /// <summary>
        /// In AttributeMapping, enabling shows the indicator but makes it clear, so it stays
        /// invisible until ChangeEditedIndicatorColor(true), and UnsavedChangesExist is left
        /// unchanged. In every other case, both visibility and UnsavedChangesExist follow the
        /// argument.
        /// </summary>
        public void EnableUpdatedIndicator(bool isEnable)
        {
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.AttributeMapping && isEnable)
            {
                _legendColorChangeIndicator.gameObject.SetActive(true);
                ChangeEditedIndicatorColor(false);
            }
            else
            {
                _legendColorChangeIndicator.gameObject.SetActive(isEnable);
                UnsavedChangesExist = isEnable;
            }
        }

        public void ChangeEditedIndicatorColor(bool legendItemValueChanged)
        {
            _legendColorChangeIndicator.color = legendItemValueChanged
                ? ApplicationSettings.Theme.UiStyle.UiYellow
                : Color.clear;
        }

        /// <summary>
        /// True only while the indicator holds the theme's current yellow, as set by
        /// ChangeEditedIndicatorColor(true).
        /// </summary>
        public bool IsEditedIndicatorChanged()
        {
           return _legendColorChangeIndicator.color == ApplicationSettings.Theme.UiStyle.UiYellow;
        }
        private void SetLabelText(string inputText, bool isEditable)
        {
            _label.text = isEditable ? inputText : inputText.Capitalize();
        }

        public string GetLabelText()
        {
            return _label.text;
        }

        public Color GetColorLegendActiveColor()
        {
            // Grey stands in when the first swatch image is inactive.
            return _image[0].gameObject.activeSelf ? _image[0].color : Color.grey;
        }

        /// <summary>
        /// Run through the trigger that Init registers on the popup. It seeds the picker with the
        /// current swatch color without alpha, and OnColorSelected is assigned rather than added,
        /// so only the most recently subscribed item receives picks.
        /// </summary>
        private void SubscribeColorPicker()
        {
            _customColorPickerPopupPopup.SetUseAlpha(false);
            _customColorPickerPopupPopup.SetColor(_image[0].color);
            _customColorPickerPopupPopup.OnColorSelected = SetColorPickerVisuals;
        }

        private void SetColorPickerVisuals(Color color)
        {
            UpdateColorLegendItemVisual(color);
            // Listeners receive the label in lower case, while _attributeName keeps its displayed
            // casing.
            CustomColorSelected?.Invoke(_attributeName, _label.text.ToLower(), color);
            AppManagers.Singleton<ColorManager>.Instance.AddUnsavedModifiedPresetRGBColor(ColorRgbContentId, color);
        }

        public void DisableLegendImage(bool disable)
        {
            // Hides the parent of the first swatch image and clears the indicator and the unsaved
            // flag.
            _image[0].transform.parent.gameObject.SetActive(!disable);
            EnableUpdatedIndicator(false);
        }

        public void UpdateColorLegendItemVisual(Color color)
        {
            // Colors are compared after ToRbg, so a pick that converts to the current value leaves
            // the indicator and the images untouched.
            if (!color.ToRbg().Equals(_image[0].color.ToRbg()))
            {
                ChangeEditedIndicatorColor(true);

                _image[0].color = color;
                _image[1].color = color;
            }
        }

        /// <summary>
        /// Each image fades from the gray of its base color (saturation 0) to the base itself
        /// (saturation 1), with opacity as alpha. For base red (1,0,0) the grayscale is about
        /// 0.299, so saturation 0.5 gives about (0.65,0.15,0.15). Tweened colors take 0.5 s;
        /// otherwise the duration is zero.
        /// </summary>
        public void SetTint(float saturation, float opacity, bool tween = true)
        {
            var saturatedGray0 = _baseColor[0].grayscale;
            var saturatedGray1 = _baseColor[1].grayscale;
            var gray0 = new Color(saturatedGray0, saturatedGray0, saturatedGray0);
            var gray1 = new Color(saturatedGray1, saturatedGray1, saturatedGray1);
            _image[0].DOColor(Color.Lerp(gray0, _baseColor[0], saturation).Alpha(opacity), tween ? .5f : 0f);
            _image[1].DOColor(Color.Lerp(gray1, _baseColor[1], saturation).Alpha(opacity), tween ? .5f : 0f);
        }

        internal void SetColorLegendButtonActiveIndicator(bool active)
        {
            if(!IsEditable) return;
            // Option-icon items use selectable color styles; other items color the root Image
            // directly.
            if (_editColorButton.targetGraphic == _editButtonOptionIcon)
            {
                GetComponent<Button>().SetSelectableColors(active ? SelectableStyle.Selected : SelectableStyle.Standard);
            }
            else
            {
                GetComponent<Button>().GetComponent<Image>().color = active ? ApplicationSettings.Theme.UiStyle.UiActivePrimary : ApplicationSettings.Theme.UiStyle.UiDark;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover highlighting applies only in ViewingLibrary.
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.ViewingLibrary)
            {
                GetComponent<Button>().GetComponent<Image>().color =
                    ApplicationSettings.Theme.UiStyle.UiActivePrimary;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // A selected item keeps its highlight when the pointer leaves.
            if (IsSelected) return;
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.ViewingLibrary)
            {
                GetComponent<Button>().GetComponent<Image>().color =
                    ApplicationSettings.Theme.UiStyle.UiDark;
            }
        }
    }
}
