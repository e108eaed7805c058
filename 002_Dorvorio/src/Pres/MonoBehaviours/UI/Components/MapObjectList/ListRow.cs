/*
 * Drives one reusable row of a map-object list table, shown either as a data-type header or as a
 * single map object. InitBase runs once per cell: it fixes the grid mode (Standard,
 * SingleSelection or MultiSelection) and hooks the row to the click, tag, camera, hover and theme
 * events. Init or InitDataType then refills the row on each reuse. Both start with Clear, which
 * detaches the handlers of the previous map object and layer before new ones attach. From then on,
 * change events from the map object, its sublayer and the row model drive the indicator methods.
 * Theme colours and the current user of the options popup are static, so all rows share them.
 */
using System;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Pres.Attributes;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components.Styling;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using MapObject = Dorvorio.Pres.MapObjects.MapObject;
using Random = UnityEngine.Random;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.MapObjectList
{
    /// <summary>
    /// Acts as a table cell and also receives pointer enter and exit events, which set the hover
    /// state on both the row and its map object.
    /// </summary>
    public class ListRow : TableViewCell, UnityEngine.EventSystems.IPointerEnterHandler, UnityEngine.EventSystems.IPointerExitHandler
    {
        /// <summary>
        /// Identifier of the displayed map object. Its Reference can be null, so each use is
        /// null-guarded. Only SubscribeMapObject replaces it, which also moves the watchable
        /// handlers to the new object.
        /// </summary>
        private IMapObjectIdentifier _mapObject;
        /// <summary>
        /// Sublayer whose colour attribute drives UpdateColor. It changes only through
        /// SubscribeLayer.
        /// </summary>
        private SubLayer _layer;
        
        [SerializeField] private Image _icon = null;
        /// <summary>
        /// UpdateColor and SetDefaultColor read material colour i for indicator i. The material
        /// colours therefore need at least as many entries as this array, and the fallback material
        /// holds two.
        /// </summary>
        [SerializeField] private Image[] _colorIndicators = null;
        [SerializeField] private TMP_Text _labelText = null;
        [SerializeField] private RectTransform _mainContainer = null;
        
        [Space]
        [SerializeField] private RectTransform _mapObjectContent = null;
        [SerializeField] private RectTransform _dataTypeContent = null;
        
        [Space]
        [SerializeField] private ClickHandler _selectionHandler = null;
        [SerializeField] private Image _selectedIndicator = null;
        /// <summary>
        /// This and the next indicator appear only for the Custom override state, one for each
        /// IsActive value.
        /// </summary>
        [SerializeField] private GameObject _overrideActiveIndicator = null;
        [SerializeField] private GameObject _overrideInactiveIndicator = null;
        [SerializeField] private FadeableElement _hoveredIndicator = null;

        [Header("Data type header")]
        [SerializeField] private Button _openDrawerButton = null;
        [SerializeField] private Image _openDrawerArrow = null;
        
        [Header("Standard interactivity")]
        [SerializeField] private GameObject _indicatorsLayout = null;
        [SerializeField] private Image _tagsIndicator = null;
        [SerializeField] private Image _wellViewIndicator = null;
        /// <summary>
        /// Initialised only in Standard mode, where its options popup use is tracked through
        /// CurrentOptionsPopupUser.
        /// </summary>
        [SerializeField] private MapObjectActionLayout _actionsLayout = null;

        [Header("Selection interactivity")]
        [SerializeField] private Button _toggleSelectionButton = null;
        /// <summary>
        /// Used only in MultiSelection mode, where the add and remove icons swap with the row
        /// model's IsSelected value.
        /// </summary>
        [SerializeField] private Image _addSelectedIcon;
        [SerializeField] private Image _removeSelectedIcon;
        [SerializeField] private Image _nonSelectedFader;

        [Header("Attributes (old/experimental)")]
        [SerializeField] private ListRowAttributesView _attributesView = null;

        [Header("Stylables")]
        [SerializeField] private Image[] _backgrounds = null;

        [Header("Sprites")]
        [SerializeField] private Sprite _tagSprite = null;
        [SerializeField] private Sprite _moveSprite = null;
        [SerializeField] private Sprite _editSprite = null;
        [SerializeField] private Sprite _saveToCloudSprite = null;
        [SerializeField] private Sprite _deleteSprite = null;
        
        public DataType DataType { get; private set; }
        /// <summary>
        /// Set by SetBaseEnabled. The attribute-view methods do nothing while it is true.
        /// </summary>
        public bool IsEmpty { get; private set; }
        /// <summary>
        /// The row's own pointer hover, kept apart from the map object's IsHovered. Each change
        /// runs RefreshHoverElements.
        /// </summary>
        private readonly BoolWatchable _isHovered = new BoolWatchable();

        private RectTransform _rectTr;
        /// <summary>
        /// Looked up once and then cached.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();
        
        /// <summary>
        /// Also used as the icon's horizontal offset in map-object rows.
        /// </summary>
        public const int CellHeight = 20;

        /// <summary>
        /// Set in InitBase. Standard gives false for both flags, SingleSelection gives true and
        /// false, and MultiSelection gives true for both.
        /// </summary>
        private bool _selectionMode;
        private bool _multiSelectionMode;
        protected GridModel.Group Section;
        
        /// <summary>
        /// Not cached, so each access calls GetComponent again.
        /// </summary>
        private Button Button => GetComponent<Button>();
        protected GridModel GridModel { get; private set; }
        private static float DisabledAlpha => 0.4f;
        /// <summary>
        /// Duration in seconds of the DOTween colour and fade tweens.
        /// </summary>
        private static float Transition => 0.2f;

        private ListController.RowModel _rowModel;

        private static PopupsContainer _popups;
        /// <summary>
        /// Resolved on first use, then shared by every row.
        /// </summary>
        private static PopupsContainer Popups => _popups ??= UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
        private static OptionsPopup OptionsPopup => Popups.GetPopup<OptionsPopup>();

        /// <summary>
        /// Always false in the selection modes, whatever the actions layout reports.
        /// </summary>
        public bool IsUsingOptionsPopup => !_selectionMode && _actionsLayout.IsUsingOptionsPopup;

        /// <summary>
        /// At most one row is stored here. The stored row's RefreshHoverElements is the handler
        /// attached to OptionsPopup.OnHide.
        /// </summary>
        internal static ListRow CurrentOptionsPopupUser;
        /// <summary>
        /// Moves the OnHide handler from the previous user to the new one, and null just detaches
        /// it. The checks use Unity's object truthiness, so a destroyed row counts as absent.
        /// Setting the same row again removes its handler and adds it back once, so it is not
        /// doubled.
        /// </summary>
        private static void SetCurrentOptionsUser(ListRow user)
        {
            if (CurrentOptionsPopupUser)
            {
                OptionsPopup.OnHide -= CurrentOptionsPopupUser.RefreshHoverElements;
            }
            
            if (user)
            {
                OptionsPopup.OnHide += user.RefreshHoverElements;
            }
			
            CurrentOptionsPopupUser = user;
        }
		
        /// <summary>
        /// Invoked at the start of InitBase, before GridModel is assigned.
        /// </summary>
        public Action OnRowInit;

        /// <summary>
        /// Each call adds another set of listeners and never removes earlier ones, so it runs once
        /// per cell before Init or InitDataType. GridModel must come from here first, because
        /// SetTheme, RefreshHoverElements and the other mode switches read it.
        /// </summary>
        public ListRow InitBase(GridModel gridModel)
        {
            OnRowInit?.Invoke();
            
            GridModel = gridModel;
            _selectionMode = gridModel.Type is not MapObjectList.Type.Standard;
            _multiSelectionMode = gridModel.Type is MapObjectList.Type.MultiSelection;
            
            Button.onClick.AddListener(OnClick);

            switch (gridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    TagsManager.Instance.OnTagsUpdate += UpdateTagIndicator;

                    _actionsLayout.InitBase();
                    // When the actions layout starts using the options popup, this row becomes the
                    // popup's current user.
                    _actionsLayout.OnIsUsingOptionsPopup += () => SetCurrentOptionsUser(this);
                    break;
                case MapObjectList.Type.SingleSelection:
                    // A single-selection row is selected by clicking anywhere on it, so the toggle
                    // button and fader are hidden.
                    _toggleSelectionButton.gameObject.SetActive(false);
                    _nonSelectedFader.gameObject.SetActive(false);
                    break;
                case MapObjectList.Type.MultiSelection:
                    // Clears any listeners already on the toggle button so that a click on it only
                    // runs OnClick, the same handler as the row.
                    _toggleSelectionButton.onClick.RemoveAllListeners();
                    _toggleSelectionButton.onClick.AddListener(OnClick);
                    _nonSelectedFader.gameObject.SetActive(true);
                    break;
            }
            
            _isHovered.OnValueChanged += RefreshHoverElements;
            _selectionHandler.IsHovered.OnChanged += SetSelectionAreaHovered;
            
            CameraManager.Instance.OnCameraChangedLightLate += UpdateVisibleByCameraIndicator;

            ApplicationSettings.OnSetTheme += OnThemeChanged;
            // Styles the row with the current theme right away, without waiting for a theme change
            // event.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            return this;
        }
        
        /// <summary>
        /// Turns the row into a data-type header. Clear and SubscribeRowModel(null) drop the
        /// previous map object and row model, so OnClick then ignores clicks. Turning the component
        /// off runs OnDisable, which clears the hover state.
        /// </summary>
        public void InitDataType(DataType dataType)
        {
            Clear();
            SubscribeRowModel(null);

            DataType = dataType;
            enabled = false;

            _icon.sprite = dataType.Sprite();
            _labelText.text = dataType.Name(true);
            // A header label X gives a GameObject named "-- X --".
            name = "-- " + _labelText.text + " --";
            
            SetIsMapObject(false);
        }

        private void SetBaseEnabled(bool active)
        {
            IsEmpty = !active;
            
            enabled = active;
            _mainContainer.gameObject.SetActive(active);
        }
        
        /// <summary>
        /// Map-object rows place the icon at x 20 (CellHeight) and the label's left edge at 27.
        /// Header rows use 10 and 17.
        /// </summary>
        private void SetIsMapObject(bool isMapObject)
        {
            _mapObjectContent.gameObject.SetActive(isMapObject);
            _dataTypeContent.gameObject.SetActive(!isMapObject);

            _icon.transform.parent.RectTr().anchoredPosition = isMapObject
                ? Vector2.right * CellHeight
                : Vector2.right * 10;

            _labelText.rectTransform.SetOffsetMinX(isMapObject ? 27 : 17);
        }

        /// <summary>
        /// The order of steps matters here. Clear removes the old handlers before new ones attach.
        /// DataType must be set before the section lookup. The layer comes from _mapObject, so
        /// SubscribeMapObject must run first. UpdateColor reads both _mapObject and _layer, so it
        /// follows them. rowModel.MapObject is assumed non-null.
        /// </summary>
        public void Init(ListController.RowModel rowModel)
        {
            Clear();
            SubscribeRowModel(rowModel);

            DataType = rowModel.DataType;

            // A data type with no grid settings leaves Section as it was.
            if (GridModel.DataTypeSettings.ContainsKey(DataType))
            {
                SubscribeSection(GridModel.DataTypeSettings[DataType]);
            }
            
            SubscribeMapObject(rowModel.MapObject);
            SubscribeLayer(_mapObject.Reference?.Layer);

            SetBaseEnabled(true);
            SetIsMapObject(true);

            name = _mapObject.NameRef;

            _icon.sprite = _mapObject.Sprite;
            _labelText.text = _mapObject.NameRef;
            
            switch (GridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    // Removing before adding keeps repeated Init calls from stacking this handler
                    // on the shared ContentManager watchable.
                    Singleton<ContentManager>.Instance.HasOverriddenIsActive.OnChanged -= DisableOverrideIndicator;
                    Singleton<ContentManager>.Instance.HasOverriddenIsActive.OnChanged += DisableOverrideIndicator;
                    if (rowModel.MapObject.Reference != null)
                    {
                        SetIsInInspectView(rowModel.MapObject.Reference.IsInInspectView);
                    }
                    UpdateTagIndicator();
                    break;
                case MapObjectList.Type.SingleSelection:
                    break;
                case MapObjectList.Type.MultiSelection:
                    break;
            }
            
            UpdateColor();
            UpdateVisibleByCameraIndicator();
            // Runs the camera-visibility update again later through InputHandler.CallNextFrame.
            InputHandler.Instance.CallNextFrame(UpdateVisibleByCameraIndicator, 5);

            SetTheme(ApplicationSettings.Theme.UiStyle);
            // Resets hover, so a recycled cell does not keep the previous row's hover state.
            OnPointerExit(null);
        }

        /// <summary>
        /// Only the selection modes watch the row model's IsSelected. The new row's visuals refresh
        /// at once from its current value, and Standard mode only stores the model.
        /// </summary>
        private void SubscribeRowModel(ListController.RowModel row)
        {
            if (_selectionMode)
            {
                if (_rowModel != null)
                {
                    _rowModel.IsSelected.OnChanged -= RefreshSelectionVisuals;
                }

                if (row != null)
                {
                    row.IsSelected.OnChanged += RefreshSelectionVisuals;
                    RefreshSelectionVisuals(row.IsSelected);
                }
            }

            _rowModel = row;
        }
        
        /// <summary>
        /// With the attribute view disabled, the section is stored from the grid settings without
        /// subscribing. Otherwise the column-redraw handler moves to the new section, but only if
        /// that section has attributes. Removing a handler the old section never received has no
        /// effect on a C# delegate.
        /// </summary>
        private void SubscribeSection(GridModel.Group section)
        {
            if (!GridModel.AttributesViewEnabled)
            {
                Section = GridModel.DataTypeSettings[DataType];
                return;
            }

            if (Section == section)
            {
                return;
            }

            if (Section != null)
            {
                Section.OnColumnRedraw -= RedrawColumns;
            }

            if (section.HasAttributes)
            {
                section.OnColumnRedraw += RedrawColumns;
            }

            Section = section;
        }
        
        /// <summary>
        /// Passing null detaches the current object and leaves the row unbound. The actions layout
        /// gets the new reference first. Handlers are then removed from the old object, the field
        /// is swapped, and handlers are added to the new one. Standard mode also watches selection,
        /// inspect view and override state. A full UI refresh is queued for a later frame.
        /// </summary>
        private void SubscribeMapObject(IMapObjectIdentifier mapObjectId)
        {
            if (GridModel.Type == MapObjectList.Type.Standard)
            {
                if (mapObjectId?.Reference != null)
                {
                    _actionsLayout.InitMapObject(mapObjectId.Reference);
                }
            }

            if (_mapObject?.Reference != null)
            {
                var mapObject = _mapObject.Reference;
                
                mapObject.Name.OnChanged -= SetLabel;
                mapObject.IsHovered.OnChanged -= SetHoveredIndicator;
                mapObject.IsActive.OnChanged -= SetIsActiveIndicator;
                mapObject.ActiveAttribute.OnValueChanged -= UpdateColor;
                
                switch (GridModel.Type)
                {
                    case MapObjectList.Type.Standard:
                        mapObject.IsSelected.OnChanged -= SetSelectedIndicator;
                        mapObject.IsInInspectView.OnChanged -= SetIsInInspectView;
                        mapObject.IsActiveOverrideState.OnValueChanged -= RefreshOverrideStateIndication;
                        break;
                    case MapObjectList.Type.SingleSelection:
                        break;
                    case MapObjectList.Type.MultiSelection:
                        break;
                }
            }

            _mapObject = mapObjectId;

            if (mapObjectId?.Reference != null)
            {
                var mapObject = mapObjectId.Reference;
                mapObject.Name.OnChanged += SetLabel;
                mapObject.IsHovered.OnChanged += SetHoveredIndicator;
                mapObject.IsActive.OnChanged += SetIsActiveIndicator;
                mapObject.ActiveAttribute.OnValueChanged += UpdateColor;
		
                switch (GridModel.Type)
                {
                    case MapObjectList.Type.Standard:
                        mapObject.IsSelected.OnChanged += SetSelectedIndicator;
                        mapObject.IsInInspectView.OnChanged += SetIsInInspectView;
                        mapObject.IsActiveOverrideState.OnValueChanged += RefreshOverrideStateIndication;
                        // Applies the current override state now, since the event only fires on
                        // later changes.
                        RefreshOverrideStateIndication();
                        break;
                    case MapObjectList.Type.SingleSelection:
                        break;
                    case MapObjectList.Type.MultiSelection:
                        break;
                }

                if (GridModel.Type == MapObjectList.Type.Standard)
                {
                    // The lambda captures this map object, so the selection area toggles the
                    // object that was bound at this moment.
                    _selectionHandler.OnClick = () => SelectionManager.Instance.ToggleSelect(mapObject);
                }
            }
            
            InputHandler.Instance.CallNextFrame(RefreshUi, 1);
        }
        
        /// <summary>
        /// Does nothing when the layer is unchanged. Otherwise the colour-attribute handler moves
        /// from the old layer to the new one.
        /// </summary>
        private void SubscribeLayer(SubLayer layer)
        {
            if (layer == _layer)
            {
                return;
            }
            if (_layer != null)
            {
                _layer.Settings.WatchableColorAttribute.OnValueChanged -= UpdateColor;
            }
            if (layer != null)
            {
                layer.Settings.WatchableColorAttribute.OnValueChanged += UpdateColor;
            }
            _layer = layer;
        }
        
        /// <summary>
        /// Pulls current values from the map object or row model, instead of waiting for change
        /// events. It is skipped while the row is inactive or unbound. MultiSelection rows have
        /// nothing to refresh here.
        /// </summary>
        private void RefreshUi()
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (GridModel == null)
            {
                return;
            }
            if (_mapObject == null)
            {
                return;
            }
            switch (GridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    SetHoveredIndicator(_mapObject?.Reference?.IsHovered?.Value ?? false);
                    SetSelectedIndicator(_mapObject?.Reference?.IsSelected?.Value ?? false);
                    SetIsActiveIndicator(_mapObject?.Reference?.IsActive?.Value ?? false);
                    break;
                case MapObjectList.Type.SingleSelection:
                    // In SingleSelection the hover highlight appears only on a row that is hovered
                    // and not selected.
                    SetHoveredIndicator(_isHovered && !_rowModel?.IsSelected);
                    SetSingleSelectionIndicator((bool)_rowModel?.IsSelected);
                    break;
                case MapObjectList.Type.MultiSelection:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnThemeChanged(ITheme theme)
        {
            SetTheme(theme.UiStyle);
        }
        
        /// <summary>
        /// Writes the static colours that all rows share. Icon and indicator colours are applied
        /// only when UpdateColor has not set attribute colours, so those are not overwritten. The
        /// selected indicator is applied again because _selectedColor may have changed.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            // Mixes 80% of UiLight with 20% of UiActivePrimary.
            _hoveredColor = Color.Lerp(style.UiLight, style.UiActivePrimary, 0.2f);
            _bgColor = style.UiLight;
            _selectedColor = style.UiActivePrimary;
            _customOverrideColor = style.IconColor;
            // The selection preview is the icon colour at half alpha.
            _selectPreviewColor = style.IconColor.Alpha(0.5f);

            if (!_hasVisualizeAttributes)
            {
                _icon.color = style.UiLight;
                foreach (var c in _colorIndicators)
                {
                    c.color = style.IconColor;
                }
            }

            _labelText.StyleText(TextType.Regular);
            var labelAlpha = _labelText.alpha;
            _labelText.SetAlpha(labelAlpha);
            // The outline matches the text colour, so the 0.25 outline width that
            // SetSelectedIndicator applies thickens the label of a selected row.
            _labelText.outlineColor = _labelText.color;
            _hoveredIndicator.GetComponent<Image>().color = _hoveredColor;
            
            switch (GridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    SetSelectedIndicator(_mapObject?.Reference?.IsSelected.Value ?? false);
                    _actionsLayout.SetTheme(style);
                    _tagsIndicator.color = style.IconColor;
                    _wellViewIndicator.color = style.IconColor;
                    break;
                case MapObjectList.Type.SingleSelection:
                    SetSingleSelectionIndicator(_rowModel?.IsSelected ?? false);
                    break;
                case MapObjectList.Type.MultiSelection:
                    _toggleSelectionButton.StyleButton(style, SelectableStyle.Dark);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            foreach (var background in _backgrounds)
            {
                background.color = style.UiLight;
            }
        }
        
        private void SetLabel(string text)
        {
            _labelText.text = text;
        }

        /// <summary>
        /// With the attribute view active, the main container gets width leftSize and the
        /// attributes view starts at that x position. Otherwise the container fills the row.
        /// </summary>
        private void SetSize(float leftSize)
        {
            if (GridModel.AttributesViewActive)
            {
                _mainContainer.RectTr().sizeDelta = Vector2.right * leftSize;
                _attributesView.RectTr.offsetMin = Vector2.right * leftSize;
            }
            else
            {
                _mainContainer.Stretch();
            }
        }
        /// <summary>
        /// Applied on a later frame through InputHandler.CallNextFrame. The attributes view only
        /// shows when the section has attributes. An anchorMax x of 0 makes the container's width
        /// come from SetSize.
        /// </summary>
        private void SetAttributesViewActive(bool active)
        {
            if (IsEmpty)
            {
                return;
            }
            InputHandler.Instance.CallNextFrame(()=>
            {
                _attributesView.gameObject.SetActive(active && (Section?.HasAttributes ?? false));

                _mainContainer.anchorMax = new Vector2(active ? 0 : 1f, 1);
                SetSize(GridModel.LeftViewSize);
            }, 1);
        }
        
        /// <summary>
        /// Header and empty rows have no attributes view to redraw.
        /// </summary>
        private void RedrawColumns()
        {
            if (IsEmpty)
            {
                return;
            }
            _attributesView.RedrawAttributes();
        }
        /// <summary>
        /// This single-argument form matches the map object's IsHovered handler and always tweens.
        /// </summary>
        private void SetHoveredIndicator(bool hovered)
        {
            SetHoveredIndicator(hovered, tween:true);
        }

        /// <summary>
        /// The toggle button's visual state is forced to follow the row's hover, so it highlights
        /// even when the pointer is over another part of the row.
        /// </summary>
        private void SetHoveredIndicator(bool hovered, bool tween)
        {
            if (tween)
            {
                _hoveredIndicator.SetVisible(hovered);
            }
            else
            {
                _hoveredIndicator.SetActiveImmediate(hovered);
            }

            if (_toggleSelectionButton != null && _toggleSelectionButton.isActiveAndEnabled)
            {
                _toggleSelectionButton.GetComponent<MultiGraphicsColorTintSelectable>()
                    .ForceSetState(hovered ? MultiGraphicsColorTintSelectable.SelectableState.Highlighted : MultiGraphicsColorTintSelectable.SelectableState.Idle);
            }
        }
        
        /// <summary>
        /// Fades the row's own Image to the selected colour at alpha 1, or to alpha 0 to hide it.
        /// </summary>
        private void SetSingleSelectionIndicator(bool selected)
        {
            GetComponent<Image>().DOColor(_selectedColor.Alpha(selected ? 1 : 0), Transition);
        }
        private void RefreshOverrideStateIndication()
        {
            if (_mapObject == null)
            {
                return;
            }
            SetOverrideStateIndication((MapObject.OverrideStateType)_mapObject?.Reference?.IsActiveOverrideState);
        }
        /// <summary>
        /// The Custom state shows the active or the inactive marker according to the map object's
        /// IsActive. Any other state hides both. The indicator layout is then recomputed.
        /// </summary>
        private void SetOverrideStateIndication(MapObject.OverrideStateType state)
        {
            if (state == MapObject.OverrideStateType.Custom)
            {
                _overrideActiveIndicator.gameObject.SetActive(_mapObject?.Reference?.IsActive);
                _overrideInactiveIndicator.gameObject.SetActive(!_mapObject?.Reference?.IsActive);
            }
            else
            {
                DisableOverrideIndicator(false);
            }

            UpdateAnyIndicator();
        }

        /// <summary>
        /// This is also the handler for ContentManager's HasOverriddenIsActive. A value of true
        /// leaves the markers as they are, and false hides both.
        /// </summary>
        private void DisableOverrideIndicator(bool overrideActive)
        {
            if (overrideActive)
            {
                return;
            }
            
            _overrideActiveIndicator.gameObject.SetActive(false);
            _overrideInactiveIndicator.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Standard mode only, and skipped while the GameObject is inactive. OnEnable later calls
        /// RefreshUi to catch up.
        /// </summary>
        private void SetSelectedIndicator(bool selected)
        {
            if (!gameObject.activeSelf)
            {
                return;
            }
            if (_selectionMode)
            {
                return;
            }
            
            _selectedIndicator.DOColor(_selectedColor.Alpha(selected ? 1 : 0), Transition);
            _labelText.outlineWidth = selected ? 0.25f : 0f;
        }
        /// <summary>
        /// While the pointer is over the selection area, shows the preview colour. On exit it
        /// returns to the full selected colour, or to alpha 0 if the object is not selected.
        /// </summary>
        private void SetSelectionAreaHovered(bool hovered)
        {
            if (_selectionMode)
            {
                return;
            }
            _selectedIndicator.DOColor(hovered
                ? _selectPreviewColor
                : _selectedColor.Alpha(_mapObject?.Reference?.IsSelected.Value ?? false ? 1 : 0), Transition);
        }
        
        /// <summary>
        /// An inactive map object's label is drawn at half alpha.
        /// </summary>
        private void SetIsActiveIndicator(bool active)
        {
            _labelText.SetAlpha(active ? 1 : 0.5f);
        }

        /// <summary>
        /// Set by UpdateColor and read by SetTheme, so theme changes do not replace attribute
        /// colours.
        /// </summary>
        private bool _hasVisualizeAttributes;

        /// <summary>
        /// These colours are static and are overwritten on every SetTheme call, so the last theme
        /// applied wins for all rows.
        /// </summary>
        private static Color _hoveredColor;
        private static Color _bgColor;
        private static Color _selectedColor;
        private static Color _customOverrideColor;
        private static Color _selectPreviewColor;

        /// <summary>
        /// Falls back to two grey stripes in three cases. The first is when the map object has no
        /// reference. The second is when the layer is not a MapObjectSubLayer. The third is when
        /// its colourable attribute exists but has no preset colours. Otherwise the attribute
        /// supplies the material properties. Those colours are used only when preset content exists
        /// and the type is not Icon.
        /// </summary>
        private void UpdateColor()
        {
            MaterialProperties materialProperties = new MaterialProperties(
                new[] { Color.gray, Color.gray},
                MaterialType.Stripes);
            if (_mapObject.Reference == null)
            {
                SetDefaultColor(materialProperties);
                return;
            }

            if (_layer is not MapObjectSubLayer mapObjectSubLayer)
            {
                SetDefaultColor(materialProperties);
                return;
            }

            if (mapObjectSubLayer.ColorableAttribute != null && !mapObjectSubLayer.ColorableAttribute.AttributeWithPresetColor.HasContent())
            {
                _hasVisualizeAttributes = false;
                SetDefaultColor(materialProperties);
                return;
            }
            
            if (mapObjectSubLayer.ColorableAttribute != null)
            {
                materialProperties = mapObjectSubLayer.ColorableAttribute.GetMaterialProperties(_mapObject.Reference);
                _hasVisualizeAttributes = mapObjectSubLayer.ColorableAttribute.AttributeWithPresetColor.HasContent() && materialProperties.Type != MaterialType.Icon;
            }
            
            if (!_hasVisualizeAttributes)
            {
                SetDefaultColor(materialProperties);
                return;
            }
            
            // Solid paints every indicator with the first colour. Stripes gives indicator i colour
            // i. In both cases the icon takes a contrasting tint of the first colour. Icon types
            // never get here, because the flag is false for them. None leaves the colours
            // unchanged.
            switch (materialProperties.Type)
            {
                case MaterialType.Solid:
                    var solidColor = materialProperties.Colors[0];
                    _icon.color = solidColor.GetTintedContrastColor();
                    foreach (var colorIndicator in _colorIndicators)
                    {
                        colorIndicator.color = solidColor;
                    }
                    break;
                case MaterialType.Stripes:
                    for (int i = 0; i < _colorIndicators.Length; i++)
                    {
                        _colorIndicators[i].color = materialProperties.Colors[i];
                    }
                    _icon.color = materialProperties.Colors[0].GetTintedContrastColor();
                    break;
                case MaterialType.None:
                case MaterialType.Icon:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Gives indicator i colour i and tints the icon to contrast with the first colour.
        /// </summary>
        private void SetDefaultColor(MaterialProperties prop)
        {
            for (int i = 0; i < _colorIndicators.Length; i++)
            {
                _colorIndicators[i].color = prop.Colors[i];
            }
            _icon.color = prop.Colors[0].GetTintedContrastColor();
        }

        /// <summary>
        /// Standard mode only. Shows the inspect-view marker and recomputes the shared indicator
        /// layout.
        /// </summary>
        private void SetIsInInspectView(bool isViewed)
        {
            if (_selectionMode)
            {
                return;
            }
            _wellViewIndicator.gameObject.SetActive(isViewed);
            UpdateAnyIndicator();
            UpdateVisibleByCameraIndicator();
        }

        /// <summary>
        /// Skipped in the selection modes and for rows without a map object. The tag marker follows
        /// whether TagsManager reports the object as tagged.
        /// </summary>
        private void UpdateTagIndicator()
        {
            if (_selectionMode)
            {
                return;
            }
            if (_rowModel?.MapObject?.Reference == null)
            {
                return;
            }
            
            _tagsIndicator.gameObject.SetActive(TagsManager.Instance.IsTagged(_rowModel.MapObject.Reference));
            UpdateAnyIndicator();
        }

        /// <summary>
        /// Shows the indicator layout when any of its four markers (tag, inspect view, override
        /// active, override inactive) is active.
        /// </summary>
        private void UpdateAnyIndicator()
        {
            if (_selectionMode)
            {
                return;
            }
            _indicatorsLayout.gameObject.SetActive(_tagsIndicator.gameObject.activeSelf || _wellViewIndicator.gameObject.activeSelf || _overrideActiveIndicator.gameObject.activeSelf || _overrideInactiveIndicator.gameObject.activeSelf);
        }
        
        private void UpdateVisibleByCameraIndicator()
        {
            if (_mapObject == null)
            {
                return;
            }
        }

        /// <summary>
        /// Hides the options popup only when this row's actions layout is using it.
        /// </summary>
        private void TryHidePopups()
        {
            if (_selectionMode)
            {
                return;
            }
            if (_actionsLayout.IsUsingOptionsPopup)
            {
                OptionsPopup.Hide();
            }
        }
        
        /// <summary>
        /// Resets hover and pulls the current state, because some indicator updates return early
        /// while the row is inactive.
        /// </summary>
        [UsedImplicitly] private void OnEnable()
        {
            OnPointerExit(null);
            RefreshUi();
        }

        /// <summary>
        /// Clears hover, so a disabled row does not leave its map object marked as hovered.
        /// </summary>
        [UsedImplicitly] private void OnDisable()
        {
            OnPointerExit(null);
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _mapObject?.Reference?.IsHovered?.Set(true);
            _isHovered.Value = true;
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _mapObject?.Reference?.IsHovered?.Set(false);
            _isHovered.Value = false;
        }

        /// <summary>
        /// In Standard mode the actions stay visible while the row is hovered, or while this row's
        /// options popup is open. Because this method also runs on OptionsPopup.OnHide, closing the
        /// popup hides the actions unless the row is still hovered.
        /// </summary>
        private void RefreshHoverElements()
        {
            switch (GridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    _actionsLayout.SetVisible(_isHovered || (IsUsingOptionsPopup && OptionsPopup.IsVisible));
                    break;
                case MapObjectList.Type.SingleSelection:
                    SetHoveredIndicator(_isHovered.Value && !_rowModel?.IsSelected, true);
                    break;
                case MapObjectList.Type.MultiSelection:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Only the selection modes subscribe this handler through SubscribeRowModel, so Standard
        /// mode never reaches the default case.
        /// </summary>
        private void RefreshSelectionVisuals(bool isSelected)
        {
            RefreshHoverElements();
            switch (GridModel.Type)
            {
                case MapObjectList.Type.SingleSelection:
                    SetSingleSelectionIndicator(isSelected);
                    break;
                case MapObjectList.Type.MultiSelection:
                    _addSelectedIcon.gameObject.SetActive(!isSelected);
                    _removeSelectedIcon.gameObject.SetActive(isSelected);
                    // An unselected row is faded to half alpha. A selected row fades the overlay
                    // out completely.
                    _nonSelectedFader.DOFade(isSelected ? 0 : 0.5f, Transition);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Header rows and rows without a row model ignore clicks. In Standard mode a click toggles
        /// selection only while Ctrl is held. SingleSelection always sets the row to selected, and
        /// MultiSelection flips its state.
        /// </summary>
        private void OnClick()
        {
            if (_rowModel == null || _rowModel.IsHeader)
            {
                return;
            }
            
            switch (GridModel.Type)
            {
                case MapObjectList.Type.Standard:
                    if (_rowModel.MapObject.Reference != null && InputHandler.CtrlIsPressed)
                    {
                        SelectionManager.Instance.ToggleSelect(_rowModel.MapObject.Reference);
                    }
                    break;
                case MapObjectList.Type.SingleSelection:
                    _rowModel.IsSelected.Value = true;
                    SetSingleSelectionIndicator(true);
                    break;
                case MapObjectList.Type.MultiSelection:
                    _rowModel.IsSelected.Toggle();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resets the row before it is reused. It detaches the map object and layer, and if this
        /// row holds the options popup, it releases it and hides it immediately.
        /// </summary>
        private void Clear()
        {
            DataType = default;
            SubscribeMapObject(null);
            SubscribeLayer(null);

            if (IsUsingOptionsPopup)
            {
                SetCurrentOptionsUser(null);
                RefreshHoverElements();
                OptionsPopup.HideImmediate();
            }
            
            TryHidePopups();
        }
		
        /// <summary>
        /// Removes the handlers that this row added to managers, the map object, the layer and the
        /// theme settings. Each manager is checked first, so teardown still works once that
        /// instance is gone. All of the map object's handlers are removed whatever the mode,
        /// because removing one never added has no effect.
        /// </summary>
        [UsedImplicitly]
        private void OnDestroy()
        {
            if (TagsManager.Instance)
            {
                TagsManager.Instance.OnTagsUpdate -= UpdateTagIndicator;
            }
            if (Singleton<ContentManager>.Instance != null)
            {
                Singleton<ContentManager>.Instance.HasOverriddenIsActive.OnChanged -= DisableOverrideIndicator;
            }
            if (_mapObject?.Reference != null)
            {
                var mapObject = _mapObject.Reference;
                mapObject.Name.OnChanged -= SetLabel;
                mapObject.IsHovered.OnChanged -= SetHoveredIndicator;
                mapObject.IsActive.OnChanged -= SetIsActiveIndicator;
                mapObject.ActiveAttribute.OnValueChanged -= UpdateColor;
                mapObject.IsSelected.OnChanged -= SetSelectedIndicator;
                mapObject.IsInInspectView.OnChanged -= SetIsInInspectView;
                mapObject.IsActiveOverrideState.OnValueChanged -= RefreshOverrideStateIndication;
            }
            SubscribeLayer(null);
            // Releases the shared options popup slot, so OnHide does not keep a handler on a
            // destroyed row.
            if (CurrentOptionsPopupUser == this)
            {
                SetCurrentOptionsUser(null);
            }
            _onDestroying?.Invoke();
            ApplicationSettings.OnSetTheme -= OnThemeChanged;
        }

        private Action _onDestroying;
    }
}
