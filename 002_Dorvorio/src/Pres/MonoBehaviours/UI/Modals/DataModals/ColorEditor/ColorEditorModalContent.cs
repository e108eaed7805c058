/*
 * Holds the scene references for the color editor modal (side menu, color grids, mapping controls,
 * footer, popups and loading bar) and restyles them from one IUiStyle. The fields are assigned in
 * the Unity inspector, and each FormerlySerializedAs attribute lets serialized data stored under
 * the quoted name still fill the public field below it. SetTheme is the only behaviour. It hands
 * the style to child layouts and popups that theme themselves, and styles the remaining texts,
 * buttons, scroll rects and input fields directly through the shared Style* helpers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.Utils;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.HierarchyView;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorRgbCrud;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    public class ColorEditorModalContent: MonoBehaviour
    {
        [Header("Side menu")]
        public OptionsLayout SideMenuOptionsLayout;
        public ScrollRect ColorLibraryMenuScrollRect;
        [FormerlySerializedAs("_mappingLayerMenuScrollRect")]
        public ScrollRect MappingLayerMenuScrollRect;
        
        [FormerlySerializedAs("_sideMenuBg")]
        public Image SideMenuBg;
        [FormerlySerializedAs("_hierarchyView")]
        public HierarchyView.HierarchyView HierarchyView;
        [FormerlySerializedAs("_createColorSectionButton")]
        public Button CreateColorSectionButton;
        [FormerlySerializedAs("_colorLibrarySearchField")]
        public TMP_InputField ColorLibrarySearchField;
        [FormerlySerializedAs("_colorLibraryClearSearch")]
        public Button ColorLibraryClearSearch;
        [FormerlySerializedAs("_createRbgColorButtons")]
        public Button[] CreateRbgColorButtons;
        [FormerlySerializedAs("_toggleStackView")]
        public Toggle ToggleStackView;

        [Header("Colors grid")] 
        [FormerlySerializedAs("_libraryLayoutHeader")]
        public TMP_Text LibraryLayoutHeader;
        
        /// <summary>
        /// Private but serialized. SetTheme tints an Image on this same GameObject, so one must
        /// exist there.
        /// </summary>
        [SerializeField]
        private ScrollRect _presetColorScrollRect;
        [FormerlySerializedAs("_libraryColorGridLayout")]
        public ColorGridLayout LibraryColorGridLayout;
        
        /// <summary>
        /// Like the preset scroll rect, it needs an Image on its own GameObject for SetTheme to
        /// tint.
        /// </summary>
        [SerializeField]
        private ScrollRect _missingColorScrollRect;
        [FormerlySerializedAs("_presetColorGridLayout")]
        public ColorGridLayout PresetColorGridLayout;
        [FormerlySerializedAs("_missingColorGridLayout")]
        public ColorFlexGridLayout MissingColorGridLayout;
        [FormerlySerializedAs( "mappingLayerGridLayout")]
        public MappingLayerGridLayout MappingLayerGridLayout;
        [FormerlySerializedAs("_missingColorGridToggle")]
        public Toggle MissingColorGridToggle;
        
        [Header("ColorMapping")]
        [FormerlySerializedAs("_selectAllPresetItemToggle")]
        public Toggle SelectAllPresetItemToggle;
        [FormerlySerializedAs("_selectAllMissingItemToggle")]
        public Toggle SelectAllMissingItemToggle;
        public TMP_Text MappingNotificationText;
        [FormerlySerializedAs("_missingColorSearchField")]
        public TMP_InputField MissingColorSearchField;

        [Header("Container")]
        [FormerlySerializedAs("_presetColorContainer")]
        public RectTransform PresetColorContainer;
        [FormerlySerializedAs("_missingColorContainer")]
        public RectTransform MissingColorContainer;
        [FormerlySerializedAs("_colorLibraryContainer")]
        public RectTransform ColorLibraryContainer;
        [FormerlySerializedAs("_colorMappingContainer")]
        public RectTransform ColorMappingContainer;

        [Header("Text")]
        [FormerlySerializedAs("_presetColorHeader")]
        public TMP_Text PresetColorHeader;
        [FormerlySerializedAs("_missingColorHeader")]
        public TMP_Text MissingColorHeader;

        [Header("New Color Section")]
        [FormerlySerializedAs("_newSectionHeader")]
        public TMP_Text NewSectionHeader;
        [FormerlySerializedAs("_newSectionContainer")]
        public RectTransform NewSectionContainer;
        [FormerlySerializedAs("_newSectionInputField")]
        public TMP_InputField NewSectionInputField;
        [FormerlySerializedAs("_CreateNewSectionButton")]
        public Button CreateNewSectionButton;


        /// <summary>
        /// SetTheme gives every entry in Text the Regular text style and runs StyleScrollRect on
        /// every entry in ScrollRects.
        /// </summary>
        [Header("Stylables")]
        [FormerlySerializedAs("_text")]
        public TMP_Text[] Text;
        [FormerlySerializedAs("_scrollRects")]
        public ScrollRect[] ScrollRects;

        /// <summary>
        /// Each tab button's first child must carry an Image, which SetTheme tints separately from
        /// the button itself.
        /// </summary>
        [FormerlySerializedAs("_tabButton")]
        [Header("Tab buttons")]
        public List<Button> TabButton;

        [Header("Footer")]
        [FormerlySerializedAs("_footerContainer")]
        public RectTransform FooterContainer;
        [FormerlySerializedAs("_createColorMapButton")]
        public Button CreateColorMapButton;
        [FormerlySerializedAs("_editColorMapButton")]
        public Button EditColorMapButton;
        [FormerlySerializedAs("_selectedLegendItemCounter")]
        public TMP_Text SelectedLegendItemCounter;
        
        [Header("Popup")]
        [FormerlySerializedAs("createRgbPopup")]
        public CreateRgbPopup CreateRgbPopup;
        [FormerlySerializedAs("dataModelColorPickerPopup")]
        public DataModelColorPicker DataModelColorPickerPopup;
        [FormerlySerializedAs("createRgbButtonTrigger")]
        public EventTrigger CreateRgbButtonTrigger;
        public Button SaveColorRgbButton;
        public Button ManageColorStandards;
        [FormerlySerializedAs("createSectionRgbTrigger")]
        public EventTrigger CreateSectionRgbTrigger;
        [FormerlySerializedAs("selectAllToggleTrigger")]
        public EventTrigger SelectAllToggleTrigger;
        [SerializeField]
        private Image _tabButtonBorder;

        public ColorSectionOptionDrawer ColorSectionOptionDrawerPrefab;
        public GameObject ColorSectionOptionDrawerContainer;

        [Space]
        public UIManagerProgressBarLoop LoadingBar;
        public GameObject DisableInteractions;
        public GameObject AttributesValues;

        /// <summary>
        /// Applies the given style in one pass and dereferences most of the serialized references,
        /// so any of these left unassigned raises a NullReferenceException when the theme is set.
        /// Components with their own SetTheme receive the style object itself, while plain Unity
        /// controls are styled through extension helpers.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            SideMenuOptionsLayout.SetTheme(style);
            // The library and preset headers use Header2, and the missing-color header uses
            // Header3.
            LibraryLayoutHeader.StyleText(TextType.Header2);
            PresetColorHeader.StyleText(TextType.Header2);
            MissingColorHeader.StyleText(TextType.Header3);
            NewSectionHeader.StyleText(TextType.Regular);
            LibraryColorGridLayout.SetTheme(style);
            PresetColorGridLayout.SetTheme(style);
            MissingColorGridLayout.SetTheme(style);
            MappingLayerGridLayout.SetTheme(style);
            CreateRgbPopup.SetTheme(style);
            HierarchyView.SetTheme(style);
            // Relies on a fixed child layout: child 0's first child holds the checkmark Image and
            // child 1 holds the label text. Reordering the toggle's children breaks these lookups.
            ToggleStackView.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite =
                style.UiIcons.CheckboxChecked;
            ToggleStackView.transform.GetChild(1).GetComponent<TMP_Text>().StyleText(TextType.Regular);

            // The side menu background and the two grid scroll-rect backgrounds below all take
            // style.UiLight.
            SideMenuBg.color = style.UiLight;

            Text.StyleText(TextType.Regular);
            SelectedLegendItemCounter.StyleText(TextType.Regular);
            foreach (Button button in CreateRbgColorButtons)
            {
                button.StyleButton(style);
            }

            foreach (ScrollRect scrollRect in ScrollRects)
            {
                scrollRect.StyleScrollRect(style);
            }

            // These two scroll rects get a flat UiLight background here rather than going through
            // StyleScrollRect.
            _presetColorScrollRect.GetComponent<Image>().color = style.UiLight;
            _missingColorScrollRect.GetComponent<Image>().color = style.UiLight;
            // The color library menu scroll rect is styled on its own, outside the ScrollRects
            // array.
            ColorLibraryMenuScrollRect.StyleScrollRect(style);
            foreach (Button tabButton in TabButton)
            {
                tabButton.StyleButton(style);
                // The first child's Image takes UiActivePrimary after StyleButton has run on the
                // button.
                tabButton.transform.GetChild(0).gameObject.GetComponent<Image>().color = style.UiActivePrimary;
            }

            SaveColorRgbButton.StyleButton(style);
            ManageColorStandards.StyleButton(style);
            CreateColorMapButton.StyleButton(style);
            EditColorMapButton.StyleButton(style);
            // The border under the tabs takes the style's Button color, not a UI background color.
            _tabButtonBorder.color = style.Button;

            DataModelColorPickerPopup.SetTheme(style);
            CreateColorSectionButton.StyleButton(style);
            ColorLibrarySearchField.StyleInputField(style);
            // Uses the Icon selectable style instead of the default style the other buttons
            // receive.
            ColorLibraryClearSearch.StyleButton(style, SelectableStyle.Icon);
            NewSectionInputField.StyleInputField(style);
            CreateNewSectionButton.StyleButton(style);

            // Only the progress bar's main color is themed here.
            LoadingBar.StyleProgressBarMainColor(style);

        }
    }

}
