/*
 * Builds and restyles either a pie/ring graph or one or more axis graphs from a model, as children
 * of a Canvas-bearing RectTransform. InitPieGraph and InitAxisGraph instantiate a graph prefab
 * from the UI container, fill its values, labels and colors, apply a layout preset, then apply the
 * current theme through SetTheme. Once one kind exists, a call to initialize the other kind
 * returns early, so a renderer keeps the kind it was first given. Axis graphs share MinValue and
 * MaxValue, which SetAutoMinMaxTicks reads to round the y axis, and grouped bars may be split over
 * overlay graphs whose axes are mirrored from the first. SaveGraphState snapshots each axis graph
 * so ResetGraph can restore them and refit the ticks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using Dorvorio.Startup;
using Dorvorio.Undoables;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using GraphModel = Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs.GraphModel;
using IUiStyle = Dorvorio.Pres.Theme.IUiStyle;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    [RequireComponent(typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster))]
    public class WMG_GraphRenderer : MonoBehaviour, IRevertableObject
    {
        /// <summary>
        /// Tick limits: x is the x-axis span above which labels are thinned out, y is the tick
        /// count handed to GraphTools.GetRoundedTicks when rounding the y axis.
        /// </summary>
        public static readonly Vector2Int MaxAxisGraphTicks = new Vector2Int(14, 10);

        /// <summary>
        /// Axis graphs owned by this renderer; index 0 is the primary graph returned by AxisGraph,
        /// and any further entries are overlay graphs made when grouped bars are split, one per
        /// extra series.
        /// </summary>
        private readonly List<WMG_Axis_Graph> _axisGraphs = new List<WMG_Axis_Graph>();
        /// <summary>
        /// Snapshots taken by SaveGraphState, one per axis graph in list order, replayed by
        /// ResetGraph.
        /// </summary>
        private readonly List<GraphRevertableState> _axisGraphStates = new List<GraphRevertableState>();
        private PieGraphModel _pieGraphModel;
        /// <summary>
        /// Legend built by SetCustomLabels beside the pie; null until first needed and dropped
        /// again when InitPieGraph destroys the old children.
        /// </summary>
        private RectTransform _customPieGraphLegend;
        private AxisGraphModel _axisGraphModel;
        private RectTransform _rectTr;

        private Action OnDestroying;
        private bool _subscribedToTheme;

        /// <summary>
        /// Uses Unity's object-to-bool conversion, so this is true only while PieGraph is assigned
        /// and its object is not destroyed.
        /// </summary>
        public bool IsPieGraph => PieGraph;
        public WMG_Ring_Graph PieGraph { get; private set; }
        public bool IsAxisGraph => AxisGraph;
        /// <summary>
        /// First axis graph or null; when groups are split, this is the graph whose ranges and
        /// padding the overlays copy.
        /// </summary>
        public WMG_Axis_Graph AxisGraph => _axisGraphs.FirstOrDefault();

        private WMG_Axis_Graph AxisGraphPrefab => AppManagers.UiManager.Instance.UiContainer.AxisGraphPrefab;

        private WMG_Ring_Graph PieGraphPrefab => AppManagers.UiManager.Instance.UiContainer.PieGraphPrefab;
        public GraphModel Model { get; protected set; } = null;

        /// <summary>
        /// Looked up once and cached in _rectTr.
        /// </summary>
        public RectTransform RectTr => _rectTr ?? (_rectTr = gameObject.GetComponent<RectTransform>());

        public Vector2 MinValue { get; private set; } = Vector2.zero;
        public Vector2 MaxValue { get; private set; } = Vector2.zero;

        public bool RaycastTarget
        {
            // Write-only; enables or disables the required GraphicRaycaster so the graph takes or
            // ignores pointer input.
            set => GetComponent<GraphicRaycaster>().enabled = value;
        }

        /// <summary>
        /// True once either kind has been created; combined with IsPieGraph or IsAxisGraph to
        /// refuse switching kinds.
        /// </summary>
        private bool IsInitialized =>
            _axisGraphs.Any() || PieGraph != null;

        /// <summary>
        /// Creates the ring graph on the first call or reuses it, then replaces its values, labels
        /// and colors from the model and applies the preset for model.Type. With destroyOld every
        /// child of this RectTransform is destroyed first and the pie is rebuilt. Nothing is
        /// created when an axis graph already exists or the item values sum to zero or less, for
        /// example items with values 0 and 0.
        /// </summary>
        public WMG_GraphRenderer InitPieGraph(PieGraphModel model, bool destroyOld = false,
            bool sortByValue = false)
        {
            _pieGraphModel = model;
            if (destroyOld)
            {
                foreach (var child in RectTr)
                {
                    Destroy(((Transform)child).gameObject);
                }

                PieGraph = null;
                _customPieGraphLegend = null;
            }

            if (!IsPieGraph)
            {
                if (IsInitialized && IsAxisGraph) return this;
                if (model.Items.Select(i => i.Value).Sum() <= 0)
                {
                    return this;
                }

                PieGraph = Instantiate(PieGraphPrefab, transform);
            }

            // Init runs on every call, including when the existing graph is reused.
            PieGraph.Init();

            PieGraph.values.Clear();
            // sortByValue orders ascending, so the smallest slice comes first.
            var items = sortByValue
                ? model.Items.OrderBy(i => i.Value).ToArray()
                : model.Items;
            var percentageFormat = 100;
            // Values summing to 100 within 0.01 count as percentages: 40.005 and 59.995 sum to
            // 100, so each label becomes the label followed by the auto-formatted value and a
            // percent sign in parentheses; otherwise the plain label is used, with null becoming
            // empty.
            var isPercentage = Math.Abs(items.Select(i => i.Value).Sum() - percentageFormat) < 0.01f;
            var labels = items.Select(item => isPercentage
                ? FormatLabelWithValue(item.Label, item.Value.AutoFormatValue(), true)
                : item.Label ?? string.Empty).ToArray();
            float GetValue(PieGraphModel.PieItem item) => item.Value;
            var values = items.Select(GetValue).ToArray();
            // An item whose r, g and b each lie within 0.01 of 0.196 takes the ColorManager color
            // stored under "Companies" for its label; every other item keeps its own color.
            var colors = items.Select(item =>
                Math.Abs(item.Color.r - 0.196) < 0.01 && Math.Abs(item.Color.g - 0.196) < 0.01 &&
                Math.Abs(item.Color.b - 0.196) < 0.01
                    ? AppManagers.Singleton<ColorManager>.Instance.GetColor("Companies", item.Label).ToUnityColor()
                    : item.Color).ToArray();
            PieGraph.values.SetList(values);
            PieGraph.labels.SetList(labels);
            PieGraph.bandColors.SetList(colors);

            // Pie types other than HalfPie and Rings keep the prefab's layout settings.
            switch (model.Type)
            {
                case SerializablePieGraphModel.PieType.HalfPie:
                    SetHalfPiePreset();
                    break;
                case SerializablePieGraphModel.PieType.Rings:
                    PieGraph.Refresh();

                    // Ring layout: band mode with a 30% inner radius, a fixed 0 to 100 scale, and
                    // room kept on the right for a legend column legendWidth wide.
                    PieGraph.hideZeroLabelLine = true;
                    PieGraph.bandMode = true;
                    PieGraph.pieMode = false;
                    PieGraph.innerRadiusPercentage = 0.30f;
                    PieGraph.bandPadding = 0;
                    PieGraph.ringWidth = 1f;
                    PieGraph.ringColor = Color.white.Alpha(0.2f);
                    PieGraph.pieModeDegreeOffset = 180f;
                    PieGraph.degrees = 0;
                    PieGraph.minValue = 0;
                    PieGraph.maxValue = 100;
                    PieGraph.RectTr().SetOffset(new Vector2(10, 20));
                    var legendWidth = 90f;

                    // Sets HideLabels on the caller's model, so the built-in ring labels are
                    // switched off further down and the custom legend, which shows each value with
                    // a percent sign, takes their place.
                    model.HideLabels = true;
                    SetCustomLabels(0.65f, true, true);
                    // Anchors the legend to the right edge at full height, inset 20 at top and
                    // bottom, 90 wide.
                    _customPieGraphLegend.anchorMin = Vector2.right;
                    _customPieGraphLegend.anchorMax = Vector2.one;
                    _customPieGraphLegend.pivot = new Vector2(1, 0.5f);
                    _customPieGraphLegend.SetOffset(Vector2.up * 20, Vector2.down * 20);
                    _customPieGraphLegend.sizeDelta = Vector2.right * legendWidth;

                    // Pulls the pie's right edge in by the legend width plus 10 so the pie and
                    // legend do not overlap.
                    PieGraph.RectTr().offsetMax = new Vector2(-legendWidth - 10, -20);
                    break;
            }

            PieGraph.ringLabelsParent.SetActive(!model.HideLabels);
            PieGraph.showDataLabels = !model.HideLabels;

            PieGraph.Refresh();
            // Theme is applied after the final refresh so the custom legend rows already exist
            // when they are restyled.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Formats the float with its plain ToString, without rounding: label "A", value 12.5 and
        /// isPercentage give "A (12.5%)".
        /// </summary>
        private string FormatLabelWithValue(string label, float value, bool isPercentage)
        {
            return FormatLabelWithValue(label, value.ToString(), isPercentage);
        }

        /// <summary>
        /// Example: label "A", value "3", isPercentage false gives "A (3)".
        /// </summary>
        private string FormatLabelWithValue(string label, string value, bool isPercentage)
        {
            var percentageFormat = isPercentage ? "%" : string.Empty;
            return $"{label} ({value}{percentageFormat})";
        }

        /// <summary>
        /// Uses the default prefab, whose graph type is then set from model.Type.
        /// </summary>
        public WMG_GraphRenderer InitAxisGraph(AxisGraphModel model) =>
            InitAxisGraph(model, AxisGraphPrefab, false);

        /// <summary>
        /// A custom prefab keeps its own graph type, because SetGraphPreset returns before applying
        /// model.Type when isCustom is true.
        /// </summary>
        public WMG_GraphRenderer InitAxisGraph(AxisGraphModel model, WMG_Axis_Graph customPresetPrefab) =>
            InitAxisGraph(model, customPresetPrefab, true);

        /// <summary>
        /// Creates the primary axis graph on the first call unless a pie already exists or every
        /// series is empty; later calls reuse it. It then resets the graph, splits grouped bars
        /// into overlays if needed, sets labeling, derives MinValue and MaxValue, fits ticks,
        /// applies padding and titles, mirrors the overlays onto the primary and applies the theme.
        /// </summary>
        private WMG_GraphRenderer InitAxisGraph(AxisGraphModel model, WMG_Axis_Graph prefab, bool isCustom)
        {
            _axisGraphModel = model;

            if (!IsAxisGraph)
            {
                if (IsInitialized && IsPieGraph)
                {
                    print("GraphRenderer is already initialized as PieGraph");
                    return this;
                }

                // All is true for an empty Graphs array too, so a model with no series also
                // returns here.
                if (model.Graphs.All(g => !g.Points.Any()))
                {
                    print("AxisGraphModel has invalid or empty values");
                    return this;
                }

                _axisGraphs.Add(Instantiate(prefab, transform));
            }


            // Returns a graph to an empty state: stretched over its parent, initialized, every
            // series and legend entry deleted, and the tooltip bound to the main canvas's
            // GraphTooltip and its first child.
            void SetGraphPreset(WMG_Axis_Graph graph)
            {
                graph.RectTr().Stretch();
                graph.Init();

                while (graph.lineSeries.Count > 0)
                {
                    graph.deleteSeries();
                }

                for (var j = 0; j < graph.legend.legendEntries.Count; j++)
                {
                    graph.legend.deleteLegendEntry(j);
                }

                var tooltip = AppManagers.UiManager.Instance.Canvases.MainCanvas.GraphTooltip;
                graph.theTooltip.SetTooltipObject(tooltip, tooltip.transform.GetChild(0).gameObject);

                // Setting type
                if (isCustom) return;
                // Any AxisType outside these three throws ArgumentOutOfRangeException, which
                // aborts the whole initialization.
                switch (model.Type)
                {
                    case AxisGraphModel.AxisType.Line:
                        graph.graphType = WMG_Axis_Graph.graphTypes.line;
                        break;
                    case AxisGraphModel.AxisType.GroupedBar:
                        graph.graphType = WMG_Axis_Graph.graphTypes.bar_side;
                        break;
                    case AxisGraphModel.AxisType.StackedBar:
                        graph.graphType = WMG_Axis_Graph.graphTypes.bar_stacked;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Adds one series per model entry with its point positions; Individual coloring gives
            // each point its own color, Series coloring gives the series one color, and other
            // coloring types leave the prefab colors.
            void PopulateGraph(WMG_Axis_Graph graph, AxisGraphModel.SeriesModel[] series)
            {
                foreach (var graphModel in series)
                {
                    var seriesObject = graph.addSeries();

                    seriesObject.seriesName = graphModel.Name;
                    seriesObject.pointValues.SetList(graphModel.Points.Select(p => p.Position));

                    seriesObject.usePointColors = model.Coloring == AxisGraphModel.ColoringType.Individual;

                    switch (model.Coloring)
                    {
                        case AxisGraphModel.ColoringType.Individual:
                            seriesObject.pointColors.SetList(graphModel.Points.Select(p => p.Color));
                            break;
                        case AxisGraphModel.ColoringType.Series:
                            seriesObject.pointColor = graphModel.Color;
                            break;
                    }
                }
            }

            // Two series named exactly "Original" then "Remaining" force stacked bars with group
            // alignment, per-point colors and group labels; the caller's model is overwritten, so
            // the change also holds on later calls with it.
            if (model.Graphs.Length == 2 && model.Graphs[0].Name == "Original" && model.Graphs[1].Name == "Remaining")
            {
                Debug.Log($"Fixing reserves graph. Type: {model.Type}, Align: {model.Align}");
                // Override the type
                model.Type = AxisGraphModel.AxisType.StackedBar;
                model.Align = AxisGraphModel.AlignType.Group;
                model.Coloring = AxisGraphModel.ColoringType.Individual;
                model.Labeling = AxisGraphModel.LabelingType.Group;
            }

            // Only the primary is reset here; each overlay is reset when it is created below.
            SetGraphPreset(AxisGraph);
            AxisGraph.legend.hideLegend = !model.Settings.ShowLegend;
            AxisGraph.legend.offset = -5f;


            // Splitting happens only for grouped bars with Group alignment and at least two
            // series; each series then draws on its own graph layered over the primary, so three
            // series give the primary plus two overlays.
            var splitByGroup = model.Type == AxisGraphModel.AxisType.GroupedBar &&
                               model.Align == AxisGraphModel.AlignType.Group && model.Graphs.Length > 1;
            // Overlays from an earlier call are destroyed so only the primary remains before the
            // graphs are repopulated.
            while (_axisGraphs.Count > 1)
            {
                Destroy(_axisGraphs[_axisGraphs.Count - 1].gameObject);
                _axisGraphs.RemoveAt(_axisGraphs.Count - 1);
            }

            if (!splitByGroup)
            {
                PopulateGraph(AxisGraph, model.Graphs);
            }
            else
            {
                PopulateGraph(AxisGraph, new[] { model.Graphs.First() });
                for (int i = 1; i < model.Graphs.Length; i++)
                {
                    var subGraph = model.Graphs[i];
                    var groupGraph = Instantiate(prefab, transform);
                    _axisGraphs.Add(groupGraph);
                    SetGraphPreset(groupGraph);
                    PopulateGraph(groupGraph, new[] { subGraph });
                }
            }

            // Group labeling gives graph i the point names of model.Graphs[i] as its x groups;
            // without a split there is one graph, so only the first series' names are used.
            switch (model.Labeling)
            {
                case AxisGraphModel.LabelingType.Default:
                    // The label type is set on the primary only; overlays hide their labels in
                    // MirrorAxes.
                    AxisGraph.xAxis.LabelType = WMG_Axis.labelTypes.ticks_center;
                    foreach (var graph in _axisGraphs)
                    {
                        graph.useGroups = false;
                    }

                    break;
                case AxisGraphModel.LabelingType.Group:
                    AxisGraph.xAxis.LabelType = WMG_Axis.labelTypes.groups;
                    for (var i = 0; i < _axisGraphs.Count; i++)
                    {
                        var g = _axisGraphs[i];
                        g.useGroups = true;
                        var names = model.Graphs[i].Points.Select(p => p.Name).ToArray();
                        g.groups.SetList(names);
                    }

                    break;
            }

            // Distinct positions over all series: (1,3), (2,5) and a repeated (1,3) leave two
            // entries.
            var positions = model.Graphs.SelectMany(g => g.Points).Select(p => p.Position).Distinct().ToArray();
            var xPositions = positions.Select(p => p.x).ToArray(positions.Length);
            // Stacked bars are scaled to the largest sum of y across series at one x, and other
            // types to the largest single y.
            float GetMaxY()
            {
                // Worked example: series A at (1,2),(2,4) and B at (1,3),(2,1) give stacked sums 5
                // and 5, so the max is 5, while other types take the largest single y, 4.
                return model.Type == AxisGraphModel.AxisType.StackedBar
                    ? model.Graphs.SelectMany(g => g.Points).GroupBy(p => p.Position.x)
                        .Select(grp => grp.Sum(p => p.Position.y)).Max()
                    : positions.Select(p => p.y).Max();
            }

            // Copies the axis title text and title offset from the settings.
            void SetAxis(WMG_Axis axis, AxisGraphModel.GraphSettings.Axis setting)
            {
                axis.AxisTitleString = setting.Label;
                axis.AxisTitleOffset = setting.LabelOffset;
            }

            // Group labeling starts x at 0 while default labeling starts at the smallest x, so xs
            // from 3 to 7 give 3..7 or 0..7; y starts at 0 either way.
            float minX = model.Labeling == AxisGraphModel.LabelingType.Default ? xPositions.Min() : 0;
            float maxX = xPositions.Max();
            float minY = 0;
            float maxY = GetMaxY();
            MinValue = new Vector2(minX, minY);
            MaxValue = new Vector2(maxX, maxY);

            // Polished values
            foreach (var ax in new[] { AxisGraph.xAxis, AxisGraph.yAxis })
            {
                // Bug in the graph package with max min bugs, so we're overriding it manually
                ax.MinAutoShrink = false;
                ax.MinAutoGrow = false;

                // Only the max may auto-shrink; neither end may auto-grow past the values set
                // below.
                ax.MaxAutoShrink = true;
                ax.MaxAutoGrow = false;
            }

            AxisGraph.xAxis.AxisMinValue = MinValue.x;
            AxisGraph.xAxis.AxisMaxValue = MaxValue.x;
            AxisGraph.yAxis.AxisMinValue = MinValue.y;
            AxisGraph.yAxis.AxisMaxValue = MaxValue.y;

            // setMinMax is false so the ranges just set are kept; the call still rounds the y max
            // up, fixes y min at 0 and sets the tick counts.
            SetAutoMinMaxTicks(AxisGraph, setMinMax: false);

            AxisGraph.paddingLeftRight = new Vector2(model.Settings.Padding.Left, model.Settings.Padding.Right);
            AxisGraph.paddingTopBottom = new Vector2(model.Settings.Padding.Top, model.Settings.Padding.Bottom);

            // xAxis
            SetAxis(AxisGraph.xAxis, model.Settings.AxisX);
            SetAxis(AxisGraph.yAxis, model.Settings.AxisY);
            // Overlays copy the primary's final ranges and padding so their bars line up; this
            // runs after tick fitting so the rounded y max is what gets copied.
            if (splitByGroup)
            {
                for (var j = 1; j < _axisGraphs.Count; j++)
                {
                    var g = _axisGraphs[j];
                    MirrorAxes(AxisGraph, g);
                }
            }

            SetTheme(ApplicationSettings.Theme.UiStyle);
            return this;
        }

        /// <summary>
        /// Applies the style's regular font and colors to the axis labels, axis titles and legend
        /// of every axis graph, and restyles the custom pie legend text when it exists; the ring
        /// graph's own visuals are not changed here.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            UnityEngine.Font font = style.RegularUiFont;
            foreach (var graph in _axisGraphs)
            {
                graph.xAxis.AxisLabelFont = font;
                graph.yAxis.AxisLabelFont = font;
                graph.xAxis.AxisLabelFont = font;
                graph.yAxis.AxisLabelFont = font;
                graph.legend.legendEntryFont = font;
                graph.legend.setWidthFromLabels = true;
                graph.legend.background.GetComponent<Image>().color = style.UiDark;
                graph.xAxis.AxisLabelColor = style.UiMainFontColor;
                graph.yAxis.AxisLabelColor = style.UiMainFontColor;
                graph.legend.labelColor = style.UiMainFontColor;
                graph.xAxis.AxisTitle.GetComponent<Text>().color = style.UiMainFontColor;
                graph.yAxis.AxisTitle.GetComponent<Text>().color = style.UiMainFontColor;
            }

            // Unity null check: false when the legend was never built or has been destroyed.
            if (_customPieGraphLegend)
            {
                _customPieGraphLegend.GetComponentsInChildren<TMP_Text>(true).StyleText(TextType.Regular);
            }
        }

        /// <summary>
        /// Builds an axis graph from Model rather than from an AxisGraphModel: Line keeps the
        /// prefab's type, Bar switches to stacked bars without animation, and any other type
        /// returns null. It adds one series per Vector2Values entry, sets labels, colors and legend
        /// spacing, adds the graph to _axisGraphs and fits its ticks.
        /// </summary>
        private WMG_Axis_Graph NewAxisGraph()
        {
            WMG_Axis_Graph axisGraph = null;
            switch (Model.Type)
            {
                case GraphModel.GraphType.Line:
                    axisGraph =
                        Instantiate(AxisGraphPrefab, Vector3.zero, Quaternion.identity, transform);
                    break;
                case GraphModel.GraphType.Bar:
                    axisGraph = Instantiate(AxisGraphPrefab, Vector3.zero, Quaternion.identity, transform)
                        .GetComponent<WMG_Axis_Graph>();
                    axisGraph.graphType = WMG_Axis_Graph.graphTypes.bar_stacked;
                    axisGraph.autoAnimationsEnabled = false;
                    break;
                default:
                    return null;
            }

            axisGraph.Init();
            axisGraph.lineSeries.Clear();
            axisGraph.groups.Clear();

            List<WMG_Series> series = new List<WMG_Series>();
            for (int i = 0; i < Model.Vector2Values.Count; i++)
            {
                WMG_Series seriesObject = axisGraph.addSeries();
                // SeriesNames is indexed in parallel with Vector2Values.
                if (Model.SeriesNames != null)
                {
                    seriesObject.seriesName = Model.SeriesNames[i];
                }

                series.Add(seriesObject);
                seriesObject.pointValues.SetList(Model.Vector2Values[i]);
            }

            switch (Model.Dimension)
            {
                case GraphModel.GraphDimension.One:
                    axisGraph.xAxis.LabelType = WMG_Axis.labelTypes.groups;
                    axisGraph.useGroups = true;
                    // One x group per entry of the first FloatValues list; a null label becomes
                    // its one-based index, so Labels {"A", null} give "A" and "2", while a null
                    // Labels list leaves every group empty.
                    for (int i = 0; i < Model.FloatValues[0].Count; i++)
                    {
                        string label = "";
                        if (Model.Labels != null)
                        {
                            if (Model.Labels[i] != null)
                            {
                                label = Model.Labels[i];
                            }
                            else
                            {
                                label = (i + 1).ToString();
                            }
                        }

                        axisGraph.groups.Add(label);
                    }

                    break;
                case GraphModel.GraphDimension.Two:
                    axisGraph.useGroups = false;
                    axisGraph.xAxis.LabelType = WMG_Axis.labelTypes.ticks_center;
                    break;
            }

            switch (Model.Population)
            {
                case GraphModel.GraphPopulation.Single:
                    // Single population colors only the first series: one color for the whole
                    // series, several as per-point colors in order.
                    if (Model.Colors.Count == 1)
                    {
                        series[0].pointColor = Model.Colors[0];
                    }
                    else if (Model.Colors.Count > 1)
                    {
                        for (int i = 0; i < Model.Colors.Count; i++)
                        {
                            series[0].pointColors.Add(Model.Colors[i]);
                        }
                    }

                    break;
                case GraphModel.GraphPopulation.Multiple:
                    // Multiple population gives the i-th color to the i-th series.
                    if (Model.Colors != null)
                    {
                        for (int i = 0; i < Model.Colors.Count; i++)
                        {
                            if (series[i] != null) series[i].pointColor = Model.Colors[i];
                        }
                    }

                    break;
                default:
                    break;
            }

            axisGraph.legend.setWidthFromLabels = true;
            axisGraph.legend.showBackground = false;
            axisGraph.legend.backgroundPadding = 0;
            axisGraph.legend.offset = 0;
            axisGraph.legend.legendEntryLinkSpacing = 0;
            axisGraph.legend.legendEntrySpacing = 8;

            _axisGraphs.Add(axisGraph);

            SetMinMaxValues();

            // setMinMax is true here, so the axis ranges are reset from MinValue and MaxValue
            // before ticks are fitted.
            SetAutoMinMaxTicks(axisGraph);
            axisGraph.Refresh();

            return axisGraph;
        }

        private void SetMinMaxValues()
        {
            var minY = 0f;
            var minX = 0f;
            var maxValue = 0f;
            List<Vector2> allSeriesValues = new List<Vector2>();
            switch (AxisGraph.graphType)
            {
                case WMG_Axis_Graph.graphTypes.line:
                case WMG_Axis_Graph.graphTypes.bar_side:
                    foreach (var values in Model.Vector2Values)
                    {
                        foreach (var point in values)
                        {
                            allSeriesValues.Add(point);
                        }
                    }

                    break;
                case WMG_Axis_Graph.graphTypes.line_stacked:
                case WMG_Axis_Graph.graphTypes.bar_stacked:
                    if (Model.Vector2Values != null)
                    {
                        // One zero slot is made per point of the first series, then each series
                        // adds its i-th point into slot i, so (1,2) and (1,3) at the same index
                        // sum to (2,5).
                        foreach (var v in Model.Vector2Values[0])
                        {
                            allSeriesValues.Add(Vector2.zero);
                        }

                        foreach (var vals in Model.Vector2Values)
                        {
                            for (var i = 0; i < vals.Count; i++)
                            {
                                var point = vals[i];
                                allSeriesValues[i] += point;
                            }
                        }
                    }
                    else if (Model.FloatValues != null)
                    {
                        foreach (var v in Model.FloatValues.First())
                        {
                            allSeriesValues.Add(Vector2.zero);
                        }

                        foreach (var values in Model.FloatValues)
                        {
                            for (var i = 0; i < values.Count; i++)
                            {
                                var point = values[i];
                                allSeriesValues[i] += new Vector2(point, point);
                            }
                        }
                    }

                    break;
            }

            for (var i = 0; i < allSeriesValues.Count; i++)
            {
                Vector2 point = allSeriesValues[i];
                minX = i == 0 ? point.x : Mathf.Min(minX, point.x);
                maxValue = Mathf.Max(maxValue, point.x);
                minY = Mathf.Max(minY, point.y);
            }
        }

        /// <summary>
        /// Re-runs tick fitting on every axis graph, the primary and all overlays.
        /// </summary>
        public void FixMinMaxAxisTicksAllGraphs(bool setMinMax = true)
        {
            foreach (var g in _axisGraphs)
            {
                SetAutoMinMaxTicks(g, setMinMax);
            }
        }

        /// <summary>
        /// Optionally resets the x range and y max from MinValue and MaxValue, rotates x labels
        /// when the x span exceeds 5, thins crowded x labels on graphs without groups, then rounds
        /// the y max up through GraphTools.GetRoundedTicks and sets y min to 0 with a matching tick
        /// count.
        /// </summary>
        public void SetAutoMinMaxTicks(WMG_Axis_Graph graph, bool setMinMax = true)
        {
            if (setMinMax)
            {
                // Settings required defaults
                graph.xAxis.AxisMinValue = MinValue.x;
                graph.xAxis.AxisMaxValue = MaxValue.x;

                graph.yAxis.AxisMaxValue = MaxValue.y;
            }

            // Example: an x range of 0..6 has span 6, so x labels are rotated 30 degrees.
            if (graph.xAxis.AxisMaxValue - graph.xAxis.AxisMinValue > 5)
            {
                graph.xAxis.AxisLabelRotation = 30f;
            }

            //x-axis
            if (!graph.useGroups)
            {
                // Example: x from 0 to 30 has span 30, above 14, so the axis gets 31 ticks, a
                // label skip interval of 31 / 14 = 2 by integer division, and a max rounded up to
                // a whole number.
                var span = graph.xAxis.AxisMaxValue - graph.xAxis.AxisMinValue;
                if (span > MaxAxisGraphTicks.x)
                {
                    //Override the default by doing it manually
                    if (graph.useGroups) //If there are labels (verses number only) 
                    {
                        graph.xAxis.AxisNumTicks = graph.groups.Count + 1;
                    }
                    else //Automatically set number of ticks based on maxx and minx 
                    {
                        graph.xAxis.AxisNumTicks = (int)(graph.xAxis.AxisMaxValue - graph.xAxis.AxisMinValue) + 1;
                        graph.autoUpdateBarWidthSpacing = 0;
                    }

                    // Show whole numbers if too crowded
                    graph.xAxis.AxisLabelSkipInterval = graph.xAxis.AxisNumTicks / MaxAxisGraphTicks.x;

                    graph.xAxis.AxisMaxValue = Mathf.CeilToInt(graph.xAxis.AxisMaxValue);
                }
            }

            // The current y max scales FloatRange.One and is handed to GraphTools.GetRoundedTicks
            // with at most MaxAxisGraphTicks.y ticks; the largest returned tick becomes the new
            // max.
            var yFloatRange = FloatRange.One * graph.yAxis.AxisMaxValue;
            var ticks = GraphTools.GetRoundedTicks(yFloatRange, MaxAxisGraphTicks.y);
            var roundedUpMaxValue = ticks.Max();
            // A rounded max below 1, such as 0.5, forces the axis to 0..1 with 2 ticks.
            var capToOne = roundedUpMaxValue < 1;

            int GetNonDecimalNumTicks()
            {
                if (capToOne)
                {
                    return 2;
                }
                // Otherwise counts ticks within 0.0001 of a whole number, at least 2: ticks 0,
                // 2.5, 5, 7.5 and 10 give 3 ticks.
                int numIntegerTicks = 0;
                foreach (var f in ticks)
                {
                    if (Math.Abs(Mathf.RoundToInt(f) - f) < 0.0001)
                    {
                        numIntegerTicks++;
                    }
                }
                return Math.Max(2, numIntegerTicks);
            }

            var newMaxValue = capToOne ? 1 : roundedUpMaxValue;

            graph.yAxis.AxisMinValue = 0;
            // Final max value
            graph.yAxis.AxisMaxValue = newMaxValue;
            graph.yAxis.AxisNumTicks = GetNonDecimalNumTicks();
        }

        /// <summary>
        /// Turns toGraph into a bare overlay with its legend, axis lines, grid, labels and ticks
        /// hidden and auto padding off, then copies both axis ranges and the padding from fromGraph
        /// so its plot area matches.
        /// </summary>
        private void MirrorAxes(WMG_Axis_Graph fromGraph, WMG_Axis_Graph toGraph)
        {
            toGraph.Refresh();


            toGraph.legend.hideLegend = true;
            toGraph.autoPaddingEnabled = false;
            foreach (var axisObject in new[] { toGraph.xAxis, toGraph.yAxis })
            {
                // Hide all the elements
                axisObject.hideAxisLine = true;
                axisObject.hideGrid = true;
                axisObject.hideLabels = true;
                axisObject.hideTick = true;
                axisObject.hideTicks = true;

                // Bug in the graph package with max min bugs, so we're overriding it manually
                axisObject.MaxAutoGrow = false;
                axisObject.MinAutoGrow = false;

                axisObject.MaxAutoShrink = true;
                axisObject.MinAutoShrink = false;
            }

            toGraph.xAxis.AxisMaxValue = fromGraph.xAxis.AxisMaxValue;
            toGraph.xAxis.AxisMinValue = fromGraph.xAxis.AxisMinValue;

            toGraph.yAxis.AxisMaxValue = fromGraph.yAxis.AxisMaxValue;
            toGraph.yAxis.AxisMinValue = fromGraph.yAxis.AxisMinValue;


            toGraph.paddingLeftRight = fromGraph.paddingLeftRight;
            toGraph.paddingTopBottom = fromGraph.paddingTopBottom;

            toGraph.Refresh();
        }

        private WMG_Ring_Graph NewRingGraph(List<float> values, List<string> valueNames = null,
            List<Color> sliceColors = null)
        {
            return null;
        }

        /// <summary>
        /// Appends a transparent, unlabeled slice equal to the sum of the real values, so the real
        /// slices fill half the ring: values 30 and 70 add a slice of 100, covering 100 of 200. It
        /// also disables raycasting and, unless labels are hidden, stretches the pie with its pivot
        /// on the left and builds the custom legend from 45% of the width.
        /// </summary>
        private void SetHalfPiePreset()
        {
            // Needs the ring graph to exist; it is called from InitPieGraph after creation.
            if (!IsPieGraph) return;
            RaycastTarget = false;
            var total = _pieGraphModel.Items.Select(i => i.Value).Sum();
            PieGraph.values.Add(total);
            PieGraph.labels.Add("");
            PieGraph.bandColors.Add(Color.clear);
            PieGraph.pieModeDegreeOffset = 180f;

            if (_pieGraphModel.HideLabels) return;

            var ringRectTr = PieGraph.GetComponent<RectTransform>();
            ringRectTr.ResetOffset();
            ringRectTr.pivot = new Vector2(0, 0.5f);
            ringRectTr.Stretch();

            SetCustomLabels(0.45f);
        }

        /// <summary>
        /// Replaces the built-in ring labels with a vertical legend of rows, each a 6-wide color
        /// swatch and a TMP text, one per non-blank label. An existing legend is reused after its
        /// children are destroyed, which Unity completes at the end of the frame; otherwise a new
        /// one is created under the pie's parent, anchored from anchor across to the right edge.
        /// </summary>
        public void SetCustomLabels(float anchor = 0.45f, bool addValue = false, bool isPercentage = false)
        {
            // Hide the default labels
            PieGraph.ringLabelsParent.SetActive(false);
            PieGraph.ringLabelsParent.EnsureComponent<CanvasGroup>().alpha = 0;
            // Create container for the labels

            if (_customPieGraphLegend)
            {
                foreach (var child in _customPieGraphLegend)
                {
                    Destroy(((Transform)child).gameObject);
                }
            }
            else
            {
                _customPieGraphLegend =
                    UiSetupProvider.NewRectTransformObject("Legend", PieGraph.transform.parent.RectTr());
                _customPieGraphLegend.gameObject.AddComponent<VerticalLayoutGroup>();
                _customPieGraphLegend.anchorMin = new Vector2(anchor, 0);
                _customPieGraphLegend.anchorMax = Vector2.one;
                _customPieGraphLegend.ResetOffset();

                // For half pies a dimension watcher on this RectTransform re-fits the legend
                // anchor on resize; the assignment replaces any earlier callback.
                if (_pieGraphModel.Type == SerializablePieGraphModel.PieType.HalfPie)
                {
                    var watcher = RectTr.EnsureComponent<RectTransformDimensionChangeWatcher>();
                    watcher.OnDimensionsChanged = RefreshCustomPieLegendFit;
                }
            }

            // Reads the lists back from the ring graph, so for half pies the transparent padding
            // slice is included and then skipped by the blank-label check.
            var labels = PieGraph.labels.list;
            var values = PieGraph.values.list;
            var colors = PieGraph.bandColors.list;

            for (var i = 0; i < labels.Count; i++)
            {
                var percentageFormat = isPercentage ? "%" : string.Empty;
                var finalLabel = addValue ? $"{values[i]}{percentageFormat}: {labels[i]}" : labels[i];
                // With addValue, label "Oil", value 25 and isPercentage give "Oil (25%)"; without
                // it the raw label is used.
                finalLabel = addValue
                    ? FormatLabelWithValue(labels[i], values[i], isPercentage)
                    : labels[i];
                // Blank labels, including the half-pie padding slice, get no legend row.
                if (finalLabel.IsNullOrWhitespace()) continue;

                // Labels
                var labelObject = UiSetupProvider.NewRectTransformObject(
                    "label",
                    _customPieGraphLegend,
                    null);
                var label = UiSetupProvider.NewTextObjectTMP("text", labelObject, finalLabel);

                // Colors
                var colorObject = UiSetupProvider.NewRectTransformObject(
                    "color",
                    labelObject);

                label.alignment = TextAlignmentOptions.MidlineLeft;
                label.overflowMode = TextOverflowModes.Ellipsis;
                label.enableWordWrapping = true;
                var labelTr = label.rectTransform;
                labelTr.Stretch();
                // The text starts 6 units in from the left so it sits past the swatch.
                labelTr.offsetMin = new Vector2(6, 0);
                labelTr.offsetMax = Vector2.one;

                colorObject.gameObject.AddComponent<Image>().color = colors[i];
                // The swatch is pinned to the row's left edge over its full height and is 6 units
                // wide.
                colorObject.anchorMin = new Vector2(0, 0);
                colorObject.anchorMax = new Vector2(0, 1);
                colorObject.sizeDelta = Vector2.one * 6;
            }
        }

        /// <summary>
        /// Sets all four auto-grow and auto-shrink flags of both axes to the same value.
        /// </summary>
        public void SetAutoAxisScale(WMG_Axis_Graph graph, bool autoEnabled)
        {
            foreach (var ax in new[] { graph.xAxis, graph.yAxis })
            {
                ax.MinAutoShrink = autoEnabled;
                ax.MinAutoGrow = autoEnabled;

                ax.MaxAutoShrink = autoEnabled;
                ax.MaxAutoGrow = autoEnabled;
            }
        }

        /// <summary>
        /// Pins every axis graph to the given ranges and tick counts with auto-scaling off,
        /// refreshing each; MinValue and MaxValue are left unchanged, so a later SetAutoMinMaxTicks
        /// with setMinMax true resets the ranges from them.
        /// </summary>
        public void SetAxisMinMaxValue(Vector2 min, Vector2 max, Vector2Int numTicks)
        {
            foreach (var graph in _axisGraphs)
            {
                SetAutoAxisScale(graph, false);
                graph.yAxis.AxisMinValue = min.y;
                graph.yAxis.AxisMaxValue = max.y;
                graph.yAxis.AxisNumTicks = numTicks.y;

                graph.xAxis.AxisMinValue = min.x;
                graph.xAxis.AxisMaxValue = max.x;
                graph.xAxis.AxisNumTicks = numTicks.x;
                graph.Refresh();
            }
        }

        /// <summary>
        /// Moves the legend's left anchor as the renderer resizes: the fraction (width - height / 2
        /// - 16) / width, for example (400 - 100 - 16) / 400 = 0.71, goes through Inverse() and is
        /// floored at 0.45; a change under 0.001 is ignored so the layout is not touched
        /// needlessly.
        /// </summary>
        private void RefreshCustomPieLegendFit()
        {
            if (_customPieGraphLegend == null)
            {
                return;
            }

            var size = RectTr.rect.size;
            var inverted = size.y / 2f;
            var inversedValue = (size.x - inverted - 2 * 8) / size.x;
            var lowerBounded = 0.45f;
            var finalValue = Mathf.Max(lowerBounded, inversedValue.Inverse());
            if (Math.Abs(_customPieGraphLegend.anchorMin.x - finalValue) < 0.001f) return;
            _customPieGraphLegend.anchorMin = new Vector2(finalValue, 0);
            _customPieGraphLegend.ResetOffset();
        }

        /// <summary>
        /// Drops earlier snapshots and takes one per current axis graph, in list order.
        /// </summary>
        public void SaveGraphState()
        {
            _axisGraphStates.Clear();
            for (var i = 0; i < _axisGraphs.Count; i++)
            {
                _axisGraphStates.Add(new GraphRevertableState(_axisGraphs[i]));
            }
        }

        /// <summary>
        /// Restores each snapshot, then refits ticks with setMinMax true, so the ranges come from
        /// MinValue and MaxValue.
        /// </summary>
        public void ResetGraph()
        {
            foreach (var graphState in _axisGraphStates)
            {
                graphState.SetState();
            }

            FixMinMaxAxisTicksAllGraphs();
        }

        /// <summary>
        /// Throws on every call; this renderer keeps its state only through SaveGraphState and
        /// ResetGraph.
        /// </summary>
        public void LogState()
        {
            throw new NotImplementedException("Graph.cs does not use this part of the state-system");
        }

        /// <summary>
        /// Throws on every call, like LogState.
        /// </summary>
        public IRevertableState GetState()
        {
            throw new NotImplementedException("Graph.cs does not use this part of the state-system");
        }

        /// <summary>
        /// Toggles pieMode and refreshes at the end of this frame, then toggles back and refreshes
        /// at the next, so the graph is rebuilt twice and ends in its original mode; PieGraph must
        /// exist when the coroutine runs.
        /// </summary>
        public void RefreshRingGraphAtEndFrame()
        {
            StartCoroutine(RefreshRingGraphTimer());
        }

        private IEnumerator RefreshRingGraphTimer()
        {
            yield return new WaitForEndOfFrame();
            PieGraph.pieMode = !PieGraph.pieMode;
            PieGraph.Refresh();

            //Wait one more frame to ensure proper refresh
            yield return new WaitForEndOfFrame();
            PieGraph.pieMode = !PieGraph.pieMode;
            PieGraph.Refresh();
        }

        /// <summary>
        /// Raises OnDestroying, if anything is subscribed, as Unity destroys this component.
        /// </summary>
        private void OnDestroy()
        {
            OnDestroying?.Invoke();
        }
    }
}
