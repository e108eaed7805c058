/*
 * Runs the wellpath view's taskbar: zoom controls tied to the wellpath camera, flat-on welltop
 * selection, content toggles, CPI filters and relative-graph toggles, all raised to an owner
 * through public Action fields. InitBase must run first and wires the listeners that never change.
 * InitAvailableContent(UiModel) then rebuilds the options and handlers for the current wells, and
 * may run again when the content changes. ApplySettings pushes saved WellViewPreferences into the
 * controls and needs both steps done. GetPreferences reads the control state back into the same
 * preference object. _isRefreshingUiContent suppresses flat-on events while options are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath
{
    public class WellpathTaskbar : MonoBehaviour
    {
        /// <summary>
        /// Receives relative-graph toggles together with their plot-type restrictions; set once in
        /// InitBase.
        /// </summary>
        private ScreenOverlay _overlayUi;

        [Header("Drawers")]
        [SerializeField] private DrawerRect _showContentDrawer;
        [SerializeField] private DrawerRect _relativeGraphsDrawer;
        [SerializeField] private DrawerRect _cpiValueDrawer;

        [Header("General")]
        [SerializeField] private TMP_Text _depthText;
        [SerializeField] private SearchableDropdown _depthDropdown;
        [SerializeField] private Slider _zoomSlider;
        [SerializeField] private Button _zoomOutButton;
        [SerializeField] private Button _zoomInButton;

        [Header("Flat on")]
        [SerializeField] private RectTransform _flatOnContent;
        [SerializeField] private SearchableDropdown _flatOnSourceDropdown;
        [SerializeField] private SearchableDropdown _flatOnDropdown;
        [SerializeField] private Button _flatOnTopButton;
        [SerializeField] private Button _flatOnBottomButton;

        [Header("Show content")]
        [SerializeField] private LabeledElement _wellpathColoringDropdown;
        [SerializeField] private Toggle _colorWellpthToggle;
        [SerializeField] private Toggle _labelWellpathColorsToggle;
        [SerializeField] private Toggle _cuttingsPhotoToggle;

        [Header("Show cpi content")]
        [SerializeField] private RectTransform _cpiContent;
        [SerializeField] private FadeableElement _cpiFader;
        [SerializeField] private Toggle _cpiToggle;
        [SerializeField] private Button _cpiPayButton;
        [SerializeField] private Button _cpiNetButton;
        [SerializeField] private Button _cpiSandButton;
        [SerializeField] private Toggle _cpiCoalToggle;

        [Header("Cpi filters")]
        [SerializeField] private Toggle _sharedWelltopsToggle;
        [SerializeField] private SearchableDropdown _cpiFromWelltopDropdown;
        [SerializeField] private SearchableDropdown _cpiToWelltopDropdown;
        [Space(2)]
        [SerializeField] private ToggleRangeSlider _cpiSwe;
        [SerializeField] private ToggleRangeSlider _cpiPhie;
        [SerializeField] private ToggleRangeSlider _cpiVsh;
        [Space(2)]
        [SerializeField] private LabeledElement _payGrossItemPrefab;
        [SerializeField] private RectTransform _payGrossItemContainer;
        /// <summary>
        /// One label per CPI wellbore, keyed by wellbore name, so UpdatePayGrossText can find the
        /// label to write into; refilled from the pool on each content refresh.
        /// </summary>
        private readonly Dictionary<string, LabeledElement> _payGrossElements = new Dictionary<string, LabeledElement>();

        [Header("Logs")]
        [SerializeField] private RelativeGraphToggle _relativeElements;
        [SerializeField] private RelativeGraphToggle _relativeMolecules;
        [SerializeField] private RelativeGraphToggle _relativeMinerals;
        [SerializeField] private RelativeGraphToggle _relativeElementRatios;
        [SerializeField] private RelativeGraphToggle _relativeGamma;
        [SerializeField] private RelativeGraphToggle _relativePorPermHelPor;
        [SerializeField] private RelativeGraphToggle _relativePorPermSumPor;
        [SerializeField] private RelativeGraphToggle _relativePorPermHorPerm;

        [Header("Sprites")]
        [SerializeField] private Sprite _leftEdgeCorneredSprite;
        [SerializeField] private Sprite _rightEdgeCorneredSprite;

        [Header("Stylebles")]
        [SerializeField] private List<TMP_Text> _textElementsTmp;
        [SerializeField] private Image[] _borders;

        private WellViewPreferences _prefs;
        private UiModel _uiModel;
        /// <summary>
        /// Welltop names currently offered by the two CPI range dropdowns; their handlers index
        /// into this array, so it must match the options that SetCpiWelltops set.
        /// </summary>
        private string[] _welltops;
        /// <summary>
        /// Rebuilt on every InitAvailableContent call and forwarded from the single _cpiToggle
        /// listener that InitBase adds, so the fader binding never piles up across refreshes.
        /// </summary>
        private Action<bool> _onCpiToggled;
        private bool _filterValid;

        /// <summary>
        /// Events the owner subscribes to; each is invoked with ?. so an unset handler is simply
        /// skipped.
        /// </summary>
        public Action<string, string> OnCpiFiltered;
        public Action OnContentUpdate, OnLabelsUpdate;
        public Action<bool> OnDepthMdChanged;
        public Action<string> OnTryAddWellbore;
        public Action<PlotSource, string> OnFlatOnChanged;
        public Action<Alignment> OnFlatOnAlignmentChanged;
        public Action<bool> OnCpiSharedWelltopsChanged;

        /// <summary>
        /// Guards InitBase so listeners are added once; ApplySettings and GetPreferences do nothing
        /// until it is set.
        /// </summary>
        private bool _baseInited;
        /// <summary>
        /// True only while InitAvailableContent runs, so flat-on handlers update state without
        /// raising OnFlatOnChanged for changes made by code.
        /// </summary>
        private bool _isRefreshingUiContent;
        /// <summary>
        /// Flat-on welltop options for the selected source, with "None" always first;
        /// OnWelltopChanged maps dropdown indexes through it.
        /// </summary>
        private string[] _welltopFlatOnOptions;
        private PlotSource _selectedWelltopSource;
        private string _selectedWelltop;

        /// <summary>
        /// A new array on each access, used by SetTheme to style all three drawers alike.
        /// </summary>
        private DrawerRect[] AllDrawers => new[] { _showContentDrawer, _cpiValueDrawer, _relativeGraphsDrawer };

        /// <summary>
        /// Looks up the source at the coloring dropdown's index; yields PlotSource.Empty while no
        /// model or no welltop sources are set.
        /// </summary>
        public PlotSource WelltopColoringSource => _uiModel?.WelltopSources?[_wellpathColoringDropdown.SearchableDropdown.ValueIndex] ?? PlotSource.Empty;
        public bool ShowWellpathColors => _colorWellpthToggle.isOn;
        public bool ShowWellpathLabels => _labelWellpathColorsToggle.isOn;
        public bool ShowCuttingsPhoto => _cuttingsPhotoToggle.isOn;
        public bool CpiOn => _cpiToggle.isOn;
        public bool SweOn => _cpiSwe.IsOn;
        public bool PhieOn => _cpiPhie.IsOn;
        public bool VshOn => _cpiVsh.IsOn;

        /// <summary>
        /// Sliders work in percent and these return ratios: a Swe slider at 20..35 gives 0.2..0.35;
        /// a switched-off filter gives FloatRange.Zero.
        /// </summary>
        public FloatRange SweRange => SweOn ? _cpiSwe.Slider.Value / 100f : FloatRange.Zero;
        public FloatRange PhieRange => PhieOn ? _cpiPhie.Slider.Value / 100f : FloatRange.Zero;
        public FloatRange VshRange => VshOn ? _cpiVsh.Slider.Value / 100f : FloatRange.Zero;
        private bool HasContentModel => _uiModel != null;
        public string FromWelltop => _cpiFromWelltopDropdown.ValueText;
        public string ToWelltop => _cpiToWelltopDropdown.ValueText;
        private Pool<LabeledElement> _netGrossItems;
        /// <summary>
        /// Created on first use; the second callback activates an item and the third deactivates
        /// it, so returned labels are hidden and reused instead of destroyed.
        /// </summary>
        private Pool<LabeledElement> NetGrossItemPool => _netGrossItems ?? (_netGrossItems = new Pool<LabeledElement>(
                                                                                             () => Instantiate(_payGrossItemPrefab, _payGrossItemContainer),
                                                                                             l => l.gameObject.SetActive(true),
                                                                                             l => l.gameObject.SetActive(false)
                                                                                         ));

        /// <summary>
        /// Static, so every taskbar shares it; SetTheme overwrites the Pay, Net and Sand entries
        /// from the style, while Coal and None keep these values.
        /// </summary>
        public static readonly Dictionary<CpiLevel, Color> CpiColors = new()
        {
            { CpiLevel.Pay, Color.grey },
            { CpiLevel.Net, Color.grey },
            { CpiLevel.Sand, Color.grey },
            { CpiLevel.Coal, Color.black },
            { CpiLevel.None, Color.grey },
        };

        /// <summary>
        /// The numeric values matter: SetCpiLevelButtons indexes its three-entry array by them, and
        /// the level buttons are cast from their position in CpiLevelButtons, which lists Pay, Net,
        /// Sand in that order.
        /// </summary>
        public enum CpiLevel
        {
            Pay = 0,
            Net = 1,
            Sand = 2,
            Coal = 3,
            None = 4,
        }

        /// <summary>
        /// A snapshot of a tube and a label toggle; both GetValue methods read the two toggles'
        /// current isOn values.
        /// </summary>
        [Serializable]
        public struct Show
        {
            public bool Tube;
            public bool Label;

            public static Show GetValue(ShowToggle toggle)
            {
                return new Show
                {
                    Tube = toggle.Tube.isOn,
                    Label = toggle.Label.isOn
                };
            }
        }

        [Serializable]
        public struct ShowToggle
        {
            public Toggle Tube;
            public Toggle Label;

            public Show GetValue()
            {
                return new Show
                {
                    Tube = Tube.isOn,
                    Label = Label.isOn
                };
            }
        }

        /// <summary>
        /// Content available for the current wells, built by the caller and passed to
        /// InitAvailableContent.
        /// </summary>
        public class UiModel
        {
            public readonly string[] Wellbores;
            public readonly Dictionary<PlotSource, string[]> Welltops;
            /// <summary>
            /// Derived from the Welltops keys in the constructor; null when Welltops is null, which
            /// the taskbar treats as having no welltop sources.
            /// </summary>
            public readonly PlotSource[] WelltopSources;
            public readonly bool HasTrajectories;
            public readonly Cpi CpiModel;
            public readonly Logs LogsModel;

            public bool HasContent => Wellbores != null && Wellbores.Length > 0;

            public class Cpi
            {
                public readonly bool HasData;
                public readonly bool HasCoal;
                public readonly string[] CpiWellbores;
                public readonly FloatRange? PhieRange;
                public readonly FloatRange? SweRange;
                public readonly FloatRange? VshRange;

                /// <summary>
                /// A range counts as present only when it has a value that is not FloatRange.Zero,
                /// so an all-zero range hides the matching slider.
                /// </summary>
                public bool HasPhie => PhieRange.HasValue && !PhieRange.Equals(FloatRange.Zero);
                public bool HasSwe => SweRange.HasValue && !SweRange.Equals(FloatRange.Zero);
                public bool HasVsh => VshRange.HasValue && !VshRange.Equals(FloatRange.Zero);

                public Cpi(bool hasData, bool hasCoal, string[] cpiWellbores, FloatRange? phieRange, FloatRange? sweRange, FloatRange? vshRange)
                {
                    HasData = hasData;
                    HasCoal = hasCoal;
                    CpiWellbores = cpiWellbores;
                    PhieRange = phieRange;
                    SweRange = sweRange;
                    VshRange = vshRange;
                }
            }
            public class Logs
            {
                public readonly bool HasData;
                public readonly PlotItemType[] AvailablePlotTypes;
                public readonly bool HasCuttingsPhotos;

                public Logs(bool hasData, PlotItemType[] availablePlotTypes, bool hasCuttingsPhotos)
                {
                    HasData = hasData;
                    AvailablePlotTypes = availablePlotTypes;
                    HasCuttingsPhotos = hasCuttingsPhotos;
                }
            }

            public UiModel(
                string[] wellbores,
                Dictionary<PlotSource, string[]> welltops,
                bool hasTrajectories,
                Cpi cpiModel,
                Logs logsModel)
            {
                Wellbores = wellbores;
                Welltops = welltops;
                WelltopSources = Welltops?.Keys.ToArray();
                HasTrajectories = hasTrajectories;
                CpiModel = cpiModel;
                LogsModel = logsModel;
            }
        }

        /// <summary>
        /// A struct, so copies share the Toggle and fader references but not Restrictions; InitBase
        /// therefore assigns Restrictions before copying the fields into its loop array.
        /// </summary>
        [Serializable]
        private struct RelativeGraphToggle
        {
            public Toggle Toggle;
            public FadeableElement ToggleFader;
            public ScreenOverlay.RelativeGraphSettings.RestrictionSettings Restrictions;

            /// <summary>
            /// Shows or hides only the toggle's GameObject; the fader is driven separately by
            /// SetHasMultipleGraphs.
            /// </summary>
            public void SetActive(bool active) => Toggle.gameObject.SetActive(active);
        }

        /// <summary>
        /// Starts at Pay, which makes the SetColorLevel(Pay) call in InitAvailableContent a no-op
        /// on the first refresh.
        /// </summary>
        public CpiLevel CurrentCpiLevel { get; private set; } = CpiLevel.Pay;

        /// <summary>
        /// Keeps the slider in step when the camera zoom changes from elsewhere, such as the zoom
        /// buttons or animation.
        /// </summary>
        private void SyncToZoomSlider(float zoomRange)
        {
            _zoomSlider.value = zoomRange;
        }

        /// <summary>
        /// One-time wiring; a second call returns at once, so the overlay passed first is the one
        /// kept.
        /// </summary>
        public void InitBase(ScreenOverlay overlayUi)
        {
            if (_baseInited)
            {
                return;
            }
            _overlayUi = overlayUi;

            var wellCam = CameraManager.Instance.WellpathCamera;

            // The slider spans the camera's size range, and RightToLeft puts minValue at the right
            // end, so lower values, which the zoom-in button moves toward, lie to the right.
            FloatRange range = wellCam.CameraSizeRange;
            _zoomSlider.minValue = range.From;
            _zoomSlider.maxValue = range.To;
            _zoomSlider.wholeNumbers = false;
            _zoomSlider.direction = Slider.Direction.RightToLeft;
            _zoomSlider.onValueChanged.AddListener(SyncZoom);

            const float ZOOM_CHANGE = 5;
            const float ANIMATION_TIME = 0.25f;

            wellCam.WatchableCameraZoom.OnChanged += SyncToZoomSlider;
            // Each button steps CameraZoom by 5 from its current value, animated over 0.25 seconds
            // through SyncZoom.
            _zoomInButton.onClick.AddListener(() => SyncZoom(wellCam.CameraZoom - ZOOM_CHANGE));
            _zoomOutButton.onClick.AddListener(() => SyncZoom(wellCam.CameraZoom + ZOOM_CHANGE));

            _showContentDrawer.gameObject.SetActive(false);

            _colorWellpthToggle     .onValueChanged.AddListener(_ => OnContentUpdate?.Invoke());
            _labelWellpathColorsToggle  .onValueChanged.AddListener(_ => OnLabelsUpdate?.Invoke());
            _cuttingsPhotoToggle   .onValueChanged.AddListener(_ => OnLabelsUpdate?.Invoke());

            // Both CPI toggles ask for a content redraw; the main CPI toggle also forwards its
            // state to whatever _onCpiToggled holds at that moment.
            foreach (var toggle in new[] { _cpiToggle, _cpiCoalToggle })
            {
                toggle.onValueChanged.AddListener(_ => OnContentUpdate?.Invoke());
            }

            _cpiToggle.onValueChanged.AddListener(isOn => _onCpiToggled?.Invoke(isOn));

            // Restrictions are set on the fields before they are copied into the array below, so
            // each copied struct carries its plot type into the listener closure.
            _relativeElements.Restrictions       = new(PlotItemType.TraceElement);
            _relativeMolecules.Restrictions      = new(PlotItemType.MajorElement);
            _relativeElementRatios.Restrictions  = new(PlotItemType.RatioElement);
            _relativeMinerals.Restrictions       = new(PlotItemType.Mineral);
            _relativeGamma.Restrictions          = new(PlotItemType.Gamma);
            _relativePorPermHelPor.Restrictions  = new(PlotItemType.PorPerm, PorPermLibrary.HeliumPorosity);
            _relativePorPermSumPor.Restrictions  = new(PlotItemType.PorPerm, PorPermLibrary.SummationPorosity);
            _relativePorPermHorPerm.Restrictions = new(PlotItemType.PorPerm, PorPermLibrary.BestHorizontalPermeability);

            var relativeGraphToggles = new[]
            {
                _relativeElements,
                _relativeMolecules,
                _relativeElementRatios,
                _relativeMinerals,
                _relativeGamma,
                _relativePorPermHelPor,
                _relativePorPermSumPor,
                _relativePorPermHorPerm
            };

            // Every relative-graph toggle starts off, forwards changes to the overlay with its
            // restrictions, and starts hidden; a hidden fader sits at half alpha and takes no
            // raycasts.
            foreach (var graphToggle in relativeGraphToggles)
            {
                graphToggle.Toggle.isOn = false;
                graphToggle.Toggle.onValueChanged.AddListener(rel => _overlayUi.SetRelativeGraphs(rel, graphToggle.Restrictions));
                graphToggle.ToggleFader.HiddenAlpha = 0.5f;
                graphToggle.ToggleFader.RaycastSettings = FadeableElement.RaycastSetting.MatchVisibility;
                graphToggle.ToggleFader.HideImmediate();
            }

            _baseInited = true;
            return;

            // Local function capturing wellCam; used by the slider listener and both zoom buttons.
            void SyncZoom(float zoom)
            {
                wellCam.AnimatedZoomTime = ANIMATION_TIME;
                wellCam.CameraZoom = zoom;
            }
        }

        /// <summary>
        /// Locks the flat-on and coloring controls while data loads so no selection is made against
        /// content that is still changing.
        /// </summary>
        public void SetIsLoading(bool isLoading)
        {
            _flatOnSourceDropdown.IsInteractable = !isLoading;
            _flatOnDropdown.IsInteractable = !isLoading;
            _flatOnTopButton.interactable = !isLoading;
            _flatOnBottomButton.interactable = !isLoading;
            _wellpathColoringDropdown.SearchableDropdown.IsInteractable = !isLoading;
        }

        /// <summary>
        /// Rebuilds options and handlers for a new model and returns this for chaining; a null
        /// model hides the CPI and relative-graph drawers and the flat-on block.
        /// </summary>
        public WellpathTaskbar InitAvailableContent(UiModel uiModel)
        {
            _isRefreshingUiContent = true;

            _uiModel = uiModel;
            _sharedWelltopsToggle.gameObject.SetActive(false);
            // uiModel?.CpiModel.HasData == true is false for a null model, so the drawer is hidden
            // rather than throwing.
            _cpiValueDrawer.gameObject.SetActive(uiModel?.CpiModel.HasData == true);

            {
                _relativeGraphsDrawer.gameObject.SetActive(uiModel?.LogsModel.HasData == true);

                // The welltop, cuttings and CPI controls are only reconfigured when the model
                // offers at least one of welltop sources, cuttings photos or CPI data.
                bool hasLogContent = HasContentModel && (uiModel.WelltopSources != null ||
                                                         uiModel.LogsModel.HasCuttingsPhotos ||
                                                         uiModel.CpiModel.HasData);

                _showContentDrawer.CloseOnClickOutside = true;
                _relativeGraphsDrawer.CloseOnClickOutside = true;

                if (hasLogContent)
                {
                    bool hasWelltopSources = uiModel.WelltopSources != null;
                    _wellpathColoringDropdown.gameObject.SetActive(hasWelltopSources);
                    _colorWellpthToggle.gameObject.SetActive(hasWelltopSources);
                    _labelWellpathColorsToggle.gameObject.SetActive(hasWelltopSources);
                    if (hasWelltopSources)
                    {
                        // The coloring dropdown defaults to the first source; its handlers are
                        // cleared before subscribing so repeated refreshes do not stack them.
                        _wellpathColoringDropdown.SearchableDropdown.SetOptions(PlotSource.FormatWelltopSources(uiModel.WelltopSources), 0);
                        _wellpathColoringDropdown.SearchableDropdown.ClearEvents();
                        _wellpathColoringDropdown.SearchableDropdown.OnValueChanged += _ =>
                        {
                            OnContentUpdate?.Invoke();
                            OnLabelsUpdate?.Invoke();
                        };
                    }
                    _cuttingsPhotoToggle.gameObject.SetActive(uiModel.LogsModel.HasCuttingsPhotos);
                    _cpiContent.gameObject.SetActive(uiModel.CpiModel.HasData);
                }

                // Drops every handler bound by an earlier refresh before new ones are added
                // further down.
                _cpiFromWelltopDropdown.ClearEvents();
                _cpiToWelltopDropdown.ClearEvents();
                _sharedWelltopsToggle.onValueChanged.RemoveAllListeners();
                _onCpiToggled = null;

                foreach (var item in new[] { _cpiSwe, _cpiPhie, _cpiVsh })
                {
                    item.OnValueChanged = null;
                }

                // GetComponentsInChildren skips inactive objects, so only labels still in use are
                // returned to the pool, not ones already deactivated.
                var netGrossLabels = _payGrossItemContainer.GetComponentsInChildren<LabeledElement>();
                foreach (var netGrossLabelElement in netGrossLabels)
                {
                    NetGrossItemPool.Return(netGrossLabelElement);
                }

                // ## WELLTOP FLAT ON #################################################################################
                _depthDropdown.gameObject.SetActive(false);

                // Flat-on needs more than one wellbore and a welltop dictionary; with a single
                // well the whole block stays hidden.
                bool hasFlatOn = uiModel is { Wellbores: { Length: > 1 }, Welltops: not null };

                _flatOnContent.gameObject.SetActive(hasFlatOn);
                if (hasFlatOn)
                {
                    string[] options = PlotSource.FormatWelltopSources(uiModel.WelltopSources);

                    // Keeps the source previously shown by its text; when that text is not among
                    // the new options, Max clamps the index to 0.
                    int welltopIndex = Mathf.Max(0, options.GetIndex(_flatOnSourceDropdown.ValueText));

                    _flatOnSourceDropdown.ClearEvents();
                    _flatOnSourceDropdown.SetOptions(options, welltopIndex);
                    // Assigned with = rather than +=, so this handler replaces any earlier one.
                    _flatOnSourceDropdown.OnValueChanged = OnWelltopSourceChanged;
                    // Called with the shown index, so _selectedWelltopSource and the flat-on options
                    // follow the remembered source; no event fires because _isRefreshingUiContent
                    // is still set.
                    OnWelltopSourceChanged(welltopIndex);

                    // Falls back to the first source when the selected one is not a key in the new
                    // welltop dictionary.
                    var welltopSource = _uiModel.Welltops.ContainsKey(_selectedWelltopSource)
                                            ? _selectedWelltopSource
                                            : _uiModel.WelltopSources.FirstOrDefault();

                    UpdateFlatOnOptions(welltopSource);

                    // Adds these labels to the themed text list so SetTheme at the end of this
                    // method styles them.
                    _textElementsTmp.Add(transform.GetChild(0).GetComponent<TMP_Text>());
                    _textElementsTmp.Add(_flatOnDropdown         .transform.parent.GetChild(0).GetComponent<TMP_Text>());
                    _textElementsTmp.Add(_payGrossItemContainer.GetChild(0).GetComponent<TMP_Text>());
                }

                // An index past the last source maps to PlotSource.Empty, which
                // UpdateFlatOnOptions then reports as an error and ignores.
                void OnWelltopSourceChanged(int index)
                {
                    _selectedWelltopSource = index > _uiModel.WelltopSources.Length - 1
                                                 ? PlotSource.Empty
                                                 : _uiModel.WelltopSources[index];
                    UpdateFlatOnOptions(_selectedWelltopSource);

                    if (!_isRefreshingUiContent)
                    {
                        InvokeFlatOnChange();
                    }
                }

                // An index past the options maps to "None", the same value as the first option.
                void OnWelltopChanged(int index)
                {
                    _selectedWelltop = index > _welltopFlatOnOptions.Length - 1
                                           ? "None"
                                           : _welltopFlatOnOptions[index];

                    if (!_isRefreshingUiContent)
                    {
                        InvokeFlatOnChange();
                    }
                }

                void InvokeFlatOnChange()
                {
                    OnFlatOnChanged?.Invoke(_selectedWelltopSource, _selectedWelltop);
                }

                // Builds options as "None" plus the source's welltops; with welltops A and B this
                // gives None, A, B, and Union drops duplicates. The current text is kept if it is
                // still offered, otherwise index 0 ("None") is shown.
                void UpdateFlatOnOptions(PlotSource source)
                {
                    if (!_uiModel.Welltops.ContainsKey(source))
                    {
                        Debug.LogError($"UpdateFlatOnOptions failed: {source}");
                        return;
                    }

                    _welltopFlatOnOptions = new[] { "None" }.Union(_uiModel.Welltops[source]).ToArray();
                    bool initOutOfRange = !_welltopFlatOnOptions.Contains(_flatOnDropdown.ValueText);

                    _flatOnDropdown.ClearEvents();
                    _flatOnDropdown.SetOptions(_welltopFlatOnOptions, initOutOfRange ? 0 : _welltopFlatOnOptions.GetIndex(_flatOnDropdown.ValueText));
                    _flatOnDropdown.OnValueChanged = OnWelltopChanged;
                }

                // Listeners are removed first so repeated refreshes do not add a second alignment
                // change per click.
                _flatOnTopButton.onClick.RemoveAllListeners();
                _flatOnBottomButton.onClick.RemoveAllListeners();
                _flatOnTopButton.onClick.AddListener(()    => Set(_flatOnTopButton, Alignment.Top));
                _flatOnBottomButton.onClick.AddListener(() => Set(_flatOnBottomButton, Alignment.Bottom));

                // ## CPI #############################################################################################
                if (uiModel != null && uiModel.CpiModel.HasData)
                {
                    // The CPI fader dims to half alpha when hidden.
                    _cpiFader.HiddenAlpha = 0.5f;

                    // One empty label per CPI wellbore, filled later by UpdatePayGrossText; a
                    // wellbore name listed twice would make Dictionary.Add throw.
                    _payGrossElements.Clear();
                    foreach (string wellbore in uiModel.CpiModel.CpiWellbores)
                    {
                        var labeledElement = NetGrossItemPool.Get();
                        labeledElement.Label = wellbore;
                        labeledElement.Text.text = "";
                        _payGrossElements.Add(wellbore, labeledElement);
                    }
                    // Falls back to the first source, as the flat-on block does, when the selected
                    // one is not a key (one well: the flat-on block, which sets it, is skipped).
                    SetCpiWelltops(uiModel.Welltops?[uiModel.Welltops.ContainsKey(_selectedWelltopSource)
                                                        ? _selectedWelltopSource
                                                        : uiModel.WelltopSources.FirstOrDefault()]);

                    // The shared-welltops toggle was hidden earlier in this method; this only
                    // forwards its changes to the owner.
                    _sharedWelltopsToggle.onValueChanged.AddListener(isOn => OnCpiSharedWelltopsChanged?.Invoke(isOn));

                    // Each filter slider is shown only when the model has a non-zero range for
                    // that quantity.
                    _cpiPhie.gameObject.SetActive(uiModel.CpiModel.HasPhie);
                    _cpiPhie.SetActive(uiModel.CpiModel.HasPhie);
                    _cpiSwe.gameObject.SetActive(uiModel.CpiModel.HasSwe);
                    _cpiSwe.SetActive(uiModel.CpiModel.HasSwe);
                    _cpiVsh.gameObject.SetActive(uiModel.CpiModel.HasVsh);
                    _cpiVsh.SetActive(uiModel.CpiModel.HasVsh);
                    // _onCpiToggled was nulled above, so this is its only subscriber and the fader
                    // follows the CPI toggle.
                    _onCpiToggled += _cpiFader.SetVisible;

                    if (uiModel.CpiModel.HasPhie)
                    {
                        _cpiPhie.Slider.Init(GetPercentageRange(uiModel.CpiModel.PhieRange.Value));
                    }
                    if (uiModel.CpiModel.HasSwe)
                    {
                        _cpiSwe.Slider.Init(GetPercentageRange(uiModel.CpiModel.SweRange.Value));
                    }
                    if (uiModel.CpiModel.HasVsh)
                    {
                        _cpiVsh.Slider.Init(GetPercentageRange(uiModel.CpiModel.VshRange.Value));
                    }

                    // Only sliders active in the hierarchy get a handler; moving one switches CPI
                    // on and raises OnCpiFiltered with the current welltop range.
                    foreach (var item in new[] { _cpiSwe, _cpiPhie, _cpiVsh })
                    {
                        if (item.isActiveAndEnabled)
                        {
                            item.OnValueChanged += _ =>
                            {
                                _cpiToggle.isOn = true;
                                OnCpiFiltered?.Invoke(FromWelltop, ToWelltop);
                            };
                            item.Slider.SetHandleValueHidden(true);
                        }
                    }

                    // The copy into index is needed because the lambdas would otherwise all
                    // capture the loop variable and see its final value; button 0 selects Pay, 1
                    // Net, 2 Sand.
                    Button[] levelButtons = CpiLevelButtons.Values.ToArray();
                    for (int i = 0; i < levelButtons.Length; i++)
                    {
                        int index = i;
                        levelButtons[i].EnsureComponent<EventTrigger>()
                                       .SetTriggerEvent(EventTriggerType.PointerClick, () => SetColorLevel((CpiLevel)index));
                    }
                    // Resets the level to Pay; this only repaints and raises OnContentUpdate if
                    // another level was selected before.
                    SetColorLevel(CpiLevel.Pay);
                }

                FloatRange GetPercentageRange(FloatRange ratioRange)
                {
                    return new FloatRange(
                        Mathf.FloorToInt(ratioRange.From),
                        Mathf.CeilToInt(ratioRange.To * 100)
                    );
                }

                // Each relative-graph toggle is shown only when its plot type is available, and
                // the three porosity/permeability toggles share the single PorPerm check.
                if (uiModel is { LogsModel: { HasData: true } })
                {
                    // if given type is relevant (graph or photo), then give the content availability
                    PlotItemType[] types = uiModel.LogsModel.AvailablePlotTypes.ToArray();
                    bool HasType(PlotItemType type) => types.Contains(type);

                    bool hasPorPerm = HasType(PlotItemType.PorPerm);

                    _relativeElements.SetActive(HasType(PlotItemType.TraceElement));
                    _relativeMolecules.SetActive(HasType(PlotItemType.MajorElement));
                    _relativeMinerals.SetActive(HasType(PlotItemType.Mineral));
                    _relativeElementRatios.SetActive(HasType(PlotItemType.RatioElement));
                    _relativeGamma.SetActive(HasType(PlotItemType.Gamma));
                    _relativePorPermHelPor.SetActive(hasPorPerm);
                    _relativePorPermSumPor.SetActive(hasPorPerm);
                    _relativePorPermHorPerm.SetActive(hasPorPerm);
                }
            }

            // Applied last, after the text list and pay labels have been rebuilt.
            SetTheme(ApplicationSettings.Theme.UiStyle);

            // From here on, flat-on changes made by the user raise OnFlatOnChanged again.
            _isRefreshingUiContent = false;
            return this;
        }

        /// <summary>
        /// A wellbore with no label from the last refresh is ignored.
        /// </summary>
        public void UpdatePayGrossText(string wellbore, string text)
        {
            if (_payGrossElements.TryGetValue(wellbore, out var labeledElement))
            {
                labeledElement.Text.text = text;
            }
        }

        /// <summary>
        /// Selecting the current level does nothing; otherwise the buttons are repainted and the
        /// view asked to redraw.
        /// </summary>
        private void SetColorLevel(CpiLevel level)
        {
            if (CurrentCpiLevel.Equals(level)) { return; }
            CurrentCpiLevel = level;
            SetCpiLevelButtons(ApplicationSettings.Theme.UiStyle);
            OnContentUpdate?.Invoke();
        }

        /// <summary>
        /// A null or empty list hides both range dropdown rows and returns before touching their
        /// handlers.
        /// </summary>
        public void SetCpiWelltops(string[] welltops)
        {
            _welltops = welltops;
            bool valid = welltops.HasContent();
            _cpiFromWelltopDropdown.RectTr.parent.gameObject.SetActive(valid);
            _cpiToWelltopDropdown.RectTr.parent.gameObject.SetActive(valid);
            if (!valid) return;

            // Handlers are cleared before the options and the default To value are set, so filling
            // the dropdowns raises no OnCpiFiltered. With T1, T2, T3 the range starts as T1 to T3.
            _cpiFromWelltopDropdown.ClearEvents();
            _cpiToWelltopDropdown.ClearEvents();
            _cpiFromWelltopDropdown.SetOptions(welltops.ToList(), 0);
            _cpiToWelltopDropdown.SetOptions(welltops.ToList(), 0);
            _cpiToWelltopDropdown.SetValue(welltops.Length - 1);

            // Each handler uses the newly picked name from _welltops and the other dropdown's
            // current text, and switches CPI on.
            _cpiFromWelltopDropdown.OnValueChanged += index =>
            {
                _cpiToggle.isOn = true;
                OnCpiFiltered?.Invoke(_welltops[index], ToWelltop);
            };
            _cpiToWelltopDropdown.OnValueChanged += index =>
            {
                _cpiToggle.isOn = true;
                OnCpiFiltered?.Invoke(FromWelltop, _welltops[index]);
            };
        }

        /// <summary>
        /// Needs InitBase and InitAvailableContent done; without a model or settings nothing is
        /// applied.
        /// </summary>
        public void ApplySettings(WellViewPreferences settings)
        {
            if (!_baseInited) { return; }

            if (settings == null || _uiModel == null) { return; }
            _prefs = settings;

            // Set welltop parameters
            PlotSource source = settings.FlatOn.Source.IsValidWelltopSource()
                ? settings.FlatOn.Source
                : PlotSource.Empty;

            // A blank saved welltop means "None", the first flat-on option.
            string welltop = settings.FlatOn.Welltop.IsNullOrWhitespace() ? "None" : settings.FlatOn.Welltop;
            if (_uiModel.Welltops != null)
            {
                _flatOnSourceDropdown.SetValue(_uiModel.WelltopSources.IndexOf(source));
                _flatOnDropdown.TrySetValue(welltop, false);
                // Visuals are always refreshed, but OnFlatOnAlignmentChanged fires only when the
                // saved alignment differs from the current one.
                var alignChanged = _flatOnAlignment != settings.FlatOn.Alignment;
                SetFlatOnAlignmentVisuals(settings.FlatOn.Alignment);
                if (alignChanged)
                {
                    OnFlatOnAlignmentChanged?.Invoke(settings.FlatOn.Alignment);
                }
            }
            else { Debug.Log("WellpathTaskbar.ApplySettings: No welltops"); }

            _cpiValueDrawer.SetOpen(settings.CpiDrawerOpen, true);
            _cuttingsPhotoToggle.isOn = settings.CuttingsPhotoOn;

            LogPrefs logSettings = settings.Logs;
            // Saved relative-graph states only apply when the model has log data; the porosity and
            // permeability toggles are changed only when their saved value is non-null.
            if (_uiModel.LogsModel.HasData && logSettings != null)
            {
                // Apply relative graph scales
                if (logSettings.RelativeGraphScales != null)
                {
                    foreach (var graphScalePair in logSettings.RelativeGraphScales)
                    {
                        // Only these five plot types are read from the dictionary; other keys are
                        // ignored.
                        switch (graphScalePair.Key)
                        {
                            case PlotItemType.TraceElement:  _relativeElements.Toggle.isOn         = graphScalePair.Value; break;
                            case PlotItemType.MajorElement:  _relativeMolecules.Toggle.isOn        = graphScalePair.Value; break;
                            case PlotItemType.RatioElement:  _relativeElementRatios.Toggle.isOn    = graphScalePair.Value; break;
                            case PlotItemType.Mineral:       _relativeMinerals.Toggle.isOn         = graphScalePair.Value; break;
                            case PlotItemType.Gamma:         _relativeGamma.Toggle.isOn            = graphScalePair.Value; break;
                        }
                    }
                }
                if(logSettings.RelativePorpermHelPorScale is {} helPorOn)   _relativePorPermHelPor.Toggle.isOn = helPorOn;
                if(logSettings.RelativePorpermSumPorScale is {} sumPorOn)   _relativePorPermSumPor.Toggle.isOn = sumPorOn;
                if(logSettings.RelativePorpermHorPermScale is {} horPermOn) _relativePorPermHorPerm.Toggle.isOn = horPermOn;
            }

            var cpiSettings = settings.Cpi;
            // With no saved CPI settings, CPI content defaults to on.
            _cpiToggle.isOn = cpiSettings?.ContentOn ?? true;

            // Saved filters are restored only for a full view build with CPI data.
            if (settings.FullViewBuild && _uiModel.CpiModel.HasData && cpiSettings != null)
            {
                // Apply filters set
                //  If preferences settings exist, and have not been explicitly disabled, allow filters to be set present but inactive
                bool cpiExisted = settings.Cpi != null;
                bool unsetPhie = !cpiExisted || !cpiSettings.Phie.IsValid;
                bool unsetSwe  = !cpiExisted || !cpiSettings.Swe.IsValid;
                bool unsetVsh  = !cpiExisted || !cpiSettings.Vsh.IsValid;
                bool resetCpi  = !cpiExisted || (!cpiSettings.Phie.Use &&
                                                 !cpiSettings.Swe.Use &&
                                                 !cpiSettings.Vsh.Use) && unsetPhie && unsetSwe && unsetVsh;

                // The slider is shown when data exists and either the item is being reset or was
                // saved as in use; without data its value is left untouched.
                void SetSlider(ToggleRangeSlider slider, CpiItem model, bool hasValue, bool reset)
                {
                    slider.SetActive(hasValue && (reset || model.Use));
                    if (!hasValue) return;

                    slider.Slider.SetCurrentValue(GetRange(model.Range, reset));
                }

                // Converts a saved ratio range back to percent, flooring From and ceiling To:
                // 0.123..0.456 becomes 12..46. Any reset or an all-zero saved range yields
                // FloatRange.Zero.
                FloatRange GetRange(FloatRange frRange, bool reset)
                {
                    reset = resetCpi || reset || frRange == FloatRange.Zero;
                    return
                        !reset
                            ? new FloatRange(
                                Mathf.FloorToInt(frRange.From * 100),
                                Mathf.CeilToInt(frRange.To   * 100))
                            : FloatRange.Zero;
                }
                SetSlider(_cpiPhie, cpiSettings.Phie, _uiModel.CpiModel.HasPhie, unsetPhie);
                SetSlider(_cpiSwe,  cpiSettings.Swe,  _uiModel.CpiModel.HasSwe,  unsetSwe );
                SetSlider(_cpiVsh,  cpiSettings.Vsh,  _uiModel.CpiModel.HasVsh,  unsetVsh );

                _cpiFromWelltopDropdown.TrySetValue(cpiSettings.FromWelltop, false);
                _cpiToWelltopDropdown  .TrySetValue(cpiSettings.ToWelltop,   false);
            }

            // Both redraws are raised once, after every control has been set.
            OnLabelsUpdate?.Invoke();
            OnContentUpdate?.Invoke();
        }

        /// <summary>
        /// Writes control state into target and returns it; filters and log scales are only written
        /// for a full view build with a model.
        /// </summary>
        public WellViewPreferences GetPreferences(WellViewPreferences target, bool fullViewBuild)
        {
            // A hidden toggle yields null, which ApplySettings treats as no saved value, so a
            // toggle hidden for one well does not overwrite the stored state.
            static bool? GetActive(RelativeGraphToggle graphT)
            {
                return graphT.Toggle.gameObject.activeSelf ? graphT.Toggle.isOn : null;
            }

            // Before InitBase the target is returned unchanged.
            if (!_baseInited) { return target; }

            target.ShowContentDrawerOpen      = _showContentDrawer.IsOpen;
            target.CpiDrawerOpen              = _cpiValueDrawer.IsOpen;
            target.RelativeGraphsDrawerOpen   = _relativeGraphsDrawer.IsOpen;

            bool hasWelltop = _uiModel is { Welltops: not null };
            // Source and welltop are read from the dropdowns only when welltops exist; otherwise
            // Empty and an empty string are stored.
            target.FlatOn = new FlatOnPreferences(
                hasWelltop ? _uiModel.WelltopSources[_flatOnSourceDropdown.ValueIndex] : PlotSource.Empty,
                hasWelltop ? _flatOnDropdown.ValueText : string.Empty,
                _flatOnAlignment
            );

            target.CuttingsPhotoOn  = _cuttingsPhotoToggle.isOn;

            // Creates the CPI preferences on first save so ContentOn can always be written.
            CpiPreferences cpiSettings = target.Cpi ??= new CpiPreferences();

            cpiSettings.ContentOn = CpiOn;

            if (!fullViewBuild || !HasContentModel) // don't save filters from incomplete well build
            {
                return target;
            }

            cpiSettings.FromWelltop = FromWelltop;
            cpiSettings.ToWelltop   = ToWelltop;
            // Slider values go back from percent to ratio; Use is also true when the model has no
            // data for that quantity.
            cpiSettings.Phie        = new CpiItem(_cpiPhie.Slider.Value / 100, !_uiModel.CpiModel.HasPhie || _cpiPhie.IsOn);
            cpiSettings.Swe         = new CpiItem(_cpiSwe.Slider .Value / 100, !_uiModel.CpiModel.HasSwe  || _cpiSwe .IsOn);
            cpiSettings.Vsh         = new CpiItem(_cpiVsh.Slider .Value / 100, !_uiModel.CpiModel.HasVsh  || _cpiVsh .IsOn);

            LogPrefs logSettings = target.Logs ??= new LogPrefs();

            logSettings.RelativeGraphScales = new Dictionary<PlotItemType, bool>
            {
                { PlotItemType.TraceElement, _relativeElements.Toggle.isOn},
                { PlotItemType.RatioElement, _relativeElementRatios.Toggle.isOn},
                { PlotItemType.MajorElement, _relativeMolecules.Toggle.isOn},
                { PlotItemType.Mineral,      _relativeMinerals.Toggle.isOn},
            };

            logSettings.RelativePorpermHelPorScale = GetActive(_relativePorPermHelPor);
            logSettings.RelativePorpermSumPorScale = GetActive(_relativePorPermSumPor);
            logSettings.RelativePorpermHorPermScale = GetActive(_relativePorPermHorPerm);

            return target;
        }

        /// <summary>
        /// Applies the style to every control; it also rewrites the shared CpiColors before
        /// SetCpiLevelButtons reads them, so that order must stay.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _depthText.color = style.UiMainFontColor;
            _depthDropdown.SetTheme(style);

            _zoomInButton.StyleSelectable(style);
            _zoomOutButton.StyleSelectable(style);
            _zoomSlider.StyleSlider(style);

            foreach (var toggle in new[] { _colorWellpthToggle, _labelWellpathColorsToggle, _cuttingsPhotoToggle })
            {
                toggle.GetComponent<ToggleButtonSpriteSwap>().SetTheme(style);
            }

            foreach (var item in new[] { _cpiSwe, _cpiPhie, _cpiVsh })
            {
                item.SetTheme(style);
            }

            foreach (var label in _textElementsTmp)
            {
                if (label != null)
                {
                    label.StyleTextKeepSize();
                }
            }

            // Borders use the style's icon color at half alpha.
            foreach (var image in _borders)
            {
                image.color = style.IconColor.Alpha(0.5f);
            }

            foreach (var labeledElement in _payGrossElements.Values)
            {
                labeledElement.SetTheme(style);
            }
            foreach (var drawer in AllDrawers)
            {
                drawer.SetTheme(style);
                drawer.Content.GetComponent<Image>().color = style.UiMedium;
            }

            CpiColors[CpiLevel.Pay ] = style.UiRed;
            CpiColors[CpiLevel.Net ] = style.UiYellow;
            CpiColors[CpiLevel.Sand] = Color.clear;

            SetCpiLevelButtons(style);

            _flatOnSourceDropdown.SetTheme(style);
            _flatOnDropdown.SetTheme(style);

            // The flat-on source dropdown gets the left rounded edge and the alignment buttons'
            // container the right one, with the welltop dropdown square between them.
            _flatOnSourceDropdown.transform.GetChild(0).GetComponent<Image>().sprite = _leftEdgeCorneredSprite;
            _flatOnDropdown.transform.GetChild(0).GetComponent<Image>().sprite = null;
            _flatOnTopButton.transform.parent.GetComponent<Image>().sprite = _rightEdgeCorneredSprite;
            // Reapplies the active alignment highlight after the button styling above.
            SetFlatOnAlignmentVisuals(_flatOnAlignment);

            _cpiFromWelltopDropdown.SetTheme(style);
            _cpiToWelltopDropdown.SetTheme(style);
        }

        /// <summary>
        /// Colors the level buttons cumulatively: Pay selected colors only Pay, Net colors Pay and
        /// Net, Sand colors all three. Buttons above the current level are drawn at half alpha, and
        /// text color is the font color minus the level tint.
        /// </summary>
        private void SetCpiLevelButtons(IUiStyle style)
        {
            int curr = (int)CurrentCpiLevel;

            bool[] colored =
            {
                CurrentCpiLevel is CpiLevel.Pay or CpiLevel.Net or CpiLevel.Sand,
                CurrentCpiLevel is CpiLevel.Net or CpiLevel.Sand,
                CurrentCpiLevel is CpiLevel.Sand
            };

            foreach (var (level, btn) in CpiLevelButtons)
            {
                int at = (int)level;

                btn.StyleIconToggle(colored[at], style);

                Color color = CpiColors[level];
                btn.SetTintedSelectableColor(color.Alpha(at <= curr ? 1 : 0.5f));

                TMP_Text btnText = btn.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                btnText.color = style.UiMainFontColor - color;
            }
        }

        /// <summary>
        /// A new dictionary on each access; its Pay, Net, Sand order is what button positions are
        /// cast from.
        /// </summary>
        private Dictionary<CpiLevel, Button> CpiLevelButtons => new Dictionary<CpiLevel, Button>
        {
            { CpiLevel.Pay , _cpiPayButton  },
            { CpiLevel.Net , _cpiNetButton  },
            { CpiLevel.Sand, _cpiSandButton }
        };

        /// <summary>
        /// A name not found falls back to the first option for From and the last option for To,
        /// matching the defaults set by SetCpiWelltops.
        /// </summary>
        public void TrySetWelltopRange(string from, string to)
        {
            int fromIndex = SearchableDropdown.GetIndex(_cpiFromWelltopDropdown.OptionsString, from);
            bool fromFound = fromIndex >= 0;
            _cpiFromWelltopDropdown.SetValue(fromFound ? fromIndex : 0);

            int toIndex = SearchableDropdown.GetIndex(_cpiToWelltopDropdown.OptionsString, to);
            bool toFound = toIndex >= 0;
            _cpiToWelltopDropdown.SetValue(toFound ? toIndex : _cpiToWelltopDropdown.OptionsString.Length - 1);
        }

        /// <summary>
        /// Current flat-on alignment, starting at Top; SetFlatOnAlignmentVisuals is its only
        /// writer, and GetPreferences stores it.
        /// </summary>
        private Alignment _flatOnAlignment = Alignment.Top;
        /// <summary>
        /// Unlike ApplySettings, a click always raises OnFlatOnAlignmentChanged, even when the
        /// alignment is unchanged.
        /// </summary>
        private void Set(Button button, Alignment align)
        {
            SetFlatOnAlignmentVisuals(align, button);
            OnFlatOnAlignmentChanged?.Invoke(align);
        }

        /// <summary>
        /// Without a button, the one for the alignment is chosen, and any value other than Bottom
        /// maps to the top button; only that button is drawn as active.
        /// </summary>
        private void SetFlatOnAlignmentVisuals(Alignment align, Button button = null)
        {
            Button GetButton()
            {
                switch (align)
                {
                    case Alignment.Top: return _flatOnTopButton;
                    case Alignment.Bottom: return _flatOnBottomButton;
                    default: return _flatOnTopButton;
                }
            }
            _flatOnAlignment = align;
            button = button ?? GetButton();
            foreach (var btn in new[] { _flatOnTopButton, _flatOnBottomButton })
            {
                var active = btn == button;
                btn.SetSelectableColors(active ? SelectableStyle.Active : SelectableStyle.Normal);
            }
        }

        /// <summary>
        /// Each relative-graph toggle is shown fully only when its graph type is plotted more than
        /// once; otherwise it stays dimmed and ignores clicks.
        /// </summary>
        public void SetHasMultipleGraphs(bool element, bool elementRatio, bool molecules, bool mineral, bool gamma, bool porpermHelPor, bool porpermSumPor, bool porpermHorPerm)
        {
            _relativeElements.ToggleFader.SetVisible(element);
            _relativeElementRatios.ToggleFader.SetVisible(elementRatio);
            _relativeMolecules.ToggleFader.SetVisible(molecules);
            _relativeMinerals.ToggleFader.SetVisible(mineral);
            _relativeGamma.ToggleFader.SetVisible(gamma);
            _relativePorPermHelPor.ToggleFader.SetVisible(porpermHelPor);
            _relativePorPermSumPor.ToggleFader.SetVisible(porpermSumPor);
            _relativePorPermHorPerm.ToggleFader.SetVisible(porpermHorPerm);
        }

        /// <summary>
        /// Handlers are cleared before both flat-on dropdowns return to their first option, so the
        /// reset raises no flat-on event.
        /// </summary>
        public void Clear(bool isExiting)
        {
            _flatOnSourceDropdown.ClearEvents();
            _flatOnSourceDropdown.SetValue(0);

            _flatOnDropdown.ClearEvents();
            _flatOnDropdown.SetValue(0);
        }
    }
}
