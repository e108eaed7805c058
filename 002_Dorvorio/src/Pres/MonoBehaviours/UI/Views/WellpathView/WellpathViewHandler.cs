/*
 * Shows a set of wellbores side by side in the well view, with one WellpathViewer and one pooled
 * badge per wellbore, and drives the screen overlay and the wellbore taskbar from their combined
 * state. SetWellbores is the entry point: it clears the old set, closes the main panels, wires
 * camera and taskbar callbacks once, adds each wellbore and queues the requested preferences as a
 * pending build. IsLoading combines the viewers' own loading flags with waiting for the log data
 * the build depends on. When IsLoading drops to false, LoadingChanged schedules the pending build
 * for the next frame. Flat-on state (source, welltop, alignment) is shared by all viewers, and
 * only welltops common to every viewer can be chosen. Clear and OnExit return pooled labels,
 * dispose viewers, drop data watchers and unsubscribe from camera changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.CustomFilterPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.FiltersPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Inspector;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.LayerPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.NewsFeedPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.BelnezaPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Startup;
using JetBrains.Annotations;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    /// <summary>
    /// Attached to a GameObject so Unity serializes the prefab fields and calls LateUpdate; Init
    /// must run before the other public members, since they dereference the overlay and pools that
    /// Init's callback creates.
    /// </summary>
    public class WellpathViewHandler : MonoBehaviour
    {
        /// <summary>
        /// Assigned from the main canvas inside Init's callback; PopupParent, SetTheme, AddWellbore
        /// and most refresh methods dereference it, so they need that callback to have run.
        /// </summary>
        private ScreenOverlay _screenOverlay;

        /// <summary>
        /// Kept in the order viewers were added; that order sets the left-to-right placement in
        /// UpdateRatioPositions and the index reported through HoveredWellIndex.
        /// </summary>
        private readonly List<WellpathViewer> _activeViewers = new();

        /// <summary>
        /// Holds the index in _activeViewers of the first hovered viewer, or -1 when none is
        /// hovered; it is recomputed whenever any viewer's IsHovered changes.
        /// </summary>
        public readonly IntWatchable HoveredWellIndex = new(-1);
        /// <summary>
        /// Maps each viewer to the pooled badge it received in AddWellbore; RemoveWellbore and
        /// Clear use this map to return the badge to _wellLabelPool.
        /// </summary>
        public readonly Dictionary<WellpathViewer, WellViewLabel> ActiveWellViewLabels = new();

        /// <summary>
        /// SetWellbores captures this with ??=, so repeated SetWellbores calls keep only the layout
        /// from before the view was first entered; OnExit rebuilds that layout and sets the field
        /// back to null.
        /// </summary>
        private UiLayoutSettings _exitLayoutBuild;


        /// <summary>
        /// True while at least one data-load watcher in _pendingLoadWatchers has not loaded
        /// everything; it feeds IsLoading through RefreshIsLoading.
        /// </summary>
        public readonly BoolWatchable IsWaitingForLogs = new();
        public readonly BoolWatchable IsLoading = new();

        private int _maxLabelsLimit = 50;

        /// <summary>
        /// The welltop source that flat-on levels all viewers on; TryAssignFlatOnSource stores a
        /// source only when it is valid and shared by every active viewer.
        /// </summary>
        private PlotSource _flatOnSource;

        /// <summary>
        /// Name of the welltop the viewers are flattened on; the string "None" is the off state
        /// that ResetFlatOn sets and UsingFlatOn checks.
        /// </summary>
        private string _flatOnWelltop;

        private RectTransform _labelsContainer;

        private RectTransform _pointerLabelsContainer;

        private Func<WellpathLabel> _labelConstructor;

        /// <summary>
        /// Created in Init and handed to WellpathViewer.SetReferences, so every viewer takes its
        /// path labels from this one pool and ClearLabels can return them all.
        /// </summary>
        private Pool<WellpathLabel> _labelPool;

        /// <summary>
        /// Reused by GetWelltopData, which clears and refills it; the taskbar model receives this
        /// same dictionary instance, not a copy.
        /// </summary>
        private readonly Dictionary<PlotSource, string[]> _sharedWelltopsCache = new();

        private Alignment _flatOnAlignment = Alignment.Top;

        [HeaderAttribute("Prefabs")] [SerializeField]
        private WellViewLabel _wellLabelPrefab;

        [SerializeField] private RectTransform _cpiFormationFilterPrefab;
        /// <summary>
        /// Prefab that CreateLabel instantiates, both for pooled path labels and for pointer
        /// labels.
        /// </summary>
        [SerializeField] private WellpathLabel _pathLabel; 
        
        /// <summary>
        /// Supplies one badge per active wellbore; the get callback activates a badge, and the
        /// return callback deactivates and clears it.
        /// </summary>
        private Pool<WellViewLabel> _wellLabelPool;

        /// <summary>
        /// Invoked by SetFlatOn when it resets the camera, with the first viewer's
        /// DepthOffsetWorld, or 0 when there is no first viewer.
        /// </summary>
        public Action<float> OnDepthOffsetChanged;
        private bool _isInitialized = false;
        /// <summary>
        /// Guards the one-time wiring of taskbar callbacks in SetWellbores; OnTryAddWellbore is
        /// added with +=, so wiring it a second time would run TryAddWellbore twice per request.
        /// </summary>
        private bool _actionsSubscribed;
        private bool _succeededLabelLimit = false;
        /// <summary>
        /// Tracks the CameraManager.OnCameraChanged subscription: SetWellbores adds it once and
        /// Clear removes it, so repeated entries never stack handlers.
        /// </summary>
        private bool _cameraSubscribed;

        private WellpathNavigationHandler Navigation => CameraManager.Instance.WellpathCamera;

        private ViewTaskbars ViewTaskbar =>
            UiManager.Instance.Canvases.MainCanvas.MainTaskbar.ViewTaskbars;

        private WellpathTaskbar WellboreTaskbar =>
            UiManager.Instance.Canvases.MainCanvas.MainTaskbar.ViewTaskbars.Wellbore;

        private ImagePreviewPopup ImagePreviewPopup =>
            UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<ImagePreviewPopup>(PopupParent);

        private readonly List<string> _cache = new();
        private readonly List<PlotSource> _plotSourceCache = new();
        public RectTransform PopupParent => _screenOverlay.PopupContainer;

        /// <summary>
        /// Builds a new array in viewer order on every read; AddWellbore, RemoveWellbore and
        /// SetWellbores use it for membership and equality checks.
        /// </summary>
        public Wellbore[] ActiveWellbores => _activeViewers?.Select(w => w.Wellbore).ToArray();
        private WellViewPreferences _pendingBuild;
        private bool HasPendingBuild => _pendingBuild != null;
        private bool IsEmpty => _activeViewers.Count == 0;

        /// <summary>
        /// Comma-separated wellbore names, used in the GetRange log message; two wells named A-1
        /// and B-2 give "A-1, B-2".
        /// </summary>
        private string _wellboreNames => string.Join(", ", ActiveWellbores.Select(w => w.Name));

        /// <summary>
        /// The overlap of all viewers' UTM depth ranges: the largest From and the smallest To.
        /// Ranges 100..900 and 300..1200 give 300..900. Max and Min throw on an empty sequence, so
        /// this needs at least one viewer.
        /// </summary>
        public FloatRange UtmDepthRange =>
            new FloatRange(_activeViewers.Select(w => w.UtmDepthRange.From).Max(),
                _activeViewers.Select(w => w.UtmDepthRange.To).Min());

        /// <summary>
        /// Two points on the z axis at the overlap's From and To, for example (0,0,300) and
        /// (0,0,900); when the overlap equals FloatRange.Zero, a single origin point is returned.
        /// </summary>
        public Vector3[] UtmDepthRangePoints =>
            UtmDepthRange != FloatRange.Zero
                ? new[]
                {
                    Vector3.forward * UtmDepthRange.From, Vector3.forward * UtmDepthRange.To
                }
                : new[] { Vector3.zero };

        /// <summary>
        /// Union of the viewers' world Y ranges, written by RefreshWorldDepthRange; it keeps its
        /// last value while there are no viewers.
        /// </summary>
        public FloatRange DepthRangeWorldY { get; private set; }
        /// <summary>
        /// All returns true on an empty list, so this is true with no viewers and false only when a
        /// list entry is null.
        /// </summary>
        private bool HasContent => _activeViewers?.All(w => w != null) ?? false;
        /// <summary>
        /// Requires every viewer to have welltop sources; like HasContent, it is true when the list
        /// is empty.
        /// </summary>
        private bool HasWelltops => _activeViewers.All(w => w.HasWelltopSources);

        private bool HasCpi => _activeViewers?.HasAny(w => w.HasCpi) ?? false;

        private bool HasPlottableLogs => _activeViewers?.HasAny(w => w.HasPlottableData) ?? false;
        private bool HasCuttingsPhotos => _activeViewers?.HasAny(w => w.HasCuttingsPhotoStrip) ?? false;

        /// <summary>
        /// True only when a welltop other than "None" is chosen and it is still among the welltops
        /// all viewers share for _flatOnSource. Passing false keeps an invalid source from logging;
        /// such a source yields an empty array, so this becomes false.
        /// </summary>
        public bool UsingFlatOn =>
            _flatOnWelltop != "None"
            && GetWelltops(_flatOnSource, false).Contains(_flatOnWelltop);

        /// <summary>
        /// Per-well pointer depth is shown only while flat-on is in use and the overlay's graph
        /// tooltip is not active.
        /// </summary>
        public bool ShowIndividualPointerDepth => UsingFlatOn && !_screenOverlay.GraphTooltipActive;

        /// <summary>
        /// Stays false until Init has returned; after that it needs the wellpath camera to be
        /// active and HasContent to be true. It gates RefreshWorldOffset, LateUpdate and the clear
        /// on a view-type change.
        /// </summary>
        private bool IsActive
        {
            get
            {
                if (!_isInitialized) return false;
                return Navigation.CameraActive && HasContent;
            }
        }

        /// <summary>
        /// <see cref="IsLoading"/> is true while waiting for logs (<see cref="IsWaitingForLogs"/>)
        /// or while any <see cref="WellpathViewer"/> belonging to this handler is still loading.
        /// </summary>
        private void RefreshIsLoading()
        {
            // IsWaitingForLogs and each viewer's IsLoading call this method on change, and
            // IsLoading's change event drives LoadingChanged, so a load finishing anywhere reaches
            // the pending-build logic.
            IsLoading.Value = IsWaitingForLogs || _activeViewers.HasAny(w => w.IsLoading);
        }

        /// <summary>
        /// Default constructor for _labelPool; pooled path labels always live in _labelsContainer,
        /// which ClearLabels walks to return them.
        /// </summary>
        private WellpathLabel CreateLabel() => CreateLabel(_labelsContainer);

        /// <summary>
        /// Each created label is themed and registered as an image-preview trigger, and the pool's
        /// return callback removes that trigger again. Pointer labels use this overload with the
        /// pointer container and do not come from the pool.
        /// </summary>
        private WellpathLabel CreateLabel(RectTransform container)
        {
            var label = Instantiate(_pathLabel, container);
            label.SetTheme(ApplicationSettings.Theme.UiStyle);
            ImagePreviewPopup.AddTrigger(label.EventTrigger);
            return label;
        }

        /// <summary>
        /// Returns this for chaining. All setup that needs the main canvas (pools, overlay
        /// reference, event subscriptions) sits in the callback given to
        /// SceneInitBase.CallOnInitialized.
        /// </summary>
        public WellpathViewHandler Init()
        {
            SceneInitBase.CallOnInitialized(() =>
            {
                QemscanResources.LoadResources();
                StratigraphyExtensions.LoadColors();
                StratigraphyExtensions.LoadAbbverations();
                // A badge is parented to the overlay's label container and wired to the overlay's
                // plot popups and plot lookups only when it is first created; reuse just toggles
                // its GameObject and clears its content.
                _wellLabelPool = new Pool<WellViewLabel>(() =>
                    {
                        var badge = Instantiate(_wellLabelPrefab, _screenOverlay.LabelContainer);
                        return badge.InitOptionsPopup(
                            _screenOverlay.PlotDataSourcePopup,
                            _screenOverlay.CuttingsPlotSourcePopup,
                            _screenOverlay.PlotSourcePopup,
                            _screenOverlay.GetOtherWellsPlots,
                            _screenOverlay.GetAllCurrentScatterPlots,
                            _screenOverlay.GetAllCurrentPiePlots
                        );
                    },
                    l => { l.gameObject.SetActive(true); },
                    l =>
                    {
                        l.gameObject.SetActive(false);
                        l.Clear();
                    });

                _labelPool = new Pool<WellpathLabel>(CreateLabel,
                    l =>
                    {
                        // A pooled label whose GameObject was destroyed compares equal to null
                        // under Unity's overloaded equality; it is handed out as it is, and the
                        // caller (WellpathViewer.UpdateLabel) asks the pool again for a live one.
                        if (l == null) // pooled labels may have been destroyed
                            return;

                        // Starting at zero X scale and tweening to 1 over 0.2 seconds makes each
                        // label grow in sideways when it is handed out; the return callback sets
                        // the scale back to 0 for the next use.
                        l.RectTr.localScale = new Vector3(0, 1, 1);
                        l.RectTr.DOScaleX(1, 0.2f);
                        l.gameObject.SetActive(true);
                    },
                    l =>
                    {
                        l.gameObject.SetActive(false);
                        l.Clear();
                        l.RectTr.localScale = new Vector3(0, 1, 1);
                        // Undoes the AddTrigger from CreateLabel, so returned labels no longer
                        // open the image preview.
                        ImagePreviewPopup.RemoveTrigger(l.EventTrigger, true);
                    });

                // A change to IsWaitingForLogs recomputes IsLoading, and a change to IsLoading
                // runs LoadingChanged, which applies a pending build once loading ends.
                IsWaitingForLogs.OnValueChanged += RefreshIsLoading;
                IsLoading.OnChanged += LoadingChanged;

                _screenOverlay = UiManager.Instance.Canvases.MainCanvas.WellViewScreenOverlay;

                // Expanding or collapsing the side panel changes the well area bounds, so viewer
                // positions are recomputed.
                _screenOverlay.SidePanelIsExpanded.OnValueChanged += UpdateRatioPositions;
                // The overlay's exit button goes through the view taskbar, to which SetWellbores
                // hands OnExit as the exit callback.
                _screenOverlay.OnExitClicked += ViewTaskbar.Exit;

                WellboreTaskbar.InitBase(_screenOverlay);

                _labelsContainer = _screenOverlay.WellpathLabelsContainer;
                _pointerLabelsContainer = _screenOverlay.WellpathPointerLabelsContainer;
                // Static references shared by all viewers: the path-label pool, and a factory that
                // creates unpooled pointer labels in the pointer container.
                WellpathViewer.SetReferences(
                    _labelPool,
                    () => CreateLabel(_pointerLabelsContainer)
                );

                // ATM we don't have a way of knowing the other parts of this system have been cleared, so we use this to clear it so it does not render whiteboard
                
                CameraManager.Instance.CurrentViewType.OnChanged += view =>
                {
                    // Entering the wellbore view keeps the current state; switching to any other
                    // view while the handler is not active clears everything as an exit.
                    if (view == ViewType.Wellbore)
                        return;
                    if (!IsActive)
                        Clear(true);
                };
                _screenOverlay.OnSizeChanged += RefreshWorldOffset;
            });

            // Set right after the callback is registered, not inside it; IsActive combines this
            // flag with the camera and viewer checks.
            _isInitialized = true;
            return this;
        }

        public void SetTheme(IUiStyle style)
        {
            WellboreTaskbar.SetTheme(style);
            _screenOverlay.SetTheme(style);
            // Every child of the labels container must carry a WellpathLabel, because
            // GetComponent's result is used directly; inactive pooled labels are themed as well.
            foreach (Transform t in _labelsContainer)
                t.GetComponent<WellpathLabel>().SetTheme(style);
            _activeViewers?.ForEach(w => w?.SetTheme(style));
        }

        /// <summary>
        /// Restores the previous camera, clears with exiting semantics, then rebuilds the layout
        /// captured when the view was entered; if no layout was captured, the UI layout is left as
        /// it is.
        /// </summary>
        public void OnExit()
        {
            CameraManager.Instance.ActivateCamera(CameraManager.Instance.PreviousCamera);
            _screenOverlay.OnExitView();
            Clear(true);

            if (_exitLayoutBuild != null)
            {
                UiManager.Instance.BuildLayout(_exitLayoutBuild);
                _exitLayoutBuild = null;
            }
        }

        /// <summary>
        /// A wellbore that is already shown is ignored. With addingSingle, the full collection
        /// refresh runs at once. SetWellbores passes false and runs those refreshes itself after
        /// its loop, so here only flat-on is re-validated, and only when nothing is loading.
        /// </summary>
        public void AddWellbore(Wellbore well, bool addingSingle = true)
        {
            if (ActiveWellbores.Contains(well))
                return;

            // Marks the wellbore as shown in this view; RemoveWellbore sets it back to false.
            well.IsInInspectView.Value = true;

            var label = _wellLabelPool.Get();
            var viewer = new WellpathViewer(well, label);
            ActiveWellViewLabels.Add(viewer, label);
            // Viewer events feed the shared state: hovering updates HoveredWellIndex, loading
            // updates IsLoading, and plot-source changes try to apply a pending build.
            viewer.IsHovered.OnValueChanged += RefreshHoveredWellIndex;
            viewer.IsLoading.OnValueChanged += RefreshIsLoading;
            viewer.OnPlotSourcesChanged += TryDirtyApplySettings;
            
            _activeViewers.Add(viewer);

            // The badge's add-plot request is routed to the overlay by plot type; any type other
            // than bar, scatter or pie throws ArgumentOutOfRangeException.
            label.OnAddPlot += (type, source) =>
            {
                switch (type)
                {
                    case PlotType.Bar:
                        _screenOverlay.AddBarPlots(viewer, source);
                        break;
                    case PlotType.Scatter:
                        _screenOverlay.AddScatterPlot(viewer, source);
                        break;
                    case PlotType.Pie:
                        _screenOverlay.AddPieChart(viewer, source);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            };
            // Removal from the badge goes through the navigation handler rather than straight to
            // RemoveWellbore.
            label.OnRemove = () => TryRemoveWellbore(viewer.Wellbore);
            _screenOverlay.AddWell(viewer);
            
            if (addingSingle)
                WellboreCollectionChanged();
            else
            {
                if(!IsLoading)
                    RefreshAndEnsureFlatOn();
            }
        }

        /// <summary>
        /// Unknown wellbores are ignored. The viewer leaves the list before the rest of the
        /// cleanup, because the flat-on check below must see the reduced count: dropping from two
        /// wells to one turns flat-on off.
        /// </summary>
        public void RemoveWellbore(Wellbore well)
        {
            if (!ActiveWellbores.Contains(well))
                return;

            well.IsInInspectView.Value = false;
            
            // The Contains check above guarantees a match, so First does not throw here.
            var viewer = _activeViewers.First(w => w.Wellbore.Equals(well)); 
            _activeViewers.Remove(viewer);
            var label = ActiveWellViewLabels[viewer];
            _wellLabelPool.Return(label);
            ActiveWellViewLabels.Remove(viewer);
            viewer.Dispose();

            _screenOverlay.RemoveWell(viewer);
            
            // Must be updated *after* removing viewers
            if (ActiveWellbores.Length == 1)
                ResetFlatOn();

            WellboreCollectionChanged();
        }

        /// <summary>
        /// Ranges, loading state, world offset and positions are refreshed first. Taskbar and label
        /// content is rebuilt only when nothing is loading; otherwise LoadingChanged does it when
        /// loading ends. The depth range is recomputed once more after that content refresh.
        /// </summary>
        private void WellboreCollectionChanged()
        {
            RefreshWorldDepthRange();
            RefreshIsLoading();
            RefreshWorldOffset();
            UpdateRatioPositions();
            
            if (!IsLoading)
            {
                RefreshUiContent();
                RefreshWorldDepthRange();   
            }
        }

        /// <summary>
        /// Runs on every IsLoading change. When loading ends, a pending build is scheduled for the
        /// next frame; without one, flat-on is re-validated for the current wells and the UI
        /// content refresh is deferred to the next frame. Offset and positions are refreshed in
        /// both states.
        /// </summary>
        private void LoadingChanged(bool isLoading)
        {
            WellboreTaskbar.SetIsLoading(isLoading);
            ViewTaskbar.SetIsLoading(isLoading);
            WellboreTaskbar.SetIsLoading(isLoading);
            
            if (!isLoading)
            {
                if (HasPendingBuild)
                {
                    TryDirtyApplySettings();
                }
                else
                {
                    RefreshAndEnsureFlatOn();
                    DirtyUiContent();
                }
            }
            
            RefreshWorldOffset();
            UpdateRatioPositions();
        }

        /// <summary>
        /// Reports the first hovered viewer: with three viewers and only the second hovered the
        /// index is 1, and with none hovered it is -1.
        /// </summary>
        private void RefreshHoveredWellIndex()
        {
            int GetIndex()
            {
                for (int i = 0; i < _activeViewers.Count; i++)
                {
                    if (_activeViewers[i].IsHovered)
                        return i;
                }

                return -1;
            }

            HoveredWellIndex.Value = GetIndex();
        }

        private void UpdateRatioPositions()
        {
            // Setup
            int count = _activeViewers.Count;

            // Could remove this work by caching wellbore UI section positions & setting layout values on layout change 
            // But this is more flexible
            RectBounds uiArea = _screenOverlay.WellAreaBounds;
            // Positions are fractions of the screen width in pixels. The well area is shrunk by
            // 280 px on the left and 200 px on the right, then split evenly. On a 1920 px screen
            // with the area spanning the full width, the valid space is about 0.146 to 0.896, and
            // three viewers get 0.146, 0.396 and 0.646.
            float screenW = Screen.width;

            const float sliverWidthAtEdge = 280;
            const float sliverWidthAtResultCol = 200;
            FloatRange uiSectionPositions = new FloatRange(uiArea.Left / screenW, uiArea.Right / screenW);
            float edgeNormalized = uiSectionPositions.From + sliverWidthAtEdge / screenW;
            float resultColNormalized = uiSectionPositions.To - sliverWidthAtResultCol / screenW;
            FloatRange validSpace = new FloatRange(edgeNormalized, resultColNormalized);

            // Set results
            if (count == 1)
            {
                // A single viewer sits at the left edge of the valid space, not in its middle.
                _activeViewers[0].UpdatePosition(validSpace.From);
            }
            else
            {
                // With no viewers, the loop below does not run, so this step value is never used.
                float step = (validSpace.To - validSpace.From) / count;
                float at = validSpace.From;

                foreach (var viewer in _activeViewers)
                {
                    viewer.UpdatePosition(at);
                    at += step;
                }
            }

            // Layout has a tween, this should update based on the final value
            // Else multiple wells will sometimes have different offsets
            RefreshWorldOffset();
            // The second refresh, one second later, catches the layout after its tween has
            // settled.
            InputHandler.Instance.CallTimer(1f, RefreshWorldOffset);
        }

        /// <summary>
        /// Shows a set of wellbores with a preferences build. If the set already matches, only the
        /// build is re-applied. Otherwise the view is cleared, the main panels are closed,
        /// subscriptions are made once, the wellbores are added in batch mode and the build is
        /// queued until loading finishes.
        /// </summary>
        public void SetWellbores(Wellbore[] wellbores, WellViewPreferences viewSettings)
        {
            bool prevEmpty = IsEmpty;
            bool nextHasWellbores = wellbores is { Length: > 0 };

            if (ActiveWellbores.EqualsCollection(wellbores))
            {
                BuildView(viewSettings);
                return; // NO CHANGE
            }

            // Watching the build's log-dependent data first lets IsWaitingForLogs and IsLoading
            // reflect the data the build needs before anything is decided. A null build clears the
            // overlay and taskbar content without exiting, and an ongoing load leaves application
            // to LoadingChanged.
            void BuildView(WellViewPreferences build)
            {
                WatchDependentData(build);
                _pendingBuild = build;

                if (HasPendingBuild)
                {
                    if (!IsLoading) TryDirtyApplySettings();
                }
                else
                {
                    ClearView(false);
                }
            }

            // When the view isn't active, clearing is treated as an exit.
            Clear(!IsActive);

            _exitLayoutBuild ??= UiLayoutSettings.Current;
            MainPanels.TryClosePanel<LayersPanel>();
            MainPanels.TryClosePanel<InspectorPanel>();
            MainPanels.TryClosePanel<FilterPanel>();
            MainPanels.TryClosePanel<CustomFilterPanel>();
            MainPanels.TryClosePanel<BelnezaPanel>();
            MainPanels.TryClosePanel<NewsFeedPanel>();

            if (!_cameraSubscribed)
            {
                CameraManager.OnCameraChanged += RefreshWorldOffset;
                _cameraSubscribed = true;
            }

            // The overlay is re-initialized with this handler and the taskbar on every entry,
            // before any wellbores are added to it.
            _screenOverlay.Init(this, WellboreTaskbar);
            _screenOverlay.OnEnterView();

            if (nextHasWellbores)
            {
                foreach (Wellbore well in wellbores)
                {
                    // Batch mode defers the full collection refresh to the end of this method.
                    AddWellbore(well, false);
                }
            }

            // We sometimes get here when loading during the second part of AddWellbore calls (prev empty, now !empty)
            if (prevEmpty)
            {
                // Entering from an empty view re-validates the flat-on state left over from
                // before, and resets it if the new wells don't all share its welltop.
                RefreshAndEnsureFlatOn();
            }

            RefreshWorldDepthRange();
            // Registers the wellbore view on the view taskbar with OnExit as its exit callback.
            ViewTaskbar.SetActive(global::Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.ViewTaskbar.Wellbore, OnExit);

            if (!_actionsSubscribed)
            {
                // Taskbar callbacks are wired once. Flat-on changes keep the current alignment,
                // content changes rerun the tube and CPI update, and label changes also mark
                // labels dirty so that run redraws them.
                WellboreTaskbar.OnTryAddWellbore += TryAddWellbore;
                WellboreTaskbar.OnFlatOnChanged = (source, welltop) => TrySetFlatOn(source, welltop, _flatOnAlignment);
                WellboreTaskbar.OnFlatOnAlignmentChanged = SetFlatOnAlignment;
                WellboreTaskbar.OnDepthMdChanged = SetPathDepthMd;
                WellboreTaskbar.OnCpiSharedWelltopsChanged = SetCpiSharedWelltops;
                WellboreTaskbar.OnContentUpdate = RefreshTubesAndCpi;
                WellboreTaskbar.OnLabelsUpdate = () => { _labelsDirty = true; RefreshTubesAndCpi(); };
                _actionsSubscribed = true;
            }

            // Loading state is refreshed before BuildView so that its IsLoading check sees the new
            // viewers; the calls after it refresh content, tubes, layout and theme for the new
            // set.
            RefreshIsLoading();
            BuildView(viewSettings);

            RefreshUiContent();
            RefreshTubesAndCpi();
            WellboreCollectionChanged();
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Builds the taskbar's model from the current viewers: names, shared welltops per shared
        /// source, trajectory and coal presence, CPI value ranges and plottable log item types.
        /// With no viewers, a null model is passed. A pending build is also applied to the taskbar
        /// here.
        /// </summary>
        private void RefreshUiContent()
        {
            // This method should operate from incoming states (after loading wells)

            #region local

            FloatRange GetRange(float[] values)
            {
                try
                {
                    bool hasValues = values is { Length: > 0 };
                    // Values flagged by IsNull are dropped before taking min and max. Phie values
                    // 0.05 and 0.32 give 0.05..0.32, which is then clamped against FloatRange.One.
                    // No CPI or no usable values give FloatRange.Zero, and any exception is logged
                    // and also gives Zero.
                    float[] finiteVals = hasValues ? values.Where(v => !v.IsNull()).ToArray() : null;
                    bool hasVals = hasValues && finiteVals.Length > 0;
                    return HasCpi && hasVals
                        ? FloatRange.Clamp(new FloatRange(finiteVals.Min(), finiteVals.Max()), FloatRange.One)
                        : FloatRange.Zero;
                }
                catch (Exception e)
                {
                    PlatformSpecificCodeSwitcher.Log($"Well-view ({_wellboreNames}) RefreshTaskbarContent.GetRange failed: {e}");
                    return FloatRange.Zero;
                }
            }

            // Returns null when any viewer lacks welltop sources or when no source is shared by
            // all viewers; otherwise maps each shared source to the welltop names every viewer has
            // for it.
            Dictionary<PlotSource, string[]> GetWelltopData()
            {
                _sharedWelltopsCache.Clear();
                if (!HasWelltops)
                    return null;

                foreach (var plotSource in GetWelltopSources())
                {
                    _sharedWelltopsCache.Add(plotSource, GetWelltops(plotSource));
                }

                return _sharedWelltopsCache.Count > 0 ? _sharedWelltopsCache : null;
            }

            // The log item types are the distinct ItemTypes across every viewer's plot sources and
            // metadata sources; CPI names list only the wells that have CPI.
            WellpathTaskbar.UiModel GetUiModel()
            {
                var hasAnyTrajectory = _activeViewers.HasAny(w => w.HasTrajectory);
                var hasAnyCoal = _activeViewers.HasAny(w => w.HasCoal);
                
                return new WellpathTaskbar.UiModel(
                    _activeViewers.Select(w => w.Wellbore.Name.Value).ToArray(),
                    GetWelltopData(),
                    hasAnyTrajectory,
                    new WellpathTaskbar.UiModel.Cpi(
                        HasCpi,
                        hasAnyCoal,
                        _activeViewers.Where(w => w.HasCpi).Select(w => w.Wellpath.Wellbore.Name.Value).ToArray(),
                        GetRange(_activeViewers.SelectMany(w => w.CpiLog?.LogContent?.Phie ?? new float[0]).ToArray()),
                        GetRange(_activeViewers.SelectMany(w => w.CpiLog?.LogContent?.Swe ?? new float[0]).ToArray()),
                        GetRange(_activeViewers.SelectMany(w => w.CpiLog?.LogContent?.Vsh ?? new float[0]).ToArray())
                    ),
                    new WellpathTaskbar.UiModel.Logs(
                        HasPlottableLogs,
                        _activeViewers.SelectMany(w => w.LanmedexPlotSources).Union(_activeViewers.SelectMany(w => w.MetaDataSources)).Select(s => s.ItemType).Distinct().ToArray(),
                        HasCuttingsPhotos
                    )
                );
            }

            #endregion

            // An empty selection passes no model, so returning from well-view does not get stuck
            WellboreTaskbar.InitAvailableContent(IsEmpty ? null : GetUiModel());

            // The values to be set follows logically at this point so just try applying them
            if (HasPendingBuild)
                WellboreTaskbar.ApplySettings(_pendingBuild);

            _screenOverlay.RefreshRelativeGraphOptions(); // depends on log content and tops for enabling/disabling
            // Labels are redrawn last, so they use the taskbar state that was just set.
            RefreshLabels();
        }

        /// <summary>
        /// Looks the name up among all loaded wellbore objects and, on a match, adds the first one
        /// through the navigation handler; an unknown name does nothing.
        /// </summary>
        private void TryAddWellbore(string wellboreName)
        {
            if (ContentManager.Instance.ContentFactory.GetAllObjectsOfType(DataType.Wellbore)
                .HasAny(x => x.Name.Value.Equals(wellboreName)))
            {
                Wellbore wellbore = ContentManager.Instance.ContentFactory
                    .GetAllObjectsOfType(DataType.Wellbore)
                    .First(x => x.Name.Value.Equals(wellboreName)) as Wellbore;
                Navigation.AddWellbore(wellbore);
            }
        }

        private void TryRemoveWellbore(Wellbore wellbore)
        {
            Navigation.RemoveWellbore(wellbore);
        }
        public void SetViewAngle(float viewAngle)
        {
            // NOTE: this may cause flicker upon initial wellbore selection (setting to 0, when 90 is what we want)
            if (IsEmpty)
                return;
            
            _activeViewers?.ForEach(w => w.SetViewAngle(viewAngle));
        }

        /// <summary>
        /// When CPI is present, the taskbar gets the welltops every viewer shares for the current
        /// flat-on source, or null when some viewer has no welltop sources.
        /// </summary>
        private void SetCpiSharedWelltops(bool sharedOnly)
        {
            if (!HasCpi)
                return;
            WellboreTaskbar.SetCpiWelltops(HasWelltops ? GetWelltops(_flatOnSource) : null);
        }

        private void SetPathDepthMd(bool useMd)
        {
            // NOTE: this may cause flicker upon initial wellbore selection (setting to false, when true is what we want)
            if (IsEmpty)
                return;

            // Switches every viewer's path depth mode; the call is ignored when there are no
            // viewers.
            _activeViewers?.ForEach(w => w.SetPathDepthMd(useMd));
        }

        private void TrySetFlatOn(FlatOnPreferences settings)
        {
            TrySetFlatOn(settings.Source, settings.Welltop, settings.Alignment);
        }

        /// <summary>
        /// The alignment is applied even when the source cannot be assigned; SetFlatOnAlignment
        /// then re-applies the current welltop without moving the camera.
        /// </summary>
        private void TrySetFlatOn(PlotSource source, string welltop, Alignment align = Alignment.Top)
        {
            if (TryAssignFlatOnSource(source))
            {
                SetFlatOn(welltop);
            }
            else
            {
                Debug.LogError($"Failed setting flat on:\nsource: {source}\nwelltop:{welltop}");
            }

            SetFlatOnAlignment(align);
        }

        /// <summary>
        /// An invalid source returns false and changes nothing. A valid one first resets flat-on
        /// without a camera reset, so a source that not every viewer shares leaves flat-on off.
        /// Only a source shared by all viewers is stored.
        /// </summary>
        private bool TryAssignFlatOnSource(PlotSource source)
        {
            if (!source.IsValidWelltopSource())
                return false;

            ResetFlatOn(false);

            if (!GetWelltopSources().Contains(source))
                return false;

            _flatOnSource = source;
            return true;
        }

        /// <summary>
        /// Sets the welltop to "None". The visualizer is switched off after SetFlatOn, because
        /// SetFlatOn switches it on whenever it gets past its empty check.
        /// </summary>
        private void ResetFlatOn(bool resetCamera = true)
        {
            if (_flatOnSource.IsEmpty)
                TryAssignFlatOnSource(PlotSource.Empty);

            SetFlatOn("None", resetCamera);

            Navigation.SetFlatOnVisualizerActive(false);
        }

        /// <summary>
        /// Keeps the flat-on welltop only when its source is valid and every viewer has that
        /// welltop; for example, adding a well that lacks the chosen top resets flat-on to None.
        /// Otherwise the same welltop is re-applied so that newly added viewers are shifted too.
        /// </summary>
        private void RefreshAndEnsureFlatOn()
        {
            bool CheckForReset()
            {
                if (!_flatOnSource.IsValidWelltopSource()) return true;

                foreach (var viewer in _activeViewers)
                {
                    if (!viewer.Metadata.HasWelltop(_flatOnSource, _flatOnWelltop))
                        return true;
                }

                return false;
            }

            if (CheckForReset())
            {
                ResetFlatOn();
                return;
            }

            SetFlatOn(_flatOnWelltop);
        }

        private void SetFlatOn(string welltop, bool resetCamera = true)
        {
            // With no viewers nothing changes, including _flatOnWelltop.
            if (IsEmpty) return;

            _flatOnWelltop = welltop;
            // Each viewer is shifted so the welltop lines up with the current alignment; the depth
            // range is recomputed afterwards from the shifted viewers.
            _activeViewers?.ForEach(w => w.SetFlatOn(_flatOnSource, welltop, _flatOnAlignment));
            RefreshLabels();

            // Camera listeners receive the first viewer's world depth offset, or 0 if there is
            // none.
            if (resetCamera)
                OnDepthOffsetChanged?.Invoke(_activeViewers?.FirstOrDefault()?.DepthOffsetWorld ?? 0);

            RefreshWorldDepthRange();

            if (UsingFlatOn)
            {
                // The overlay ruler shows a single point at 0 named after the welltop; otherwise
                // it returns to linear depth.
                _screenOverlay.SetFlatOnState(new[] { new RulerPoint(0, welltop) });
            }
            else
            {
                _screenOverlay.SetLinearState();
            }

            Navigation.SetFlatOnVisualizerActive(true);
        }

        private void SetFlatOnAlignment(Alignment align)
        {
            // Stores the alignment and re-applies the current welltop without resetting the
            // camera.
            _flatOnAlignment = align;
            SetFlatOn(_flatOnWelltop, false);
        }

        /// <summary>
        /// Union of all viewers' world Y ranges: the smallest From and the largest To. Ranges
        /// -80..-20 and -50..-10 give -80..-10.
        /// </summary>
        private void RefreshWorldDepthRange()
        {
            if (_activeViewers.Count == 0)
                return;
            var rangesFrom = _activeViewers.Select(w => w.WorldRangeY.From).ToArray();
            var rangesTo = _activeViewers.Select(w => w.WorldRangeY.To).ToArray();
            // can not derive FloatRange using this overload once the size is reduced, so do it like this
            if (rangesFrom.Length == 0)
                return;
            DepthRangeWorldY = new FloatRange(rangesFrom.Min(), rangesTo.Max());
        }

        /// <summary>
        /// Returns the welltop names that every viewer has for the source, in first-seen order. If
        /// viewer A has Top1 and Top2 and viewer B has Top2 and Top3, the result is [Top2]. An
        /// invalid source gives an empty array and is logged unless logInvalid is false.
        /// </summary>
        private string[] GetWelltops(PlotSource source, bool logInvalid = true)
        {
            const bool showOnlySharedWelltops = true;

            // _cache is shared scratch space; the result is copied out with ToArray, so callers
            // keep a stable array.
            _cache.Clear();
            if (!source.IsValidWelltopSource())
            {
                if (logInvalid)
                    Debug.LogError($"GetWelltops(): type {source.ItemType} is not supported");
                return Array.Empty<string>();
            }

            var allUnique = _activeViewers
                .SelectMany(w => w.Metadata.GetWelltopsBySource(source, w.WelltopSources).Select(wt => wt.Name)).Distinct();

            if (showOnlySharedWelltops)
            {
                foreach (var uniqueStrat in allUnique)
                {
                    bool includeWelltop = true;
                    foreach (var viewer in _activeViewers)
                    {
                        // Once a viewer lacks the welltop, the remaining viewers are not queried,
                        // though the loop still runs to its end.
                        if (includeWelltop)
                            includeWelltop = viewer.Metadata.GetWelltopsBySource(source, viewer.WelltopSources).Select(w => w.Name).Contains(uniqueStrat);
                    }

                    if (includeWelltop)
                        _cache.Add(uniqueStrat);
                }

                return _cache.ToArray();
            }
            else
            {
                return allUnique.ToArray();
            }
        }

        /// <summary>
        /// The same intersection over welltop sources: a source is kept only if every viewer lists
        /// it. Two wells sharing two sources, plus a third well that has only one of them, yields
        /// just that one source.
        /// </summary>
        private PlotSource[] GetWelltopSources(bool sharedOnly = true)
        {
            _plotSourceCache.Clear();

            var allUnique = _activeViewers.SelectMany(w => w.WelltopSources).Distinct(); // ex: title & Eldfisk
            if (sharedOnly)
            {
                foreach (var source in allUnique)
                {
                    bool paramCount = true;
                    foreach (var viewer in _activeViewers)
                    {
                        if (paramCount)
                            paramCount = viewer.WelltopSources.Contains(source);
                    }

                    if (paramCount)
                        _plotSourceCache.Add(source);
                }

                return _plotSourceCache.Distinct().ToArray(); // ex: <shared-name> 2-wells: title, Eldfisk ; 3-wells: title 
            }
            else
            {
                return allUnique.Distinct().ToArray();
            }
        }

        /// <summary>
        /// Does nothing when a viewer entry is null. Otherwise it updates each viewer's CPI filter
        /// and tubes from the taskbar, refreshes pay/gross text for CPI wells, redraws labels if
        /// they are marked dirty, and saves preferences on every run.
        /// </summary>
        private void RefreshTubesAndCpi()
        {
            if (!HasContent) return;

            foreach (WellpathViewer viewer in _activeViewers)
            {
                if (HasCpi)
                {
                    // Once any viewer has CPI, every viewer gets this call; a Phie, Swe or Vsh
                    // filter that is switched off is passed as FloatRange.Zero.
                    viewer.TryUpdateCpi(WellboreTaskbar.FromWelltop,
                        WellboreTaskbar.ToWelltop,
                        WellboreTaskbar.PhieOn ? WellboreTaskbar.PhieRange : FloatRange.Zero,
                        WellboreTaskbar.SweOn ? WellboreTaskbar.SweRange : FloatRange.Zero,
                        WellboreTaskbar.VshOn ? WellboreTaskbar.VshRange : FloatRange.Zero,
                        WellboreTaskbar.CurrentCpiLevel);
                }

                viewer.UpdateTubes(GetCurrentShowSettings());
            }

            if (HasCpi)
            {
                foreach (WellpathViewer viewer in _activeViewers)
                {
                    if (viewer.HasCpi)
                    {
                        WellboreTaskbar.UpdatePayGrossText(viewer.Wellbore.Name, viewer.GetPayGrossText());
                    }
                }
            }
            
            if (_labelsDirty)
            {
                RefreshLabels();
                _labelsDirty = false;
            }
            
            SavePreferences();
        }

        private void SavePreferences()
        {
            // Stores a non-full build of the current preferences in the user settings.
            ApplicationSettings.UserPreferences.WellViewPrefs = GetCurrentPreferences(false);
        }

        /// <summary>
        /// Finds the world x where a ray through the right edge of the empty UI area, at its
        /// vertical centre, meets the z = 0 plane, and passes that x to every viewer; VisibleArea
        /// becomes twice that x. If the ray doesn't hit the plane, viewers get 1 and VisibleArea
        /// keeps its old value.
        /// </summary>
        public void RefreshWorldOffset()
        {
            if (!IsActive) return;

            // NOTE: don't put origin to 0,0,0 it will not be always centered correctly with each view start
            RectBounds area = UiManager.Instance.Canvases.MainCanvas.UiEmptySpace.RectTr
                .GetRectBounds();
            // A plane with normal Vector3.back through the origin is the z = 0 plane.
            Plane plane = new Plane(Vector3.back, Vector3.zero);
            var cam = CameraManager.Instance.WellpathCamera.Camera;
            Ray ray = cam.ScreenPointToRay(new Vector2(area.Right, area.Center.y));
            float worldOffset = 1;
            // Using Plane means we can invert or adjust the plane if we need to, otherwise Physics.Raycast on the screen tag/size generics alternatives
            if (plane.Raycast(ray, out var enter))
            {
                worldOffset = (cam.transform.position + ray.direction * enter).x;
                VisibleArea = worldOffset * 2;
            }

            _activeViewers.ForEach(wp => wp.OnCameraUpdated(worldOffset));
        }

        // For persistent labels that cannot fit within the depth space
        private void RefreshLabels()
        {
            // Redraws without a label limit.
            RedrawLabels(false);
        }

        private void TryRedrawLabels()
        {
            if (!_succeededLabelLimit) return;
            RedrawLabels(true);
        }

        private void RedrawLabels(bool limitLabels)
        {
            // All active labels go back to the pool before the viewers request new ones, so
            // repeated redraws don't stack labels.
            ClearLabels();
            var showSettings = GetCurrentShowSettings();
            _activeViewers.ForEach(w => w.RefreshLabels(showSettings, limitLabels));
        }

        /// <summary>
        /// Only active children are returned: inactive ones are already back in the pool, since the
        /// return callback deactivates them. All image-preview triggers are cleared afterwards.
        /// </summary>
        public void ClearLabels()
        {
            if (_labelsContainer != null)
            {
                foreach (Transform label in _labelsContainer)
                {
                    if (!label.gameObject.activeSelf) continue;
                    _labelPool.Return(label.GetComponent<WellpathLabel>());
                }
            }

            ImagePreviewPopup.ClearAllTriggers();
        }

        private void DirtyUiContent()
        {
            // Defers the content refresh to the next frame under a fixed id, and marks the overlay
            // dirty.
            InputHandler.Instance.CallNextFrameId("well-view ui refresh", RefreshUiContent);
            _screenOverlay.Dirty();
        }

        #region Lifecycle

        /// <summary>
        /// Unity calls LateUpdate every frame; pointer labels follow the pointer only while the
        /// view is active.
        /// </summary>
        [UsedImplicitly]
        private void LateUpdate()
        {
            if (!IsActive)
                return;

            _activeViewers?.ForEach(w => w?.UpdatePointerLabel());
        }

        /// <summary>
        /// Assembles preferences from the taskbar and the overlay. LogDependantWellboreIds lists
        /// the wells with plottable data whose logs the overlay uses; WatchDependentData later
        /// waits on these before a build is applied.
        /// </summary>
        public WellViewPreferences GetCurrentPreferences(bool fullViewBuild)
        {
            var prefs = new WellViewPreferences() { FullViewBuild = fullViewBuild };
            WellboreTaskbar.GetPreferences(prefs, fullViewBuild);
            _screenOverlay.GetPreferences(prefs, fullViewBuild);
            prefs.LogDependantWellboreIds = _activeViewers
                .Where(w => w.HasPlottableData && _screenOverlay.IsUsingLog(w))
                .Select(w => w.Wellbore.ContentId).ToArray();
            return prefs;
        }

        #endregion

        #region Managing Settings

        /// <summary> Waits for loading logs. Key is Wellbore Id </summary>
        private readonly Dictionary<Guid, LanmedexDataCollection.DataLoadWatcher> _pendingLoadWatchers = new();
        
        /// <summary>
        /// Replaces the watcher set for a build. For each listed wellbore that is active, it
        /// collects every plot source that the build's graphs, pie charts and scatter plots
        /// reference for that well, and asks the well's data to load them. A null watcher is not
        /// tracked, and ids of wells not shown are skipped.
        /// </summary>
        private void WatchDependentData(WellViewPreferences prefs)
        {
            _pendingLoadWatchers.Clear();
            
            if (prefs?.LogDependantWellboreIds != null)
            {
                foreach (Guid wellId in prefs.LogDependantWellboreIds)
                {
                    // A lazy iterator: the sources are gathered only when the distinct sequence is
                    // enumerated.
                    IEnumerable<PlotSource> Get()
                    {
                        foreach (var graph in prefs.Logs.LogGraphs)
                        {
                            if (graph.WellboreId.Equals(wellId))
                                yield return graph.plotSource;
                        }

                        foreach (var graph in prefs.Logs.PieCharts)
                        {
                            if (graph.WellboreId.Equals(wellId))
                                yield return graph.plotSource;
                        }

                        foreach (var model in prefs.Logs.ScatterPlots)
                        {
                            if (model.WellboreId.Equals(wellId))
                            {
                                // Each matching scatter plot contributes four sources: X, Y, the
                                // coloring welltop source and the welltop source.
                                yield return model.plotSourceX;
                                yield return model.plotSourceY;
                                yield return model.ColoringWelltopSource;
                                yield return model.WelltopSource;
                            }
                        }
                    }

                    var requested = Get().Distinct();
                    var wellbore = ActiveWellbores.FirstOrDefault(w => w.ContentId == wellId);
                    if(wellbore != null)
                    {
                        LanmedexDataCollection.DataLoadWatcher load = wellbore.LanmedexData.WaitForData(requested);
                        if (load != null)
                        {
                            load.AllLoaded.OnValueChanged += RefreshDependentDataLoading;
                            _pendingLoadWatchers.Add(wellId, load);
                        }
                    }
                }
            }

            // This runs even with no watchers, and in that case it sets IsWaitingForLogs to false.
            RefreshDependentDataLoading();
        }

        private void RefreshDependentDataLoading()
        {
            // Waiting means at least one watcher exists and not all of them have loaded. With two
            // watchers and one loaded, it stays true; when the second loads, its event reruns
            // this, the value drops to false and the watchers are discarded.
            bool waitingForData = _pendingLoadWatchers.Count > 0;
            IsWaitingForLogs.Value = waitingForData && !_pendingLoadWatchers.All(l => l.Value.AllLoaded);
            if (waitingForData && !IsWaitingForLogs.Value)
            {
                DiscardDataLoadWatchers();
            }
        }

        /// <summary>
        /// Schedules <see cref="TryApplySettings"/> for the next frame when a build is pending and nothing is loading.
        /// </summary>
        private void TryDirtyApplySettings()
        {
            // Nothing is scheduled without a pending build or while loading; LoadingChanged calls
            // this again when loading ends.
            if (!HasPendingBuild || IsLoading)
                return;

            InputHandler.Instance.CallNextFrameId("wellview_DirtyTryApplySettings", TryApplySettings);
        }

        private void TryApplySettings()
        {
            // Loading may have started between scheduling and this frame, so it is checked again.
            // Clearing _pendingBuild afterwards makes later loading ends take the flat-on and UI
            // refresh path instead.
            if (IsLoading)
                return;

            ApplySettings();
            _pendingBuild = null;
        }

        private void ApplySettings()
        {
            if (!HasPendingBuild)
                Debug.LogError("ApplySettings: missing _pendingBuild");

            // The content refresh comes first and already hands the build to the taskbar; then the
            // overlay and taskbar settings are applied, and finally flat-on from the build.
            RefreshUiContent();
            _screenOverlay.ApplySettings(_pendingBuild);
            WellboreTaskbar.ApplySettings(_pendingBuild);
            TrySetFlatOn(_pendingBuild.FlatOn);
        }

        #endregion

        #region Clear logic

        private void ClearView(bool isExiting)
        {
            // Clears taskbar and overlay content; isExiting is passed through unchanged to both.
            WellboreTaskbar.Clear(isExiting);
            _screenOverlay.Clear(isExiting);
        }

        private void DiscardDataLoadWatchers()
        {
            foreach (LanmedexDataCollection.DataLoadWatcher load in _pendingLoadWatchers.Values)
            {
                // Listeners are removed before disposal, so these watchers no longer call
                // RefreshDependentDataLoading; setting IsWaitingForLogs to false then recomputes
                // IsLoading.
                load.AllLoaded.RemoveAllListeners();
                load.Dispose();
            }

            IsWaitingForLogs.Value = false;
            _pendingLoadWatchers.Clear();
        }
        
        private void Clear(bool isExiting)
        {
            // Tears down in this order: labels, viewers, overlay and taskbar content, badges, data
            // watchers, flat-on and the camera subscription.
            ClearLabels();

            _activeViewers?.ForEach(w => w?.Dispose());
            _activeViewers.Clear();

            ClearView(isExiting);

            foreach (WellViewLabel label in ActiveWellViewLabels.Values)
            {
                _wellLabelPool.Return(label);
            }

            ActiveWellViewLabels.Clear();
            
            DiscardDataLoadWatchers();
            
            // Flat-on is reset after the viewers are gone, so SetFlatOn returns early and only the
            // visualizer is switched off.
            ResetFlatOn();

            if (_cameraSubscribed)
            {
                CameraManager.OnCameraChanged -= RefreshWorldOffset;
                _cameraSubscribed = false;
            }
        }

        #endregion

        /// <summary>
        /// Set by the taskbar's labels-update callback, and cleared by RefreshTubesAndCpi once the
        /// labels are redrawn.
        /// </summary>
        private bool _labelsDirty;
        private SubTubesVisible _tubeLabelSettings;
        /// <summary>
        /// Twice the world x offset from the last successful raycast in RefreshWorldOffset; 0 until
        /// then.
        /// </summary>
        public float VisibleArea = 0f;

        /// <summary>
        /// A fresh snapshot of the taskbar's display toggles, passed to tube updates and label
        /// redraws.
        /// </summary>
        private SubTubesVisible GetCurrentShowSettings()
        {
            return new SubTubesVisible
            {
                WelltopSource = WellboreTaskbar.WelltopColoringSource,
                ShowColors = WellboreTaskbar.ShowWellpathColors,
                ShowLabels = WellboreTaskbar.ShowWellpathLabels,
                ShowCuttingsPhotoStrip = WellboreTaskbar.ShowCuttingsPhoto,
                ShowCpiTubes = WellboreTaskbar.CpiOn,
            };
        }
    }
}
