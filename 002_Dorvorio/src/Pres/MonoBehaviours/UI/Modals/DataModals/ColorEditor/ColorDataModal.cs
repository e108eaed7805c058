/*
 * Drives the color editor modal, a three-tab window for browsing RGB color library sections, for
 * assigning colors to the values of map data attributes, and for listing color mappings per layer.
 * Init wires the buttons, toggles, popups and manager events. Opening the modal reloads mapped
 * colors and then color data through ColorDataModalServices, and tab clicks go through
 * SetTabButtonState and PopulateSideMenu. In the mapping tab, choosing an attribute splits its
 * values into a preset grid and a missing-color grid. Picker, library or random choices collect
 * per-value overrides in _tempColorMappingValues. Saving sends a new or edited ColorMapping to
 * ColorDataModalServices, whose completion callbacks update the ColorManager caches and the map
 * layer; selected type, attribute, edit mode and the mapping in progress are fields shared by all
 * these handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.Colors;
using Dorvorio.Pres.Factories;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.OptionsLayout;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorRgbCrud;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.HierarchyView;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.Internal.Filters;
using Dorvorio.Startup;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Random = UnityEngine.Random;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor
{
    /// <summary>
    /// Built on ModalBase. Content holds the scene references, and DataLoadingBar stays visible
    /// while the cloud color data is fetched after the modal opens.
    /// </summary>
    public class ColorDataModal : ModalBase
    {
        public ColorEditorModalContent Content;
        public UIManagerProgressBarLoop DataLoadingBar;

        /// <summary>
        /// Values of the selected attribute that already have a color, either in the current color
        /// section or, in edit mode, in the mapping being edited. GetAttributeWithPresetColor fills
        /// it and the preset grid draws it; RefreshPresetColorLayout moves entries here from the
        /// missing list.
        /// </summary>
        private readonly List<string> _attributeValueWithPresetColor = new();
        /// <summary>
        /// Values of the selected attribute with no preset color, drawn in the missing-color grid.
        /// Plain values are added without a duplicate check; hydrocarbon components are added only
        /// once each, compared case-sensitively.
        /// </summary>
        private readonly List<string> _attributeValueWithNoPresetColor = new();

        /// <summary>
        /// Created lazily by SetColorSectionOptionDrawer and reused for every attribute. Its
        /// SubOptionInputField holds the name of the mapping being created or edited.
        /// </summary>
        private ColorScheme.ColorSectionOptionDrawer _activeColorSectionOptionDrawer;
        /// <summary>
        /// Legend items of the grid built most recently; each Generate*Grid call replaces the list.
        /// </summary>
        private List<ColorLegendItem> _activeLegendItems = new();
        /// <summary>
        /// Preset-grid items currently chosen for recoloring. Membership is decided by label text
        /// in CheckLegendItemSelected, not by object identity.
        /// </summary>
        private readonly List<ColorLegendItem> _selectedLegendItems = new();

        /// <summary>
        /// Sub-layer whose DataType string matches the selected data type, or null when no
        /// MapObjectSubLayer matches; ActivateColorMap applies new mappings to it.
        /// </summary>
        private MapObjectSubLayer _selectedAttributeLayer;
        /// <summary>
        /// Both selection fields start empty, which makes SetAttributeButtonAction pick the first
        /// data type and its first attribute as the default selection.
        /// </summary>
        private string _selectedAttributeName = string.Empty;
        private string _selectedDataType = string.Empty;
        /// <summary>
        /// Set once the attribute hierarchy has been built, so that later visits to the mapping tab
        /// refresh the existing hierarchy instead of rebuilding it; Clear resets it when the modal
        /// closes.
        /// </summary>
        private bool _attributeLayoutGenerated;


        private bool _dataTypeDropDownPopulated;

        /// <summary>
        /// Missing-grid values picked to receive a color, keyed by label. Each starts with
        /// Color.gray as a placeholder until a color is chosen; the next applied color makes
        /// TransferMissingITemToPreset move every key into the preset grid.
        /// </summary>
        private readonly Dictionary<string, Color> newColorValForMissAttribute = new();
        /// <summary>
        /// True while an existing ColorMapping is being edited. It switches the save button to
        /// Update, makes CheckForPresetColorValue read the edited mapping, and makes both grids
        /// show that mapping's colors.
        /// </summary>
        private bool _isOnEditMode;
        private EventTrigger _updateRgbButtonTrigger;

        /// <summary>
        /// Either a fresh mapping with a new Guid from EnableNewColorMapUI or
        /// CreateNewSectionForMissingColor, or the existing mapping handed to EditColorMapping. Its
        /// MappedValues receive _tempColorMappingValues when it is saved.
        /// </summary>
        private ColorMapping _newColorMapping;
        /// <summary>
        /// Unsaved per-value overrides keyed by lower-cased label. Values are ColorFromColorPicker
        /// (explicit RGB) or ColorFromLibrary (library color id). Existing keys are found with a
        /// case-insensitive Contains and then indexed with ToLower, so the keys stay lower case.
        /// </summary>
        private Dictionary<string, IMappedColor> _tempColorMappingValues;

        /// <summary>
        /// Raised by ToggleStackView with the state of the stack-view toggle.
        /// </summary>
        public Action<bool> OnToggleStackView;

        public override string ModalHeader => "Color editor";
        public override Vector2 ModalSize => new Vector2(800, 550);

        /// <inheritdoc />
        public override RectTransform ClosingTarget => MainCanvas.MainTaskbar.MenuBar.GetMenuButton("Edit");

        /// <summary>
        /// Shorthand for the ColorManager singleton; other lines reach the same instance through
        /// AppManagers.Singleton directly.
        /// </summary>
        private ColorManager ColorManager => AppManagers.Singleton<ColorManager>.Instance;


        /// <summary>
        /// Called once to wire the modal. Handlers are added here and are not removed anywhere in
        /// this class, so a second call would subscribe every handler twice.
        /// </summary>
        public override void Init()
        {
            _dataTypeDropDownPopulated = false;
            Content.SelectAllPresetItemToggle.isOn = false;
            Content.SelectAllMissingItemToggle.isOn = false;


            _isOnEditMode = false;

            // Empties both legend grids so no items from a previous session remain before the
            // first tab is shown.
            ClearAttributeLayout();
            Content.ToggleStackView.isOn = false;


            // The picker popup is shared from the main canvas popups container; it is initialized
            // with InitBase before its layout and events are set.
            Content.DataModelColorPickerPopup =
                AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<DataModelColorPicker>();
            Content.DataModelColorPickerPopup.InitBase();

            Content.DataModelColorPickerPopup.GetComponent<VerticalLayoutGroup>().childAlignment =
                TextAnchor.MiddleRight;


            // Library-side RGB changes and deletions from ColorManager refresh the library grid
            // and menu through OnColorRgbUpdated and OnColorRgbDeleted.
            AppManagers.Singleton<ColorManager>.Instance.OnColorRgbUpdated += OnColorRgbUpdated;
            AppManagers.Singleton<ColorManager>.Instance.OnColorRgbDeleted += OnColorRgbDeleted;
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorRgbDeleted += RefreshLibraryContentGrid;


            Content.PresetColorContainer.gameObject.SetActive(false);
            Content.MissingColorContainer.gameObject.SetActive(false);


            // A tab is identified by its button's GameObject name, which PopulateSideMenu switches
            // on. _isOnEditMode is reset only after the tab is populated, so PopulateSideMenu
            // still sees the previous mode and does not rebuild the mapping grid when an edit was
            // in progress.
            foreach (var button in Content.TabButton)
            {
                button.onClick.AddListener(() =>
                {
                    SetTabButtonState(button.name);
                    _isOnEditMode = false;
                });
            }

            Content.CreateRgbPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                .GetPopup<CreateRgbPopup>();
            Content.CreateRgbPopup.InitBase();
            // CreateRgbButtonTrigger opens the popup for a plain new RGB color.
            // CreateSectionRgbTrigger first fills the popup with values that still lack a color in
            // the section shown in the library.
            Content.CreateRgbPopup.AddTrigger(Content.CreateRgbButtonTrigger, SubscribeRgbPopup);
            Content.CreateRgbPopup.AddTrigger(Content.CreateSectionRgbTrigger, CreateSectionRgbPopup);

            Content.SaveColorRgbButton.onClick.AddListener(SaveAllColorRgbIntTheSectionToDatabase);
            Content.ManageColorStandards.onClick.AddListener(OpenManageColorStandardsPopup);
            SetTheme(ApplicationSettings.Theme.UiStyle);

            Content.CreateColorSectionButton.onClick.AddListener(OnSaveButtonClicked);

            // The library save button is enabled exactly when ColorManager holds at least one
            // modified, unsaved preset RGB color.
            AppManagers.Singleton<ColorManager>.Instance.UnsavedModifiedPresetRGBColorChanged += () =>
            {
                Content.SaveColorRgbButton.interactable =
                    AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor.Count > 0;
            };


            // The picker passes its new visibility to ClearSelectedItems, which ignores the change
            // when the picker becomes visible and clears the selection when it hides.
            Content.DataModelColorPickerPopup.WIsVisible.OnChanged += ClearSelectedItems;
            Content.DataModelColorPickerPopup.OnColorSelected += ColorFromColorPicker;
            Content.DataModelColorPickerPopup.OnLibraryColorSelected += ColorFromLibrary;
            Content.DataModelColorPickerPopup.OnRandomButtonClicked += SetSelectedItemRandomColors;

            // SaveColorMapping reports its result through this event, so OnColorMappingSaved
            // finishes both the create path and the missing-color section path.
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnNewColorMappingAdded +=
                OnColorMappingSaved;

            Content.SelectAllPresetItemToggle.onValueChanged.AddListener(SelectAllPresetLegendItem);
            Content.SelectAllMissingItemToggle.onValueChanged.AddListener(SelectAllMissingLegendItem);

            Content.CreateNewSectionButton.onClick.AddListener(
                CreateNewSectionForMissingColor);
            Content.ToggleStackView.onValueChanged.AddListener(
                ToggleStackView);


            // Every open or close first runs Clear, which resets the layouts on close and shows
            // the first tab on open. Only opening triggers the data reload.
            IsOpen.OnChanged += open =>
            {
                Clear();

                if (open)
                {
                    DataLoadingBar.gameObject.SetActive(true);

                    // The two loads run in sequence: color data is requested only after the mapped
                    // colors arrived, and the loading bar is hidden once that second request
                    // completes, whether or not it succeeded.
                    AppManagers.Singleton<ColorDataModalServices>.Instance.GetMappedColorFromCloud(success =>
                    {
                        if (success)
                        {
                            AppManagers.Singleton<ColorDataModalServices>.Instance.GetCosmosColorData(onSuccess =>
                            {
                                if (!onSuccess)
                                {
                                    Debug.LogError("Failed to get color data from cosmos");
                                }

                                DataLoadingBar.gameObject.SetActive(false);
                            }, true);
                        }
                        else
                        {
                            Debug.LogError("Failed to get mapped color from cloud");
                        }
                    });
                }
            };
        }


        public override void SetTheme(IUiStyle style)
        {
            Content.SetTheme(style);
        }

        /// <summary>
        /// Builds the content of the tab named by buttonName and sets
        /// ColorManager.ColorDataModalState, which SetTabButtonState and OnColorMappingSaved read
        /// afterwards.
        /// </summary>
        private void PopulateSideMenu(string buttonName)
        {
            switch (buttonName)
            {
                case "Case1TabButton":
                    ColorManager.ColorDataModalState = ColorDataModalState.ViewingLibrary;
                    EnableAttributeLayout(false);

                    Content.MappingLayerMenuScrollRect.gameObject.SetActive(false);
                    Content.ColorLibraryMenuScrollRect.gameObject.SetActive(true);
                    Content.ToggleStackView.gameObject.SetActive(false);

                    // The library menu lists sections in ordinal-default alphabetical order, and
                    // each entry rebuilds the grid for its own section when clicked.
                    var sortedColorRgbSections = ColorManager.ColorRgbSections.OrderBy(item => item);

                    Content.ColorLibraryMenuScrollRect.content.GetComponent<OptionsLayout>().InitOptions(
                        sortedColorRgbSections.Select(s => new LabeledAction(s, () =>
                        {
                            GenerateLibraryColorGrid(s);
                        })));

                    // The grid first shows ColorRgbSections.First(), the first section in stored
                    // order, which need not be the first entry of the sorted menu.
                    GenerateLibraryColorGrid(ColorManager.ColorRgbSections.First());
                    SetCreateRgbButtonVisibility(false);
                    break;

                case "Case2TabButton":
                    AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState =
                        ColorDataModalState.AttributeMapping;
                    Content.ToggleStackView.gameObject.SetActive(false);
                    EnableAttributeMappingLayout(true);


                    Content.SelectAllPresetItemToggle.isOn = false;
                    Content.SelectAllMissingItemToggle.isOn = false;


                    // When the hierarchy already exists, only the mapping labels are refreshed,
                    // and the grid for the remembered selection is rebuilt unless an edit is in
                    // progress.
                    if (_attributeLayoutGenerated)
                    {
                        RefreshHierarchyListItem();
                        if (!_isOnEditMode)
                        {
                            GenerateMappingColorGrid(_selectedDataType, _selectedAttributeName);
                        }

                        break;
                    }

                    // First visit to the tab: builds the hierarchy, which also selects a default
                    // attribute and draws its grid.
                    AttributesHierarchyLayout();
                    break;

                case "Case3TabButton":
                    ColorManager.ColorDataModalState = ColorDataModalState.MappingLayers;
                    EnableAttributeLayout(false);

                    Content.MappingLayerMenuScrollRect.gameObject.SetActive(true);
                    Content.ColorLibraryMenuScrollRect.gameObject.SetActive(false);
                    // The library grid and its header are emptied, so RefreshLibraryContentGrid,
                    // which checks for an empty header, does nothing while this tab is shown.
                    Content.LibraryColorGridLayout.Clear();
                    Content.LibraryLayoutHeader.text = "";
                    Content.MappingLayerGridLayout.InitLayout(ColorManager.ColorSections);
                    break;
            }
        }


        /// <summary>
        /// Marks the clicked tab, fills its content, then shows the library editing buttons. For
        /// tenant code "Default" they appear only in the library view; for any other tenant they
        /// are always hidden.
        /// </summary>
        private void SetTabButtonState(string buttonName)
        {
            ToggleColorPickerVisibility(buttonName);
            PopulateSideMenu(buttonName);

            if (SessionManager.Instance.CurrentUserTenantCode == "Default")
            {
                Content.CreateSectionRgbTrigger.gameObject.SetActive(
                    ColorManager.ColorDataModalState == ColorDataModalState.ViewingLibrary);
                Content.SaveColorRgbButton.gameObject.SetActive(
                    ColorManager.ColorDataModalState == ColorDataModalState.ViewingLibrary);
                Content.ManageColorStandards.gameObject.SetActive(
                    ColorManager.ColorDataModalState == ColorDataModalState.ViewingLibrary);
            }
            else
            {
                Content.CreateSectionRgbTrigger.gameObject.SetActive(false);
                Content.SaveColorRgbButton.gameObject.SetActive(false);
                Content.ManageColorStandards.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Each tab button's first child acts as its active marker; only the button whose name
        /// matches stays marked.
        /// </summary>
        private void ToggleColorPickerVisibility(string buttonName)
        {
            foreach (var button in Content.TabButton)
            {
                button.transform.GetChild(0).gameObject.SetActive(button.name == buttonName);
            }
        }

        /// <summary>
        /// Leaves the mapping layout: drops pending missing-value picks, hides the create-RGB
        /// buttons, new-section input and library menu, and disables the edit button.
        /// </summary>
        private void EnableAttributeLayout(bool enable)
        {
            newColorValForMissAttribute.Clear();
            EnableAttributeMappingLayout(enable);
            SetCreateRgbButtonVisibility(false);
            ToggleEditButton(false);
            Content.NewSectionContainer.gameObject.SetActive(false);
            Content.ColorLibraryMenuScrollRect.gameObject.SetActive(false);
        }

        /// <summary>
        /// The library container and the mapping container are mutually exclusive; enabling one
        /// hides the other.
        /// </summary>
        private void EnableAttributeMappingLayout(bool enable)
        {
            Content.ColorLibraryContainer.gameObject.SetActive(!enable);
            Content.ColorMappingContainer.gameObject.SetActive(enable);
        }

        private void SetCreateRgbButtonVisibility(bool isVisible)
        {
            foreach (var button in Content.CreateRbgColorButtons)
            {
                button.gameObject.SetActive(false);
            }
        }


        /// <summary>
        /// Returns the first sub-layer whose DataType text equals datatype, cast to
        /// MapObjectSubLayer. The result is null when none matches or when the first match is
        /// another kind of sub-layer.
        /// </summary>
        private MapObjectSubLayer GetActiveMapObjectSubLayer(string datatype)
        {
            foreach (var subLayer in AppManagers.Singleton<LayerManager>.Instance.SubLayers)
            {
                if (subLayer.DataType.ToString() == datatype)
                    return subLayer as MapObjectSubLayer;
            }

            return null;
        }

        /// <summary>
        /// Prepares the footer for creating or updating a mapping. The name field is prefilled with
        /// "New " plus the attribute, and the save button label follows _isOnEditMode.
        /// </summary>
        private void EnableNewColorMapUI()
        {
            _activeColorSectionOptionDrawer.SubOptionInputField.gameObject.SetActive(true);
            //set color mapping title as the attribute Name
            _activeColorSectionOptionDrawer.SubOptionInputField.text = "New " + _selectedAttributeName;
            Content.CreateColorSectionButton.transform.GetChild(0).GetComponent<TMP_Text>().text =
                _isOnEditMode ? "Update" : "Create";


            // Passing false makes ClearSelectedItems actually clear; true would return at once.
            ClearSelectedItems(false);

            // Outside edit mode a fresh mapping is started for the selected data type and the
            // section name of the attribute, together with empty overrides. In edit mode the
            // mapping set by EditColorMapping is kept.
            if (!_isOnEditMode)
            {
                _newColorMapping = new ColorMapping(Guid.NewGuid(), _selectedDataType,
                    AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(_selectedAttributeName));
                _tempColorMappingValues = new Dictionary<string, IMappedColor>();
            }

            // Resets the unsaved-changes counter to zero, which also disables the save button.
            UpdateSelectedLegendItemCounter(0);
        }


        /// <summary>
        /// Builds the attribute hierarchy from the filter attributes: one entry per data type,
        /// listing its STRING attribute names, with SKETCH left out.
        /// </summary>
        private void AttributesHierarchyLayout()
        {
            var dataTypeDropDownOptions = new Dictionary<string, List<string>>();


            //trying to likewise get string attributes without preset color
            foreach (var item in FilterManager.Instance.AdvancedFilterAttributes.Where(x =>
                         x.FilterDataType != DataType.SKETCH.ToString()))
            {
                // Only attributes whose ValueType is STRING are offered; other value types never
                // appear in the hierarchy.
                var attr = item.Attributes.Where(x => x.ValueType == "STRING").Select(y => y.Name).ToList();

                // A data type that appears in several filter attribute sets gets all their names
                // merged into a single list.
                if (dataTypeDropDownOptions.ContainsKey(item.FilterDataType))
                    dataTypeDropDownOptions[item.FilterDataType].AddRange(attr);
                else
                    dataTypeDropDownOptions.Add(item.FilterDataType, attr);
            }


            // With no filter attributes yet, the loading bar stays shown and the build is retried
            // once when FilterManager announces available attributes.
            if (!dataTypeDropDownOptions.Any())
            {
                ToggleLoadingBar(false);

                //subscribe to data available
                FilterManager.Instance.OnAvailableFilterAttribute += RefreshAttributeHierarchyLayout;
                return;
            }

            // ToggleLoadingBar(true) means loaded: the footer and attribute values appear and the
            // loading overlay is hidden.
            ToggleLoadingBar(true);
            Content.HierarchyView.Init(dataTypeDropDownOptions);

            // Wires the list items and picks the default selection, so it must run after
            // HierarchyView.Init has created HierarchyListItems.
            SetAttributeButtonAction(Content.HierarchyView.HierarchyListItems);
            _attributeLayoutGenerated = true;
        }

        /// <summary>
        /// Runs the deferred build and unsubscribes itself, so later attribute announcements do not
        /// rebuild the hierarchy again.
        /// </summary>
        private void RefreshAttributeHierarchyLayout(List<FilterAttributes> obj)
        {
            AttributesHierarchyLayout();
            FilterManager.Instance.OnAvailableFilterAttribute -= RefreshAttributeHierarchyLayout;
        }


        /// <summary>
        /// Attribute clicks rebuild the mapping grid for the clicked type and attribute, and header
        /// clicks refresh the indicators.
        /// </summary>
        private void SetAttributeButtonAction(List<HierarchyListItem> hierarchyList)
        {
            foreach (var listItem in hierarchyList)
            {
                listItem.OnAttributeItemSelected += GenerateMappingColorGrid;
                listItem.OnAttributeButtonSelected += RefreshHierarchyButtonIndicator;
            }

            // Default selection when nothing was chosen before: the first attribute label of the
            // first list item and that item's header as the data type.
            if (_selectedAttributeName == string.Empty && _selectedDataType == string.Empty)
            {
                _selectedAttributeName = hierarchyList.First().GetFirstAttributeItem().AttributeLabel.text;
                _selectedDataType = hierarchyList.First().GetListItemHeader();
            }

            RefreshHierarchyButtonIndicator();

            if (!_isOnEditMode)
            {
                GenerateMappingColorGrid(_selectedDataType, _selectedAttributeName);
            }
        }

        /// <summary>
        /// Refreshes every list item's indicator, then enables the create/update button only while
        /// in edit mode.
        /// </summary>
        private void RefreshHierarchyButtonIndicator()
        {
            foreach (var listItem in Content.HierarchyView.HierarchyListItems)
            {
                listItem.RefreshButtonIndicator();
            }

            SetSaveButtonInteraction(_isOnEditMode);
        }

        /// <summary>
        /// Relabels each attribute button with its color section name when
        /// ColorManager.ColorSections contains it, and with "Not mapped" otherwise.
        /// </summary>
        private void RefreshHierarchyListItem()
        {
            foreach (var hierarchyList in Content.HierarchyView.HierarchyListItems)
            {
                foreach (var atrButton in hierarchyList.AttributesButtonList)
                {
                    var item = atrButton.transform.GetComponent<AttributeItemButton>();
                    var attributeName =
                        AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(item.AttributeLabel.text);
                    var getSectionName = AppManagers.Singleton<ColorManager>.Instance
                        .ColorSections
                        .Contains(attributeName)
                        ? attributeName
                        : "Not mapped";
                    item.RefreshLabel(item.AttributeLabel.text, getSectionName);
                }
            }
        }

        /// <summary>
        /// Entry point for a new attribute selection: unticks select-all, hides the missing grid
        /// and drops pending missing-value picks before the grid is rebuilt.
        /// </summary>
        private void GenerateMappingColorGrid(string dataType, string attributeName)
        {
            Content.SelectAllPresetItemToggle.isOn = false;
            Content.MissingColorContainer.gameObject.SetActive(false);
            newColorValForMissAttribute.Clear();
            SetFilterAttributeColor(dataType, attributeName);
        }

        /// <summary>
        /// Records the new selection and leaves edit mode before the drawer and grid are rebuilt,
        /// because both read these fields and _isOnEditMode.
        /// </summary>
        private void SetFilterAttributeColor(string datatype, string selectedAttribute)
        {
            SetNotificationText(false);
            _selectedAttributeLayer = GetActiveMapObjectSubLayer(datatype);
            _selectedAttributeName = selectedAttribute;
            _selectedDataType = datatype;
            _isOnEditMode = false;
            ToggleEditButton(false);
            SetColorSectionOptionDrawer(selectedAttribute);
            RefreshAttributeColorGrid();
        }

        /// <summary>
        /// Shows the footer and reuses a single option drawer for the selected attribute's color
        /// section.
        /// </summary>
        private void SetColorSectionOptionDrawer(string selectedAttribute)
        {
            Content.FooterContainer.gameObject.SetActive(true);
            // Handlers are removed from every drawer in the container before they are added again
            // below. Without this, each new selection would add another EditColorMapping and
            // AddNewMapping subscription to the same drawer.
            if (Content.ColorSectionOptionDrawerContainer.RectTr().childCount > 0)
            {
                foreach (Transform child in Content.ColorSectionOptionDrawerContainer.RectTr())
                {
                    var subOptionDrawer = child.GetComponent<ColorScheme.ColorSectionOptionDrawer>();
                    if (subOptionDrawer != null)
                    {
                        subOptionDrawer.OnSubOptionButtonClicked -= EditColorMapping;
                        subOptionDrawer.AddNewSubOption.onClick.RemoveListener(AddNewMapping);
                        subOptionDrawer.ClearSubOptionLayout();
                    }
                    else
                    {
                        Debug.Log("No subOptionDrawer found in the container");
                    }
                }
            }

            // The drawer is created only once. It is stretched across the top of the container,
            // with zero offsets, a top pivot and children in reverse order.
            if (_activeColorSectionOptionDrawer == null)
            {
                _activeColorSectionOptionDrawer =
                    Instantiate(Content.ColorSectionOptionDrawerPrefab,
                        Content.ColorSectionOptionDrawerContainer.RectTr());
                Content.ColorSectionOptionDrawerContainer.RectTr().SetDeltaWidth(150);

                _activeColorSectionOptionDrawer.RectTr().sizeDelta = Vector2.one;
                _activeColorSectionOptionDrawer.RectTr().anchorMin = new Vector2(0, 1);
                _activeColorSectionOptionDrawer.RectTr().anchorMax = new Vector2(1, 1);
                _activeColorSectionOptionDrawer.RectTr().pivot = new Vector2(0.5f, 1);
                _activeColorSectionOptionDrawer.RectTr().offsetMax = Vector2.zero;
                _activeColorSectionOptionDrawer.RectTr().offsetMin = Vector2.zero;
                _activeColorSectionOptionDrawer.GetComponent<VerticalLayoutGroup>().reverseArrangement = true;
            }


            // The drawer is keyed by the section name that ColorAttributeName derives from the
            // attribute, not by the raw attribute name, and it starts closed.
            _activeColorSectionOptionDrawer.Init(ColorManager.ColorAttributeName(selectedAttribute));
            _activeColorSectionOptionDrawer.SetDrawerOpen(false);
            _activeColorSectionOptionDrawer.gameObject.SetActive(true);

            _activeColorSectionOptionDrawer.OnSubOptionButtonClicked += EditColorMapping;
            _activeColorSectionOptionDrawer.AddNewSubOption.onClick.AddListener(AddNewMapping);
        }


        /// <summary>
        /// The edit button is enabled only while a mapping chosen in EditColorMapping is loaded.
        /// </summary>
        private void ToggleEditButton(bool isEditButtonEnable)
        {
            Content.EditColorMapButton.interactable = isEditButtonEnable;
        }

        /// <summary>
        /// True when a sub-layer was found for the selected data type and LayerManager still holds
        /// a sub-layer with that DataType; only then is a saved mapping applied to the map.
        /// </summary>
        private bool SetActiveColorMapButton()
        {
            return _selectedAttributeLayer != null &&
                   AppManagers.Singleton<LayerManager>.Instance.SubLayers.Any(subLayer =>
                       subLayer.DataType == _selectedAttributeLayer.DataType);
        }

        //reset controller on how to proceed with the new attribute without a color default mapping
        private void AddNewMapping()
        {
            // Leaves edit mode and closes the drawer; the active sub-option of the first drawer
            // item is deactivated before the grid is rebuilt from the section's preset colors.
            _isOnEditMode = false;
            _activeColorSectionOptionDrawer.SetDrawerOpen(false);

            //select first button 
            var selectSubOption = _activeColorSectionOptionDrawer.GetSubOptionLayout().LayoutUiItems.FirstOrDefault()
                .GetActiveSubOption();

            if (selectSubOption != null)
            {
                selectSubOption.DeactivateSubOption();
                selectSubOption = null;
            }

            RefreshAttributeColorGrid();
        }

        /// <summary>
        /// The same button creates a mapping outside edit mode and updates the loaded mapping
        /// inside it.
        /// </summary>
        private void OnSaveButtonClicked()
        {
            if (_isOnEditMode)
            {
                OnEditMappingButtonClicked();
            }
            else
            {
                CreateColorMapping();
            }
        }


        /// <summary>
        /// Copies the overrides into the mapping, checks them and the name, then saves
        /// asynchronously; OnColorMappingSaved handles the outcome.
        /// </summary>
        private void CreateColorMapping()
        {
            // A copy is taken so that later edits to _tempColorMappingValues do not change the
            // mapping being saved.
            _newColorMapping.MappedValues = new Dictionary<string, IMappedColor>(_tempColorMappingValues);


            // A mapping with no overrides is refused with a footer message and nothing is saved.
            if (!_newColorMapping.MappedValues.Any())
            {
                SetNotificationText(true,
                    "No attribute color has been modified. You need to override at least one to create a new color section.");
                return;
            }

            var mappingName = _activeColorSectionOptionDrawer.SubOptionInputField.text;
            // A null, empty or whitespace-only name is refused the same way.
            if (string.IsNullOrWhiteSpace(mappingName))
            {
                SetNotificationText(true,
                    "The color section name is empty. Please set a name with at least one character.");
                return;
            }


            _newColorMapping.Name = mappingName;

            _activeColorSectionOptionDrawer.SetDrawerLoading(true);
            // The drawer shows its loading state until OnNewColorMappingAdded calls back.
            AppManagers.Singleton<ColorDataModalServices>.Instance.SaveColorMapping(_newColorMapping);
        }

        /// <summary>
        /// Completion of SaveColorMapping. On failure only a message is shown; on success the
        /// mapping enters the ColorManager caches, is applied to the map when a matching layer
        /// exists, and every selection and edited marker is cleared.
        /// </summary>
        private void OnColorMappingSaved(bool success)
        {
            _activeColorSectionOptionDrawer.SetDrawerLoading(false);
            if (!success)
            {
                SetNotificationText(true, " There was an issue creating a color map for " +
                                          _newColorMapping.DataAttributeName + ". Please try again.");
                return;
            }

            // Called without edit mode, so the mapping is appended without removing an older
            // entry.
            AddUpdateColorMapping();

            SetNotificationText(true,
                "New color mapping for " + _newColorMapping.DataAttributeName +
                " has been created successfully. You can continue editing or view it in the Color set editor tab.");

            // ActivateColorMap reads _selectedAttributeLayer, so it runs only when
            // SetActiveColorMapButton has confirmed that layer.
            if (SetActiveColorMapButton())
            {
                ActivateColorMap();
                AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated
                    ?.Invoke(_newColorMapping.DataAttributeName);
            }


            ClearSelectedItems(false);
            ClearAllColorLegendItem();
            UpdateSelectedLegendItemCounter(0);
            // From the library view the new mapping is opened for editing at once, which switches
            // to the mapping tab through EditColorMapping.
            if (ColorManager.ColorDataModalState == ColorDataModalState.ViewingLibrary)
            {
                EditColorMapping(_newColorMapping);
            }

            Content.CreateColorSectionButton.targetGraphic.color = ApplicationSettings.Theme.UiStyle.Button;
        }

        /// <summary>
        /// Puts _newColorMapping into PresetColorMappings and CustomColorMappings and records it in
        /// the color settings. When isEditMode is true, the entry with the same ContentId is first
        /// taken out of PresetColorMappings and _newColorMapping is taken out of
        /// CustomColorMappings, so each list holds one copy after the re-add.
        /// </summary>
        private void AddUpdateColorMapping(bool isEditMode = false)
        {
            //if edit mode
            if (isEditMode)
            {
                var targetColorMap =
                    AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings.FirstOrDefault(item =>
                        item.ContentId == _newColorMapping.ContentId);

                if (targetColorMap != null)
                {
                    AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings.Remove(targetColorMap);
                    AppManagers.Singleton<ColorDataModalServices>.Instance.CustomColorMappings.Remove(
                        _newColorMapping);
                }
                else
                {
                    Debug.Log(
                        $"Could not find the mapping with Id {_newColorMapping.ContentId} to remove during update.");
                }
            }

            //add to preset list
            AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings.Add(_newColorMapping);
            // From here on the mapping exists in both lists whether it was created or updated.
            AppManagers.Singleton<ColorDataModalServices>.Instance.CustomColorMappings.Add(_newColorMapping);

            //include in the user color setting
            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingSetting(_newColorMapping.DataAttributeName,
                _newColorMapping.ContentId, true);
            // Registers the attribute in the user's color mapping setting after the
            // mapping-to-attribute setting above.
            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingUserSetting(_newColorMapping
                .DataAttributeName);
        }

        private void SetSaveButtonInteraction(bool active)
        {
            Content.CreateColorSectionButton.interactable = active;
        }

        /// <summary>
        /// Moves the footer up by 25 units to make room for the message and back to 0 when hiding
        /// it. A null text keeps the previous message.
        /// </summary>
        private void SetNotificationText(bool isVisible, string notificationText = null)
        {
            Content.FooterContainer.anchoredPosition = isVisible
                ? new Vector2(Content.FooterContainer.anchoredPosition.x, 25)
                : new Vector2(Content.FooterContainer.anchoredPosition.x, 0);

            Content.MappingNotificationText.gameObject.SetActive(isVisible);
            if (notificationText != null)
            {
                Content.MappingNotificationText.text = notificationText;
            }
        }


        /// <summary>
        /// Creates a section named after the new-section input for an attribute whose values have
        /// no preset colors. An empty input skips the save but still closes the input area and
        /// shows the missing-color header.
        /// </summary>
        private void CreateNewSectionForMissingColor()
        {
            if (!string.IsNullOrEmpty(Content.NewSectionInputField.text))
            {
                _activeColorSectionOptionDrawer.SubOptionInputField.text = Content.NewSectionInputField.text;
                // The name comes from the input and the mapping gets a fresh Guid; the result
                // arrives through OnColorMappingSaved like any other created mapping.
                _newColorMapping = new ColorMapping(Guid.NewGuid(),
                    _activeColorSectionOptionDrawer.SubOptionInputField.text,
                    _selectedDataType, _selectedAttributeName);

                _activeColorSectionOptionDrawer.SetDrawerLoading(true);
                AppManagers.Singleton<ColorDataModalServices>.Instance.SaveColorMapping(_newColorMapping);
            }

            Content.FooterContainer.gameObject.SetActive(true);

            Content.NewSectionContainer.gameObject.SetActive(false);
            Content.MissingColorHeader.gameObject.SetActive(true);

            // The layout two levels above the input is rebuilt at once so the hidden container's
            // space is freed in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Content.NewSectionContainer.transform.parent.parent
                .RectTr());
        }


        /// <summary>
        /// Public entry from the drawer's sub-option click. Loads an existing mapping into the
        /// mapping tab in edit mode and shows its colors in the grids.
        /// </summary>
        public void EditColorMapping(ColorMapping editColorMap)
        {
            // Overrides from any earlier session are dropped; in edit mode the new overrides are
            // merged into the loaded mapping on update.
            _tempColorMappingValues = new Dictionary<string, IMappedColor>();
            _activeColorSectionOptionDrawer.SetDrawerLoading(false);
            // The footer message is hidden only when a different mapping is opened, so a success
            // message for the same mapping stays visible.
            if (!_newColorMapping.ContentId.Equals(editColorMap.ContentId))
                SetNotificationText(false);

            _selectedDataType = editColorMap.DataType;
            _isOnEditMode = true;

            //get attribute name corresponding to the color section name
            var attributeNameOrEmpty = FilterManager.Instance
                .AdvancedFilterAttributes.FirstOrDefault(item =>
                    item.FilterDataType == _selectedDataType)?.Attributes
                .Select(item =>
                    AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(item.Name) ==
                    editColorMap.DataAttributeName
                        ? item.Name
                        : string.Empty).ToArray();


            // The attribute is found by mapping each filter attribute name of the data type
            // through ColorAttributeName and keeping the one equal to the mapping's
            // DataAttributeName. With no filter attributes for the type, the edit is abandoned
            // with a log message.
            if (attributeNameOrEmpty != null && attributeNameOrEmpty.Any())
            {
                _newColorMapping = editColorMap;
                // Of the matches, the first non-empty name becomes the selected attribute.
                _selectedAttributeName = attributeNameOrEmpty.FirstOrDefault(item => item != string.Empty);
            }
            else
            {
                Debug.Log("Could not find relevant attribute name for " + editColorMap.DataAttributeName);
                return;
            }


            ToggleEditButton(true);
            // Switching to the mapping tab here rebuilds or refreshes the hierarchy; because
            // _isOnEditMode is already true, the tab does not regenerate the grid for the previous
            // selection.
            SetTabButtonState("Case2TabButton");


            // Type and attribute are matched case-insensitively against the hierarchy labels. Only
            // when both match is the list item's selection event raised, which refreshes the
            // indicators.
            var hierarchyList = Content.HierarchyView.HierarchyListItems.FirstOrDefault(item =>
                string.Equals(item.GetListItemHeader(), editColorMap.DataType,
                    StringComparison.OrdinalIgnoreCase));

            if (hierarchyList != null)
            {
                var childAttributeItem = hierarchyList.AttributesButtonList.FirstOrDefault(item =>
                    string.Equals(
                        ColorManager.ColorAttributeName(item.transform.GetChild(0).GetComponent<TMP_Text>().text),
                        editColorMap.DataAttributeName, StringComparison.OrdinalIgnoreCase));

                if (childAttributeItem != null)
                    hierarchyList.OnAttributeButtonSelected.Invoke();
            }


            // Rebuilds the drawer and grid after edit mode is set, so CheckForPresetColorValue and
            // the grid builders read the loaded mapping's values.
            SetColorSectionOptionDrawer(_selectedAttributeName);
            RefreshAttributeColorGrid();

            _activeColorSectionOptionDrawer.SubOptionInputField.gameObject.SetActive(true);
            // The name field shows the existing mapping's name instead of the "New" prefix that
            // EnableNewColorMapUI writes.
            _activeColorSectionOptionDrawer.SubOptionInputField.text = editColorMap.Name;
        }

        /// <summary>
        /// Writes each override into the loaded mapping, replacing entries with the same key and
        /// adding new ones, takes the name from the input field, and sends the update.
        /// </summary>
        private void OnEditMappingButtonClicked()
        {
            foreach (var colorMap in _tempColorMappingValues)
            {
                _newColorMapping.MappedValues[colorMap.Key] = colorMap.Value;
            }

            //add color mapping name set in text field to color mapping 
            _newColorMapping.Name = _activeColorSectionOptionDrawer.SubOptionInputField.text;
            _activeColorSectionOptionDrawer.SetDrawerLoading(true);
            AppManagers.Singleton<ColorDataModalServices>.Instance.EditColorMapping(_newColorMapping);
            //subscribe to edit completion
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorMappingEdited -=
                OnColorMappingUpdated;
            // Removing before adding keeps at most one OnColorMappingUpdated subscription however
            // often the button is pressed.
            AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorMappingEdited +=
                OnColorMappingUpdated;
        }

        /// <summary>
        /// Completion of EditColorMapping. On success the caches are refreshed with the old entry
        /// replaced, listeners are told the mapping layer changed, and the selection, markers and
        /// counter are reset.
        /// </summary>
        private void OnColorMappingUpdated(bool success)
        {
            _activeColorSectionOptionDrawer.SetDrawerLoading(false);
            if (!success)
            {
                SetNotificationText(true, "There was an issue while updating " + _newColorMapping.Name + ".");
                return;
            }

            // Edit mode makes AddUpdateColorMapping remove the previous entry with this ContentId
            // before adding the updated mapping.
            AddUpdateColorMapping(true);

            // The success branch runs only for a mapping with a non-blank name; a blank name only
            // logs and unsubscribes.
            if (!string.IsNullOrWhiteSpace(_newColorMapping.Name))
            {
                SetNotificationText(true, "The color set was updated successfully.");

                ClearSelectedItems(false);
                ClearAllColorLegendItem();
                AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated
                    ?.Invoke(_newColorMapping.DataAttributeName);
                Content.CreateColorSectionButton.interactable = false;
                UpdateSelectedLegendItemCounter(0);
            }
            else
            {
                Debug.Log(
                    $"Mapping successfully updated with Id {_newColorMapping.ContentId} and name {_newColorMapping.Name}.");
                AppManagers.Singleton<ColorDataModalServices>.Instance.OnColorMappingEdited -=
                    OnColorMappingUpdated;
            }
        }

        /// <summary>
        /// Hands the deletion to ColorDataModalServices and logs the mapping's id and name.
        /// </summary>
        public void DeleteColorMapping(ColorMapping obj)
        {
            AppManagers.Singleton<ColorDataModalServices>.Instance.DeleteColorMapping(obj);
            Debug.Log($"Mapping successfully deleted with Id {obj.ContentId} and name {obj.Name}");
        }


        /// <summary>
        /// Picker choice for a value. A ColorRGB with a fresh Guid is built from the lower-cased
        /// value and the section name derived from the selected attribute.
        /// </summary>
        private void ColorFromColorPicker(string selectedAttributeValue, Color customColor)
        {
            var mappedRGBColor = new ColorRGB(Guid.NewGuid(),
                ColorManager.ColorAttributeName(_selectedAttributeName), selectedAttributeValue.ToLower(),
                customColor.ToRbg());

            // Only a value already picked in the missing grid gets its placeholder replaced; other
            // values are not added here.
            if (newColorValForMissAttribute.ContainsKey(selectedAttributeValue))
            {
                newColorValForMissAttribute[selectedAttributeValue] = customColor;
            }

            UpdateColorLegendItemColor(mappedRGBColor, true);
        }

        /// <summary>
        /// Library choice for a value. The library color is looked up by id and its color is
        /// recorded for a picked missing value.
        /// </summary>
        private void ColorFromLibrary(string attributeValue, Guid id)
        {
            var mappedRGBColor = ColorManager.GetSectionElementRGBFromId(id);

            if (newColorValForMissAttribute.ContainsKey(attributeValue))
            {
                newColorValForMissAttribute[attributeValue] = mappedRGBColor.Color.ToUnityColor();
            }

            UpdateColorLegendItemColor(mappedRGBColor);
        }

        /// <summary>
        /// Applies a chosen color to every selected preset item and records it as an override.
        /// Pending missing values are first moved into the preset grid, where
        /// RefreshPresetColorLayout also selects them, so they receive the color in the loop below.
        /// </summary>
        private void UpdateColorLegendItemColor(ColorRGB mappedRGBColor, bool isColorFromColorPicker = false)
        {
            //only process if there are selected color legend item

            TransferMissingITemToPreset(mappedRGBColor.Color.ToUnityColor(), isColorFromColorPicker);

            // With nothing selected after the transfer, no override is recorded and the counter is
            // left unchanged.
            if (_selectedLegendItems == null || !_selectedLegendItems.Any())
                return;

            foreach (var legendItem in _selectedLegendItems)
            {
                //reset any colors
                if (newColorValForMissAttribute.Any() && newColorValForMissAttribute.ContainsKey(legendItem
                        .GetLabelText()))
                {
                    // A label that is also a picked missing value is painted gray before its new
                    // color is applied.
                    legendItem.UpdateColorLegendItemVisual(Color.gray);
                }


                legendItem.UpdateColorLegendItemVisual(mappedRGBColor.Color.ToUnityColor());
                // Only items whose edited marker has changed become overrides.
                if (legendItem.IsEditedIndicatorChanged())
                {
                    // Existing overrides are updated in place: a picker color changes the stored
                    // RGB, and a library choice changes the stored ContentId. The override's type
                    // stays as it was first created.
                    if (_tempColorMappingValues.Keys.Contains(legendItem.GetLabelText(),
                            StringComparer.OrdinalIgnoreCase))
                    {
                        if (isColorFromColorPicker)
                        {
                            _tempColorMappingValues[legendItem.GetLabelText().ToLower()].Color = mappedRGBColor.Color;
                        }
                        else
                        {
                            _tempColorMappingValues[legendItem.GetLabelText().ToLower()].ContentId =
                                mappedRGBColor.ContentId;
                        }
                    }
                    else
                    {
                        // New overrides are stored under the lower-cased label. Picker colors keep
                        // the RGB together with the generated id; library colors keep only the
                        // library id.
                        if (isColorFromColorPicker)
                        {
                            _tempColorMappingValues.Add(legendItem.GetLabelText().ToLower(),
                                new ColorFromColorPicker(mappedRGBColor.ContentId, mappedRGBColor.Color));
                        }
                        else
                        {
                            _tempColorMappingValues.Add(legendItem.GetLabelText().ToLower(),
                                new ColorFromLibrary(mappedRGBColor.ContentId));
                        }
                    }
                }
            }

            // The counter shows how many preset-grid items carry the edited marker, not how many
            // are selected; for example, 3 edited items give "3 unsaved changes".
            var getSelectedLegendItemCount =
                Content.PresetColorGridLayout.GetActiveLegendItems().Count(item => item.IsEditedIndicatorChanged());

            UpdateSelectedLegendItemCounter(getSelectedLegendItemCount);
        }


        /// <summary>
        /// Moves each picked missing value into the preset grid, drawn with the chosen color. For a
        /// library color every pick moves; for a picker color a pick moves only when its stored
        /// color differs from the chosen one.
        /// </summary>
        private void TransferMissingITemToPreset(Color mappedColor, bool isColorFromColorPicker = false)
        {
            // Iterates a snapshot of the picked values rather than the live dictionary.
            var colorMap = new Dictionary<string, Color>(newColorValForMissAttribute);

            if (colorMap.Any())
            {
                foreach (var attributeVal in colorMap.Keys)
                {
                    if (!isColorFromColorPicker)
                    {
                        RefreshPresetColorLayout(attributeVal, mappedColor.ToRbg());
                    }
                    else
                    {
                        if (!colorMap[attributeVal].Equals(mappedColor))
                        {
                            RefreshPresetColorLayout(attributeVal, mappedColor.ToRbg());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the preset selection unless the picker just became visible. While Ctrl is held,
        /// the picker is shown again instead, so the selection survives the picker closing.
        /// </summary>
        private void ClearSelectedItems(bool dataModalIsActive)
        {
            if (dataModalIsActive)
            {
                return;
            }


            if (InputHandler.CtrlIsPressed)
            {
                Content.DataModelColorPickerPopup.SetVisible(true);
                return;
            }

            // Each selected item loses its flag and marker before the list is emptied, and both
            // select-all toggles are unticked.
            foreach (var missingLegendItem in _selectedLegendItems)
            {
                missingLegendItem.IsSelected = false;
                missingLegendItem.SetColorLegendButtonActiveIndicator(false);
            }

            _selectedLegendItems.Clear();
            Content.SelectAllPresetItemToggle.isOn = false;
            Content.SelectAllMissingItemToggle.isOn = false;
        }


        /// <summary>
        /// Toggles an item's selection. An already selected item is dropped only when Ctrl is not
        /// held. Adding the second item switches the picker to multiple selection.
        /// </summary>
        private void UpdateSelectedLegendItems(ColorLegendItem legendItem)
        {
            if (legendItem == null)
                return;

            if (CheckLegendItemSelected(legendItem))
            {
                if (!InputHandler.CtrlIsPressed)
                {
                    legendItem.IsSelected = false;
                    legendItem.SetColorLegendButtonActiveIndicator(false);
                    _selectedLegendItems.Remove(legendItem);
                }
            }
            else
            {
                legendItem.IsSelected = true;
                _selectedLegendItems.Add(legendItem);

                if (_selectedLegendItems.Count > 1)
                {
                    Content.DataModelColorPickerPopup.ColorSelectionType =
                        DataModelColorPicker.SelectionType.Multiple;
                }
            }
        }

        /// <summary>
        /// Compares labels with ordinal, case-sensitive equality, so "Sand" and "sand" count as
        /// different items.
        /// </summary>
        private bool CheckLegendItemSelected(ColorLegendItem legendItem)
        {
            if (legendItem == null)
                return false;

            return _selectedLegendItems.ToArray()
                .Where(x => string.Equals(x.GetLabelText(), legendItem.GetLabelText())).ToArray().Any();
        }

        /// <summary>
        /// For example, a count of 2 shows "2 unsaved changes" and enables the save button, while 0
        /// disables it.
        /// </summary>
        private void UpdateSelectedLegendItemCounter(int selectedLegendItemCount)
        {
            Content.SelectedLegendItemCounter.text = $"{selectedLegendItemCount} unsaved changes";

            SetSaveButtonInteraction(selectedLegendItemCount > 0);
        }

        /// <summary>
        /// Order matters: old edit-button listeners are removed, the values are split again, then
        /// both grids are rebuilt from the split.
        /// </summary>
        private void RefreshAttributeColorGrid()
        {
            UnSubscribeColorLegendItem();
            GetAttributeWithPresetColor();
            SetAttributeColorValue();
        }

        /// <summary>
        /// Splits the selected attribute's values into the preset and missing lists.
        /// </summary>
        private void GetAttributeWithPresetColor()
        {
            var attributeValues = FilterManager.Instance.AdvancedFilterAttributes
                .Where(x => x.FilterDataType == _selectedDataType)
                .SelectMany(y => y.Attributes).Where(x => x.Name == _selectedAttributeName);

            //get selected attribute name corresponding section name
            var colorSectionName = ColorManager.ColorAttributeName(_selectedAttributeName);

            //seek color preset color section name 
            var attributeNameWithPresetColor = string.Empty;
            // Preset matching is used only when the attribute's section exists in ColorManager;
            // otherwise every value counts as missing.
            if (ColorManager.TryGetColorSection(colorSectionName))
            {
                attributeNameWithPresetColor = colorSectionName;
            }


            //reset before regenerating layout
            Content.PresetColorGridLayout.Clear();
            Content.MappingLayerGridLayout.Clear();
            _attributeValueWithNoPresetColor.Clear();
            _attributeValueWithPresetColor.Clear();

            // With a section, each value of attribute.Value (an enumerable collection) is tested
            // with CheckForPresetColorValue. In edit mode that test asks the edited mapping
            // instead of the section.
            if (attributeNameWithPresetColor != string.Empty)
            {
                foreach (var attribute in attributeValues)
                {
                    foreach ( var attributeValue in (System.Collections.IEnumerable)attribute.Value)
                    {
                        var attrVal = attributeValue.ToString();
                        if (CheckForPresetColorValue(attributeNameWithPresetColor, attrVal))
                        {
                            // Preset values are kept once, compared case-insensitively.
                            if (!_attributeValueWithPresetColor.Contains(attrVal,
                                    StringComparer.OrdinalIgnoreCase))
                            {
                                // Values of the "Hydrocarbon type" section are split into
                                // components by GetHydroCarbonType; each component is sorted into
                                // the preset or missing list on its own test, whatever the test on
                                // the whole value.
                                if (attributeNameWithPresetColor == "Hydrocarbon type")
                                {
                                    GetHydroCarbonType(attrVal);
                                }
                                else
                                {
                                    _attributeValueWithPresetColor.Add(attrVal);
                                }
                            }
                        }
                        else
                        {
                            if (attributeNameWithPresetColor == "Hydrocarbon type")
                            {
                                GetHydroCarbonType(attrVal);
                            }
                            else
                            {
                                _attributeValueWithNoPresetColor.Add(attrVal);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var attribute in attributeValues)
                {
                    try
                    {
                        // DATETIME attributes contribute only two strings: the year of Range.Min
                        // followed by the year of Range.Max, formatted with the invariant culture.
                        // A range inside one year yields that year twice.
                        if (attribute.ValueType == "DATETIME")
                        {
                            var minYear = ((DateTime)attribute.Range.Min).Year;
                            var maxYear = ((DateTime)attribute.Range.Max).Year;

                            _attributeValueWithNoPresetColor.AddRange(new[] {
                                minYear.ToString(CultureInfo.InvariantCulture),
                                maxYear.ToString(CultureInfo.InvariantCulture)
                            });
                        }
                        else
                        {
                            foreach (var attributeValue in (System.Collections.IEnumerable)attribute.Value)
                            {
                                _attributeValueWithNoPresetColor.Add((attributeValue.ToString()));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(
                            "Error while casting attribute object of type " + attribute.ValueType +
                            " from filter attributes: " + e.Message);
                        // The error is logged with the value type and then rethrown, so the grid
                        // rebuild stops at that attribute.
                        throw;
                    }

                }
            }
        }

        /// <summary>
        /// Public helper that returns the distinct values of attributeName (the selected attribute
        /// when null or empty) that colorSectionName does not color. It searches filter attribute
        /// sets whose ContentType is "FilterAttributes", not just the selected data type.
        /// </summary>
        public List<string> GetAttributeValuesWithNoDefaultColors(string attributeName, string colorSectionName)
        {
            var attributeValueWithNoDefaultColors = new List<string>();

            if (string.IsNullOrEmpty(attributeName))
            {
                attributeName = _selectedAttributeName;
            }

            //get selected data attributes 
            var attributeValues = FilterManager.Instance.AdvancedFilterAttributes.Where(x =>
                    x.ContentType == "FilterAttributes")
                .SelectMany(y => y.Attributes)
                .Where(x => x.Name == attributeName);

            // An empty attribute name even after the fallback returns an empty list.
            if (attributeName != string.Empty)
            {
                foreach (var attribute in attributeValues)
                {
                    foreach ( var attributeValue in (System.Collections.IEnumerable)attribute.Value)
                    {
                        var attrVal = attributeValue.ToString();

                        //check for a preset color and seek input colorSectionName
                        if (!(ColorManager.TryGetColorSection(colorSectionName) &&
                              ColorManager.GetSectionElementNames(colorSectionName)
                                  .Contains(attrVal, StringComparer.OrdinalIgnoreCase)))
                        {
                            // For "Hydrocarbon type" only the components lacking a preset color
                            // are added, instead of the whole value.
                            if (attributeName == "Hydrocarbon type")
                            {
                                attributeValueWithNoDefaultColors.AddRange(GetHcComponentsWithoutPresetColor(attrVal));
                            }
                            else
                            {
                                attributeValueWithNoDefaultColors.Add(attrVal);
                            }
                        }
                    }
                }
            }

            // Duplicates are removed case-insensitively, keeping the first spelling; for example
            // "Sand", "sand", "Clay" with "clay" in the section yields just "Sand".
            return attributeValueWithNoDefaultColors.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Splits a hydrocarbon value, passed upper-cased, into components with MaterialFactory and
        /// keeps those the "Hydrocarbon type" section does not color.
        /// </summary>
        private List<string> GetHcComponentsWithoutPresetColor(string attributeValue)
        {
            var hcComponentsWithoutPresetColor = new List<string>();
            var hcComponents = MaterialFactory.HcTypeToComponents(attributeValue.ToUpper());
            foreach (var hcComponent in hcComponents)
            {
                if (!CheckForPresetColorValue("Hydrocarbon type", hcComponent))
                {
                    hcComponentsWithoutPresetColor.Add(hcComponent);
                }
            }

            return hcComponentsWithoutPresetColor;
        }

        /// <summary>
        /// Sorts each component of a hydrocarbon value into the preset or missing list.
        /// </summary>
        private void GetHydroCarbonType(string attributeValue)
        {
            var hcComponents = MaterialFactory.HcTypeToComponents(attributeValue.ToUpper());
            foreach (var hcComponent in hcComponents)
            {
                if (CheckForPresetColorValue("Hydrocarbon type", hcComponent))
                {
                    // Preset components are stored lower-cased after a case-insensitive duplicate
                    // check.
                    if (!_attributeValueWithPresetColor.Contains(hcComponent, StringComparer.OrdinalIgnoreCase))
                        _attributeValueWithPresetColor.Add(hcComponent.ToLower());
                }
                else
                {
                    // Missing components keep their case and are checked case-sensitively.
                    if (!_attributeValueWithNoPresetColor.Contains(hcComponent))
                        _attributeValueWithNoPresetColor.Add(hcComponent);
                }
            }
        }

        /// <summary>
        /// True when the value has a color. In edit mode the edited mapping's keys decide and the
        /// section is ignored; otherwise the section must exist and list the value, compared
        /// case-insensitively.
        /// </summary>
        private bool CheckForPresetColorValue(string colorSectionName,
            string attributeValue)
        {
            if (_isOnEditMode)
            {
                return _newColorMapping.MappedValues.Keys.Contains(attributeValue, StringComparer.OrdinalIgnoreCase);
            }

            return (ColorManager.TryGetColorSection(colorSectionName) &&
                    ColorManager.GetSectionElementNames(colorSectionName)
                        .Contains(attributeValue, StringComparer.OrdinalIgnoreCase));
        }


        /// <summary>
        /// Draws both grids for the current split and decides which footer and new-section controls
        /// are available.
        /// </summary>
        private void SetAttributeColorValue()
        {
            Content.MissingColorGridToggle.isOn = false;
            // The header reads as "<data type>: <attribute>".
            Content.PresetColorHeader.text = _selectedDataType + ": " + _selectedAttributeName;
            Content.PresetColorContainer.gameObject.SetActive(true);
            //preset color 
            if (_attributeValueWithPresetColor.Any())
            {
                // The preset grid is redrawn only when there are preset values; otherwise the
                // items cleared in GetAttributeWithPresetColor leave it empty.
                Content.PresetColorGridLayout.Clear();
                Content.PresetColorHeader.text = _selectedDataType + ": " + _selectedAttributeName;
                GenerateMappedColorGrid(Content.PresetColorGridLayout,
                    _attributeValueWithPresetColor.ToArray(), true);
            }

            //missing color
            if (_attributeValueWithNoPresetColor.Any())
            {
                // The missing-color container is shown only when at least one value lacks a color.
                Content.MissingColorContainer.gameObject.SetActive(true);
                Content.MissingColorHeader.gameObject.SetActive(true);
                Content.MissingColorHeader.text = "Missing color";
                GenerateMissingFlexColorGrid(
                    Content.MissingColorGridLayout,
                    _attributeValueWithNoPresetColor.ToArray(), true);
            }
            else
            {
                Content.MissingColorContainer.gameObject.SetActive(false);
            }

            // True when any stored mapping resolves to the same section name as the selected
            // attribute, compared case-insensitively.
            var editMapping = AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings.Any(
                x => string.Equals(
                    AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(x.DataAttributeName),
                    AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(_selectedAttributeName),
                    StringComparison.OrdinalIgnoreCase));

            if (!_isOnEditMode)
            {
                // The new-section input appears only outside edit mode and only for an attribute
                // with no preset values and no stored mapping; it is then prefilled with "New "
                // plus the attribute.
                var enableMappingInput = !(_attributeValueWithPresetColor.Any() || editMapping);


                Content.NewSectionContainer.gameObject.SetActive(enableMappingInput);
                Content.NewSectionInputField.text = enableMappingInput ? "New " + _selectedAttributeName : "";
            }
            else
            {
                Content.NewSectionContainer.gameObject.SetActive(false);
            }

            // Footer, missing-grid interaction and the new-mapping UI all depend on the same
            // condition: the attribute has preset values or a stored mapping.
            Content.FooterContainer.gameObject.SetActive(_attributeValueWithPresetColor.Any() || editMapping);
            SetLegendItemInteraction(_attributeValueWithPresetColor.Any() || editMapping);
            if (_attributeValueWithPresetColor.Any() || editMapping)
            {
                EnableNewColorMapUI();
            }
        }

        /// <summary>
        /// Builds the missing-color grid. Outside edit mode each value takes ColorManager.GetColor
        /// from its section; in edit mode the loaded mapping decides the color.
        /// </summary>
        private void GenerateMissingFlexColorGrid(ColorFlexGridLayout layout, string[] attributeValues,
            bool isEditable = false)
        {
            _activeLegendItems.Clear();
            var items = new List<NamedColor>();
            var isEditableList = new List<bool>();
            var rgb = Color.gray.ToRbg();

            var i = 0;

            var colorSectionName = ColorManager.ColorAttributeName(_selectedAttributeName);
            var colorMapping = ColorManager.PresetColorMappings.FirstOrDefault(item =>
                item.DataAttributeName == colorSectionName);

            while (i < attributeValues.Count())
            {
                var attr = attributeValues[i];
                rgb = ColorManager.GetColor(colorSectionName, attr);

                // Edit mode with a non-empty mapping: the loaded mapping's own entry wins, then
                // the stored mapping for the section, otherwise gray.
                if (_isOnEditMode && _newColorMapping.MappedValues != null &&
                    _newColorMapping.MappedValues.Any())
                {
                    if (_newColorMapping.MappedValues.ContainsKey(attr.ToLower()))
                    {
                        // A ColorFromColorPicker entry supplies its RGB, or the default when it
                        // has none; any other entry is resolved through its library ContentId.
                        rgb = _newColorMapping.MappedValues[attr.ToLower()].GetType() == typeof(ColorFromColorPicker)
                            ? _newColorMapping.MappedValues[attr.ToLower()].Color.GetValueOrDefault()
                            : ColorManager.GetSectionElementColorFromId(_newColorMapping.MappedValues[attr.ToLower()]
                                .ContentId);
                    }
                    else if (colorMapping != null &&
                             colorMapping.MappedValues.Keys.Contains(attr.ToLower()))
                    {
                        rgb = ColorManager.GetSectionElementColorFromId(colorMapping.MappedValues[attr.ToLower()]
                            .ContentId);
                    }
                    else
                    {
                        rgb = Color.gray.ToRbg();
                    }
                }


                items.Add(new NamedColor(attr, rgb.ToUnityColor()));
                isEditableList.Add(isEditable);

                i++;
            }

            // Only the items are sorted by name. Every entry of isEditableList holds the same
            // value, so the two lists still line up after sorting.
            var sortedList = items.OrderBy(x => x.Name).ToList();
            layout.InitLayout(sortedList, isEditableList);

            _activeLegendItems = layout.GetActiveLegendItems().ToList();
            foreach (var colorLegendItem in _activeLegendItems)
            {
                // Legend images are hidden on missing-color items.
                colorLegendItem.DisableLegendImage(true);
            }

            // Missing items use their EditButtonClicked callback, not the onClick listeners used
            // for preset items.
            SubscribeMissingColorEditButton(_activeLegendItems);
        }

        /// <summary>
        /// Builds the preset grid in list order, so values moved in by RefreshPresetColorLayout
        /// appear first.
        /// </summary>
        private void GenerateMappedColorGrid(ColorGridLayout layout, string[] attributeValues, bool isEditable = false)
        {
            _activeLegendItems.Clear();
            var items = new List<NamedColor>();
            var isEditableList = new List<bool>();
            var rgb = Color.gray.ToRbg();

            var i = 0;
            var colorSectionName = ColorManager.ColorAttributeName(_selectedAttributeName);
            var colorMapping = ColorManager.PresetColorMappings.FirstOrDefault(item =>
                item.DataAttributeName == colorSectionName);


            while (i < attributeValues.Count())
            {
                var attr = attributeValues[i];
                rgb = ColorManager.GetColor(colorSectionName, attr);
                // A color chosen for a value moved from the missing grid overrides the section
                // color.
                if (newColorValForMissAttribute.ContainsKey(attr))
                {
                    rgb = newColorValForMissAttribute[attr].ToRbg();
                }

                // In edit mode the same precedence as in the missing grid applies: loaded mapping,
                // then stored section mapping, then gray. This replaces even a color from
                // newColorValForMissAttribute.
                if (_isOnEditMode && _newColorMapping.MappedValues != null &&
                    _newColorMapping.MappedValues.Any())
                {
                    if (_newColorMapping.MappedValues.ContainsKey(attr.ToLower()))
                    {
                        rgb = _newColorMapping.MappedValues[attr.ToLower()].GetType() == typeof(ColorFromColorPicker)
                            ? _newColorMapping.MappedValues[attr.ToLower()].Color.GetValueOrDefault()
                            : ColorManager.GetSectionElementColorFromId(_newColorMapping.MappedValues[attr.ToLower()]
                                .ContentId);
                    }
                    else if (colorMapping != null &&
                             colorMapping.MappedValues.Keys.Contains(attr.ToLower()))
                    {
                        rgb = ColorManager.GetSectionElementColorFromId(colorMapping.MappedValues[attr.ToLower()]
                            .ContentId);
                    }
                    else
                    {
                        rgb = Color.gray.ToRbg();
                    }
                }

                items.Add(new NamedColor(attr, rgb.ToUnityColor()));
                isEditableList.Add(isEditable);

                i++;
            }


            // After InitLayout the legend items exist, so their edit buttons are wired to the
            // picker.
            layout.InitLayout(items, isEditableList);
            _activeLegendItems = layout.GetActiveLegendItems().ToList();
            SubscribeColorLegendEditButton(_activeLegendItems);
        }

        /// <summary>
        /// Fills the library grid with the colors of section s and does nothing for an unknown
        /// section name.
        /// </summary>
        private void GenerateLibraryColorGrid(string s)
        {
            if (!ColorManager.ColorRgbSections.Contains(s))
                return;

            var items = new Dictionary<Guid, NamedColor>();
            var isEditableList = new List<bool>();


            Content.LibraryLayoutHeader.text = s;
            Content.LibraryColorGridLayout.Clear();

            // Colors are matched to the section by Type with ordinal, case-sensitive equality.
            var colorList = ColorManager.PresetRGBColor.Where(item => string.Equals(item.Type, s))
                .ToList();
            foreach (var colorRgb in colorList)
            {
                // A ContentId listed more than once is shown once, from its first occurrence.
                if (!items.Keys.Contains(colorRgb.ContentId))
                {
                    items.Add(colorRgb.ContentId, new NamedColor(colorRgb.Name, colorRgb.Color.ToUnityColor()));

                    // Library colors are editable only for tenant code "Default".
                    var isEditable = SessionManager.Instance.CurrentUserTenantCode == "Default";
                    isEditableList.Add(isEditable);
                }
            }

            Content.LibraryColorGridLayout.InitLayout(items, isEditableList);
        }

        /// <summary>
        /// Dims the missing-grid toggle, search field and items to half opacity and blocks their
        /// input when isInteractable is false.
        /// </summary>
        private void SetLegendItemInteraction(bool isInteractable = false)
        {
            Content.MissingColorGridToggle.GetComponent<CanvasGroup>().alpha = isInteractable ? 1 : 0.5f;
            Content.MissingColorGridToggle.GetComponent<CanvasGroup>().blocksRaycasts = isInteractable;
            Content.MissingColorSearchField.GetComponent<CanvasGroup>().blocksRaycasts = isInteractable;
            Content.MissingColorSearchField.GetComponent<CanvasGroup>().alpha = isInteractable ? 1 : 0.5f;


            foreach (var missingColorItem in Content.MissingColorGridLayout.GetActiveLegendItems())
            {
                missingColorItem._editColorButton.interactable = isInteractable;
                missingColorItem.GetComponent<CanvasGroup>().alpha = isInteractable ? 1 : 0.5f;
            }
        }

        /// <summary>
        /// Rewires each preset item's edit button to OnColorLegendEditButtonClicked and aims the
        /// picker at both the preset and missing containers.
        /// </summary>
        private void SubscribeColorLegendEditButton(List<ColorLegendItem> activeColorLegendItems)
        {
            var legendItems = activeColorLegendItems.ToArray();
            // Clearing the picker's triggers and the buttons' listeners first keeps each button at
            // one handler after repeated rebuilds.
            Content.DataModelColorPickerPopup.ClearAllTriggers();
            foreach (var item in legendItems)
            {
                item._editColorButton.onClick.RemoveAllListeners();
            }

            Content.DataModelColorPickerPopup.TargetMultiple(new[]
            {
                Content.PresetColorContainer,
                Content.MissingColorContainer
            });
            // The picker opens to the left of its targets.
            Content.DataModelColorPickerPopup.PreferredAlignment = Core.Utils.Alignment.Left;

            foreach (var item in legendItems)
            {
                item._editColorButton.onClick.AddListener(() => { OnColorLegendEditButtonClicked(item); });
            }

            // A rebuilt grid starts with nothing selected.
            ClearSelectedItems(false);
        }

        /// <summary>
        /// A preset item's edit click. Without Ctrl the picker switches to single selection, and
        /// missing picks and preset selections are cleared; with Ctrl the item is added to or kept
        /// in the current selection.
        /// </summary>
        private void OnColorLegendEditButtonClicked(ColorLegendItem legendItem)
        {
            //remove message as color have been changed
            SetNotificationText(false);

            if (!InputHandler.CtrlIsPressed)
            {
                Content.DataModelColorPickerPopup.ColorSelectionType =
                    DataModelColorPicker.SelectionType.Single;
                foreach (var missingLegendItem in Content.MissingColorGridLayout
                             .GetActiveLegendItems())
                {
                    RefreshMissingColorItemIndicator(missingLegendItem, false);
                }

                newColorValForMissAttribute.Clear();
                ClearSelectedItems(false);
            }

            // Selection is updated before the picker is initialized with the item's label and
            // section, so the footer check below sees the new count.
            UpdateSelectedLegendItems(legendItem);
            Content.DataModelColorPickerPopup.InitializeComponent(legendItem.GetLabelText(),
                ColorManager.ColorAttributeName(_selectedAttributeName));

            Content.DataModelColorPickerPopup.SetVisible(true);
            // Footer buttons are enabled only when at most one item is selected.
            Content.DataModelColorPickerPopup.ToggleFooterButton(_selectedLegendItems.Count <= 1);

            // Every selected item shows its active marker, including those kept by a Ctrl-click.
            ResetColorLegendActiveIndicator(_selectedLegendItems);
        }

        /// <summary>
        /// Wires missing-grid items. Their picks are stored in newColorValForMissAttribute, not in
        /// _selectedLegendItems, and they move to the preset grid when a color is applied.
        /// </summary>
        private void SubscribeMissingColorEditButton(List<ColorLegendItem> activeColorLegendItems)
        {
            var legendItems = activeColorLegendItems.ToArray();

            Content.DataModelColorPickerPopup.TargetMultiple(new[]
            {
                Content.PresetColorContainer,
                Content.MissingColorContainer
            });


            foreach (var item in legendItems)
            {
                // Without Ctrl the click replaces any earlier picks; with Ctrl it adds to them.
                item.EditButtonClicked = () =>
                {
                    if (!InputHandler.CtrlIsPressed)
                    {
                        foreach (var missingLegendItem in Content.MissingColorGridLayout
                                     .GetActiveLegendItems())
                        {
                            RefreshMissingColorItemIndicator(missingLegendItem, false);
                        }

                        newColorValForMissAttribute.Clear();
                        ClearSelectedItems(false);
                    }

                    // A new pick starts with gray as a placeholder and gets its marker; clicking
                    // an already picked value keeps its stored color.
                    if (!newColorValForMissAttribute.ContainsKey(item.GetLabelText()))
                    {
                        newColorValForMissAttribute.Add(item.GetLabelText(), Color.gray);
                        //update the indicator to true 
                        RefreshMissingColorItemIndicator(item, true);
                    }


                    Content.DataModelColorPickerPopup.InitializeComponent(item.GetLabelText(),
                        ColorManager.ColorAttributeName(_selectedAttributeName));
                    Content.DataModelColorPickerPopup.SetVisible(true);
                    // Footer buttons are enabled only while at most one missing value is picked.
                    Content.DataModelColorPickerPopup.ToggleFooterButton(
                        newColorValForMissAttribute.Count <= 1);
                };
            }
        }

        /// <summary>
        /// Keeps the item's selected flag and its marker in step.
        /// </summary>
        private void RefreshMissingColorItemIndicator(ColorLegendItem item, bool isActive)
        {
            item.IsSelected = isActive;
            item.SetColorLegendButtonActiveIndicator(isActive);
        }

        /// <summary>
        /// Sets the marker on every given item, regardless of its IsSelected flag.
        /// </summary>
        private void ResetColorLegendActiveIndicator(IEnumerable<ColorLegendItem> colorLegendItems)
        {
            foreach (var item in colorLegendItems)
            {
                item.SetColorLegendButtonActiveIndicator(true);
            }
        }

        /// <summary>
        /// Moves one value from the missing list and grid into the preset list and grid with the
        /// given color. A value already in the preset list, compared case-insensitively, is left
        /// alone.
        /// </summary>
        private void RefreshPresetColorLayout(string attributeValueName, RGB rgb)
        {
            if (!_attributeValueWithPresetColor.Contains(attributeValueName, StringComparer.OrdinalIgnoreCase))
            {
                // Inserted at the front so the moved value shows first in the preset grid.
                _attributeValueWithPresetColor.InsertFirst(attributeValueName);
                _attributeValueWithNoPresetColor.Remove(attributeValueName);


                // The flex layout is marked dirty so the missing grid closes the gap left by the
                // removed item.
                Content.MissingColorGridLayout.RemoveFromMissingColorGrid(attributeValueName);
                Content.MissingColorGridLayout.GetComponent<FlexVerticalLayout>().SetLayoutDirty();

                //get legend item to update button state to edit and reincrease selected legend item
                var legendItem = Content.PresetColorGridLayout.AddToColorGrid(new NamedColor(attributeValueName,
                    rgb.ToUnityColor()), true);


                if (legendItem != null)
                {
                    // The new item gets the same edit handler as the other preset items.
                    legendItem._editColorButton.onClick.RemoveAllListeners();
                    legendItem._editColorButton.onClick.AddListener(() => { OnColorLegendEditButtonClicked(legendItem); });

                    // The moved item is selected at once, which is how UpdateColorLegendItemColor
                    // and the random color code color it in the same pass.
                    UpdateSelectedLegendItems(legendItem);
                    Content.DataModelColorPickerPopup.InitializeComponent(legendItem.GetLabelText(),
                        ColorManager.ColorAttributeName(_selectedAttributeName));
                    Content.DataModelColorPickerPopup.SetVisible(true);
                    Content.DataModelColorPickerPopup.ToggleFooterButton(_selectedLegendItems.Count <= 1);
                    ResetColorLegendActiveIndicator(_selectedLegendItems);
                }
            }
        }


        /// <summary>
        /// Ticking selects every preset item and opens the picker for multiple selection; unticking
        /// only hides the picker, which clears the selection through ClearSelectedItems.
        /// </summary>
        private void SelectAllPresetLegendItem(bool isOn)
        {
            if (isOn)
            {
                Content.DataModelColorPickerPopup.ColorSelectionType =
                    DataModelColorPicker.SelectionType.Multiple;


                // A single space is passed as the label because several values are edited at once.
                Content.DataModelColorPickerPopup.InitializeComponent(" ",
                    ColorManager.ColorAttributeName(_selectedAttributeName));


                foreach (var item in Content.PresetColorGridLayout.GetActiveLegendItems())
                {
                    // Items already flagged are skipped; the others are flagged, marked and added
                    // through UpdateSelectedLegendItems.
                    if (item.IsSelected)
                        continue;

                    item.IsSelected = true;
                    item.SetColorLegendButtonActiveIndicator(true);
                    UpdateSelectedLegendItems(item);
                }


                // Footer buttons are enabled only when at most one item ends up selected.
                Content.DataModelColorPickerPopup.ToggleFooterButton(_selectedLegendItems.Count <= 1);
                Content.DataModelColorPickerPopup.SetVisible(true);
            }
            else
            {
                Content.DataModelColorPickerPopup.SetVisible(false);
            }
        }

        /// <summary>
        /// Ticking picks every missing value with a gray placeholder and opens the picker;
        /// unticking drops all picks and the preset selection.
        /// </summary>
        private void SelectAllMissingLegendItem(bool isOn)
        {
            var items = Content.MissingColorGridLayout.GetActiveLegendItems()
                .Select(item => item.GetLabelText()).ToList();

            if (isOn)
            {
                //add element to new color mapping
                foreach (var item in items)
                {
                    // Values already picked keep their stored color.
                    if (!newColorValForMissAttribute.ContainsKey(item))
                        newColorValForMissAttribute.Add(item, Color.gray);
                }

                //set missing color selected indicator 
                foreach (var missingLegendItem in Content.MissingColorGridLayout.GetActiveLegendItems())
                {
                    RefreshMissingColorItemIndicator(missingLegendItem, true);
                }


                Content.DataModelColorPickerPopup.InitializeComponent(" ",
                    ColorManager.ColorAttributeName(_selectedAttributeName));

                // Footer buttons are enabled only when at most one missing value is picked.
                Content.DataModelColorPickerPopup.ToggleFooterButton(newColorValForMissAttribute.Count <= 1);
                Content.DataModelColorPickerPopup.SetVisible(true);
            }
            else
            {
                foreach (var missingLegendItem in Content.MissingColorGridLayout
                             .GetActiveLegendItems())
                {
                    RefreshMissingColorItemIndicator(missingLegendItem, false);
                }

                newColorValForMissAttribute.Clear();
                ClearSelectedItems(false);
            }
        }


        //random color generation color legend item
        private void SetSelectedItemRandomColors(bool setRandomColor)
        {
            // Stays 0 when called with false; GetNextDistinctColor is then never called, and only
            // the counter is refreshed.
            float goldenRatioIndex = 0;

            if (setRandomColor)
            {
                // The first hue is random in [0,1]; later hues follow from it by golden-ratio
                // steps.
                goldenRatioIndex = Random.value;
            }

            //saturation and value ranges
            var svRanges = new[]
            {
                (0.85f, 0.9f), (0.6f, 0.7f), (0.3f, 0.8f), (0.9f, 0.5f),
                (0.4f, 0.3f), (0.1f, 0.95f), (0.1f, 0.15f)
            };

            // Index into the seven saturation/value pairs, advanced once per generated color.
            var svRangeIndex = 0;

            // Function to get the next distinct color
            Color GetNextDistinctColor()
            {
                //get the next sv range
                var (s, v) = svRanges[svRangeIndex % svRanges.Length];
                // The hue is read before stepping, so the first color uses the random starting
                // hue.
                var hue = goldenRatioIndex;

                // Pairs repeat with period seven: the eighth color reuses the first pair with a
                // different hue.
                svRangeIndex++;
                // Adds the golden-ratio fraction and wraps into [0,1); for example 0.40 becomes
                // 1.018034 % 1 = 0.018034, keeping consecutive hues far apart.
                goldenRatioIndex = (goldenRatioIndex + 0.618034f) % 1;

                //totally random
                if (svRangeIndex > svRanges.Length * 2 && Random.value < 0.1f)
                    return Random.value < 0.5f ? Color.white : Color.black;

                // Converts the hue with the current saturation/value pair to RGB. From the
                // fifteenth color on, each call returns black or white instead with a 10% chance.
                return Color.HSVToRGB(hue, s, v);
            }

            if (setRandomColor)
            {
                // The first generated color goes to all picked missing values as they move into
                // the preset grid, where they are selected; the loop below then gives each
                // selected item its own color.
                TransferMissingITemToPreset(GetNextDistinctColor(), true);
            }

            foreach (var item in _selectedLegendItems)
            {
                if (setRandomColor)
                {
                    var getRandomColor = GetNextDistinctColor();
                    item.UpdateColorLegendItemVisual(getRandomColor);


                    // Each random color replaces any earlier override for the label with a picker
                    // color under a new Guid, stored under the lower-cased key.
                    if (_tempColorMappingValues.Keys.Contains(item.GetLabelText(),
                            StringComparer.OrdinalIgnoreCase))
                    {
                        _tempColorMappingValues[item.GetLabelText().ToLower()] =
                            new ColorFromColorPicker(Guid.NewGuid(), getRandomColor.ToRbg());
                    }
                    else
                    {
                        _tempColorMappingValues.Add(item.GetLabelText().ToLower(),
                            new ColorFromColorPicker(Guid.NewGuid(), getRandomColor.ToRbg()));
                    }


                    // The save button is enabled here; the counter update below sets it again from
                    // the edited-item count.
                    SetSaveButtonInteraction(true);
                }
            }


            // The counter counts edited preset items, as in UpdateColorLegendItemColor.
            var getSelectedLegendItemCount =
                Content.PresetColorGridLayout.GetActiveLegendItems()
                    .Count(activeItem => activeItem.IsEditedIndicatorChanged());

            UpdateSelectedLegendItemCounter(getSelectedLegendItemCount);
        }

        /// <summary>
        /// Makes the selected attribute the colored attribute of the map layer. It reads
        /// _selectedAttributeLayer without a null check, so callers first check
        /// SetActiveColorMapButton.
        /// </summary>
        private void ActivateColorMap()
        {
            var attributeWithPresetColor =
                _selectedAttributeLayer.ColorableAttribute.AttributeWithPresetColor.ToList();

            //legend exist just change the active attribute name
            if (attributeWithPresetColor.Contains(_selectedAttributeName))
            {
                // The attribute is already a colorable attribute: it is made active and its color
                // values are requested again from ContentManager.
                _selectedAttributeLayer.ColorableAttribute.ChangeActiveAttribute(_selectedAttributeName);
                AppManagers.Singleton<ContentManager>.Instance.GetColorAttributeValues(_selectedAttributeLayer,
                    new[] { _selectedAttributeName });
            }
            else
            {
                //add to legend
                if (!_isOnEditMode)
                {
                    // Outside edit mode the attribute is appended to a copy of the layer's list.
                    // Each sub-layer of the selected data type that is a MapObjectSubLayer then
                    // requests the values, gets the extended list and switches to the attribute.
                    attributeWithPresetColor.Add(_selectedAttributeName);
                    foreach (var subLayer in AppManagers.Singleton<LayerManager>.Instance.SubLayers)
                    {
                        if (subLayer.DataType.ToString() == _selectedDataType)
                        {
                            var mapObjectSubLayer = subLayer as MapObjectSubLayer;
                            if (mapObjectSubLayer != null)
                            {
                                AppManagers.Singleton<ContentManager>.Instance.GetColorAttributeValues(
                                    mapObjectSubLayer,
                                    new[] { _selectedAttributeName });


                                mapObjectSubLayer.ColorableAttribute.AttributeWithPresetColor =
                                    attributeWithPresetColor.ToArray();
                                mapObjectSubLayer.ColorableAttribute.ChangeActiveAttribute(
                                    _selectedAttributeName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// isLoaded true shows the footer and values and hides the loading bar and input blocker;
        /// false does the opposite.
        /// </summary>
        private void ToggleLoadingBar(bool isLoaded)
        {
            Content.FooterContainer.gameObject.SetActive(isLoaded);
            Content.AttributesValues.SetActive(isLoaded);

            Content.LoadingBar.gameObject.SetActive(!isLoaded);
            Content.DisableInteractions.SetActive(!isLoaded);
        }

        /// <summary>
        /// Forwards the stack-view toggle to whoever subscribed to OnToggleStackView.
        /// </summary>
        private void ToggleStackView(bool isOn)
        {
            OnToggleStackView?.Invoke(isOn);
        }

        private void ClearAttributeLayout()
        {
            Content.PresetColorGridLayout.Clear();
            Content.MissingColorGridLayout.Clear();
        }

        /// <summary>
        /// Called on every open or close. A closed modal drops its grids, hierarchy, drawer open
        /// states and pending hierarchy subscription; an opened modal shows the first tab button.
        /// </summary>
        private void Clear()
        {
            if (!IsOpen.Value)
            {
                Content.PresetColorContainer.gameObject.SetActive(false);
                Content.MissingColorContainer.gameObject.SetActive(false);

                ClearAttributeLayout();
                Content.HierarchyView.Clear();
                _attributeLayoutGenerated = false;
                // A new dictionary resets the remembered open state of every option drawer.
                AppManagers.Singleton<ColorDataModalServices>.Instance.ColorSectionOptionDrawerOpenState =
                    new Dictionary<string, bool>();
                FilterManager.Instance.OnAvailableFilterAttribute -= RefreshAttributeHierarchyLayout;
            }
            else
            {
                SetTabButtonState(Content.TabButton[0].name);
            }
        }

        /// <summary>
        /// Unselects every preset and missing item and resets its edited marker, as done after a
        /// successful save.
        /// </summary>
        private void ClearAllColorLegendItem()
        {
            //clear all preset color items
            var getActiveItem = Content.PresetColorGridLayout.GetActiveLegendItems();
            if (getActiveItem != null)
            {
                foreach (var item in getActiveItem)
                {
                    item.IsSelected = false;
                    item.SetColorLegendButtonActiveIndicator(false);
                    item.ChangeEditedIndicatorColor(false);
                }
            }

            //clear all missing color items
            var getMapItem = Content.MissingColorGridLayout.GetActiveLegendItems();
            if (getMapItem != null)
            {
                foreach (var item in getMapItem)
                {
                    item.IsSelected = false;
                    item.SetColorLegendButtonActiveIndicator(false);
                    item.ChangeEditedIndicatorColor(false);
                }
            }
        }


        /// <summary>
        /// Removes all edit-button listeners from both grids before they are rebuilt, so old items
        /// do not keep handlers into stale state.
        /// </summary>
        private void UnSubscribeColorLegendItem()
        {
            var getActiveItem = Content.PresetColorGridLayout.GetActiveLegendItems();
            if (getActiveItem != null)
            {
                foreach (var item in getActiveItem)
                {
                    item._editColorButton.onClick.RemoveAllListeners();
                }
            }

            var getMapItem = Content.MissingColorGridLayout.GetActiveLegendItems();
            if (getMapItem != null)
            {
                foreach (var item in getMapItem)
                {
                    item._editColorButton.onClick.RemoveAllListeners();
                }
            }
        }


        /// <summary>
        /// Handles a library color deletion: hides its grid item, drops it from the preset list and
        /// the pending edits, then rebuilds that color's section grid.
        /// </summary>
        private void OnColorRgbDeleted(ColorRGB colorRgb)
        {
            foreach (var item in Content.LibraryColorGridLayout.GetActiveLegendItems())
            {
                if (item.ColorRgbContentId.Equals(colorRgb.ContentId))
                    item.gameObject.SetActive(false);
            }


            // Matched by ContentId; a color not in PresetRGBColor is simply skipped.
            var preset = AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor
                .FirstOrDefault(item => Equals(item.ContentId, colorRgb.ContentId));
            if (preset != null)
            {
                AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor.Remove(preset);
            }
            // A pending edit for the deleted color is discarded so a later save does not send it.
            AppManagers.Singleton<ColorManager>.Instance.RemoveUnsavedModifiedPresetRGBColor(colorRgb.ContentId);

            GenerateLibraryColorGrid(colorRgb.Type);
        }

        /// <summary>
        /// When a stored mapping's DataAttributeName equals the color's Type, only that grid is
        /// rebuilt; otherwise the library menu is rebuilt from ColorRgbSections in stored order.
        /// </summary>
        private void OnColorRgbUpdated(ColorRGB colorRgb)
        {
            if (ColorManager.PresetColorMappings.FirstOrDefault(item => string.Equals(item.DataAttributeName, colorRgb.Type)) !=
                null)
            {
                GenerateLibraryColorGrid(colorRgb.Type);
                return;
            }

            Content.ColorLibraryMenuScrollRect.content.GetComponent<OptionsLayout>().InitOptions(
                ColorManager.ColorRgbSections.Select(s => new LabeledAction(s, () => { GenerateLibraryColorGrid(s); })));
        }


        /// <summary>
        /// Resets the create-RGB popup's inputs when its plain trigger fires.
        /// </summary>
        private void SubscribeRgbPopup()
        {
            Content.CreateRgbPopup.InitializeComponents();
        }

        /// <summary>
        /// Opens the standards popup with the sections sorted alphabetically and the first of them
        /// preselected.
        /// </summary>
        private void OpenManageColorStandardsPopup()
        {
            var popup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                .GetPopup<ManageColorsStandardsPopup>();
            var sortedColorSection = ColorManager.ColorRgbSections.OrderBy(item => item).ToArray();

            popup.InitDropdown("Colors Standard", sortedColorSection, sortedColorSection.First());
            popup.Show();
        }

        /// <summary>
        /// Prepares the create-RGB popup for the section shown in the library header, matched
        /// case-insensitively.
        /// </summary>
        private void CreateSectionRgbPopup()
        {
            var sectionName = ColorManager.ColorRgbSections
                .FirstOrDefault(item => string.Equals(item, Content.LibraryLayoutHeader.text,
                    StringComparison.OrdinalIgnoreCase));

            // Each entry maps an attribute (Key) to a section name (Value); every attribute mapped
            // to this section contributes its values that the section does not color.
            var getColorMappings = AppManagers.Singleton<ColorManager>.Instance.GetAttributeColorMappings();

            var missingColors = new List<string>();
            foreach (var colorMapping in getColorMappings)
            {
                if (colorMapping.Value == sectionName)
                {
                    missingColors.AddRange(GetAttributeValuesWithNoDefaultColors(colorMapping.Key,
                        sectionName));
                }
            }

            // The attribute named like the section is also searched. The combined list is not
            // de-duplicated across calls, so one value can appear once per source attribute.
            missingColors.AddRange(GetAttributeValuesWithNoDefaultColors(sectionName, sectionName));
            Content.CreateRgbPopup.PopulateMissingColors(missingColors);
            Content.CreateRgbPopup.InitializeComponents(sectionName);
        }


        /// <summary>
        /// Sends the pending RGB edits of the section shown in the library to the service and
        /// clears them from ColorManager's pending list.
        /// </summary>
        private void SaveAllColorRgbIntTheSectionToDatabase()
        {
            // Nothing to do when no edits are pending.
            if (AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor.Count == 0)
                return;

            var sectionName = ColorManager.ColorRgbSections
                .FirstOrDefault(item => string.Equals(item, Content.LibraryLayoutHeader.text,
                    StringComparison.OrdinalIgnoreCase));

            // Returns when the header matches no section, for example when it is empty after the
            // mapping-layer tab.
            if (!ColorManager.ColorRgbSections.Contains(sectionName))
                return;

            // Keeps colors of this section, compared case-insensitively, that have a pending edit.
            // Grouping by ContentId makes each color appear once even if PresetRGBColor lists it
            // twice.
            var libElements = AppManagers.Singleton<ColorManager>.Instance.PresetRGBColor
                .Where(color => string.Equals(color.Type, sectionName, StringComparison.OrdinalIgnoreCase) &&
                                AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor.Any(
                                    modifiedColor => modifiedColor.Key == color.ContentId))
                .GroupBy(color => color.ContentId)
                .Select(g => g.First())
                .ToList();

            foreach (var libElement in libElements)
            {
                // This second check is ordinal and case-sensitive against the header text, so a
                // color whose Type differs only in case is not saved here.
                if (libElement.Type != Content.LibraryLayoutHeader.text)
                {
                    Debug.Log($"Color section name mismatch. Skipping color save. ColorContentId: {libElement.ContentId} Type: {libElement.Type}");
                    continue;
                }


                //get updated color from manager
                var modifiedColor = AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor[libElement.ContentId];
                // The pending value is converted with ToRbg and written onto the library element
                // before it is sent.
                libElement.Color = modifiedColor.ToRbg();
                AppManagers.Singleton<ColorDataModalServices>.Instance.SaveColorRgb(libElement);
               
            }

            // Only colors that passed the exact header check leave the pending list.
            foreach (var item in libElements.Where(item => item.Type == Content.LibraryLayoutHeader.text))
            {
                AppManagers.Singleton<ColorManager>.Instance.RemoveUnsavedModifiedPresetRGBColor(item.ContentId);
            }

            
            // Ids still pending at this point (other sections' colours, and those skipped above) are
            // logged, and stay pending for a later save.
            if (AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor.Count > 0)
            {
                var remainingIds = string.Join(", ", AppManagers.Singleton<ColorManager>.Instance.ModifiedUnsavedPresetRGBColor.Keys);
                Debug.LogError("Failed to save the following RGB colors with ContentIds: " + remainingIds);
            }
            
            
            // Rebuilds the grid so it shows the saved colors.
            GenerateLibraryColorGrid(Content.LibraryLayoutHeader.text);
        }


        /// <summary>
        /// Rebuilds the library grid for the shown section; an empty header means no section is
        /// shown, so nothing happens.
        /// </summary>
        private void RefreshLibraryContentGrid()
        {
            if (Content.LibraryLayoutHeader.text != string.Empty)
                GenerateLibraryColorGrid(Content.LibraryLayoutHeader.text);
        }
    }
}
