/*
 * Builds and drives the tags panel, which has three parts. Collapsible drawers list the map
 * objects referenced by each tag, and an editable list lets the user edit or delete tags. A form
 * creates or edits a tag, and three drop containers (all tags, exclusively visible, hidden) set a
 * tag's visibility type when its chip is dropped there. InitPanel must run first: it creates the
 * content, wires every listener and calls Refresh, which syncs the drawers with TagsManager.Tags
 * and rebuilds the editable list. During a drag, TagVisibilityController.OnDrag stores the chip in
 * _draggedTag and container hover events record a target in _dropReadyVisibilityType. On drop, the
 * chip is reparented to that container and the tag's type is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.TagsPanel
{
    public class TagsPanel : UiPanel
    {
        /// <summary>
        /// Holds each tag's drawer and visibility chip. SyncTagDrawers treats its keys as the set
        /// of tags that already have UI.
        /// </summary>
        private readonly Dictionary<MapObjectTag, TagUi> _uiElements = new Dictionary<MapObjectTag, TagUi>();
        /// <summary>
        /// Cleared and refilled on every Refresh. OnSaveEditTagClicked looks up the tag being
        /// edited here, so that tag must have an entry.
        /// </summary>
        private readonly Dictionary<MapObjectTag, EditableTagListItem> _editableTagsElements = new Dictionary<MapObjectTag, EditableTagListItem>();
        
        private NewTagDrawerState _newTagDrawerState;
        private TagsPanelContent _content;
        private Button _selectedSymbolBtn;
        /// <summary>
        /// The sibling index of the selected icon button in IconsContainer. It is stored as the
        /// tag's IconIndex.
        /// </summary>
        private int _selectedIconIndex;
        /// <summary>
        /// The visibility type of the container last reported by OnContainerDragHover. Dropped
        /// applies it to the dragged tag.
        /// </summary>
        private TagVisibilityControlType _dropReadyVisibilityType;
        private ColorPickerPopup _colorPickerPopup;
        private MapObjectTag _editingTag;
        /// <summary>
        /// Non-null only between begin-drag and end-drag. VisibilityControllerDragged reads it.
        /// </summary>
        private TagVisibilityController _draggedTag;
        /// <summary>
        /// The hover background currently faded in. It is faded out before another one is chosen.
        /// </summary>
        private Image _hoveredBg;
        
        public override UiManager.UiSectionRef SectionRef => UiManager.UiSectionRef.Tags;
        protected override string InitialPanelName => "Tags";
        public override Vector2 MinimumSize => new Vector2(200, 200);
        protected override Vector2 PreferredSize => new Vector2(280, 360);
        public override bool DestroyOnClose => false;

        public override IndividualLayoutSetting SavedIndividualOpenSetting =>
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Tags;

        protected override bool AllShaderChannels { get; } = true;

        protected override void SaveMainPanelOpenSetting()
        {
            ApplicationSettings.UserPreferences.MainPanelsIndividualLayoutSettings.Tags = GetIndividualLayoutSetting();
        }

        internal TagsManager TagsManager => TagsManager.Instance;

        public override UiPanel InitPanel()
        {
            // The content comes from a prefab, and its RectTransform is handed to the base panel
            // setup.
            _content = Instantiate(UiManager.Instance.UiContainer.Panels.TagsPanelContentPrefab);
            InitUiPanel(_content.RectTr());

            _colorPickerPopup = UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ColorPickerPopup>()
                .InitBase();
            _colorPickerPopup.AddTrigger(_content.NewTagComponents.ColorPickerTrigger, SubscribeColorPicker);
            // The popup is destroyed together with this panel.
            OnDestroying += () => { Destroy(_colorPickerPopup.gameObject); };

            // This static subscription means a drag on any TagVisibilityController reaches this
            // panel.
            TagVisibilityController.OnDrag += OnVisibilityControllerDrag;
            // The first child is a template button. It is cloned once per icon, in the enumeration
            // order of TagsManager.Icons.Values, and then destroyed.
            var emptyButton = _content.NewTagComponents.IconsContainer.GetChild(0).GetComponent<Button>();
            foreach (var icon in TagsManager.Icons.Values)
            {
                var btn = Instantiate(emptyButton, _content.NewTagComponents.IconsContainer);
                btn.transform.GetChild(0).GetComponent<Image>().sprite = icon;
                // btn is declared inside the loop, so each listener selects its own clone.
                btn.onClick.AddListener(() => { SelectIcon(btn); });
            }

            Destroy(emptyButton.gameObject);
            // The edit panel starts hidden. The two buttons below show and hide it.
            _content.SetEditPanelVisible(false, false);
            _content.EditPanelButton.onClick.AddListener(() => _content.SetEditPanelVisible(true, true));
            _content.ExitEditButton.onClick.AddListener(() => _content.SetEditPanelVisible(false, true));

            //Toggle visibility control type
            _content.VisibilityControlAllTagsContainer.GetComponent<EventTrigger>().SetHoverEvents(
                () => OnContainerDragHover(TagVisibilityControlType.None, true),
                () => OnContainerDragHover(TagVisibilityControlType.None, false));
            // Each drop container reports its own visibility type to OnContainerDragHover on hover
            // enter and exit.
            _content.VisibilityControlVisibleContainer.GetComponent<EventTrigger>().SetHoverEvents(
                () => OnContainerDragHover(TagVisibilityControlType.ExclusivelyVisible, true),
                () => OnContainerDragHover(TagVisibilityControlType.ExclusivelyVisible, false));
            _content.VisibilityControlHiddenContainer.GetComponent<EventTrigger>().SetHoverEvents(
                () => OnContainerDragHover(TagVisibilityControlType.Hidden, true),
                () => OnContainerDragHover(TagVisibilityControlType.Hidden, false));

            //Reset visibility  hover bgs
            _content.AllHoverBackground.color = _content.AllHoverBackground.color.Alpha(0);
            // With the lines around it, this starts all three hover backgrounds fully transparent.
            // OnContainerDragHover later fades them up to 0.5 alpha.
            _content.VisibleHoverBackground.color = _content.VisibleHoverBackground.color.Alpha(0);
            _content.HiddenHoverBackground.color = _content.HiddenHoverBackground.color.Alpha(0);

            _content.VisibilityRadioButtons.OnValueChanged += (int index) =>
            {
                // The radio index is cast straight to the enum, so the button order has to match
                // the enum's numeric values.
                TagsManager.SetTagVisibility((TagVisibilityControlType) index);
            };
            // A change in the selection manager's visibility value can reset the radio buttons,
            // see OnVisibilityChanged.
            SelectionManager.Instance.VisibilityButtonVal.OnChanged += OnVisibilityChanged;

            _content.VisibleFadeables.HiddenAlpha = 0.5f;
            // Inactive containers are drawn at half alpha but keep raycasts on, so they can still
            // receive hover events as drop targets.
            _content.VisibleFadeables.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;

            _content.HiddenFadeables.HiddenAlpha = 0.5f;
            _content.HiddenFadeables.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;

            TagsManager.VisibilityType.OnChanged += SetVisbilityTypeVisuals;
            // Called once with the current value so the visuals are correct before any change
            // arrives.
            SetVisbilityTypeVisuals((TagVisibilityControlType) TagsManager.VisibilityType);

            //Select first
            _selectedSymbolBtn = _content.NewTagComponents.IconsContainer.GetChild(0).GetComponent<Button>();
            _selectedSymbolBtn.image.enabled = true;

            //Setup new Tag listeners
            _content.NewTagComponents.NameInput.InputFieldTmp.onValueChanged.AddListener(NameInputChanged);
            _content.NewTagComponents.CreateNewTagButton.onClick.AddListener(OnNewTagClicked);
            _content.NewTagComponents.SaveEditedTagButton.onClick.AddListener(OnSaveEditTagClicked);
            _content.NewTagComponents.CancelEditTagButton.onClick.AddListener(SetToCreateNewTag);

            // Any update to the tags rebuilds the drawers and the editable list.
            TagsManager.OnTagsUpdate += Refresh;

            Refresh();
            SetToCreateNewTag();
            _content.DragTagDummy.HideImmediate();
            // Runs every late update but moves the dummy only while a chip is dragged.
            OnLateUpdate += MoveDragDummyToCursor;

            OnSetTheme += SetTheme;
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }

        private void OnVisibilityChanged(TagVisibilityControlType obj)
        {
            // Any value other than None selects the first radio button.
            if (obj != TagVisibilityControlType.None) _content.VisibilityRadioButtons.Value = 0;
        }

        private void SetTheme(IUiStyle style)
        {
            _content.SetTheme(style);
            // Only UI that already exists is re-themed here. Chips and editable items also apply
            // the current theme when they are created.
            foreach (TagUi uiElements in _uiElements.Values)
            {
                uiElements.CollectionDrawer.Drawer.SetTheme(style);
                uiElements.CollectionDrawer.List.SetTheme(style);
                uiElements.VisibilityController.SetTheme(style);
            }

            // The true argument includes inactive items.
            foreach (EditableTagListItem editableTagListItem in _content.TagsListContainer
                .GetComponentsInChildren<EditableTagListItem>(true))
            {
                editableTagListItem.SetTheme(style);
            }
        }

        private void SelectIcon(int iconIndex)
        {
            // The index maps to a child position, for example IconId 3 selects the fourth button.
            SelectIcon(_content.NewTagComponents.IconsContainer.GetChild(iconIndex).GetComponent<Button>());
        }

        private void SelectIcon(Button btn)
        {
            // Hiding the previous button's image deselects it. The check skips this when nothing
            // was selected yet.
            if (_selectedSymbolBtn) _selectedSymbolBtn.image.enabled = false;
            btn.image.enabled = true;
            _selectedSymbolBtn = btn;
            _selectedIconIndex = btn.transform.GetSiblingIndex();
        }

        private void SyncTagDrawers()
        {
            // The first callback builds the drawer, list and chip for a tag and adds them to
            // _uiElements. The second callback destroys that UI and removes the entry.
            TagsManager.Tags.SyncCollection(_uiElements.Keys, (tag) =>
            {
                var drawer =
                    UiSetupProvider.NewRectTransformObject("Drawer", _content.TagCollectionDrawersContainer)
                        .gameObject.AddComponent<DrawerRect>();

                var list = Instantiate(UiManager.Instance.UiContainer.MapObjectListSimplePrefab, drawer.RectTr());

                {
                    // Fits the drawer's height to its preferred size.
                    var contentSizeFitter = drawer.gameObject.AddComponent<ContentSizeFitter>();
                    contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                }

                var settings = MapObjectList.Settings.Simple;
                settings.SortAlphabetically = true;

                list.Init(tag.ReferencedTaggedMapObjects, settings);

                drawer.Init(tag.Name, list.RectTr(), tag.GetSpriteFromId());
                // This initial height is overwritten by Refresh, which computes it from the list
                // and caps it at 300.
                drawer.NoLayoutContentHeight = 200;
                drawer.Header.OverrideIconColor(tag.Color);

                var tagCollection = new MapObjectDrawer() {Drawer = drawer, List = list};

                // New chips always start in the all-tags container, whatever the tag's current
                // visibility type.
                var visibilityController =
                    Instantiate(_content.VisibilityControllerPrefab,
                        _content.VisibilityControlAllTagsContainer).Init(tag);

                _uiElements.Add(tag, new TagUi(tagCollection, visibilityController));
            }, (tag) =>
            {
                TagUi ui = _uiElements[tag];
                Destroy(ui.CollectionDrawer.Drawer.gameObject);
                Destroy(ui.VisibilityController.gameObject);
                _uiElements.Remove(tag);
            });
        }

        private TagProperties TagPropertiesFromDrawer()
        {
            // Every value is read straight from the form controls. The color comes from the picker
            // button's image, which SetColorPickerVisuals keeps current.
            string nameInput = _content.NewTagComponents.NameInput.InputFieldTmp.text;
            string descriptionInput = _content.NewTagComponents.DescriptionInput.InputFieldTmp.text;
            int iconIndex = _selectedIconIndex;
            Color color = _content.NewTagComponents.ColorPickerButton.GetComponent<Image>().color;
            return new TagProperties
            {
                Name = nameInput, Description = descriptionInput, IconIndex = iconIndex, Color = color
            };
        }

        private void NameInputChanged(string text)
        {
        }

        private void OnNewTagClicked()
        {
            // Only the name and description are cleared afterwards. The icon and color stay
            // selected for the next tag.
            TagsManager.NewTag(TagPropertiesFromDrawer());
            _content.NewTagComponents.NameInput.InputFieldTmp.text = string.Empty;
            _content.NewTagComponents.DescriptionInput.InputFieldTmp.text = string.Empty;
        }

        private void OnSaveEditTagClicked()
        {
            // The save button is only shown in edit mode, but this guard still logs and returns if
            // no tag is being edited.
            if (_editingTag == null)
            {
                Debug.LogError("Trying to save an edited tag, but there's no tag selected");
                return;
            }
            
            TagProperties tagProps = TagPropertiesFromDrawer();
            _editingTag.EditTag(tagProps);

            // The existing list item is updated in place, with its icon looked up in
            // TagsManager.Icons by the form's IconIndex.
            EditableTagListItem item = _editableTagsElements[_editingTag];
            item.Name = tagProps.Name;
            item.Color = tagProps.Color;
            item.Icon = TagsManager.Icons[tagProps.IconIndex];
            
            // Reopens the drawer and returns the form to create mode.
            _content.NewTagComponents.DrawerRect.SetOpen(true, true);
            SetToCreateNewTag();
            _editingTag = null;
        }

        private void SetToCreateNewTag()
        {
            _newTagDrawerState = NewTagDrawerState.NewTag;
            _editingTag = null;

            var newTag = _content.NewTagComponents;
            newTag.NameInput.InputFieldTmp.text = string.Empty;
            newTag.DescriptionInput.InputFieldTmp.text = string.Empty;
            SelectIcon(0);
            // New tags default to yellow.
            SetColorPickerVisuals(Color.yellow);
            
            newTag.DrawerRect?.Header?.UpdateLabel("Create new tag");
            SetEditSetup(_newTagDrawerState);
        }

        private void SetToEditTag(MapObjectTag mapObjectTag)
        {
            _newTagDrawerState = NewTagDrawerState.EditTag;
            // The tag is stored so OnSaveEditTagClicked and the delete callback know which tag the
            // form holds.
            _editingTag = mapObjectTag;

            var newTag = _content.NewTagComponents;
            newTag.DrawerRect.Header.UpdateLabel("Edit tag");
            newTag.DrawerRect.SetOpen(true, true);
            SetEditSetup(_newTagDrawerState);

            newTag.NameInput.InputFieldTmp.text = mapObjectTag.Name;
            newTag.DescriptionInput.InputFieldTmp.text = mapObjectTag.Description;
            // The icon selection uses the tag's IconId as a sibling index, matching how SelectIcon
            // records it.
            SelectIcon(mapObjectTag.IconId);
            SetColorPickerVisuals(mapObjectTag.Color);
        }

        private void SetEditSetup(NewTagDrawerState state)
        {
            var newTag = _content.NewTagComponents;
            // Create is shown only in NewTag state, and Cancel and Save only in EditTag state.
            newTag.CreateNewTagButton.gameObject.SetActive(state == NewTagDrawerState.NewTag);
            newTag.CancelEditTagButton.gameObject.SetActive(state == NewTagDrawerState.EditTag);
            newTag.SaveEditedTagButton.gameObject.SetActive(state == NewTagDrawerState.EditTag);
        }

        private void Refresh()
        {
            SyncTagDrawers();

            foreach (var ctag in _uiElements.Values.Select((ui) => ui.CollectionDrawer))
            {
                var padding = MapObjectList.Padding;
                // height = min(300, MaxHeight + padding.top + padding.bottom + Spacing). For
                // example, MaxHeight 250 with padding 5+5 and spacing 4 gives 264, while MaxHeight
                // 320 gives 300.
                float height = Mathf.Min(300, ctag.List.MaxHeight +
                                             (padding.top + padding.bottom + MapObjectList.Spacing));
                ctag.Drawer.NoLayoutContentHeight = height;
            }

            foreach (EditableTagListItem editableTagListItem in _editableTagsElements.Values)
            {
                // Every editable item is destroyed and recreated from TagsManager.Tags on each
                // refresh.
                Destroy(editableTagListItem.gameObject);
            }

            _editableTagsElements.Clear();

            foreach (var mapObjectTag in TagsManager.Tags)
            {
                var item = Instantiate(_content.EditableTagListItemPrefab, _content.TagsListContainer);
                item.Icon = mapObjectTag.GetSpriteFromId();
                item.Name = mapObjectTag.Name;
                item.Color = mapObjectTag.Color;
                item.OnEditClicked = () =>
                {
                    // mapObjectTag is the loop variable, so each item edits its own tag.
                    SetToEditTag(mapObjectTag);
                };
                item.OnDeleteClicked = () =>
                {
                    // DoDestroy is handed to the delete warning as its callback instead of
                    // deleting at once.
                    UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(
                        item.RectTr(), DoDestroy);

                    void DoDestroy()
                    {
                        TagsManager.DeleteTag(mapObjectTag);

                        //If we are currently editing the destroying tag, go back to create new tag mode
                        if (mapObjectTag == _editingTag) SetToCreateNewTag();
                    }
                };
                item.SetTheme(ApplicationSettings.Theme.UiStyle);
                _editableTagsElements.Add(mapObjectTag, item);
            }

            // Rebuilds the list layout now so the new items are sized and positioned in this
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_content.TagsListContainer);
        }

        private void MoveDragDummyToCursor()
        {
            if (!VisibilityControllerDragged) return;
            // Places the dummy at the mouse's screen position.
            _content.DragTagDummy.RectTr().position = UnityEngine.Input.mousePosition;
        }

        private bool VisibilityControllerDragged => _draggedTag != null;

        internal struct TagUi
        {
            public readonly MapObjectDrawer CollectionDrawer;
            public readonly TagVisibilityController VisibilityController;

            public TagUi(MapObjectDrawer collectionDrawer, TagVisibilityController visibilityController)
            {
                CollectionDrawer = collectionDrawer;
                VisibilityController = visibilityController;
            }
        }

        /// <summary>
        /// Called with the chip on begin-drag and with null on end-drag.
        /// </summary>
        private void OnVisibilityControllerDrag(TagVisibilityController controller)
        {
            bool beginDrag = controller != null;

            // Dropped runs before _draggedTag is reset to null, because it needs the chip being
            // dropped.
            if (beginDrag) Grabbed();
            else Dropped();

            _content.DragTagDummy.SetVisible(beginDrag);
            _draggedTag = controller;

            void Grabbed()
            {
            }

            void Dropped()
            {
                _draggedTag.transform.SetParent(GetParent(_dropReadyVisibilityType));
                // The chip's new parent and the tag's type come from the same
                // _dropReadyVisibilityType. RefreshTagVisibility then applies the change.
                _draggedTag.Tag.VisibilityControlType = _dropReadyVisibilityType;

                TagsManager.RefreshTagVisibility();
            }

            Transform GetParent(TagVisibilityControlType type)
            {
                switch (type)
                {
                    case TagVisibilityControlType.None:
                        return _content.VisibilityControlAllTagsContainer;
                    case TagVisibilityControlType.ExclusivelyVisible:
                        return _content.VisibilityControlVisibleContainer;
                    case TagVisibilityControlType.Hidden:
                        return _content.VisibilityControlHiddenContainer;
                    default:
                        // Any value other than the three handled types throws.
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
        }

        private void SetVisbilityTypeVisuals(TagVisibilityControlType type)
        {
            _content.VisibleFadeables.SetVisible(type == TagVisibilityControlType.ExclusivelyVisible);
            _content.HiddenFadeables.SetVisible(type == TagVisibilityControlType.Hidden);
        }

        private void OnContainerDragHover(TagVisibilityControlType type, bool hover)
        {
            // With no drag in progress, hover is forced off so nothing stays highlighted. Leaving
            // a container mid-drag falls back to the dragged tag's current type with the highlight
            // on. For example, a Hidden chip dragged over Visible and then out sets the target
            // back to Hidden, so dropping there leaves it in place.
            if (!VisibilityControllerDragged) hover = false;
            else if (!hover)
            {
                type = _draggedTag.Tag.VisibilityControlType;
                hover = true;
            }

            _dropReadyVisibilityType = type;

            var time = 0.2f;
            // The previous background fades out first. It is null on the first call.
            _hoveredBg?.DOFade(0, time);
            _hoveredBg = GetBackground();
            _hoveredBg.DOFade(hover ? 0.5f : 0, time);

            Image GetBackground()
            {
                switch (type)
                {
                    case TagVisibilityControlType.None:
                        return _content.AllHoverBackground;
                    case TagVisibilityControlType.ExclusivelyVisible:
                        return _content.VisibleHoverBackground;
                    case TagVisibilityControlType.Hidden:
                        return _content.HiddenHoverBackground;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }
        }

        private void SubscribeColorPicker()
        {
            // Runs when the popup's trigger fires: alpha is disabled, the popup starts at the
            // button's current color, and the chosen color goes to SetColorPickerVisuals.
            _colorPickerPopup.SetUseAlpha(false);
            _colorPickerPopup.SetColor(_content.NewTagComponents.ColorPickerButton.GetComponent<Image>().color);
            _colorPickerPopup.OnColorSelected = SetColorPickerVisuals;
        }

        private void SetColorPickerVisuals(Color color)
        {
            _content.NewTagComponents.ColorPickerButton.GetComponent<Image>().color = color;
            // The icon gets a tinted contrast color so it stays readable on the chosen background.
            _content.NewTagComponents.ColorPickerIcon.color = color.GetTintedContrastColor();
        }

        internal enum NewTagDrawerState { NewTag, EditTag }
        internal struct MapObjectDrawer
        {
            public DrawerRect Drawer;
            public MapObjectList List;
        }
    }
}
