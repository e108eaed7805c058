/*
 * Draws bar, line and point graphs for groups of tick stacks onto pooled PrimitiveCanvas layers,
 * with x and y axis labels, a grid, a legend that filters series, an editable and lockable x
 * range, and nested hover tooltips. DrawPlot and DrawComparePlot store the raw stacks and
 * settings. RefreshFilteredPlot then builds legend-filtered copies for both stacking modes, and
 * CalculateScaleX, CalculateSizeDependencies and CalculateScaleYAndTooltips must run in that
 * order, because each reads fields the one before it sets. Drawing happens in RefreshPlot, which
 * DirtyPlot defers to the next frame and which also runs on every step of the y-scale tween.
 * RefreshPlot rebuilds a TooltipData tree under each x column, and each frame LateUpdate tests
 * that tree against the pointer to show and highlight the hovered cells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using Dorvorio.Core.Utils;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MonoBehaviours.UI.Canvases;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Startup;
using JetBrains.Annotations;
using PrimitiveUI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    /// <summary>
    /// Expects its serialized references to be assigned, including at least two edit buttons and
    /// two lock buttons. Index 0 of each array belongs to the start of the x range and index 1 to
    /// its end.
    /// </summary>
    public class AxisPlotRenderer : MonoBehaviour
    {
        /// <summary>
        /// Y range used before any data arrives, after Clear, and whenever tick rounding yields
        /// NaN. At 0..0.1 it keeps the y range from being empty.
        /// </summary>
        private static readonly FloatRange _fallbackScaleY = new FloatRange(0f, 0.1f);

        /// <summary>
        /// Plot canvases currently taken from _canvasPool. Drawing fills them in order and moves to
        /// the next one once more than _maxPointsPerCanvas primitives have been counted.
        /// </summary>
        private readonly List<PrimitiveCanvas> _activePlotCanvases = new List<PrimitiveCanvas>();
        /// <summary>
        /// Shared, mutable stroke styles. SetTheme rewrites their colours. DisplayTooltip sets
        /// _gridStyle's thickness to 0 for the hover marker, and DrawGrid sets it back to 0.5.
        /// </summary>
        private readonly StrokeStyle _gridStyle = new StrokeStyle(Color.white, 0.5f, StrokeScaleMode.Absolute);
        private readonly StrokeStyle _gridHighlightStyle = new StrokeStyle(Color.white, 0.5f, StrokeScaleMode.Absolute);
        /// <summary>
        /// _plotStyle's colour and thickness are reset right before each bar, line or point series
        /// is drawn, so its state belongs to whichever draw call ran last.
        /// </summary>
        private readonly StrokeStyle _plotStyle = new StrokeStyle(Color.white, 5f, StrokeScaleMode.Absolute);
        private readonly StrokeStyle _markerStyle = new StrokeStyle(Color.white, 5f, StrokeScaleMode.Absolute);
        /// <summary>
        /// Normalized 0..1 positions of the grid lines. CalculateScaleYAndTooltips fills the
        /// vertical list, RefreshPlot fills the horizontal one, and DrawGrid draws both.
        /// </summary>
        private readonly List<float> _gridLinesHor = new List<float>();
        private readonly List<float> _gridLinesVert = new List<float>();
        /// <summary>
        /// Labels borrowed from _labelPool that are currently shown. They are returned to the pool
        /// through ReturnToPoolAndClear before new ones are placed.
        /// </summary>
        private readonly List<TMP_Text> _activeLabelsX = new List<TMP_Text>();
        private readonly List<TMP_Text> _activeLabelsY = new List<TMP_Text>();
        /// <summary>
        /// Shown x values in ascending order, one per unit step from ActiveScaleX.From to
        /// ActiveScaleX.To. Its indexes line up with the tick loops that run up to _xAxisNumPoints.
        /// </summary>
        private readonly List<float> _xAxisValues = new List<float>();
        /// <summary>
        /// Visible axis ranges as observable values. SetScaleX and the x tween write ActiveScaleX,
        /// the y tween writes ActiveScaleY, and every calculation and draw reads the current values
        /// directly.
        /// </summary>
        public readonly SWatchable<FloatRange> ActiveScaleX = new SWatchable<FloatRange>();
        public readonly SWatchable<FloatRange> ActiveScaleY = new SWatchable<FloatRange>(_fallbackScaleY);

        /// <summary>
        /// Pair of stack counts published for outside listeners; RefreshPlot sets both entries to
        /// the number of rendered tick stacks.
        /// </summary>
        public readonly SWatchable<(int oldNum, int newNum)> SkippedStacks = new SWatchable<(int, int)>();
        /// <summary>
        /// Legend-filtered tick stacks and their flattened series, keyed by stacking mode.
        /// RefreshFilteredPlot rebuilds both modes, and CurrentStacking selects the one that all
        /// later passes use.
        /// </summary>
        private readonly Dictionary<StackingType, TickStack[]> _graphModels = new Dictionary<StackingType, TickStack[]>();
        private readonly Dictionary<StackingType, AxisGraphModel.SeriesModel[]> _seriesModels = new Dictionary<StackingType, AxisGraphModel.SeriesModel[]>();
        /// <summary>
        /// Normalized y band in which tick labels and horizontal grid lines are placed. The 5%
        /// margin beyond 0..1 keeps ticks lying just outside the plot during a tween.
        /// </summary>
        private readonly FloatRange _drawTickLimit = new FloatRange(-0.05f, 1.05f);
        /// <summary>
        /// One column per x value, each the root of a TooltipData tree. Its X hover range is that
        /// column's slice of the canvas width.
        /// </summary>
        private readonly List<TooltipColumnData> _tooltipDataX = new List<TooltipColumnData>();

        /// <summary>
        /// True while the pointer is over the plot canvas container. A change calls DisplayTooltip,
        /// and RefreshTooltip only clears the tooltip while it is false.
        /// </summary>
        private readonly BoolWatchable _plotIsHovered = new BoolWatchable();

        /// <summary>
        /// Alpha steps per series name, used while building the Linear-stacking copies. They are
        /// rebuilt on every RefreshFilteredPlot.
        /// </summary>
        private readonly List<AlphaStep> _alphaStepCache = new List<AlphaStep>();

        /// <summary>
        /// Duration and easing shared by the x and y scale tweens.
        /// </summary>
        [Header("For experimenting tweening y scale")]
        public float PlotTweenTime = 0.5f;
        public Ease PlotTweenEase = Ease.OutQuad;

        /// <summary>
        /// Scratch list holding one group's tooltip rows until they are copied into a LabelGroup.
        /// It is cleared per tick stack or per legend series.
        /// </summary>
        internal readonly List<ILabelPair> _tooltipGroupCache = new();

        /// <summary>
        /// Scratch list of leaf TooltipData nodes collected under the hovered column in
        /// RefreshTooltip.
        /// </summary>
        private readonly List<TooltipData> _tooltipDataCache = new();

        /// <summary>
        /// Each flag is set to true when a scale tween on that axis starts and to false from that
        /// tween's OnComplete.
        /// </summary>
        public readonly BoolWatchable IsTweeningScaleX = new BoolWatchable();
        public readonly BoolWatchable IsTweeningScaleY = new BoolWatchable();
        /// <summary>
        /// Per x value, the number of rendered tick stacks that hold a valid non-zero value.
        /// RefreshScaleX creates the keys and RefreshPlot fills the counts, which
        /// HideEmptyTickStacks uses to narrow each column's bar group.
        /// </summary>
        private readonly Dictionary<float, int> _stackCountCache = new Dictionary<float, int>();

        /// <summary>
        /// Open parent nodes while one column's tooltip tree is built. The column sits at the
        /// bottom, then an optional tick-stack parent and an optional sub-stack parent; leaves
        /// attach to whichever node is on top.
        /// </summary>
        private readonly Stack<TooltipData> _tooltipDataStack = new Stack<TooltipData>();

        /// <summary>
        /// Upper limit, in pixels, for the width of a single bar.
        /// </summary>
        private float _maxBarWidthPx = 20f;
        private float _spacingPercentage = 0.25f;
        /// <summary>
        /// Rotation given to the point squares, which turns them into diamonds; _ptSize is
        /// converted into canvas fractions by _pointForLineSize and _pointSize.
        /// </summary>
        private float _ptRotation = 45f;
        private float _ptSize = 2f;

        /// <summary>
        /// Minimum horizontal units per x label. CalculateSizeDependencies uses it to work out how
        /// many ticks to skip between labels.
        /// </summary>
        private readonly float _labelsMinSpaceX = 20f;
        private readonly float _labelsMinSpaceY = 20f;

        /// <summary>
        /// Primitive count after which drawing moves to another canvas. A line path adds one count
        /// per vertex.
        /// </summary>
        private int _maxPointsPerCanvas = 650;

        private RectTransform _rectTr;
        [SerializeField]
        private HoverHandler _hoverHandler;
        /// <summary>
        /// RectTransform of this object, looked up once and cached.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = GetComponent<RectTransform>());

        [SerializeField]
        private RectTransform _canvasContainer;
        [SerializeField]
        private PrimitiveCanvas _gridCanvas;
        [SerializeField]
        private RectTransform _plotCanvasContainer;
        [SerializeField]
        private PrimitiveCanvas _markerCanvas;

        [Space][SerializeField]
        private AxisPlotRendererXAxisRangeController _xAxisRangeController;

        [SerializeField]
        private Button[] _editXAxisRangeButtons;

        [SerializeField]
        private Button[] _lockedXAxisRangeButtons;

        [Space][SerializeField]
        private RectTransform _xLabelsParent;
        [SerializeField]
        private RectTransform _yLabelsParent;

        [Space][SerializeField]
        private TMP_Text _yAxisLabel;

        [Space][SerializeField]
        private ColoredListSelectionInput _plotLegend;
        public ColoredListSelectionInput PlotLegendSelection => _plotLegend;
        [SerializeField]
        private FlexVerticalLayout _legendLayout;

        [Header("Sprites")]
        [SerializeField]
        private Sprite _lockedIcon;
        [SerializeField]
        private Sprite _unlockedIcon;

        [Header("Prefabs")]
        [SerializeField]
        private TMP_Text _labelPrefab;
        [SerializeField]
        private PrimitiveCanvas _plotCanvasPrefab;

        /// <summary>
        /// Pools for plot canvases and axis labels, created in BaseInit. The label pool's release
        /// action deactivates a returned label.
        /// </summary>
        private Pool<PrimitiveCanvas> _canvasPool;
        private Pool<TMP_Text> _labelPool;
        /// <summary>
        /// Canvas that receives the next draw call; SetCanvasIndex sets it.
        /// </summary>
        private PrimitiveCanvas _currentPlotCanvas;

        /// <summary>
        /// Optional hook called for each x column with its x value and the rows gathered for it.
        /// The returned array replaces those rows.
        /// </summary>
        public Func<float, ILabelPair[], ILabelPair[]> TryOverrideTooltip;

        private const float _gridLineThickness = 0.5f;
        private const float _standardBarPlotThickness = 5f;
        private const float _linePlotThickness = 1f;

        private FloatRange _fullScaleX;
        /// <summary>
        /// Non-null stacks and their flattened series from the last DrawComparePlot. A null
        /// _rawModels makes HasDrawData false, which stops filtering and tooltips.
        /// </summary>
        private TickStack[] _rawModels;
        private AxisGraphModel.SeriesModel[] _rawSeries;
        /// <summary>
        /// Canvas container's rect size in local units. Many normalized positions are a pixel
        /// amount divided by its width.
        /// </summary>
        private Vector2 _plotCanvasSize;
        /// <summary>
        /// _xAxisNumPoints equals the rounded x range plus 1. _skipLabelsX is the number of ticks
        /// passed over between two x labels.
        /// </summary>
        private int _xAxisNumPoints;
        private int _skipLabelsX;
        /// <summary>
        /// Hovered column and leaf cells from the last RefreshTooltip. They are compared against
        /// the current frame so that DisplayTooltip runs only on a change.
        /// </summary>
        private TooltipColumnData _currentTooltipColumn;
        private TooltipData[] _currentTooltipCells;
        private TooltipUser _tooltipUser;
        /// <summary>
        /// Width of one x column as a fraction of the plot width, which works out to 1 /
        /// _xAxisNumPoints.
        /// </summary>
        private float _barWidthX;
        /// <summary>
        /// Unrounded y extremes gathered in CalculateScaleYAndTooltips before tick rounding. Both
        /// start at 0, so the y range includes zero.
        /// </summary>
        private float _minNonRoundedY;
        private float _maxNonRoundedY;
        /// <summary>
        /// True while DrawComparePlot is setting up. During that time RefreshPlot reschedules
        /// itself and SetScaleX only stores the value.
        /// </summary>
        private bool _redrawInProgress;
        private DrawSettings _drawSettings;
        /// <summary>
        /// True when more than one tick stack is passed in, so stacks stand side by side at each x
        /// value. Y totals are then measured per stack, and the tick-stack sum rules apply.
        /// </summary>
        private bool _hasCompareStacks;
        /// <summary>
        /// Guards BaseInit so that listeners and pools are set up only once.
        /// </summary>
        private bool _baseInited;
        /// <summary>
        /// Running scale tweens. A new tween on an axis kills the previous one first.
        /// </summary>
        private Tween _scaleTweenerX;
        private Tween _scaleTweenerY;
        /// <summary>
        /// Index of _currentPlotCanvas in _activePlotCanvases, and the number of primitives counted
        /// on that canvas so far.
        /// </summary>
        private int _drawingCanvasIndex;
        private int _drawnPtCounter;

        /// <summary>
        /// Scratch row list shared by all renderers because it is static, and by the tooltip
        /// builders here. Each user clears it first and copies it out with ToArray.
        /// </summary>
        internal static readonly List<ILabelPair> _tooltipCache = new List<ILabelPair>();

        public BoolWatchable XScaleFromLocked => _xAxisRangeController.FromLocked;
        public BoolWatchable XScaleToLocked => _xAxisRangeController.ToLocked;

        /// <summary>
        /// Models and series for the current stacking mode. They are null until RefreshFilteredPlot
        /// has filled the dictionaries.
        /// </summary>
        private TickStack[] RenderedTickStackModels => _graphModels.GetValueOrDefault(CurrentStacking);
        private AxisGraphModel.SeriesModel[] RenderedSeriesModels => _seriesModels.GetValueOrDefault(CurrentStacking);

        private bool HasDrawData => _rawModels.HasContent();

        public StackingType CurrentStacking { get; private set; }

        /// <summary>
        /// True after a draw that had series; hover is ignored until then.
        /// </summary>
        public bool HasDrawnPlot { get; private set; }

        /// <summary>
        /// One-time setup, run from the first DrawComparePlot. It hooks up hover, legend, range
        /// controller, lock button and input events, creates the pools and applies the current
        /// theme.
        /// </summary>
        private void BaseInit()
        {
            if (_baseInited) return;
            _baseInited = true;

            // Hover enter and exit on the plot canvas container feed OnPlotHoverChanged, which
            // drives all of the tooltip logic.
            _plotCanvasContainer.EnsureComponent<EventTrigger>().SetHoverEvents(OnPlotHoverChanged);

            // New plot canvases are instantiated under the plot container. New labels start under
            // the x label parent, and AddLabel reparents them as needed.
            _canvasPool = new Pool<PrimitiveCanvas>(() => Instantiate(_plotCanvasPrefab, _plotCanvasContainer));
            _labelPool = new Pool<TMP_Text>(
                () =>
                {
                    var newLabel = Instantiate(_labelPrefab, _xLabelsParent);
                    newLabel.StyleText(TextType.Regular);
                    return newLabel;
                },
                l => { },
                l => l.gameObject.SetActive(false)
            );

            // A legend change only marks the filtered plot dirty, so filtering and redrawing
            // happen on the next frame through RefreshFilteredPlot.
            _plotLegend.OnSelectionChanged += _ => DirtyFilteredPlot();
            _legendLayout.SetUseFitWidth(true);

            // Shows the tooltip as soon as hovering starts, before LateUpdate compares the hovered
            // cells.
            _plotIsHovered.OnValueChanged += DisplayTooltip;

            //for x axis controls
            _xAxisRangeController.SetVisible(false, true);
            // The range controller starts hidden and inactive; the edit buttons open it.
            _xAxisRangeController.gameObject.SetActive(false);
            _xAxisRangeController.OnAxisRangeChanged += TweenScaleX;

            foreach (var button in _editXAxisRangeButtons)
            {
                // The first edit button opens the controller on the lower x bound and any other
                // button on the upper bound. Each edit button starts hidden.
                button.onClick.AddListener(() => { ShowEditX(true, button == _editXAxisRangeButtons[0]); });
                button.EnsureComponent<FadeableElement>().HideImmediate();
            }

            // Lock buttons fade to half alpha when hidden but keep receiving raycasts, so an
            // unlocked end can still be clicked to lock it.
            foreach (var lockBtn in _lockedXAxisRangeButtons)
            {
                var fade = lockBtn.GetComponent<FadeableElement>();
                fade.HiddenAlpha = 0.5f;
                fade.RaycastSettings = FadeableElement.RaycastSetting.AlwaysOn;
            }

            // Button 0 toggles the lock on the start of the x range, and button 1 the lock on its
            // end.
            _lockedXAxisRangeButtons[0].onClick.AddListener(_xAxisRangeController.ToggleFromLocked);
            _lockedXAxisRangeButtons[1].onClick.AddListener(_xAxisRangeController.ToggleToLocked);
            // The sprite and fade follow each lock flag; the two direct calls below set the
            // starting look.
            XScaleFromLocked.OnValueChanged += RefreshXScaleFromLockedVisuals;
            XScaleToLocked.OnValueChanged += RefreshXScaleToLockedVisuals;
            RefreshXScaleFromLockedVisuals();
            RefreshXScaleToLockedVisuals();
            // Unlocking an end tweens it back to the dynamic data scale; see ApplyXScaleFromLocked
            // and ApplyXScaleToLocked.
            XScaleFromLocked.OnChanged += ApplyXScaleFromLocked;
            XScaleToLocked.OnChanged += ApplyXScaleToLocked;

            InputHandler.IsScrolling.OnValueChanged += ScrollZoom;
            InputHandler.Instance.OnScrollWheel += ScrollZoom;


            SetTheme(ApplicationSettings.Theme.UiStyle);
        }

        /// <summary>
        /// Recolours the grid, the highlight, the marker and every label, including pooled ones,
        /// then redraws the grid. It can run before BaseInit, which is why the pool is accessed
        /// with a null check. Plot shapes take the new blend colour on their next RefreshPlot.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            // Grid lines are mixed 80% of the way toward the dark UI colour and the highlight line
            // only 20%, so the highlight stands out against the grid.
            _gridStyle.color = Color.Lerp(style.IconColor, style.UiDark, 0.8f);
            _gridHighlightStyle.color = Color.Lerp(style.IconColor, style.UiDark, 0.2f);
            _markerColor = style.UiLight;
            // Translucent series colours are blended against this colour instead of being drawn
            // see-through; see GetAlphaFixColor.
            _alphaBlendColor = style.UiMedium;

            _yAxisLabel.StyleText(TextType.Header2);
            _plotLegend.SetTheme(style);

            _activeLabelsX.StyleText(TextType.Regular);
            _activeLabelsY.StyleText(TextType.Regular);
            _labelPool?.GetAllPooled().StyleText(TextType.Regular);

            _xAxisRangeController.SetTheme(style);
            foreach (var b in _editXAxisRangeButtons) b.StyleButton(style, SelectableStyle.Dark, false);
            foreach (var b in _lockedXAxisRangeButtons) b.StyleButton(style, SelectableStyle.Icon, true);

            DrawGrid();
        }

        [UsedImplicitly]
        private void OnRectTransformDimensionsChange()
        {
            // Ignores resizes before any data has been drawn, or after Clear.
            if (_rawModels == null) return;
            DirtyRectTransformSizeDependencies();
        }
        private void DirtyRectTransformSizeDependencies()
        {
            // Runs the recalculation on the next frame, under an id built from this object's
            // instance id.
            InputHandler.Instance.CallNextFrameId(
                $"AxisPlotRenderer{gameObject.GetInstanceID()}RefreshRectTransformSizeDependencies",
                RefreshRectTransformSizeDependencies
            );
        }
        /// <summary>
        /// Used for size changes only. Column width, label skipping, x labels, tooltip columns and
        /// the y range are recomputed for the new rect, and a redraw is scheduled; the x scale
        /// stays as it is.
        /// </summary>
        private void RefreshRectTransformSizeDependencies()
        {
            CalculateSizeDependencies();
            CalculateScaleYAndTooltips();
            DirtyPlot();
        }

        /// <summary>
        /// Puts the models into a single unnamed tick stack, so the plot shows no side-by-side
        /// comparison.
        /// </summary>
        public void DrawPlot(AxisGraphModel model, DrawSettings drawSettings) => DrawPlot(new[] { model }, drawSettings);

        /// <summary>
        /// Same as above for several models: they become the sub-stacks of one unnamed tick stack.
        /// </summary>
        public void DrawPlot(AxisGraphModel[] models, DrawSettings drawSettings) =>
            DrawComparePlot(new[] { new TickStack(string.Empty, models) }, drawSettings);

        /// <summary>
        /// Main entry point; each TickStack is drawn as its own bar slot at every x value. It
        /// applies the settings, the x and y scales, the lock state and the legend, then runs
        /// RefreshFilteredPlot directly, which computes the scales and schedules the draw.
        /// </summary>
        public void DrawComparePlot(TickStack[] stacks, DrawSettings drawSettings)
        {
            _redrawInProgress = true;

            BaseInit();

            // Null settings fall back to a default DrawSettings.
            _drawSettings = drawSettings ?? new DrawSettings();
            // More than one entry in stacks turns on compare mode.
            _hasCompareStacks = stacks?.Length > 1;

            // With no stacks the plot is cleared. If the settings give an EmptyPlotScale, the y
            // axis tweens to that range rounded to tick values, so an empty chart still shows a y
            // scale.
            if (!stacks.HasContent())
            {
                Clear();
                if (_drawSettings.YAxis.EmptyPlotScale != null)
                {
                    var lastScale = ActiveScaleY;
                    var lastText = _yAxisLabel.text;

                    ActiveScaleY.Value = lastScale;
                    _yAxisLabel.text = lastText;
                    HasDrawnPlot = false;
                    TweenScaleY(_drawSettings.YAxis.EmptyPlotScale.Value, true);
                }
                return;
            }

            // Null stacks are dropped from rendering and from the flattened series list.
            _rawModels = stacks.Where(x => x != null).ToArray();
            // Flattens every series of every sub-stack for the legend and for the include-all test
            // in RefreshFilteredPlot; null series are dropped.
            _rawSeries = _rawModels.SelectMany(s => s.SubStacks)
                .SelectMany(m => m?.Graphs)
                .Where(gr => gr != null)
                .ToArray();

            // Applies the configured legend row height before the legend layout is set.
            _plotLegend.SetForcedFlexLayoutItemHeight(_drawSettings.LegendHeight);

            // Stacks without a single series are treated the same as no data.
            if (!_rawSeries.HasContent())
            {
                Clear();
                return;
            }

            // Sets the y axis title from the settings.
            _yAxisLabel.text = _drawSettings.YAxis.AxisLabel;

            // Copies the configured lock flags into the range controller's watchables, which drive
            // the lock button visuals and the unlock handlers.
            if (_drawSettings.XAxis.Scale != null)
            {
                XScaleFromLocked.Value = _drawSettings.XAxis.Scale.LockedFrom;
                XScaleToLocked.Value = _drawSettings.XAxis.Scale.LockedTo;
            }

            // Stored while _redrawInProgress is true, so SetScaleX only records the range and does
            // not recalculate.
            var initScale = _drawSettings.XAxis.GetInitialScale();
            if (initScale != null)
                SetScaleX(initScale.Value);

            // Without an initial y scale the range jumps to the fallback. An initial scale that
            // differs from the current range is tweened to instead.
            if (_drawSettings.YAxis.InitialScale == null)
                ActiveScaleY.Value = _fallbackScaleY;

            else if (_drawSettings.YAxis.InitialScale.Value != ActiveScaleY)
                TweenScaleY(_drawSettings.YAxis.InitialScale.Value);

            // Lock buttons are shown only when the settings allow a custom x scale.
            foreach (var b in _lockedXAxisRangeButtons)
                b.gameObject.SetActive(_drawSettings.XAxis.AllowCustomScale);

            if (_drawSettings != null && !_drawSettings.OverrideLegend)
            {
                // The legend lists one entry per distinct series name, using the colour of the
                // first series with that name. The layout is replaced only when that list differs
                // from the current one.
                var distinctSeries = _rawSeries.Select(gr => new ColorLabelPair(gr.Name, gr.Color)).DistinctBy(l => l.Label).ToArray();
                if (!ListExtensions.EqualsCollection(distinctSeries, _plotLegend.LayoutItems))
                {
                    _plotLegend.SetLayout(distinctSeries);
                }

                // ResetLegendSelection selects every entry first. An explicit LegendSelection then
                // takes over, and an empty one selects every entry.
                if (_drawSettings.ResetLegendSelection) _plotLegend.SelectAll();

                if (_drawSettings.LegendSelection != null)
                {
                    if (_drawSettings.LegendSelection.HasAny()) _plotLegend.SetSelected(_drawSettings.LegendSelection);
                    else _plotLegend.SelectAll();
                }
            }

            // Cleared before RefreshFilteredPlot so that the calculations and the draw it
            // schedules are no longer deferred.
            _redrawInProgress = false;
            // The legend layout is rebuilt on a later frame through the input handler's next-frame
            // call.
            InputHandler.Instance.CallNextFrame(_plotLegend.RebuildLayout, 1);
            RefreshFilteredPlot();

            HasDrawnPlot = true;
        }
        /// <summary>
        /// Order matters. Scale X sets _xAxisValues and _xAxisNumPoints; the size step turns those
        /// into column width and label skipping; and the y and tooltip pass needs both before the
        /// deferred redraw.
        /// </summary>
        private void CalculateAndDrawFilteredPlot()
        {
            if (!RenderedTickStackModels.HasContent())
            {
                Clear();
                return;
            }

            CalculateScaleX();
            CalculateSizeDependencies();

            // With no x values, for example when the x range runs backwards, y, tooltips and
            // drawing are left untouched.
            if (!_xAxisValues.HasContent()) return;

            CalculateScaleYAndTooltips();
            DirtyPlot();
        }
        /// <summary>
        /// Switching the stacking mode rebuilds the filtered models on the next frame and redraws
        /// them with the other grouping.
        /// </summary>
        public void SetStackingType(StackingType stackingType)
        {
            CurrentStacking = stackingType;
            DirtyFilteredPlot();
        }
        /// <summary>
        /// Takes effect on the next RefreshFilteredPlot, where the SeriesName restructuring reads
        /// it; nothing is redrawn here.
        /// </summary>
        public void SetStackLinePlots(bool stackLines)
        {
            if (_drawSettings == null) return;
            _drawSettings.StackLinePlots = stackLines;
        }
        /// <summary>
        /// Deferred to the next frame under an id that includes this object's instance id.
        /// </summary>
        public void DirtyFilteredPlot() => InputHandler.Instance.CallNextFrameId($"plotrenderer_dirtyFiltered_{gameObject.GetInstanceID()}", RefreshFilteredPlot);
        /// <summary>
        /// Builds legend-filtered tick stacks for both stacking modes from _rawModels, stores them
        /// together with their flattened series that have points, then recalculates and schedules
        /// the draw.
        /// </summary>
        private void RefreshFilteredPlot()
        {
            if (!HasDrawData) return;

            // Every series is kept when the legend is overridden, has no selection, or has as many
            // selected entries as there are raw series. Otherwise only series whose name is
            // selected survive.
            var includeAllGraphs = _drawSettings.OverrideLegend || !_plotLegend.HasSelection || _plotLegend.SelectionCount == _rawSeries.Length;
            TickStack[] filteredModels = null;
            // Labels of the selected legend entries, in the legend's sorted order.
            var legendSelection = _plotLegend.SelectionSorted.Select(p => p.Label).ToArray();

            _graphModels.Clear();
            _graphModels.Add(StackingType.Linear, GetModels(StackingType.Linear));
            _graphModels.Add(StackingType.SeriesName, GetModels(StackingType.SeriesName));

            // The series lists hold only series that have points. Later passes use
            // RenderedSeriesModels.Contains to skip the rest.
            _seriesModels.Clear();
            _seriesModels.Add(StackingType.Linear, _graphModels[StackingType.Linear].SelectMany(m => m.SubStacks).SelectMany(g => g.Graphs).Where(g => g.Points.HasContent()).ToArray());
            _seriesModels.Add(StackingType.SeriesName, _graphModels[StackingType.SeriesName].SelectMany(m => m.SubStacks).SelectMany(g => g.Graphs).Where(g => g != null && g.Points.HasContent()).ToArray());

            CalculateAndDrawFilteredPlot();

            // Returns the tick stacks for one stacking mode, filtered by the legend selection.
            TickStack[] GetModels(StackingType stackingType)
            {
                switch (stackingType)
                {
                    // Linear keeps the original tick-stack and sub-stack layout. Each sub-stack is
                    // copied with filtered series and newly tinted colours.
                    case StackingType.Linear:
                        filteredModels = new TickStack[_rawModels.Length];

                        var allEntries = _rawModels.SelectMany(m => m.SubStacks).SelectMany(s => s.Graphs).Where(g => g != null).ToArray();
                        // For each distinct series name, counts how many series across all stacks
                        // share it. A name used in three sub-stacks, for example, gets an
                        // AlphaStep with 3 steps.
                        var stepNames = allEntries.Select(g => g.Name).Distinct().ToArray();

                        _alphaStepCache.Clear();
                        foreach (var seriesName in stepNames)
                        {
                            var numSteps = allEntries.Count(s => s.Name == seriesName);
                            _alphaStepCache.Add(new AlphaStep(seriesName, numSteps));
                        }

                        for (var i = 0; i < _rawModels.Length; i++)
                        {
                            var models = _rawModels[i].SubStacks;
                            var stackCopy = new AxisGraphModel[models.Length];
                            for (var j = 0; j < models.Length; j++)
                            {
                                var model = models[j];
                                var newSeriesRaw = GetSeries(model).ToArray();
                                stackCopy[j] = model.MakeCopyWithNewSeries(newSeriesRaw.ToArray());
                            }
                            filteredModels[i] = new TickStack(_rawModels[i].Name, stackCopy);

                            // The steps are reset after each tick stack, so the alpha sequence
                            // restarts for every stack.
                            foreach (var step in _alphaStepCache) step.ResetAlpha();
                        }
                        break;
                    case StackingType.SeriesName:
                        // Distinct names of the series to keep. RestructureBySeriesName builds the
                        // stacks from them, and CalculateScaleYAndTooltips later matches sub-stack
                        // names against legend labels.
                        var seriesFilter = _rawModels.SelectMany(g => g.SubStacks).SelectMany(g => g.Graphs).Where(g => g != null).Select(g => g.Name).Where(g => includeAllGraphs || legendSelection.Contains(g)).Distinct().ToArray();
                        // Passes the x values currently in _xAxisValues, which the last
                        // RefreshScaleX produced.
                        return GraphTools.RestructureBySeriesName(_rawModels, seriesFilter, _drawSettings.StackLinePlots, _xAxisValues.ToArray());
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return filteredModels;

                // Yields filtered copies of a sub-stack's series, with copied points and a colour
                // whose alpha comes from the AlphaStep for that name, or 1 if the name has none.
                IEnumerable<AxisGraphModel.SeriesModel> GetSeries(AxisGraphModel model)
                {
                    foreach (var seriesModel in model.Graphs)
                    {
                        if (seriesModel == null) continue;
                        if (includeAllGraphs || legendSelection.Contains(seriesModel.Name))
                        {
                            // Points are copied so the filtered models don't share point objects
                            // with the raw input. Only Position and IsValid are carried over.
                            var seriesTrimmed = seriesModel.MakeCopyWithNewPoints(GetPoints().ToArray());
                            var numSteps = _alphaStepCache.FirstOrDefault(a => a.SeriesName == seriesTrimmed.Name)?.Alpha ?? 1f;
                            seriesTrimmed.Color =
                                seriesModel.Color.Alpha(numSteps);
                            yield return seriesTrimmed;

                            IEnumerable<AxisGraphModel.Point> GetPoints()
                            {
                                if (seriesModel.Points.HasContent())
                                {
                                    foreach (var point in seriesModel.Points)
                                    {
                                        yield return new AxisGraphModel.Point(new Vector2(point.Position.x, point.Position.y))
                                        {
                                            IsValid = point.IsValid
                                        };
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Derives label skipping and column width from the container size. For example, 400 units
        /// wide with 50 x values gives maxLabelsX 20, _skipLabelsX = floor(50 / 20) = 2 (a label on
        /// every third tick), and _barWidthX = (400 / 50) / 400 = 0.02.
        /// </summary>
        private void CalculateSizeDependencies()
        {
            _plotCanvasSize = _canvasContainer.rect.size;

            var maxLabelsX = (int)(_plotCanvasSize.x / _labelsMinSpaceX);
            _skipLabelsX = Mathf.FloorToInt(_xAxisNumPoints / (float)maxLabelsX);

            var labelWidth = _plotCanvasSize.x / _xAxisNumPoints;
            _barWidthX = labelWidth / _plotCanvasSize.x;
        }
        /// <summary>
        /// Finds the x extent of the rendered data, starting from the dynamic data scale when one
        /// is set so the result covers it. For example, dynamic 2000..2010 with points from 1998 to
        /// 2005 gives 1998..2010. Without a dynamic scale or points the range stays +inf..-inf, and
        /// RefreshScaleX then produces no x values.
        /// </summary>
        private void CalculateScaleX()
        {
            var minX = _drawSettings.XAxis.DynamicDataScale?.From ?? float.PositiveInfinity;
            var maxX = _drawSettings.XAxis.DynamicDataScale?.To ?? float.NegativeInfinity;

            foreach (var series in RenderedSeriesModels)
            {
                foreach (var p in series.Points)
                {
                    var tickPosX = p.Position.x;
                    minX = Mathf.Min(minX, tickPosX);
                    maxX = Mathf.Max(maxX, tickPosX);
                }
            }

            var scale = new FloatRange(minX, maxX);
            // When the settings give an initial scale and a non-zero x scale is already active,
            // that scale is kept. Otherwise the data extent becomes the active scale.
            ActiveScaleX.Value = _drawSettings.XAxis.GetInitialScale() != null && !ActiveScaleX.Value.IsZero() ? ActiveScaleX : scale;

            // The range controller is initialised with the new scales before the x values are
            // rebuilt.
            InitXAxisRangeController();
            RefreshScaleX();
        }
        /// <summary>
        /// Each optional scale falls back to the active x scale when it is not set.
        /// </summary>
        private void InitXAxisRangeController()
        {
            _xAxisRangeController.Init(
                ActiveScaleX,
                _drawSettings.XAxis.DynamicDataScale != null ? _drawSettings.XAxis.DynamicDataScale.Value : ActiveScaleX,
                _drawSettings.XAxis.OuterDataScale != null ? _drawSettings.XAxis.OuterDataScale.Value : ActiveScaleX,
                _drawSettings.XAxis.CustomOverrideOuterScale != null ? _drawSettings.XAxis.CustomOverrideOuterScale.Value : ActiveScaleX
            );
        }
        /// <summary>
        /// Lists one x value per unit step from From to To inclusive, and resets the stack counts
        /// per value. For example, 2000..2010 gives 11 values and _xAxisNumPoints = 10 + 1 = 11,
        /// while a fractional start such as 1.5..3.5 gives 1.5, 2.5 and 3.5.
        /// </summary>
        private void RefreshScaleX()
        {
            _xAxisValues.Clear();
            _xAxisValues.AddRange(GetValues().Distinct().OrderBy(v => v));
            _xAxisNumPoints = Mathf.RoundToInt(ActiveScaleX.Value.Range()) + 1;

            // The keys must match _xAxisValues exactly, because RefreshPlot indexes this
            // dictionary with those values.
            _stackCountCache.Clear();
            foreach (var v in _xAxisValues)
            {
                _stackCountCache.Add(v, 0);
            }

            IEnumerable<float> GetValues()
            {
                for (var i = ActiveScaleX.Value.From; i <= ActiveScaleX.Value.To; i++) yield return i;
            }
        }

        /// <summary>
        /// Rebuilds x labels, tooltip columns and vertical grid lines, then finds the y range from
        /// the stacked totals and tweens toward it. Only bar, radial (the portfolio's models), line
        /// (models regrouped by series name) and wellpath axis types are supported.
        /// </summary>
        private void CalculateScaleYAndTooltips()
        {
            // The first sub-stack of the first tick stack decides the axis type. Without such a
            // model nothing is recalculated and y is not tweened.
            var axisLabelTr = RenderedTickStackModels?.GetFirst()?.SubStacks?.GetFirst();
            if (axisLabelTr == null) return;

            float tickMin, tickMax;
            switch (axisLabelTr.Type)
            {
                case AxisGraphModel.AxisType.Bar:
                case AxisGraphModel.AxisType.Radial:
                case AxisGraphModel.AxisType.Line:
                case AxisGraphModel.AxisType.Wellpath:

                    // Old x labels and tooltip columns are dropped; they are rebuilt tick by tick
                    // below.
                    ListExtensions.ReturnToPoolAndClear(_activeLabelsX, _labelPool);
                    _tooltipDataX.Clear();

                    _gridLinesVert.Clear();

                    // Both extremes start at 0, which keeps zero inside the y range. Values from 5
                    // to 40 alone, for example, give 0..40 before rounding.
                    _minNonRoundedY = 0;
                    _maxNonRoundedY = 0;
                    var skipCounter = 0;

                    // Line and point series add their own direction-adjusted minimum and maximum.
                    // Bars are handled per tick below, as stacked totals.
                    foreach (var graph in RenderedSeriesModels.Where(g => g.PlotType != GraphPlotType.Bar))
                    {
                        var yValues = graph.Points.Select(p => GetDrawValueY(p.Position.y, graph.OverridePlotDirection)).ToArray();
                        CalculateMinMaxY(yValues.Min(), yValues.Max());
                    }

                    RectTransform axisYTrLast = null;
                    // Column centres start half a column in, and each tick moves on by _barWidthX.
                    var nextPosX = _barWidthX / 2;
                    for (var iXAxisValue = 0; iXAxisValue < _xAxisNumPoints; iXAxisValue++)
                    {
                        var axisX = _xAxisValues[iXAxisValue];
                        // Positive and negative bar values are stacked separately. For example,
                        // bars of 30, 20 and -10 at one x give totals of 50 and -10, which widen
                        // the range to at least -10..50.
                        var totalYPos = 0f;
                        var totalYNeg = 0f;

                        foreach (var tickStack in RenderedTickStackModels)
                        {
                            foreach (var subStack in tickStack.SubStacks)
                            {
                                foreach (var graph in subStack.Graphs)
                                {
                                    if (!RenderedSeriesModels.Contains(graph)) continue;
                                    // Only bar series count toward the stacked totals.
                                    if (graph.PlotType == GraphPlotType.Point || graph.PlotType == GraphPlotType.Line) continue;
                                    if (!GraphTools.TryGetValueY(graph, axisX, out var foundPt)) continue;

                                    var nextY = foundPt.Position.y;
                                    if (!nextY.IsValidValue()) continue;
                                    nextY = GetDrawValueY(nextY, graph.OverridePlotDirection);

                                    if (nextY > 0) totalYPos += nextY;
                                    else totalYNeg += nextY;
                                }
                            }

                            CalculateMinMaxY(totalYNeg, totalYPos);
                            // Compare stacks stand side by side, so the totals restart for each
                            // stack and the range fits the tallest single stack rather than the
                            // sum of all stacks.
                            if (_hasCompareStacks)
                            {
                                totalYPos = 0;
                                totalYNeg = 0;
                            }
                        }

                        var roundedValueX = _xAxisValues[iXAxisValue];

                        // The label text is the x value, rounded to an integer by default; 2005.0,
                        // for example, shows as 2005.
                        var axisValueString = (_drawSettings.XAxis.RoundLabelTicksToInt ? Mathf.RoundToInt(roundedValueX) : roundedValueX).ToString();
                        // Column hover range, from half a column left of the centre to half a
                        // column right of it. For column 0 with _barWidthX 0.1 that is 0..0.1.
                        var rectMin = nextPosX - (_barWidthX / 2);
                        var tooltipSum = 0f;

                        _tooltipCache.Clear();
                        // A non-empty unit is added to the column header text in parentheses.
                        var yUnit = _drawSettings.YAxis.Unit.IsNullOrEmpty() ? string.Empty : $" ({_drawSettings.YAxis.Unit})";

                        ILabelPair tooltipXLabel = new LabelContentPair(
                            TryGetFixedLabelX(axisValueString) + yUnit,
                            string.Empty
                        );

                        var nextPosY = 0f;
                        switch (CurrentStacking)
                        {
                            case StackingType.Linear:
                                // Linear: rows are grouped per sub-stack in model order, and a
                                // named sub-stack gets a name row before its group.
                                for (var iTickStack = 0; iTickStack < RenderedTickStackModels.Length; iTickStack++)
                                {
                                    var tickStackModel = RenderedTickStackModels[iTickStack];
                                    var totalSum = 0f;
                                    _tooltipGroupCache.Clear();
                                    foreach (var subStack in tickStackModel.SubStacks)
                                    {
                                        foreach (var graph in subStack.Graphs)
                                        {
                                            if (!GraphTools.TryGetValueY(graph, axisX, out var foundPt)) continue;

                                            var nextY = foundPt.Position.y;
                                            if (!nextY.IsValidValue()) continue;

                                            var tooltipRow = new LabelContentPair(new ColorLabelPair(graph.Name, GetAlphaFixColor(graph.Color)), nextY);
                                            AddToGroupCache(tooltipRow, nextY);
                                            totalSum += nextY;
                                        }
                                        if (_tooltipGroupCache.HasContent())
                                        {
                                            if (!subStack.Name.IsNullOrEmpty())
                                            {
                                                var nameRow = new LabelContentPair(subStack.Name ?? "", string.Empty);
                                                _tooltipCache.Add(nameRow);
                                            }

                                            var group = new LabelGroup(_tooltipGroupCache.ToArray());
                                            _tooltipCache.Add(group);
                                        }
                                    }
                                    tooltipSum += totalSum;
                                }
                                break;
                            // SeriesName: one group per selected legend entry, headed by that
                            // entry's label and colour, gathering the matching sub-stacks from
                            // every tick stack.
                            case StackingType.SeriesName:
                                var selectedSeries = _plotLegend.SelectionSorted.ToArray();
                                foreach (var legendSeries in selectedSeries)
                                {
                                    var totalSum = 0f;
                                    _tooltipGroupCache.Clear();
                                    foreach (var tickStackModel in RenderedTickStackModels)
                                    {
                                        for (var iSubStack = tickStackModel.SubStacks.Length - 1; iSubStack >= 0; iSubStack--) // go backwards to render order in case of transparency
                                        {
                                            var subStack = tickStackModel.SubStacks[iSubStack];
                                            // When the legend is overridden the name match is
                                            // skipped, so every sub-stack is gathered under each
                                            // selected entry.
                                            if (!_drawSettings.OverrideLegend)
                                                if (subStack.Name != legendSeries.Label) continue;

                                            foreach (var graph in subStack.Graphs.ToArray())
                                            {
                                                if (!GraphTools.TryGetValueY(graph, axisX, out var foundPt)) continue;

                                                var nextY = foundPt.Position.y;
                                                if (!nextY.IsValidValue()) continue;

                                                var tooltipRow = new LabelContentPair(graph.Name ?? "", nextY);
                                                AddToGroupCache(tooltipRow, nextY);
                                                totalSum += nextY;
                                            }
                                        }
                                    }

                                    if (_tooltipGroupCache.HasContent())
                                    {
                                        ILabelPair nameRow = new ColorLabelPair(legendSeries.Label ?? "", legendSeries.Color);
                                        var group = new LabelGroup(_tooltipGroupCache.ToArray());

                                        _tooltipCache.Add(nameRow);
                                        _tooltipCache.Add(group);
                                    }
                                    tooltipSum += totalSum;
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                        // With AddTotalSumToTooltip the column header also carries the sum of
                        // every value gathered for this x.
                        if (_drawSettings.AddTotalSumToTooltip)
                        {
                            tooltipXLabel = new LabelContentPair(
                                TryGetFixedLabelX(tooltipXLabel.Label) ?? "",
                                tooltipSum
                            );
                        }

                        var tooltipArr = _tooltipCache.ToArray();
                        // If set, the override hook may replace the rows gathered for this column.
                        if (TryOverrideTooltip != null) tooltipArr = TryOverrideTooltip(axisX, tooltipArr);

                        tooltipArr.NormalizeCommas();

                        // Each column starts with no rows of its own; RefreshPlot fills its child
                        // tree.
                        var columnTooltipData = new TooltipColumnData(axisX, tooltipXLabel, Array.Empty<ILabelPair>(), new FloatRange(rectMin, rectMin + _barWidthX));
                        _tooltipDataX.Add(columnTooltipData);

                        // A label, plus a vertical grid line if enabled, is placed on the first
                        // tick and then after every _skipLabelsX skipped ticks.
                        if (skipCounter == 0)
                        {
                            // When every tick is labelled the line sits on the column's right
                            // edge, between two columns. When labels are skipped it sits on the
                            // labelled column's centre.
                            if (_drawSettings.ShowVerticalGridLines) _gridLinesVert.Add(nextPosX + (_skipLabelsX > 0 ? 0 : _barWidthX / 2f));

                            var currLabelX = AddLabel(Axis.X, axisValueString, nextPosX);
                            skipCounter = _skipLabelsX;

                            RectTransform rtr = null;
                            // The start edit button attaches to the label whose value equals the
                            // scale start. The last other labelled tick is remembered for the end
                            // edit button.
                            if (Math.Abs(roundedValueX - ActiveScaleX.Value.From) < 0.001f)
                            {
                                rtr = _editXAxisRangeButtons[0].RectTr();
                            }
                            else
                            {
                                axisYTrLast = currLabelX;
                            }
                            if (rtr != null) SetAxisEditButton(rtr, currLabelX);
                        }
                        else
                        {
                            skipCounter--;
                        }

                        nextPosX += _barWidthX;

                        continue;
                        // Adds a row to the current group. Zero values are left out of the
                        // tooltip.
                        void AddToGroupCache(ILabelPair row,  float value)
                        {
                            if (value == 0) return;
                            _tooltipGroupCache.Add(row);
                            var valueB = value;
                            nextPosY += valueB;
                        }
                    }

                    // The end edit button is hidden when no labelled tick other than the range
                    // start exists.
                    var hasAxisYLast = axisYTrLast != null;
                    _editXAxisRangeButtons[1].gameObject.SetActive(hasAxisYLast);
                    if (hasAxisYLast) SetAxisEditButton(_editXAxisRangeButtons[1].RectTr(), axisYTrLast);

                    // The y range is rounded to tick values. A NaN from rounding falls back to the
                    // fallback range and forces a redraw.
                    var roundedTickStack = GraphTools.GetRoundedTicks(new FloatRange(_minNonRoundedY, _maxNonRoundedY), _drawSettings.YAxis.MaxLabelTicks);
                    tickMin = roundedTickStack.Min();
                    tickMax = roundedTickStack.Max();

                    var forceRedraw = false;
                    if (float.IsNaN(tickMin))
                    {
                        tickMin = _fallbackScaleY.From;
                        forceRedraw = true;
                    }
                    if (float.IsNaN(tickMax))
                    {
                        tickMax = _fallbackScaleY.To;
                        forceRedraw = true;
                    }
                    if (forceRedraw) DirtyPlot();

                    // The left margin is sized by the longest formatted y tick. Seven characters,
                    // for example, give 20 + 7 × 5 = 55 units for the labels, plus the label
                    // spacing.
                    var maxDigitsY = roundedTickStack.Select(t => t.FormatComma(5).ToString(CultureInfo.InvariantCulture).Length).Max();
                    ApplyMarginSettingsByMaxDigits(maxDigitsY);

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Widens the unrounded y extremes to include min and max.
            void CalculateMinMaxY(float min, float max)
            {
                _minNonRoundedY = Mathf.Min(_minNonRoundedY, min);
                _maxNonRoundedY = Mathf.Max(_maxNonRoundedY, max);
            }
            // Parents an edit button and its lock button to a label. The lock button used has the
            // same index as the edit button.
            void SetAxisEditButton(RectTransform editBtnRectTr, RectTransform labelRectTr)
            {
                var lockBtnRectTr = _lockedXAxisRangeButtons[editBtnRectTr == _editXAxisRangeButtons[0].RectTr() ? 0 : 1].RectTr();
                editBtnRectTr.SetParent(labelRectTr);
                // Stretches the button over the label with inset offsets and zero local rotation,
                // so it follows the label's 30° tilt.
                editBtnRectTr.Stretch();
                editBtnRectTr.SetOffset(new RectOffset(-32, -4, -2, -2));
                editBtnRectTr.localEulerAngles = Vector3.zero;

                lockBtnRectTr.SetParent(labelRectTr);
                lockBtnRectTr.anchoredPosition = Vector2.left * 2;
                lockBtnRectTr.localEulerAngles = Vector3.zero;
            }

            // Tweens toward the rounded range; other axis types have already thrown above.
            TweenScaleY(tickMin, tickMax);
        }
        /// <summary>
        /// Shows the locked or unlocked sprite. The fade shows the button fully while locked and at
        /// the half alpha set in BaseInit while unlocked.
        /// </summary>
        private void RefreshXScaleFromLockedVisuals()
        {
            _lockedXAxisRangeButtons[0].image.sprite = XScaleFromLocked ? _lockedIcon : _unlockedIcon;
            _lockedXAxisRangeButtons[0].image.GetComponent<FadeableElement>().SetVisible(XScaleFromLocked);
        }
        private void RefreshXScaleToLockedVisuals()
        {
            _lockedXAxisRangeButtons[1].image.sprite = XScaleToLocked ? _lockedIcon : _unlockedIcon;
            _lockedXAxisRangeButtons[1].image.GetComponent<FadeableElement>().SetVisible(XScaleToLocked);
        }
        /// <summary>
        /// On unlock, the start of the range tweens back to the dynamic data start and the end
        /// stays. Nothing happens on lock or when there is no dynamic scale.
        /// </summary>
        private void ApplyXScaleFromLocked(bool locked)
        {
            if (locked) return;
            if (!_drawSettings.XAxis.DynamicDataScale.HasValue) return;

            TweenScaleX(new FloatRange(_drawSettings.XAxis.DynamicDataScale.Value.From, ActiveScaleX.Value.To));
        }
        /// <summary>
        /// Mirror of ApplyXScaleFromLocked for the end of the range.
        /// </summary>
        private void ApplyXScaleToLocked(bool locked)
        {
            if (locked) return;
            if (!_drawSettings.XAxis.DynamicDataScale.HasValue) return;

            TweenScaleX(new FloatRange(ActiveScaleX.Value.From, _drawSettings.XAxis.DynamicDataScale.Value.To));
        }

        /// <summary>
        /// Public setter for the x range. It recalculates x values, column sizes, labels, tooltip
        /// columns and the y range, then schedules a redraw. The range controller is initialised
        /// again only while it is visible.
        /// </summary>
        public void SetScaleX(FloatRange newScaleX)
        {
            ActiveScaleX.Value = newScaleX;
            if (_redrawInProgress) return; //avoid rescaling wrongly due to x manipulations if redrawing can happen this frame
            if (_xAxisRangeController.IsVisible) InitXAxisRangeController();
            RefreshScaleX();
            CalculateSizeDependencies();
            CalculateScaleYAndTooltips();
            DirtyPlot();
        }
        /// <summary>
        /// Animates the x range toward scaleX. Each step rounds both ends to integers, so an
        /// interpolated 2001.6..2009.2 becomes 2002..2009, and then runs the full SetScaleX
        /// pipeline.
        /// </summary>
        private void TweenScaleX(FloatRange scaleX)
        {
            IsTweeningScaleX.Value = true;
            _scaleTweenerX?.Kill();
            _scaleTweenerX = FloatRange.DoRange(
                    ActiveScaleX,
                    scaleX,
                    PlotTweenTime,
                    r =>
                    {
                        ActiveScaleX.Value = new FloatRange(
                            Mathf.RoundToInt(r.From),
                            Mathf.RoundToInt(r.To)
                        );
                    })
                .SetEase(PlotTweenEase)
                .OnUpdate(() => { SetScaleX(ActiveScaleX); })
                .OnComplete(() => { IsTweeningScaleX.Value = false; });
        }
        private void TweenScaleY(FloatRange scaleY, bool roundScale = false) => TweenScaleY(scaleY.From, scaleY.To, roundScale);
        /// <summary>
        /// Animates the y range. With roundScale the target is first snapped to rounded tick
        /// values. Every tween step calls RefreshPlot directly, so the whole plot is redrawn on
        /// each frame of the tween.
        /// </summary>
        private void TweenScaleY(float yAxisMin, float yAxisMax, bool roundScale = false)
        {
            if (roundScale)
            {
                var ticksRounded = GraphTools.GetRoundedTicks(new FloatRange(yAxisMin, yAxisMax), _drawSettings.YAxis.MaxLabelTicks);
                yAxisMin = ticksRounded.Min();
                yAxisMax = ticksRounded.Max();
            }

            // A NaN current range is replaced first, so the interpolation starts from real
            // numbers.
            if (ActiveScaleY.Value.IsAnyNaN()) ActiveScaleY.Value = _fallbackScaleY;

            IsTweeningScaleY.Value = true;

            _scaleTweenerY?.Kill();
            _scaleTweenerY = FloatRange.DoRange(
                    ActiveScaleY,
                    new FloatRange(yAxisMin, yAxisMax),
                    PlotTweenTime,
                    r => ActiveScaleY.Value = r
                )
                .SetEase(PlotTweenEase)
                .OnUpdate(RefreshPlot)
                .OnComplete(() => IsTweeningScaleY.Value = false);
        }

        /// <summary>
        /// Redraws the horizontal and vertical grid lines from the position lists and, if
        /// requested, one highlight line at HighlightGridXValue.
        /// </summary>
        private void DrawGrid()
        {
            _gridCanvas.Clear();
            // Restores the thickness that DisplayTooltip set to 0 for the hover marker.
            _gridStyle.thickness = 0.5f;

            foreach (var tickPosY in _gridLinesHor)
                _gridCanvas.DrawLine(new Vector2(0, tickPosY), new Vector2(1, tickPosY), _gridStyle);

            foreach (var tickPosX in _gridLinesVert)
                _gridCanvas.DrawLine(new Vector2(tickPosX, 0), new Vector2(tickPosX, 1), _gridStyle);

            // Highlight position: index = value minus range start, and x = index × _barWidthX +
            // half a column. For example, start 2000, value 2003 and column width 0.1 give 0.35,
            // the centre of the fourth column.
            if (_drawSettings != null && _drawSettings.HighlightGridXValue.HasValue)
            {
                if (ActiveScaleX.Value.Includes(Mathf.FloorToInt(_drawSettings.HighlightGridXValue.Value)))
                {
                    var tooltipDataIndex = _drawSettings.HighlightGridXValue.Value - ActiveScaleX.Value.From;
                    var tickPosX = _barWidthX * tooltipDataIndex + _barWidthX / 2f;
                    _gridCanvas.DrawLine(new Vector2(tickPosX, 0), new Vector2(tickPosX, 1), _gridHighlightStyle);
                }
            }
        }

        /// <summary>
        /// Deferred redraw on the next frame, under an id that includes this object's instance id.
        /// </summary>
        public void DirtyPlot() => InputHandler.Instance.CallNextFrameId($"BarPlotRefresh_{gameObject.GetInstanceID()}", RefreshPlot);
        /// <summary>
        /// Full redraw: y labels and horizontal grid from the current y range, then bars with their
        /// tooltip tree, then line and point series, then group sums and the grid. It uses the x
        /// values and the tooltip columns prepared by CalculateScaleYAndTooltips.
        /// </summary>
        private void RefreshPlot()
        {
            // While DrawComparePlot is still setting up, the redraw waits another frame.
            if (_redrawInProgress)
            {
                DirtyPlot();
                return;
            }

            // Clears all canvases and the y labels. X labels belong to the tooltip pass and stay.
            ClearPlot(false, true);
            _gridCanvas.Clear();
            _gridLinesHor.Clear();
            if (_drawSettings == null) return;
            // Without rendered models the draw stops, unless an empty-plot y scale is configured.
            if (RenderedTickStackModels == null && !_drawSettings.YAxis.EmptyPlotScale.HasValue) return;
            // No x values means there is nothing to draw.
            if (_stackCountCache.Count == 0) return;

            // Each rounded tick is mapped into 0..1 of the y range; on 0..50, for example, the
            // tick 10 maps to 0.2.
            foreach (var tickValue in GraphTools.GetRoundedTicks(ActiveScaleY, _drawSettings.YAxis.MaxLabelTicks))
            {
                var tickPosY = FloatRange.RemapValue(ActiveScaleY, FloatRange.One, tickValue);
                if (_drawTickLimit.Includes(tickPosY))
                {
                    if (_drawSettings.ShowHorizontalGridLines) _gridLinesHor.Add(tickPosY);
                    AddLabel(Axis.Y, tickValue.FormatComma(5), tickPosY);
                }
            }

            // Tooltip trees are rebuilt on every redraw, so each column's old children are
            // dropped.
            foreach (var column in _tooltipDataX)
            {
                column.ChildTooltip.Clear();
            }

            // Drawing restarts on the first plot canvas with a count of zero.
            SetCanvasIndex(0);

            _plotStyle.thickness = 0;
            _plotStyle.scaleMode = StrokeScaleMode.Absolute;
            _markerStyle.thickness = 5;
            _markerStyle.scaleMode = StrokeScaleMode.Absolute;

            // Recounts, for each x value, the tick stacks that have valid non-zero data in
            // rendered series.
            foreach (var key in _stackCountCache.Keys.ToArray())
            {
                _stackCountCache[key] = 0;
            }

            for (var iXTick = 0; iXTick < _xAxisNumPoints; iXTick++)
            {
                var tickValue = _xAxisValues[iXTick];
                foreach (var tickStack in RenderedTickStackModels)
                {
                    if (tickStack.GetHasNonZeroData(RenderedSeriesModels, tickValue))
                    {
                        _stackCountCache[tickValue]++;
                    }
                }
            }

            var tickSize = 1f;

            // Canvas y of the value 0, from which bars stack up and down.
            var zeroMappedY = FloatRange.RemapValue(ActiveScaleY, FloatRange.One, 0);
            var maxStacksPerTick = RenderedTickStackModels.Length;
            var singleStack = maxStacksPerTick == 1;
            // Pixel width per x value. tickWidth is the same width as a 0..1 fraction, which
            // equals 1 / _xAxisNumPoints.
            var tickStep = _plotCanvasSize.x / _xAxisNumPoints; //in axis value width speak
            var tickWidth = tickStep / _plotCanvasSize.x;
            // Pixels reserved between columns: 2 for a single stack and 1 when stacks stand side
            // by side.
            var spacingX = singleStack ? 2 : 1;

            var spacingXPixel = 1;
            var barSpacing = spacingXPixel / _plotCanvasSize.x;

            SkippedStacks.Value = (maxStacksPerTick, maxStacksPerTick);

            var maxSpacing = Mathf.Max(0, _xAxisNumPoints - 1);
            // Bar group width per column in pixels after spacing, at least 1. For example, 400
            // wide with 10 x values and a single stack gives (400 - 9 × 2) / 10 = 38.2.
            var plotWidthLogical = (_xAxisNumPoints * tickStep) - (maxSpacing * spacingX);
            var plotWidth = Mathf.Max(tickSize, plotWidthLogical / _xAxisNumPoints);

            // Width of one bar: the group width split by the stack count, minus one pixel, capped
            // at _maxBarWidthPx. With 3 stacks that is (391 / 10) / 3 - 1 ≈ 12.03 px, about 0.030
            // of the width.
            var stackWidthPxMax = Mathf.Min(_maxBarWidthPx, plotWidth / maxStacksPerTick - spacingXPixel);
            var stackWidth = stackWidthPxMax / _plotCanvasSize.x;

            var maxBarsWidth = (maxStacksPerTick * stackWidth) + (Mathf.Max(0, maxStacksPerTick - 1) * barSpacing);
            // Offset of the first stack's centre from the column centre, so the group is centred.
            // With 3 stacks of 0.030 and 1/400 spacing it is about -0.0326, then 0 and +0.0326 as
            // it moves on by stackWidth + barSpacing.
            var nextPosXBase = -(maxBarsWidth / 2) + stackWidth / 2;

            if (RenderedTickStackModels.HasContent())
            {
                // Bars and the tooltip tree are built before line and point series are drawn on
                // top of them.
                CalculateTickData(RenderedTickStackModels);

                foreach (var tickStack in RenderedTickStackModels)
                {
                    foreach (var subStack in tickStack.SubStacks)
                    {
                        foreach (var graph in subStack.Graphs)
                        {
                            // Series that were filtered out or have no points are skipped. Bar
                            // series were already drawn in CalculateTickData.
                            if (!RenderedSeriesModels.Contains(graph)) continue;
                            switch (graph.PlotType)
                            {
                                case GraphPlotType.Bar:
                                    break;
                                case GraphPlotType.Line:
                                    // Line and point series are shifted to the slot of their tick
                                    // stack, or kept on the column centre when HideEmptyTickStacks
                                    // is on.
                                    DrawPlotLine(_drawSettings.HideEmptyTickStacks ? 0 : nextPosXBase,  graph);
                                    break;
                                case GraphPlotType.Point:
                                    DrawPlotPt(_drawSettings.HideEmptyTickStacks ? 0 : nextPosXBase, graph);
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }
                    }

                    nextPosXBase += stackWidth + barSpacing;
                }
            }

            // Sums are added once the whole tree exists, so parents can total their children.
            CalculateDataStackSums();

            DrawGrid();

            // For every x value, draws the stacked bars per tick stack and builds that column's
            // TooltipData tree, with _tooltipDataStack holding the open parents.
            void CalculateTickData(TickStack[] tickStacks)
            {
                var tickOffset = tickWidth / 2;

                for (var iXTick = 0; iXTick < _xAxisNumPoints; iXTick++)
                {
                    var axisX = _xAxisValues[iXTick];

                    // With HideEmptyTickStacks the group is sized for the stacks that have data at
                    // this x, capped at the total stack count.
                    var tickStackMaxCount = _drawSettings.HideEmptyTickStacks ? _stackCountCache[axisX] : maxStacksPerTick;
                    if (tickStackMaxCount > maxStacksPerTick) tickStackMaxCount = maxStacksPerTick;

                    var stackWidthPx = Mathf.Min(_maxBarWidthPx, plotWidth / maxStacksPerTick - spacingXPixel);
                    var stackWidth = stackWidthPx / _plotCanvasSize.x;

                    var stackWidthTotal = (tickStackMaxCount * stackWidth) + (Mathf.Max(0, tickStackMaxCount - 1) * barSpacing);
                    // Left edge of the first bar: column centre minus half the group width. For
                    // example, centre 0.05 with two stacks of 0.030 and 0.0025 spacing gives 0.05
                    // - 0.0313 = 0.0187.
                    var stackPosX = tickOffset - (stackWidthTotal / 2);

                    // Finds the column that CalculateScaleYAndTooltips created for this x value.
                    var tickTooltipData = _tooltipDataX.First(c => c.ValueX == axisX);


                    _tooltipDataStack.Clear();
                    _tooltipDataStack.Push(tickTooltipData);

                    var stackCount = 0;
                    foreach (var tickStack in tickStacks)
                    {
                        var nextBarMinPos = zeroMappedY;
                        var nextBarMaxPos = zeroMappedY;

                        TooltipData tickStackParent = null;
                        // With several stacks, a named stack gets a parent node showing its name.
                        // Every stack after the first starts that node with a separator line.
                        if (!singleStack && !tickStack.Name.IsNullOrEmpty())
                        {
                            var standaloneLabel = new IconLabelPair(tickStack.Name);
                            tickStackParent = new TooltipData(new ILabelPair[] { standaloneLabel }, new FloatRange(stackPosX, stackPosX + stackWidth), FloatRange.One);
                            if (tickStack != tickStacks.GetFirst()) tickStackParent = new TooltipData(new ILabelPair[] { Separator.Line, standaloneLabel }, new FloatRange(stackPosX, stackPosX + stackWidth), FloatRange.One);
                        }

                        if (tickStackParent != null) _tooltipDataStack.Push(tickStackParent);

                        var tickStackTotalY = 0f;

                        foreach (var subStackModel in tickStack.SubStacks)
                        {
                            // A named sub-stack gets a parent node whose label depends on the
                            // stacking mode.
                            TooltipData subStackParent = string.IsNullOrEmpty(subStackModel.Name) ? null : new(GetSubStackTooltip(subStackModel), new FloatRange(stackPosX, stackPosX + stackWidth), FloatRange.One);

                            if (subStackParent != null) _tooltipDataStack.Push(subStackParent);

                            var subStackTotalY = 0f;

                            foreach (var graph in subStackModel.Graphs)
                            {
                                if (!GraphTools.TryGetValueY(graph, axisX, out var foundPt)) continue;

                                var nextY = foundPt.Position.y;
                                if (!nextY.IsValidValue()) continue;

                                // The plot direction is applied before drawing.
                                nextY = GetDrawValueY(nextY, graph.OverridePlotDirection);


                                var isBar = graph.PlotType == GraphPlotType.Bar;
                                // Zero values draw nothing.
                                var isValid = nextY != 0;
                                // Bar height as a fraction of the y range; a value of 30 on a
                                // 0..100 range, for example, gives 0.3.
                                var yIntervalRel = Mathf.Abs(nextY) / ActiveScaleY.Value.Range();
                                var isPositive = nextY > 0;
                                // Bars stack from the running top for positive values and from the
                                // running bottom for negative ones. On 0..100, for example, 30
                                // then 20 fill 0..0.3 and 0.3..0.5, and -10 fills -0.1..0.
                                var calcPosY = isBar ? (isPositive ? nextBarMinPos : nextBarMaxPos) : nextY;

                                var newValueRangePosY = new FloatRange(calcPosY, isBar ? (calcPosY + (isPositive ? yIntervalRel : -yIntervalRel)) : nextY);
                                var newPosX = singleStack ? tickOffset - (stackWidth / 2) : stackPosX;

                                if (isValid)
                                {
                                    switch (graph.PlotType)
                                    {
                                        case GraphPlotType.Bar:
                                            _plotStyle.color = GetAlphaFixColor(graph.Color);
                                            _plotStyle.thickness = 0;
                                            // The rectangle is drawn from its lower edge, so a
                                            // negative bar starts at the far end of its range.
                                            _currentPlotCanvas.DrawRectangle(newPosX, Mathf.Min(newValueRangePosY.From, newValueRangePosY.To), stackWidth, yIntervalRel, _plotStyle.color, _plotStyle);

                                            TickCanvasDrawCounter();
                                            break;
                                        case GraphPlotType.Line:
                                        case GraphPlotType.Point:
                                            break;
                                        default:
                                            throw new ArgumentOutOfRangeException();
                                    }
                                }
                                
                                // A leaf tooltip is added under the innermost open parent when it
                                // has a non-empty row. Reverse order puts later series first.
                                var tooltipRows = GetTooltip(subStackModel, graph, nextY);
                                if (tooltipRows.HasAny(t => !t.IsEmpty()))
                                {
                                    var graphTooltipData = new TooltipData(
                                        tooltipRows,
                                        new FloatRange(newPosX, newPosX + stackWidth),
                                        new FloatRange(calcPosY, newValueRangePosY.To)
                                    );
                                    
                                    graphTooltipData.SetParent(_tooltipDataStack.Peek(), true);

                                    // Sums use the raw value, before the plot direction is
                                    // applied.
                                    subStackTotalY += foundPt.Position.y;
                                }

                                // The running stack edge moves to the end of this bar, so the next
                                // bar of the same sign starts there.
                                if (graph.PlotType == GraphPlotType.Bar)
                                {
                                    if (isPositive) nextBarMinPos = newValueRangePosY.To;
                                    if (!isPositive) nextBarMaxPos = newValueRangePosY.To;
                                }
                            }

                            tickStackTotalY += subStackTotalY;

                            // Pops the innermost open parent and attaches it to the node below it.
                            CleanupTooltips();
                        }

                        // Optionally writes this stack's summed raw values onto the first
                        // non-empty row of its parent.
                        if (_drawSettings.AddTickStackSumsToTooltip) CalculateStackSum(tickStackParent, tickStackTotalY);

                        CleanupTooltips();

                        if (!singleStack) stackPosX += stackWidth + barSpacing;
                        stackCount++;
                        if (stackCount >= maxStacksPerTick) break;
                    }

                    // Any parents still open are attached before the column is trimmed.
                    while (_tooltipDataStack.Count > 1)
                        CleanupTooltips();

                    // Removes empty leaves from the column's tree.
                    tickTooltipData.TryTrim();

                    // Moves on to the next column centre.
                    tickOffset += tickWidth;
                }
            }

            // Linear gives an icon label with the sub-stack name. SeriesName gives a colour label
            // using the first series' colour made opaque.
            ILabelPair[] GetSubStackTooltip(AxisGraphModel graphModel)
            {
                switch (CurrentStacking)
                {
                    case StackingType.Linear:
                        return new ILabelPair[] { new IconLabelPair(graphModel.Name) };
                    case StackingType.SeriesName:
                        return new ILabelPair[] { new ColorLabelPair(graphModel.Name, graphModel.Graphs.GetFirst().Color.Alpha(1f)) };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Linear builds the row in the shared cache and returns a copy, leaving it out if it
            // is empty. SeriesName returns a plain name and value row.
            ILabelPair[] GetTooltip(AxisGraphModel graphModel, AxisGraphModel.SeriesModel seriesModel, float valueY)
            {
                _tooltipCache.Clear();
                LabelContentPair tooltipRow;
                switch (CurrentStacking)
                {
                    case StackingType.Linear:
                        tooltipRow = new LabelContentPair(new ColorLabelPair(seriesModel.Name, seriesModel.Color), valueY);
                        if (!tooltipRow.IsEmpty()) _tooltipCache.Add(tooltipRow);
                        break;
                    case StackingType.SeriesName:
                    {
                        ILabelPair[] standAloneTooltip =
                        {
                            new LabelContentPair(seriesModel.Name, valueY)
                        };
                        return standAloneTooltip;
                    }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return _tooltipCache.ToArray();
            }
            // With a single stack every ended parent is inserted first. With compare stacks, only
            // a parent whose new parent is not the column root is inserted first, so stacks keep
            // their left-to-right order under the column.
            void CleanupTooltips()
            {
                if (_tooltipDataStack.Count <= 1) return;

                var endedStack = _tooltipDataStack.Pop();
                var parentStack = _tooltipDataStack.Peek();

                if (singleStack)
                {
                    endedStack.SetParent(parentStack, true);
                }
                else
                {
                    endedStack.SetParent(parentStack, _tooltipDataStack.Count == 2); //hack for reverse order
                }
            }

            // Acts only when group sums are enabled. It replaces the parent's first non-empty row
            // with that label plus the sum.
            void CalculateStackSum(TooltipData tooltipData, float sum)
            {
                if (tooltipData == null || !_drawSettings.AddGroupSumsToTooltip) return;
                var firstFloatIndex = tooltipData.Tooltip.FirstOrDefault(r => !r.IsEmpty());
                if (firstFloatIndex != null)
                {
                    var newRow = new LabelContentPair(firstFloatIndex, sum);
                    tooltipData.Tooltip[tooltipData.Tooltip.IndexOf(firstFloatIndex)] = newRow;
                }
            }

            // Walks every column's tree and replaces a group's header row with that header plus
            // the sum of the numeric rows of its direct children.
            void CalculateDataStackSums()
            {
                if (_drawSettings.AddGroupSumsToTooltip || _drawSettings.AddTickStackSumsToTooltip)
                {
                    void AddSum(TooltipData data, int hierarchyPosition)
                    {
                        // With compare stacks the top-level nodes are tick-stack parents, and they
                        // get sums only when AddTickStackSumsToTooltip is set.
                        var hasParent = _hasCompareStacks && hierarchyPosition == 1;
                        var parent = data.Tooltip.FirstOrDefault();
                        // A header qualifies when it has a label and is neither a content row nor
                        // a separator, such as the icon or colour label of a named stack.
                        var addSumToParent = parent != null && !parent.Label.IsNullOrEmpty() && parent.Type != LabelPairType.Content && parent.Type != LabelPairType.Separator;

                        var localSum = 0f;
                        foreach (var child in data.ChildTooltip)
                        {
                            if (addSumToParent)
                            {
                                foreach (var tooltipRow in child.Tooltip)
                                {
                                    if (tooltipRow is LabelContentPair typedRow)
                                    {
                                        if (typedRow.ContentFloat.HasValue) localSum += typedRow.ContentFloat.Value;
                                    }
                                }
                            }

                            // Nested groups are summed only when AddGroupSumsToTooltip is set.
                            if (_drawSettings.AddGroupSumsToTooltip && child.ChildTooltip.HasContent())
                                AddSum(child, hierarchyPosition + 1);
                        }

                        if (addSumToParent && (!hasParent || (hasParent && _drawSettings.AddTickStackSumsToTooltip)))
                        {
                            var newRow = new LabelContentPair(parent, localSum);
                            data.Tooltip[data.Tooltip.GetIndex(parent)] = newRow;
                        }
                    }

                    foreach (var child in _tooltipDataX)
                    {
                        foreach (var child2 in child.ChildTooltip)
                        {
                            AddSum(child2, 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws one series as connected segments across the x columns, shifted by tickOffset.
        /// Invalid points break the line, missing x values are jumped over without breaking it, and
        /// lone valid points become markers.
        /// </summary>
        private void DrawPlotLine(float tickOffset, AxisGraphModel.SeriesModel seriesModel)
        {
            _linePlotCache.Clear();
            _plotStyle.thickness = 1f;
            _plotStyle.color = GetAlphaFixColor(seriesModel.Color);

            var nextPosX = _barWidthX / 2f;

            Vector2? lastPoint = null;

            // Ticks before the series' first x are skipped. startXOffset relates tick indexes to
            // point indexes for the next-point lookup below.
            var firstAxisX = seriesModel.Points.GetFirst().Position.x;
            var startXOffset = Mathf.RoundToInt(firstAxisX) - Mathf.RoundToInt(ActiveScaleX.Value.From);

            for (var iXTick = 0; iXTick < _xAxisNumPoints; iXTick++)
            {
                var axisX = _xAxisValues[iXTick];
                if (axisX < firstAxisX)
                {
                    nextPosX += _barWidthX;
                    continue;
                }

                if (!GraphTools.TryGetValueY(seriesModel, axisX, out var foundPt))
                {
                    nextPosX += _barWidthX;
                    continue; //just hop over, but don't end the line
                }

                var pointValueY = GetDrawValueY(foundPt.Position.y, seriesModel.OverridePlotDirection);

                // Maps the value into 0..1 of the y range; 25 on 0..100, for example, becomes
                // 0.25.
                var nextY = FloatRange.RemapValue(ActiveScaleY, FloatRange.One, pointValueY);
                var newPosPt = new Vector2(nextPosX + tickOffset, nextY);

                var lastPointExisted = lastPoint.HasValue;
                var currentPointIsValid = foundPt.IsValid;

                var hasNextPointIsValid = false;
                // Reads the IsValid flag of the series point at iXTick + startXOffset + 1 when
                // that index lies inside the point array. Otherwise the next point counts as
                // invalid.
                if (iXTick + startXOffset < seriesModel.Points.Length - 1)
                {
                    var nextIndex = iXTick + startXOffset + 1;
                    if (nextIndex >= 0 && nextIndex <= seriesModel.Points.Length - 1)
                    {
                        var nextValidPointModel = seriesModel.Points[nextIndex];
                        hasNextPointIsValid = nextValidPointModel.IsValid;
                    }
                }

                if (currentPointIsValid) _linePlotCache.Add(newPosPt);

                // A valid point with no earlier point and no valid next point is drawn as a marker
                // on its own.
                if (currentPointIsValid && (!lastPointExisted && !hasNextPointIsValid)) //only points = cut line in half and just draw point
                    DrawPlotPt(newPosPt);

                // An invalid point flushes the segment gathered so far and starts a new one.
                if (!currentPointIsValid)
                {
                    CleanUpLineCache();
                    Debug.Log("cut line plot");
                }

                if (currentPointIsValid) lastPoint = newPosPt;
                if (!currentPointIsValid) lastPoint = null;

                nextPosX += _barWidthX; //go to next tick
            }

            // Flushes the last segment.
            CleanUpLineCache();
        }
        /// <summary>
        /// Draws the gathered points: a single point as a marker, or two or more as a path with a
        /// marker on each vertex. The cache is then emptied.
        /// </summary>
        private void CleanUpLineCache()
        {
            if (_linePlotCache.Count == 0) return;

            if (_linePlotCache.Count == 1)
            {
                DrawPlotPt(_linePlotCache.First());
                _linePlotCache.Clear();
                return;
            }

            _currentPlotCanvas.DrawPath(_linePlotCache, _plotStyle, false);
            TickCanvasDrawCounter(_linePlotCache.Count);

            foreach (var pt in _linePlotCache)
            {
                DrawPlotPt(pt);
            }

            _linePlotCache.Clear();
        }
        /// <summary>
        /// Draws a diamond marker at line-marker size in the current plot style colour.
        /// </summary>
        private void DrawPlotPt(Vector2 pt)
        {
            _currentPlotCanvas.DrawSquare(
                pt,
                _pointForLineSize,
                _ptRotation,
                _plotStyle.color,
                _plotStyle
            );
            TickCanvasDrawCounter();
        }
        /// <summary>
        /// Draws a point series as two concentric diamonds per valid value, each at its x column's
        /// centre plus tickOffset. Ticks before the series' first x are skipped.
        /// </summary>
        private void DrawPlotPt(float tickOffset, AxisGraphModel.SeriesModel seriesModel)
        {
            _plotStyle.thickness = 1;
            _plotStyle.color = GetAlphaFixColor(seriesModel.Color);
            var nextPosX = _barWidthX / 2f;
            var firstAxisX = seriesModel.Points.GetFirst().Position.x;

            for (var iXTick = 0; iXTick < _xAxisNumPoints; iXTick++)
            {
                var axisX = _xAxisValues[iXTick];
                if (axisX < firstAxisX)
                {
                    nextPosX += _barWidthX;
                    continue;
                }

                if (!GraphTools.TryGetValueY(seriesModel, axisX, out var foundPt))
                {
                    nextPosX += _barWidthX;
                    continue; //just hop over, but don't end the line
                }

                var pointValueY = GetDrawValueY(foundPt.Position.y, seriesModel.OverridePlotDirection);

                var nextY = FloatRange.RemapValue(ActiveScaleY, FloatRange.One, pointValueY);
                var newPosPt = new Vector2(nextPosX + tickOffset, nextY);

                if (foundPt.IsValid)
                {
                    var outerSquare = _pointSize;
                    var innerSquare = _pointSize / 2;

                    _currentPlotCanvas.DrawSquare(
                        newPosPt,
                        outerSquare,
                        _ptRotation,
                        _plotStyle.color,
                        _plotStyle
                    );
                    _currentPlotCanvas.DrawSquare(
                        newPosPt,
                        innerSquare,
                        _ptRotation,
                        _plotStyle.color,
                        _plotStyle
                    );
                    TickCanvasDrawCounter();
                }

                nextPosX += _barWidthX; //go to next tick
            }
        }

        /// <summary>
        /// Point sizes as fractions of the container width. For example, 2 units on a 400 wide
        /// container give 0.005 for line markers and 0.01 for point series.
        /// </summary>
        private float _pointForLineSize => _ptSize / _canvasContainer.Width();
        private float _pointSize => (_ptSize / _canvasContainer.Width()) * 2;

        private Color _markerColor;
        private Color _alphaBlendColor;
        /// <summary>
        /// Static scratch list shared by all renderers. DrawPlotLine clears it before use, and
        /// CleanUpLineCache clears it after each flush.
        /// </summary>
        private static readonly List<Vector2> _linePlotCache = new List<Vector2>();

        /// <summary>
        /// Takes a pooled label, places it under the X or Y parent anchored at the normalized
        /// position, and returns its RectTransform. An X label's top-right corner sits on its
        /// anchor, tilted 30°; a Y label's right edge is centred on its anchor.
        /// </summary>
        private RectTransform AddLabel(Axis axis, string text, float anchor)
        {
            var isX = axis == Axis.X;

            var label = _labelPool.Get();
            (isX ? _activeLabelsX : _activeLabelsY).Add(label);
            label.name = text;
            label.text = GetLabelText();

            var labelRectTr = label.rectTransform;
            labelRectTr.SetParent(isX ? _xLabelsParent : _yLabelsParent);
            labelRectTr.pivot = isX ? Vector2.one : new Vector2(1f, 0.5f);
            labelRectTr.SetAnchors(isX ? new Vector2(anchor, 1f) : new Vector2(1f, anchor), false);
            labelRectTr.anchoredPosition = Vector2.zero;
            labelRectTr.localEulerAngles = Vector3.forward * (isX ? 30 : 0);
            // Moved to last sibling so it renders above earlier labels.
            labelRectTr.SetAsLastSibling();
            labelRectTr.gameObject.SetActive(true);
            return labelRectTr;

            string GetLabelText() => isX ? TryGetFixedLabelX(text) : text;
        }
        /// <summary>
        /// Replaces an integer label with the custom tick text at that index; with custom ticks A,
        /// B and C, for example, the text 2 becomes C. Non-integer text, an out-of-range index or
        /// no custom ticks leaves the text unchanged.
        /// </summary>
        private string TryGetFixedLabelX(string text)
        {
            if (!_drawSettings.XAxis.CustomLabelTicks.HasContent()) return text;
            if (!int.TryParse(text, out var tickIndex)) return text;
            if (tickIndex < 0 || tickIndex >= _drawSettings.XAxis.CustomLabelTicks.Length) return text;
            return _drawSettings.XAxis.CustomLabelTicks[tickIndex];
        }

        /// <summary>
        /// Turns the widest y label into the plot's left margin; the bottom margin is the
        /// configured x label height.
        /// </summary>
        private void ApplyMarginSettingsByMaxDigits(int maxDigitsAxisY)
        {
            var labelSpaceY = GetAxisLabelSpace(maxDigitsAxisY);
            var plotMargin = new Vector2(labelSpaceY + _drawSettings.AxisLabelsToPlotSpacing, _drawSettings.AxisLabelsHeightX);
            ApplyMarginSettings(plotMargin);
        }
        /// <summary>
        /// Lays out the plot, x labels and y labels around the margins, keeping the legend height
        /// plus its spacing free at the bottom. With default settings the x labels get 32 - 4 = 28
        /// units of height, placed above a 36-unit legend band.
        /// </summary>
        private void ApplyMarginSettings(Vector2 leftBottomPlotMargin)
        {
            _plotLegend.RectTr.SetDeltaHeight(_drawSettings.LegendHeight);
            var legendSpace = _drawSettings.LegendHeight + _drawSettings.LegendSpacing;

            _canvasContainer.SetAnchors(Vector2.zero, Vector2.one);
            _canvasContainer.offsetMin = leftBottomPlotMargin + Vector2.up * legendSpace;
            _canvasContainer.offsetMax = Vector2.zero;

            _xLabelsParent.pivot = Vector2.zero;
            _xLabelsParent.SetAnchors(Vector2.zero, Vector2.right);
            _xLabelsParent.anchoredPosition = Vector2.zero;
            _xLabelsParent.offsetMin = new Vector2(leftBottomPlotMargin.x, 0f);
            _xLabelsParent.offsetMax = Vector2.zero;
            _xLabelsParent.SetDeltaHeight(leftBottomPlotMargin.y - _drawSettings.AxisLabelsToPlotSpacing);
            _xLabelsParent.anchoredPosition = new Vector2(_xLabelsParent.anchoredPosition.x, legendSpace);

            _yLabelsParent.pivot = Vector2.zero;
            _yLabelsParent.SetAnchors(Vector2.zero, Vector2.up);
            _yLabelsParent.anchoredPosition = Vector2.zero;
            _yLabelsParent.offsetMin = new Vector2(0f, leftBottomPlotMargin.y + legendSpace);
            _yLabelsParent.offsetMax = Vector2.zero;
            _yLabelsParent.SetDeltaWidth(leftBottomPlotMargin.x - _drawSettings.AxisLabelsToPlotSpacing);
        }

        /// <summary>
        /// Hover is ignored until a plot has been drawn. Leaving the plot clears the tooltip and
        /// redraws the grid, which restores its line thickness.
        /// </summary>
        private void OnPlotHoverChanged(bool isHovered)
        {
            if (!HasDrawnPlot) return;

            _plotIsHovered.Value = isHovered;
            if (!_plotIsHovered)
            {
                KillTooltip();
                DrawGrid();
            }
        }

        /// <summary>
        /// Applies a series' plot direction. For example, -3 becomes 3 with ForcePositive, and 3
        /// becomes -3 with Inverse or ForceNegative; TooltipOnly keeps the value unchanged.
        /// </summary>
        private float GetDrawValueY(float value, PlotDirection direction)
        {
            switch (direction)
            {
                case PlotDirection.Standard:
                    return value;
                case PlotDirection.ForcePositive:
                    return Mathf.Abs(value);
                case PlotDirection.ForceNegative:
                    return -Mathf.Abs(value);
                case PlotDirection.Inverse:
                    return -value;
                case PlotDirection.TooltipOnly:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// Updates the tooltip every frame. When custom x scales are allowed, it also shows the
        /// edit buttons while the pointer is over the x label strip, widened by 40 units on the
        /// left and 20 on the right.
        /// </summary>
        private void LateUpdate()
        {
            RefreshTooltip();

            if (_drawSettings == null) return;
            if (!_drawSettings.XAxis.AllowCustomScale) return;

            var labelBounds = _xLabelsParent.GetRectBounds();
            labelBounds.Left -= 40f;
            labelBounds.Right += 20f;
            var isHoveringLabels = labelBounds.Intersects(UnityEngine.Input.mousePosition);
            TrySetAxisEditButtonsVisible(isHoveringLabels);
        }

        /// <summary>
        /// The edit buttons stay hidden while the range controller is open.
        /// </summary>
        private void TrySetAxisEditButtonsVisible(bool visible)
        {
            if (_drawSettings == null) return;
            if (!_drawSettings.XAxis.AllowCustomScale) return;

            if (_xAxisRangeController.IsVisible) visible = false;

            foreach (var button in _editXAxisRangeButtons)
            {
                button.EnsureComponent<FadeableElement>().SetVisible(visible);
            }
        }

        private void ShowEditX(bool visible, bool fromMinInput)
        {
            _xAxisRangeController.SetVisible(visible, fromMinInput);
            if (visible) TrySetAxisEditButtonsVisible(false);
        }

        /// <summary>
        /// Finds the column under the pointer and the leaf tooltip cells whose X and Y ranges
        /// contain it, and shows the tooltip again only when either of them changed.
        /// </summary>
        private void RefreshTooltip()
        {
            if (!HasDrawData) return;
            if (!_tooltipDataX.HasContent()) return;

            if (!_plotIsHovered)
            {
                KillTooltip();
                return;
            }

            var localPos = _canvasContainer.GetLocalPosition(InputHandler.MousePosition);
            // Pointer position as 0..1 of the canvas container: the local position divided by the
            // main canvas scale and by the container size.
            var normalizedPos = new Vector2(
                localPos.x / MainCanvas.CanvasScale / _canvasContainer.rect.width,
                localPos.y / MainCanvas.CanvasScale / _canvasContainer.rect.height
            );

            var hoveredColumn = GetHoveredColumn();

            _tooltipDataCache.Clear();
            CollectLeafTooltips(hoveredColumn.ChildTooltip.ToArray());
            var hoveredCells = _tooltipDataCache.Where(c => c.HoverAreaX.Includes(normalizedPos.x) && c.HoverAreaY.Includes(normalizedPos.y)).ToArray();

            // DisplayTooltip runs only when the hovered column or the set of hovered cells differs
            // from the previous frame.
            var hasChanged = _currentTooltipColumn != hoveredColumn || !ListExtensions.EqualsCollection(_currentTooltipCells, hoveredCells);
            _currentTooltipColumn = hoveredColumn;
            _currentTooltipCells = hoveredCells;

            if (hasChanged) DisplayTooltip();

            TooltipColumnData GetHoveredColumn()
            {
                // Positions left or right of the plot clamp to the first or last column.
                if (normalizedPos.x <= 0f) return _tooltipDataX.GetFirst();
                if (normalizedPos.x >= 1f) return _tooltipDataX.GetLast();

                foreach (var column in _tooltipDataX)
                {
                    if (column.HoverAreaX.Includes(normalizedPos.x)) return column;
                }
                return null;
            }

            // Collects every node without children, recursing through all levels of the tree.
            void CollectLeafTooltips(TooltipData[] tooltipData)
            {
                foreach (var data in tooltipData)
                {
                    if (!data.ChildTooltip.HasContent()) _tooltipDataCache.Add(data);
                    CollectLeafTooltips(data.ChildTooltip.ToArray());
                }
            }
        }

        /// <summary>
        /// Shows the tooltip for the hovered cells, or for the whole column when no cell is
        /// hovered, and draws a marker rectangle in the grid colour over the highlighted area.
        /// </summary>
        private void DisplayTooltip()
        {
            if (!_plotIsHovered) return;

            _tooltipUser?.Kill();

            var hasCellData = _currentTooltipCells.HasContent();
            var data = hasCellData ? _currentTooltipCells : new TooltipData[] { _currentTooltipColumn };
            if (hasCellData && !data.HasContent()) return;

            var rows = GetRows();
            if (!rows.HasContent()) return;

            rows.NormalizeCommas();

            // The highlight spans the outer bounds of all hovered cells, or the full column height
            // when no cell is hovered.
            var highlightRangeX = hasCellData ? FloatRange.AggregateOuter(_currentTooltipCells.Select(d => d.HoverAreaX).ToArray()) : _currentTooltipColumn.HoverAreaX;
            var highlightRangeY = hasCellData ? FloatRange.AggregateOuter(_currentTooltipCells.Select(d => d.HoverAreaY).ToArray()) : FloatRange.One;

            _tooltipUser = Tooltip.Tooltip.SetTooltip(TooltipState.PointToScreenPosition(string.Empty, GetTooltipPosition, Alignment.Left).SetRows(rows));
            _tooltipUser.State.HideArrow = true;

            // The marker is drawn with the grid colour and zero stroke thickness; DrawGrid sets
            // the thickness back.
            _gridStyle.thickness = 0f;
            _markerCanvas.Clear();
            _markerCanvas.DrawRectangle(highlightRangeX.From, highlightRangeY.From, highlightRangeX.Range(), highlightRangeY.Range(), _gridStyle.color, _gridStyle);

            // Header and separator, then either the column's whole tree or, for each hovered cell,
            // its ancestors' rows followed by its own, with a line between cells.
            ILabelPair[] GetRows()
            {
                _tooltipCache.Clear();
                if (_currentTooltipColumn != null)
                {
                    _tooltipCache.Add(_currentTooltipColumn.ColumnHeader);
                    _tooltipCache.Add(Separator.Line);
                }

                if (_currentTooltipColumn != null && !hasCellData)
                {
                    _tooltipCache.AddRange(_currentTooltipColumn.GetTooltipIncludingChildren());
                    return _tooltipCache.ToArray();
                }

                for (var i = 0; i < data.Length; i++)
                {
                    var cell = data[i];
                    if (cell == null) continue;

                    _tooltipCache.AddRange(cell.GetTooltipIncludingParents());
                    if (i < data.Length - 1) _tooltipCache.Add(Separator.Line);
                }
                return _tooltipCache.ToArray();
            }

            // Anchors the tooltip in screen space at the left edge of the highlight. Vertically it
            // sits at the centre of the highlighted range, or at the centre of the plot when no
            // cell is hovered.
            Vector2 GetTooltipPosition()
            {
                var bounds = _canvasContainer.GetRectBounds();
                var fromX = hasCellData ? _currentTooltipCells.Min(c => c.HoverAreaX.From) : _currentTooltipColumn.HoverAreaX.From;
                var posX = fromX * (_plotCanvasSize.x * MainCanvas.CanvasScale) + bounds.Left;

                var rangeY = new FloatRange(bounds.LeftTop.y, bounds.LeftBottom.y);
                var posY = hasCellData ? rangeY.From + rangeY.Range() * highlightRangeY.Center() : rangeY.Center();

                return new Vector2(posX, posY);
            }
        }

        private void ScrollZoom()
        {
        }

        /// <summary>
        /// Clears the hover marker and closes the tooltip.
        /// </summary>
        private void KillTooltip()
        {
            _markerCanvas.Clear();
            _tooltipUser?.Kill();
            _tooltipUser = null;
        }

        private void TickCanvasDrawCounter() { TickCanvasDrawCounter(1); }
        /// <summary>
        /// Counts primitives on the current canvas and switches drawing to the next canvas once the
        /// count exceeds _maxPointsPerCanvas. After the 651st primitive, for example, further
        /// drawing goes to a new canvas.
        /// </summary>
        private void TickCanvasDrawCounter(int addCount)
        {
            _drawnPtCounter += addCount;
            if (_drawnPtCounter > _maxPointsPerCanvas) SetCanvasIndex(_drawingCanvasIndex + 1);
        }

        /// <summary>
        /// Grows the canvas list when needed, activates the chosen canvas and resets its count.
        /// </summary>
        private void SetCanvasIndex(int index)
        {
            var numNeeded = index + 1;
            if (numNeeded > _activePlotCanvases.Count) SetNumCanvases(numNeeded);

            _drawingCanvasIndex = index;
            _currentPlotCanvas = _activePlotCanvases[index];
            _currentPlotCanvas.gameObject.SetActive(true);
            _drawnPtCounter = 0;
        }
        /// <summary>
        /// Sets the number of active canvases to num, at least 1, returning extra canvases to the
        /// pool and taking new ones from it.
        /// </summary>
        private void SetNumCanvases(int num)
        {
            if (num < 1) num = 1;
            if (_activePlotCanvases.Count == num) return;

            while (_activePlotCanvases.Count > num)
            {
                var lastIndex = _activePlotCanvases.Count - 1;
                var canvas = _activePlotCanvases[lastIndex];
                _activePlotCanvases.RemoveAt(lastIndex);
                _canvasPool.Return(canvas);
                canvas.gameObject.SetActive(false);
            }

            while (_activePlotCanvases.Count < num)
            {
                var canvas = _canvasPool.Get();
                _activePlotCanvases.Add(canvas);
                canvas.gameObject.SetActive(true);
            }
        }

        public void ClearCanvases()
        {
            _gridCanvas.Clear();
            foreach (var canvas in _activePlotCanvases) canvas.Clear();
            _markerCanvas.Clear();
        }
        /// <summary>
        /// Clears all canvases and, if asked, returns the X and/or Y labels to the pool.
        /// </summary>
        private void ClearPlot(bool clearLabelsX, bool clearLabelsY)
        {
            ClearCanvases();
            if (clearLabelsX) ListExtensions.ReturnToPoolAndClear(_activeLabelsX, _labelPool);
            if (clearLabelsY) ListExtensions.ReturnToPoolAndClear(_activeLabelsY, _labelPool);
        }
        /// <summary>
        /// Resets data, scales, tooltips, labels, legend, stack counts and the range controller.
        /// HasDrawData is false afterwards, so filtering and tooltips stop until the next draw.
        /// </summary>
        public void Clear()
        {
            KillTooltip();
            _rawModels = null;
            _graphModels.Clear();
            _seriesModels.Clear();
            ActiveScaleX.Value = FloatRange.Zero;
            ActiveScaleY.Value = _fallbackScaleY;
            _tooltipDataX.Clear();
            HasDrawnPlot = false;
            ClearPlot(true, true);
            _plotLegend.Clear();
            _yAxisLabel.text = string.Empty;
            _stackCountCache.Clear();
            _xAxisRangeController.Clear();
        }

        /// <summary>
        /// Width needed for the y labels: 20 units plus 5 per character, so 4 characters need 40.
        /// </summary>
        public static float GetAxisLabelSpace(int maxDigits)
        {
            var baseSpace = 20f;
            var spacePerDigit = 5f;
            return baseSpace + maxDigits * spacePerDigit;
        }

        /// <summary>
        /// Removes see-through from a colour by blending it: alpha 1 returns the colour fully
        /// opaque, alpha 0 returns _alphaBlendColor, and alpha 0.5 lies halfway between the two.
        /// </summary>
        private Color GetAlphaFixColor(Color color) => Color.Lerp(_alphaBlendColor, color.Alpha(1f), color.a);


        /// <summary>
        /// Options for one draw. The renderer keeps this instance, and SetStackLinePlots writes
        /// into it.
        /// </summary>
        public class DrawSettings
        {
            /// <summary>
            /// Passed to the series-name restructuring.
            /// </summary>
            public bool StackLinePlots { get; set; }
            /// <summary>
            /// Adds the column total to the column header.
            /// </summary>
            public bool AddTotalSumToTooltip { get; set; }
            /// <summary>
            /// Shows sums on tick-stack headers; with compare stacks it is also needed for sums on
            /// the top level.
            /// </summary>
            public bool AddTickStackSumsToTooltip { get; set; }
            public bool AddGroupSumsToTooltip { get; set; }
            /// <summary>
            /// Sizes each column's bar group by the stacks that have data there instead of by all
            /// stacks.
            /// </summary>
            public bool HideEmptyTickStacks { get; set; }
            public bool ShowHorizontalGridLines { get; set; } = true;
            public bool ShowVerticalGridLines { get; set; } = true;

            public XAxisSettings XAxis { get; set; } = new();
            public YAxisSettings YAxis { get; set; } = new();

            /// <summary>
            /// Layout sizes in UI units, used by ApplyMarginSettings.
            /// </summary>
            public float AxisLabelsToPlotSpacing { get; set; } = 4f;
            public float AxisLabelsHeightX { get; set; } = 32f;
            public float LegendSpacing { get; set; } = 16f;
            public float LegendHeight { get; set; } = 20f;

            /// <summary>
            /// Selects every legend entry on each draw, before LegendSelection is applied.
            /// </summary>
            public bool ResetLegendSelection { get; set; } = true;
            /// <summary>
            /// X value whose column gets a highlighted grid line; its floor must lie inside the
            /// active range.
            /// </summary>
            public float? HighlightGridXValue;

            /// <summary>
            /// Explicit legend selection, where an empty one selects every entry. OverrideLegend
            /// leaves the legend untouched on draw and turns off legend filtering and name
            /// matching.
            /// </summary>
            public IEnumerable<ColorLabelPair> LegendSelection;
            public bool OverrideLegend;

            public class XAxisSettings : AxisSettings
            {
                /// <summary>
                /// Shows the lock buttons; the edit buttons appear when the pointer is over the
                /// labels.
                /// </summary>
                public bool AllowCustomScale { get; set; }
                /// <summary>
                /// Texts that replace integer x labels by index; see TryGetFixedLabelX.
                /// </summary>
                public string[] CustomLabelTicks { get; set; }

                /// <summary>
                /// Ranges handed to the range controller. DynamicDataScale also seeds the data
                /// extent and is the target when an end is unlocked.
                /// </summary>
                public FloatRange? CustomOverrideOuterScale;
                public FloatRange? DynamicDataScale;
                public FloatRange? OuterDataScale;
                public ScaleSettings Scale { get; set; }

                /// <summary>
                /// Label and header text use the x value rounded to an integer.
                /// </summary>
                public bool RoundLabelTicksToInt { get; set; } = true;

                /// <summary>
                /// Each end comes from its locked value when locked, and otherwise from
                /// DynamicDataScale, then InitialScale; a missing end gives null. For example, a
                /// start locked at 1990, an unlocked end and dynamic 2000..2020 give 1990..2020.
                /// Without Scale settings, InitialScale is returned as it is.
                /// </summary>
                internal FloatRange? GetInitialScale()
                {
                    if (Scale != null)
                    {
                        var from = Scale.LockedFrom ? Scale.LockedFromValue : DynamicDataScale?.From ?? InitialScale?.From;
                        var to = Scale.LockedTo ? Scale.LockedToValue : DynamicDataScale?.To ?? InitialScale?.To;
                        if (from == null || to == null) return null;
                        return new(from.Value, to.Value);
                    }

                    return InitialScale;
                }


                public class ScaleSettings
                {
                    public bool LockedFrom;
                    public bool LockedTo;
                    public float? LockedFromValue;
                    public float? LockedToValue;

                    public ScaleSettings(bool lockedFrom, bool lockedTo, float? lockedFromValue = null, float? lockedToValue = null)
                    {
                        LockedFrom = lockedFrom;
                        LockedTo = lockedTo;
                        LockedFromValue = lockedFromValue;
                        LockedToValue = lockedToValue;
                    }
                    
                    /// <summary>
                    /// Both ends unlocked, with no locked values.
                    /// </summary>
                    public static ScaleSettings Default => new(false, false);
                }
            }
            public class YAxisSettings : AxisSettings
            {
                public string AxisLabel { get; set; }
                /// <summary>
                /// Upper limit on the tick count passed to tick rounding.
                /// </summary>
                public int MaxLabelTicks { get; set; } = 10;
                /// <summary>
                /// Y range to tween to when DrawComparePlot receives no stacks.
                /// </summary>
                public FloatRange? EmptyPlotScale;
            }
            public class AxisSettings
            {
                public string Unit { get; set; } = string.Empty;
                /// <summary>
                /// Range used when a draw starts. For y, a null value snaps the range to the
                /// fallback.
                /// </summary>
                public FloatRange? InitialScale;
            }
        }
        /// <summary>
        /// Named group of sub-stack models drawn as one bar slot per x value; several tick stacks
        /// stand side by side for comparison.
        /// </summary>
        public class TickStack
        {
            public string Name { get; }
            public AxisGraphModel[] SubStacks { get; }

            public TickStack(string name, AxisGraphModel[] subStacks)
            {
                Name = name;
                SubStacks = subStacks;
            }

            /// <summary>
            /// True if any rendered series in this stack has a valid non-zero value at axisX.
            /// Series not in renderedModels are ignored.
            /// </summary>
            public bool GetHasNonZeroData(AxisGraphModel.SeriesModel[] renderedModels, float axisX)
            {

                foreach (var subStack in SubStacks)
                {
                    foreach (var graph in subStack.Graphs)
                    {
                        if (renderedModels.Contains(graph) && GraphTools.TryGetValueY(graph, axisX, out var foundPt) && foundPt.IsValid && foundPt.Position.y != 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Root tooltip node for one x column, covering the full plot height and holding no rows of
        /// its own. Its header is shown at the top of every tooltip for that column.
        /// </summary>
        private class TooltipColumnData : TooltipData
        {
            public float ValueX { get; }
            public ILabelPair ColumnHeader { get; }

            public TooltipColumnData(float valueX, ILabelPair columnHeader, ILabelPair[] tooltip, FloatRange hoverAreaX) : base(tooltip, hoverAreaX, FloatRange.One)
            {
                ValueX = valueX;
                ColumnHeader = columnHeader;
            }
        }

        /// <summary>
        /// Node of a tooltip tree, with hover bounds in normalized plot space.
        /// </summary>
        private class TooltipData
        {
            public readonly List<TooltipData> ChildTooltip = new List<TooltipData>();
            public FloatRange HoverAreaX { get; }
            public FloatRange HoverAreaY { get; }
            public ILabelPair[] Tooltip { get; }
            public TooltipData ParentTooltip { get; internal set; }
            /// <summary>
            /// True when some row is a content row with non-empty content; TryTrim drops leaves for
            /// which it is false.
            /// </summary>
            public bool HasTooltipValues => Tooltip?.HasAny(r => r is LabelContentPair rValue && !rValue.Content.IsNullOrEmpty()) == true;

            /// <summary>
            /// Scratch list per node; the getters return copies of it.
            /// </summary>
            private readonly List<ILabelPair> _cache = new List<ILabelPair>();

            public TooltipData(ILabelPair[] tooltip, FloatRange hoverAreaX, FloatRange hoverAreaY)
            {
                Tooltip = tooltip;
                HoverAreaX = hoverAreaX;
                HoverAreaY = hoverAreaY;
            }

            /// <summary>
            /// Rows of this node preceded by its ancestors' rows, with the outermost ancestor first
            /// and the nearest one just above. The root, the node without a parent, is left out.
            /// </summary>
            public ILabelPair[] GetTooltipIncludingParents()
            {
                _cache.Clear();
                _cache.AddRange(Tooltip);
                TryAddParent(this);
                return _cache.ToArray();
                void TryAddParent(TooltipData tooltip)
                {
                    if (tooltip.ParentTooltip == null || tooltip.ParentTooltip.ParentTooltip == null) return;
                    _cache.InsertRange(0, tooltip.ParentTooltip.Tooltip);
                    TryAddParent(tooltip.ParentTooltip);
                }
            }

            /// <summary>
            /// Rows of this node followed by one LabelGroup that holds all descendants' rows,
            /// nested the same way.
            /// </summary>
            public ILabelPair[] GetTooltipIncludingChildren()
            {
                _cache.Clear();
                _cache.AddRange(Tooltip);

                _cache.Add(new LabelGroup(ChildTooltip.SelectMany(c => c.GetTooltipIncludingChildren()).ToArray()));

                return _cache.ToArray();
            }

            /// <summary>
            /// Links this node under parent, at the front of its children when reverseOrder is set.
            /// A request to parent a node to itself is logged and ignored.
            /// </summary>
            internal void SetParent(TooltipData parent, bool reverseOrder)
            {
                if (this == parent)
                {
                    Debug.LogError("Trying to parent tooltip data to itself");
                    return;
                }
                ParentTooltip = parent;
                if (reverseOrder)
                {
                    parent.ChildTooltip.InsertFirst(this);
                    return;
                }

                parent.ChildTooltip.Add(this);
            }

            /// <summary>
            /// Removes children that have neither value rows nor children of their own, then
            /// recurses. When this node has no rows and has a parent, the children of each kept
            /// child are also given that parent.
            /// </summary>
            internal void TryTrim()
            {
                var hasOwnTooltip = Tooltip.HasContent();
                foreach (var child in ChildTooltip.ToArray())
                {
                    if (!child.HasTooltipValues && !child.ChildTooltip.HasContent()) ChildTooltip.Remove(child);
                    else
                    {
                        if (!hasOwnTooltip && ParentTooltip != null)
                        {
                            child.ReParentChildren(ParentTooltip);
                        }

                        child.TryTrim();
                    }
                }
            }

            /// <summary>
            /// Makes newParent the parent of each child, appending them to its children.
            /// </summary>
            internal void ReParentChildren(TooltipData newParent)
            {
                foreach (var child in ChildTooltip)
                {
                    child.SetParent(newParent, false);
                }
            }
        }

    }
}
