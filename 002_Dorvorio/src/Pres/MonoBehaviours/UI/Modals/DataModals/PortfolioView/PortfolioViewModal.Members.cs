/*
 * Holds the portfolio view's scene references and view state, and drives how it opens and loads
 * its data. The view opens either on a list of assets or, through the overlay, on a saved scenario
 * whose settings are restored once its assets are in. Load starts a numbered session and sends the
 * profile-set and ownership-set requests side by side. Ownership is then fetched for all assets in
 * chunks, followed by the owners of assets that have shares, and every callback drops replies from
 * an older session. When the request flags and the assets' own loading have all cleared,
 * IsLoadingChanged lays out the hierarchy and watches each profile, and a profile change marks the
 * plot models dirty. The model builders turn each profile's yearly graphs into scaled series, and
 * the NPV builder discounts after-tax cash flow backwards year by year.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Portfolio;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Ownership;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Shared.Models.ProductionProfiles;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    /// <summary>
    /// The portfolio view's scene references, its view state, and how it is opened, loaded and
    /// wired up.
    /// </summary>
    public partial class PortfolioViewModal
    {
        #region Scene references

        [Header("Main parts")]
        [SerializeField] private PortfolioViewOverlay _overlay;
        [SerializeField] private PortfolioViewHierarchy _hierarchy;
        /// <summary>
        /// The licencee panel shares the _isLoadingOwnership flag (given in Init) and is shown only
        /// while _hasOwnershipData is true.
        /// </summary>
        [SerializeField] private OwnershipUi _licenceesUi;
        [SerializeField] private AxisPlotRenderer _mainPlotRenderer;
        /// <summary>
        /// The controller's tab index is cast straight to TabType, so the buttons' order must match
        /// the enum.
        /// </summary>
        [SerializeField] private TabsController _plotTypeTabController;
        [SerializeField] private Sprite _warningSprite;
        [SerializeField] private TMP_Text _messageText;

        [Header("Plot options")]
        [SerializeField] private RectTransform _plotControlsContainer;
        [SerializeField] private RectTransform _outerPlotContainer;
        [SerializeField] private RadioButtonGroup _stackByGroup;
        [SerializeField] private Button[] _stackByButtons;
        [SerializeField] private RadioButtonGroup _stackGroupsButtonGroup;
        [SerializeField] private RadioButtonGroup _unitRadioButtonGroup;
        [SerializeField] private TMP_Text _phaseText;
        [SerializeField] private TMP_Text _kboepdText;
        [SerializeField] private TMP_Text _rnrYearRangeText;
        /// <summary>
        /// The indicator starts hidden, with an empty tooltip bound to its rect, from Init on.
        /// </summary>
        [SerializeField] private RectTransform _cappedProfileSetsIndicator;
        [SerializeField] private Button _resetAllRiskingButton;
        [SerializeField] private FadeableElement[] _inputFaders;

        [Header("NPV")]
        [SerializeField] private RectTransform _npvControlsContainer;
        [SerializeField] private TMP_InputField _npvDiscountRateInput;
        [SerializeField] private Toggle _npvShowAllYearsToggle;
        [SerializeField] private FadeableElement _formulasFader;
        [SerializeField] private HoverHandler _formulaButtonHoverHandler;
        [SerializeField] private HoverHandler _formulaContentHoverHandler;

        [Header("Hierarchy sidebar")]
        [SerializeField] private FadeableElement _hierarchySidebarFader;
        [SerializeField] private FadeableElement[] _hideHierarchyFaders;
        [SerializeField] private Button _showHierarchySidebarButton;
        [SerializeField] private Image _showHierarchySidebarArrow;
        [SerializeField] private DragHandler _hierarchyResizeDragHandler;
        [SerializeField] private HoverHandler _hierarchyResizeHoverHandler;
        [SerializeField] private FadeableElement _hierarchyResizeHoveredGraphics;

        [Header("Ownership sidebar")]
        [SerializeField] private RectTransform _ownershipSidebarOuter;
        [SerializeField] private FadeableElement _ownershipContentFader;
        [SerializeField] private Button _showOwnershipToggle;
        [SerializeField] private RectTransform _showLicenceesButtonArrow;

        #endregion

        #region Layout constants

        /// <summary>
        /// Hierarchy sidebar width limits in UI units: up to 400 normally and 600 when the modal is
        /// stretched fullscreen, 20 when collapsed, with an 8-unit gap between the main containers.
        /// </summary>
        private const float HierarchyMaxWidthNonFullscreen = 400f;
        private const float HierarchyMaxWidthFullscreen = 600f;
        private const float HierarchyCollapsedWidth = 20f;
        private const float MainContainersSpacing = 8f;

        #endregion

        #region View state

        /// <summary>
        /// True from the moment a scenario is picked until it has been applied; hierarchy rows
        /// skip their per-item refreshes meanwhile.
        /// </summary>
        public static bool ScenarioIsLoading { get; private set; }

        /// <summary>
        /// Set only by LoadScenario, after its call to Load, because Load clears it; it stays set
        /// until the pending scenario is applied or cleared.
        /// </summary>
        private Scenario _pendingScenario;
        /// <summary>
        /// Reset to false by every Load, so restored tab, unit and stacking settings survive only
        /// for a load that LoadScenario started.
        /// </summary>
        private bool _hasScenarioApplied;
        /// <summary>
        /// Bumped by every Load; each async callback captures the value it started with and returns
        /// early when it no longer matches, so replies for replaced assets never touch the view.
        /// </summary>
        private int _sessionId;

        private TabType _currentTab = TabType.Production;
        private TabType _renderedTab = TabType.Production;
        private TabType[] _availableTabs;
        private bool _isRnrTab;
        private bool _isProductionOrRnrTab = true;

        private DataStackingType _renderedStackingType;
        private StackGroups _stackGroups;
        private HcUnit _hcUnit;

        private PortfolioViewPlotModels _plotDataGenerator;
        /// <summary>
        /// Never null once the ownership-set request has answered: a failed or null reply becomes
        /// an empty array, which LoadOwnerships passes to every asset.
        /// </summary>
        private OwnershipSet[] _availableOwnershipSets;
        /// <summary>
        /// Requested once in Init; a failed request leaves it as it was, which on a fresh modal is
        /// unset.
        /// </summary>
        private JallatorProperties _jallatorProperties;
        private IntRange _absoluteDataYearRange;

        private bool _hasPlottableData;
        private bool _hasProdData;
        private bool _hasCfData;
        private bool _hasEmissionsData;
        private bool _hasContent;
        private bool _hasError;
        private bool _hasNoDataError;
        /// <summary>
        /// The profile-set, ownership-set and ownership error flags are set from the request
        /// results in the loading code and read by RefreshModalError; the owner error flag is reset
        /// by every Load.
        /// </summary>
        private bool _hasProfileSetError;
        private bool _hasOwnershipSetsError;
        private bool _hasOwnershipsError;
        private bool _hasOwnershipOwnerError;

        /// <summary>
        /// Defaults to white until SetTheme replaces it with the theme's primary colour, and is
        /// passed to Utility.GetColor for every series built.
        /// </summary>
        private Color _summaryColor = Color.white;
        private ColorLabelPair _summaryItem = new ColorLabelPair("Summary", Color.white);
        private ColorLabelPair[] _appliedLegend;
        private bool _pauseSaveLegend;
        private bool _stopRecursive;

        private bool _licenceesVisible;
        private bool _hierarchyResizeIsGrabbed;
        private float _mouseOffsetOnGrabbedHierarchyResizeX;
        private Tween _plotAreaTween;
        private Tween _ownershipSidebarTween;
        private DelayedBool _showFormulasDelay;
        private TooltipState _cappedProfileSetsTooltip;

        /// <summary>
        /// The request flags whose union (with the assets' own loading) is the view's loading
        /// state.
        /// </summary>
        private BoolWatchable[] AllLoaders => new[]
        {
            _isLoadingProfileSets, _isLoadingOwnershipSets, _isLoadingOwnership, _isLoadingOwnershipOwners
        };

        private bool HasPendingScenario => _pendingScenario != null;

        /// <summary>
        /// Counts the deduplicated, non-null assets of the current load.
        /// </summary>
        private bool SingleAssetView => _assetData.Length == 1;

        /// <summary>
        /// True when nothing can be drawn: no plottable data, no tab, or no active profile on the
        /// current tab.
        /// </summary>
        private bool GuaranteedEmptyPlot =>
            !_hasPlottableData || !_availableTabs.HasContent() || !GetAllActiveProfilesStates(_currentTab).HasContent();

        /// <summary>
        /// The discount rate as a fraction; the input holds a percentage (8 gives 0.08). Text that
        /// is not a number gives the default rate.
        /// </summary>
        private float NPVDiscountRate
        {
            get
            {
                // A comma is read as a decimal point, so "7.5" and "7,5" both give 7.5 percent,
                // which is 0.075. The invariant culture keeps the user's locale out of it, and
                // null text stays null and fails TryParse.
                var text = _npvDiscountRateInput.text?.Replace(',', '.');
                if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var percentage))
                {
                    percentage = Economics.DefaultNpvDiscountRatePercentage;
                }

                return percentage / 100f;
            }
        }

        #endregion

        #region ModalBase

        public override string ModalHeader => "Portfolio view";

        public override Vector2 ModalSize => new Vector2(1280f, 760f);

        public override bool AllowFullscreenStretch => true;

        /// <summary>
        /// Save the view as a scenario (the overlay asks for its name), and export the shown
        /// assets' active profiles to Excel once there is plottable data.
        /// </summary>
        public override IMenuRow[] Options => new IMenuRow[]
        {
            new LabeledAction("Save scenario", LocalApplicationSettings.UiIcons.Save, _overlay.ShowSaveScenario) { IsInteractable = _hasContent },
            new LabeledAction("Export Excel", LocalApplicationSettings.UiIcons.Export, ExportExcel) { IsInteractable = _hasPlottableData && !_isLoading }
        };

        public override void Init()
        {
            // The overlay's save and load requests come back to this class through these two
            // events.
            _overlay.BaseInit();
            _overlay.OnSaveScenario += SaveCurrentScenario;
            _overlay.OnLoadScenario += LoadScenario;

            _hierarchy.InitBase();
            _licenceesUi.Init(_isLoadingOwnership);
            // Both the ownership sources and the licensee selection feed the share fraction that
            // scales every series, so either one marks the profile plot models dirty.
            _licenceesUi.OnSourcesChanged += DirtyProfilePlotModelsData;
            _licenceesUi.LicenseeSelectionInput.OnSelectionChanged += _ => DirtyProfilePlotModelsData();

            var legend = _mainPlotRenderer.PlotLegendSelection;
            legend.OnSelectionChanged += _ => DirtyLegendChanged();
            legend.OnSelectedManuallyChanged += TypeSelectionChanged;
            legend.OnLayoutRedraw += PlotSelectionSizeChanged;
            // A change of the active x scale refreshes the scale state and also marks the NPV
            // dirty, as does the start or end of a scale tween.
            _mainPlotRenderer.ActiveScaleX.OnValueChanged += () =>
            {
                ScaleXChanged();
                DirtyNPV();
            };
            _mainPlotRenderer.XScaleFromLocked.OnValueChanged += ScaleXChanged;
            _mainPlotRenderer.XScaleToLocked.OnValueChanged += ScaleXChanged;
            _mainPlotRenderer.IsTweeningScaleX.OnValueChanged += DirtyNPV;
            _mainPlotRenderer.SkippedStacks.OnChanged += s => RefreshSkippedStacksIndicator((s.oldNum, s.newNum));

            // The tab buttons are fixed in TabType order.
            _plotTypeTabController.OnTabChanged += i => SetTab((TabType)i, false);

            // The group gets its buttons before its value handler is attached and before
            // RefreshStackByCompanyInteractable runs on it.
            _stackByGroup.Init(_stackByButtons);
            _stackByGroup.OnValueChanged += _ => DirtyStacking();
            _stackGroupsButtonGroup.OnValueChanged += _ => DirtyStackingOptions();
            _unitRadioButtonGroup.OnValueChanged += _ => RefreshUnit();
            RefreshStackByCompanyInteractable();

            _resetAllRiskingButton.onClick.AddListener(ResetAllRisking);

            _npvDiscountRateInput.onValueChanged.AddListener(_ => DirtyNPV());
            _npvShowAllYearsToggle.onValueChanged.AddListener(_ => DirtyNPV());
            // Hovering the formula button and hovering the formula content each set their own
            // watchable, and both run RefreshFormulasVisible. The fader follows the output of
            // _showFormulasDelay, not the hover state itself.
            _showFormulasDelay = new DelayedBool(0.1f, 0.2f);
            _showFormulasDelay.IsOn.OnChanged += visible => _formulasFader.SetVisible(visible);
            _formulaButtonHoverHandler.IsHovered.OnChanged += hovered => _formulaButtonHovered.Value = hovered;
            _formulaContentHoverHandler.IsHovered.OnChanged += hovered => _formulaContentHovered.Value = hovered;
            _formulaButtonHovered.OnValueChanged += RefreshFormulasVisible;
            _formulaContentHovered.OnValueChanged += RefreshFormulasVisible;

            _showHierarchySidebarButton.onClick.AddListener(ToggleHierarchyExpanded);
            // The grab state follows the drag start and stop, while the resize visuals refresh on
            // both dragging and hovering.
            _hierarchyResizeDragHandler.OnDragStart += () => SetHierarchyResizeGrabbed(true);
            _hierarchyResizeDragHandler.OnDragStop += () => SetHierarchyResizeGrabbed(false);
            _hierarchyResizeDragHandler.IsDragged.OnValueChanged += RefreshHierarchyResizeVisuals;
            _hierarchyResizeHoverHandler.IsHovered.OnValueChanged += RefreshHierarchyResizeVisuals;

            _showOwnershipToggle.onClick.AddListener(ToggleOwnershipSidebarOpen);

            _cappedProfileSetsTooltip = TooltipState.PointToRectTransform(string.Empty, _cappedProfileSetsIndicator);
            _cappedProfileSetsIndicator.SetTooltip(_cappedProfileSetsTooltip);
            _cappedProfileSetsIndicator.gameObject.SetActive(false);

            // Each request flag recomputes the combined loading state when it changes; the assets'
            // own loading flags are hooked per asset in Load.
            foreach (var loader in AllLoaders)
            {
                loader.OnValueChanged += RefreshIsLoading;
            }

            // IsLoadingChanged runs the post-load setup when the combined flag drops, and a change
            // of the reference year range refreshes the plot options.
            _isLoading.OnChanged += IsLoadingChanged;
            _isPlotInitialized.OnValueChanged += DirtyRedrawPlot;
            _referenceYearRange.OnValueChanged += RefreshPlotOptions;
            _hasOwnershipData.OnChanged += hasData => _licenceesUi.SetActive(hasData);

            DataManagerFactory.GetJallatorLicenceManager().GetJallatorProperties((properties, success) =>
            {
                if (success)
                {
                    _jallatorProperties = properties;
                }
            });

            // The view is reset only after every handler is attached, and before any asset is
            // loaded.
            Clear();
            RefreshHierarchyExpanded();
        }

        public override void SetTheme(IUiStyle style)
        {
            // The summary legend item is rebuilt because it holds the colour it was made with.
            // Series built after this call get the new colour, and models built earlier keep their
            // copied colours.
            _summaryColor = style.UiActivePrimary;
            _summaryItem = new ColorLabelPair("Summary", _summaryColor);

            _overlay.SetTheme(style);
            _hierarchy.SetTheme(style);
            _licenceesUi.SetTheme(style);
            _mainPlotRenderer.SetTheme(style);
            _plotTypeTabController.SetTheme(style);
            _stackByGroup.SetTheme(style);
            _stackGroupsButtonGroup.SetTheme(style);
            _unitRadioButtonGroup.SetTheme(style);
        }

        #endregion

        #region Opening and loading

        /// <summary>
        /// Opens the view on its list of saved scenarios.
        /// </summary>
        public static void OpenByScenario()
        {
            // Open hands back the opened modal, which is cast so its overlay can show the saved
            // scenarios.
            UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<PortfolioViewModal>(m =>
                ((PortfolioViewModal)m)._overlay.ShowAndLoadScenarios());
        }

        /// <summary>
        /// Opens the view and loads the profiles and ownership of the given assets.
        /// </summary>
        public static void OpenAndLoad(MapObject[] assets)
        {
            // Load accepts a null array and null or duplicate entries, and filters them out.
            UiManager.Instance.Canvases.MainCanvas.ModalsContainer.Open<PortfolioViewModal>(m =>
                ((PortfolioViewModal)m).Load(assets));
        }

        /// <summary>
        /// Loads the scenario's assets; its view settings are kept pending and applied once the
        /// data is in (ApplyPendingScenario).
        /// </summary>
        private void LoadScenario(Scenario scenario)
        {
            _overlay.Hide();
            var settings = scenario.Settings;

            // Load must run first because it clears any pending scenario and _hasScenarioApplied;
            // setting them before the call would undo the restore.
            Load(settings.Assets);

            _pendingScenario = scenario;
            ScenarioIsLoading = true;

            // The tab, unit and stacking are restored before the plot is built, and
            // _hasScenarioApplied makes InitializePlotData and DrawAssets keep them.
            _currentTab = settings.Tab;
            _hcUnit = settings.HcUnit;
            _stackGroups = settings.StackGroups;
            _renderedStackingType = settings.StackingType;
            // The radio groups are set to the saved values so the controls match the restored
            // stacking.
            _stackGroupsButtonGroup.Value = (int)settings.StackGroups;
            _stackByGroup.Value = (int)settings.StackingType;
            _hasScenarioApplied = true;
        }

        private void ClearPendingScenario()
        {
            // ScenarioIsLoading is static, so hierarchy rows can read it without a reference to
            // the modal.
            _pendingScenario = null;
            ScenarioIsLoading = false;
        }

        /// <summary>
        /// Starts a new session: clears the view, then loads the profile sets, the ownership sets
        /// and, through them, each asset's profiles, ownership and owners.
        /// </summary>
        private void Load(MapObject[] assets)
        {
            // A fresh load drops any scenario that has not been applied yet; LoadScenario sets its
            // own again after this call returns.
            ClearPendingScenario();
            _hasScenarioApplied = false;
            Clear();

            // Captured per call; every callback below compares it with _sessionId before it
            // changes anything.
            var sessionId = ++_sessionId;
            _assetsWithMissingOwners.Clear();
            _assetsWithMissingOwnerships.Clear();
            _hasOwnershipOwnerError = false;

            // Nulls are removed and duplicates collapsed before wrapping, so picking the same
            // asset three times gives one AssetData. A null array gives none, and the load ends
            // with the "No assets selected" error.
            _assetData = (assets ?? Array.Empty<MapObject>()).Where(a => a != null).Distinct()
                .Select(a => new AssetData(a)).ToArray();
            _plotDataGenerator = new PortfolioViewPlotModels();

            SetHasAnyContent(_assetData.HasContent());
            if (!_assetData.HasContent())
            {
                SetError("No assets selected");
                return;
            }

            // Each asset's own loading and error state feeds the combined loading flag and the
            // modal error.
            foreach (var asset in _assetData)
            {
                asset.IsLoading.OnValueChanged += RefreshIsLoading;
                asset.HasError.OnValueChanged += RefreshModalError;
            }

            // Both flags go up before the requests, so the view counts as loading even if a
            // callback answers at once.
            _isLoadingProfileSets.Value = true;
            _isLoadingOwnershipSets.Value = true;

            var portfolioManager = DataManagerFactory.GetPortfolioManager();
            portfolioManager.GetAvailableProfileSets((sets, success) =>
            {
                if (sessionId != _sessionId) return;

                // A failed request still clears and refills the list, from an empty set when sets
                // is null, so the assets load with whatever came back.
                _hasProfileSetError = !success;
                _profileSets.Clear();
                _profileSets.AddRange((sets ?? Array.Empty<ProfileSet>()).Select(s => new ProfileSetState(s)));

                foreach (var asset in _assetData)
                {
                    // Each asset gets its own array of the set states and then starts loading its
                    // profiles.
                    asset.AssignProfileSets(_profileSets.ToArray());
                    asset.LoadData();
                }

                RefreshModalError();
                _isLoadingProfileSets.Value = false;
            });

            portfolioManager.GetAvailableOwnershipSets((sets, success) =>
            {
                if (sessionId != _sessionId) return;

                _hasOwnershipSetsError = !success;
                _availableOwnershipSets = sets ?? Array.Empty<OwnershipSet>();
                foreach (var asset in _assetData)
                {
                    asset.AssignOwnershipSets(_availableOwnershipSets);
                }

                RefreshModalError();
                // The ownership flag goes up before the ownership-set flag goes down. The combined
                // loading flag therefore stays true through the hand-over and does not briefly
                // drop and run the post-load setup.
                _isLoadingOwnership.Value = true;
                _isLoadingOwnershipSets.Value = false;
                LoadOwnerships(sessionId);
            });
        }

        /// <summary>
        /// Fetches the ownership of every asset in chunks, assigns the shares, then asks for the
        /// parent owners of the assets that got shares.
        /// </summary>
        private async void LoadOwnerships(int sessionId)
        {
            // References and results are keyed by content id. Each chunk's callback-style web call
            // is wrapped in a TaskCompletionSource, so all chunks are in flight together and
            // awaited at once.
            var refs = _assetData.Select(a => ToContentIdentifier(a.Asset)).ToArray();
            var results = new Dictionary<Guid, AssetOwnership[]>();

            var chunkTasks = new List<Task<Dictionary<ContentIdentifier, AssetOwnership[]>>>();
            // The assets are split into chunks of _maxChunkSize: with 250 assets and a size of 100
            // there are three requests, of 100, 100 and 50.
            for (var i = 0; i < refs.Length; i += _maxChunkSize)
            {
                var chunk = refs.Skip(i).Take(_maxChunkSize).ToArray();
                var tcs = new TaskCompletionSource<Dictionary<ContentIdentifier, AssetOwnership[]>>();
                chunkTasks.Add(tcs.Task);
                SessionManager.Instance.WebClient.GetOwnershipsForMultipleAssets(chunk, (success, map) =>
                    tcs.TrySetResult(success && map != null ? map : new Dictionary<ContentIdentifier, AssetOwnership[]>()));
            }

            foreach (var map in await Task.WhenAll(chunkTasks))
            {
                foreach (var pair in map)
                {
                    // TryAdd keeps the first answer when the same content id comes back in more
                    // than one chunk.
                    results.TryAdd(pair.Key.ContentId, pair.Value);
                }
            }

            // The stale check comes after the wait, because the whole fetch may outlast a newer
            // Load.
            if (sessionId != _sessionId) return;

            _assetsWithMissingOwnerships.Clear();
            foreach (var asset in _assetData)
            {
                // An asset with no entry, or with a null entry, gets no shares and is recorded by
                // name as missing; any missing asset sets the ownerships error.
                if (results.TryGetValue(asset.Asset.ContentId, out var ownerships) && ownerships != null)
                {
                    asset.AssignOwnership(ownerships, _availableOwnershipSets);
                }
                else
                {
                    _assetsWithMissingOwnerships.Add(asset.Asset.NameRef);
                }
            }

            _hasOwnershipsError = _assetsWithMissingOwnerships.Count > 0;
            // True when at least one asset got share data, which also shows the licencee panel.
            _hasOwnershipData.Value = _assetData.HasAny(a => a.HasShareData);
            RefreshModalError();

            var withShares = _assetData.Where(a => a.HasShareData).Select(a => ToContentIdentifier(a.Asset)).ToArray();
            // Owners are requested only for assets that have shares; with none, the owner loading
            // flag is never raised.
            if (withShares.HasContent())
            {
                _isLoadingOwnershipOwners.Value = true;
                var owners = await GetOwnersForMultipleAssetsAsync(withShares);
                OnOwnersLoaded(sessionId, owners);
            }

            // Only the current session may clear the ownership flag, so an older fetch that
            // finishes late does not end a newer session's loading state.
            if (sessionId == _sessionId)
            {
                _isLoadingOwnership.Value = false;
            }
        }

        private static ContentIdentifier ToContentIdentifier(MapObject asset) =>
            new ContentIdentifier("", asset.NameRef, asset.ContentType, asset.DataType, asset.ContentId);

        /// <summary>
        /// When every request is in, the hierarchy is laid out and the profiles are watched
        /// before the plot data is built.
        /// </summary>
        private void IsLoadingChanged(bool isLoading)
        {
            // The setup runs on every drop of the combined flag while there are assets; with no
            // assets, only the loading visuals change.
            if (!isLoading && _assetData.HasContent())
            {
                RefreshAbsoluteYearRange();
                _hierarchy.InitLayout(_assetData, _profileSets.ToArray(), _isLoading);

                // includeInvalid brings in every profile, so toggling or re-risking any of them
                // marks the plot models dirty. A risking change also refreshes whether the
                // reset-all-risking button is offered.
                foreach (var profile in GetAllProfilesStates(includeInvalid: true))
                {
                    profile.IsActive.OnValueChanged += DirtyProfilePlotModelsData;
                    profile.RiskingPercentage.OnValueChanged += () =>
                    {
                        RefreshCanResetAllRisking();
                        DirtyProfilePlotModelsData();
                    };
                }

                RefreshCanResetAllRisking();
            }

            SetIsLoadingVisuals(isLoading);
        }

        #endregion

        #region Plot models

        /// <summary>
        /// Builds one model per profile that has data for the tab; profiles whose model comes
        /// back null are left out.
        /// </summary>
        private void CreateAndSetPlotModel(TabType tab, AssetData assetData, ProfileState[] profiles,
            Func<ProfileState, AxisGraphModel> generate)
        {
            // The tab's entry is replaced as a whole, so profiles left out of this build leave no
            // stale model behind.
            var models = new Dictionary<ProfileState, AxisGraphModel>();
            foreach (var profile in profiles)
            {
                if (profile.GetHasError(tab)) continue;

                var model = generate(profile);
                if (model != null)
                {
                    models[profile] = model;
                }
            }

            assetData.ProfilePlotModels[tab] = models;
        }

        /// <summary>Production in the chosen unit.</summary>
        private AxisGraphModel GeneratePlotModelBbd(ProfileState profile, float sharesFraction) =>
            GeneratePlotModel(TabType.Production, profile, sharesFraction, GetUnitConversionRate);

        /// <summary>Cash flow series; NPV is added afterwards by TryRefreshNPV.</summary>
        private AxisGraphModel GeneratePlotModelCf(ProfileState profile, float sharesFraction) =>
            GeneratePlotModel(TabType.Economics, profile, sharesFraction, _ => 1f);

        private AxisGraphModel GeneratePlotModelEmissions(ProfileState profile, float sharesFraction) =>
            GeneratePlotModel(TabType.Emissions, profile, sharesFraction, _ => 1f);

        /// <summary>
        /// One series per graph type of the profile, each yearly value scaled by the unit rate,
        /// the profile's risking (percent) and the selected companies' share of the asset.
        /// </summary>
        private AxisGraphModel GeneratePlotModel(TabType tab, ProfileState profile, float sharesFraction,
            Func<string, float> getRate)
        {
            // A profile with no graphs for the tab gives a null model, which CreateAndSetPlotModel
            // leaves out.
            var graphs = GetGraphsByTabType(tab, profile.Profile);
            if (!graphs.HasContent()) return null;

            // Example: a unit rate of 1, risking of 80 (0.8) and a share fraction of 0.25 give a
            // factor of 0.2, so a yearly value of 500 is plotted as 100.
            var risking = profile.RiskingPercentage.Value / 100f;
            var series = new List<AxisGraphModel.SeriesModel>();
            foreach (var graph in graphs)
            {
                var factor = getRate(graph.Type) * risking * sharesFraction;
                // There is one point per entry of YearValues. When Values is shorter, the extra
                // years get NaN and are marked invalid rather than dropped, so the series keeps
                // the full year axis.
                var points = new AxisGraphModel.Point[graph.YearValues.Length];
                for (var i = 0; i < points.Length; i++)
                {
                    var value = i < graph.Values.Length ? graph.Values[i] : float.NaN;
                    points[i] = new AxisGraphModel.Point(new Vector2(graph.YearValues[i], value * factor))
                    {
                        IsValid = value.IsValidValue()
                    };
                }

                series.Add(new AxisGraphModel.SeriesModel(graph.Type, Utility.GetColor(tab, graph.Type, _summaryColor), points)
                {
                    PlotType = GetPlotRenderType(graph.Type),
                    OverridePlotDirection = GetPlotDirection(graph.Type)
                });
            }

            return new AxisGraphModel(AxisGraphModel.AxisType.Radial, series.ToArray()) { Name = profile.Profile.Name };
        }

        /// <summary>
        /// The series names of the current tab; on the reserves tab these are the resource class
        /// groups of the active profiles.
        /// </summary>
        private string[] GetCurrentPlotTypes()
        {
            if (_currentTab != TabType.ReservesAndResources)
            {
                return GetPlotTypes(_currentTab);
            }

            // Distinct keeps one entry per resource class group, so two active profiles in the
            // same group share one series name.
            return GetAllActiveProfilesStates(_currentTab)
                .Select(p => Utility.GetResourceClassGroup(p.Profile.ResourceClass))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// The "NPV a.t." series of a cash flow model: the after-tax cash flow from each year to
        /// toYear discounted to that year. With firstYearOnly only fromYear gets a point. Null
        /// when the model has no cash flow in the range.
        /// </summary>
        private AxisGraphModel.SeriesModel GenerateAssetNpvSeriesData(KeyValuePair<ProfileState, AxisGraphModel> model,
            int fromYear, int toYear, float discountRate, bool firstYearOnly)
        {
            // Only the after-tax cash flow series is used; a model without one, or with no points
            // in it, gives no NPV series.
            var cashFlow = model.Value?.Graphs?.FirstOrDefault(s => s.Name == Economics.CashFlowAT);
            if (cashFlow == null || !cashFlow.Points.HasContent()) return null;

            // Valid points are bucketed by their rounded year within the range, and points that
            // round to the same year are summed.
            var valuesByYear = new Dictionary<int, float>();
            foreach (var point in cashFlow.Points)
            {
                if (!point.IsValid) continue;
                var year = Mathf.RoundToInt(point.Position.x);
                if (year < fromYear || year > toYear) continue;
                valuesByYear[year] = valuesByYear.GetValueOrDefault(year) + point.Position.y;
            }

            if (valuesByYear.Count == 0) return null;

            var points = new List<AxisGraphModel.Point>();
            var npv = 0f;
            // Discounted backwards from the last year, as in Economics.CalculateNPV, so each year's
            // NPV covers the flows from that year on.
            for (var year = toYear; year >= fromYear; year--)
            {
                // Each step adds the year's flow and then discounts by one period, so a year's own
                // flow is discounted too, and a year without flow adds zero. Example at 10%: flows
                // of 100 in 2020 and 110 in 2021 give 110/1.1 = 100 for 2021, then (100+100)/1.1 ≈
                // 181.8 for 2020.
                npv = (npv + valuesByYear.GetValueOrDefault(year)) / (1 + discountRate);
                if (!firstYearOnly || year == fromYear)
                {
                    points.Add(new AxisGraphModel.Point(new Vector2(year, npv)));
                }
            }

            // The points were added from the last year down, so reversing them puts them in
            // ascending year order.
            points.Reverse();
            return new AxisGraphModel.SeriesModel(Economics.NPV, Utility.GetColor(TabType.Economics, Economics.NPV, _summaryColor), points.ToArray())
            {
                PlotType = GetPlotRenderType(Economics.NPV),
                OverridePlotDirection = GetPlotDirection(Economics.NPV)
            };
        }

        #endregion
    }
}
