/*
 * Runs the overlay drawn over the wellpath camera view. It keeps per-well lists of bar-plot
 * graphs, pie charts and scatter plots taken from pools, draws a depth ruler, and animates a
 * collapsible side panel. Init must come first: it runs the one-time InitBase wiring and then
 * clears all content, and a well must be registered with AddWell before plots are added for it.
 * Most state changes call Dirty, which schedules Refresh for the next frame; Refresh applies
 * shared scales to graphs set relative and rebuilds the ruler segments. GetPreferences writes the
 * view to a preferences object, and ApplySettings rebuilds it over several frames in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.ApplicationSettings.Layout;
using Dorvorio.Models.ApplicationSettings.WellView;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects.WellboreData;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Dockables;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Composite;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.Mineralogy;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets.PorPerm;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public class ScreenOverlay : MonoBehaviour
    {
        [SerializeField] private SidePanel _sidePanel;
        [SerializeField] private RectTransform _mainContainer;

        public RectTransform WellpathPointerLabelsContainer => _wellpathPointerLabelsContainer;

        [SerializeField] private RectTransform _wellpathPointerLabelsContainer;

        public RectTransform WellpathLabelsContainer => _wellpathLabelsContainer;

        [SerializeField] private RectTransform _wellpathLabelsContainer;

        [SerializeField] private RectTransform _widgetsContainer;

        public RectTransform PopupContainer => _popupContainer;

        [SerializeField] private RectTransform _popupContainer;

        [SerializeField] private RectTransform _uiPoolContainer;

        private PopupsContainer _popups;
        /// <summary>
        /// Resolved from the main canvas on first use and cached; each popup property below calls
        /// GetPopup again on every read.
        /// </summary>
        private PopupsContainer Popups => _popups ??= UiManager.Instance.Canvases.MainCanvas.PopupsContainer;

        public PlotDataSourcePopup PlotDataSourcePopup => Popups.GetPopup<PlotDataSourcePopup>();
        public CuttingsPlotSourcePopup CuttingsPlotSourcePopup => Popups.GetPopup<CuttingsPlotSourcePopup>();
        public GenericPlotSourcePopup PlotSourcePopup => Popups.GetPopup<GenericPlotSourcePopup>();
        public OptionsPopup OptionsPopup => Popups.GetPopup<OptionsPopup>();
        public PlotSettingsPopup GraphOptionsPopup => Popups.GetPopup<PlotSettingsPopup>();
        
        private WellpathViewHandler _viewHandler;
        private WellpathTaskbar _taskbarUi;

        public RectTransform LabelContainer => _labelContainer;

        [Space]
        [SerializeField] private RectTransform _labelContainer;

        private RectTransform _rectTr;
        public RectTransform RectTr => _rectTr ??= GetComponent<RectTransform>();

        private WellpathNavigationHandler _wellNav;
        /// <summary>
        /// Cached on first use; every conversion between screen position, world Y and UTM depth in
        /// the ruler code goes through this camera handler.
        /// </summary>
        private WellpathNavigationHandler WellNav => _wellNav ??= CameraManager.Instance.WellpathCamera;

        public BoolWatchable SidePanelIsExpanded => _sidePanel.IsExpanded;
        /// <summary>
        /// Recomputed on every read; SetSidePanelVisible moves this container's left offset, so the
        /// bounds change while the panel animates.
        /// </summary>
        public RectBounds WellAreaBounds => _mainContainer.GetRectBounds();

        private Pool<BarPlotGraph> _barPlotGraphPool;
        private Pool<PieChartWidget> _pieChartWidgetPool;
        private Pool<ScatterPlotWidget> _scatterPlotWidgetPool;
        private Pool<GraphLegendUi> _barPlotSeriesLegendUiPool;

        /// <summary>
        /// One entry per added well, created by AddWell. The add and Get methods read it with the
        /// indexer, so calling them for a well that was never added throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<WellpathViewer, UiComponents> _uiComponents = new();
        
        private readonly RelativeGraphSettings _relativeGraphs = new();
        private readonly List<RulerSegment> _activeRulerSegments = new();
        private readonly List<WellpathViewer> _activeWellpathViewers = new();
        /// <summary>
        /// Builds a new filtered array on every read; HasPlottableData is true when at least one
        /// active well reports plottable data.
        /// </summary>
        private WellpathViewer[] PlottableWells => _activeWellpathViewers?.Where(w => w.HasPlottableData).ToArray();
        private bool HasPlottableData => PlottableWells?.Length > 0;
        public bool GraphTooltipActive => _xrfTooltip.IsVisible;
        public RectBounds ContainerBounds => _mainRulerContainer.GetRectBounds();
        /// <summary>
        /// Selects the ruler mode: true draws the labels in _rulerLabels at their world heights,
        /// false draws depth ticks.
        /// </summary>
        private bool _flatOnTop;
        private RulerPoint[] _rulerLabels;
        private Func<float, Vector2> _getUtmDepth;
        /// <summary>
        /// Set at the end of InitBase. InitBase returns at once when it is already set, and Update
        /// and TryDrawSegment do nothing before it.
        /// </summary>
        private bool _baseInited;

        [Header("Entry screen")]
        [SerializeField] private EntryScreen _entryScreen;

        [Header("Ruler")]
        [SerializeField] private TMP_Text _scaleLabel;


        [SerializeField] private RectTransform _mainRulerContainer;
        [SerializeField] private Image _rulerBackLine;
        [SerializeField] private Image _rulerFill;

        [Header("Xrf graph")]
        [SerializeField] private RectTransform _xrfgraphContainer;
        [SerializeField] private BarPlotTooltip _xrfTooltip;

        [Header("Input widgets")]
        private SelectionWidgets _selectionWidgets;
        [SerializeField] private PeriodicTableWidget _periodicTableWidget;
        [SerializeField] private ElementRatioWidget _elementRatioWidget;
        [SerializeField] private MoleculesWidget _moleculesWidget;
        [SerializeField] private MineralogyWidget _mineralsWidget;
        [SerializeField] private LithotypesWidget _lithotypesWidget;
        [SerializeField] private PorPermWidget _porPermWidget;
        [SerializeField] private CompositeWidget _compositeWidget;

        [Header("Details")]
        [SerializeField] private Image _topGradient;
        [SerializeField] private Image _bottomGradient;

        [Header("Prefabs")]
        [SerializeField] private BarPlotGraph _barPlotGraphPrefab;
        [SerializeField] private PieChartWidget _pieChartWidgetPrefab;
        [SerializeField] private ScatterPlotWidget _scatterPlotWidgetPrefab;

        [SerializeField] private GraphLegendUi _barPlotSeriesLegendUiPrefab;
        


        public Action OnSizeChanged;
        public Action OnExitClicked;


        #region Ruler Segments

        /// <summary>
        /// Kept outside _activeRulerSegments, so Refresh never returns it to the pool; Update moves
        /// it every frame to the depth under the mouse.
        /// </summary>
        private RulerSegment _pointerRulerSegment;

        /// <summary>
        /// A value-type handle to the container, line and label of one ruler tick. Equality and
        /// hash use only Container, so two copies of the same segment compare equal, which lets the
        /// lists and the pool match copies.
        /// </summary>
        private struct RulerSegment: IEquatable<RulerSegment>
        {
            public RectTransform Container;
            private Image _line;
            private TMP_Text _text;
        
            public RulerSegment(RectTransform container, Image line, TMP_Text text)
            {
                Container = container;
                _line = line;
                _text = text;
            }

            public void Init(string label, float lineThickness = 1)
            {
                Container.name = label;
                _text.text = label;
                // Only the height is set to the thickness, with a zero width delta; the line's
                // anchors stretch horizontally, so it spans the full width of the container.
                _line.rectTransform.sizeDelta = Vector2.up * lineThickness;
            }

            public void SetTheme(IUiStyle style)
            {
                // The line uses the icon colour at half alpha, so ticks stay lighter than the
                // ruler back line, which uses the full icon colour.
                _line.color = style.IconColor.Alpha(0.5f);
                _text.StyleText(TextType.Menu);
            }

            public void SetActive(bool active) => Container.gameObject.SetActive(active);

            public bool Equals(RulerSegment other)
            {
                return Equals(Container, other.Container);
            }

            public override bool Equals(object obj)
            {
                return obj is RulerSegment other && Equals(other);
            }

            public override int GetHashCode() => Container != null ? Container.GetHashCode() : 0;
        }

        /// <summary>
        /// Pool constructor for ruler segments. It makes a zero-size container anchored to the
        /// bottom of the ruler container and stretched horizontally, holding a left-aligned label
        /// and a line. Neither child is a raycast target, so ticks never catch pointer input meant
        /// for the view below.
        /// </summary>
        private RulerSegment RulerSegmentConstructor()
        {
            RectTransform container = UiSetupProvider.NewRectTransformObject("segment", _mainRulerContainer);
            container.SetAnchorAlignment(Alignment.Bottom, horizontalStretch: true);
            container.ResetOffset();
            container.anchoredPosition = Vector2.zero;
            container.sizeDelta = Vector2.zero;

            TMP_Text label = UiSetupProvider.NewTextObjectTMP("label", container, "");
            label.alignment = TextAlignmentOptions.BottomLeft;
            label.margin = new Vector4(5, 0, 0, 0);
            label.enableWordWrapping = false;
            label.raycastTarget = false;

            Image image = UiSetupProvider.NewImageObject("line", container, ApplicationSettings.Theme.UiStyle.UiMainFontColor);
            image.raycastTarget = false;

            foreach (RectTransform rect in new[] { image.rectTransform, label.rectTransform })
                rect.SetAnchorAlignment(Alignment.Bottom, horizontalStretch: true);

            // Raises the label 5 units so the text sits above the line instead of on top of it.
            label.rectTransform.localPosition = Vector3.up * 5;

            var rulerSegment = new RulerSegment(container, image, label);
            rulerSegment.SetTheme(ApplicationSettings.Theme.UiStyle);
            return rulerSegment;
        }

        #endregion

        /// <summary>
        /// One-time setup: builds the pools, initialises and closes every selection widget,
        /// prepares the popups, and subscribes to camera, size and side-panel events. Init calls it
        /// each time, and the _baseInited guard keeps the work from repeating.
        /// </summary>
        private void InitBase()
        {
            if (_baseInited)
                return;

            // Pooled legends are instantiated under this container, so keeping it inactive keeps
            // them hidden until they are moved elsewhere.
            _uiPoolContainer.gameObject.SetActive(false);

            // The second delegate re-themes a segment with the current _style and the third hides
            // it.
            _rulerSegmentPool = new Pool<RulerSegment>(RulerSegmentConstructor, o => o.SetTheme(_style),
                o => o.SetActive(false));
            
            _style = ApplicationSettings.Theme.UiStyle;
            // The pointer segment is taken from the pool once and stays hidden until Update places
            // it.
            _pointerRulerSegment = _rulerSegmentPool.Get();
            _pointerRulerSegment.SetActive(false);

            
            _entryScreen.InitBase(_viewHandler);
            
            
            _xrfTooltip.Init();

            // Each of the seven selection widgets gets its base init and then starts closed.
            foreach (UiWidget widget in new UiWidget[]
                     {
                         _periodicTableWidget, _elementRatioWidget, _moleculesWidget, _mineralsWidget, _lithotypesWidget,
                         _porPermWidget, _compositeWidget
                     })
            {
                widget.InitBase();
                widget.Close();
            }

            // Groups the seven widgets. The bar-plot and scatter-plot pools receive this grouping,
            // and ApplySettings and GetPreferences look widgets up through it.
            _selectionWidgets = new SelectionWidgets(_periodicTableWidget, _elementRatioWidget, _moleculesWidget, _mineralsWidget, _lithotypesWidget, _porPermWidget, _compositeWidget);

            // The graph constructor below reads this field when it runs, so the legend pool is
            // created before any graph is built.
            _barPlotSeriesLegendUiPool = new Pool<GraphLegendUi>(() =>
                    Instantiate(_barPlotSeriesLegendUiPrefab, _uiPoolContainer).BaseInit(_periodicTableWidget.SelectionSelectionInput.SelectedPool),
                i => i.gameObject.SetActive(true),
                i => i.gameObject.SetActive(false));

            _barPlotGraphPool = new Pool<BarPlotGraph>(() =>
                {
                    var graph = Instantiate(_barPlotGraphPrefab, _xrfgraphContainer).InitBase(_selectionWidgets, _periodicTableWidget.SelectionSelectionInput.SelectedPool,
                        _barPlotSeriesLegendUiPool, GraphOptionsPopup, CuttingsPlotSourcePopup, _xrfTooltip);

                    // Subscribed once per instance when it is built. Pooled graphs are reused, so
                    // the handler stays attached across reuse and refreshes the taskbar options
                    // whenever a graph's log source changes.
                    graph.LogSource.OnValueChanged += RefreshRelativeGraphOptions;
                    return graph;
                },
                g => { },
                g =>
                {
                    g.gameObject.SetActive(false);
                    g.Clear();
                });
            _barPlotGraphPool.SetPrewarm(15);
            
            _pieChartWidgetPool = new Pool<PieChartWidget>(() =>
                Instantiate(_pieChartWidgetPrefab, _widgetsContainer).BaseInit(_periodicTableWidget.SelectionSelectionInput.SelectedPool, CuttingsPlotSourcePopup));
            

            _scatterPlotWidgetPool = new Pool<ScatterPlotWidget>(() =>
                Instantiate(_scatterPlotWidgetPrefab, _widgetsContainer).BaseInit(OptionsPopup, CuttingsPlotSourcePopup, PlotSourcePopup, _selectionWidgets));
            
            _periodicTableWidget.SelectionSelectionInput.SetInactiveFromXrf();

            // Hidden at once so that none of these popups is showing when the view first opens.
            OptionsPopup.HideImmediate();
            CuttingsPlotSourcePopup.HideImmediate();
            GraphOptionsPopup.HideImmediate();
            
            // These four popups prefer the right side as their alignment.
            PlotDataSourcePopup.PreferredAlignment = Alignment.Right;
            PlotSourcePopup.PreferredAlignment = Alignment.Right;
            CuttingsPlotSourcePopup.PreferredAlignment = Alignment.Right;
            GraphOptionsPopup.PreferredAlignment = Alignment.Right;
            
            // Keeps Refresh subscribed to camera changes only while the view type is Wellbore. The
            // _refreshSubscribed flag stops it from adding or removing the handler twice. It also
            // runs once right away to match the current view type.
            void UpdateUpdate(ViewType viewMode)
            {
                var doSubscribe = viewMode == ViewType.Wellbore;
                if (viewMode == ViewType.Wellbore && _refreshSubscribed == false)
                {
                    CameraManager.OnCameraChanged += Refresh;
                    _refreshSubscribed = true;
                }
                if (doSubscribe == false && _refreshSubscribed)
                {
                    CameraManager.OnCameraChanged -= Refresh;
                    _refreshSubscribed = false;
                }
            }
            CameraManager.Instance.CurrentViewType.OnChanged += UpdateUpdate;
            UpdateUpdate(CameraManager.Instance.CurrentViewType);
            
            
            // The watcher's callback invokes OnSizeChanged at call time, so the Refresh added on
            // the next line is reached as well.
            RectTr.EnsureComponent<RectTransformDimensionChangeWatcher>().OnDimensionsChanged = () => OnSizeChanged?.Invoke();
            OnSizeChanged += Refresh;

            // The side panel is initialised before its toggle event is wired, and the initial
            // SetSidePanelVisible(true) animates it open.
            _sidePanel.Init();

            _sidePanel.OnVisibleToggled += ToggleSidePanelVisible;
            SetSidePanelVisible(true);

            _baseInited = true;
        }

        /// <summary>
        /// Dictionary.Add throws if the same well is added twice. Adding any well turns the entry
        /// screen off and shows the ruler and the side panel.
        /// </summary>
        public void AddWell(WellpathViewer well)
        {
            _uiComponents.Add(well, new UiComponents());
            _activeWellpathViewers.Add(well);
            SetHasContent(_activeWellpathViewers.HasAny());
        }


        /// <summary>
        /// Plots are removed through copies of the lists, because removal changes the live lists
        /// while they are being walked. The well's UiComponents entry is then removed from
        /// _uiComponents.
        /// </summary>
        public void RemoveWell(WellpathViewer well)
        {
            // A well with no entry skips the plot cleanup but is still removed from the active
            // list, and the content state is updated.
            if (_uiComponents.TryGetValue(well, out UiComponents components))
            {
                foreach (var graph in components.LogGraphs.ToArray())
                    RemoveBarPlot(well, graph, components);

                // Pie charts and scatter plots are closed rather than removed here; the OnClose
                // handlers set when they were added return them to their pools and drop them from
                // the lists.
                foreach (var widget in components.PieCharts.ToArray())
                    widget.Close();

                foreach (var plot in components.ScatterPlots.ToArray())
                    plot.Close();
            }

            _uiComponents.Remove(well);
            _activeWellpathViewers.Remove(well);
            RefreshRelativeGraphOptions();
            SetHasContent(_activeWellpathViewers.Any());
        }

        /// <summary>
        /// Counts graphs across all wells, by item type, and tells the taskbar which relative-scale
        /// toggles apply; a toggle applies only where more than one graph would share the scale.
        /// Each PorPerm flag also needs more than one graph whose first selected item is that
        /// quantity. Example: one PorPerm graph on helium porosity and one on summation porosity
        /// make porperm true, but each quantity count is 1, so all three PorPerm flags are false.
        /// </summary>
        public void RefreshRelativeGraphOptions()
        {
            bool Multiple(PlotItemType type)
            {
                return UiComponents.AllLogGraphs.Count(j => j.ItemType == type) > 1;
            }
            bool ContainsItemSelectionMultiple(IPlotItem item)
            {
                return UiComponents.AllLogGraphs.Count(graph => Equals(graph.Selection?.FirstOrDefault(), item)) > 1;
            }
            
            var elements = Multiple(PlotItemType.TraceElement);
            var ratios = Multiple(PlotItemType.RatioElement);
            var molecules = Multiple(PlotItemType.MajorElement);
            var minerals = Multiple(PlotItemType.Mineral);
            var gammas = Multiple(PlotItemType.Gamma);
            var porperm = Multiple(PlotItemType.PorPerm);
            var porpermHelPor = porperm && ContainsItemSelectionMultiple(PorPermLibrary.HeliumPorosity);
            var porpermSumPor = porperm && ContainsItemSelectionMultiple(PorPermLibrary.SummationPorosity);
            var porpermHorPerm = porperm && ContainsItemSelectionMultiple(PorPermLibrary.BestHorizontalPermeability);
            
            // _taskbarUi is still null before Init, so a call made before Init skips the taskbar
            // update.
            _taskbarUi?.SetHasMultipleGraphs(elements, ratios, molecules, minerals, gammas, porpermHelPor, porpermSumPor, porpermHorPerm);
        }


        /// <summary>
        /// Stores the handler and the taskbar, runs the one-time base setup, clears all wells and
        /// plots, and applies the current theme. Calling it again resets the content without
        /// rebuilding the pools; _viewHandler reaches the entry screen only on the first call,
        /// through InitBase.
        /// </summary>
        public void Init(WellpathViewHandler viewHandler, WellpathTaskbar taskbarUi)
        {
            _viewHandler = viewHandler;
            _taskbarUi = taskbarUi;
            InitBase();
            ResetView();
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return;

            void ResetView()
            {
                _activeWellpathViewers.Clear();
                // Must run before _uiComponents.Clear, because it walks that map to find the plots
                // to return to the pools.
                ClearUsedUiComponents();
                _uiComponents.Clear();
                RefreshRelativeGraphOptions();
                SetHasContent(_activeWellpathViewers.Any());
            }            
        }

        public void OnEnterView()
        {
            // The minimap renders into the side panel only while this view is active; OnExitView
            // sets the target back to null.
            MapManager.Instance.MiniMap.SetRenderTarget(_sidePanel.MinimapUi);
        }

        public void OnExitView()
        {
            MapManager.Instance.MiniMap.SetRenderTarget(null);

            // Popups and the tooltip are hidden without animation so they do not linger over the
            // next view.
            var popups = new PopupPanel[] { CuttingsPlotSourcePopup, GraphOptionsPopup, OptionsPopup };
            foreach (PopupPanel popup in popups)
            {
                popup.HideImmediate();    
            }
            _xrfTooltip.HideImmediate();
        }

        /// <summary>
        /// The current theme. The ruler pool's second delegate reads it when it hands out a
        /// segment, so segments pick up later theme changes.
        /// </summary>
        private IUiStyle _style;


        /// <summary>
        /// Pushes the style to the entry screen, gradients, ruler, graphs, tooltip and side panel.
        /// Bar plot graphs are found with includeInactive set to true, so hidden graphs under this
        /// transform are themed as well.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            _style = style;
            _entryScreen.SetTheme(style);

            _topGradient.color = style.UiLight.Alpha(0.4f);
            _bottomGradient.color = style.UiDark.Alpha(0.4f);

            _scaleLabel.StyleTextKeepSize();

            foreach (RulerSegment segment in _activeRulerSegments)
                segment.SetTheme(style);
            
            // The pointer segment is not in _activeRulerSegments, so it is themed on its own.
            _pointerRulerSegment.SetTheme(style);
            
            _rulerBackLine.color = style.IconColor;
            _rulerFill.color = style.UiDark.Alpha(0.2f);

            foreach (BarPlotGraph graph in transform.GetComponentsInChildren<BarPlotGraph>(true))
                graph.SetTheme(style);

            _xrfTooltip.SetTheme(style);
            
            _sidePanel.SetTheme(style);
        }

        #region Ruler

        /// <summary>
        /// Switches the ruler to labels placed at given world heights instead of depth ticks; the
        /// redraw happens in the next Refresh.
        /// </summary>
        public void SetFlatOnState(RulerPoint[] rulerLabels)
        {
            _flatOnTop = true;
            _rulerLabels = rulerLabels;
            Dirty();
        }

        public void SetLinearState()
        {
            _flatOnTop = false;
            Dirty();
        }


        /// <summary>
        /// Each frame the pointer segment is moved to the depth under the mouse, with thickness 2.
        /// It is hidden whenever TryDrawSegment refuses, meaning the depth is outside the last
        /// capped range or the position is outside the ruler bounds. These bounds and that range
        /// come from the last linear Refresh.
        /// </summary>
        private void Update()
        {
            if (!_baseInited)
                return;

            if (!TryDrawSegment(_pointerRulerSegment, _rulerBounds, WellNav.ScreenPositionToUtmDepth(UnityEngine.Input.mousePosition), 2))
                _pointerRulerSegment.SetActive(false);
        }

        private Pool<RulerSegment> _rulerSegmentPool;
        
        /// <summary>
        /// Most changes call this instead of Refresh, so the redraw runs on the next frame after
        /// the changes of the current one.
        /// </summary>
        public void Dirty()
        {
            InputHandler.Instance.CallNextFrameId("ScreenOverlay_Refresh", Refresh);
        }

        /// <summary>
        /// Written only by the linear branch of Refresh and read by TryDrawSegment and Update; in
        /// flat mode they keep their last linear values.
        /// </summary>
        private RectBounds _rulerBounds;
        private FloatRange _cappedRulerRange;
        private bool _refreshSubscribed;

        /// <summary>
        /// Applies the relative scales and redraws every graph when there is plottable data and at
        /// least one graph. It then returns every ruler segment to the pool and rebuilds the ruler,
        /// either as flat labels or as depth ticks.
        /// </summary>
        private void Refresh()
        {
            if (HasPlottableData && UiComponents.AllLogGraphs.Count > 0)
            {
                TryRefreshRelativeGraphs(_relativeGraphs.Elements, _relativeGraphs.Molecules, _relativeGraphs.ElementRatios, _relativeGraphs.Minerals, _relativeGraphs.Gamma, _relativeGraphs.PorpermHelPor, _relativeGraphs.PorpermSumPor, _relativeGraphs.PorpermHorPerm);

            
                // For each setting, every graph matching its restriction is locked to the largest
                // auto-scale upper bound in its group when IsOn, and set back to dynamic scaling
                // otherwise. Example: two trace-element graphs auto-scaling to 120 and 300 ppm,
                // with Elements on, both lock to 300.
                void TryRefreshRelativeGraphs(params RelativeGraphSettings.Graphs[] graphSettings)
                {
                    foreach (RelativeGraphSettings.Graphs settings in graphSettings)
                    {
                        foreach (BarPlotGraph graph in GetGraphs(settings.Restrictions))
                        {
                            if (settings.IsOn)
                            {
                                BarPlotGraph[] graphs = GetGraphs(settings.Restrictions).ToArray();
                                float maxScale = GetGraphsMaxScale(graphs, settings.Restrictions.Type);
                                graph.SetLockedScale(maxScale);
                            }
                            else
                            {
                                graph.SetDynmicScaling();
                            }
                        }
                    }
                }
           
                // Redraws after all scales are set, so each graph draws with its final scale.
                foreach (BarPlotGraph graph in UiComponents.AllLogGraphs)
                    graph.RedrawAllPlots();
            }
            
            
            // Segments are returned before the list is cleared; the pointer segment is not in this
            // list and stays in place.
            foreach (RulerSegment segment in _activeRulerSegments)
                _rulerSegmentPool.Return(segment);
            _activeRulerSegments.Clear();

            // In flat mode each ruler label gets one segment at its world height, and Refresh
            // returns without drawing depth ticks.
            if (_flatOnTop)
            {
                foreach (var tLabel in _rulerLabels)
                {
                    RulerSegment segment = _rulerSegmentPool.Get();
                    _activeRulerSegments.Add(segment);
                    segment.Init(tLabel.Label);
                    // Only Y is set; X keeps the position given by the container's horizontal
                    // anchoring.
                    segment.Container.position = new Vector2(segment.Container.position.x, WellNav.WorldYToScreenY(tLabel.WorldY));
                    segment.SetActive(true);
                }

                return;
            }
            
            
            // Linear mode recomputes the ruler bounds and the visible depth range each time, since
            // the camera or the layout may have changed.
            _rulerBounds = _mainRulerContainer.GetRectBounds();
            _cappedRulerRange = GetVisibleRange(_rulerBounds);
            
            // Depth zero is drawn with thickness 2 when it is visible, so it stands out from the
            // ordinary ticks.
            TryDrawSegment(_rulerBounds, 0, 2);

            foreach (float tick in _cappedRulerRange.GetRoundedTicks(12))
            {
                // The first tick above zero ends both the loop and Refresh.
                if (tick > 0)
                    return;
                
                TryDrawSegment(_rulerBounds, tick);
            }
            
            return;

            // Takes the depths under the left-top and left-bottom corners of the bounds, the
            // bottom one passed first. When no well is given it uses the wellpath camera; this
            // call passes none.
            FloatRange GetVisibleRange(RectBounds rectBounds, WellpathViewer well = null)
            {
                if (well != null)
                {
                    var maxDepth = well.ScreenPositionToUtmDepth(rectBounds.LeftTop);
                    var minDepth = well.ScreenPositionToUtmDepth(rectBounds.LeftBottom);
                    return new FloatRange(minDepth, maxDepth);
                }
                
                {
                    var maxDepth = WellNav.ScreenPositionToUtmDepth(rectBounds.LeftTop);
                    var minDepth = WellNav.ScreenPositionToUtmDepth(rectBounds.LeftBottom);
                    return new FloatRange(minDepth, maxDepth);
                }
            }
        }

        /// <summary>
        /// Overload that takes a fresh pooled segment; the main method adds that segment to
        /// _activeRulerSegments, so the next Refresh returns it.
        /// </summary>
        private void TryDrawSegment(RectBounds bounds, float utmDepth, float thickness = 1, bool force = false)
        {
            TryDrawSegment(null, bounds, utmDepth, thickness, force);
        }
        
        /// <summary>
        /// Returns false without drawing when the depth is outside _cappedRulerRange, below the
        /// bottom of the bounds, or within the top 20 units; force skips all three checks. A passed
        /// segment is reused and not added to _activeRulerSegments. The label is the absolute depth
        /// rounded to two places; for example, -1523.456 shows as 1523.46.
        /// </summary>
        private bool TryDrawSegment(RulerSegment? segmentNullable, RectBounds bounds, float utmDepth, float thickness = 1, bool force = false)
        {
            if (!_baseInited)
            {
                Debug.LogError("Trying to draw ruler segment before initialization");
                return false;
            }
            
            if (!force)
            {
                if (!_cappedRulerRange.Includes(utmDepth)) 
                    return false;
            }

            float screenPos = WellNav.UtmDepthToScreenPosition(utmDepth);
            
            if (!force)
            {
                if (bounds.Bottom > screenPos)
                    return false;
                if (bounds.Top - 20 < screenPos)
                    return false;
            }

            // A nullable struct: a passed segment is used as is, and otherwise a new one comes
            // from the pool.
            RulerSegment segment = segmentNullable ?? _rulerSegmentPool.Get();
            if (segmentNullable == null)
                _activeRulerSegments.Add(segment);
            segment.Init($"{Math.Abs(Math.Round(utmDepth, 2))}", thickness);
            segment.Container.position = new Vector2(segment.Container.position.x, screenPos);
            segment.SetActive(true);
            return true;
        }

        #endregion
        


        #region Log Plots

        /// <summary>
        /// Builds graphs from saved models; none of them takes the selection input.
        /// </summary>
        public void AddBarPlots(WellpathViewer well, LogGraphModel[] plotModels)
        {
            foreach (LogGraphModel model in plotModels)
                AddBarPlots(well, model, targetInput: false);
        }

        /// <summary>
        /// Builds the graph and then applies the model's settings; the null-conditional makes a
        /// failed add return null.
        /// </summary>
        public BarPlotGraph AddBarPlots(WellpathViewer well, LogGraphModel model, bool targetInput)
        {
            return AddBarPlots(well, model.plotSource, targetInput)?.SetSettings(model, targetInput);
        }

        /// <summary>
        /// If Init throws, the graph is removed again and null is returned, so a broken source
        /// never leaves a half-built graph in the lists. A graph added without saying otherwise
        /// (from the well label) takes the selection input, so its items can be picked at once.
        /// </summary>
        public BarPlotGraph AddBarPlots(WellpathViewer well, PlotSource plotSource, bool targetInput = true)
        {
            BarPlotGraph graph = _barPlotGraphPool.Get();
            UiComponents components = _uiComponents[well];

            try
            {
                // Init runs before the graph joins the well's list; if it throws, the catch below
                // removes it again.
                graph.Init(well, plotSource, targetInput);
                components.LogGraphs.Add(graph);

                switch (plotSource.ItemType)
                {
                    case PlotItemType.Composite:
                        break;
                    
                    // PorPerm graphs also refresh the taskbar options on selection change, since
                    // the PorPerm flags depend on each graph's first selected item.
                    case PlotItemType.PorPerm:
                        graph.OnSelectionChanged += RefreshRelativeGraphOptions;
                        break;
                }

                // Every selection change schedules a redraw, so relative scales and the ruler stay
                // current.
                graph.OnSelectionChanged += Dirty;

                // Closing the graph from its own UI removes it through RemoveBarPlot, which also
                // updates the taskbar options.
                graph.OnRemove += () => RemoveBarPlot(well, graph);
                graph.gameObject.SetActive(true);
                RefreshRelativeGraphOptions();
            }
            catch (Exception e)
            {
                RemoveBarPlot(well, graph, components);
                Debug.LogError($"Failed adding bar plot for well: {well}. Source: {plotSource}\n{e}");
                return null;
            }

            Dirty();


            return graph;
        }
        
        /// <summary>
        /// shiftPosition is stored inverted as model.ApplyPosition before each chart is added.
        /// </summary>
        public void AddPieCharts(WellpathViewer well, PieChartModel[] models, bool shiftPosition = true)
        {
            foreach (PieChartModel model in models)
            {
                model.ApplyPosition = !shiftPosition;
                AddPieChart(well, model);
            }
        }

        public PieChartWidget AddPieChart(WellpathViewer well, PieChartModel model)
        {
            return AddPieChart(well, model.plotSource)?.SetSettings(model);
        }
        
        /// <summary>
        /// Returns null for a well with no plottable data, so callers chain with the
        /// null-conditional.
        /// </summary>
        public PieChartWidget AddPieChart(WellpathViewer well, PlotSource source)
        {
            if (!well.HasPlottableData)
                return null;

            PieChartWidget widget = _pieChartWidgetPool.Get();
            widget.InitPieChartWidget(well, source);
            widget.Open();

            UiComponents components = _uiComponents[well];
            
            components.PieCharts.Add(widget);
            // Charts cascade from the well label: the offset is the chart count after adding,
            // times 20. Example: a well's third chart gets offset 60 and is placed 160 units right
            // of and 260 below the label.
            float offset = components.PieCharts.Count * 20;
            var pos = (Vector2)(well.Label.RectTr.position + new Vector3(100 + offset, -200 - offset));
            widget.RectTr.position = pos;

            // Assigned rather than added, so a widget reused from the pool drops the handler it
            // had for its previous well.
            widget.OnClose = () => RemoveWelltopPieChart(well, widget);
            
            // The bounds check runs on the next frame, after layout has taken the new position.
            InputHandler.Instance.CallNextFrame(() => widget.DirtyKeepInBounds());
            return widget;
        }

        public void AddScatterPlots(WellpathViewer well, ScatterPlotModel[] models, bool shiftPosition = true)
        {
            foreach (ScatterPlotModel model in models)
            {
                model.ApplyPosition = !shiftPosition;
                AddScatterPlot(well, model, false, false);
            }
        }
        
        public ScatterPlotWidget AddScatterPlot(WellpathViewer well, ScatterPlotModel model, bool targetInputX, bool targetInputY)
        {
            return AddScatterPlot(well, model.plotSourceX, model.plotSourceY, targetInputX, targetInputY)?.SetSettings(model);
        }
        
        /// <summary>
        /// Both axes plot the one source. Added without saying otherwise (from the well label), the
        /// x axis takes the selection input, since one input serves one target at a time.
        /// </summary>
        public ScatterPlotWidget AddScatterPlot(WellpathViewer well, PlotSource source, bool targetInputX = true, bool targetInputY = false)
        {
            return AddScatterPlot(well, source, source, targetInputX, targetInputY);
        }
        
        public ScatterPlotWidget AddScatterPlot(WellpathViewer well, PlotSource sourceX, PlotSource sourceY, bool targetInputX, bool targetInputY)
        {
            if (!well.HasPlottableData)
                return null;

            ScatterPlotWidget widget = _scatterPlotWidgetPool.Get();
            widget.InitScatterPlot(well, sourceX, sourceY, targetInputX, targetInputY);
            widget.Open();

            UiComponents components = _uiComponents[well];
            
            components.ScatterPlots.Add(widget);
            float offset = components.ScatterPlots.Count * 20;
            var pos = (Vector2)(well.Label.RectTr.position + new Vector3(100 + offset, -200 - offset));
            widget.RectTr.position = pos;

            widget.OnClose = null;
            widget.OnClose += () => RemoveScatterPlot(well, widget);
            
            InputHandler.Instance.CallNextFrame(() => widget.DirtyKeepInBounds());
            return widget;
        }

        /// <summary>
        /// Looks up the well's components when none are passed. The graph goes back to the pool
        /// only while it is active, so a graph already returned (and so hidden) is not returned
        /// twice. Removing it from LogGraphs also removes it from AllLogGraphs through the list's
        /// callbacks.
        /// </summary>
        private void RemoveBarPlot(WellpathViewer well, BarPlotGraph graph, UiComponents components = null)
        {
            if (components == null)
                _uiComponents.TryGetValue(well, out components);

            if (graph.gameObject.activeSelf)
                _barPlotGraphPool.Return(graph);

            if (components != null)
                components.LogGraphs.Remove(graph);
            
            RefreshRelativeGraphOptions();
        }

        /// <summary>
        /// A widget no longer in AllPieCharts has already been removed, so a repeated OnClose does
        /// nothing.
        /// </summary>
        private void RemoveWelltopPieChart(WellpathViewer well, PieChartWidget widget, UiComponents components = null)
        {
            if (!UiComponents.AllPieCharts.Contains(widget))
                return;

            if (components == null)
                _uiComponents.TryGetValue(well, out components);

            _pieChartWidgetPool.Return(widget);

            if (components != null)
                components.PieCharts.Remove(widget);

        }
        
        private void RemoveScatterPlot(WellpathViewer well, ScatterPlotWidget widget, UiComponents components = null)
        {
            if (!UiComponents.AllScatterPlots.Contains(widget))
                return;

            if (components == null)
                _uiComponents.TryGetValue(well, out components);

            _scatterPlotWidgetPool.Return(widget);

            if (components != null)
                components.ScatterPlots.Remove(widget);

            // The scatter widget is cleared after it goes back to the pool, so its next use starts
            // empty.
            widget.Clear();
        }


        /// <summary>
        /// Collects bar-plot settings from every other active well that this well can plot within
        /// its range. Settings equal to ones already on this well are skipped, and the rest have
        /// their sources mapped to this well's closest log source. The skip check compares settings
        /// before that mapping. Wells with nothing left are not added to the map.
        /// </summary>
        public Dictionary<WellpathViewer, LogGraphModel[]> GetOtherWellsPlots(WellpathViewer well)
        {
            var skipPlots = _uiComponents[well].LogGraphs.Select(g => g.GetSettings()).ToArray();

            Dictionary<WellpathViewer, LogGraphModel[]> map = new Dictionary<WellpathViewer, LogGraphModel[]>();
            foreach (WellpathViewer activeWell in _activeWellpathViewers)
            {
                if (well == activeWell) continue;

                LogGraphModel[] models = _uiComponents[activeWell].LogGraphs
                    .Where(graph =>
                        // ignore graphs that aren't in the plottable range of the active selected well
                        well.HasSource(graph.Source, considerLengthRange: true))
                    .Select(g => g.GetSettings())
                        .Where(model => !skipPlots.Contains(model))
                    .Select(model =>
                    {
                        // convert source back to "universal" source
                        model.plotSource = well.GetClosestLogSource(model.plotSource);
                        return model;
                    })
                    .ToArray();

                if (models.HasContent())
                    map.Add(activeWell, models);
            }

            return map;
        }
        
        /// <summary>
        /// Same as GetOtherWellsPlots for scatter plots; both axis sources must be in this well's
        /// range, and both are mapped to its closest log sources.
        /// </summary>
        public Dictionary<WellpathViewer, ScatterPlotModel[]> GetAllCurrentScatterPlots(WellpathViewer well)
        {
            var skipPlots = _uiComponents[well].ScatterPlots.Select(g => g.GetSettings()).ToArray();
            
            Dictionary<WellpathViewer, ScatterPlotModel[]> map = new Dictionary<WellpathViewer, ScatterPlotModel[]>();
            foreach (WellpathViewer activeWell in _activeWellpathViewers)
            {
                if (well == activeWell)
                    continue;

                ScatterPlotModel[] models = _uiComponents[activeWell].ScatterPlots
                    .Where(p => 
                        
                        // ignore graphs that aren't in the plottable range of the active selected well
                        well.HasSource(p.TargetX.Source, true) &&
                        well.HasSource(p.TargetY.Source, true))
                    .Select(p => p.GetSettings())
                    .Where(g => !skipPlots.Contains(g))
                    .Select(model =>
                    {
                        // convert source back to "universal" source
                        model.plotSourceX = well.GetClosestLogSource(model.plotSourceX);
                        model.plotSourceY = well.GetClosestLogSource(model.plotSourceY);
                        return model;
                    })
                    .ToArray();

                if (models.HasContent())
                    map.Add(activeWell, models);
            }

            return map;
        }

        /// <summary>
        /// Same as GetOtherWellsPlots for pie charts, checked and mapped on the single plot source.
        /// </summary>
        public Dictionary<WellpathViewer, PieChartModel[]> GetAllCurrentPiePlots(WellpathViewer well)
        {
            var skipPlots = _uiComponents[well].PieCharts.Select(g => g.GetSettings()).ToArray();
            
            Dictionary<WellpathViewer, PieChartModel[]> map = new Dictionary<WellpathViewer, PieChartModel[]>();
            foreach (WellpathViewer activeWell in _activeWellpathViewers)
            {
                if (well == activeWell)
                    continue;

                PieChartModel[] models = _uiComponents[activeWell].PieCharts
                    .Where(p => well.HasSource(p.PlotSource, true)) // ignore graphs that aren't in the plottable range of the active selected well
                    .Select(p => p.GetSettings())
                    .Where(g => !skipPlots.Contains(g))
                    .Select(model =>
                    {
                        // convert source back to "universal" source
                        model.plotSource = well.GetClosestLogSource(model.plotSource);
                        return model;
                    })
                    .ToArray();

                if (models.HasContent())
                    map.Add(activeWell, models);
            }
            
            return map;
        }
        #endregion


        #region Relative Log Plots

        /// <summary>
        /// Records IsOn for the matching setting. Turning it off sets dynamic scaling on the
        /// matching graphs at once; turning it on leaves the locking to the next Refresh. With a
        /// null restriction item, GetSettings returns the first setting of that type; for PorPerm
        /// that is the helium-porosity one.
        /// </summary>
        public void SetRelativeGraphs(bool relative, RelativeGraphSettings.RestrictionSettings restriction)
        {
            RelativeGraphSettings.Graphs graphSetting = _relativeGraphs.GetSettings(restriction.Type, restriction.Item);
            graphSetting.IsOn = relative;

            var graphs = GetGraphs(graphSetting.Restrictions);
            foreach (BarPlotGraph graph in graphs)
            {
                if (!relative)
                    graph.SetDynmicScaling();
            }
            Dirty();
        }
        
        /// <summary>
        /// Returns the largest current auto-scale upper bound among the graphs. With no graphs it
        /// returns the unit maximum for the fallback type; types without a case, such as PorPerm or
        /// Composite, throw NotSupportedException.
        /// </summary>
        private float GetGraphsMaxScale(BarPlotGraph[] graphs, PlotItemType fallbackType)
        {
            if (graphs.HasContent())
                return graphs.Select(g => g.CurrentAutoScale.To).Max();

            UnitType GetUnit()
            {
                switch (fallbackType)
                {
                    case PlotItemType.TraceElement:
                        return UnitType.Ppm;
                    case PlotItemType.RatioElement:
                        return UnitType.Ratio;
                    case PlotItemType.MajorElement:
                    case PlotItemType.Mineral:
                    case PlotItemType.Lithotype:
                    case PlotItemType.Organic:
                        return UnitType.Percentage;
                    case PlotItemType.Gamma:
                        return UnitType.Gapi;
                    default:
                        throw new NotSupportedException();
                }
            }

            return PlotUtility.UnitMaxValue(GetUnit());
        }

        /// <summary>
        /// Yields lazily over all wells' graphs of the restriction's type. When Item is set, it
        /// keeps only graphs whose first selected item equals it.
        /// </summary>
        private IEnumerable<BarPlotGraph> GetGraphs(RelativeGraphSettings.RestrictionSettings restrictions)
        {
            foreach (BarPlotGraph graph in UiComponents.AllLogGraphs)
            {
                if (restrictions.Type == graph.ItemType)
                {
                    if (restrictions.Item != null && !Equals(restrictions.Item, graph.Selection?.FirstOrDefault()))
                        continue;

                    yield return graph;
                }
            }
        }

        #endregion


        #region SidePanel

        /// <summary>
        /// Starts false, but InitBase calls SetSidePanelVisible(true), so the panel opens on first
        /// use.
        /// </summary>
        private bool _sidePanelVisible = false;

        private void ToggleSidePanelVisible() => SetSidePanelVisible(!_sidePanelVisible);

        /// <summary>
        /// Switches the panel's visuals at once, then tweens its width from the current value to
        /// OpenWidth or 0 over 0.2 seconds. The main container's left offset follows the same
        /// value, so the content area narrows beside the panel.
        /// </summary>
        private void SetSidePanelVisible(bool visible)
        {
            _sidePanelVisible = visible;

            _sidePanel.SetVisibleVisuals(visible);
            
            DOTween.To(() => _sidePanel.RectTr.sizeDelta.x, x =>
            {
                _sidePanel.RectTr.sizeDelta = Vector2.right * x;
                _mainContainer.offsetMin = Vector2.right * x;
            }, visible ? _sidePanel.OpenWidth : 0, 0.2f);
        }

        #endregion

        
        /// <summary>
        /// Null prefs, or FullViewBuild, first removes the current plots; null prefs then returns.
        /// Panel state and visible sections apply at once. Plots and widget properties are rebuilt
        /// by a coroutine started on InputHandler, spread over several frames.
        /// </summary>
        public void ApplySettings(WellViewPreferences prefs)
        {
            if (prefs?.FullViewBuild ?? true)
                ClearUsedUiComponents();

            if (prefs == null)
                return;

            SetSidePanelVisible(prefs.SidePanelOpen);
            _sidePanel.UpdateVisibleSections(!prefs.HideFilters, !prefs.HideMinimap);
            
            LogPrefs logs = prefs.Logs;
            InputHandler.Instance.StartCoroutine(StartSetup());
            // Runs before the coroutine adds anything, so it reflects the cleared state; each
            // added bar plot refreshes the options again.
            RefreshRelativeGraphOptions();

            IEnumerator StartSetup()
            {
                yield return new WaitForEndOfFrame();

                WellpathViewer GetWell(Guid id)
                {
                    // Wells are matched by wellbore ContentId. A missing well is logged and
                    // returns null, and the caller skips that model.
                    WellpathViewer well = _activeWellpathViewers.FirstOrDefault(w => w.Wellbore.ContentId.Equals(id));

                    if (well == null)
                        Debug.LogError($"Can't find wellbore match from id: {id}");

                    return well;
                }

                BarPlotGraph AddBarPlotGraphs(LogGraphModel model, WellpathViewer well, bool isSelectionTarget)
                {
                    try
                    {
                        return AddBarPlots(well, model, isSelectionTarget);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Failed creating bar plot. Well: {well}. Source: {model.plotSource}. {e}");
                        return null;
                    }
                }
                
                // With no plottable well or no log prefs nothing is rebuilt. The widgets container
                // is hidden during the build so pie and scatter widgets do not show half set up,
                // and it is shown again at the end.
                if (HasPlottableData && logs != null)
                {
                    _widgetsContainer.gameObject.SetActive(false);

                    yield return new WaitForEndOfFrame();
                    
                    if (prefs.FullViewBuild)
                    {
                        if (logs.LogGraphs.HasContent())
                        {
                            for (var i = 0; i < logs.LogGraphs.Length; i++)
                            {
                                LogGraphModel model = logs.LogGraphs[i];
                                WellpathViewer well = GetWell(model.WellboreId);
                                if (well == null)
                                    continue;

                                // A bar plot becomes the selection target when its position in the
                                // saved list equals the index saved for its item type. Example:
                                // TargetBarPlotIndices {TraceElement: 2} makes only
                                // logs.LogGraphs[2] the target. GetPreferences writes these
                                // indices in the same order as the saved list.
                                bool isSelectionTarget = logs.TargetBarPlotIndices != null && logs.TargetBarPlotIndices.TryGetValue(model.plotSource.ItemType, out int index) && index == i;
                                BarPlotGraph g = AddBarPlotGraphs(model, well, isSelectionTarget);

                                if (g != null)
                                    g.SetSettings(model, isSelectionTarget);

                                // One graph is built per frame, which spreads the setup cost over
                                // frames.
                                yield return new WaitForEndOfFrame();
                            }
                        }

                        if (logs.PieCharts.HasContent())
                        {
                            foreach (PieChartModel model in logs.PieCharts)
                            {
                                WellpathViewer well = GetWell(model.WellboreId);
                                if (well == null)
                                    continue;

                                try
                                {
                                    AddPieChart(well, model.plotSource).SetSettings(model);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError($"Failed creating pie plot. Well: {well}. Source: {model.plotSource}. {e}");
                                }

                                yield return new WaitForEndOfFrame();
                            }
                        }

                        if (logs.ScatterPlots.HasContent())
                        {
                            for (var i = 0; i < logs.ScatterPlots.Length; i++)
                            {
                                ScatterPlotModel model = logs.ScatterPlots[i];
                                ScatterPlotModel model2 = model;
                                var well = GetWell(model2.WellboreId);
                                if (well == null)
                                    continue;

                                // The x and y target flags use the same saved-index rule as bar
                                // plots, each with its own index map.
                                bool isTargetX = logs.TargetScatterPlotXIndices != null && logs.TargetScatterPlotXIndices.TryGetValue(model.plotSourceX.ItemType, out int indexX) && indexX == i;
                                bool isTargetY = logs.TargetScatterPlotYIndices != null && logs.TargetScatterPlotYIndices.TryGetValue(model.plotSourceY.ItemType, out int indexY) && indexY == i;

                                try
                                {
                                    ScatterPlotWidget widget = AddScatterPlot(well, model2.plotSourceX, model2.plotSourceY, isTargetX, isTargetY);
                                    widget?.SetSettings(model2);
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError($"Failed creating scatter plot. Well: {well}. Source x: {model.plotSourceX}. Sorce y: {model.plotSourceY}. {e}");
                                }
                            }
                        }


                    }

                    // Widget properties are restored per item type, one per frame; types with no
                    // matching widget are skipped.
                    if (logs.InputWidgetPrefs != null)
                    {
                        foreach (KeyValuePair<PlotItemType,IWidgetPrefs> kvp in logs.InputWidgetPrefs)
                        {
                            if (_selectionWidgets.TryGetWidget(kvp.Key, out ISelectionWidget widget))
                            {
                                widget.Widget.SetProperties(kvp.Value);
                            }

                            yield return new WaitForEndOfFrame();    
                        }
                    }

                    _widgetsContainer.gameObject.SetActive(true);
                }
            }

        }

        /// <summary>
        /// Always writes the side-panel state. Only with fullViewBuild does it also write widget
        /// prefs, plot settings and selection-target indices into target.Logs, creating Logs if
        /// needed. A closed widget contributes its default prefs instead of its current ones.
        /// </summary>
        public WellViewPreferences GetPreferences(WellViewPreferences target, bool fullViewBuild)
        {
            IWidgetPrefs GetWidgetPrefs(UiWidget widget) => widget.IsOpen ? widget.GetCurrentPrefs() : widget.GetDefaultPrefs();

            target.SidePanelOpen = _sidePanelVisible;
            target.HideFilters = !_sidePanel.ShowFilters;
            target.HideMinimap = !_sidePanel.ShowMinimap;

            if (fullViewBuild == false)
                return target;

            LogPrefs logs = target.Logs ??= new();

            logs.InputWidgetPrefs = new Dictionary<PlotItemType, IWidgetPrefs>
            {
                { PlotItemType.TraceElement, GetWidgetPrefs(_periodicTableWidget) },
                { PlotItemType.MajorElement, GetWidgetPrefs(_moleculesWidget) },
                { PlotItemType.RatioElement, GetWidgetPrefs(_elementRatioWidget) },
                { PlotItemType.Mineral, GetWidgetPrefs(_mineralsWidget)},
                { PlotItemType.Lithotype, GetWidgetPrefs(_lithotypesWidget)},
                { PlotItemType.PorPerm, GetWidgetPrefs(_porPermWidget)},
                { PlotItemType.Composite, GetWidgetPrefs(_compositeWidget)}
            };
            logs.SelectedMineralgySection = _mineralsWidget.ActiveFilter;
            
            // The saved order follows AllLogGraphs; the target indices below are positions in this
            // same order.
            logs.LogGraphs = UiComponents.AllLogGraphs.Select(g =>
            {
                return g.GetSettings();
            }).ToArray();
            
            logs.PieCharts = UiComponents.AllPieCharts.Select(p => p.GetSettings()).ToArray();
            logs.ScatterPlots = UiComponents.AllScatterPlots.Select(s => s.GetSettings()).ToArray();

            ISelectionTarget[] allBarPlots = UiComponents.AllLogGraphs.Cast<ISelectionTarget>().ToArray();
            ISelectionTarget[] allScatterPlotTargetXs = UiComponents.AllScatterPlots.Select(sp => sp.TargetX).ToArray();
            ISelectionTarget[] allScatterPlotTargetYs = UiComponents.AllScatterPlots.Select(sp => sp.TargetY).ToArray();
            
            // Maps each item type to the position of the target the selection widgets currently
            // use. Dictionary.Add throws if two targets of one type are users, so at most one user
            // per type is expected.
            Dictionary<PlotItemType, int> GetTargetIndices(ISelectionTarget[] availableTargets)
            {
                var dictionary = new Dictionary<PlotItemType, int>();
                
                for (var i = 0; i < availableTargets.Length; i++)
                {
                    ISelectionTarget graph = availableTargets[i];

                    if (_selectionWidgets.IsUser(graph))
                    {
                        var value = i;
                        dictionary.Add(graph.Source.ItemType, value);
                    }
                }

                return dictionary;
            }
            
            logs.TargetBarPlotIndices = GetTargetIndices(allBarPlots);
            logs.TargetScatterPlotXIndices = GetTargetIndices(allScatterPlotTargetXs);
            logs.TargetScatterPlotYIndices = GetTargetIndices(allScatterPlotTargetYs);

            return target;
        }


        /// <summary>
        /// Shows the entry screen when empty, and the side panel and ruler otherwise. Going empty
        /// also reinitialises the entry screen and closes every selection widget, and a redraw is
        /// always scheduled.
        /// </summary>
        public void SetHasContent(bool hasContent)
        {
            _entryScreen.gameObject.SetActive(!hasContent);
            _sidePanel.gameObject.SetActive(hasContent);
            _mainRulerContainer.parent.gameObject.SetActive(hasContent);
            if (hasContent == false)
            {
                _entryScreen.Init();
                CloseAllSelectionWidgets();
            }

            Dirty();
        }
        
        /// <summary>
        /// True when the well has at least one bar plot, pie chart or scatter plot; false for a
        /// well that was never added.
        /// </summary>
        public bool IsUsingLog(WellpathViewer well)
        {
            return _uiComponents.TryGetValue(well, out UiComponents c) && (c.LogGraphs.HasContent() || c.PieCharts.HasContent() || c.ScatterPlots.HasContent());
        }

        /// <summary>
        /// Does nothing unless the view is being exited; only then are plots returned, the map
        /// emptied, widgets closed and the entry screen cleared.
        /// </summary>
        public void Clear(bool isExiting)
        {
            if (isExiting == false)
                return;
            
            ClearUsedUiComponents();
            _uiComponents.Clear();
            RefreshRelativeGraphOptions();
            CloseAllSelectionWidgets();
            _entryScreen.Clear();
        }

        private void CloseAllSelectionWidgets()
        {
            _periodicTableWidget.Close();
            _elementRatioWidget.Close();
            _moleculesWidget.Close();
            _mineralsWidget.Close();
            _lithotypesWidget.Close();
            _porPermWidget.Close();
            _compositeWidget.Close();
        }

        /// <summary>
        /// Each list is copied before the loop, because removing or closing a plot changes the live
        /// list.
        /// </summary>
        private void ClearUsedUiComponents()
        {
            foreach (KeyValuePair<WellpathViewer, UiComponents> pair in _uiComponents)
            {
                
                foreach (BarPlotGraph plot in pair.Value.LogGraphs.ToArray())
                    RemoveBarPlot(pair.Key, plot, pair.Value);

                foreach (PieChartWidget widget in pair.Value.PieCharts.ToArray())
                    widget.Close();
                
                foreach (ScatterPlotWidget plot in pair.Value.ScatterPlots.ToArray())
                    plot.Close();
            }
        }

        /// <summary>
        /// Per-well lists whose add and remove callbacks mirror every item into static lists. The
        /// static lists give one flat view across all wells, used for relative scaling, saving and
        /// the pool-return guards. Being static, they are shared by every ScreenOverlay instance.
        /// </summary>
        public class UiComponents
        {
            public static readonly List<BarPlotGraph> AllLogGraphs = new();
            public readonly WatchableList<BarPlotGraph> LogGraphs = new(
                g => AllLogGraphs.Add(g),
                g => AllLogGraphs.Remove(g));
            
            public static readonly List<PieChartWidget> AllPieCharts = new();
            public readonly WatchableList<PieChartWidget> PieCharts = new(
                w => AllPieCharts.Add(w),
                w => AllPieCharts.Remove(w));
        
            public static readonly List<ScatterPlotWidget> AllScatterPlots = new();
            public readonly WatchableList<ScatterPlotWidget> ScatterPlots = new(
                w => AllScatterPlots.Add(w),
                w => AllScatterPlots.Remove(w));
        }
        
        /// <summary>
        /// Holds eight fixed relative-scale settings: five keyed by item type alone and three
        /// PorPerm ones keyed by quantity. All builds a new array on every read, in the order
        /// GetSettings searches; Reset turns every setting off.
        /// </summary>
        public class RelativeGraphSettings
        {
            public readonly Graphs Elements = new(new(PlotItemType.TraceElement));
            public readonly Graphs Molecules = new(new(PlotItemType.MajorElement));
            public readonly Graphs ElementRatios = new(new(PlotItemType.RatioElement));
            public readonly Graphs Minerals = new(new(PlotItemType.Mineral));
            public readonly Graphs Gamma = new(new(PlotItemType.Gamma));
            public readonly Graphs PorpermHelPor = new(new(PlotItemType.PorPerm, PorPermLibrary.HeliumPorosity));
            public readonly Graphs PorpermSumPor = new(new(PlotItemType.PorPerm, PorPermLibrary.SummationPorosity));
            public readonly Graphs PorpermHorPerm = new(new(PlotItemType.PorPerm, PorPermLibrary.BestHorizontalPermeability));

            public Graphs[] All => new[]
                                        {
                                            Elements, Molecules, ElementRatios, Minerals, 
                                            Gamma,
                                            PorpermHelPor, PorpermSumPor, PorpermHorPerm,
                                        };

            /// <summary>
            /// Returns the first setting in All order whose type matches and whose item equals the
            /// given one; a null item matches the first of that type, and no match returns null.
            /// </summary>
            public Graphs GetSettings(PlotItemType type, IPlotItem item)
            {
                foreach (Graphs setting in All)
                {
                    if (setting.Restrictions.Type == type)
                    {
                        if (item == null || Equals(setting.Restrictions.Item, item))
                            return setting;
                    }
                }

                return null;
            }

            public void Reset()
            {
                foreach (Graphs graph in All)
                    graph.IsOn = false;
            }

            public class Graphs
            {
                /// <summary>
                /// Read by Refresh: when true, the graphs matching Restrictions share one locked
                /// scale.
                /// </summary>
                public bool IsOn;
                public readonly RestrictionSettings Restrictions;

                public Graphs(RestrictionSettings restrictions) => Restrictions = restrictions;

                public override string ToString() => $"IsOn: {IsOn}, {Restrictions}";
            }

            public class RestrictionSettings
            {
                public readonly PlotItemType Type;
                public readonly IPlotItem Item;

                public RestrictionSettings(PlotItemType type, IPlotItem item = null)
                {
                    Type = type;
                    Item = item;
                }

                public override string ToString() => $"{Type}, {Item}";
            }
        }

    }
}
