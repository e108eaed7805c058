/*
 * Drives one row in a presentation's slide list. The row shows a slide's name, number, thumbnail
 * and background image, and which kinds of captured state ("meta") the slide carries. From it the
 * user can rename the slide, attach or remove each kind of state, set the transition speed, attach
 * an image, and delete or duplicate the slide. SetSlide is the entry point: it runs Init to wire
 * listeners once per instance, swaps subscriptions from the old slide to the new one, and calls
 * SyncStates, which then reruns on every Slide.OnChanged. A static CurrentActive and the static
 * OnFocusedSlideChanged event are shared by all rows, so SetFocused re-themes every row at once
 * and InitActiveSlideResetter clears focus on global filter, camera and layer changes. Hover, grab
 * and editable flags plus the SlideUiState decide when the drag controls and the meta drawer show,
 * and image import counts files reported by BrowserBridge before unsubscribing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Filters;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Presentations;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Michsky.UI.ModernUIPack;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.PresentationPanel.Slide_Ui
{
    /// <summary>
    /// Exposes its move buttons, drag handler and RectTransform for IRearrangableItem, and feeds
    /// pointer enter and exit into HoverChange.
    /// </summary>
    public class SlideUiPrefab : MonoBehaviour, IRearrangableItem, IPointerEnterHandler, IPointerExitHandler
    {
        [Space(10)]
        [SerializeField] private Button _slideButton;
        [SerializeField] private TMP_InputField _nameInput;
        [SerializeField] private TMP_Text _slideNumber;

        [Space]
        [SerializeField] private Image _nameInputBg;
        [SerializeField] private Image _thumbnailImage;

        [Space]
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _duplicateButton;

        [Header("Meta indicators")]
        [SerializeField] private RectTransform _metaIndicatorContainer;
        [SerializeField] private Image _layersMetaIcon;
        [SerializeField] private Image _navigationMetaIcon;
        [SerializeField] private Image _filtersMetaIcon;
        [SerializeField] private Image _surfaceMetaIcon;
        [SerializeField] private Image _uiLayoutMetaIcon;
        [SerializeField] private Image _uiWidgetsMetaIcon;
        [SerializeField] private Image _wellViewMetaIcon;

        
        [Header("Meta settings")]
        [SerializeField] private FadeableElement _metaSettingsDrawerHeaderFader;
        [SerializeField] private Button _metaSettingsDrawerHeader;
        [SerializeField] private Image _metaSettingsDrawerHeaderBg;
        [SerializeField] private FadeableElement _metaSettingsContainer;
        [SerializeField] private RectTransform _metaHeaderArrowIcon;
        
        [Space]        
        [SerializeField] private RectTransform _imageContainer;
        [SerializeField] private Button _attachImageButton;
        [SerializeField] private RectTransform _hasImageContent;
        [SerializeField] private ImageFitter _imagePreview;
        [SerializeField] private UIManagerProgressBarLoop _imageLoadingBar;
        [SerializeField] private FadeableElement _imagePreviewHoverElements;
        [SerializeField] private Button _editImageFitButton;
        [SerializeField] private Button _removeImageButton;

        
        [Space]
        [SerializeField] private SlideMetaItem _positionMeta;
        [SerializeField] private LabeledElement _labeledSpeedSlider;
        /// <summary>
        /// The slider works in its own range, and its value is remapped to and from
        /// CameraManager.AnimationSpeedRange in the Init listener and in SyncStates.
        /// </summary>
        private Slider _speedSlider => _labeledSpeedSlider.Slider;

        [SerializeField] private SlideMetaItem _wellViewMeta;
        
        [SerializeField] private SlideMetaItem _filtersMeta;

        [SerializeField] private SlideMetaItem _layerSettingsMeta;

        [SerializeField] private SlideMetaItem _uiLayoutMeta;
        [SerializeField] private SlideMetaItem _uiWidgetsMeta;
        [SerializeField] private SlideMetaItem _surfacesMeta;

        /// <summary>
        /// Builds a new seven-element array on every read; Init and SetTheme loop over it.
        /// </summary>
        private SlideMetaItem[] AllMeta => new[] { _positionMeta, _wellViewMeta, _filtersMeta, _uiLayoutMeta, _uiWidgetsMeta, _layerSettingsMeta, _surfacesMeta };

        [Space]
        [SerializeField] private FadeableElement _dragControllers;
        [SerializeField] private Image _dragTargetBg;

        [Header("Rearranging")]
        [SerializeField] private Button _moveUpButton;
        [SerializeField] private Button _moveDownButton;
        [SerializeField] private DragHandler _dragHandler;

        private RectTransform _rectTr;

        public Button MoveUpButton => _moveUpButton;
        public Button MoveDownButton => _moveDownButton;
        public DragHandler DragHandler => _dragHandler;
        /// <summary>
        /// Looks up the RectTransform on first access and caches it.
        /// </summary>
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        /// <summary>
        /// Each action is read at click time inside TryInvokeClickAction, so callers may assign or
        /// replace it after SetSlide; a null action is simply skipped.
        /// </summary>
        public Action<Slide> OnClicked;
        public Action<Slide> OnDelete;
        public Action<Slide> OnDuplicate;

        public Slide Slide { get; private set; }
        /// <summary>
        /// Compares against the static CurrentActive, so at most one row across all instances
        /// counts as focused.
        /// </summary>
        private bool IsFocused => CurrentActive == this;
        /// <summary>
        /// These three hover flags are combined in UpdateImageHoverElements, so the overlay stays
        /// visible while the pointer moves from the preview onto its edit or remove buttons.
        /// </summary>
        private bool _imagePreviewHovered;
        private bool _editImageHovered;
        private bool _removeImageHovered;
        /// <summary>
        /// Defaults to true; SetIsEditable(false) makes HoverChange return before showing any hover
        /// visuals.
        /// </summary>
        private bool _allowEditing = true;

        [Space]
        [Header("Option icons")]
        [SerializeField] private Sprite _positionSprite;
        [SerializeField] private Sprite _wellViewSprite;
        [SerializeField] private Sprite _filtersSprite;
        [SerializeField] private Sprite _surfaceSprite;
        [SerializeField] private Sprite _layerSettingsSprite;
        [SerializeField] private Sprite _uiLayoutSprite;
        [SerializeField] private Sprite _uiWidgetsSprite;

        [SerializeField] private Sprite _crossSprite;

        [Space]
        [SerializeField] private Sprite _addImageSprite;
        [SerializeField] private Sprite _removeImageSprite;
        [SerializeField] private Sprite _copySprite;
        [SerializeField] private Sprite _deleteSprite;

        /// <summary>
        /// Resolved through the UiManager chain on every access rather than cached.
        /// </summary>
        private DeleteWarning WarningUi => AppManagers.UiManager.Instance.Canvases.MainCanvas.DeleteWarning;
        private PresentationManager PresMan => PresentationManager.Instance;
        
        private bool _isInited;
        private Tweener _hoverTweener;
        private bool _isHovered;
        /// <summary>
        /// Static and shared by every row; SetFocused is the only writer.
        /// </summary>
        private static SlideUiPrefab CurrentActive;
        private bool _metaSettingsExtended;
        private bool _isGrabbed;
        private SlideUiState _slideState;
        /// <summary>
        /// Static event; each row subscribes SetTheme in SetSlide and removes it in OnDestroy, so
        /// invoking it re-themes every live row.
        /// </summary>
        private static Action OnFocusedSlideChanged;
        /// <summary>
        /// Counts reported by BrowserBridge and files received so far; Reset zeroes both.
        /// </summary>
        private int _numberOfFilesToLoad;
        private int _numberOfFilesLoaded;

        /// <summary>
        /// Each call adds ResetFocused once more to the three global events, so repeated calls make
        /// it run once per call.
        /// </summary>
        public static void InitActiveSlideResetter()
        {
            FilterManager.OnAnyFilterChange += ResetFocused;
            CameraManager.OnCameraMovementCancelled += ResetFocused;
            SubLayer.OnAnyLayerSettingChanged += ResetFocused;
        }


        /// <summary>
        /// HoverChange(false) sits before the guard, so a reused row clears its hover visuals on
        /// every SetSlide; everything after the guard runs once, because re-adding listeners would
        /// stack duplicates.
        /// </summary>
        private void Init()
        {
            HoverChange(false);
            if (_isInited) return;

            // Tints the thumbnail white at 80% alpha.
            _thumbnailImage.color = ColorTools.Alpha(Color.white, 0.8f);
            _thumbnailImage.preserveAspect = true;

            // All three buttons fire only while InputHandler.IsNonDrag is true, and the lambdas
            // read the action fields at click time.
            _slideButton.onClick.AddListener(() => TryInvokeClickAction(OnClicked));
            _duplicateButton.onClick.AddListener(() => TryInvokeClickAction(OnDuplicate));
            _deleteButton.onClick.AddListener(() => TryInvokeClickAction(OnDelete));

            _metaSettingsDrawerHeader.onClick.AddListener(ToggleMetaSettingsExtended);
            _attachImageButton.onClick.AddListener(SetImageByFileBrowser);
            // Opens the shared delete warning anchored to the remove button, with RemoveImage as
            // its callback, "Remove"/"Cancel" labels and a width of 125.
            _removeImageButton.onClick.AddListener(() => WarningUi.SetWarning(_removeImageButton.RectTr(), RemoveImage, "Remove", "Cancel", warningWidth: 125f));
            // Starts the overlay hidden without a fade.
            _imagePreviewHoverElements.HideImmediate();
            // Each hover trigger updates only its own flag and then recomputes the combined
            // overlay visibility.
            _imagePreview.EnsureComponent<EventTrigger>().SetHoverEvents(hovered =>
            {
                _imagePreviewHovered = hovered;
                UpdateImageHoverElements();
            });
            _removeImageButton.EnsureComponent<EventTrigger>().SetHoverEvents(hovered =>
            {
                _removeImageHovered = hovered;
                UpdateImageHoverElements();
            });
            _editImageFitButton.EnsureComponent<EventTrigger>().SetHoverEvents(hovered =>
            {
                _editImageHovered = hovered;
                UpdateImageHoverElements();
            });
            UpdateImageHoverElements();
            
            _editImageFitButton.onClick.AddListener(OpenSlideEditor);

            // InitBase runs on each meta item before AddTrigger below reads its SelectMetaTrigger
            // and SettingsTarget.
            foreach (SlideMetaItem slideMetaItem in AllMeta) slideMetaItem.InitBase();
            
            // The local AddTrigger registers each item's trigger with the options popup, and the
            // callback builds type-specific options only when the popup opens. Position and
            // well-view both map to Navigation, and GetOptions then picks the header from the
            // slide's view type.
            var optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();

            void AddTrigger(SlideMetaType metaType, SlideMetaItem metaItem) => optionsPopup.AddTrigger(metaItem.SelectMetaTrigger, metaItem.SettingsTarget, () => SetOptionsPopup(metaType));

            AddTrigger(SlideMetaType.Navigation, _positionMeta);
            AddTrigger(SlideMetaType.Navigation, _wellViewMeta);
            AddTrigger(SlideMetaType.Filter, _filtersMeta);
            AddTrigger(SlideMetaType.LayerSettings, _layerSettingsMeta);
            AddTrigger(SlideMetaType.SurfaceSettings, _surfacesMeta);
            AddTrigger(SlideMetaType.UiLayout, _uiLayoutMeta);
            AddTrigger(SlideMetaType.UiWidgets, _uiWidgetsMeta);
            
            string posString = "Your position on the map, \nand how long the transition takes";
            string wellViewString = "The entire well-view, \nwith all wells and plots";
            string filtersString = "The state of all Quick filters \nand Advanced filters";
            string surfacesString = "The state of all surface settings";
            string layerSettingsString = "The state of which layers are on, \nand all of their settings and coloring";
            string windowsString = "All open windows";
            string widgetsString = "All visible widgets";

            // Each tooltip is attached to a meta item's info rect and points at that same rect.
            void SetTooltip(RectTransform rectTr, string tooltip) => rectTr.SetTooltip(TooltipState.PointToRectTransform(tooltip, rectTr));
            SetTooltip(_positionMeta.InfoTooltipRectTr, posString);
            SetTooltip(_wellViewMeta.InfoTooltipRectTr, wellViewString);
            SetTooltip(_filtersMeta.InfoTooltipRectTr, filtersString);
            SetTooltip(_surfacesMeta.InfoTooltipRectTr, surfacesString);
            SetTooltip(_layerSettingsMeta.InfoTooltipRectTr, layerSettingsString);
            SetTooltip(_uiLayoutMeta.InfoTooltipRectTr, windowsString);
            SetTooltip(_uiWidgetsMeta.InfoTooltipRectTr, widgetsString);

            // Remaps the slider value from the slider's range into AnimationSpeedRange and stores
            // the result as the slide's EnterSpeed.
            _speedSlider.onValueChanged.AddListener(value =>
            {
                float sliderValue = _speedSlider.Range().RemapValueFixed(CameraManager.AnimationSpeedRange, value);
                SetSlideSpeed(sliderValue);
            });

            // Deactivates the container, then sets the collapsed flag, arrow rotation and drawer
            // visibility together, so the first state is consistent.
            _metaSettingsContainer.gameObject.SetActive(false);
            SetMetaSettingsExtended(false);

            // Set last, so a later call skips only after all wiring above has run.
            _isInited = true;
        }

        /// <summary>
        /// The overlay is visible while any of the three hover flags is true.
        /// </summary>
        private void UpdateImageHoverElements()
        {
            _imagePreviewHoverElements.SetVisible(_imagePreviewHovered || _editImageHovered || _removeImageHovered);
        }


        /// <summary>
        /// Returns this for chaining. The old slide's handlers are removed first, so a reused row
        /// stops refreshing for the slide it showed before.
        /// </summary>
        public SlideUiPrefab SetSlide(Slide slide)
        {
            Init();

            if (Slide != null)
            {
                Slide.OnChanged -= SyncStates;
                Slide.GraphicsOverlay.BackgroundImage.OnSpriteUpdated -= AssignBackgroundImage;
                Slide.GraphicsOverlay.BackgroundImage.IsLoading.OnChanged -= _imageLoadingBar.gameObject.SetActive;
            }

            Slide = slide;
            Slide.OnChanged += SyncStates;
            Slide.GraphicsOverlay.BackgroundImage.OnSpriteUpdated += AssignBackgroundImage;
            // Binds the loading flag's change event directly to the loading bar's SetActive.
            Slide.GraphicsOverlay.BackgroundImage.IsLoading.OnChanged += _imageLoadingBar.gameObject.SetActive;
            // Matches the bar to the current loading state, because OnChanged reports only later
            // changes.
            _imageLoadingBar.gameObject.SetActive(Slide.GraphicsOverlay.BackgroundImage.IsLoading);
            gameObject.name = slide.Name;

            // Clears earlier listeners so that only the current slide receives renames.
            _nameInput.onEndEdit.RemoveAllListeners();
            _nameInput.onEndEdit.AddListener(newName => { slide.Name = newName; });

            SyncStates();
            // Removing before adding keeps exactly one SetTheme subscription per row, however
            // often SetSlide runs.
            OnFocusedSlideChanged -= SetTheme;
            OnFocusedSlideChanged += SetTheme;
            SetTheme();
            gameObject.SetActive(true);

            return this;
        }

        private void SetTheme() => SetTheme(ApplicationSettings.Theme.UiStyle);

        /// <summary>
        /// A focused row's name background uses UiActivePrimary at 50% alpha; every other row uses
        /// UiDark.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            Color focusedColor = IsFocused ? ColorTools.Alpha(style.UiActivePrimary, 0.5f) : style.UiDark;

            _nameInput.StyleInputField(style);
            // Clears the sprite so the background is a flat color.
            _nameInputBg.sprite = null;
            _nameInputBg.color = focusedColor;

            _slideNumber.StyleText();
            _slideButton.SetSelectableColors(SelectableStyle.InvisibleIdle);
            _dragTargetBg.color = ColorTools.Alpha(style.UiActivePrimary, 0.5f);

            _metaSettingsDrawerHeaderBg.color = ColorTools.Alpha(style.UiDark, 0.5f);
            _metaSettingsContainer.GetComponent<Image>().color = style.UiDark;

            _imageLoadingBar.StyleProgressBarSubtile(style);
            foreach (SlideMetaItem slideMetaItem in AllMeta) slideMetaItem.SetTheme(style);

            void SetIconColor(Image i) => i.color = style.IconColor;

            new[] { _layersMetaIcon, _navigationMetaIcon, _filtersMetaIcon, _uiLayoutMetaIcon, _uiWidgetsMetaIcon, _wellViewMetaIcon, _surfaceMetaIcon }.ForEach(SetIconColor);

            _attachImageButton.StyleSelectable(style);
            _removeImageButton.StyleSelectable(style, DropdownStyle.Secondary);
            _editImageFitButton.StyleSelectable(style);
            _hasImageContent.GetComponent<Image>().color = style.UiDark;

            _labeledSpeedSlider.SetTheme(style);
            // Depends on the stopwatch icon being the first child of the labeled slider.
            _labeledSpeedSlider.transform.GetChild(0).GetComponent<Image>().color = style.IconColor; // Style the "stopwatch" icon
        }

        /// <summary>
        /// Passes the current Slide only when no drag is in progress and an action is assigned.
        /// </summary>
        private void TryInvokeClickAction(Action<Slide> action)
        {
            if (InputHandler.IsNonDrag && action != null) action(Slide);
        }

        /// <summary>
        /// Shows the image block only when the slide has a graphics overlay and a sprite. The
        /// preview is assigned even when the sprite is null, which clears the old one.
        /// </summary>
        private void AssignBackgroundImage(Sprite sprite)
        {
            _hasImageContent.gameObject.SetActive(Slide.HasGraphicsOverlay && sprite != null);
            _imagePreview.Sprite = sprite;
        }

        /// <summary>
        /// Runs from SetSlide and on every Slide.OnChanged, rebuilding all visible text, rows and
        /// indicators from the slide.
        /// </summary>
        public void SyncStates()
        {
            _nameInput.text = Slide.Name;
            _slideNumber.text = Slide.Number.ToString();

            // Decide what to show
            bool isWellView = Slide.HasNavigationMeta && Slide.NavigationProperties.ViewType == ViewType.Wellbore;
            // True when at least one loaded non-empty data type equals WellViewSurfaces.
            bool hasSurfaceData = ContentManager.Instance.LoadedNonEmptyDataTypes.Count(item => item == DataType.WellViewSurfaces) > 0;
            // The surfaces row shows only when surface data is loaded and the slide is not in well
            // view.
            bool canApplySurfaceSettings = hasSurfaceData && !isWellView;

            // Sync per-option visibility
            _hasImageContent.gameObject.SetActive(Slide.HasGraphicsOverlay);

            // Image container
            if (!Slide.OldSlideImageFix) Slide.GraphicsOverlay.BackgroundImage.SetKeepSpriteLoaded(true);
            // Rebuilds the layout now so the image container's height reflects the toggled content
            // in this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_imageContainer);

            // Each flag masks a Has...Meta flag by view type, so well view keeps only its own flag
            // and filters. For example, a well-view slide with filters and layers gives
            // wellViewMeta and filtersMeta true but layerMeta false.
            bool positionMeta = Slide.HasNavigationMeta && !isWellView;
            bool wellViewMeta = Slide.HasNavigationMeta && isWellView;
            bool layerMeta = Slide.HasLayersMeta && !isWellView; // Yeah, WV does have layers, but its layers are static
            bool filtersMeta = Slide.HasFiltersMeta;
            bool uiLayoutMeta = Slide.HasUiLayoutMeta && !isWellView;
            bool uiWidgetsMeta = Slide.HasUiWidgetsMeta && !isWellView;
            bool surfaceMeta = Slide.HasSurfaceSettingsMeta && !isWellView;

            // Row visibility differs from the attached flags: the filters and UI layout rows
            // always show, layer settings hide in well view, and the widgets row follows
            // positionMeta. A visible row can therefore read "None attached".
            _wellViewMeta.gameObject.SetActive(isWellView);
            _positionMeta.gameObject.SetActive(positionMeta);
            _filtersMeta.gameObject.SetActive(true);
            _surfacesMeta.gameObject.SetActive(canApplySurfaceSettings);
            _uiLayoutMeta.gameObject.SetActive(true);
            _layerSettingsMeta.gameObject.SetActive(!isWellView);
            _uiWidgetsMeta.gameObject.SetActive(positionMeta);

            // Falls back to "--" when the slide has no NavigationProperties; the position and
            // well-view rows share this text.
            string maybeAttached = Slide.NavigationProperties?.ShortSummary() ?? "--";
            // The position row counts as holding data only for a navigation meta in Map view.
            _positionMeta.SetAttachedMetaLabel(maybeAttached, Slide.HasNavigationMeta && Slide.NavigationProperties.ViewType == ViewType.Map);
            _wellViewMeta.SetAttachedMetaLabel(maybeAttached, isWellView);
            _filtersMeta.SetAttachedMetaLabel(filtersMeta ? FilterSettings.ShortSummary(Slide.FilterSettings) : "None attached", filtersMeta);
            _surfacesMeta.SetAttachedMetaLabel(surfaceMeta ? "Surface settings attached" : "None attached", hasData: surfaceMeta);
            // The label uses the masked layerMeta, but hasData takes the raw HasLayersMeta. A
            // well-view slide with layers therefore shows "None attached" with hasData true.
            _layerSettingsMeta.SetAttachedMetaLabel(layerMeta ? Slide.LayerSettings.ShortSummary() : "None attached", hasData: Slide.HasLayersMeta);
            _uiLayoutMeta.SetAttachedMetaLabel(uiLayoutMeta ? Slide.UiLayoutSettings.ShortSummary() : "None attached", Slide.HasUiLayoutMeta);
            _uiWidgetsMeta.SetAttachedMetaLabel(uiWidgetsMeta ? Slide.UiWidgetsSettings.ShortSummary() : "None attached", Slide.HasUiWidgetsMeta);

            // Indicators visibility
            _layersMetaIcon.gameObject.SetActive(layerMeta);
            // Indicator icons follow the masked flags, not the row visibility above.
            _navigationMetaIcon.gameObject.SetActive(positionMeta);
            _filtersMetaIcon.gameObject.SetActive(filtersMeta);
            _surfaceMetaIcon.gameObject.SetActive(surfaceMeta);
            _uiLayoutMetaIcon.gameObject.SetActive(uiLayoutMeta);
            _uiWidgetsMetaIcon.gameObject.SetActive(uiWidgetsMeta);
            _wellViewMetaIcon.gameObject.SetActive(wellViewMeta);

            // Speed settings
            if (!isWellView)
            {
                // Interactable only when the slide has navigation meta. Assigning value raises
                // onValueChanged when it differs, so the Init listener writes the remapped speed
                // back to EnterSpeed.
                _speedSlider.interactable = Slide.HasNavigationMeta;
                _speedSlider.value = CameraManager.AnimationSpeedRange.RemapValueFixed(_speedSlider.Range(), Slide.EnterSpeed);
            }

            // Leaves the thumbnail sprite null when the slide has no thumbnail.
            _thumbnailImage.sprite = Slide.Thumbnail?.GetSprite();
            // Sync dynamic height
            LayoutRebuilder.ForceRebuildLayoutImmediate(_metaSettingsContainer.RectTr());
        }

        /// <summary>
        /// Fills the shared options popup with this slide's rows for the given type, aligned right.
        /// </summary>
        private void SetOptionsPopup(SlideMetaType type)
        {
            OptionsPopup optionsPopup = AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<OptionsPopup>();
            optionsPopup.PreferredAlignment = Alignment.Right;
            optionsPopup.Init(GetOptions(type), Alignment.Right, 130f);
        }

        /// <summary>
        /// Static and shared by all rows; it is cleared on each call, and ToArray hands the caller
        /// its own copy.
        /// </summary>
        private static readonly List<IMenuRow> _optionsCache = new List<IMenuRow>();
        /// <summary>
        /// Each type gives a header, an attach action and, only if the slide already carries that
        /// meta, a remove action. For Navigation, the header follows the slide's view type while
        /// the attach label follows the camera's current one, and both labels call
        /// RefreshCurrentNavigation.
        /// </summary>
        private IMenuRow[] GetOptions(SlideMetaType type)
        {
            _optionsCache.Clear();

            switch (type)
            {
                case SlideMetaType.Navigation:
                    _optionsCache.Add(Slide.NavigationProperties.ViewType == ViewType.Wellbore
                        ? new MenuRowText(_wellViewSprite, "Well view", MenuRowTextType.Header)
                        : new MenuRowText(_positionSprite, "Position", MenuRowTextType.Header));


                    _optionsCache.Add(CameraManager.Instance.CurrentViewType.Value != ViewType.Wellbore
                        ? new LabeledAction("Attach current position", Slide.RefreshCurrentNavigation)
                        : new LabeledAction("Attach current well view build", Slide.RefreshCurrentNavigation));
                    break;

                case SlideMetaType.Filter:
                    _optionsCache.Add(new MenuRowText(_filtersSprite, "Filters", MenuRowTextType.Header));
                    _optionsCache.Add(new LabeledAction("Attach current filters", Slide.SetCurrentFilterSettings));
                    if (Slide.HasFiltersMeta) _optionsCache.Add(new LabeledAction("Remove attached filters", _crossSprite, Slide.ClearFilterSettings));
                    break;

                case SlideMetaType.UiLayout:
                    _optionsCache.Add(new MenuRowText(_uiLayoutSprite, "Windows layout", MenuRowTextType.Header));
                    _optionsCache.Add(new LabeledAction("Attach current windows layout", Slide.SetCurrentUiLayout));
                    if (Slide.HasUiLayoutMeta) _optionsCache.Add(new LabeledAction("Remove attached layout", _crossSprite, Slide.ClearUiLayout));
                    break;

                case SlideMetaType.UiWidgets:
                    _optionsCache.Add(new MenuRowText(_uiWidgetsSprite, "Widgets", MenuRowTextType.Header));
                    _optionsCache.Add(new LabeledAction("Attach current open widgets", Slide.SetCurrentUiWidgetsPrefs));
                    if (Slide.HasUiWidgetsMeta) _optionsCache.Add(new LabeledAction("Remove attached widgets", _crossSprite, Slide.ClearUiWidgetSettings));
                    break;

                case SlideMetaType.SurfaceSettings:
                    _optionsCache.Add(new MenuRowText(_surfaceSprite, "Surface settings", MenuRowTextType.Header));
                    _optionsCache.Add(new LabeledAction("Attach current surface settings", Slide.SetCurrentSurfaceSettings));
                    if (Slide.HasSurfaceSettingsMeta) _optionsCache.Add(new LabeledAction("Remove attached settings", _crossSprite, Slide.ClearSurfaceSettings));
                    break;

                case SlideMetaType.LayerSettings:
                    _optionsCache.Add(new MenuRowText(_layerSettingsSprite, "Layer settings", MenuRowTextType.Header));
                    _optionsCache.Add(new LabeledAction("Attach current layer settings", Slide.SetCurrentLayerSettings));
                    if (Slide.HasLayersMeta) _optionsCache.Add(new LabeledAction("Remove attached settings", _crossSprite, Slide.ClearLayerSettings));
                    break;

                // None and Image return the just-cleared cache as an empty array; any other
                // unhandled value throws.
                case SlideMetaType.None:
                case SlideMetaType.Image:
                    return _optionsCache.ToArray();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            return _optionsCache.ToArray();
        }

        private void SetSlideSpeed(float speed)
        {
            // Writes the remapped slider speed straight onto the slide.
            Slide.EnterSpeed = speed;
        }

        public void Delete()
        {
            // Deletion goes through PresentationManager rather than acting on this row.
            PresMan.DeleteSlide(Slide);
        }


        public void OnPointerEnter(PointerEventData eventData) => HoverChange(true);
        public void OnPointerExit(PointerEventData eventData) => HoverChange(false);


        /// <summary>
        /// _isHovered is stored before the guards, so RefreshMetaSettingsDrawerVisible sees the
        /// real hover even when the early returns skip the visuals.
        /// </summary>
        private void HoverChange(bool hovered)
        {
            _isHovered = hovered;

            if (_slideState != SlideUiState.Idle) return; // If a slide-state is already active, it takes precedence over hover logic
            if (!_allowEditing) return;
            if (_isGrabbed) hovered = true; // Keep visible while dragging

            SetHoveredVisuals(hovered);
        }

        /// <summary>
        /// Skips HoverChange's guards; SetIsEditable uses it to force a reset.
        /// </summary>
        private void SetHoveredVisuals(bool hovered)
        {
            _dragControllers.SetVisible(hovered);
            RefreshMetaSettingsDrawerVisible();
        }

        /// <summary>
        /// Uses the stored pointer hover rather than a grab-forced value, so while dragging with
        /// the pointer outside, the drag controls stay visible but the drawer header follows real
        /// hover.
        /// </summary>
        private void RefreshMetaSettingsDrawerVisible()
        {
            bool show = _isHovered || _metaSettingsExtended;

            _metaSettingsDrawerHeaderFader.SetVisible(show);
            // Kills the running tween so quick enter and exit events don't leave two tweens moving
            // the container at once.
            _hoverTweener?.Kill();
            // Moves the indicator container to y 20 when shown and to y 5 when hidden, over 0.2
            // seconds.
            _hoverTweener = _metaIndicatorContainer.DOAnchorPosY(show ? 20 : 5, 0.2f);
        }

        /// <summary>
        /// Passing null leaves no row focused.
        /// </summary>
        private static void ResetFocused() => SetFocused(null);

        /// <summary>
        /// Assigns first and then fires the event, so every subscribed row recomputes IsFocused
        /// against the new value and recolors.
        /// </summary>
        public static void SetFocused(SlideUiPrefab newFocused)
        {
            CurrentActive = newFocused;
            OnFocusedSlideChanged?.Invoke(); // For now it is enough to just not use parameter that shows which one is the new active
        }

        /// <summary>
        /// Only stores the flag; it takes effect at the next HoverChange.
        /// </summary>
        public void SetIsGrabbedVisuals(bool isGrabbed)
        {
            _isGrabbed = isGrabbed;
        }

        public void ToggleMetaSettingsExtended()
        {
            SetMetaSettingsExtended(!_metaSettingsExtended);
        }

        /// <summary>
        /// Also called from Init and SetIsEditable to force the collapsed state.
        /// </summary>
        public void SetMetaSettingsExtended(bool extended)
        {
            _metaSettingsExtended = extended;
            _metaSettingsContainer.SetVisible(extended);

            // Rotates the header arrow to match the extended state.
            _metaHeaderArrowIcon.RotateArrowIcon(extended);

            RefreshMetaSettingsDrawerVisible();
        }

        /// <summary>
        /// Sets editable state *and* resets hovering
        /// </summary>
        public void SetIsEditable(bool editable)
        {
            // Returning to Idle first lifts HoverChange's state guard.
            SetState(SlideUiState.Idle);

            _allowEditing = editable;
            // Deactivates the drag controls entirely, not just fades them out.
            _dragControllers.gameObject.SetActive(editable);

            _nameInput.interactable = editable;

            // Resets
            SetMetaSettingsExtended(false);
            // Drops hover visuals directly, whatever the pointer is doing.
            SetHoveredVisuals(false);
        }
        public void SetState(SlideUiState state)
        {
            _slideState = state;
            // The slide button takes raycasts only in Idle, so in Delete or Duplicate state a
            // click reaches the visible action button.
            _slideButton.GetComponent<Image>().raycastTarget = state == SlideUiState.Idle;

            // At most one of the two action buttons shows, and Idle hides both.
            _deleteButton.GetComponent<FadeableElement>().SetVisible(state == SlideUiState.Delete);
            _duplicateButton.GetComponent<FadeableElement>().SetVisible(state == SlideUiState.Duplicate);
        }

        private void OpenSlideEditor()
        {
            var modal = AppManagers.UiManager.Instance.Canvases.MainCanvas.ModalsContainer;
            // The slide is assigned before the modal opens, so the editor opens on this row's
            // slide.
            modal.GetModal<SlideEditorModal>().SetSlide(Slide);
            modal.Open<SlideEditorModal>();
        }

        /// <summary>
        /// Zeroes the counters, and the remove-then-add pairs keep a single subscription.
        /// BrowserBridge can report a file count and then several files, while the callback passed
        /// to ImportImage handles a single picked path.
        /// </summary>
        public void SetImageByFileBrowser()
        {
            _numberOfFilesLoaded = 0;
            _numberOfFilesToLoad = 0;
            
            var browserBridge = FindObjectOfType<BrowserBridge>();
            
            browserBridge.OnGotNumberOfFiles  -= SetNumberOfFiles; 
            browserBridge.OnFileImported  -= SetImage; 
            browserBridge.OnGotNumberOfFiles  += SetNumberOfFiles; 
            browserBridge.OnFileImported  += SetImage; 
            PlatformSpecificCodeSwitcher.ImportImage(SetSlideImageFromFile);
        }

        private void RemoveImage()
        {
            // Clears the background image; the slide's sprite event then updates the preview
            // through AssignBackgroundImage.
            Slide.GraphicsOverlay.BackgroundImage.ClearImage();
        }
        
        private void SetNumberOfFiles(int obj)
        {
            // Stores the count that SetImage compares against to know when to unsubscribe.
            _numberOfFilesToLoad = obj;
        }

        /// <summary>
        /// A cancel unsubscribes at once. A path that exists is read whole and uploaded; here
        /// _numberOfFilesToLoad stays 0, so SetImage's count check (1 vs 0) fails and the explicit
        /// Reset unsubscribes.
        /// </summary>
        private void SetSlideImageFromFile(bool canceled, string filePath)
        {
            if (canceled) Reset();
            if (!canceled && File.Exists(filePath))
            {
                string fileName = Path.GetFileName(filePath);
                byte[] rawImgData = File.ReadAllBytes(filePath);
                SetImage(rawImgData, fileName);
                Reset();
            }
        }

        /// <summary>
        /// Each received file is uploaded as the background image under the active presentation's
        /// ContentId. For example, if the bridge reports 3 files, the third call makes 3 == 3 and
        /// Reset unsubscribes.
        /// </summary>
        private void SetImage(byte[] imgData, string fileName)
        {
            _numberOfFilesLoaded++;
            Slide.GraphicsOverlay.BackgroundImage.UploadNewImage(fileName, imgData, PresentationManager.Instance.CurrentActive.ContentId);
            if (_numberOfFilesLoaded == _numberOfFilesToLoad) Reset();
        }

        public void OnReturnedToPool()
        {
            return;
        }
        
        /// <summary>
        /// Zeroes both counters and removes the two BrowserBridge handlers added in
        /// SetImageByFileBrowser.
        /// </summary>
        private void Reset()
        {
            _numberOfFilesToLoad = 0;
            _numberOfFilesLoaded = 0;

            FindObjectOfType<BrowserBridge>().OnFileImported -= SetImage; 
            FindObjectOfType<BrowserBridge>().OnGotNumberOfFiles  -= SetNumberOfFiles; 
        }
        
        /// <summary>
        /// Mirrors SetSlide's subscriptions, so neither the slide nor the static focus event calls
        /// back into a destroyed row.
        /// </summary>
        [UsedImplicitly] private void OnDestroy()
        {
            if (Slide != null)
            {
                Slide.OnChanged -= SyncStates;
                Slide.GraphicsOverlay.BackgroundImage.OnSpriteUpdated -= AssignBackgroundImage;
                Slide.GraphicsOverlay.BackgroundImage.IsLoading.OnChanged -= _imageLoadingBar.gameObject.SetActive;
            }
            OnFocusedSlideChanged -= SetTheme;
        }
    }
}
