/*
 * Draws one row in a layers list, either a whole data source or one of its sublayers, with load
 * and unload buttons, a favourite star, a permission badge, an expand arrow and an options menu. A
 * caller picks InitDataSource or InitLayer, and these route through Init. Init subscribes the row
 * to the content's update, permission and loading-state events, which call SyncUi,
 * SetInteractivitySettings and SetLoadState to repaint it. The popups container and the
 * options-row list are static, so every row shares them. A static owner field records which row
 * last opened the options menu. Clear and OnDestroy detach the event handlers, the sublayer before
 * the data source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Models.DataSourceLayer;
using Dorvorio.Models.Permissions;
using Dorvorio.Pres.MonoBehaviours.Map.MapLayers;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Popups.Permissions;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Components.Layers
{
    public class LayerInputButton : MonoBehaviour, IListItemSelectable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Button _button;

        [SerializeField] private Toggle _favouriteToggle;
        [SerializeField] private Image _icon;
        [SerializeField] private TMP_Text _label;
        [SerializeField] private TMP_Text _objectCount;
        [SerializeField] private PermissionVisualizer _permissionVisualizer;
        [SerializeField] private TMP_Text _lastUpdatedText;
        [SerializeField] private Image _warningIcon;
        [SerializeField] private Image _warningIndicator;

        [Space]
        [SerializeField, Header("State: administer")]
        private RectTransform _administerContent;

        [SerializeField] private FadeableElement _menuFader;

        [SerializeField] private Button _menuButton;

        [SerializeField, Header("State: loading")]
        private Button _loadButton;

        [SerializeField] private TMP_Text _loadButtonText;
        [SerializeField] private Button _unloadButton;

        [Space] [SerializeField] private Button _expandButton;

        [SerializeField] private RectTransform _expandButtonIcon;

        [Space] [SerializeField] private UIManagerProgressBarLoop _loadingBar;

        [SerializeField] private FadeableElement _fader;

        [SerializeField] private Image _selectedIndicator;

        [Space] [SerializeField] private RectTransform _subContainer;

        [SerializeField] private RectTransform _newLayerDrawerContainer;

        [SerializeField] private Image _separator;

        [Header("Sprites")] [SerializeField] private Sprite _shareSprite;
        [SerializeField] private Sprite _datasetsSprite;
        [SerializeField] private Sprite _renameSprite;
        [SerializeField] private Sprite _moveSprite;
        [SerializeField] private Sprite _deleteSprite;

        /// <summary>
        /// Looked up on first access and then cached in _rectTr.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());
        public RectTransform SubContainer => _subContainer;
        /// <summary>
        /// Passed to RotateArrowIcon when the expand arrow turns.
        /// </summary>
        public const float NarrowWidth = 180;
        public Action OnClicked { get; set; }

        /// <summary>
        /// Assigned only by InitSharedComponents, which must run before any row's Start, because
        /// Start and OptionsPopup() read it.
        /// </summary>
        private static Popups.PopupsContainer _popups;

        /// <summary>
        /// Each call to OptionsPopup() looks the popup up again in the shared container.
        /// </summary>
        private static Func<Popups.OptionsPopup> OptionsPopup => _popups.GetPopup<Popups.OptionsPopup>;
        private Action _onLoad;
        private Action _onUnload;
        private Action<bool> _onFavouriteChanged;
        /// <summary>
        /// Called in place of the delete popup when a template row's Delete entry is chosen.
        /// </summary>
        public Action OnTemplateDeleted;
        private bool _isMainLayer;

        private RectTransform _rectTr;

        /// <summary>
        /// True while this row owns the shared options popup; its changes call
        /// RefreshMenuButtonVisibility.
        /// </summary>
        private readonly BoolWatchable _isUsingPopup = new BoolWatchable();
        /// <summary>
        /// The watchable currently feeding SetLoadState, kept so it can be unsubscribed when it is
        /// replaced or the row is destroyed.
        /// </summary>
        private SWatchable<ContentLoadingState> _wLoadingState;

        // things to display
        private IEditableDataSource _dataSource;
        private IEditableSublayer _layer;
        private Type _type;

        private LayersLayout.Settings _settings;
        /// <summary>
        /// Static, so at most one row across the whole list holds the options popup at a time.
        /// </summary>
        private static LayerInputButton _optionsUser;

        private bool _isExpanded;

        private ContentLoadingState _loadingState;
        private bool _isTemplate;
        private bool _isCreating;
        private bool _isNarrow;
        private bool _isHovered;

        /// <summary>
        /// A template row can have neither reference set, so refresh methods return early for it.
        /// </summary>
        private bool IsInitialized => _dataSource != null || _layer != null;


        private void RefreshIsUsingPopup()
        {
            _isUsingPopup.Value = _optionsUser == this;
        }

        /// <summary>
        /// Taking ownership hooks the popup's OnHide to this row, and giving it up unhooks it, so
        /// only the owning row reacts to the popup closing.
        /// </summary>
        private void SetOptionsUser(bool isUser)
        {
            _optionsUser = isUser ? this : null;
            if (isUser)
            {
                var optionsPopup = OptionsPopup();
                optionsPopup.OnHide += RefreshMenuButtonVisibility;
            }
            else
            {
                var optionsPopup = OptionsPopup();
                optionsPopup.OnHide -= RefreshMenuButtonVisibility;
            }

            RefreshIsUsingPopup();
        }

        /// <summary>
        /// Caches the main canvas popups container for all rows.
        /// </summary>
        public static void InitSharedComponents()
        {
            _popups = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer;
        }

        [UsedImplicitly]
        private void Start()
        {
            // The lambdas read the callback fields when a click happens, so callbacks assigned
            // later by the Init methods still take effect.
            _button.onClick.AddListener(() => OnClicked?.Invoke());

            // Sets the alpha the row fader uses when hidden.
            _fader.HiddenAlpha = 0.5f;

            _favouriteToggle.onValueChanged.AddListener(isOn => _onFavouriteChanged?.Invoke(isOn));

            _loadButton.onClick.AddListener(() => _onLoad?.Invoke());
            _unloadButton.onClick.AddListener(() => _onUnload?.Invoke());

            // The menu button opens the options menu both as a popup trigger and through its own
            // onClick listener.
            OptionsPopup().AddTrigger(_menuButton.EnsureComponent<ClickHandler>(), OpenOptionsMenu);
            _menuButton.onClick.AddListener(OpenOptionsMenu);
            _expandButton.onClick.AddListener(ToggleExpanded);

            _isUsingPopup.OnValueChanged += RefreshMenuButtonVisibility;
        }

        /// <summary>
        /// Sets the row up for a whole data source. The sublayer subscription is cleared after the
        /// data source subscription is set.
        /// </summary>
        public LayerInputButton InitDataSource(IEditableDataSource dataSource, LayersLayout.Settings settings)
        {
            SubscribeDataSource(dataSource);
            SubscribeSubLayer(null);
            _type = Type.DataSource;

            // Reads _dataSource when the button is pressed, and loads every sublayer of the data
            // source.
            _onLoad = () => { _dataSource.LoadAndDrawData(_dataSource.SubLayers); };
            _onUnload = _dataSource.UnloadAllData;

            // ToShortDateString follows the current culture's short date format.
            _lastUpdatedText.text = "Last updated: " + dataSource.UpdatedOn.ToShortDateString();

            return Init(dataSource.Name, dataSource.Icon, true,
                dataSource.State, false, settings);
        }

        /// <summary>
        /// Sets the row up for one sublayer. SubscribeDataSource must run first, because
        /// SubscribeSubLayer reaches the permission loader through _dataSource.
        /// </summary>
        public LayerInputButton InitLayer(IEditableDataSource dataSource, IEditableSublayer layer,
            LayersLayout.Settings settings)
        {
            SubscribeDataSource(dataSource);
            SubscribeSubLayer(layer);
            _type = Type.Layer;

            // Loads just this one layer through its parent data source.
            _onLoad = () => { dataSource.LoadAndDrawData(new[] { layer }); };
            _onUnload = null;

            // A layer with 42 objects shows "(42)".
            _objectCount.text = "(" + layer.NumberOfObjects + ")";

            // Converts the layer's own state into a ContentLoadingState watchable and forwards
            // each later change, so Init can treat layers and data sources the same way.
            var contentLoadingState = new SWatchable<ContentLoadingState>(layer.State.Value.GetContentLoadingState());
            layer.State.OnChanged +=
                s => { contentLoadingState.Value = s.GetContentLoadingState(); };

            return Init(layer.Name, layer.DataTypeInfo.Type.Sprite(),false, contentLoadingState, false, settings);
        }

        /// <summary>
        /// Moves the SetLoadState handler from the old watchable to the new one; either may be
        /// null.
        /// </summary>
        private void SubscribeLoadingState(SWatchable<ContentLoadingState> loadingState)
        {
            if (_wLoadingState != null)
            {
                _wLoadingState.OnChanged -= SetLoadState;
            }

            if (loadingState != null)
            {
                loadingState.OnChanged += SetLoadState;
            }

            _wLoadingState = loadingState;
        }


        /// <summary>
        /// Resets every visual to match the given content. Settings are stored before SetLoadState
        /// runs, because SetLoadState calls RefreshLoadButtons, which reads _settings.
        /// </summary>
        public LayerInputButton Init(string contentName, Sprite icon, bool isMainLayer,
            SWatchable<ContentLoadingState> loadingState,
            bool isTemplate, LayersLayout.Settings settings)
        {
            // Only main (data source) rows get the star and the separator; sublayer rows get an
            // object count instead.
            _favouriteToggle.gameObject.SetActive(isMainLayer);
            _label.text = contentName;
            _icon.sprite = icon;
            _isExpanded = false;
            SetExpanded(false);
            _separator.gameObject.SetActive(isMainLayer);
            _isMainLayer = isMainLayer;
            _isTemplate = isTemplate;
            _objectCount.gameObject.SetActive(!isMainLayer && !isTemplate);
            _expandButton.RectTr().SetDeltaHeight(20);
            _loadButtonText.text = isMainLayer ? "Load all" : "Load";

            // Re-applies the stored narrow flag so that the load button's width is measured again
            // from its new text ("Load all" or "Load").
            SetIsNarrow(_isNarrow);

            _permissionVisualizer.gameObject.SetActive(isMainLayer && !isTemplate);


            if (!_isExpanded)
            {
                _lastUpdatedText.gameObject.SetActive(false);
            }
            else
            {
                _lastUpdatedText.gameObject.SetActive(isMainLayer && !isTemplate);
            }

            SetInteractivitySettings(settings);
            SetSelectedVisuals(false);
            // Applies the current loading state right away; the subscription below handles later
            // changes.
            SetLoadState(loadingState);
            SubscribeLoadingState(loadingState);
            SetWarningActive(false);
            _menuFader.ShowImmediate();
            SyncUi();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// StyleText resets the label colour, so its alpha is saved first and put back, because
        /// that alpha carries the loading state set by SetLoadState.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            var preCuA = _label.color.a;
            _label.StyleText(TextType.Menu);
            _label.SetAlpha(preCuA);
            _icon.SetAlpha(preCuA);

            _favouriteToggle.SetTintedSelectableColor(style.UiYellow);

            // The icon copies the label's colour, including the restored alpha.
            _icon.color = _label.color;
            _objectCount.StyleText(TextType.Regular);
            _objectCount.SetAlpha(0.5f);

            _warningIcon.color = style.IconColor;
            _warningIndicator.color = style.UiYellow.Alpha(0.4f);

            _menuButton.SetSelectableColors(SelectableStyle.Icon);

            _selectedIndicator.color = style.UiActivePrimary.Alpha(0.5f);
            _expandButton.SetSelectableColors(SelectableStyle.Icon);
            _separator.color = style.UiMedium;

            _permissionVisualizer.SetTheme(style);

            _lastUpdatedText.StyleText(TextType.Regular, style.UiBlue);
            _lastUpdatedText.fontStyle = FontStyles.Italic;

            _loadButton.StyleButton(style, showGlow: true);
            _unloadButton.StyleButton(style, showGlow: true);
        }

        /// <summary>
        /// Builds the options menu for this row from its type, template flag and share level, then
        /// shows it through the shared options popup.
        /// </summary>
        private void OpenOptionsMenu()
        {
            // Each sub-dialog setup first hides the other sub-popups, so only one of them is open
            // beside the menu at a time.
            void SetRenameDialog(PopupPanel popup)
            {
                _popups.GetPopupNullable<SharePopup>()?.Hide();
                _popups.GetPopupNullable<Popups.DeleteContentPopup>()?.Hide();
                _popups.GetPopupNullable<Popups.ReParentLayerPopup>()?.Hide();
                _popups.GetPopupNullable<Modals.DataSources.DataSourcePartsPopup>()?.Hide();
                if (_type == Type.DataSource)
                {
                    (popup as Popups.RenameContentPopup).InitDataSource(_dataSource);
                }
                else if (_type == Type.Layer)
                {
                    (popup as Popups.RenameContentPopup).InitLayer(_layer);
                }
            }

            void SetDeleteDialog(PopupPanel popup)
            {
                _popups.GetPopupNullable<SharePopup>()?.Hide();
                _popups.GetPopupNullable<Popups.RenameContentPopup>()?.Hide();
                _popups.GetPopupNullable<Popups.ReParentLayerPopup>()?.Hide();
                _popups.GetPopupNullable<Modals.DataSources.DataSourcePartsPopup>()?.Hide();
                // A template has no stored content to delete, so the row's owner is notified
                // instead, and the null popup passed for templates is never cast.
                if (_isTemplate)
                {
                    OnTemplateDeleted?.Invoke();
                    return;
                }

                if (_type == Type.DataSource)
                {
                    (popup as Popups.DeleteContentPopup).InitDataSource(_dataSource);
                }
                else if (_type == Type.Layer)
                {
                    (popup as Popups.DeleteContentPopup).InitLayer(_dataSource, _layer);
                }
                else
                {
                    Debug.LogError("LayerInputButton has no datasource or layer reference");
                }
            }

            // Takes the shared popup from whichever row held it before.
            _optionsUser?.SetOptionsUser(false);
            SetOptionsUser(true);

            // The static list is shared by all rows, so it is emptied before rows are added.
            _optionsCache.Clear();


            // Main rows describe the data source and sublayer rows describe the layer. A missing
            // reference gives a null header text.
            var name = _isMainLayer ? _dataSource?.Name : _layer?.Name;
            var desc = _isMainLayer ? _dataSource?.Description : _layer?.Description;

            _optionsCache.Add(new MenuRowText(_icon.sprite, name, MenuRowTextType.Header));
            // The description is shown only when it is not blank and not just a repeat of the
            // name.
            if (!string.IsNullOrWhiteSpace(desc) && desc != name)
            {
                _optionsCache.Add(new MenuRowText(desc, MenuRowTextType.Note));
            }

            _optionsCache.Add(new MenuRowSpacing(SpacingType.SeparatorLine));

            if (_dataSource != null)
            {
                // A failed permission load starts a new load, but this menu is built from whatever
                // permissions are loaded now.
                if (_dataSource.PermissionLoader.PermissionLoadingFailed)
                {
                    _dataSource.PermissionLoader.Refresh();
                }

                // Missing permissions count as Private, so the menu still builds.
                ShareLevel shareLevel = _dataSource.PermissionLoader.Permissions?.ShareLevel ??
                                        ShareLevel.Private;

                if (_isTemplate)
                {
                    _optionsCache.Add(new LabeledAction("Delete", _deleteSprite, () => SetDeleteDialog(null)));
                }
                else if (_type == Type.DataSource)
                {
                    if (shareLevel >= ShareLevel.WriteRead)
                    {
                        _optionsCache.Add(new SubMenu("Rename", _renameSprite, _popups.GetPopup<Popups.RenameContentPopup>,
                            SetRenameDialog));
                    }

                    // Permissions that are missing fall back to Private, so they still get the
                    // share entry.
                    if (shareLevel >= ShareLevel.Private)
                    {
                        string label = SharePopup.GetShareOptionName(shareLevel);
                        _optionsCache.Add(new SubMenu(label, _shareSprite, _popups.GetPopup<SharePopup>,
                            (popup) =>
                            {
                                _popups.GetPopupNullable<Popups.DeleteContentPopup>()?.Hide();
                                _popups.GetPopupNullable<Popups.RenameContentPopup>()?.Hide();
                                _popups.GetPopupNullable<Popups.ReParentLayerPopup>()?.Hide();
                                _popups.GetPopupNullable<Modals.DataSources.DataSourcePartsPopup>()?.Hide();

                                if (_type == Type.DataSource)
                                {
                                    (popup as SharePopup).InitPermissions(_dataSource.PermissionLoader,
                                        _dataSource.Name,
                                        _dataSource.ContentId,
                                        _dataSource.SubLayers.SelectMany(x => x.LayerContent).ToArray(),
                                        _dataSource.PermissionLoader.Permissions?.ShareLevel ?? ShareLevel.Private);
                                }
                                else if (_type == Type.Layer)
                                {
                                    (popup as SharePopup).InitPermissions(
                                        _dataSource.PermissionLoader,
                                        _layer.Name,
                                        _layer.ContentId,
                                        _dataSource.PermissionLoader.Permissions?.ShareLevel ?? ShareLevel.Private);
                                }
                            }));
                    }

                    _optionsCache.Add(new SubMenu("Datasets", _datasetsSprite,
                        _popups.GetPopup<Modals.DataSources.DataSourcePartsPopup>,
                        (popup) =>
                        {
                            _popups.GetPopupNullable<SharePopup>()?.Hide();
                            _popups.GetPopupNullable<Popups.DeleteContentPopup>()?.Hide();
                            _popups.GetPopupNullable<Popups.RenameContentPopup>()?.Hide();
                            _popups.GetPopupNullable<Popups.ReParentLayerPopup>()?.Hide();
                            (popup as Modals.DataSources.DataSourcePartsPopup).InitParts(
                                _dataSource.UniqueDataSetInfos);
                        }));
                    // Only Admin can delete a data source, while a share level from WriteRead
                    // upward is enough to rename it.
                    if (shareLevel == ShareLevel.Admin)
                    {
                        _optionsCache.Add(new SubMenu("Delete", _deleteSprite, _popups.GetPopup<Popups.DeleteContentPopup>,
                            SetDeleteDialog));
                    }
                }
                else if (_type == Type.Layer)
                {
                    if (shareLevel >= ShareLevel.WriteRead)
                    {
                        _optionsCache.Add(new SubMenu("Rename", _renameSprite, _popups.GetPopup<Popups.RenameContentPopup>,
                            SetRenameDialog));


                        _optionsCache.Add(new SubMenu("Move layer", _moveSprite, _popups.GetPopup<Popups.ReParentLayerPopup>,
                            (popup) =>
                            {
                                _popups.GetPopupNullable<SharePopup>()?.Hide();
                                _popups.GetPopupNullable<Popups.DeleteContentPopup>()?.Hide();
                                _popups.GetPopupNullable<Popups.RenameContentPopup>()?.Hide();
                                _popups.GetPopupNullable<Modals.DataSources.DataSourcePartsPopup>()?.Hide();
                                (popup as Popups.ReParentLayerPopup).Init(_layer, false);
                            }));


                        if (shareLevel == ShareLevel.Admin)
                        {
                            _optionsCache.Add(new SubMenu("Delete", _deleteSprite,
                                _popups.GetPopup<Popups.DeleteContentPopup>, SetDeleteDialog));
                        }
                    }
                    else
                    {
                        // A sublayer below WriteRead gets no actions, so the separator line added
                        // after the header is removed again and the menu shows only the header and
                        // note.
                        _optionsCache.RemoveAt(_optionsCache.Count - 1);
                    }
                }
            }

            // Hands over the shared list, then empties it for the next row that opens the menu.
            OptionsPopup().Init(_optionsCache, Alignment.Right, 130);

            _optionsCache.Clear();
        }

        public void SetSelectedVisuals(bool isSelected)
        {
            _selectedIndicator.gameObject.SetActive(isSelected);
        }

        private void ToggleExpanded()
        {
            SetExpanded(!_isExpanded);
        }

        /// <summary>
        /// The layout is rebuilt at once, so the row height reflects the shown or hidden
        /// sub-container in the same frame. "Last updated" is shown only while a non-template main
        /// row is expanded.
        /// </summary>
        public void SetExpanded(bool expand)
        {
            _isExpanded = expand;
            SubContainer.gameObject.SetActive(expand);
            _lastUpdatedText.gameObject.SetActive(expand && _isMainLayer && !_isTemplate);
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTr);
            _expandButtonIcon.RotateArrowIcon(expand, 90, NarrowWidth, SubContainer.gameObject.activeInHierarchy);
        }


        /// <summary>
        /// A loaded row is drawn at full alpha and any other state at half alpha. For example,
        /// Queued gives 0.5 and turns on the loading bar.
        /// </summary>
        private void SetLoadState(ContentLoadingState state)
        {
            _loadingState = state;
            float colorMult;
            colorMult = state == ContentLoadingState.Loaded ? 1f : .5f;

            if (_label != null)
            {
                _label.SetAlpha(colorMult);
            }
            if (_icon != null)
            {
                _icon.SetAlpha(colorMult);
            }

            RefreshLoadButtons();

            _loadingBar.gameObject.SetActive(_isCreating ||
                                             _loadingState == ContentLoadingState.Loading ||
                                             _loadingState == ContentLoadingState.Queued);
            // Only sublayer rows that are not templates respond to clicks on the row itself.
            _button.interactable = !_isMainLayer && !_isTemplate;
        }

        private void SetWarningActive(bool active)
        {
            SetWarningActive(active, string.Empty);
        }

        /// <summary>
        /// An empty tooltip leaves any tooltip already set on the warning icon in place.
        /// </summary>
        public void SetWarningActive(bool active, string tooltip)
        {
            _warningIcon.gameObject.SetActive(active);
            _warningIndicator.gameObject.SetActive(active);
            if (tooltip != string.Empty)
            {
                var warningRect = _warningIcon.rectTransform;
                warningRect.SetTooltip(TooltipState.PointToRectTransform(tooltip, warningRect, Alignment.Top));
            }
        }

        /// <summary>
        /// The discarded-argument overload lets SyncUi serve as a handler for events that pass a
        /// data source.
        /// </summary>
        private void SyncUi(IEditableDataSource _)
        {
            SyncUi();
        }

        /// <summary>
        /// The layer branch runs after the data source branch, so a sublayer row ends with the
        /// layer's name and a disabled expand button.
        /// </summary>
        private void SyncUi()
        {
            if (_dataSource != null)
            {
                _label.text = _dataSource.Name;

                SetExpandButtonEnabled(true);

                if (_isMainLayer)
                {
                    // Setting isOn fires the toggle's onValueChanged, which reaches
                    // SetDataSourceAsFavourite; that method only adds or removes when the starred
                    // set differs, so this sync writes nothing back.
                    _favouriteToggle.isOn =
                        ApplicationSettings.UserPreferences.DataSourceModalStarredItems.Contains(_dataSource.ContentId);
                }
            }

            if (_layer != null)
            {
                _label.text = _layer.Name;
                _objectCount.text = "(" + _layer.NumberOfObjects + ")";
                SetExpandButtonEnabled(false);
            }

            if (!_isTemplate)
            {
                if (_dataSource == null && _layer == null)
                {
                    Debug.LogError("layer button has no layer");
                }
            }

            // Renames the GameObject to the displayed label.
            name = _label.text;
        }

        /// <summary>
        /// Detaches every handler from the previous data source, including the favourite callback
        /// and the starred-items listener, before attaching them to the new one; passing null only
        /// detaches.
        /// </summary>
        private void SubscribeDataSource(IEditableDataSource dataSource)
        {
            if (_dataSource != null)
            {
                _onFavouriteChanged = null;
                _dataSource.OnUpdated -= SyncUi;
                _dataSource.PermissionLoader.OnPermissionsLoaded -=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(null);


                var  starred = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;
                starred.OnValueChanged -= SyncUi;
            }

            if (dataSource != null)
            {
                _onFavouriteChanged += SetDataSourceAsFavourite;
                dataSource.OnUpdated += SyncUi;
                dataSource.PermissionLoader.OnPermissionsLoaded +=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(dataSource);

                var  starred = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;
                starred.OnValueChanged += SyncUi;
            }

            _dataSource = dataSource;
        }

        /// <summary>
        /// Both branches read _dataSource.PermissionLoader, so the data source must be set whenever
        /// a sublayer is attached or detached.
        /// </summary>
        private void SubscribeSubLayer(IEditableSublayer subLayer)
        {
            if (_layer != null)
            {
                _layer.OnUpdated -= SyncUi;
                _dataSource.PermissionLoader.OnPermissionsLoaded -=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(null);
            }

            if (subLayer != null)
            {
                subLayer.OnUpdated += SyncUi;
                _dataSource.PermissionLoader.OnPermissionsLoaded +=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(null);
            }

            _layer = subLayer;
        }

        /// <summary>
        /// Besides making the button non-interactable, this disables the component, stops it
        /// catching raycasts and hides the arrow's parent, so the row underneath receives clicks.
        /// </summary>
        private void SetExpandButtonEnabled(bool isEnabled)
        {
            _expandButton.interactable = isEnabled;
            _expandButton.enabled = isEnabled;
            _expandButton.GetComponent<Image>().raycastTarget = isEnabled;
            _expandButtonIcon.parent.gameObject.SetActive(isEnabled);
        }

        private void RefreshPermissionDependencies()
        {
            SetInteractivitySettings(_settings);
        }

        /// <summary>
        /// Settings are stored even before initialisation, so the first later refresh uses them.
        /// </summary>
        public void SetInteractivitySettings(LayersLayout.Settings settings)
        {
            _settings = settings;
            if (!IsInitialized)
            {
                return;
            }
            try
            {
                // Administer content appears when options are enabled and the row is a main row or
                // the loaded permissions allow writing; missing permissions count as no write
                // access.
                _administerContent.gameObject.SetActive(settings.ShowOptions &&
                                                         (_isMainLayer || (_dataSource.PermissionLoader.Permissions
                                                             ?.CanWrite ?? false)));
            }
            catch (Exception e)
            {
                // The exception is written to the console and then rethrown, so the caller still
                // receives it.
                Console.WriteLine(e);
                throw;
            }

            RefreshLoadButtons();

            _favouriteToggle.gameObject.SetActive(_isMainLayer);
        }

        private void RefreshLoadButtons()
        {
            if (!IsInitialized)
            {
                return;
            }

            var includeLoad = _settings.ShowLoading;
            // Both buttons cast to the concrete DataSource and SubLayer types to ask whether
            // loading or unloading is possible now.
            _loadButton.gameObject.SetActive(includeLoad && !_isTemplate && (_isMainLayer
                ? (_dataSource as DataSource).CanLoad()
                : (_layer as SubLayer).CanLoad()));
            // Unload is offered only on main rows; a sublayer row never shows it.
            _unloadButton.gameObject.SetActive(includeLoad && !_isTemplate && _isMainLayer
                                               && (_isMainLayer
                                                   ? (_dataSource as DataSource).CanUnload()
                                                   : (_layer as SubLayer).CanUnload()));
        }

        /// <summary>
        /// Adds or removes the data source id only when the starred set actually differs, so
        /// repeated calls with the same value change nothing.
        /// </summary>
        private void SetDataSourceAsFavourite(bool isStarred)
        {
            if (_dataSource != null)
            {
                var starred = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;

                var dsId = _dataSource.ContentId;
                if (isStarred)
                {
                    if (!starred.Contains(dsId))
                    {
                        starred.Add(dsId);
                    }
                }
                else
                {
                    if (starred.Contains(dsId))
                    {
                        starred.Remove(dsId);
                    }
                }
            }
        }

        /// <summary>
        /// A narrow button is 24 wide. A wide one adds the measured text width plus 4, so text
        /// measuring 50 gives 78.
        /// </summary>
        public void SetIsNarrow(bool isNarrow)
        {
            _isNarrow = isNarrow;
            foreach (var button in new[]
                     {
                         _loadButton,
                         _unloadButton
                     })
            {
                var bounds = button.RectTr();
                float targetWidth = 24;

                if (isNarrow == false)
                {
                    var text = button.GetComponentInChildren<TMP_Text>(true);
                    targetWidth += TextSizeMeasurer.MeasureWidth(text) + 4;
                }

                // The 0.2 second preferred-size tween runs only when the current width differs
                // from the target by more than 0.001, which avoids restarting a tween for no
                // change.
                if (Math.Abs(bounds.Width() - targetWidth) > 0.001)
                {
                    bounds.GetComponent<LayoutElement>()
                        .DOPreferredSize(Vector2.right * targetWidth, 0.2f);
                }
            }
        }

        /// <summary>
        /// The sublayer is detached first, while _dataSource is still set, because its
        /// unsubscription goes through the data source's permission loader.
        /// </summary>
        public void Clear()
        {
            SubscribeSubLayer(null);
            SubscribeDataSource(null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isHovered = true;
            RefreshMenuButtonVisibility();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isHovered = false;
            RefreshMenuButtonVisibility();
        }

        private void RefreshMenuButtonVisibility()
        {
        }

        /// <summary>
        /// Repeats Clear's unsubscriptions in the same layer-first order, then also detaches the
        /// loading-state watchable and the shared popup handlers.
        /// </summary>
        private void OnDestroy()
        {
            if (_layer != null)
            {
                _layer.OnUpdated -= SyncUi;
                _dataSource.PermissionLoader.OnPermissionsLoaded -=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(null);
            }


            if (_dataSource != null)
            {
                _onFavouriteChanged = null;
                _dataSource.OnUpdated -= SyncUi;
                _dataSource.PermissionLoader.OnPermissionsLoaded -=
                    RefreshPermissionDependencies;
                _permissionVisualizer.Init(null);

                var  starred = ApplicationSettings.UserPreferences.DataSourceModalStarredItems;
                starred.OnValueChanged -= SyncUi;
            }

            if (_wLoadingState != null)
            {
                _wLoadingState.OnChanged -= SetLoadState;
            }

            var optionsPopup = OptionsPopup();
            optionsPopup.OnHide -= RefreshMenuButtonVisibility;
            _isUsingPopup.OnValueChanged -= RefreshMenuButtonVisibility;
        }

        /// <summary>
        /// A single list shared by every row and filled only inside OpenOptionsMenu.
        /// </summary>
        private static readonly List<IMenuRow> _optionsCache = new List<IMenuRow>();

        /// <summary>
        /// Inside this class, Type names this enum rather than System.Type.
        /// </summary>
        private enum Type
        {
            DataSource,
            Layer
        }
    }
}
