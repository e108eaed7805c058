/*
 * Runs one collapsible section of the color editor modal, which lists the color mappings of one
 * data attribute as rearrangeable sub-options and behaves differently for each ColorDataModalState
 * held by ColorManager. Init subscribes to the drawer's expand event and the sub-option layout's
 * add and rearrange events. Building the layout merges preset and custom mappings in the order the
 * user saved. In MappingLayers state, toggling, dragging or deleting a sub-option writes
 * ColorManager settings, rebuilds the library color grid from the merged _activeColorMap and
 * raises OnMappingLayerUpdated. In AttributeMapping state only admin-visible sub-options are
 * shown, and their clicks go out through OnSubOptionButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Models.Colors;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Utils;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Theme;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor.ColorScheme
{
    public class ColorSectionOptionDrawer : MonoBehaviour
    {
        /// <summary>
        /// InitializeLayoutItems filters mappings by this drawer's label text, while settings and
        /// open state elsewhere are keyed by the Label field.
        /// </summary>
        [SerializeField] private PlainDrawerRect _drawer;
        [SerializeField] private SubOptionLayout _subOptionLayout;
        [SerializeField] private TMP_Text _colorSectionHeader;
        [SerializeField] private Button _selectButton;
        public TMP_InputField SubOptionInputField;
        public Button AddNewSubOption;
        public string Label;
        /// <summary>
        /// Display order built by InitializeLayoutItems: custom mappings in reversed saved order,
        /// with the preset named "Default" appended last.
        /// </summary>
        private readonly List<ColorMapping> _layoutItemOrder = new();
        /// <summary>
        /// Attribute value key to color, merged from every active mapping in this section.
        /// GetAllActiveDrawerColor rebuilds it, and it feeds the library color grid. Key checks use
        /// case-insensitive comparison.
        /// </summary>
        private readonly Dictionary<string, Shared.Models.Internal.Colors.RGB> _activeColorMap = new();
        private RearrangableList<ColorMapping> _subOptionColorMapping;
        
        private ColorDataModal _colorModal;
        /// <summary>
        /// Raised in AttributeMapping state when a visible sub-option is clicked, carrying that
        /// sub-option's mapping.
        /// </summary>
        public Action<ColorMapping> OnSubOptionButtonClicked;
        
        private ColorSectionSubOption _activeSubOption;

        /// <summary>
        /// Static, so it is shared by all instances and at most one drawer carries the active
        /// highlight at a time.
        /// </summary>
        private static ColorSectionOptionDrawer _activeColorSectionDrawer;

        private bool _isDrawerOpen;
        /// <summary>
        /// False while the sub-option layout is being rebuilt. Toggle and drag handlers check it so
        /// that item creation does not write settings.
        /// </summary>
        private bool _layoutInitialized = false;

        /// <summary>
        /// Calls Clear first so that a repeated Init does not leave a second expand handler or
        /// select-button listener attached.
        /// </summary>
        public void Init(string sectionName)
        {
            Clear();
            Label = sectionName;
            
            _drawer.gameObject.SetActive(false);
            _drawer.Init(sectionName);
            _drawer.gameObject.SetActive(true);
            
            _isDrawerOpen = false;
            
            _colorModal = AppManagers.UiManager.Instance.Modals.GetModal<ColorDataModal>();
            _subOptionColorMapping = new RearrangableList<ColorMapping>();
            _drawer.IsExpanded.OnValueChanged += OnDrawerExpanded;
            _subOptionLayout.OnRearrangableListRefresh += SubOptionDragged;
            _subOptionLayout.OnItemAdded += NewSubOptionAdded;
            
            // Hides the add-new row. Only opening the drawer in AttributeMapping state shows it
            // again.
            AddNewSubOption.transform.parent.gameObject.SetActive(false);
            switch (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState)
            {
                case ColorDataModalState.AttributeMapping:
                {
                    // Builds the items only once. Later Init calls reuse an already populated
                    // layout.
                    if (!_subOptionLayout.LayoutUiItems.Any())
                    {
                        InitializeLayoutItems();
                    }
                    break;
                }
                case ColorDataModalState.MappingLayers:
                {
                    // Starts this drawer without the active highlight and records it as closed in
                    // the shared open-state map.
                    ResetActiveIndicator(this);
                    AppManagers.Singleton<ColorDataModalServices>.Instance.ColorSectionOptionDrawerOpenState[sectionName] = _isDrawerOpen;
                    
                    _selectButton.gameObject.SetActive(true);
                    // In MappingLayers state the select button makes this section the active one
                    // and shows its colors, and the plain header text is hidden.
                    _selectButton.onClick.AddListener(SelectColorSectionDrawerButton);
                    _colorSectionHeader.gameObject.SetActive(false);

                    break;
                }
            }
            
            SetTheme(Startup.ApplicationSettings.Theme.UiStyle);
        }
        
        /// <summary>
        /// Restyles the drawer, the layout and every control of the section. The input field
        /// background keeps its styled hue but is forced to full opacity.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _drawer.SetTheme(style);
            ComponentStyling.StyleText(_colorSectionHeader, TextType.Regular);
            _subOptionLayout.SetTheme(style);
            ComponentStyling.StyleButton(AddNewSubOption, style, SelectableStyle.ListItem);
            ComponentStyling.StyleInputField(SubOptionInputField, style);
            Color bgColor = SubOptionInputField.GetComponent<Image>().color.Alpha(1f);
            SubOptionInputField.GetComponent<Image>().color = bgColor;
            
            ComponentStyling.StyleButton(_selectButton, style);
        }

        /// <summary>
        /// Handler for a layout rearrange refresh. It acts only in MappingLayers state and only
        /// after the layout is built.
        /// </summary>
        private void SubOptionDragged()
        {
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState != ColorDataModalState.MappingLayers)
            {
                // skip for data color attribute mapping
                return;
            }

            if (!_layoutInitialized)
            {
                // Skip if the layout has not been initialized
                return;
            }

            // The drag is credited to the first item that reports it is being dragged. If none
            // reports it, nothing is saved.
            ColorSectionSubOption draggedSubOption = _subOptionLayout.LayoutUiItems
                .FirstOrDefault(item => item.GetDraggedSubOption());

            if (draggedSubOption == null)
            {
                return;
            }

            if (!_layoutInitialized)
            {
                // Skip if the layout has not been initialized
                return;
            }
            
            // Saving the new order first means the grid rebuild and the layer update below see the
            // new order.
            RearrangeColorMappingUserSettings();
            
            // For custom mapping refresh the library color grid and map layers render
            RefreshLibraryColorGrid(draggedSubOption.ColorMap.Mapping);
            AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated?.Invoke(draggedSubOption.ColorMap.Mapping.DataAttributeName);
        }

        /// <summary>
        /// Stores the current on-screen order as this section's local user setting. The list is
        /// reversed before saving because InitializeLayoutItems reverses the saved order for
        /// display. For example, saved keys A,B,C are shown as C,B,A, and that display saves back
        /// as A,B,C. Each key stores the item's current toggle value.
        /// </summary>
        private void RearrangeColorMappingUserSettings()
        {
            ColorMappingLocalSettings previousLocalSetting = AppManagers.Singleton<ColorManager>.Instance.GetSectionLocalSetting(Label);
            int localSettingIndex = AppManagers.Singleton<ColorManager>.Instance.ColorMappingLocalSetting.IndexOf(previousLocalSetting);
            
            List<ColorMapping> layoutList = new(_subOptionLayout.GetRearrangableList());
            layoutList.Reverse();
            
            // Create updated user settings based on rearranged list
            ColorMappingLocalSettings updatedLocalSetting = new ColorMappingLocalSettings(Label, new Dictionary<Guid, bool>());
            foreach (ColorMapping colorMapping in layoutList)
            {
                var matchingItem = _subOptionLayout.LayoutUiItems
                    .FirstOrDefault(item => item.ColorMap.Mapping.ContentId.Equals(colorMapping.ContentId));

                if (matchingItem != null)
                {
                    // If a content id appears more than once, only its first occurrence and toggle
                    // value are kept.
                    if (!updatedLocalSetting.ColorSectionLocalUserSetting.ContainsKey(colorMapping.ContentId))
                    {
                        updatedLocalSetting.ColorSectionLocalUserSetting.Add(colorMapping.ContentId, matchingItem.GetToggleValue());
                    }
                }
            }

            // An empty result means no layout items matched, and the stored setting is left
            // untouched.
            if (!updatedLocalSetting.ColorSectionLocalUserSetting.Any())
            {
                // Sub-option layout was not initialized yet
                return;
            }
            
            // A negative index means the section's current setting is not in the list, so nothing
            // is replaced or saved.
            if (localSettingIndex < 0)
            {
                return;
            }
            // The old entry is removed and the new one appended, so the updated setting moves to
            // the end of the list.
            AppManagers.Singleton<ColorManager>.Instance.ColorMappingLocalSetting.RemoveAt(localSettingIndex);
            AppManagers.Singleton<ColorManager>.Instance.ColorMappingLocalSetting.Add(updatedLocalSetting);
            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingUserSetting(previousLocalSetting.SectionName);
        }

        public void SetDrawerOpen(bool isOpen)
        {
            _drawer.SetOpen(isOpen);
        }
        
        /// <summary>
        /// Rebuilds the sub-options from scratch. The flag stays false until the layout holds
        /// items, so toggle states applied while items are added are not written back.
        /// </summary>
        private void InitializeLayoutItems()
        {
            _layoutInitialized = false;
            ClearSubOptionLayout();

            AppManagers.Singleton<ColorDataModalServices>.Instance.ColorSectionOptionDrawerOpenState[Label] = _isDrawerOpen;

            // Extract relevant values
            var defaultItems = AppManagers.Singleton<ColorManager>.Instance.PresetColorMappings
                .Where(x => string.Equals(x.DataAttributeName, _drawer.Label.text, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // The preset named exactly "Default" is always placed at the bottom of the list, after
            // the custom mappings.
            var defaultColorMap = defaultItems.FirstOrDefault(colorMap => colorMap.Name == "Default");
            
            var customItems = AppManagers.Singleton<ColorDataModalServices>.Instance.CustomColorMappings
                .Where(x => string.Equals(x.DataAttributeName, _drawer.Label.text, StringComparison.OrdinalIgnoreCase))
                .ToList();
            
            var colorMappingLocalSetting = AppManagers.Singleton<ColorManager>.Instance.ColorMappingLocalSetting
                .FirstOrDefault(x => string.Equals(x.SectionName, _drawer.Label.text, StringComparison.OrdinalIgnoreCase));

            _layoutItemOrder.Clear();
            
            if (colorMappingLocalSetting != null)
            {
                // Get the order of keys from colorMappingSetting
                var userSettingOrder = colorMappingLocalSetting.ColorSectionLocalUserSetting.Keys.ToList();

                // Sort custom items based on the order of colorMappingSetting keys
                var sortedCustomItems = customItems
                    .OrderBy(map => 
                    {
                        // OrderBy is stable. Ids missing from the saved keys keep their relative
                        // order and go to the end. For example, keys B,A with custom items A,C,B
                        // give B,A,C.
                        int index = userSettingOrder.IndexOf(map.ContentId);
                        return index >= 0 ? index : int.MaxValue; // Handle missing keys by placing them at the end
                    }).ToList();
                
                _layoutItemOrder.AddRange(sortedCustomItems);
            }
            else
            {
                _layoutItemOrder.AddRange(customItems);
            }

            // Reversal puts the first saved key at the bottom. For example, B,A,C becomes C,A,B,
            // and then Default is appended after it.
            _layoutItemOrder.Reverse();
            
            if (defaultColorMap != null && !_layoutItemOrder.Contains(defaultColorMap))
            {
                _layoutItemOrder.Add(defaultColorMap);
            }

            // With no preset Default and no custom mapping, the layout is cleared and the flag
            // stays false.
            if (_layoutItemOrder.Any())
            {
                _subOptionColorMapping = new RearrangableList<ColorMapping>(_layoutItemOrder);
                _subOptionLayout.Init(_subOptionColorMapping);
                _layoutInitialized = true;

                // In AttributeMapping state, any sub-option whose permission check returns true
                // keeps the drawer waiting for permission loads. Otherwise loading ends and the
                // toggle button is enabled right away.
                bool hasPermissionForMappingAttribute = false;
                // on attribute mapping state, check permissions on custom mapping attributes
                if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.AttributeMapping)
                {
                    List<ColorSectionSubOption> customMapSubOptions = _subOptionLayout.LayoutUiItems.ToList();
                    foreach (var subOption in customMapSubOptions)
                    {
                        hasPermissionForMappingAttribute |= subOption.CheckPermissionForMappingAttribute();
                        if (subOption.ColorMap.Mapping.Name != "Default")
                        {
                            // Only non-Default mappings subscribe, which is why the loaded count
                            // below may fall one short of the total.
                            subOption.ColorMap.PermissionLoader.OnGotPermissions += IsAllSubOptionPermissionLoaded;
                        }
                    }

                    if (!hasPermissionForMappingAttribute)
                    {
                        _drawer.SetIsLoading(false);
                        _drawer.SetToggleButtonInteraction(true);
                    }
                }
            }
            else
            {
                ClearSubOptionLayout();
            }
        }

        /// <summary>
        /// Called each time a sub-option's permissions arrive. It proceeds once the loaded count
        /// reaches the total minus one. For example, with 4 items it proceeds at 3 loaded. It then
        /// ends loading, enables the toggle button and unsubscribes from every loader so it does
        /// not run again.
        /// </summary>
        private void IsAllSubOptionPermissionLoaded(IContentPermissions permission)
        {
            int loadedSubOptions = _subOptionLayout.LayoutUiItems.Count(item => item.ColorMap.PermissionLoader?.HasPermissionsLoaded == true);
            var totalSubOptions = _subOptionLayout.LayoutUiItems.Count();

            if (loadedSubOptions < totalSubOptions - 1)
            {
                return;
            }
            
            _drawer.SetIsLoading(false);
            _drawer.SetToggleButtonInteraction(true);

            foreach (ColorSectionSubOption subOption in _subOptionLayout.LayoutUiItems)
            {
                if (subOption.ColorMap.PermissionLoader == null)
                {
                    continue;
                }

                subOption.ColorMap.PermissionLoader.OnGotPermissions -= IsAllSubOptionPermissionLoaded;
            }
        }
        
        public void SetDrawerLoading(bool isLoading)
        {
            _drawer.SetIsLoading(isLoading);
        }

        /// <summary>
        /// Acts only in MappingLayers state. It builds the items if needed, moves the shared
        /// highlight from the previously active drawer to this one, and shows the grid for the
        /// first toggled-on sub-option. When none is toggled on, the grid is cleared.
        /// </summary>
        private void SelectColorSectionDrawerButton()
        {
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.MappingLayers)
            {
                if (!_subOptionLayout.LayoutUiItems.Any())
                {
                    InitializeLayoutItems();
                }

                DeactivateColorSectionDrawer();
                ActivateColorSectionDrawer();
                DisableActiveSubOption();
                // The stack-view toggle is switched off and hidden whenever a whole section is
                // selected. GenerateSingleMappingColorGrid shows it again for a single mapping.
                _colorModal.Content.ToggleStackView.isOn = false;
                _colorModal.Content.ToggleStackView.gameObject.SetActive(false);
                ColorSectionSubOption activeSubOption = _subOptionLayout.LayoutUiItems.FirstOrDefault(option => option.GetToggleValue());
                PermissionColorMapping activeMapping = activeSubOption != null ? activeSubOption.ColorMap : null;
                RefreshLibraryColorGrid(activeMapping?.Mapping);
            }
        }

        /// <summary>
        /// Clears the highlight of whichever drawer holds the static slot, which may be another
        /// instance, and then empties the slot.
        /// </summary>
        public void DeactivateColorSectionDrawer()
        {
            if (_activeColorSectionDrawer != null)
            {
                ResetActiveIndicator(_activeColorSectionDrawer);
                _activeColorSectionDrawer = null;
            }
        }

        /// <summary>
        /// The indicator is the Image on the drawer's first child. Resetting makes it the active
        /// color at zero alpha and turns the label white.
        /// </summary>
        private void ResetActiveIndicator(ColorSectionOptionDrawer drawerToResetIndicator)
        {
            drawerToResetIndicator.transform.GetChild(0).GetComponent<Image>().color = Startup.ApplicationSettings.Theme.UiStyle.UiActivePrimary.Alpha(0f);
            drawerToResetIndicator._drawer.Label.color = Color.white;
        }

        /// <summary>
        /// The null check always passes because the slot was just set to this instance. The
        /// indicator becomes opaque and the label takes the dark theme color.
        /// </summary>
        private void ActivateColorSectionDrawer()
        {
            _activeColorSectionDrawer = this;
            
            if (_activeColorSectionDrawer != null)
            {
                _activeColorSectionDrawer.transform.GetChild(0).GetComponent<Image>().color = Startup.ApplicationSettings.Theme.UiStyle.UiActivePrimary.Alpha(1f);
                _activeColorSectionDrawer._drawer.Label.color = Startup.ApplicationSettings.Theme.UiStyle.UiDark;
            }
        }

        public ColorSectionOptionDrawer GetActiveColorSectionDrawer()
        {
            return _activeColorSectionDrawer;
        }

        /// <summary>
        /// Records the new expanded state in the shared map under Label. On close with items
        /// present, it hides the stack toggle. It then resets the vertical position in
        /// AttributeMapping state, or deactivates the sub-option and clears the library header in
        /// MappingLayers state.
        /// </summary>
        private void OnDrawerExpanded()
        {
            _isDrawerOpen = _drawer.IsExpanded.Value;
            AppManagers.Singleton<ColorDataModalServices>.Instance.ColorSectionOptionDrawerOpenState[Label] = _isDrawerOpen;

            if (!_isDrawerOpen)
            {
                if (!_subOptionLayout.LayoutUiItems.Any())
                {
                    return;
                }

                _colorModal.Content.ToggleStackView.gameObject.SetActive(false);
                switch (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState)
                {
                    case ColorDataModalState.AttributeMapping:
                    {
                        var rect = GetComponent<RectTransform>();
                        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 0f);
                        break;
                    }
                    case ColorDataModalState.MappingLayers:
                    {
                        DisableActiveSubOption();
                        _colorModal.Content.LibraryLayoutHeader.text = "";
                        break;
                    }
                }
                return;
            }

            switch (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState)
            {
                case ColorDataModalState.MappingLayers:
                {
                    // In MappingLayers state each opening rebuilds the items from current settings
                    // and resizes the drawer to the item count.
                    InitializeLayoutItems();
                    RefreshDrawerLayout(_subOptionLayout == null ? 0 : _subOptionLayout.LayoutUiItems.Count());
                    foreach (var subOption in _subOptionLayout.LayoutUiItems)
                    {
                        // show sub-option buttons for the color map library
                        subOption.SetButtonsVisibility(true);
                    }
                    AddNewSubOption.transform.parent.gameObject.SetActive(false);
                    break;
                }

                case ColorDataModalState.AttributeMapping:
                {
                    // Close section drawer when clicking outside
                    if (_isDrawerOpen)
                    {
                        // In AttributeMapping state a click outside the drawer's rect closes it.
                        InputHandler.Instance.SetClickOutside(() => _drawer.Close(), _drawer.RectTr());
                    }
                    
                    // Counts the sub-options left visible. Only those whose loaded permissions
                    // report admin are shown, and items without loaded permissions are hidden.
                    int count = 0;
                    foreach (ColorSectionSubOption subOption in _subOptionLayout.LayoutUiItems)
                    {
                        // Pending names from the edit flow are applied to matching sub-options by
                        // content id. The list is emptied after the loop, so each name is applied
                        // only once.
                        var colorMapping = AppManagers.Singleton<ColorDataModalServices>.Instance.EditMapSectionMapping.FirstOrDefault(item => item.ContentId.Equals(subOption.ColorMap.Mapping.ContentId));
                        if (colorMapping != null)
                        {
                            subOption.UpdateSubOptionLabel(colorMapping.Name);
                        }
                        
                        subOption.SetButtonsVisibility(false);
                        
                        var permissionLoader = subOption.ColorMap.PermissionLoader;
                        if (permissionLoader != null && permissionLoader.Permissions != null)
                        {
                            subOption.gameObject.SetActive(subOption.ColorMap.PermissionLoader.Permissions.IsAdmin);
                            
                            if (subOption.ColorMap.PermissionLoader.Permissions.IsAdmin)
                            {
                                count++;
                            }
                        }
                        else
                        {
                            subOption.gameObject.SetActive(false);
                        }
                        
                        // The handler is replaced each time the drawer opens,
                        // so one click invokes OnSubOptionButtonClicked once.
                        subOption.OnSubOptionClicked = mapping => OnSubOptionButtonClicked?.Invoke(mapping);
                    }

                    AppManagers.Singleton<ColorDataModalServices>.Instance.EditMapSectionMapping.Clear();
                    AddNewSubOption.transform.parent.gameObject.SetActive(true);
                    // The drawer is sized by the count of visible admin items, not by the total
                    // number of items.
                    RefreshAttrMapDrawerSizeDelta(count);
                    break;
                }

                // Nothing is done in ViewingLibrary state, and any other state value throws.
                case ColorDataModalState.ViewingLibrary:
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Delegates to the first layout item's DeactivateSubOption. It does nothing when the
        /// layout is missing or empty.
        /// </summary>
        private void DisableActiveSubOption()
        {
            if(_subOptionLayout != null && _subOptionLayout.LayoutUiItems.Any())
            {
                _subOptionLayout.LayoutUiItems.FirstOrDefault().DeactivateSubOption();
            }
        }

        /// <summary>
        /// Returns what the first layout item reports as active, or null when the layout is missing
        /// or empty.
        /// </summary>
        public ColorSectionSubOption GetActiveSubOption()
        {
            if (_subOptionLayout != null && _subOptionLayout.LayoutUiItems.Any())
            {
                return _subOptionLayout.LayoutUiItems.First().GetActiveSubOption();
            }
            return null;
        }

        /// <summary>
        /// Deactivates the reported active sub-option only when its data attribute differs from
        /// this section's Label, compared case-insensitively.
        /// </summary>
        private void ResetActiveSubOption()
        {
            var activeSubOption = _subOptionLayout.LayoutUiItems.FirstOrDefault().GetActiveSubOption();
            if (activeSubOption != null &&
                !string.Equals(activeSubOption.ColorMap.Mapping.DataAttributeName, Label,
                    StringComparison.OrdinalIgnoreCase))
            {
                activeSubOption.DeactivateSubOption();
            }
        }

        /// <summary>
        /// The height is 26 per item plus 6. For example, 3 items give 84, which both the layout
        /// and its scroll rect receive. The width comes from the scroll rect, except in
        /// AttributeMapping state where it is fixed at 100.
        /// </summary>
        private void RefreshDrawerLayout(int itemCount)
        {
            float height = itemCount * 26 + 6;
            var defaultSize = new Vector2(_drawer.Layout.transform.GetChild(1).GetComponent<ScrollRect>().RectTr().sizeDelta.x, height);

            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.AttributeMapping)
            {
                defaultSize.x = 100f;
            }

            if (defaultSize.y < 56f)
            {
                defaultSize.y = 56f;
                _drawer.Layout.RectTr().sizeDelta = defaultSize;
                defaultSize.y -= 24f;
                _drawer.Layout.transform.GetChild(1).GetComponent<ScrollRect>().RectTr().sizeDelta = defaultSize;
            }
            
            _drawer.Layout.RectTr().sizeDelta = defaultSize;
            
            _drawer.Layout.transform.GetChild(1).GetComponent<ScrollRect>().RectTr().sizeDelta = defaultSize;
            
            // Forces an immediate layout rebuild on the parent so that sibling sections reposition
            // in the same frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_drawer.Layout.transform.parent.RectTr());
        }
        
        /// <summary>
        /// Sizes the drawer for AttributeMapping state at 28 per item plus one extra slot, capped
        /// at 200. For example, 3 items give a 84 list and a 112 drawer. 7 items need 224, so the
        /// drawer is 200 and the list 200 - 24 = 176.
        /// </summary>
        private void RefreshAttrMapDrawerSizeDelta(int itemCount)
        {
            var layout = _drawer.Layout;
            if (layout != null)
            {
                var layoutVerticalLayoutGroup = GetComponent<VerticalLayoutGroup>();
                var rect = GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, _colorSectionHeader.GetComponent<RectTransform>().rect.height);
                var scrollRectRect = layout.transform.GetChild(1).GetComponent<RectTransform>();

                float slotHeight = 28f;
                float maxDrawerHeight = 200f;
                float newHeight = itemCount * slotHeight;
                float layoutHeight = newHeight;
                float drawerHeight = newHeight + slotHeight;
                float drawerHeightPadding = drawerHeight;
                
                if (newHeight + slotHeight > maxDrawerHeight)
                {
                    var fixedDrawerHeight = maxDrawerHeight;
                    slotHeight = 24f;
                    layoutHeight = fixedDrawerHeight - slotHeight;
                    drawerHeight = fixedDrawerHeight;
                    drawerHeightPadding = fixedDrawerHeight;
                }
                
                // Items are laid out in reverse, and the anchored y is set to the drawer height.
                // The scroll area is hidden when no item is visible.
                layoutVerticalLayoutGroup.reverseArrangement = true;
                rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, drawerHeightPadding);
                layout.sizeDelta = new Vector2(rect.sizeDelta.x, drawerHeight);
                scrollRectRect.sizeDelta = new Vector2(scrollRectRect.sizeDelta.x, layoutHeight);
                scrollRectRect.gameObject.SetActive(itemCount != 0);
            }
        }

        /// <summary>
        /// Called for each item the layout creates. In MappingLayers state it first drops the
        /// item's old handlers, then wires toggle, click, delete and edit. The toggle is hidden in
        /// AttributeMapping state.
        /// </summary>
        private void NewSubOptionAdded(ColorMapping arg1, ColorSectionSubOption subOption)
        {
            if (AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState == ColorDataModalState.MappingLayers)
            {
                SubOptionUnSubscribe(subOption);
                
                subOption.OnSubOptionToggleSelected = (isSelected, subOptionMapping) =>
                {
                    // add or remove active color map
                    if (isSelected)
                    {
                        if (_layoutInitialized)
                        {
                            // Turning a mapping on stores it as active and saves the user setting.
                            // It then rebuilds the grid from all active mappings and notifies
                            // listeners for that attribute.
                            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingSetting(subOptionMapping.DataAttributeName, subOptionMapping.ContentId, true);
                            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingUserSetting(subOptionMapping.DataAttributeName);
                            RefreshLibraryColorGrid(subOption.ColorMap.Mapping);
                            AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated?.Invoke(subOption.ColorMap.Mapping.DataAttributeName);
                        }
                    }
                    else
                    {
                        if (_layoutInitialized)
                        {
                            // Turning a mapping off removes its colors and stores it as inactive.
                            // The grid then shows the first item still toggled on, or clears if
                            // none is.
                            RemoveSelectedActiveMap(subOptionMapping);
                            // refresh library color grid
                            var activeColorObject = _subOptionLayout.LayoutUiItems.FirstOrDefault(item => item.GetToggleValue());
                            if (activeColorObject != null)
                            {
                                RefreshLibraryColorGrid(activeColorObject.ColorMap.Mapping);
                            }
                            else
                            {
                                RefreshLibraryColorGrid(null);
                            }

                            AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated?.Invoke(subOption.ColorMap.Mapping.DataAttributeName);
                        }
                    }
                };
                
                subOption.OnSubOptionClicked = GenerateSingleMappingColorGrid;
                // Sets the initial toggle from stored state. During InitializeLayoutItems the flag
                // is false, so this does not write settings back.
                subOption.SetToggleValueOn(AppManagers.Singleton<ColorManager>.Instance.GetColorMappingActiveState(subOption.ColorMap.Mapping.DataAttributeName, subOption.ColorMap.Mapping.ContentId));
                subOption.OnDeleteButton += DeleteSubOptions;
                subOption.OnEditSubOptionClicked += _colorModal.EditColorMapping;
            }
            
            subOption.SetToggleVisibleState(AppManagers.Singleton<ColorManager>.Instance.ColorDataModalState != ColorDataModalState.AttributeMapping);
        }

        /// <summary>
        /// Nulls the delegates that are assigned or appended later in NewSubOptionAdded, so a
        /// reused item does not keep handlers from an earlier build.
        /// </summary>
        private void SubOptionUnSubscribe(ColorSectionSubOption subOption)
        {
            subOption.OnSubOptionToggleSelected = null;
            subOption.OnEditSubOptionClicked = null;
            subOption.OnDeleteButton = null;
        }
        
        private void DeleteSubOptions(ColorSectionSubOption deleteSubOption)
        {
            // The attribute name is read before deletion because the notification at the end still
            // needs it.
            string dataAttributeName = deleteSubOption.ColorMap.Mapping.DataAttributeName;
            _colorModal.DeleteColorMapping(deleteSubOption.ColorMap.Mapping);
            
            // Removing the mapping from the rearrangeable list drops it from the layout. Then the
            // grid is refreshed from the first toggled-on item and the drawer is resized, or the
            // grid is cleared when no item remains.
            _subOptionLayout.GetRearrangableList().Remove(deleteSubOption.ColorMap.Mapping);
            if (_subOptionLayout.LayoutUiItems.Any())
            {
                var colorMapToDisplay = _subOptionLayout.LayoutUiItems.FirstOrDefault(item => item.GetToggleValue());
                RefreshLibraryColorGrid(colorMapToDisplay != null ? colorMapToDisplay.ColorMap.Mapping : null);
                RefreshDrawerLayout(_subOptionLayout.LayoutUiItems.Count());
            }
            else
            {
                RefreshLibraryColorGrid(null);
            }

            AppManagers.Singleton<ColorManager>.Instance.OnMappingLayerUpdated?.Invoke(dataAttributeName);
        }

        /// <summary>
        /// Removes the mapping's value keys from the merged colors, then stores the mapping as
        /// inactive and saves the user setting.
        /// </summary>
        private void RemoveSelectedActiveMap(ColorMapping colorMapping)
        {
            if (_activeColorMap.Any())
            {
                foreach (var mapping in colorMapping.MappedValues)
                {
                    if (_activeColorMap.Keys.Contains(mapping.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        _activeColorMap.Remove(mapping.Key);
                    }
                }
            }
            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingSetting(colorMapping.DataAttributeName, colorMapping.ContentId, false);
            AppManagers.Singleton<ColorManager>.Instance.AddUpdateColorMappingUserSetting(colorMapping.DataAttributeName);
        }

        /// <summary>
        /// A null mapping clears the grid and the merged colors but leaves the header unchanged.
        /// Otherwise the mapping only sets the header, and the grid shows the merged colors of
        /// every active mapping, sorted by name, with no entry flagged active.
        /// </summary>
        public void RefreshLibraryColorGrid(ColorMapping selectedOptionColorMap)
        {
            if (selectedOptionColorMap == null)
            {
                _colorModal.Content.LibraryColorGridLayout.Clear();
                _activeColorMap.Clear();

                return;
            }

            var colorMap = selectedOptionColorMap;
            _colorModal.Content.LibraryLayoutHeader.text = colorMap.DataAttributeName;
            _colorModal.Content.LibraryColorGridLayout.Clear();

            GetAllActiveDrawerColor();
            var colorList = GetNamedColorList().OrderBy(x => x.Name).ToList();
            var colorActiveList = new bool[colorList.Count];
            for (var i = 0; i < colorActiveList.Length; i++)
            {
                colorActiveList[i] = false;
            }
            _colorModal.Content.LibraryColorGridLayout.InitLayout(colorList, colorActiveList.ToList());
        }

        /// <summary>
        /// Walks the layout in reversed order with override on, so for a shared key the mapping
        /// displayed highest wins. For example, display C,B,A is processed A,B,C, and C's color is
        /// the one kept.
        /// </summary>
        private void GetAllActiveDrawerColor()
        {
            var orderedLayout = _subOptionLayout.GetRearrangableList().ToList();
            orderedLayout.Reverse();
            
            _activeColorMap.Clear();
            
            foreach (var colorMap in orderedLayout)
            {
                var colorMapState = AppManagers.Singleton<ColorManager>.Instance.GetColorMappingActiveState(AppManagers.Singleton<ColorManager>.Instance.ColorAttributeName(colorMap.DataAttributeName), colorMap.ContentId);

                if (!colorMapState) continue;

                AddToActiveColorMap(colorMap, true);
            }
        }

        /// <summary>
        /// Adds each mapped value's color. Color-picker values use their own color, or the default
        /// RGB when it is null, and other values are looked up by content id. An existing key is
        /// replaced only when isOverride is true.
        /// </summary>
        private void AddToActiveColorMap(ColorMapping colorMap, bool isOverride)
        {
            foreach (var mValue in colorMap.MappedValues)
            {
                // The exact-type check means only ColorFromColorPicker itself takes the picker
                // branch. Any other type is resolved through its content id.
                var color = mValue.Value.GetType() == typeof(ColorFromColorPicker) ? mValue.Value.Color ?? default : AppManagers.Singleton<ColorManager>.Instance.GetSectionElementColorFromId(mValue.Value.ContentId);

                if (!_activeColorMap.Keys.Contains(mValue.Key, StringComparer.OrdinalIgnoreCase))
                {
                    _activeColorMap.Add(mValue.Key, color);
                    continue;
                }

                if (isOverride) _activeColorMap[mValue.Key] = color;
            }
        }

        /// <summary>
        /// Converts each merged entry to a Unity color in the dictionary's enumeration order.
        /// RefreshLibraryColorGrid sorts the result by name.
        /// </summary>
        private List<NamedColor> GetNamedColorList()
        {
            var namedColors = new List<NamedColor>();

            foreach (var map in _activeColorMap)
            {
                string key = map.Key;
                Shared.Models.Internal.Colors.RGB value = map.Value;

                namedColors.Add(new NamedColor(key, value.ToUnityColor()));
            }

            return namedColors;
        }

        /// <summary>
        /// Shows one mapping's own colors instead of the merged set. It also highlights this drawer
        /// and shows the stack toggle switched off. The header reads attribute name, a colon, then
        /// mapping name.
        /// </summary>
        public void GenerateSingleMappingColorGrid(ColorMapping mapping)
        {
            if (mapping == null) return;
            
            DeactivateColorSectionDrawer();
            _colorModal.Content.ToggleStackView.isOn = false;
            _colorModal.Content.ToggleStackView.gameObject.SetActive(true);
            ActivateColorSectionDrawer();
            
            var colorAttributeValueMap = new Dictionary<string, Shared.Models.Internal.Colors.RGB>();
            _colorModal.Content.LibraryLayoutHeader.text = mapping.DataAttributeName + ": " + mapping.Name;
            _colorModal.Content.LibraryColorGridLayout.Clear();

            foreach (var mValue in mapping.MappedValues)
            {
                var color = mValue.Value.GetType() == typeof(ColorFromColorPicker) ? mValue.Value.Color ?? default : AppManagers.Singleton<ColorManager>.Instance.GetSectionElementColorFromId(mValue.Value.ContentId);

                // Using the indexer means a repeated key keeps its last color instead of throwing.
                colorAttributeValueMap[mValue.Key] = color;
            }

            // A mapping with no values leaves the grid cleared, with only the header set.
            if (!colorAttributeValueMap.Any())
            {
                return;
            }

            var colorList = colorAttributeValueMap.Select(keyVal => new NamedColor(keyVal.Key, keyVal.Value.ToUnityColor())).ToList();
            _colorModal.Content.LibraryColorGridLayout.InitLayout(colorList);
        }

        public SubOptionLayout GetSubOptionLayout()
        {
            return _subOptionLayout;
        }
        
        /// <summary>
        /// Returns every item to its pool before the layout itself is cleared.
        /// </summary>
        public void ClearSubOptionLayout()
        {
            foreach (var subOption in _subOptionLayout.LayoutUiItems)
            {
                subOption.OnReturnedToPool();
            }
            
            _subOptionLayout.Clear();
        }

        /// <summary>
        /// Detaches the expand handler and select-button listeners and empties the merged colors
        /// and the sub-option layout. Init calls it so that it always starts from this state.
        /// </summary>
        private void Clear()
        {
            _drawer.IsExpanded.OnValueChanged -= OnDrawerExpanded;
            _activeColorMap.Clear();
            ClearSubOptionLayout();
            _selectButton.onClick.RemoveAllListeners();
        }
    }
}
