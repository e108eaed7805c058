/*
 * Renders one data source as an expandable table row, with a header holding its name, icon,
 * favourite toggle and add/remove buttons, and a body listing its sublayers, each drawn by a
 * pooled DataSourceSubLayerUi. Init binds a DataSourceUiModel and moves the event subscriptions
 * from the previous model to the new one. SyncDataSource and SyncSubLayers then copy the data
 * source into the widgets, and SetState sets the loading bars, buttons, load text and header
 * colour from the ContentLoadingState. Load clicks record layers in _loadedLayers and pass them to
 * LoadAndDrawData after a one-second coroutine on InputHandler. Changes to expansion and
 * visibility recompute the row height on the next frame and write it to the model's UiHeight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
    /// <summary>
    /// Instances are reused: Init can be called again with another model on the same row. Hovering
    /// swaps the load text for the action buttons and the data set specs.
    /// </summary>
    public class DataSourceLoaderUi : TableViewRow<DataSourceUiModel>, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Raised with the data source's ContentId and the new toggle value, and only while a model
        /// is bound.
        /// </summary>
        public static Action<Guid, bool> OnFavouritedChanged;
        private DataSourceUiModel _model;
        /// <summary>
        /// Layers this row has asked to load. It is used to skip repeated requests and feeds the "n
        /// loaded" header and the "Loaded (x/y)" suffix. It is cleared when a different model is
        /// bound and on UnLoad.
        /// </summary>
        private readonly List<IEditableSublayer> _loadedLayers = new List<IEditableSublayer>();
        /// <summary>
        /// Maps each sublayer of the bound data source to the entry showing it. SyncSubLayers keeps
        /// the keys in step with DataSource.SubLayers.
        /// </summary>
        private readonly Dictionary<IEditableSublayer, DataSourceSubLayerUi> _activeLayerUi = new Dictionary<IEditableSublayer, DataSourceSubLayerUi>();
        /// <summary>
        /// Holds the layers gathered by the latest load click. StartLoadingTimer copies it before
        /// its wait.
        /// </summary>
        private readonly List<IEditableSublayer> _newLoadLayersCache = new List<IEditableSublayer>();
        /// <summary>
        /// The last state passed to SetState. RefreshState replays it and RefreshHeaderColor reads
        /// it.
        /// </summary>
        private ContentLoadingState _sourceState;
        private Color _notLoadedColor;
        private Color _loadedColor;
        private Pool<DataSourceSubLayerUi> _subLayerUiPool;

        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        private RectTransform _rectTr;

        private VerticalLayoutGroup Layout => _layout ?? (_layout = GetComponent<VerticalLayoutGroup>());
        private VerticalLayoutGroup _layout;

        public ClickHandler ClickHandler => _partsTrigger;

        public Toggle FavouriteToggle => _favouriteToggle;

        #region Header.

        [Header("Header")]
        [SerializeField] private Toggle _favouriteToggle;
        [SerializeField] private Image _icon;
        [SerializeField] private RectTransform _logoContainer;
        [SerializeField] private ImageFitter _logoFitter;
        [SerializeField] private TMP_Text _name;
        [SerializeField] private TMP_Text _loadText;
        [SerializeField] private FadeableElement _buttonsContainer;
        [SerializeField] private Button _addBtn;
        [SerializeField] private Button _removeBtn;
        [SerializeField] private Button _expandUiButton;
        [SerializeField] private Image _expandButtonArrow;
        [SerializeField] private Image _headerBg;

        #endregion

        #region Body.

        [Header("Body")]

        [SerializeField] private TMP_Text _description;
        [SerializeField] private TMP_Text _updatedOn;
        [SerializeField] private TMP_Text _layersHeader;
        [SerializeField] private RectTransform _layersLayout;
        [SerializeField] private Button _expandLayersButton;
        [SerializeField] private Button _selectAllButton;
        [SerializeField] private Button _selectNoneButton;
        [SerializeField] private Toggle _showEmptyLayersToggle;
        [SerializeField] private TMP_Text _emptyLayersLabel;
        [SerializeField] private DataSourceSubLayerUi _layerUiPrefab;

        #endregion

        #region Specs.

        [Header("Data sets")]
        [SerializeField] private FadeableElement _partsSpecs;
        [SerializeField] private Image _partsBg;
        [SerializeField] private Image _patsIcon;
        [SerializeField] private TMP_Text _partsText;
        [SerializeField] private ClickHandler _partsTrigger;
        /// <summary>
        /// One popup is shared by every row. InitSharedComponents must set it before the first
        /// Init, because Init calls it directly.
        /// </summary>
        private static DataSourcePartsPopup _partsPopup;

        #endregion

        #region Permissions.

        [Header("Permissions")]
        [SerializeField] private PermissionVisualizer _permissionVisualizer;

        #endregion

        #region Loading components.

        [Header("Loading bars")]
        [SerializeField] private UIManagerProgressBarLoop _queuedLoopingBar;
        [SerializeField] private Michsky.UI.ModernUIPack.ProgressBar _loadingBar;

        #endregion

        [Space]
        [SerializeField] private Image[] _lines;


        public static void InitSharedComponents(DataSourcePartsPopup partsPopup)
        {
            _partsPopup = partsPopup;
        }

        private bool _baseInitialized;
        /// <summary>
        /// The guard keeps listeners from being attached again when Init runs repeatedly on a
        /// reused row. Without it, one click would fire each handler once per Init.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInitialized)
                return;

            _baseInitialized = true;

            // The factory instantiates the prefab under _layersLayout. Returning an entry only
            // deactivates it, so SyncSubLayers re-activates and re-parents it.
            if (_subLayerUiPool == null)
                _subLayerUiPool = new Pool<DataSourceSubLayerUi>(() => Instantiate(_layerUiPrefab, _layersLayout), _ => { },
                    i => { i.gameObject.SetActive(false); });

            _addBtn.onClick.AddListener(LoadSelectedLayers);
            _removeBtn.onClick.AddListener(UnLoad);
            _expandUiButton.onClick.AddListener(ToggleContentExpanded);
            _expandLayersButton.onClick.AddListener(ToggleLayersExpanded);
            _favouriteToggle.onValueChanged.AddListener(OnFavouriteToggleChanged);
            _showEmptyLayersToggle.onValueChanged.AddListener(SetEmptyLayersVisible);
            _selectAllButton.onClick.AddListener(SelectAll);
            _selectNoneButton.onClick.AddListener(SelectNone);
        }

        /// <summary>
        /// BaseInit must run first, because SubscribeDataSource builds entries from the pool it
        /// creates.
        /// </summary>
        public override void Init(DataSourceUiModel model)
        {
            BaseInit();
            SubscribeDataSource(model);

            // Starts at 1, the same floor the download-progress handler applies.
            _loadingBar.currentPercent = 1f;

            // Registers this row's parts ClickHandler with the shared popup, together with a
            // callback that fills the popup with this model's data set infos.
            _partsPopup.AddTrigger(ClickHandler, () => _partsPopup.InitParts(model.DataSource.UniqueDataSetInfos));

            // Both start hidden. OnPointerEnter shows them.
            _buttonsContainer.HideImmediate();
            _partsSpecs.HideImmediate();

            // Runs after the entries are built, so the Include values it reads belong to the new
            // model.
            UpdateCanLoadIndication();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Detaches the content loading, OnUpdated and State handlers from the old model and resets
        /// the permission visualizer, then attaches the same handlers to the new model. Passing
        /// null only detaches.
        /// </summary>
        private void SubscribeDataSource(DataSourceUiModel model)
        {
            // Clearing first makes SyncSubLayers build every entry fresh for the new model instead
            // of diffing against the old layers.
            ClearSubLayerUi();

            // Load tracking resets only for a different model. Rebinding the same model keeps
            // _loadedLayers and the subscription flag.
            if (_model != model)
            {
                _loadedLayers.Clear();
                _contentSubscribed = false;
            }

            if (_model != null)
            {
                if (ContentManager.Instance.ContentFactory
                    .TryGetContent(_model.DataSource.ContentId, out IContent content))
                    content.State.Loading.OnChanged -= SetState;

                _model.DataSource.OnUpdated -= SyncDataSource;
                _model.DataSource.State.OnChanged -= SetState;

                _permissionVisualizer.Init(null, false);
            }

            _model = model;

            if (model != null)
            {
                // Read before SetContentExpanded, which calls SetLayersExpanded with the row's old
                // flag and overwrites model.IsSubLayersExpanded.
                var subLayersExpanded = model.IsSubLayersExpanded;
                // Set before the sync, because SyncSubLayers calls SetEmptyLayersVisible with this
                // field and writes it back into model.ShowEmptyLayers. Otherwise the previous
                // model's setting would be copied into this one.
                _emptyLayersVisible = model.ShowEmptyLayers;

                if (ContentManager.Instance.ContentFactory
                    .TryGetContent(_model.DataSource.ContentId, out IContent content))
                    content.State.Loading.OnChanged += SetState;

                model.DataSource.OnUpdated += SyncDataSource;
                model.DataSource.State.OnChanged += SetState;

                // The dirty flag is used once, when binding, then cleared.
                _permissionVisualizer.Init(model.DataSource, model.PermissionsDirty);
                model.PermissionsDirty = false;

                // SyncDataSource already runs SyncSubLayers, so the next call finds no layers to
                // add or remove and only repeats the visibility and count updates.
                SyncDataSource(model.DataSource);
                SyncSubLayers();
                // Neither call dirties the height. The one-argument SetEmptyLayersVisible below
                // does, so the height is still recomputed once.
                SetContentExpanded(model.IsExpanded, false, false);
                SetLayersExpanded(subLayersExpanded, false, false);

                // Setting isOn to a different value raises onValueChanged, which reports the
                // model's own favourite state through OnFavouritedChanged.
                FavouriteToggle.isOn = model.IsFavorite;
                SetEmptyLayersVisible(_model.ShowEmptyLayers);
            }
        }

        public override void SetTheme(IUiStyle style)
        {
            foreach (Button button in new[] { _addBtn, _removeBtn })
                ComponentStyling.StyleSelectable(button, style, DropdownStyle.Regular);

            foreach (var layerTrigger in _layersLayout.GetComponentsInChildren<DataSourceSubLayerUi>(true))
                layerTrigger.SetTheme(style);

            // Both colours are at half alpha. The loaded colour lies halfway between UiMedium and
            // UiActivePrimary.
            _notLoadedColor = style.UiMedium.Alpha(0.5f);
            _loadedColor = Color.Lerp(style.UiMedium, style.UiActivePrimary, 0.5f).Alpha(0.5f);
            RefreshHeaderColor();

            foreach (Image line in _lines)
                line.color = style.UiMedium;

            ComponentStyling.StyleText(_loadText, TextType.Regular);
            _loadText.color = _loadText.color.Alpha(0.5f);

            ComponentStyling.StyleProgressBar(_loadingBar, style);
            ComponentStyling.StyleProgressBarMainColor(_queuedLoopingBar, style);

            //Contents.
            var alpha = _name.alpha;
            ComponentStyling.StyleText(new[] { _name, _description, _updatedOn, _partsText, _partsText, _layersHeader, _emptyLayersLabel }, TextType.Regular);
            _partsBg.color = style.UiMediumDark;
            _patsIcon.color = style.IconColor;
            _updatedOn.color = style.UiBlue;
            _permissionVisualizer.SetTheme(style);
            _expandUiButton.SetSelectableColors(SelectableStyle.Icon);
            _expandButtonArrow.color = style.IconColor;
            _expandLayersButton.SetSelectableColors(SelectableStyle.Icon);
            ComponentStyling.StyleSelectable(_selectAllButton, style, DropdownStyle.Regular);
            ComponentStyling.StyleSelectable(_selectNoneButton, style, DropdownStyle.Regular);
            _favouriteToggle.SetTintedSelectableColor(style.UiYellow);
            _icon.color = style.IconColor;
            _name.SetAlpha(alpha);
            _icon.SetAlpha(alpha);
            foreach (var graphic in _addBtn.GetComponentsInChildren<Graphic>())
                graphic.SetAlpha(alpha);
        }

        /// <summary>
        /// Hides the logo, then requests the first distinct owner logo URL. If the first distinct
        /// value is null, as with owners whose logos are [null, "a"], it returns without loading.
        /// </summary>
        private void TryLoadSourceLogo()
        {
            void SetImageActive(bool active)
            {
                _logoContainer.gameObject.SetActive(active);
                // Shifts the name right to make room for the logo: 115 with a logo, 65 without.
                _name.rectTransform.anchoredPosition = Vector2.right * (active ? 115f : 65f);
            }

            SetImageActive(false);

            var logoUrl = _model.DataSource.UniqueDataSetInfos
                .Select(s => s.Owner?.LogoUrl)
                .Distinct()
                .FirstOrDefault();

            if (logoUrl.IsNullOrWhitespace())
                return;

            // Only the latest request's callback applies its sprite. An older download whose URL
            // no longer matches is dropped.
            _loadingLogoUrl = logoUrl;
            ImageDeliveryManager.Instance.DownloadImage(logoUrl, sprite =>
            {
                if (_loadingLogoUrl != logoUrl)
                    return;

                _loadingLogoUrl = string.Empty;
                _logoFitter.Sprite = sprite;
                SetImageActive(true);
            }, null);
        }

        string _loadingLogoUrl;
        private bool _emptyLayersVisible;

        /// <summary>
        /// Runs on bind and on every OnUpdated event of the data source.
        /// </summary>
        private void SyncDataSource(IEditableDataSource dataSource)
        {
            _icon.sprite = dataSource.Icon;
            _name.text = dataSource.Name;
            _description.text =  dataSource.Description;
            _updatedOn.text = $"Last updated: {dataSource.UpdatedOn.ToShortDateString()}";

            // For example, 0 gives "no data" with the icon hidden, 1 gives "1 data set", and 3
            // gives "3 data sets".
            var dataSets = dataSource.UniqueDataSetInfos.Count();
            _patsIcon.gameObject.SetActive(dataSets > 0);
            _partsText.text = dataSets > 0 ? $"{dataSets} data set" : "no data";
            if (dataSets > 1)
                _partsText.text += "s";

            SyncSubLayers();
            SetState(dataSource.State);
            UpdateCanLoadIndication();

            // On bind the flag is already cleared, so this refresh applies to later OnUpdated
            // events after the flag is set again.
            if (_model is { PermissionsDirty: true })
                _permissionVisualizer.RefreshPermissions();
        }

        private void RefreshHeaderColor() =>
            _headerBg.color = _sourceState == ContentLoadingState.Loaded ? _loadedColor : _notLoadedColor;

        /// <summary>
        /// Deactivates every entry through the pool and forgets the mapping.
        /// </summary>
        private void ClearSubLayerUi()
        {
            _activeLayerUi.Values.ReturnToPool(_subLayerUiPool);
            _activeLayerUi.Clear();
        }

        private void SyncSubLayers()
        {
            // The first callback builds and registers an entry for a layer. The second removes a
            // layer's entry and returns it to the pool.
            _model.DataSource.SubLayers.
                SyncCollection(_activeLayerUi.Keys,
                    layer =>
                    {
                        // This can be null when no layer model matches the layer.
                        var layerUiModel = _model.LayerModels.FirstOrDefault(m => Equals(m.Layer, layer));
                        var newComponent = _subLayerUiPool.Get().Init(layerUiModel);
                        // A pooled instance is re-parented and its scale is reset.
                        newComponent.transform.SetParent(_layersLayout);
                        newComponent.transform.localScale = Vector3.one;
                        newComponent.transform.SetAsLastSibling();
                        newComponent.gameObject.SetActive(true);
                        _activeLayerUi.Add(layer, newComponent);

                        // The callbacks are reassigned on each reuse, so a pooled entry never
                        // keeps the handlers of its previous layer.
                        newComponent.OnIncludeChanged = UpdateCanLoadIndication;
                        newComponent.OnLoad = () => LoadSingleLayer(layer);
                        newComponent.OnUnLoad = () => _model.DataSource.UnloadData(layer);
                    },
                    layer =>
                    {
                        var component = _activeLayerUi[layer];
                        _activeLayerUi.Remove(layer);
                        _subLayerUiPool.Return(component);
                    });

            // New entries were activated unconditionally, so the empty-layer filter is applied
            // again.
            SetEmptyLayersVisible(_emptyLayersVisible);
            RefreshLayerCountVisuals();

            //Empty layers.
            var emptyLayers = _model.DataSource.SubLayers.Count(l => l.NumberOfObjects == 0);
            _emptyLayersLabel.text = $"Show {emptyLayers} empty layers";
            _showEmptyLayersToggle.gameObject.SetActive(emptyLayers > 0);
            // Moved to first so it stays above the entries, which are appended with
            // SetAsLastSibling.
            _showEmptyLayersToggle.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Selects only layers that have objects. Empty layers are deselected.
        /// </summary>
        private void SelectAll()
        {
            foreach (var layer in _activeLayerUi)
                layer.Value.SetSelected(layer.Key.NumberOfObjects > 0);
        }

        private void SelectNone()
        {
            foreach (var layer in _activeLayerUi.Values)
                layer.SetSelected(false);
        }

        private void SetEmptyLayersVisible(bool visible) => SetEmptyLayersVisible(visible, true);
        /// <summary>
        /// A layer stays visible if it has objects or if empty layers are shown. When isOn changes,
        /// the toggle listener re-enters once through the one-argument overload; that nested call
        /// sets the same value and so raises no further event.
        /// </summary>
        private void SetEmptyLayersVisible(bool visible, bool dirtyHeight)
        {
            _emptyLayersVisible = visible;
            _showEmptyLayersToggle.isOn = visible;
            foreach (var layer in _activeLayerUi)
                layer.Value.gameObject.SetActive(visible || layer.Key.NumberOfObjects > 0);

            // Rebuilt at once so sizes are current before the height is computed.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_layersLayout);

            if (_model != null)
                _model.ShowEmptyLayers = visible;

            if (dirtyHeight)
                DirtyHeight();
        }

        /// <summary>
        /// A per-instance key passed to CallNextFrameId by DirtyHeight.
        /// </summary>
        private readonly Guid _dirtyHeightId = Guid.NewGuid();

        private void LoadSelectedLayers()
        {
            //Collect, by setting them to loaded.
            _newLoadLayersCache.Clear();

            // Except reads _loadedLayers into a set when enumeration starts, so adding to that
            // list inside the loop does not change the result. For example, with A, B and C
            // included and A already loaded, B and C are queued.
            var layersToLoad = _activeLayerUi
                .Where(p => p.Value.Include)
                .Select(p => p.Key)
                .Except(_loadedLayers);

            foreach (var layer in layersToLoad)
            {
                _loadedLayers.Add(layer);
                _newLoadLayersCache.Add(layer);
            }

            // With nothing new, the select buttons stay visible and no coroutine starts.
            if (_newLoadLayersCache.Count == 0)
                return;

            // Hidden while loading. RefreshLayerCountVisuals, called from SetState, shows them
            // again when there is more than one layer.
            _selectAllButton.gameObject.SetActive(false);
            _selectNoneButton.gameObject.SetActive(false);
            // The coroutine runs on InputHandler rather than on this row, so it keeps going if the
            // row is disabled, and it keeps the data source the row held when the click
            // happened.
            InputHandler.Instance.StartCoroutine(StartLoadingTimer());
        }

        /// <summary>
        /// A layer already requested is ignored. Otherwise the cache is replaced with just this
        /// layer.
        /// </summary>
        private void LoadSingleLayer(IEditableSublayer layer)
        {
            if (_loadedLayers.Contains(layer))
                return;

            _newLoadLayersCache.Clear();
            _newLoadLayersCache.Add(layer);
            _loadedLayers.Add(layer);
            InputHandler.Instance.StartCoroutine(StartLoadingTimer());
        }

        /// <summary>
        /// Reset when a different model is bound, so each bound model subscribes at most once here.
        /// </summary>
        private bool _contentSubscribed;

        private IEnumerator StartLoadingTimer()
        {
            // Taken before the wait, which StartCoroutine reaches at once, so the request keeps
            // the data source and layers of its own click.
            var dataSource = _model.DataSource;
            // Copied so a later click, which clears the cache, cannot change this request's list.
            var layers = _newLoadLayersCache.ToList();

            yield return new WaitForSeconds(1);

            // Runs one second after the click, with the layers that click collected.
            dataSource.LoadAndDrawData(layers.Select(l => l));

            // Subscribes at most once per bound model; the download-progress lambda is never
            // removed, so it acts only while the row is alive and bound to that data source.
            if (this != null && _model?.DataSource == dataSource && !_contentSubscribed)
            {
                IContent content = ContentManager.Instance.ContentFactory.GetContent(dataSource.ContentId);
                // Removing before adding leaves a single SetState handler, even if
                // SubscribeDataSource already attached one.
                content.State.Loading.OnChanged -= SetState;
                content.State.Loading.OnChanged += SetState;
                content.State.DownloadProgress.OnChanged += p =>
                {
                    if (this != null && _model?.DataSource == dataSource)
                        _loadingBar.currentPercent = Mathf.Max(1, p.Percent);
                };

                _contentSubscribed = true;
            }
        }

        /// <summary>
        /// DeleteWarning receives the unload callback. That callback clears this row's load
        /// tracking before calling UnloadAllData. Any exception is logged and shown in a popup that
        /// names the source.
        /// </summary>
        private void UnLoad()
        {
            UiManager.Instance.Canvases.MainCanvas.DeleteWarning.SetWarning(transform.RectTr(), () =>
            {
                try
                {
                    _loadedLayers.Clear();
                    _newLoadLayersCache.Clear();
                    _model.DataSource.UnloadAllData();
                    _loadText.text = string.Empty;
                }
                catch (Exception ex)
                {
                    Debug.LogError("Failed unloading. " + ex, null);
                    UiManager.Instance.Canvases.MainCanvas.PopupNotification.SetMessage(
                        $"Failed unloading '{_model?.DataSource.Name}'. Please contact support");
                }
            }, "Remove", "Cancel", "");
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            if (_model == null)
                return;

            foreach (var layerUi in _activeLayerUi)
            {
                if (layerUi.Key.State.Value == LoadingState.Loaded)
                    layerUi.Value.Model.IsToggleOn = true;
            }

            RefreshState();
        }

        // Since this component is reused, we need to manually update these structures.
        private void RefreshState() => SetState(_sourceState);

        /// <summary>
        /// Handles both DataSource.State and the content's Loading state. Add shows only for
        /// NotInitialized, and Remove shows for every other state.
        /// </summary>
        private void SetState(ContentLoadingState loadingState)
        {
            _queuedLoopingBar.gameObject.SetActive(loadingState == ContentLoadingState.Queued);
            _loadingBar.gameObject.SetActive(loadingState == ContentLoadingState.Loading);
            _addBtn.gameObject.SetActive(loadingState == ContentLoadingState.NotInitialized);
            _removeBtn.gameObject.SetActive(!_addBtn.gameObject.activeSelf);
            _sourceState = loadingState;

            // Each entry receives the source state.
            foreach (var layer in _activeLayerUi.Values)
                layer.SetSourceState(_sourceState);

            _loadText.text = string.Empty;

            if (loadingState == ContentLoadingState.Loaded)
            {
                _queuedLoopingBar.gameObject.SetActive(false);
                _loadingBar.gameObject.SetActive(false);
                _loadText.text = "Loaded";

                // For example, with 5 entries, 2 requested layers and 2 loaded non-empty layers,
                // the text is "Loaded (2/5)". Once every entry is requested, it reads just
                // "Loaded".
                var numberOfVisibleLayers = _activeLayerUi.Count(x =>
                    x.Key.State.Value.Equals(LoadingState.Loaded) && x.Key.NumberOfObjects > 0);

                if (_loadedLayers.Count < _activeLayerUi.Count)
                    _loadText.text += $" ({numberOfVisibleLayers}/{_activeLayerUi.Count})";
            }

            RefreshLayerCountVisuals();
            RefreshHeaderColor();
        }

        /// <summary>
        /// The select buttons appear only with more than one layer. Their container also stays
        /// visible for the empty-layers toggle. With no layers, the content collapses and the
        /// height is dirtied.
        /// </summary>
        private void RefreshLayerCountVisuals()
        {
            var count = _model.DataSource.SubLayerCount;
            var anyLayers = count > 0;
            _selectAllButton.gameObject.SetActive(count > 1);
            _selectNoneButton.gameObject.SetActive(count > 1);

            _selectAllButton.transform.parent.gameObject.SetActive(count > 1 ||
                                                                   _showEmptyLayersToggle.gameObject.activeSelf);

            if (!anyLayers)
                SetContentExpanded(false, false, true);

            _expandLayersButton.gameObject.SetActive(anyLayers);

            var loadedLayersCount = _loadedLayers.Count;
            // For example, 6 layers with 2 loaded gives "6 layers, 2 loaded". With none or all
            // loaded, it shows just "6 layers".
            _layersHeader.text = $"{count} layers";
            if (loadedLayersCount != 0 && loadedLayersCount < count)
                _layersHeader.text += $", {loadedLayersCount} loaded";

            // Deferred a frame so the rebuild sees the activation changes made above.
            InputHandler.Instance.CallNextFrame(() => LayoutRebuilder.MarkLayoutForRebuild(gameObject.RectTr()));
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _buttonsContainer.Show();
            _loadText.GetComponent<FadeableElement>().Hide();
            _partsSpecs.Show();
        }

        /// <summary>
        /// Raised on every pointer exit from any row.
        /// </summary>
        public static Action OnSpecsHide;

        public void OnPointerExit(PointerEventData eventData)
        {
            _buttonsContainer.Hide();
            _loadText.GetComponent<FadeableElement>().Show();
            _partsSpecs.Hide();
            OnSpecsHide?.Invoke();
        }

        /// <summary>
        /// Dims the add button, icon and name to 0.5 and disables the button and parts trigger when
        /// no entry is included, which is also the case with no entries at all.
        /// </summary>
        private void UpdateCanLoadIndication()
        {
            var anyVisible = _activeLayerUi.Values.Any(l => l.Include);

            _partsTrigger.enabled = anyVisible;
            _addBtn.interactable = anyVisible;

            var alpha = anyVisible ? 1f : 0.5f;

            foreach (var graphic in _addBtn.GetComponentsInChildren<Graphic>())
                graphic.SetAlpha(alpha);

            _icon.SetAlpha(alpha);
            _name.SetAlpha(alpha);
        }

        private bool _contentExpanded;
        private bool _layersExpanded;


        private void ToggleContentExpanded()
        {
            SetContentExpanded(!_contentExpanded, true, true);
        }

        /// <summary>
        /// Shows or hides the body. The layer list needs both flags. Passing the stored layers flag
        /// on keeps model.IsSubLayersExpanded equal to the combined value.
        /// </summary>
        private void SetContentExpanded(bool expanded, bool tween, bool dirtyHeight)
        {
            _contentExpanded = expanded;
            _model.IsExpanded = expanded;

            _description.gameObject.SetActive(expanded);
            _updatedOn.gameObject.SetActive(expanded);
            _layersHeader.gameObject.SetActive(expanded);
            _layersLayout.gameObject.SetActive(expanded && _layersExpanded);
            SetLayersExpanded(_layersExpanded, tween, dirtyHeight);

            _expandButtonArrow.rectTransform.TweenRotateArrowIcon(expanded, tween);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.RectTr());

            if (dirtyHeight)
                DirtyHeight();
        }

        private void ToggleLayersExpanded()
        {
            SetLayersExpanded(!_layersExpanded, true, true);
        }

        private void SetLayersExpanded(bool expanded, bool tween, bool dirtyHeight)
        {
            // The field keeps the user's choice while the effective value needs both flags. For
            // example, expanding the layers and then collapsing the content leaves this field true
            // but hides the list; expanding the content again shows it.
            _layersExpanded = expanded;
            expanded = _layersExpanded && _contentExpanded;

            _model.IsSubLayersExpanded = expanded;

            _layersLayout.gameObject.SetActive(expanded);
            _expandLayersButton.transform.GetChild(0).RectTr().TweenRotateArrowIcon(expanded, tween);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameObject.RectTr());

            if (dirtyHeight)
                DirtyHeight();
        }

        /// <summary>
        /// Ignored while no model is bound.
        /// </summary>
        private void OnFavouriteToggleChanged(bool value)
        {
            if (_model != null)
                OnFavouritedChanged?.Invoke(_model.DataSource.ContentId, value);
        }

        /// <summary>
        /// Deferred to the next frame so the layout has settled. Then CalculateHeight writes the
        /// row height to the model's UiHeight.
        /// </summary>
        private void DirtyHeight()
        {
            InputHandler.Instance.CallNextFrameId(_dirtyHeightId.ToString(), CalculateHeight);
        }

        private void CalculateHeight()
        {
            var height = Layout.CalculateHeight();
            _model.UiHeight.Value = height;
        }

        [UsedImplicitlyAttribute]
        private void OnDestroy()
        {
            if (ContentManager.Instance == null || _model == null)
                return;

            if (ContentManager.Instance.ContentFactory
                .TryGetContent(_model.DataSource.ContentId, out IContent content))
                content.State.Loading.OnChanged -= SetState;

            SubscribeDataSource(null);
        }
    }
}
