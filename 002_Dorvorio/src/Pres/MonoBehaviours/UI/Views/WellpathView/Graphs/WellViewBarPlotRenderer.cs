/*
 * Renders one well-log track beside a wellpath view onto pooled PrimitiveCanvas instances. Axis
 * series are drawn as stacked bars, lines or points, depth ranges as filled or outlined bars with
 * name labels, and mixed models combine both; image models are handed to an ImagePlotRenderer.
 * UpdateGraphModel stores the model, builds scale controllers and legends, and draws. After that,
 * any change to settings, theme or scale calls Dirty, which queues DrawGraph for the next frame.
 * DrawGraph rebuilds the visible depth window from the mask rect, then picks a point stride and a
 * canvas count. It draws the data, the depth grid and the crossover shading, and updates the scale
 * labels. Init must run first, because it creates the pools that drawing relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EGIS.ShapeFileLib;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.Navigation;
using Dorvorio.Pres.MonoBehaviours.Navigation.NavigationHandlers;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Startup;
using PrimitiveUI;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// Pointer enter and exit make an instance the single static tooltip user, and only that
    /// instance shows the depth snap indicator.
    /// </summary>
    public class WellViewBarPlotRenderer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Legend items taken from the shared legend pool are parented here, one for each scale
        /// controller, while scales are displayed.
        /// </summary>
        [SerializeField] private RectTransform _graphLegendLayout;
        
        /// <summary>
        /// Data canvases in use during a draw. Drawing fills them in order and moves to the next
        /// one once the current canvas has more than _maxPointsPerCanvas primitives.
        /// </summary>
        private readonly List<PrimitiveCanvas> _activeCanvases = new List<PrimitiveCanvas>();
        [SerializeField] private Image _crossoverLegendBg;
        [SerializeField] private TMP_Text _crossoverLegendText;
        /// <summary>
        /// Primitive budget for each data canvas. For example, 14000 visible points give three
        /// canvases in GetNumberOfCanvases (14000, then 7500, then 1000, then -5500).
        /// </summary>
        private int _maxPointsPerCanvas = 6500;
        
        /// <summary>
        /// Receives the depth grid lines and the logarithmic grid lines. It is cleared together
        /// with the data canvases at the start of every draw.
        /// </summary>
        [Space] [SerializeField] private PrimitiveCanvas _gridCanvas;

        /// <summary>
        /// Receives the horizontal crossover fill lines. It is only active while a crossover colour
        /// is set.
        /// </summary>
        [SerializeField] private PrimitiveCanvas _crossColoringCanvas;
        
        /// <summary>
        /// Log-axis legend labels currently shown, kept so they can be returned to their pool and
        /// restyled on theme changes.
        /// </summary>
        private readonly HashSet<TMP_Text> _activeLegendLabels = new HashSet<TMP_Text>();
        /// <summary>
        /// Range name labels currently shown. Their colours are derived from range fills, so
        /// SetTheme keeps their colour when restyling them.
        /// </summary>
        private readonly HashSet<TMP_Text> _activeLabels = new HashSet<TMP_Text>();

        /// <summary>
        /// Replaced on every UpdateGraphModel with the model's graph type, or with Range when the
        /// model is null.
        /// </summary>
        private GraphType _renderingType = GraphType.Axis;
        /// <summary>
        /// Init wires OnAnyChange to Dirty, so any change to these settings queues a redraw.
        /// </summary>
        public readonly PlotSettings DrawSettings = new PlotSettings();
        
        private readonly List<GraphLegendUi> _activeGraphLegends = new List<GraphLegendUi>();

        /// <summary>
        /// One set for each axis series, holding normalized positions gathered in non-stacked mode.
        /// UpdateGraphModel resizes it to the series count, and each draw clears it before
        /// refilling.
        /// </summary>
        private readonly List<HashSet<Vector2>> _seriesPointsCache = new List<HashSet<Vector2>>();
        
        /// <summary>
        /// Outline vertices collected by DrawRangePlot: two for each visible range, at its right
        /// edge.
        /// </summary>
        private readonly List<Vector2> _pointsCache = new List<Vector2>();
        /// <summary>
        /// Relative heights of the borders between consecutive ranges, drawn as full-width lines
        /// after all ranges are processed.
        /// </summary>
        private readonly List<float> _depthCache = new List<float>();
        /// <summary>
        /// Single stroke reused by every draw call. Each drawing path sets thickness, scale mode
        /// and colour before use, so a path that skips a field inherits whatever the previous path
        /// left.
        /// </summary>
        private readonly StrokeStyle _strokeStyle = new StrokeStyle(Color.white, 1, StrokeScaleMode.Absolute);
        [SerializeField] protected RectTransform _graphContainerOuter;
        [SerializeField] protected RectTransform _graphMaskRectTr;
        [SerializeField] protected RectTransform _labelsContainer;
        /// <summary>
        /// Stride through point arrays, taken from GetDrawInterval on each draw. A value of 1 draws
        /// every sample.
        /// </summary>
        private int _pointDrawInterval = 1;
        /// <summary>
        /// Static and shared by all instances. Each pass that fills it clears it first and collects
        /// plotted values, so its maximum can set the first scale's maximum range.
        /// </summary>
        private static readonly HashSet<float> _graphScaleCache = new HashSet<float>();
        /// <summary>
        /// Static, so the colour set by the most recent SetTheme call applies to grid lines in
        /// every instance.
        /// </summary>
        private static Color _gridColor;
        public const float Width = 120f;


        [Space] [SerializeField] private ImagePlotRenderer _imagePlotRenderer;
        [Space] [SerializeField] private Image _rightBorder;
        public void SetBorderActive(bool active) => _rightBorder.gameObject.SetActive(active);
        
        private void TickCanvasDrawCounter() => TickCanvasDrawCounter(1);
        /// <summary>
        /// Counts primitives drawn on the current canvas and advances to the next pooled canvas
        /// once the count passes the budget. This relies on SetNumCanvases having allocated enough
        /// canvases for the points being drawn.
        /// </summary>
        private void TickCanvasDrawCounter(int addCount)
        {
            _drawnPtCounter += addCount;
            if (_drawnPtCounter > _maxPointsPerCanvas)
            {
                SetCanvasIndex(_drawingCanvasIndex + 1);
            }
        }

        /// <summary>
        /// Switches drawing to the canvas at this index, makes it active and restarts the primitive
        /// count from zero.
        /// </summary>
        private void SetCanvasIndex(int index)
        {
            _drawingCanvasIndex = index;
            _drawingCanvas = _activeCanvases[index];
            _drawingCanvas.gameObject.SetActive(true);
            _drawnPtCounter = 0;
        }
        
        /// <summary>
        /// Grows or shrinks the active canvas list to the requested size, with a minimum of one.
        /// Extra canvases are taken from the end, returned to the pool and hidden; missing ones are
        /// fetched and shown.
        /// </summary>
        private void SetNumCanvases(int num)
        {
            if (num < 1)
            {
                num = 1;
            }
            

            // When the count already matches, the existing canvases are kept. Their contents are
            // wiped separately by ClearDrawingCanvas.
            if (_activeCanvases.Count == num) return;
            
            while (_activeCanvases.Count > num)
            {
                var canvas = _activeCanvases[_activeCanvases.Count - 1];
                _activeCanvases.RemoveAt(_activeCanvases.Count - 1);
                _canvasPool.Return(canvas);
                canvas.gameObject.SetActive(false);
            }
            
            while (_activeCanvases.Count < num)
            {
                var canvas = _canvasPool.Get();
                _activeCanvases.Add(canvas);
                canvas.gameObject.SetActive(true);
            }
        }
        
        /// <summary>
        /// Looked up once and cached on first access.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());
        /// <summary>
        /// Cached on first access from the parent transform. Changing the parent later leaves the
        /// cached value unchanged.
        /// </summary>
        public RectTransform Parent => _parent ?? (_parent = RectTr.parent.GetComponent<RectTransform>());

        /// <summary>
        /// With exactly one controller, every series shares it. Otherwise series i uses controller
        /// i; for example, three series with three scales give series 2 the controller _scales[2].
        /// </summary>
        private ScaleController GetScale(int seriesIndex)
        {
            if (_scales.Length != 1)
            {
                return _scales[seriesIndex];
            }

            return _scales.GetFirst();
        }

        /// <summary>
        /// Unit of the first scale controller, or None when there are no scales.
        /// </summary>
        UnitType DefaultUnit => _scales.FirstOrDefault()?.Unit ?? UnitType.None;
        /// <summary>
        /// Current range of the first scale, or FloatRange.Zero when there are no scales. Log
        /// grids, mixed-model plots and range widths are measured against it.
        /// </summary>
        FloatRange DefaultScale => _scales.FirstOrDefault()?.CurrentScale ?? FloatRange.Zero;
        
        /// <summary>
        /// Among all scales' maximum ranges, picks the one with the smallest upper end. It gives
        /// the default value when no scales exist.
        /// </summary>
        public FloatRange MaxVisibleScale => _scales.Select(s => s.MaxScaleRange).OrderBy(r => r.To).FirstOrDefault();
        bool HasCrossoverColoring => _crossoverColor.HasValue;
        
        public WellpathViewer Well { get; private set; }
        private RectTransform _rectTr;
        private RectTransform _parent;
        private FloatRange _plottableUtmDepthRange;
        private static WellpathNavigationHandler _wellNav;
        /// <summary>
        /// Lazily fetched from the CameraManager and shared statically. It converts between UTM
        /// depth and screen position whenever no well-specific conversion is used.
        /// </summary>
        private static WellpathNavigationHandler WellNav => _wellNav ?? (_wellNav = CameraManager.Instance.WellpathCamera);
        private FloatRange _visibleUtmDepthRange;
        private static Pool<GraphLegendUi> _legendPool;
        [Space] [SerializeField] private FadeableElement _axisLegend;
        [SerializeField] private FadeableElement _pointerSnapIndicator;
        private AxisGraphModel _axisModel;
        private RangeGraphModel _rangeModel;
        private MixedGraphModel _mixedModel;
        private ImagePlotModel _imagesModel;
        public static BarPlotTooltip Tooltip { get; set; }
        private ScaleController[] _scales;
        private bool _displayScales;
        private PlotSource _plotSource;
        /// <summary>
        /// True once Init has created the canvas pool.
        /// </summary>
        private bool IsInited => _canvasPool != null;
        private float _depthIntervalUtmMeters;
        private float _containerWidth;
        private float _containerHeight;
        /// <summary>
        /// A null value turns crossover shading off.
        /// </summary>
        private Color? _crossoverColor;
        /// <summary>
        /// Line points drawn for each series, allocated by SetCrossoverColoring. DrawLinePlot fills
        /// them, and DrawCrossoverAreas compares the first two lists index by index.
        /// </summary>
        private List<Vector2>[] _drawnLinePts;
        [Space] [SerializeField] private Button _moveToPlotBottomButton;
        [SerializeField] private FadeableElement _moveToPlotBottomButtonFader;
        [SerializeField] private Button _moveToPlotTopButton;
        [SerializeField] private FadeableElement _moveToPlotTopButtonFader;

        
        /// <summary>
        /// Stores the static legend pool, hides the navigation buttons and snap indicator, and
        /// subscribes to setting changes. It also builds the label and canvas pools, then applies
        /// the current theme. It must run before UpdateGraphModel or DrawGraph, since both use the
        /// pools.
        /// </summary>
        public void Init(Pool<GraphLegendUi> legendPool)
        {
            _legendPool = legendPool;
            
            IsHovered.Value = false;

            _moveToPlotBottomButton.onClick.AddListener(MoveToPlotBottom);
            _moveToPlotTopButton.onClick.AddListener(MoveToPlotTop);
            _moveToPlotBottomButtonFader.HideImmediate();
            _moveToPlotTopButtonFader.HideImmediate();
            _pointerSnapIndicator.HideImmediate();
            // The indicator never takes raycasts, so it cannot steal pointer enter and exit events
            // from this track.
            _pointerSnapIndicator.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOff;
           
            
            DrawSettings.OnAnyChange = Dirty;
            // The axis legend is shown exactly while the scale type is logarithmic.
            DrawSettings.Scale.OnValueChanged += () => ShowLegend(DrawSettings.Scale.Value == GraphScaleType.Logarithmic);
            DrawSettings.Alignment.OnChanged += UpdateGraphAlignment;
            ShowLegend(DrawSettings.Scale.Value == GraphScaleType.Logarithmic);
      
            // New labels are created under the labels container. onGet hides each label, so it
            // only appears after DrawRangePlot has set its text and position.
            _labelPool = new Pool<TMP_Text>(() =>
            {
                var text = Instantiate(_labelPrefab, _labelsContainer);
                text.StyleText(TextType.Regular);
                return text;
            },
            onReturn:t => {},
            onGet: t => t.gameObject.SetActive(false));
            
            // Legend labels live under the axis legend and are hidden on get, until SetLegendLabel
            // shows them.
            _legendLabelPool = new Pool<TMP_Text>(() =>
                {
                    var text = Instantiate(_legendLabelPrefab, _axisLegend.RectTr());
                    text.StyleText(TextType.Regular);
                    return text;
                },
                onReturn:t => {},
                onGet: t => t.gameObject.SetActive(false));
            
            // Pooled data canvases are created under the outer container. That container is the
            // one mirrored for right alignment, so the data flips with it.
            _canvasPool = new Pool<PrimitiveCanvas>(() => Instantiate(_drawCanvasPrefab, _graphContainerOuter));
            _imagePlotRenderer.BaseInit();
            // SetTheme ends with Dirty. Nothing is drawn, however, until a Well has been assigned.
            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Restyles texts and coloured images for a UI style, then queues a redraw. The crossover
        /// legend text and the range labels keep their current colours, because those are contrast
        /// colours computed from their fills.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            var cachedColor = _crossoverLegendText.color;
            _text.StyleText(TextType.Regular);
            _crossoverLegendText.color = cachedColor;
            _pointerSnapIndicator.GetComponent<Image>().color = style.IconColor;
            // Grid lines use the style's icon colour at 20% alpha.
            _gridColor = style.IconColor.Alpha(0.2f);
            _axisLegend.GetComponent<Image>().color = style.UiDark.Alpha(0.5f);
            _rightBorder.color = style.UiDark;
            _moveToPlotBottomButton.SetSelectableColors(SelectableStyle.Icon);
            _moveToPlotTopButton.SetSelectableColors(SelectableStyle.Icon);
            
            _activeLegendLabels.StyleText(TextType.Regular);
            
            foreach (var label in _activeLabels)
            {
                var cachedColor2 = label.color;
                label.StyleText(TextType.Regular);
                label.color = cachedColor2;
            }

            foreach (var gl in _activeGraphLegends)
            {
                gl.SetTheme(style);
            }
            
            Dirty();
        }
        
        [Space] [SerializeField] private TMP_Text[] _text;
        [Header("Prefabs")]
        [SerializeField] private TMP_Text _labelPrefab;
        [SerializeField] private TMP_Text _legendLabelPrefab;
        [SerializeField] private PrimitiveCanvas _drawCanvasPrefab;

        [Space]
        private Pool<PrimitiveCanvas> _canvasPool;
        private PrimitiveCanvas _drawingCanvas;
        private int _drawingCanvasIndex;
        private int _drawnPtCounter;
        private Pool<TMP_Text> _labelPool;
        private Pool<TMP_Text> _legendLabelPool;

        /// <summary>
        /// Stores the plot source, which DrawLinePlot checks before saving drawn points for
        /// crossover shading. The legend is shown for a logarithmic scale, or when any scale uses
        /// the Gapi unit.
        /// </summary>
        public void OnPlotSourceChanged(Models.WellLogs.PlotSource source)
        {
            _plotSource = source;
            bool showLegend = DrawSettings.Scale.Value == GraphScaleType.Logarithmic || _scales?.FirstOrDefault(s => s.Unit == UnitType.Gapi) != null;
            ShowLegend(showLegend);
        }
        
        /// <summary>
        /// Queues DrawGraph for the next frame through the input handler, keyed by this object's
        /// instance id. Calls from this renderer therefore share one scheduling key.
        /// </summary>
        public void Dirty()
        {
            InputHandler.Instance.CallNextFrameId(gameObject.GetInstanceID().ToString(), DrawGraph);
        }
        
        /// <summary>
        /// Replaces the displayed model. It clears state, picks the typed model, applies forced
        /// settings for non-axis types, and computes the plottable depth range. It then rebuilds
        /// scales and legends (unless images are shown), resets the per-series caches, applies
        /// override settings and draws.
        /// </summary>
        public void UpdateGraphModel(WellpathViewer well, IGraphModel model, ScaleDataModel[] scaleDataModels, bool hasNestedPlots, PlotSettingsDto? overrideSettings = null)
        {
            // Clear sets Well, _scales and the typed models to null. Because _scales is null, the
            // unit comparison below builds new controllers on every call.
            Clear();

            Well = well;

            // A null model is handled as a Range model. The typed fields below stay null except
            // for the one matching the model's runtime type.
            _renderingType = model?.GraphType ?? GraphType.Range;
            _axisModel = model as AxisGraphModel;
            _rangeModel = model as RangeGraphModel;
            _mixedModel = model as MixedGraphModel;
            _imagesModel = model as ImagePlotModel;

            _imagePlotRenderer.gameObject.SetActive(_imagesModel != null);
            
            // Range, Mixed and ImageRanges force bar plotting and a linear scale, then jump with
            // goto into the shared Axis block. Axis models keep the current plot type and scale.
            switch (_renderingType)
            {
                case GraphType.Range:
                    DrawSettings.GraphPlotType.Value = GraphPlotType.Bar;
                    DrawSettings.Scale.Value = GraphScaleType.Linear;
                    goto case GraphType.Axis;
                case GraphType.Mixed:
                    DrawSettings.GraphPlotType.Value = GraphPlotType.Bar;
                    DrawSettings.Scale.Value = GraphScaleType.Linear;
                    goto case GraphType.Axis;
                case GraphType.ImageRanges:
                    DrawSettings.GraphPlotType.Value = GraphPlotType.Bar;
                    DrawSettings.Scale.Value = GraphScaleType.Linear;
                    goto case GraphType.Axis;
                case GraphType.Axis:
                {
                    _moveToPlotBottomButtonFader.HideImmediate();
                    _moveToPlotTopButtonFader.HideImmediate();
                    
                    // Used by DrawGraph to decide whether the move-to-top and move-to-bottom
                    // buttons appear, and by those buttons as their pan targets.
                    _plottableUtmDepthRange = GetPlottableDepthRange(model);

                    // For image models, no scale controllers or legends are built; the model goes
                    // straight to the image renderer.
                    bool renderScales = _imagesModel != null;
                    // Scales are displayed only with scale data and a non-null model of type Axis,
                    // Mixed, or Range with values. The cast is safe because the Range check runs
                    // only when GraphType is Range.
                    _displayScales 
                        = scaleDataModels.HasContent() 
                          && model != null 
                          && (model.GraphType == GraphType.Axis 
                              || model.GraphType == GraphType.Mixed 
                              || model.GraphType == GraphType.Range && ((RangeGraphModel) model).HasValues);
                    
                    // Legends from the previous model go back to the pool before new ones are
                    // taken.
                    _activeGraphLegends.ReturnToPoolAndClear(_legendPool);

                    if (renderScales)
                    {
                        _imagePlotRenderer.UpdateModel(_imagesModel!);
                    }
                    else
                    {
                        // New controllers are built when there are none, or when the sequence of
                        // units differs from the incoming scale data. Each one starts from the
                        // model's initial scale and takes its locked scale when one is set.
                        if (_scales == null || !_scales.Select(s => s.Unit).EqualsCollection(scaleDataModels?.Select(s => s.Unit) ?? null))

                        {
                            _scales = new ScaleController[scaleDataModels!.Length];

                            for (int i = 0; i < scaleDataModels.Length; i++)
                            {
                                var mod = scaleDataModels[i];
                                var controller = new ScaleController(mod.GetInitialScale(), mod.Unit);
                                _scales[i] = controller;
                                if (mod.HasLockedScale)
                                {
                                    controller.SetLockedScale(mod.LockedScale!.Value);
                                }
                            }
                        }

                        if (_scales.HasContent() && _displayScales)
                        {
                            foreach (var scale in _scales)
                            {
                                var ui = _legendPool.Get();
                                ui.RectTr.SetParent(_graphLegendLayout);
                                // The selection legend is only shown when there are several
                                // scales. Items with unit None hide their scale text.
                                ui.ShowSelectionLegend = _scales.Length > 1;
                                ui.HasScale = scale.Unit != UnitType.None;
                                ui.Unit = scale.Unit;
                                _activeGraphLegends.Add(ui);
                                // Assigning (not adding) replaces any earlier handler. A scale
                                // change then rewrites this legend's range text and queues a
                                // redraw.
                                scale.OnChanged = () =>
                                {
                                    UpdateScale(ui, scale.Unit, scale.CurrentScale, scale.HasLockedScale);
                                    Dirty();
                                };
                            }
                        }
                    }

                    if (_axisModel != null)
                    {
                        // An axis model without series clears the canvases, refreshes labels and
                        // returns early. Override settings are not applied and nothing is drawn.
                        if ((_axisModel?.Graphs?.Length ?? 0) == 0)
                        {
                            ClearDrawingCanvas();
                            TryUpdateScaleLabel();
                            return;
                        }

                        // One fresh point set is created for each series, so the indexes in
                        // DrawGraph line up with _axisModel.Graphs.
                        foreach (var cache in _seriesPointsCache)
                        {
                            cache.Clear();
                        }
                        _seriesPointsCache.Clear();
                        _seriesPointsCache.SetLength(_axisModel.Graphs.Length);
                        for (int i = 0; i < _axisModel.Graphs.Length; i++)
                        {
                            _seriesPointsCache[i] = new HashSet<Vector2>();
                        }
                    }

                    // Override values are written to the watchables, which triggers their change
                    // handlers, before DrawSettings.Apply receives the whole override.
                    if (overrideSettings != null)
                    {
                        DrawSettings.Alignment.Value = overrideSettings.Alignment;
                        DrawSettings.GraphPlotType.Value = overrideSettings.GraphPlotType;
                        DrawSettings.Scale.Value = overrideSettings.Scale;
                    }
                    
                    DrawSettings.Apply(overrideSettings);

                    // Draws immediately, queues another draw for the next frame, and schedules a
                    // third after one second through the input handler's timer.
                    DrawGraph();
                    Dirty();
                    
                    InputHandler.Instance.CallTimer(1f, DrawGraph);
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the depth span the model covers, as negative UTM values with the deepest end in
        /// From. For example, depths 100 to 250 give From -250 and To -100. Mixed models merge
        /// their children's spans, and image models merge their depth ranges.
        /// </summary>
        FloatRange GetPlottableDepthRange(IGraphModel l)
        {
            if (l == null) return FloatRange.Zero;
            
            float[] allDepths = null;
            switch (l.GraphType)
            {
                case GraphType.Axis:
                    allDepths = (l as AxisGraphModel).Graphs.SelectMany(g => g.Points.Select(p => p.Position.x)).ToArray();
                    return new FloatRange(
                        -Mathf.Abs(allDepths.Max()),
                        -Mathf.Abs(allDepths.Min()));
                case GraphType.Range:
                    allDepths = (l as RangeGraphModel).Ranges.SelectMany(r => new[] {r.DepthRange.From, r.DepthRange.To}).ToArray();
                    return new FloatRange(
                        -Mathf.Abs(allDepths.Max()),
                        -Mathf.Abs(allDepths.Min()));
                case GraphType.Mixed:
                    return FloatRange.AggregateOuter((l as MixedGraphModel).Graphs.Select(GetPlottableDepthRange).ToArray().ToArray());
                case GraphType.ImageRanges:
                    // Reads _imagesModel, which UpdateGraphModel assigns before calling this
                    // method.
                    return FloatRange.AggregateOuter(_imagesModel.DepthRanges);
                default:
                    throw new ArgumentOutOfRangeException(l.GraphType.ToString());
            }
        }

        /// <summary>
        /// Only the first legend receives the selection, and only while scales are displayed.
        /// </summary>
        public void UpdateSingleLegend(bool showLegend, IPlotItem[] selection)
        {
            if (!_displayScales) return;
            _activeGraphLegends.GetFirst().SetSelection(showLegend, selection);
        }

        /// <summary>
        /// The selection is indexed in parallel with the active legends, so it needs at least as
        /// many items as there are legends. Each legend then shows its scale.
        /// </summary>
        public void UpdateMultiLegend(MultiScalePlotTrackModel.ItemScale[] selection)
        {
            for (var i = 0; i < _activeGraphLegends.Count; i++)
            {
                var ui = _activeGraphLegends[i];
                ui.SetSelection(true, new[] {selection[i].Item});
                ui.HasScale = true;
            }
        }

        /// <summary>
        /// A value of zero or less turns the horizontal depth grid off in DrawGraph.
        /// </summary>
        public void SetGridDepthInterval(float utmMeters)
        {
            _depthIntervalUtmMeters = utmMeters;
        }

        /// <summary>
        /// Sets or removes crossover shading. Point lists for saved line points are only allocated
        /// for an axis model. DrawCrossoverAreas further requires exactly two series, so other
        /// series counts produce no shading.
        /// </summary>
        public void SetCrossoverColoring(Color? crossoverColor)
        {
            _crossoverColor = crossoverColor;
            if (_renderingType == GraphType.Axis && _axisModel != null)
            {
                var numSeries = _axisModel.Graphs.Length;
                _drawnLinePts = new List<Vector2>[numSeries];
                for (var i = 0; i < numSeries; i++)
                {
                    _drawnLinePts[i] = new List<Vector2>();
                }
            }
            else
            {
                _drawnLinePts = null;
            }

            _crossColoringCanvas.gameObject.SetActive(HasCrossoverColoring);
            _crossoverLegendBg.gameObject.SetActive(HasCrossoverColoring);
            if (HasCrossoverColoring)
            {
                _crossoverLegendBg.color = crossoverColor.Value;
                _crossoverLegendText.color = crossoverColor.Value.GetTintedContrastColor();
                // Moved to the last sibling so the crossover legend renders above the other
                // children of its parent.
                _crossoverLegendBg.rectTransform.SetAsLastSibling();
            }
        }
        
        public RectBounds ContainerBounds { get; private set; }
        
        /// <summary>
        /// Converts the mask rect's top-left and bottom-left corners to UTM depth. It uses the
        /// well's own conversion when a well is set, and the navigation handler otherwise. The
        /// lower screen edge gives the deeper, more negative value, which becomes From.
        /// </summary>
        private void RefreshVisibleDepthRange()
        {
            Func<Vector2, float> GetConversionMethod()
            {
                if (Well != null)
                {
                    return Well.ScreenPositionToUtmDepth;
                }
                
                return WellNav.ScreenPositionToUtmDepth;
            }
            
            // ContainerBounds is also read by GetScreenDepth, DrawRangePlot and the pointer
            // indicator, so this must run before any of them in a draw.
            ContainerBounds = _graphMaskRectTr.GetRectBounds();
            var bounds = ContainerBounds;
            var topDepth = GetConversionMethod()(bounds.LeftTop);
            var botDepth = GetConversionMethod()(bounds.LeftBottom);
            _visibleUtmDepthRange = new FloatRange(botDepth, topDepth);
        }
        
        void DrawGraph()
        {
            // Without a well nothing is drawn. Since Clear sets Well to null, a cleared renderer
            // stays blank until the next UpdateGraphModel.
            if (Well == null) return;

            ClearDrawingCanvas();
            RefreshVisibleDepthRange();

            // The bottom button appears when the whole plot is shallower than the view (its
            // deepest point lies above the visible top). The top button appears when the plot is
            // entirely deeper than the view. For example, plot -500..-400 with view -300..-200
            // shows the bottom button.
            bool hasCloserDepth = _plottableUtmDepthRange != FloatRange.Zero;
            _moveToPlotBottomButtonFader.SetVisible(hasCloserDepth && _plottableUtmDepthRange.Min > _visibleUtmDepthRange.Max);
            _moveToPlotTopButtonFader.SetVisible(hasCloserDepth && _plottableUtmDepthRange.Max < _visibleUtmDepthRange.Min);
            
            _containerWidth = ContainerBounds.Width;
            _containerHeight = ContainerBounds.Height;
            // Computed after the container height is stored, since GetDrawInterval compares that
            // height with the point count.
            _pointDrawInterval = GetDrawInterval();

            if (_imagesModel != null)
            {
                _imagePlotRenderer.Draw(_visibleUtmDepthRange);
                UpdatePointerIndicator();
                OnRedrawn();
            }
            else
            {
                // For axis models, sums the visible strided points of all series and divides by
                // the canvas budget, rounding up. Other models use a single canvas. With no
                // visible points it returns 0, which SetNumCanvases raises to 1.
                int GetNumberOfCanvases()
                {
                    if (_axisModel != null)
                    {
                        var numVisPts = 0;
                        foreach (var graph in _axisModel.Graphs)
                        {
                            numVisPts += GetNumberOfVisiblePoints(graph, _pointDrawInterval);
                        }

                        var numCanvases = 0;
                        while (numVisPts > 0)
                        {
                            numCanvases++;
                            numVisPts -= _maxPointsPerCanvas;
                        }

                        return Mathf.CeilToInt(numCanvases);
                    }

                    return 1;
                }

                SetNumCanvases(GetNumberOfCanvases());
                SetCanvasIndex(0);
            

                switch (_renderingType)
                {
                    case GraphType.Axis:
                    {
                        // Records on the well whether the axis model has any series, and stops
                        // when it has none.
                        if (!(Well!.HasVisibleXrfGraph = _axisModel?.Graphs?.Any() ?? false))
                        {
                            return;
                        }
                        
                        #region AxisCache
                        // Before drawing, each visible depth sample gets a value: the sum across
                        // series when stacking, or their maximum otherwise. The largest of these
                        // sets the first scale's maximum range.
                        int numPts;
                        int numElements;
                        bool stackGraphs;
                        AxisGraphModel.SeriesModel[] elementGraphs;
                        AxisGraphModel.SeriesModel anyGraph;
                        
                        elementGraphs = _axisModel!.Graphs;
                        anyGraph = elementGraphs.FirstOrDefault(g => g != null);

                        if (anyGraph == null)
                        {
                            return;
                        }

                        stackGraphs = DrawSettings.GraphPlotType == GraphPlotType.Bar;        
                        // All series are indexed with the sample count of the first non-null
                        // series, so every series is expected to hold that many points at matching
                        // indexes.
                        numPts = anyGraph.Points.Length;
                        numElements = elementGraphs.Length;
                        _graphScaleCache.Clear();
                        
                        {
                            _graphScaleCache.Clear();
                            for (int i = 0; i < numPts; i++)
                            {
                                float v = 0;
                                // Sample positions store depth in x, and it is negated to match
                                // the negative UTM depths of the visible range.
                                float fullValue = -anyGraph.Points[i].Position.x;
                                if (_visibleUtmDepthRange.Includes(fullValue))
                                {
                                    for (int j = 0; j < numElements; j++)
                                    {
                                        var el = elementGraphs[j];
                                        if (el != null)
                                        {
                                            if (stackGraphs)
                                            {
                                                v +=  el.Points[i].Position.y;
                                            }
                                            else
                                            {
                                                v = Math.Max(v, el.Points[i].Position.y);
                                            }
                                        }
                                    }
    
                                    _graphScaleCache.Add(v);
                                }
                            }

                            var maxScale = DefaultScale.To;
                            // Values above 10 are rounded up to a whole number (12.3 becomes 13,
                            // while 7.4 stays). With no visible samples, the current default scale
                            // top is used instead.
                            var curMax = GetFixedScale(_graphScaleCache.Count > 0 ? _graphScaleCache.Max() : maxScale);
                            // With a unit and no visible samples, the unrounded default scale top
                            // is kept. In every other case the rounded value is used.
                            var actMax = DefaultUnit == UnitType.None ? curMax : _graphScaleCache.Count > 0 ? curMax : maxScale; 
                            _scales[0].SetMaxScaleRange(FloatRange.One * actMax);
                        }
                        #endregion
                        
                        // Bar thickness follows sample spacing: the screen distance between the
                        // first two samples, divided by 4 and clamped to 1..10. Samples 20 px
                        // apart give 5, 2 px give 1, and 80 px give 10. The snap indicator's
                        // height uses the same value.
                        float lineMp = 1;
                        if (numPts > 1)
                        {
                            float p1 = -anyGraph.Points[0].Position.x;
                            float p2 = -anyGraph.Points[1].Position.x;
    
                            float r1 = WellNav.UtmDepthToScreenPosition(p1) + Well.DepthOffsetUtm;
                            float r2 = WellNav.UtmDepthToScreenPosition(p2) + Well.DepthOffsetUtm;
    
                            lineMp = Mathf.Clamp((r1 - r2) / 4, 1, 10);
                        }

                        _strokeStyle.thickness = lineMp; // global line multiplier
                        _strokeStyle.scaleMode = StrokeScaleMode.Absolute;

                        _pointerSnapIndicator.RectTr().SetDeltaHeight(lineMp);


                        #region draw
                        
                        // Cleared here because non-stacked drawing adds to these sets in the loop
                        // below.
                        foreach (var cache in _seriesPointsCache)
                        {
                            cache.Clear();
                        }
                        
                        {
                            for (int i = 0; i < numPts; i += _pointDrawInterval)
                            {
                                float fullValue = -anyGraph.Points[i].Position.x;
                                if (_visibleUtmDepthRange.Includes(fullValue))
                                {
                                    float offset = 0;

                                    float rel = GetRelativeDepthPosition(fullValue);

                                    for (int j = 0; j < numElements; j++)
                                    {
                                        // Series are read without a null check here, unlike in the
                                        // scale pass above.
                                        var gr = elementGraphs[j].Points[i];

                                        // Each series is normalized through its own scale
                                        // controller and the current scale type, giving a
                                        // horizontal position from 0 to 1.
                                        float value = GraphTools.TransformValueByScaleType(gr.Position.y, GetScale(j).CurrentScale, DrawSettings.Scale);
                                        float offsetValue = value + (stackGraphs ? offset : 0);
                                        
                                        // In stacked mode each series is a horizontal segment
                                        // starting where the previous one ended. Values 0.2 then
                                        // 0.3 give segments 0..0.2 and 0.2..0.5.
                                        if (stackGraphs)
                                        {
                                            float width = offsetValue - offset;
                                            // Zero or negative widths are skipped through
                                            // continue, which also skips the offset update, so the
                                            // next series starts from the same offset.
                                            if (width <= 0)
                                                continue;
                                            // Segments narrower than one pixel are not drawn,
                                            // though the offset still advances. In a 120 px
                                            // container a width of 0.005 is 0.6 px and is skipped.
                                            if (_containerWidth * width >= 1)
                                            {
                                                // Colour comes from each sample when coloring is per
                                                // element, and from the series colour otherwise.
                                                _strokeStyle.color = _axisModel.Coloring == AxisGraphModel.ColoringType.Element ? gr.Color : elementGraphs[j].Color; 
                                                _drawingCanvas.DrawLine(new Vector2(offset, rel), new Vector2(offsetValue, rel), _strokeStyle);
                                                TickCanvasDrawCounter();
                                            }
                                        }
                                        else
                                        {
                                            // In point mode, values of 0.01 or less are dropped.
                                            // Every other value is recorded as the series'
                                            // normalized position.
                                            if (DrawSettings.GraphPlotType.Value == GraphPlotType.Point && value <= 0.01) continue;
                                            offset = value;
                                            Vector2 offsetPos = new Vector2(offset, rel);
                                                
                                            _seriesPointsCache[j].Add(offsetPos);
                                        }

                                        offset = offsetValue;
                                    }
                                }
                            }

                            // stackGraphs is true only for Bar, so Bar has nothing left to draw
                            // here. Lines and points are drawn per series, each with its own
                            // scale.
                            if (!stackGraphs)
                            {
                                #region Draw drawCache
                                switch (DrawSettings.GraphPlotType.Value)
                                {
                                    case GraphPlotType.Line:
                                        for (int elementIndex = 0; elementIndex < _axisModel.Graphs.Length; elementIndex++)
                                        {
                                            var el = _axisModel.Graphs[elementIndex];
                                            // The series index is passed so the drawn points can
                                            // be saved for crossover shading.
                                            DrawLinePlot(el, GetScale(elementIndex).CurrentScale, elementIndex);
                                        }

                                        break;
                                    case GraphPlotType.Point:
                                        for (int elementIndex = 0; elementIndex < _axisModel.Graphs.Length; elementIndex++)
                                        {
                                            var el = _axisModel.Graphs[elementIndex];
                                            DrawPointPlot(el, _axisModel.Coloring == AxisGraphModel.ColoringType.Element, GetScale(elementIndex).CurrentScale);
                                        }

                                        break;
                                    case GraphPlotType.Bar:
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException("plot", DrawSettings.GraphPlotType.Value, null);
                                }

                                #endregion
                            }
                        }

                        // The logarithmic grid draws vertical lines at powers of ten from 10^-5
                        // upward, with a text label for each. Values mapping to 0 or less are
                        // skipped, and the loop stops at the first one mapping to 1 or more.
                        if (DrawSettings.Scale.Value == GraphScaleType.Logarithmic)
                        {
                            _strokeStyle.thickness = 0.5f;
                            _strokeStyle.scaleMode = StrokeScaleMode.Absolute;
                            _strokeStyle.color = _gridColor;
                            ClearLegend();
                            float curBase = 0;
                            // The condition tests the previous power, so the first power at or
                            // above the scale top is still evaluated, and the break inside usually
                            // ends the loop there.
                            for (int i = -5; curBase < DefaultScale.To; i++)
                            {
                                curBase = Mathf.Pow(10, i);
                                var localPosX = GraphTools.TransformValueByScaleType(curBase, DefaultScale, DrawSettings.Scale.Value);
                                if (localPosX >= 1)
                                {
                                    break;
                                }

                                if (localPosX <= 0)
                                {
                                    continue;
                                }

                                // Mirrored for right alignment so the lines match the flipped
                                // data.
                                localPosX = GetLocalPosX(localPosX);
                                const float start = 0;
                                const float end = 1;

                                _gridCanvas.DrawLine(new Vector2(localPosX, start), new Vector2(localPosX, end), _strokeStyle);
                                SetLegendLabel(localPosX, $"{curBase}");
                            }
                        }
                        #endregion
                        break;
                    }

                    case GraphType.Range:
                    {
                        // The range scale maximum is derived from the values collected while
                        // drawing this pass.
                        _graphScaleCache.Clear();
                        if (_rangeModel != null)
                        {
                            DrawRangePlot(_rangeModel);
                            if (_rangeModel.HasValues && _graphScaleCache.Count > 0)
                            {
                                _scales[0].SetMaxScaleRange(FloatRange.One * _graphScaleCache.Max());
                            }
                        }

                        break;
                    }

                    case GraphType.Mixed:
                    {
                        _graphScaleCache.Clear();
                        // Every child with data is drawn against the default scale. Axis children
                        // only accept Line and Point series; any other plot type throws.
                        foreach (var graph in _mixedModel.Graphs)
                        {
                            if (!graph.HasData) continue;
                            switch (graph.GraphType)
                            {
                                case GraphType.Axis:
                                    var axis = graph as AxisGraphModel;
                                    foreach (var g in axis.Graphs)
                                    {
                                        switch (g.PlotType)
                                        {
                                            case GraphPlotType.Line:
                                                DrawLinePlot(g, DefaultScale);
                                                break;
                                            case GraphPlotType.Point:
                                                DrawPointPlot(g, axis.Coloring == AxisGraphModel.ColoringType.Element, DefaultScale);
                                                break;
                                            default:
                                                throw new ArgumentOutOfRangeException($"{g.PlotType}");
                                        }
                                    }

                                    break;
                                case GraphType.Range:
                                    DrawRangePlot(graph as RangeGraphModel);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        if (_graphScaleCache.Count > 0)
                        {
                            _scales[0].SetMaxScaleRange(FloatRange.One * _graphScaleCache.Max());
                        }

                        break;
                    }
                    default:
                        throw new ArgumentOutOfRangeException(_renderingType.ToString());
                }

                // Depth grid lines start at depth 0 and step deeper by the interval. A line is
                // drawn whenever its relative height is 1 or less (at or below the top), and the
                // loop ends once a line reaches the bottom (0 or less). An interval of 50 gives
                // lines at 0, -50, -100 and so on.
                if (_depthIntervalUtmMeters > 0)
                {
                    _strokeStyle.thickness = 1;
                    _strokeStyle.scaleMode = StrokeScaleMode.Absolute;
                    _strokeStyle.color = _gridColor;
                    bool exit = false;
                    float currentDepth = 0; 
                    while (!exit)
                    {
                        var depthUtm = GetRelativeDepthPosition(currentDepth);
                        if (depthUtm <= 1)
                        {
                            _gridCanvas.DrawLine(new Vector2(0, depthUtm), new Vector2(1, depthUtm), _strokeStyle);
                        }
                        
                        exit = depthUtm <= 0;
                        if (exit)
                        {
                            break;
                        }

                        currentDepth -= _depthIntervalUtmMeters;
                    }
                }

                // Runs after the series are drawn, because it reads the line points that
                // DrawLinePlot saved during this pass.
                if (HasCrossoverColoring)
                {
                    DrawCrossoverAreas();
                }
                
                UpdatePointerIndicator();
                OnRedrawn();
            }
        }

        /// <summary>
        /// Right alignment maps the position through GameObjectExtensions.Inverse; left alignment
        /// keeps it as is.
        /// </summary>
        private float GetLocalPosX(float localPosX)
        {
            switch (DrawSettings.Alignment.Value)
            {
                case GraphAlignment.Right:
                    return GameObjectExtensions.Inverse(localPosX);
                case GraphAlignment.Left:
                    return localPosX;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Static buffer shared by all instances for one run of consecutive valid points. It is
        /// cleared at the start of each DrawLinePlot call and after each flush.
        /// </summary>
        static readonly List<Vector2> _linePlotCache = new List<Vector2>();

        /// <summary>
        /// Draws one series as a line, broken wherever a point is invalid. When zoomed below 2 with
        /// more than two points, each run of valid points is collected and drawn as one path.
        /// Otherwise each valid point is joined to the previous valid one by a segment. Valid
        /// points with no valid neighbours are drawn as squares.
        /// </summary>
        public void DrawLinePlot(AxisGraphModel.SeriesModel graph, FloatRange scale, int saveDrawnPointsIndex = -1)
        {
            var hasBezier = WellNav.CameraZoom < 2 && graph.Points.Length > 2;
            _linePlotCache.Clear();

            // Points are saved only when the index fits the crossover lists (which exist only
            // while crossover is set) and the plot source item is a composite.
            bool saveDrawnPts = saveDrawnPointsIndex >= 0 && saveDrawnPointsIndex < _drawnLinePts?.Length && _plotSource.ItemType == PlotItemType.Composite;
            
            // Flushes the collected run: nothing for an empty run, a square for a single point,
            // and otherwise one path counted as one primitive per point.
            void TryApplyPathCache()
            {
                if (_linePlotCache.Count == 0) return;
                if (_linePlotCache.Count == 1)
                {
                    DrawSinglePoint(_linePlotCache.First());
                    _linePlotCache.Clear();
                    return;
                }
               
                _drawingCanvas.DrawPath(_linePlotCache, _strokeStyle, false);
                TickCanvasDrawCounter(_linePlotCache.Count);
                
                if (saveDrawnPts)
                {
                    _drawnLinePts[saveDrawnPointsIndex].AddRange(_linePlotCache);
                }
                    
                _linePlotCache.Clear();
            }
            
            void DrawSinglePoint(Vector2 pt)
            {
                _drawingCanvas.DrawSquare(pt, _fixedSquareSize, _ptRotation, _strokeStyle.color, _strokeStyle);
                TickCanvasDrawCounter();
                if (saveDrawnPts)
                {
                    _drawnLinePts[saveDrawnPointsIndex].Add(pt);
                }
            }

            // Saved points are reset so they reflect only this draw.
            if (saveDrawnPts)
            {
                _drawnLinePts[saveDrawnPointsIndex].Clear();
            }
        
            {
                // Thickness is relative to the canvas. With the default LineMp of 0.5 it is 0.005.
                _strokeStyle.thickness = 0.01f * LineMp;
                _strokeStyle.scaleMode = StrokeScaleMode.Relative;
                _strokeStyle.color = graph.Color;
                
                Vector2? previousPoint = null;

                // Only strided, visible points are taken, copied to an array so the next point's
                // validity can be looked ahead.
                var points = GetVisblePoints(graph, _pointDrawInterval).ToArray();
                for (var i = 0; i < points.Length; i++)
                {
                    var pt = points[i];
                    var pos = GetNormalizedPoint(pt.Position.x, pt.Position.y, scale);
                    var hasPrev = previousPoint != null;
                    var curValid = pt.IsValid;
                    // The last point has no successor, so it counts as having an invalid
                    // neighbour.
                    var nextValid = false;
                    if (i < points.Length - 1)
                    {
                        var next = points[i + 1];
                        nextValid = next.IsValid;
                    }
                    
                    if (curValid)
                    {
                        if (hasBezier)
                        {
                            _linePlotCache.Add(pos);
                        }
                        // Only valid values feed the scale maximum.
                        _graphScaleCache.Add(pt.Position.y);

                        // A valid point with no valid point before or after it would produce no
                        // segment, so it is drawn as a square.
                        if (!hasPrev && !nextValid)
                        {
                            DrawSinglePoint(pos);
                        }
                    }
                    
                    // Segment mode joins this point to the last valid one. Only the segment's end
                    // point is saved for crossover.
                    if (hasPrev && curValid && !hasBezier)
                    {
                        _drawingCanvas.DrawLine(previousPoint.Value, pos, _strokeStyle);
                        TickCanvasDrawCounter();
                        if (saveDrawnPts)
                        {
                            _drawnLinePts[saveDrawnPointsIndex].Add(pos);
                        }
                    }
                    
                    // An invalid point ends the current run, and in path mode the run is drawn
                    // here.
                    if (!curValid)
                    {
                        TryApplyPathCache();
                    }
                    
                    if (curValid)
                    {
                        previousPoint = pos;
                    }

                    if (!curValid)
                    {
                        previousPoint = null;
                    }
                }
                
                // Draws the final run, which no invalid point has closed.
                if (hasBezier)
                {
                    TryApplyPathCache();
                }
            }
        }

        /// <summary>
        /// Marker size as a fraction of the outer container's width. For example, a 2 px marker in
        /// a 200 px container is 0.01.
        /// </summary>
        private float _fixedSquareSize => _ptSize / _graphContainerOuter.Width();
        
        /// <summary>
        /// Draws a marker for each valid visible point: a rotated square for circles, or a
        /// casing-shoe shape. Colour is per point or per series, and each value is collected for
        /// the scale maximum.
        /// </summary>
        public void DrawPointPlot(AxisGraphModel.SeriesModel graph, bool useIndividualColoring, FloatRange scale)
        {
            
            if (!useIndividualColoring)
            {
                _strokeStyle.color = graph.Color;
            }
            
            var points = GetVisblePoints(graph, _pointDrawInterval).ToArray();
            foreach (var pt in points)
            {
                var normPoint = pt;
                if (!normPoint.IsValid)
                {
                    continue;
                }

                // GetScreenDepth takes the negative absolute value, so either sign maps to the
                // same height.
                var depth = -normPoint.Position.x;
                
                if (useIndividualColoring)
                {
                    _strokeStyle.color = normPoint.Color;
                }
                
                var drawPos = GetNormalizedPoint(depth, normPoint.Position.y, scale);
                switch (graph.PointPlotSymbol)
                {
                    case PointPlotSymbol.Circle:
                        _drawingCanvas.DrawSquare(drawPos, _fixedSquareSize, _ptRotation,
                            _strokeStyle.color, _strokeStyle);
                        break;
                    case PointPlotSymbol.CasingShoe:
                        _drawingCanvas.DrawShape(Shapes.CasingShoeRight, drawPos, 10, _strokeStyle.color);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                _graphScaleCache.Add(normPoint.Position.y);
            }
        }

        /// <summary>
        /// Draws each range that overlaps the view as a bar from 0 to a width given by its value,
        /// or full width without values. Bars are filled, or collected into an outline. Name labels
        /// appear where a range is tall enough, and border lines are gathered between ranges.
        /// </summary>
        private void DrawRangePlot(RangeGraphModel graph)
        {
            // Labels from the previous call return to the pool before anything else, even when the
            // graph turns out to have no data.
            _activeLabels.ReturnToPoolAndClear(_labelPool);
            _pointsCache.Clear();
            _depthCache.Clear();

            if (graph == null || !graph.HasData) return;
            
            // Container height in canvas units, used for label placement and the minimum label
            // height.
            float scaleUnit = ContainerBounds.Height / MainCanvas.CanvasScale;
            
            var numRanges = graph.Ranges.Length;
            for (var index = 0; index < numRanges; index++)
            {
                var range = graph.Ranges[index];

                if (!_visibleUtmDepthRange.Overlaps(range.DepthRange))
                {
                    continue;
                }

                var relativeRange = new FloatRange(GetRelativeDepthPosition(range.DepthRange.From),
                    GetRelativeDepthPosition(range.DepthRange.To));


                // With values, the width is the value remapped from the default scale into
                // FloatRange.One. Without values every bar spans the full width.
                float width = graph.HasValues ? FloatRange.RemapValue(DefaultScale, FloatRange.One, range.Value) : 1;
                if (graph.HasValues)
                {
                    _graphScaleCache.Add(range.Value);
                }
                
                var normalizedTopLeft = new Vector2(0, relativeRange.From);
                var normalizedBottomRight = new Vector2(width, relativeRange.To);
                var size = new Vector2(normalizedBottomRight.x - normalizedTopLeft.x, normalizedBottomRight.y - normalizedTopLeft.y);

                // Centred bars are shifted by half the free space. A width of 0.4 moves by 0.3 and
                // spans 0.3 to 0.7.
                if (graph.Alignment == RangeAlignment.Center)
                {
                    var off = 0.5f - size.x / 2;
                    normalizedTopLeft.x += off;
                    normalizedBottomRight.x += off;
                }

                switch (graph.Coloring)
                {
                    case RangeColoring.Fill:
                        _drawingCanvas.DrawRectangle(normalizedTopLeft.x,
                            normalizedTopLeft.y,
                            normalizedBottomRight.x - normalizedTopLeft.x,
                            normalizedBottomRight.y - normalizedTopLeft.y,
                            range.Color);
                        break;
                    // Outline mode stores the bar's right edge at top and bottom. These points are
                    // later joined in order, giving a stepped line across consecutive ranges.
                    case RangeColoring.Outline:
                        _pointsCache.Add(new Vector2(width, normalizedTopLeft.y));
                        _pointsCache.Add(new Vector2(width, normalizedBottomRight.y));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (graph.ShowRangeLabels)
                {
                    // The label span is clipped to the visible 0..1 area, and a label is shown
                    // only if that span is at least 15 canvas units tall. For example, a span of
                    // 0.05 with a 400-unit height gives 20, so the label is shown.
                    var labelTopY = Mathf.Min(1, normalizedTopLeft.y);
                    var labelBottomY = Mathf.Max(0, normalizedBottomRight.y);
                    if (Mathf.Abs(labelTopY - labelBottomY) * scaleUnit >= 15)
                    {
                        var txt = _labelPool.Get();
                        _activeLabels.Add(txt);
                        txt.text = range.Name;
                        txt.color = range.Color.GetTintedContrastColor();
                        txt.rectTransform.anchoredPosition = Vector2.up * Mathf.Max(0, labelTopY * scaleUnit);
                        txt.gameObject.SetActive(true);
                    }
                }

                if (graph.BorderColorBetween.HasValue)
                {
                    //ignore last range since that's just an indication that rock is still active after last one
                    //i.e. no real break
                    if (index == numRanges - 1)
                        continue;

                    _depthCache.Add(relativeRange.To);
                }
            }

            // Consecutive outline points are joined, including the step from one range's bottom to
            // the next range's top.
            if (graph.Coloring == RangeColoring.Outline)
            {
                _strokeStyle.thickness = 1;
                _strokeStyle.scaleMode = StrokeScaleMode.Absolute;
                _strokeStyle.color = _gridColor;
                for (var index = 0; index < _pointsCache.Count - 1; index++)
                {
                    var from = _pointsCache[index];
                    var to = _pointsCache[index + 1];
                    _drawingCanvas.DrawLine(from, to, _strokeStyle);
                    TickCanvasDrawCounter();
                }
            }

            if (graph.BorderColorBetween.HasValue)
            {
                // Border lines are relative-thickness, full-width lines at each stored range
                // bottom.
                _strokeStyle.thickness = 0.01f;
                _strokeStyle.scaleMode = StrokeScaleMode.Relative;
                _strokeStyle.color = graph.BorderColorBetween.Value;
                foreach (var depthValue in _depthCache)
                {
                    _drawingCanvas.DrawLine(new Vector2(0, depthValue), new Vector2(1, depthValue), _strokeStyle);
                }
            }
        }

        /// <summary>
        /// Compares the two saved series point by point. Wherever the second lies left of the
        /// first, the pair is collected. At each non-crossing point, and at the end, the collected
        /// pairs are drawn as horizontal lines between the two curves. The result is a filled band
        /// where the series cross over.
        /// </summary>
        private void DrawCrossoverAreas()
        {
            void TryApplyCrossoverData()
            {
                if (_crossoverData.Count == 0) return;

                _crossoverAreaCache.Clear();
                foreach (var crossover in _crossoverData)
                {
                    _crossColoringCanvas.DrawLine(crossover.From, crossover.To, _strokeStyle);
                }

                _crossoverData.Clear();
            }

            // Needs exactly two saved series and a colour. Pairs are matched by index, so the two
            // lists should hold points at the same depths.
            if (_drawnLinePts == null || _drawnLinePts.Length != 2) return;
            if (!_crossoverColor.HasValue) return;

            _strokeStyle.thickness = 0.02f;
            _strokeStyle.scaleMode = StrokeScaleMode.Relative;
            _strokeStyle.color = _crossoverColor.Value;

            var numPts = _drawnLinePts[0].Count;
            for (var i = 0; i < numPts; i++)
            {
                try
                {
                    var first = _drawnLinePts[0][i];
                    var second = _drawnLinePts[1][i];
                    if (second.x < first.x)
                    {
                        _crossoverData.Add(new CrossoverPt(first, second));
                    }
                    else
                    {
                        TryApplyCrossoverData();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }

            TryApplyCrossoverData();
        }

        /// <summary>
        /// Static table of screen pixel row to sample count, rebuilt by each GetDrawInterval call.
        /// </summary>
        static readonly Dictionary<int, int> _pointsPerPixelCache = new Dictionary<int, int>();

        /// <summary>
        /// Picks a stride equal to the largest number of samples that fall on one pixel row, among
        /// the first three distinct rows reached. For example, counts 4, 4 and 3 give a stride of
        /// 4. Non-axis models, and containers at least as tall as the point count, use 1.
        /// </summary>
        private int GetDrawInterval()
        {
            if (_renderingType != GraphType.Axis)
            {
                return 1;
            }
            
            var model = _axisModel?.Graphs.FirstOrDefault();

            if (model == null)
            {
                return 1;
            }

            if (_containerHeight >= model.Points.Length)
            {
                return 1;
            }

            _pointsPerPixelCache.Clear();
            // Sampling stops when a fourth distinct row appears, so only the start of the series
            // is measured.
            int maxCount = 3;
            foreach (var pt in model.Points)
            {
                var depth = pt.Position.x;
                var screenDepth = Mathf.FloorToInt(GetScreenDepth(depth));
                
                if (!_pointsPerPixelCache.ContainsKey(screenDepth))
                {
                    if (_pointsPerPixelCache.Count >= maxCount)
                    {
                        break;
                    }
                    _pointsPerPixelCache.Add(screenDepth, 1);
                }
                else
                {
                    _pointsPerPixelCache[screenDepth]++;
                }
            }

            if (_pointsPerPixelCache.Count <= 0)
            {
                return 1;
            }
                
            return _pointsPerPixelCache.Values.Max();
        }

        /// <summary>
        /// Counts the strided points inside the view and stops at the first invisible point after a
        /// visible run. GetNumberOfCanvases uses the result to size the canvas list.
        /// </summary>
        public int GetNumberOfVisiblePoints(AxisGraphModel.SeriesModel graph, int drawInterval)
        {
            int numVisPts = 0;
            bool hasAddedPoints = false;
            for (var index = 0; index < graph.Points.Length; index += drawInterval)
            {
                var pt = graph.Points[index];
                var depth = -pt.Position.x;
                if (!IsDepthVisible(depth))
                {
                    //We assume points are sorted from depth and this point is no longer visible
                    //So no point to check other ones that will not generate visible data
                    if (hasAddedPoints)
                        break;

                    continue;
                }

                if (!hasAddedPoints) hasAddedPoints = true;
                numVisPts++;
            }

            return numVisPts;
        }

        /// <summary>
        /// Returns the index of the first visible strided point and the index of the first
        /// invisible point after the visible run.
        /// </summary>
        public IntRange GetVisiblePointsIndices(AxisGraphModel.SeriesModel graph, int drawInterval)
        {
            var indexOfFirst = 0;
            var indexOfLast = 0;
            bool hasFoundFirst = false;
            for (var index = 0; index < graph.Points.Length; index += drawInterval)
            {
                var pointIndex = index;
                var pt = graph.Points[index];
                var depth = -pt.Position.x;
                if (!IsDepthVisible(depth))
                {
                    //We assume points are sorted from depth and this point is no longer visible
                    //So no point to check other ones that will not generate visible data
                    if (hasFoundFirst)
                    {
                        indexOfLast = pointIndex;
                        break;
                    }

                    continue;
                }

                if (!hasFoundFirst)
                {
                    indexOfFirst = pointIndex;
                    hasFoundFirst = true;
                }
            }

            return new IntRange(indexOfFirst, indexOfLast);
        }

        /// <summary>
        /// Lazily yields the strided visible points with the same early stop. Callers copy the
        /// result with ToArray before drawing.
        /// </summary>
        private IEnumerable<AxisGraphModel.Point> GetVisblePoints(AxisGraphModel.SeriesModel graph, int drawInterval)
        {
            bool hasAddedPoints = false;
            for (var index = 0; index < graph.Points.Length; index += drawInterval)
            {
                var pt = graph.Points[index];
                var depth = -Mathf.Abs(pt.Position.x);
                if (!IsDepthVisible(depth))
                {
                    //We assume points are sorted from depth and this point is no longer visible
                    //So no point to check other ones that will not generate visible data
                    if (hasAddedPoints)
                        break;

                    continue;
                }

                if (!hasAddedPoints) hasAddedPoints = true;
                yield return pt;
            }
        }
        private float GetNormalizedX(float fullValue, FloatRange scale)
        {
            return GraphTools.TransformValueByScaleType(fullValue, scale, DrawSettings.Scale);
        }

        /// <summary>
        /// Takes depth before value but returns x as the normalized value and y as the relative
        /// height.
        /// </summary>
        private Vector2 GetNormalizedPoint(float utmDepth, float value, FloatRange scale)
        {
            return new Vector2(GetNormalizedX(value, scale), GetRelativeDepthPosition(utmDepth));
        }

        private bool IsDepthVisible(float utmDepth)
        {
            return _visibleUtmDepthRange.Includes(utmDepth);
        }
        
        /// <summary>
        /// Relative position for the draw canvas container
        /// </summary>
        private float GetRelativeDepthPosition(float utmDepth)
        {
            // 0 is the container bottom and 1 its top. A point 150 px above the bottom of a 300 px
            // container gives 0.5; values outside 0..1 fall off the canvas.
            var local = GetScreenDepth(utmDepth);
            return local / _containerHeight;
        }

        private float GetScreenDepth(float utmDepth)
        {
            // Depth is forced negative and shifted by the well's depth offset before conversion.
            // The result is then measured from the container's bottom edge.
            return WellNav.UtmDepthToScreenPosition(-Mathf.Abs(utmDepth) + Well.DepthOffsetUtm) - ContainerBounds.Bottom;
        }

        private void MoveToPlotTop()
        {
            // Max is the shallowest plotted depth.
            var localUtm = _plottableUtmDepthRange.Max;
            WellNav.PanToUtmDepth(localUtm);
        }

        private void MoveToPlotBottom()
        {
            // Min is the deepest plotted depth.
            var localUtm = _plottableUtmDepthRange.Min;
            WellNav.PanToUtmDepth(localUtm);
        }
        
        float GetFixedScale(float value)
        {
            return value > 10 ? Mathf.CeilToInt(value)  : value;
        }
        
        /// <summary>
        /// Starts at Left, matching the container's unflipped scale, so a first Left request does
        /// nothing.
        /// </summary>
        GraphAlignment _appliedAlignment = GraphAlignment.Left;
        Tweener _alignTween;
        
        /// <summary>
        /// Locks every controller to the same range. Nothing happens while scales are hidden.
        /// </summary>
        public void SetLockedScale(FloatRange scale)
        {
            if (!_scales.HasContent() || !_displayScales) return;
            foreach (var scl in _scales)
            {
                scl.SetLockedScale(scale);
            }
        }

        /// <summary>
        /// Flips the data container horizontally by tweening its x scale to 1 or -1 over 0.2 s. Any
        /// running tween is killed without completing, so the latest request wins. Scale labels are
        /// then swapped to match.
        /// </summary>
        private void UpdateGraphAlignment(GraphAlignment align)
        {
            if (align == _appliedAlignment) return;
            
            _appliedAlignment = align;
            var xScale = align == GraphAlignment.Left ? 1 : -1;
            _alignTween?.Kill(false);
            _alignTween = _graphContainerOuter.transform.DOScaleX(xScale, 0.2f).SetEase(Ease.InOutQuart);
            TryUpdateScaleLabel();
        }

        public void SetDynamicScaling()
        {
            if (!_scales.HasContent() || !_displayScales) return;
            foreach (var scl in _scales)
            {
                scl.SetDynamicScaling();
            }
        }

        /// <summary>
        /// Legends and scale controllers are paired by index, so they are expected to have equal
        /// counts, as UpdateGraphModel creates them.
        /// </summary>
        public void TryUpdateScaleLabel()
        {
            if (!_scales.HasContent() || !_displayScales) return;

            for (var i = 0; i < _activeGraphLegends.Count;  i++)
            {
                var ui = _activeGraphLegends[i];
                var scale = _scales[i];
                UpdateScale(ui, scale.Unit, scale.CurrentScale, scale.HasLockedScale);
            }

        }

        /// <summary>
        /// Writes a scale's range into a legend. For units with a maximum, an upper value just
        /// above it (by less than 2) is shown as the maximum: with max 100, 101.5 shows as 100 and
        /// 103 stays 103. Right alignment swaps From and To because the graph is mirrored.
        /// </summary>
        void UpdateScale(GraphLegendUi ui, UnitType unit, FloatRange scale, bool isLocked)
        {
            if (!ui.HasScale) return;
                
            const float depthScaleMargin = 2;

            ui.HasLockedScale = isLocked;
                
            float GetModScale(float a, float? max = null)
            {
                if (max != null && unit.HasMaxValue())
                {
                    float dif =  a - max.Value;
                    if (a > max.Value && dif < depthScaleMargin)
                    {
                        return max.Value;
                    }
                }
                return a;
            }
                
            string from = GetModScale(scale.From).AutoFormatValue() ?? "";
            string to = GetModScale(scale.To, unit.UnitMaxValue()).AutoFormatValue() ?? "";
                
            switch (DrawSettings.Alignment.Value)
            {
                case GraphAlignment.Right:
                    ui.ScaleTo = from;
                    ui.ScaleFrom = to;
                    break;
                case GraphAlignment.Left:
                    ui.ScaleTo = to;
                    ui.ScaleFrom = from;
                    break;
            }
        }

        void OnRedrawn()
        {
            TryUpdateScaleLabel();
        }

        public void UpdatePointerIndicator() => UpdatePointerIndicator(true);

        /// <summary>
        /// Positions the snap indicator at the tooltip's snapped depth, either as a 1-unit bar for
        /// a point or as a bar covering a depth range. It is shown only while hovered, while this
        /// instance owns the tooltip, and while the target is on screen. It animates over 0.2 s
        /// unless tween is false.
        /// </summary>
        public void UpdatePointerIndicator(bool tween)
        {
            if (!IsHovered.Value)
            {
                _pointerSnapIndicator.Hide();
                return;
            }

            var bounds = ContainerBounds;
            var visibleScreenDepth = new FloatRange(bounds.Bottom, bounds.Top);
            var snapRectTr = _pointerSnapIndicator.RectTr();
            
            void SetRectTr(float height, float posY)
            {
                float time = tween ? 0.2f : 0f;
                snapRectTr.DOSizeDelta(Vector2.up * height, time);
                snapRectTr.DOMoveY(posY, time);
            }

            bool snapVisible = false;
            switch (Tooltip.SnappedDepthType)
            {
                case WellpathViewer.DepthType.Point:
                    _pointerSnapIndicator.VisibleAlpha = 0.5f;
                    snapRectTr.pivot = Vector2.one * 0.5f;
                    var loc = WellNav.UtmDepthToScreenPosition(Tooltip.SnappedPointerLogDepth + Well.DepthOffsetUtm);
                    snapVisible = HasTooltip && visibleScreenDepth.Includes(loc);
                    _pointerSnapIndicator.SetVisible(snapVisible);

                    if (!snapVisible) return;
                    SetRectTr(1, loc);
                    break;
                case WellpathViewer.DepthType.Range:
                    _pointerSnapIndicator.VisibleAlpha = 0.35f;
                    snapRectTr.pivot = new Vector2(0.5f, 0);
                    var locFrom = WellNav.UtmDepthToScreenPosition(Tooltip.SnappedPointerLogDepthRange.From +
                                                                   Well.DepthOffsetUtm);
                    var locTo = WellNav.UtmDepthToScreenPosition(Tooltip.SnappedPointerLogDepthRange.To +
                                                                 Well.DepthOffsetUtm);
                    snapVisible = HasTooltip && visibleScreenDepth.Overlaps(new FloatRange(locFrom, locTo));
                    _pointerSnapIndicator.SetVisible(snapVisible);

                    if (!snapVisible) return;
                    // Height is the range's screen span converted to canvas units. With the bottom
                    // pivot, posY places the bar's lower edge one span below locTo.
                    var delta = Mathf.Abs(locTo - locFrom) / MainCanvas.CanvasScale;
                    SetRectTr(delta, locTo - delta * MainCanvas.CanvasScale);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Wipes the active data canvases, the grid and the crossover canvas without releasing any
        /// canvas to the pool.
        /// </summary>
        void ClearDrawingCanvas()
        {
            foreach (var c in _activeCanvases)
            {
                c.Clear();
            }
            _gridCanvas.Clear();
            _crossColoringCanvas.Clear();
        }

        /// <summary>
        /// Resets the well, scales and axis, range and mixed models, clears the drawing and hides
        /// the legend. The label pool only exists after Init, hence the null check.
        /// </summary>
        public void Clear()
        {
            Well = null;
            _scales = null;
            ClearDrawingCanvas();
            _axisModel = null;
            _rangeModel = null;
            _mixedModel = null;
            ShowLegend(false);
            if (_labelPool != null)
            {
                _activeLabels.ReturnToPoolAndClear(_labelPool);
            }
        }

        /// <summary>
        /// Point markers are squares turned 45 degrees, sized _ptSize before conversion to
        /// container units.
        /// </summary>
        float _ptRotation = 45;
        float _ptSize = 2;
        /// <summary>
        /// Public multiplier for line-plot thickness, which DrawLinePlot scales by 0.01.
        /// </summary>
        public float LineMp = 0.5f;
        /// <summary>
        /// Crossover pairs waiting to be drawn. Being a set, identical pairs are stored only once.
        /// </summary>
        readonly HashSet<CrossoverPt> _crossoverData = new HashSet<CrossoverPt>();
        readonly HashSet<Vector2> _crossoverAreaCache = new HashSet<Vector2>();

        public bool HasTooltip => CurrentTooltipUser == this;
        /// <summary>
        /// Static, so only one renderer at a time owns the tooltip snap indicator.
        /// </summary>
        internal static WellViewBarPlotRenderer CurrentTooltipUser { get; private set; }


        /// <summary>
        /// Marks the track hovered and takes over the tooltip, then places the indicator
        /// immediately, without a tween.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            IsHovered.Value = true;
            CurrentTooltipUser = this;
            
            if (HasTooltip)
            {
                UpdatePointerIndicator(false);
            }
        }

        /// <summary>
        /// Releases the tooltip and hides the indicator. The static owner is set to null whichever
        /// instance held it.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            IsHovered.Value = false;
            CurrentTooltipUser = null;
             _pointerSnapIndicator.SetVisible(false);
        }
        
        public readonly BoolWatchable IsHovered = new BoolWatchable();
        

        /// <summary>
        /// Sets legend visibility and drops the existing labels. Logarithmic labels are recreated
        /// on the next draw.
        /// </summary>
        public void ShowLegend(bool show)
        {
            _axisLegend.SetVisible(show);
            ClearLegend();
        }

        protected void ClearLegend()
        {
            _activeLegendLabels.ReturnToPoolAndClear(_legendLabelPool);
        }
        
        /// <summary>
        /// Places a legend label at a fraction of the legend's width, so 0.25 on a 120-unit legend
        /// lands at 30. Positions at or beyond either edge are ignored.
        /// </summary>
        protected void SetLegendLabel(float ratioPosX, string text)
        {
            if (ratioPosX >= 1 || ratioPosX <= 0) return;

            var txt = _legendLabelPool.Get();
            txt.text = text;
            txt.rectTransform.anchoredPosition = Vector3.right * ratioPosX * _axisLegend.RectTr().Width();
            txt.gameObject.SetActive(true);
            _activeLegendLabels.Add(txt);
        }
    }
}
