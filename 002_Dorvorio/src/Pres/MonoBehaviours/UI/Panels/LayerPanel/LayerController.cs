/*
 * Drives one row of the layer panel, either for a main layer or for one of its sub-layers. A
 * main-layer row subscribes to its layer's settings, content loading state and child list. It
 * creates and destroys child rows through an injected factory into its sub-layer container. A
 * sub-layer row follows the sub-layer's settings and visibility and wires its popup button to the
 * attributes popup or the tools hierarchy popup. Rows may be reused: the init methods swap event
 * subscriptions from the previous layer to the new one, and OnReturnedToPool and OnDestroy release
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ColorLegends;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.SettingsPanels;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Tooltip = Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using SubLayer = Dorvorio.Pres.Layers.SubLayer;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MainCanvasUtility = Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel
{
    public class LayerController : MonoBehaviour, IRearrangableItem, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Child rows keyed by the sub-layer they show; SyncSubLayers keeps this in step with the
        /// main layer's drawable children, and only main-layer rows fill it.
        /// </summary>
        private readonly Dictionary<SubLayer, LayerController> _subLayers =
            new Dictionary<SubLayer, LayerController>();

        private RectTransform _rectTr;
        private ColorLegendPanel _colorLegendPanel;
        /// <summary>
        /// Static cache shared by every row, filled on first use of Popups from the UI manager's
        /// main canvas.
        /// </summary>
        private static PopupsContainer _popups;

        [Space(10), Header("Loading")] [SerializeField]
        private RectTransform _loadingContent;

        [SerializeField] private TMP_Text _loadCounterText;
        [SerializeField] private UIManagerProgressBarLoop _loopingLoadingBar;
        [SerializeField] private ProgressBar _progressBar;

        [Header("Loaded")] [SerializeField]
        private RectTransform _loadedContent;

        [SerializeField] private PermissionVisualizer _permissionVisualizer;
        [SerializeField] private Image _layerIcon;
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private DragHandler _dragHandler;
        [SerializeField] private FadeableElement _grabArea;
        [SerializeField] private Image _grabPopIndicator;
        [SerializeField] private RectTransform _subLayerContainer;

        [Space]
        [SerializeField] private Toggle _openGroupToggle;
        [SerializeField] private Toggle _visibilityToggle;

        [Space]
        [SerializeField] private Button _unloadButton;
        [SerializeField] private Toggle _filterToggle;
        [SerializeField] private Button _colorLegendButton;
        [SerializeField] private Button _popupButton;
        [SerializeField] private Image _popupButtonIcon;
        [SerializeField] private Image _settingsUserIndicator;
        [SerializeField] private RectTransform _colorPreviewContainer;
        [SerializeField] private Image _settingsIcon;

        [Header("Sprites")] [SerializeField] private Sprite _attributesSprite;
        [SerializeField] private Sprite _hierarchySprite;

        /// <summary>
        /// Factory supplied by the panel in MainLayerInit; called with a sub-layer and the
        /// container it should be placed in, and returns the child row's controller.
        /// </summary>
        private Func<SubLayer, RectTransform, LayerController> _subControllerConstructor;
        private RectTransform _activeContainer;
        private RectTransform _pooledContainer;

        private Image _bg;

        /// <summary>
        /// Built once in InitBase: the three not-yet-loaded states all map to the same loading
        /// content, so switching between them shows the same rect.
        /// </summary>
        private Dictionary<ContentLoadingState, RectTransform> _stateContent;

        /// <summary>
        /// Static, so the last SetTheme call sets the indicator colour for every row at once.
        /// </summary>
        private static Color _settingsUserColor;

        /// <summary>
        /// Invoked by the unload button; set to the data source's UnloadAllData for main layers and
        /// cleared for sub-layers and on resubscription.
        /// </summary>
        private Action OnUnload;

        private bool _baseInitialized;

        /// <summary>
        /// Remember which layer events are currently attached, so the next Subscribe call can
        /// detach them before attaching to a new layer.
        /// </summary>
        private MainLayer _subscribedMainLayer;
        private MapObjectSubLayer _subscribedSubLayer;
        /// <summary>
        /// Shared by all rows: while one row is grabbed, no other row shows its grab area even when
        /// hovered.
        /// </summary>
        private static LayerController _grabbedController;
        private bool _isHovered;
        private bool _isNarrow;

        /// <summary>
        /// Lazily cached so GetComponent runs only once per instance.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public bool IsMainLayer { get; private set; }
        public MainLayer MainLayer { get; private set; }
        public SubLayer SubLayer { get; private set; }

        private MapObjectSubLayer MapObjectSubLayer => SubLayer as MapObjectSubLayer;

        private bool IsLayerEnabled => IsMainLayer ? MainLayer.Settings.IsEnabled : SubLayer.Settings.IsEnabled;
        /// <summary>
        /// Unlike IsLayerEnabled, a sub-layer's visibility comes from its IsVisible watchable, so
        /// an enabled sub-layer can still be drawn faded as not visible.
        /// </summary>
        private bool IsLayerVisible => IsMainLayer ? MainLayer.Settings.IsEnabled : SubLayer.IsVisible;
        private bool LayerHasAttributes => !IsMainLayer && MapObjectSubLayer.AttributesCount > 0;

        private static PopupsContainer Popups => _popups ??
            (_popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer);

        private static LayerSettingsPopup LayerAttributesPopup => Popups.GetPopup<LayerSettingsPopup>();
        private static ToolsHierarchyPopup ToolsHierarchyPopup => Popups.GetPopup<ToolsHierarchyPopup>();

        public Button MoveUpButton { get; }
        public Button MoveDownButton { get; }
        public DragHandler DragHandler => _dragHandler;
        public RectTransform SubLayerContainer => _subLayerContainer;

        private bool _isDestroyed;

        private void InitBase()
        {
            // Guard so the dictionary and the unload listener are set up once per object even when
            // the row is re-initialized for another layer.
            if (_baseInitialized) return;
            _baseInitialized = true;

            _stateContent = new Dictionary<ContentLoadingState, RectTransform>
            {
                {ContentLoadingState.NotInitialized, _loadingContent},
                {ContentLoadingState.Queued, _loadingContent},
                {ContentLoadingState.Loading, _loadingContent},
                {ContentLoadingState.Loaded, _loadedContent}
            };

            // The lambda reads OnUnload at click time, so the action can be swapped per layer
            // without touching the listener.
            _unloadButton.onClick.AddListener(() => { OnUnload?.Invoke(); });
        }

        /// <summary>
        /// Sets the row up for a main layer and returns itself so the caller can chain it after the
        /// factory call; it can be called again on a reused row.
        /// </summary>
        public LayerController MainLayerInit(
            MainLayer layer,
            Func<SubLayer, RectTransform, LayerController> subControllerConstructor,
            RectTransform activeContainer,
            RectTransform pooledContainer)
        {
            gameObject.name = $"{layer.Name} controller";
            IsMainLayer = true;
            MainLayer = layer;
            SubLayer = null;

            _subControllerConstructor = subControllerConstructor;
            _activeContainer = activeContainer;
            _pooledContainer = pooledContainer;

            // Listeners must go before Init assigns the toggle state, otherwise a listener left
            // from a previous layer would write that value into the wrong layer's settings.
            _visibilityToggle.onValueChanged.RemoveAllListeners();
            InitBase();
            SubscribeMainLayer(layer);
            Init(true);
            SetIsNarrow(_isNarrow);

            IEditableDataSource dataSource = layer.Content.GetDataSource();
            _permissionVisualizer.Init(dataSource);

            // The toggle state is assigned before the listener is added, so this assignment does
            // not reach SetGroupOpen through the listener; SetGroupOpen is called explicitly on
            // the next line instead.
            _openGroupToggle.isOn = layer.Settings.IsExpanded;
            SetGroupOpen(layer.Settings.IsExpanded);

            _openGroupToggle.onValueChanged.AddListener(SetGroupOpen);

            // Deferred by one frame; the legend button is deactivated either way, and the click
            // listener is added only when some child is a MapObjectSubLayer with attributes.
            InputHandler.Instance.CallNextFrame(() =>
            {
                bool colorLegendSupport = layer.ChildLayers.Any(l =>
                    l is MapObjectSubLayer {HasAttributes: true});

                _colorLegendButton.gameObject.SetActive(false);

                if (colorLegendSupport)
                {
                    _colorLegendButton.onClick.AddListener(OpenColorLegendPanel);
                }
            });

            // Only main-layer rows get this background image; SetTheme checks it before use. It
            // starts fully transparent and SetTheme keeps the alpha it finds.
            _bg = gameObject.EnsureComponent<Image>();
            _bg.color = ApplicationSettings.Theme.UiStyle.UiMedium.Alpha(0);
            _bg.type = Image.Type.Sliced;

            _visibilityToggle.onValueChanged.AddListener(isOn => { layer.Settings.IsEnabled = isOn; });

            _progressBar.speed = 0;
            // Progress shows at least 1 percent, so a download at 0 percent still draws a sliver.
            _progressBar.currentPercent = Mathf.Max(1, layer.Content.State.DownloadProgress.Value.Percent);

            // With this flag false the filter toggle stays hidden and the row starts in the idle
            // layout until SetContent chooses otherwise.
            bool canBeVisible = false;
            _filterToggle.gameObject.SetActive(canBeVisible);
            if (canBeVisible == false)
            {
                SetVisibleIdleState();
                _filterToggle.gameObject.SetActive(false);
            }

            return this;
        }

        /// <summary>
        /// Sets the row up for a sub-layer; SubLayer is assigned before SubscribeSubLayer because
        /// that method reads SubLayer.Parent to decide on the tools hierarchy trigger.
        /// </summary>
        public void InitSubLayer(SubLayer layer)
        {
            gameObject.name = $"{layer.Name} controller";
            IsMainLayer = false;
            MainLayer = null;
            SubLayer = layer;
            // Sub-layers cannot be unloaded, so the unload button's listener does nothing for
            // them.
            OnUnload = null;

            _visibilityToggle.onValueChanged.RemoveAllListeners();
            InitBase();
            SubscribeSubLayer(layer as MapObjectSubLayer);
            Init(false);

            _permissionVisualizer.gameObject.SetActive(false);
            _openGroupToggle.gameObject.SetActive(false);

            _visibilityToggle.onValueChanged.AddListener(isOn => { layer.Settings.IsEnabled = isOn; });

            // These two lines run after Init, which had shown the popup button for every
            // sub-layer, and narrow that down by geometry and parent type.
            bool hasGraphics = layer.DataType.GeoType().AvailableSettings().HasGraphics;
            // The popup button shows when the geometry type has graphics or the parent is a tools
            // layer; the colour preview shows when it has graphics or the parent is not a tools
            // layer.
            _popupButton.gameObject.SetActive(hasGraphics || layer.Parent.Type == LayerType.Tools);
            _colorPreviewContainer.gameObject.SetActive(hasGraphics || layer.Parent.Type != LayerType.Tools);

            SetVisibleIdleState();
            _filterToggle.gameObject.SetActive(false);

            // Only map-object and tools parents are handled; any other parent type throws, leaving
            // the row partly set up.
            switch (layer.Parent.Type)
            {
                case LayerType.MapObject:
                    _popupButtonIcon.sprite = _attributesSprite;
                    break;
                case LayerType.Tools:
                    _popupButtonIcon.sprite = _hierarchySprite;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Shared setup for both row kinds; it runs after the Subscribe call, so the name,
        /// visibility and content have already been synced.
        /// </summary>
        private void Init(bool isMainLayer)
        {
            IsMainLayer = isMainLayer;
            _grabArea.HideImmediate();
            // Only main-layer rows take pointer hits on the grab area, which keeps sub-layer rows
            // out of drag reordering.
            _grabArea.GetComponent<Image>().raycastTarget = isMainLayer;
            _grabPopIndicator.color = Color.clear;
            _grabPopIndicator.gameObject.SetActive(isMainLayer);
            bool isSubLayer = !isMainLayer;
            _popupButton.gameObject.SetActive(isSubLayer);

            // Attribute colour previews apply only to map-object sub-layers; removing the handler
            // before adding it keeps a re-initialized row from gaining another copy of it here.
            if (isSubLayer && MapObjectSubLayer != null)
            {
                SetSettingsButtonColors();
                if (LayerHasAttributes)
                {
                    SubLayer.Settings.WatchableColorAttribute.OnValueChanged -= SetSettingsButtonColors;
                    SubLayer.Settings.WatchableColorAttribute.OnValueChanged += SetSettingsButtonColors;
                }
            }


            // Safe against feedback here because the init methods remove the toggle's listeners
            // before calling Init.
            _visibilityToggle.isOn = IsLayerEnabled;

            _colorLegendButton.gameObject.SetActive(IsMainLayer);

            // Clearing the toggle graphic stops the toggle from showing its own on/off checkmark;
            // SetGroupOpen shows the state by rotating the arrow instead.
            _openGroupToggle.graphic = null;
            RectTransform colorButtonRectTr = _colorLegendButton.RectTr();
            colorButtonRectTr.SetTooltip(
                Tooltip.TooltipState.PointToRectTransform("View colors", colorButtonRectTr, Alignment.Top));

            SetSettingsUserIndicator(false);

            // Must follow the assignment of IsMainLayer and MainLayer, since the unload rule reads
            // both.
            RefreshCanUnload();

            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Detaches every handler from the previously shown main layer, then attaches to the given
        /// one and syncs at once so the row shows the current state without waiting for an event.
        /// Passing null only detaches, which is how Clear uses it.
        /// </summary>
        private void SubscribeMainLayer(MainLayer layer)
        {
            if (_subscribedMainLayer != null)
            {
                _subscribedMainLayer.Settings.WatchableName.OnChanged -= SyncNameLabel;
                _subscribedMainLayer.Settings.WatchableIsEnabled.OnValueChanged -= SyncVisibility;
                _subscribedMainLayer.Settings.OnChanged -= OnSettingsChangedIndication;
                _subscribedMainLayer.OnLayerHasDrawingDataChanged -= SyncSubLayers;

                IEditableDataSource subscribedDataSource = _subscribedMainLayer.Content.GetDataSource();
                if (subscribedDataSource != null)
                {
                    subscribedDataSource.OnUpdated -= SyncSubLayersOnDataSourceUpdate;
                }

                _subscribedMainLayer.ChildLayers.OnValueChanged -= SyncSubLayers;
                OnUnload = null;

                _subscribedMainLayer.Content.State.DownloadProgress.OnChanged -= SetLoadingPercent;
                _subscribedMainLayer.Content.State.OnStateChange -= SetContent;
            }

            if (layer != null)
            {
                layer.Settings.WatchableName.OnChanged += SyncNameLabel;
                layer.Settings.WatchableIsEnabled.OnValueChanged += SyncVisibility;
                layer.Settings.OnChanged += OnSettingsChangedIndication;
                layer.OnLayerHasDrawingDataChanged += SyncSubLayers;

                SyncNameLabel(layer.Settings.LayerName);
                SyncVisibility();
                OnSettingsChangedIndication();

                IEditableDataSource dataSource = layer.Content.GetDataSource();
                if (dataSource != null)
                {
                    dataSource.OnUpdated += SyncSubLayersOnDataSourceUpdate;
                    // Unloading is possible only when the layer has a data source; otherwise
                    // OnUnload stays null from the detach step.
                    OnUnload = dataSource.UnloadAllData;
                }

                layer.ChildLayers.OnValueChanged += SyncSubLayers;
                // Builds the child rows right away; later child list changes and drawing data
                // changes call it again.
                SyncSubLayers();

                layer.Content.State.DownloadProgress.OnChanged += SetLoadingPercent;
                layer.Content.State.OnStateChange += SetContent;
                // Applies the current loading state right away, since OnStateChange fires only on
                // later changes.
                SetContent(layer.Content.State);
            }

            _subscribedMainLayer = layer;
        }

        /// <summary>
        /// Detaches from the previous sub-layer and attaches to the given one; passing null only
        /// detaches. The tools check reads SubLayer, not the argument, so it still runs when called
        /// with null.
        /// </summary>
        private void SubscribeSubLayer(MapObjectSubLayer layer)
        {
            if (SubLayer != null && SubLayer.Parent.Type == LayerType.Tools)
            {
                InitToolHierarchyTrigger();
            }

            if (_subscribedSubLayer != null)
            {
                _subscribedSubLayer.Settings.WatchableName.OnChanged -= SyncNameLabel;
                _subscribedSubLayer.IsVisible.OnValueChanged -= SyncVisibility;
                _subscribedSubLayer.Settings.OnChanged -= OnSettingsChangedIndication;
                _subscribedSubLayer.IsUsingSettings.OnChanged -= SetSettingsUserIndicator;
                // Covers every layer with attributes, since Init subscribes the handler whenever
                // AttributesCount > 0.
                if (_subscribedSubLayer.AttributesCount > 0)
                {
                    _subscribedSubLayer.Settings.WatchableColorAttribute.OnValueChanged -= SetSettingsButtonColors;
                }
            }

            if (layer != null)
            {
                layer.Settings.WatchableName.OnChanged += SyncNameLabel;
                layer.IsVisible.OnValueChanged += SyncVisibility;
                layer.Settings.OnChanged += OnSettingsChangedIndication;

                SyncNameLabel(layer.Settings.Name);
                SyncVisibility();
                OnSettingsChangedIndication();

                layer.IsUsingSettings.OnChanged += SetSettingsUserIndicator;

                // The attributes trigger is set after the tools trigger, and each one removes the
                // other, so for a sub-layer with graphics the attributes popup ends up on the
                // button.
                bool hasGraphics = layer.DataType.GeoType().AvailableSettings().HasGraphics;

                if (hasGraphics)
                {
                    InitAttributesTrigger();
                    SetSettingsButtonColors();
                    if (layer.AttributesCount > 1)
                    {
                        SubLayer.Settings.WatchableColorAttribute.OnValueChanged += SetSettingsButtonColors;
                    }
                }
            }

            _subscribedSubLayer = layer;
        }

        /// <summary>
        /// Adapter that drops the data source argument so the update event can reuse SyncSubLayers.
        /// </summary>
        private void SyncSubLayersOnDataSourceUpdate(IEditableDataSource a) => SyncSubLayers();

        /// <summary>
        /// Reconciles child rows with the main layer's children that have draw data: missing ones
        /// are created through the factory, stale ones are destroyed, and the rows are then
        /// reordered to match the child list.
        /// </summary>
        private void SyncSubLayers()
        {
            // Only children with draw data get rows, so a child without drawing data has no row
            // even though it is in ChildLayers.
            SubLayer[] newSubLayers = MainLayer.ChildLayers.Where(l => l.HasDrawData).ToArray();

            newSubLayers.SyncCollection(_subLayers.Keys.ToArray(),
                AddNewSubLayer,
                RemoveSubLayer
                );

            // Used as the callback for sub-layers present in the new list but not yet in the
            // dictionary.
            void AddNewSubLayer(SubLayer subLayer)
            {
                LayerController controller = _subControllerConstructor.Invoke(subLayer, SubLayerContainer);
                _subLayers.Add(subLayer, controller);
                controller.RectTr.SetAsLastSibling();
            }

            // Used as the callback for sub-layers that are no longer drawable; the row's
            // GameObject is destroyed rather than pooled.
            void RemoveSubLayer(SubLayer subLayer)
            {
                LayerController controller = _subLayers[subLayer];
                _subLayers.Remove(subLayer);
                Destroy(controller.gameObject);
            }

            // The arrow depends on whether the layer has any children at all, not on how many of
            // them got rows.
            SetHasSubControllers(MainLayer.HasChildren);

            // Moving each row to the end in list order leaves sibling order equal to child order;
            // for children A, B, C, A goes last, then B, then C, giving A, B, C. Every entry must
            // already be in the dictionary, or the indexer throws.
            foreach (SubLayer subLayer in newSubLayers)
            {
                _subLayers[subLayer].RectTr.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Progress updates switch from the looping bar to the percent bar; e.g. 3 of 10 items
        /// shows "3/10" with the bar at the value's percent. Updates after loading finishes are
        /// ignored.
        /// </summary>
        private void SetLoadingPercent(LoadingProgress value)
        {
            if (MainLayer.Content.State.Loading.Value == ContentLoadingState.Loaded) return;

            _progressBar.gameObject.SetActive(true);
            _loopingLoadingBar.gameObject.SetActive(false);
            _loadCounterText.text = $"{value.CurrentCount}/{value.TotalCount}";
            _progressBar.currentPercent = value.Percent;
        }

        /// <summary>
        /// Points the popup button at the attributes popup, first removing any tools hierarchy
        /// trigger on the same EventTrigger; main layers get no trigger.
        /// </summary>
        private void InitAttributesTrigger()
        {
            EventTrigger trigger = _popupButton.GetComponent<EventTrigger>();
            ToolsHierarchyPopup.RemoveTrigger(trigger);

            if (IsMainLayer) return;

            // The popup receives this controller when triggered, so it can edit this row's
            // sub-layer settings.
            LayerAttributesPopup.AddTrigger(trigger, () => { LayerAttributesPopup.SetQuickSettings(this); });
        }

        /// <summary>
        /// The mirror of InitAttributesTrigger: removes the attributes trigger and attaches the
        /// tools hierarchy popup with the sub-layer's name.
        /// </summary>
        private void InitToolHierarchyTrigger()
        {
            EventTrigger trigger = _popupButton.GetComponent<EventTrigger>();
            LayerAttributesPopup.RemoveTrigger(trigger);

            if (IsMainLayer) return;

            ToolsHierarchyPopup.AddTrigger(trigger, () =>
                ToolsHierarchyPopup.InitHierarchy(SubLayer.Name, SubLayer as ToolsSubLayer));
        }

        /// <summary>
        /// Restyles the row and then every child row, both those under the sub-layer container and
        /// those in the dictionary; it also sets the shared indicator colour.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            if (_bg)
            {
                _bg.color = style.UiMedium.Alpha(_bg.color.a);
            }

            _layerIcon.sprite = IsMainLayer ? MainLayer.Icon : SubLayer.Icon;

            _visibilityToggle.StyleIconToggle(style);
            _filterToggle.StyleIconToggle(style);
            _colorLegendButton.StyleSelectable(style, DropdownStyle.Regular);
            _popupButton.StyleSelectable(style, DropdownStyle.Regular);
            _popupButton.SetSelectableColors(SelectableStyle.Standard, _settingsIcon);
            // Assumes the popup icon has a second child image, which is tinted with the icon
            // colour.
            _popupButtonIcon.transform.GetChild(1).GetComponent<Image>().color = style.IconColor;
            _unloadButton.StyleButton(style);

            _loopingLoadingBar.StyleProgressBarMainColor(style);
            _progressBar.StyleProgressBar(style);
            _loadCounterText.StyleText(TextType.Menu);

            _settingsUserColor = style.UiActivePrimary;

            _openGroupToggle.SetSelectableColors(SelectableStyle.Icon);
            _label.StyleText(TextType.Menu);
            _grabArea.GetComponent<Image>().color = style.UiActivePrimary.Alpha(0.4f);

            foreach (Transform child in _subLayerContainer)
            {
                LayerController childController = child.GetComponent<LayerController>();
                if (childController)
                {
                    childController.SetTheme(style);
                }
            }

            _permissionVisualizer.SetTheme(style);

            foreach (LayerController subController in _subLayers.Values)
            {
                subController.SetTheme(style);
            }
        }

        /// <summary>
        /// Chooses which content rect to show from the loading state; for example, a state reported
        /// as Queued that is not busy and already has content is treated as Loaded.
        /// </summary>
        private void SetContent(ContentState state)
        {
            ContentLoadingState state0 = state.Loading.Value;

            if (!state.IsBusy && state.HasContent)
            {
                state0 = ContentLoadingState.Loaded;
            }


            // All rects are hidden first because several states share the same loading rect;
            // hiding it only for the old state could hide the new one too.
            foreach (RectTransform contentRect in _stateContent.Values)
            {
                contentRect.gameObject.SetActive(false);
            }

            _stateContent[state0].gameObject.SetActive(true);


            bool canShowLoopLoadingIndicator =
                state0 == ContentLoadingState.Queued || state0 == ContentLoadingState.Loading;
            // The looping bar stands in only until a progress value arrives; once
            // SetLoadingPercent has shown the percent bar, the loop stays hidden.
            _loopingLoadingBar.gameObject.SetActive(canShowLoopLoadingIndicator && !_progressBar.gameObject.activeSelf);

            switch (state0)
            {
                case ContentLoadingState.NotInitialized:
                    // During loading the label moves into the loading rect, stretched with a 5
                    // unit left inset and a 50 unit right inset to leave room for the progress
                    // widgets.
                    _label.rectTransform.SetParent(_stateContent[state0]);
                    _label.rectTransform.Stretch();
                    _label.rectTransform.offsetMin = Vector2.right * 5;
                    _label.rectTransform.offsetMax = Vector2.left * 50;
                    SetLayerVisibleIndicator(true);
                    break;
                case ContentLoadingState.Queued:
                    // In case of stale data, may have data while busy
                    if (state.HasContent)
                    {
                        // The idle state shows the loaded content, and the loading rect is then
                        // reactivated, so stale content and the loading indicator show together.
                        SetVisibleIdleState();
                        _stateContent[state0].gameObject.SetActive(true);
                    }
                    else
                    {
                        _label.rectTransform.SetParent(_stateContent[state0]);
                        _label.rectTransform.Stretch();
                        _label.rectTransform.offsetMin = Vector2.right * 5;
                        _label.rectTransform.offsetMax = Vector2.left * 50;
                    }

                    // While queued or loading, the row fades to full opacity whatever the layer's
                    // visibility, overriding the fade SetVisibleIdleState started.
                    SetLayerVisibleIndicator(true);
                    break;
                case ContentLoadingState.Loading:
                    _label.rectTransform.SetParent(_stateContent[state0]);
                    _label.rectTransform.Stretch();
                    _label.rectTransform.offsetMin = Vector2.right * 5;
                    _label.rectTransform.offsetMax = Vector2.left * 50;
                    SetLayerVisibleIndicator(true);
                    break;
                case ContentLoadingState.Loaded:
                    SetVisibleIdleState();
                    break;
            }
        }

        /// <summary>
        /// Moves the row to its loaded layout: all state rects and both bars are hidden, the label
        /// returns beside the grab area as its last sibling, and the loaded content is shown with
        /// visibility re-synced.
        /// </summary>
        private void SetVisibleIdleState()
        {
            _stateContent.ForEach((pair, i) => { pair.Value.gameObject.SetActive(false); });

            _loopingLoadingBar.gameObject.SetActive(false);
            _progressBar.gameObject.SetActive(false);

            _label.transform.SetParent(_grabArea.transform.parent);
            _label.transform.SetAsLastSibling();
            _label.rectTransform.Stretch();
            _loadedContent.gameObject.SetActive(true);
            SyncVisibility();
        }

        /// <summary>
        /// Paints the two preview swatches with the first and last colours of the colour section
        /// for the active colour attribute, falling back to gray for both when no section is found.
        /// It does nothing when the layer has no attributes or no active attribute value name.
        /// </summary>
        private void SetSettingsButtonColors()
        {
            if (LayerHasAttributes == false) return;

            MapObjectSubLayer mapObjectSubLayer = SubLayer as MapObjectSubLayer;

            Color[] layerColors = {Color.gray, Color.gray};

            if (mapObjectSubLayer?.ColorableAttribute.ActiveAttribute.ValueName == null) return;

            string activeAttribute = AppManagers.Singleton <ColorManager>.Instance.ColorAttributeName(
                mapObjectSubLayer.ColorableAttribute.ActiveAttribute.ValueName);

            if (AppManagers.Singleton <ColorManager>.Instance.TryGetColorSection(activeAttribute))
            {
                layerColors = AppManagers.Singleton<ColorManager>.Instance.GetSectionColors(activeAttribute)
                    .ToUnityColors();
            }

            // Only the ends of the section are shown; a five-colour gradient shows its first and
            // fifth colours.
            Color[] colors = {layerColors.FirstOrDefault(), layerColors.LastOrDefault()};

            if (colors.Any() == false) return;

            // Assumes the preview container has at least two child images.
            _colorPreviewContainer.GetChild(0).GetComponent<Image>().color = colors[0];
            _colorPreviewContainer.GetChild(1).GetComponent<Image>().color = colors[1];
        }

        private void SyncNameLabel(string label) => _label.text = label;

        /// <summary>
        /// Tweens the row's CanvasGroup to full opacity when visible and half opacity otherwise,
        /// over 0.2 seconds.
        /// </summary>
        private void SetLayerVisibleIndicator(bool visible) =>
            GetComponent<CanvasGroup>().DOFade(visible ? 1 : 0.5f, 0.2f);

        /// <summary>
        /// Fades the indicator in or out over 0.2 seconds while keeping the shared theme colour.
        /// </summary>
        private void SetSettingsUserIndicator(bool isBound) =>
            _settingsUserIndicator.DOColor(_settingsUserColor.Alpha(isBound ? 1 : 0), 0.2f);

        /// <summary>
        /// Flashes the settings indicator on any settings change; for a sub-layer that does not use
        /// settings it then fades back out over two seconds, while main layers and sub-layers using
        /// settings keep it lit.
        /// </summary>
        private void OnSettingsChangedIndication()
        {
            // Settings events can still arrive after destruction, so the flag from OnDestroy stops
            // work on a destroyed row.
            if (_isDestroyed) return;

            try
            {
                if (_settingsUserIndicator == null) return;

                _settingsUserIndicator.color = _settingsUserColor;

                if (IsMainLayer == false && SubLayer.IsUsingSettings == false)
                {
                    _settingsUserIndicator.DOColor(_settingsUserColor.Alpha(0), 2);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(
                    "LayerController bug caught: \n" +
                    $"IsMainLayer: {IsMainLayer}\n" +
                    $"has MainLayer ref: {MainLayer != null}\n" +
                    $"has SubLayer ref: {SubLayer != null}\n" +
                    $"has _settingsUserIndicator ref: {_settingsUserIndicator != null}\n" +
                    $"SubLayer.IsUsingSettings: {SubLayer?.IsUsingSettings}\n" +
                    $"{e}");

                // Outside production builds the error is also shown to the user as a notification.
                if (SceneInitBase.CurrentBuildType != SceneInitBase.BuildType.Production)
                {
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                        "Caught layer controller bug. \nSend your log to Robin",
                        MainCanvasUtility.ActionType.None);
                }
            }
        }

        /// <summary>
        /// Shows or hides the child rows and turns the arrow to -90 degrees when open; the parent
        /// layout is rebuilt at once so the list reflows in the same frame.
        /// </summary>
        public void SetGroupOpen(bool open)
        {
            _subLayerContainer.gameObject.SetActive(open);
            _openGroupToggle.transform.DORotate(new Vector3(0, 0, open ? -90 : 0), 0.1f);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr.parent.RectTr());
        }

        /// <summary>
        /// Creates the legend panel on first use and opens it only if it is not already open, so
        /// repeated clicks reuse one panel.
        /// </summary>
        private void OpenColorLegendPanel()
        {
            if (!_colorLegendPanel)
            {
                CreateColorLegendPanel();
            }

            if (_colorLegendPanel.IsOpen == false)
            {
                _colorLegendPanel.Open();
            }
        }

        private void CreateColorLegendPanel()
        {
            if (_colorLegendPanel) return;
            _colorLegendPanel = new GameObject("Color Legend").AddComponent<ColorLegendPanel>().Init(MainLayer);
        }

        /// <summary>
        /// Hides the arrow image and disables the toggle when the layer has no children, so the
        /// group cannot be expanded.
        /// </summary>
        public void SetHasSubControllers(bool hasSubControllers)
        {
            _openGroupToggle.transform.GetChild(0).GetComponent<Image>().enabled = hasSubControllers;
            _openGroupToggle.enabled = hasSubControllers;
        }

        private void SyncVisibility()
        {
            SetLayerVisibleIndicator(IsLayerVisible);
            _visibilityToggle.isOn = IsLayerEnabled;
        }

        /// <summary>
        /// Updates the shared grabbed row; releasing sets it to null for every row, not only this
        /// one.
        /// </summary>
        public void SetIsGrabbedVisuals(bool isGrabbed)
        {
            _grabbedController = isGrabbed ? this : null;
            UpdateGrabAreaVisible();
        }

        /// <summary>
        /// The unload button shows only for main map-object layers that have no file-data children.
        /// </summary>
        private void RefreshCanUnload()
        {
            _unloadButton.gameObject.SetActive(
                IsMainLayer
                && MainLayer.Type == LayerType.MapObject
                && MainLayer.ChildLayers.HasAny(l => l.DataType == DataType.FileData) == false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            UpdateGrabAreaVisible();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            UpdateGrabAreaVisible();
        }

        /// <summary>
        /// The grab area shows on the grabbed row, stays hidden on every other row while a grab is
        /// in progress, and otherwise follows hover.
        /// </summary>
        private void UpdateGrabAreaVisible()
        {
            bool GetVisible()
            {
                if (_grabbedController == this) return true;
                if (_grabbedController != null) return false;
                return _isHovered;
            }

            _grabArea.SetVisible(GetVisible());
        }

        /// <summary>
        /// Sizes the unload button to its 24 unit icon when narrow, or to the icon plus the
        /// measured label width plus 4 otherwise; a 60 unit label gives 88. The tween is skipped
        /// when the width already matches within 0.001.
        /// </summary>
        public void SetIsNarrow(bool isNarrow)
        {
            _isNarrow = isNarrow;
            RectTransform unloadRectTr = _unloadButton.RectTr();
            const float imageWidth = 24;
            float maxWidth = imageWidth;
            if (!isNarrow)
            {
                TMP_Text buttonText = _unloadButton.GetComponentInChildren<TMP_Text>(true);
                maxWidth += TextSizeMeasurer.MeasureWidth(buttonText) + 4;
            }

            if (Math.Abs(unloadRectTr.Width() - maxWidth) > 0.001f)
            {
                unloadRectTr.GetComponent<LayoutElement>().DOPreferredSize(Vector2.right * maxWidth, 0.2f);
            }
        }

        /// <summary>
        /// Detaches from both layer kinds, since a reused row may have shown either kind.
        /// </summary>
        private void Clear()
        {
            SubscribeMainLayer(null);
            SubscribeSubLayer(null);
        }

        /// <summary>
        /// Main-layer rows are moved back under the pool container; sub-layer rows stay where they
        /// are.
        /// </summary>
        public void OnReturnedToPool()
        {
            if (IsMainLayer)
            {
                RectTr.SetParent(_pooledContainer);
            }

            Clear();
        }

        [UsedImplicitly]
        private void OnDestroy()
        {
            // Detaches from the current layers directly, using the properties rather than the
            // subscribed fields.
            if (SubLayer != null)
            {
                SubLayer.Settings.WatchableColorAttribute.OnValueChanged -= SetSettingsButtonColors;
                SubLayer.IsUsingSettings.OnChanged -= SetSettingsUserIndicator;
                SubLayer.Settings.WatchableName.OnChanged -= SyncNameLabel;
                SubLayer.IsVisible.OnValueChanged -= SyncVisibility;
                SubLayer.Settings.OnChanged -= OnSettingsChangedIndication;
            }

            if (MainLayer != null)
            {
                MainLayer.Settings.WatchableName.OnChanged -= SyncNameLabel;
                MainLayer.Settings.WatchableIsEnabled.OnValueChanged -= SyncVisibility;
                MainLayer.Settings.OnChanged -= OnSettingsChangedIndication;
                MainLayer.OnLayerHasDrawingDataChanged -= SyncSubLayers;

                IEditableDataSource subscribedDataSource = MainLayer.Content.GetDataSource();
                if (subscribedDataSource != null)
                {
                    subscribedDataSource.OnUpdated -= SyncSubLayersOnDataSourceUpdate;
                }

                MainLayer.ChildLayers.OnValueChanged -= SyncSubLayers;
            }

            // Set before Clear so that settings events raised during teardown are ignored by
            // OnSettingsChangedIndication.
            _isDestroyed = true;

            // Clear can reach the popups through the UI manager, since SubscribeSubLayer calls the
            // tools trigger setup even with null, so it is skipped once the manager is gone.
            if (AppManagers.UiManager.Instance != null)
            {
                Clear();
            }
        }
    }
}
