/*
 * Drives one chart tile in a graph panel. The tile shows either a bar chart or a scatter plot with
 * a fitted regression line, both built on E2Chart components. Init picks the active chart and
 * wires the buttons, popups and legend events. LoadDataIntoChart then copies the series and
 * uncertainty labels in, computes axis ranges, tick formats and colors, and redraws. Axis ranges
 * come from GetChartAxisRange and ComputeMinMaxAxisValues, which round to nice intervals through
 * AdjustInterval. Those same ranges position the uncertainty icons, the threshold lines and the
 * regression line, so Init must run before any loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoordinateSharp;
using Dorvorio.Core.Managers;
using Dorvorio.Core.Utils;
using Dorvorio.Pres.MonoBehaviours.UI.Components;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.ProspectPlotPanel.PlotSelectionInput;
using Dorvorio.Pres.Theme;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Generic.Plotting;
using Dorvorio.Shared.Models.NOD.Prospect;

using Dorvorio.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using static E2C.E2ChartOptions;

using static E2C.E2ChartData;

using E2C.ChartBuilder;
using ListSelectionInput = Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    /// <summary>
    /// Expects CurrentGraph for bar charts and a ChartCombiner whose charts[0] holds the scatter
    /// data and charts[1] the regression line. Both are assigned in the Inspector, and
    /// LoadDataIntoChart switches between them by chart type.
    /// </summary>
    public class ChartComponent : MonoBehaviour
    {
        #region FIELDS

        #region EXTERNAL REFERENCES

        /// <summary>
        /// Hidden while the tile is maximized and shown again by MinimizeGraph.
        /// </summary>
        public Button ButtonDelete;

        public Button ButtonMaximizeSize;

        public Button ButtonMinimizeSize;

        /// <summary>
        /// Pointer trigger for the options popup; its parent object is shown only while the pointer
        /// hovers the active chart.
        /// </summary>
        [SerializeField] private EventTrigger _buttonOptions;

        /// <summary>
        /// Shown only for bar charts, where it opens the sorting popup.
        /// </summary>
        [SerializeField] private EventTrigger _buttonSort;

        /// <summary>
        /// Activated when no series holds a value that is both non-zero and not NaN.
        /// </summary>
        public GameObject NoDataPanel;

        //References for both types of Graphs
        public E2C.E2Chart CurrentGraph;
        /// <summary>
        /// Must be assigned before Init, which subscribes to its resize event; it also resizes this
        /// tile on maximize and minimize.
        /// </summary>
        [HideInInspector] public GraphPanelContent GraphPanelContent;
        /// <summary>
        /// Threshold-line component of the active chart, fetched in Init; entries 0 and 1 hold the
        /// top and base reservoir lines.
        /// </summary>
        private E2C.ChartBuilder.E2ChartThresholdLines thresholdLines;
        /// <summary>
        /// Sibling index saved by MaximizeGraph so that MinimizeGraph can return the tile to its
        /// slot.
        /// </summary>
        private int _childIndex;

        //reference for correlation graph
        public E2C.E2ChartCombiner ChartCombiner;
        /// <summary>
        /// CurrentGraph for bar charts and ChartCombiner.charts[0] for line charts; every data,
        /// axis and label operation goes through this reference.
        /// </summary>
        private E2C.E2Chart _activeE2Chart;


        /// <summary>
        /// Sprite given to every uncertainty icon and to each combined range bar.
        /// </summary>
        [SerializeField] private Sprite _squareSprite;

        #endregion

        // Delegate to handle attribute changes
        private Action<int, string> _onAttributeChange;
        [HeaderAttribute("Popup")] private GraphsOptions _graphsOptionsPopup;
        private GraphsSortingsOptions _graphsSortingsOptionsPopup;

        #region POPUPS

        /// <summary>
        /// Fetched only when CanHaveMultipleAttributes is set; otherwise _graphsOptionsPopup is
        /// used.
        /// </summary>
        private ProspectPlotSelectionInputPopup _prospectPlotSelectionInputPopup;

        #endregion

       

        #region DATA

        /// <summary>
        /// Plotted attribute names, matched against AttributeName in _possibleAttributesGraph to
        /// find units. The value "Av Depth" also selects the axis for threshold lines.
        /// </summary>
        [HeaderAttribute("Data")] private string _xAxisTitle;
        private string _yAxisTitle;

        /// <summary>
        /// Private copy of the uncertainty labels. GetChartAxisRange, RefreshRegressionLine and
        /// AdjustUncertaintyLines all read it, and AdjustUncertaintyLines appends generated range
        /// bars to it.
        /// </summary>
        private List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo> _customLabelInfosList;

        /// <summary>
        /// Set by Init and again by each LoadDataIntoChart; UpdateChart and the axis-range code
        /// branch on it.
        /// </summary>
        public E2C.E2Chart.ChartType ChartType;
        /// <summary>
        /// Set true in Init for bar charts on a ProspectPlotPanel; it selects the multi-select
        /// popup and a unit-only Y title.
        /// </summary>
        public bool CanHaveMultipleAttributes;

        #endregion

        /// <summary>
        /// Attributes the user may plot; Init copies them, and they are looked up by name to get
        /// unit symbols.
        /// </summary>
        public List<IPlottableAttributeValue>
            _possibleAttributesGraph = new List<IPlottableAttributeValue>();

        /// <summary>
        /// Scratch lists reused by GetChartAxisRange and RefreshRegressionLine. Each method clears
        /// them first, so their content is meaningful only right after the call that filled them.
        /// </summary>
        private List<float> _dataX = new List<float>();
        private List<float> _dataY = new List<float>();

        /// <summary>
        /// Maps each series index to its legend visibility. It is rebuilt with every series visible
        /// on each load and updated by legend toggle events; RefreshRegressionLine indexes it
        /// directly, so it needs an entry for every series index.
        /// </summary>
        private Dictionary<int, bool> _legendStates = new Dictionary<int, bool>();
        /// <summary>
        /// Visibility of the regression line on charts[1]. It starts false on a ProspectPlotPanel
        /// and is passed inverted as hideRegressionLine on reloads.
        /// </summary>
        private bool _regressionLineLegendState = true;

        private BaseGraphPanel _graphPanel;


        /// <summary>
        /// Stored so the same delegate instance is handed to the options popup each time it opens.
        /// </summary>
        private Action<Dictionary<string, string>> _changeAxisAttributeAction;

        /// <summary>
        /// Current subscription on the selection popup, kept so it can be removed before a new one
        /// is added, on hide and on destroy.
        /// </summary>
        private Action<IEnumerable<PlottableProspectAttributeValue>> _selectionChangedHandler;
        /// <summary>
        /// Absolute tolerance used in the axis-range and interval comparisons, in data units.
        /// </summary>
        private const float ComparisonTolerance = 0.0001f;


        /// <summary>
        /// NaN means no value has been entered; RefreshThresholdLines skips NaN entries.
        /// </summary>
        private float topReservoirValue = float.NaN;
        private float baseReservoirValue = float.NaN;
        /// <summary>
        /// Icon color for the uncertainty labels; ChangeChartsTheme overwrites it with the theme's
        /// icon color.
        /// </summary>
        public Color CustomIconColor = Color.white;


        /// <summary>
        /// Read by SetAnchorsForGraphs to choose between the tile's own rect size and the grid cell
        /// size.
        /// </summary>
        private bool _isMaximized;
        /// <summary>
        /// Y attributes currently plotted; reused when sorting reloads the chart and to preselect
        /// entries in the multi-select popup.
        /// </summary>
        private List<string> _activeAttributes = new List<string>();

        #region SORTING

        /// <summary>
        /// Either "Name", which sorts the categories alphabetically, or a series name whose Y
        /// values set the order. It is passed back to the sorting popup so the popup opens on the
        /// last choice.
        /// </summary>
        private string _currentSortCriteria = "Name";
        private bool _currentSortAscending = true;

        #endregion

        #endregion
        
        #region METHODS

        // Initializes the chart component with necessary data and UI setup
        public void Init(BaseGraphPanel graphPanel, string yAxisTitle,
            List<IPlottableAttributeValue> possibleAttributesGraph, E2C.E2Chart.ChartType chartType)
        {
            _graphPanel = graphPanel;
            ChartType = chartType;

            // Picks the chart that all later calls act on; chart types other than bar and line
            // leave _activeE2Chart unassigned.
            if (ChartType == E2C.E2Chart.ChartType.BarChart)
            {
                _activeE2Chart = CurrentGraph;
            }
            else if (ChartType == E2C.E2Chart.ChartType.LineChart)
            {
                _activeE2Chart = ChartCombiner.charts[0];
            }
            
            // On a prospect plot, bar charts accept several Y attributes and scatter tooltips use
            // each point's dataName as header; TrimSeriesNames keeps dataName only in that case.
            // The regression line starts hidden.
            if (_graphPanel is ProspectPlotPanel.ProspectPlotPanel)
            {
                if (ChartType == E2C.E2Chart.ChartType.BarChart)
                {
                    CanHaveMultipleAttributes = true;
                }
                else if (ChartType == E2C.E2Chart.ChartType.LineChart)
                {
                    _activeE2Chart.chartOptions.tooltip.headerContent = "{dataName}";
                }

                _regressionLineLegendState = false;
            }

            
            _activeE2Chart.OnHoverEnter += () => _buttonOptions.transform.parent.gameObject.SetActive(true);
            _activeE2Chart.OnHoverExit += () => _buttonOptions.transform.parent.gameObject.SetActive(false);
            
            ButtonMaximizeSize.onClick.AddListener(MaximizeGraph);
            ButtonMinimizeSize.onClick.AddListener(MinimizeGraph);
            ButtonDelete.onClick.AddListener(() => _graphPanel.RemoveGraph(this));

            // Icon offsets are pixel values derived from the current chart size, so they are
            // recomputed whenever the graph grid resizes. OnDestroy removes this subscription.
            GraphPanelContent.OnGraphsResized += AdjustUncertaintyLines;

            _changeAxisAttributeAction = ChangeAxisAttribute;
            
            // Multiple-attribute charts use the prospect multi-select popup and the others use the
            // X/Y options popup. Both are popups from the main canvas and take this tile's options
            // button as trigger.
            if (CanHaveMultipleAttributes)
            {
                _prospectPlotSelectionInputPopup =
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer
                        .GetPopup<ProspectPlotSelectionInputPopup>();
                _prospectPlotSelectionInputPopup.Init();
                // OpenOptionsPopup returns a closure that reads the fields when it runs, so axis
                // changes made after Init are seen each time the popup opens.
                _prospectPlotSelectionInputPopup.AddTrigger(_buttonOptions, OpenOptionsPopup());
            }
            else
            {
                _graphsOptionsPopup =
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<GraphsOptions>();
                _graphsOptionsPopup.Init();
                _graphsOptionsPopup.AddTrigger(_buttonOptions, OpenOptionsPopup());
            }

            // Sorting is offered only for bar charts, whose categories can be reordered.
            if (chartType == E2C.E2Chart.ChartType.BarChart)
            {
                _buttonSort.transform.gameObject.SetActive(true);
                _graphsSortingsOptionsPopup =
                    AppManagers.UiManager.Instance.Canvases.MainCanvas.PopupsContainer.GetPopup<GraphsSortingsOptions>();
                _graphsSortingsOptionsPopup.Init();
                _graphsSortingsOptionsPopup.AddTrigger(_buttonSort, OpenSortingPopup());
            }
            else
            {
                _buttonSort.transform.gameObject.SetActive(false);
            }


            // Fetched from the active chart, so line charts use the threshold component on
            // charts[0].
            thresholdLines = _activeE2Chart.GetComponent<E2C.ChartBuilder.E2ChartThresholdLines>();

            //When clicked, toggles the plots of that series ON/OFF
            _activeE2Chart.GetComponent<E2C.E2ChartEvents>().onLegendToggled.AddListener((seriesIndex, dataIndex, legendOn) =>
            {
                // The order of these steps matters. The regression line and the icons depend on
                // which series are visible, the threshold ratios depend on the resulting axis
                // range, and ApplyLegendStates sets each series' show flag just before the redraw.
                _legendStates[seriesIndex] = legendOn;

                // The check is on the combiner rather than on ChartType, so this refit from
                // charts[0]'s series also runs when a bar chart's legend toggles.
                if (ChartCombiner.charts.Count > 0)
                {
                    RefreshRegressionLine(ChartCombiner.charts[0].chartData.series);
                }

                if (_customLabelInfosList != null)
                {
                    AdjustUncertaintyLines();
                }

                RefreshThresholdLines();

                ApplyLegendStates();
               

                UpdateChart();
            });

            

            if (ChartType == E2C.E2Chart.ChartType.LineChart)
            {
                // charts[1] holds only the regression line, so its legend toggle only records that
                // line's visibility; ApplyLegendStates applies it on the next refresh.
                ChartCombiner.charts[1].GetComponent<E2C.E2ChartEvents>().onLegendToggled
                    .AddListener((seriesIndex, dataIndex, legendOn) =>
                    {
                        _regressionLineLegendState = legendOn;
                    });
            }

            _yAxisTitle = yAxisTitle;

            // Copied, so later changes to the caller's list do not change the options offered
            // here.
            _possibleAttributesGraph = new List<IPlottableAttributeValue>(possibleAttributesGraph);

            // The theme is applied before the first redraw; it also sets CustomIconColor, which
            // the icons use.
            SetTheme(ApplicationSettings.Theme.UiStyle);
            UpdateChart();
        }


        // Loads provided data into the chart
        public void LoadDataIntoChart(E2C.E2Chart.ChartType chartType, List<string> categories, List<E2C.E2ChartData.Series> series, string title,
            string[] xAttributes,
            string[] yAttributes,
            List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo> listCustomLabelInfo = null, bool hideRegressionLine = false)
        {
            // Sets an internal field to the value of 'listCustomLableInfo'
            _customLabelInfosList = listCustomLabelInfo != null
                ? new List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo>(listCustomLabelInfo)
                : null;

            // ChartType is updated before the axis and range helpers run, since they branch on it.
            // The label copy above is made first because GetChartAxisRange reads those labels to
            // widen ranges.
            ChartType = chartType;
            _activeAttributes = new List<string>(yAttributes);

            // Clears labels left on the chart by a previous load; AdjustUncertaintyLines assigns
            // the new ones later.
            if (_activeE2Chart.gameObject.GetComponent<E2C.ChartBuilder.E2ChartCustomLabels>() != null)
            {
                _activeE2Chart.gameObject.GetComponent<E2C.ChartBuilder.E2ChartCustomLabels>().labelInfo = null;
            }
            
            // Only the first X and Y attribute names become titles, and a null entry falls back to
            // "X Axis" or "Y Axis". Both arrays need at least one element.
            _xAxisTitle = xAttributes[0] ?? "X Axis";
            _yAxisTitle = yAttributes[0] ?? "Y Axis";

            // Every series starts visible again, keyed 0 to series.Count-1, which
            // ApplyLegendStates and RefreshRegressionLine rely on.
            _legendStates.Clear();
            for (int i = 0; i < series.Count; i++)
            {
                _legendStates.Add(i, true);
            }

            // Does loaded data contain any actual data
            var isDataSensible =
                series.Any(s => s.dataY.Any(v => v != 0 && !float.IsNaN(v)));

            // Series that hold only 0 and NaN count as no data: the no-data panel is shown and,
            // further down, the legend is disabled.
            NoDataPanel.SetActive(!isDataSensible);

            // Check if attributes correspond to fraction attributes
            bool hasFractionalYValues = series.Any(s =>
                s.dataY.Any(v => v != 0 && !float.IsNaN(v) && v != Mathf.Floor(v)));

            var xAttribute = _possibleAttributesGraph.Find(x => x.AttributeName == _xAxisTitle);

            bool containsFractionYUnit = String.Equals(
                _possibleAttributesGraph.Find(x => x.AttributeName == _yAxisTitle)?.GetUnitSymbol(),
                ProspectUnitType.Fraction.ToString(), StringComparison.OrdinalIgnoreCase);

            bool containsFractionXUnit =
                String.Equals(xAttribute?.GetUnitSymbol(), ProspectUnitType.Fraction.ToString(),
                    StringComparison.OrdinalIgnoreCase);

            // A Y value such as 2.5, or an X or Y attribute whose unit symbol equals the Fraction
            // unit name ignoring case, switches tooltips to two decimals. Otherwise tooltip values
            // are shown as integers.
            if (hasFractionalYValues || containsFractionYUnit || containsFractionXUnit)
            {
                _activeE2Chart.chartOptions.tooltip.numericFormat = "0.00";
            }
            else
            {
                _activeE2Chart.chartOptions.tooltip.numericFormat = "0";
            }


            //if there's data
            if (isDataSensible && chartType == E2C.E2Chart.ChartType.BarChart)
            {
                // Bar charts replace NaN with 0 in place, inside the caller's own lists. Scatter
                // data keeps its NaN values, which are filtered out where ranges and regressions
                // are computed.
                foreach (var item in series)
                {
                    for (int i = 0; i < item.dataY.Count; i++)
                    {
                        if (float.IsNaN(item.dataY[i]))
                        {
                            item.dataY[i] = 0;
                        }
                    }
                }
            }


            // Only one of the two charts is active at a time. Series names are replaced by display
            // names through TrimSeriesNames before colors are assigned, because colors are looked
            // up by those names.
            switch (chartType)
            {
                case E2C.E2Chart.ChartType.BarChart:
                    CurrentGraph.gameObject.SetActive(true);
                    ChartCombiner.gameObject.SetActive(false);

                    _activeE2Chart.chartData.title = title;
                    // The bar chart's Y title falls back to the chart title when the first Y
                    // attribute is null; SetAxisUnits later overwrites it with one that includes
                    // units.
                    _activeE2Chart.chartData.yAxisTitle = yAttributes[0] ?? title;
                    _activeE2Chart.chartData.categoriesX = new List<string>(categories);
                    _activeE2Chart.chartData.series = TrimSeriesNames(series);

                    ConfigureSeriesColors(_activeE2Chart.chartData.series,
                        _activeE2Chart.chartOptions.plotOptions.seriesColors);
                    // Must follow the series assignment, because it measures the data now on the
                    // chart.
                    ConfigureYAxis(_activeE2Chart, _yAxisTitle);


                    break;

                case E2C.E2Chart.ChartType.LineChart:
                    CurrentGraph.gameObject.SetActive(false);
                    ChartCombiner.gameObject.SetActive(true);

                    _activeE2Chart.chartData.title = title;
                    _activeE2Chart.chartData.xAxisTitle = _xAxisTitle;
                    _activeE2Chart.chartData.yAxisTitle = _yAxisTitle;
                    _activeE2Chart.chartData.series = TrimSeriesNames(series);

                    ConfigureSeriesColors(_activeE2Chart.chartData.series,
                        _activeE2Chart.chartOptions.plotOptions.seriesColors);
                    // A null first X attribute matches no attribute here, so no fixed X range and
                    // no fraction format are applied to X.
                    ConfigureScatterPlotAxes(xAttributes[0], _yAxisTitle);


                    // The fit reads the untrimmed input list, whose data lists are shared with the
                    // trimmed copies on the chart.
                    RefreshRegressionLine(series, hideRegressionLine);

                    break;

                default:
                    // Unknown chart types stop here, before the legend, redraw and label steps.
                    Debug.LogWarning($"Unsupported chart type: {chartType}");
                    return;
            }

            // The legend is shown only when there is data to toggle.
            if (chartType == E2C.E2Chart.ChartType.BarChart)
            {
                CurrentGraph.chartOptions.legend.enable = isDataSensible;
            }
            else if (chartType == E2C.E2Chart.ChartType.LineChart)
            {
                ChartCombiner.charts[0].chartOptions.legend.enable =  isDataSensible ;
                ChartCombiner.charts[1].chartOptions.legend.enable = isDataSensible;
            }


            // Redrawing first creates the chart's child objects and sizes that
            // AdjustUncertaintyLines measures.
            UpdateChart();
            
            // Adjust custom label positions if applicable
            if (_customLabelInfosList != null)
            {
                AdjustUncertaintyLines();
            }
        }

        /// <summary>
        /// Recomputes the pixel offset of each uncertainty icon from the current axis range and
        /// chart size. It then adds a bar spanning each pair of icons on the same point and axis,
        /// pushes all labels to the chart's custom-label component, reapplies the visibility
        /// toggles and redraws.
        /// </summary>
        public void AdjustUncertaintyLines()
        {
            // With no labels there is nothing to place, so the method only redraws.
            if (_customLabelInfosList == null || _customLabelInfosList.Count == 0)
            {
                UpdateChart();
                return; // No custom labels to adjust
            }

            // otherwise the attempt to get size of cell will false and return wrong values
            if (_activeE2Chart.transform.childCount == 0)
            {
                UpdateChart();
            }

            // Reset axis configuration before calculations
            if (ChartType == E2C.E2Chart.ChartType.BarChart)
            {
                ConfigureYAxis(_activeE2Chart, _yAxisTitle);
            }
            else if (ChartType == E2C.E2Chart.ChartType.LineChart)
            {
                ConfigureScatterPlotAxes(_xAxisTitle, _yAxisTitle);
            }
            
            // Label indices refer to positions in this series list and in each series' dataX and
            // dataY.
            var list = _activeE2Chart.chartData.series;

            // Remove existing generated labels
            _customLabelInfosList.RemoveAll(label => label.labelContent == "GENERATED");

            // Local function to calculate offset
            float GetOffset(float targetValue, float barValue, float chartHeight, float minDataValue,
                float maxDataValue)
            {
                // Converts a data distance into pixels along an axis of the given length. For
                // example, target 12 against bar 10 on range 0..20 with height 200 gives ratios
                // 0.6 and 0.5 and an offset of 20. If either end of the range is negative, the
                // sign flips to -20.
                float range = maxDataValue - minDataValue;
                float targetValueRatio = (targetValue - minDataValue) / range;
                float barValueRatio = (barValue - minDataValue) / range;

                // Calculate relative offset in pixels
                float offset = (targetValueRatio - barValueRatio) * chartHeight;

                // Adjust direction based on whether values are below zero
                if (maxDataValue < 0 || minDataValue < 0)
                {
                    offset = -offset;
                }

                return offset;
            }

            // Uses the same range that ConfigureYAxis or ConfigureScatterPlotAxes applied, so the
            // offsets match the drawn axes.
            var chartAxisRange = GetChartAxisRange(_activeE2Chart);
            float minDataX = chartAxisRange.minX;
            float maxDataX = chartAxisRange.maxX;
            float minDataY = chartAxisRange.minY;
            float maxDataY = chartAxisRange.maxY;

            // Generate new labels based on existing custom label info
            foreach (var existingLabel in _customLabelInfosList)
            {
                // Validate indices
                if (existingLabel.seriesIndex < 0 || existingLabel.seriesIndex >= list.Count)
                {
                    // Labels with an invalid index are logged and left unchanged, but they still
                    // take part in the pairing below and are passed to the chart.
                    Debug.LogError($"Invalid series index for CustomLabel",
                        ("Series index :" + existingLabel.seriesIndex,
                            "CustomLabel seriesIndex = " + existingLabel.seriesIndex));
                    continue;
                }

                var series = list[existingLabel.seriesIndex];
                // The data index is checked against dataX for x icons and against dataY otherwise.
                if (existingLabel.dataIndex < 0 || (existingLabel.iconAxis == "x"
                        ? existingLabel.dataIndex >= series.dataX.Count
                        : existingLabel.dataIndex >= series.dataY.Count))
                {
                    Debug.LogError($"Invalid data index for CustomLabel",
                        ("Data index :" + existingLabel.dataIndex,
                            "CustomLabel dataIndex = " + existingLabel.dataIndex));
                    continue;
                }

                existingLabel.iconSprite = _squareSprite;

                // The size is read from the first child of the chart, or of the chart's parent for
                // line charts; see GetChartSize.
                var chartSize = GetChartSize();

                float chartHeight = chartSize.height;
                float chartWidth = chartSize.width;

                string iconAxis = existingLabel.iconAxis;

                // Parse label content as a numeric value (e.g., min or max)
                if (float.TryParse(existingLabel.labelContent, out float target))
                {
                    // Only numeric label contents get new offsets; other labels keep the offsets
                    // they came with. float.TryParse here uses the current culture.
                    float signMultiplier = 1f;


                    // When the Y range contains negatives, X offsets get this extra sign flip on
                    // top of the one inside GetOffset.
                    if (maxDataY < 0 || minDataY < 0)
                    {
                        signMultiplier = -1;
                    }


                    existingLabel.iconColor = CustomIconColor;

                    if (iconAxis.Equals("x"))
                    {
                        // An x icon moves only horizontally, measured from the point's X value
                        // against the chart width.
                        existingLabel.iconOffset = 0;

                        // If parsedValue is in the y-axis range, and it's an X error
                        existingLabel.iconOffsetX = signMultiplier * GetOffset(
                            target,
                            list[existingLabel.seriesIndex].dataX[existingLabel.dataIndex],
                            chartWidth,
                            minDataX,
                            maxDataX
                        );
                    }
                    else
                    {
                        // A y icon moves only vertically, measured from the point's Y value
                        // against the chart height.
                        existingLabel.iconOffsetX = 0;
                        existingLabel.iconOffset = GetOffset(
                            target,
                            list[existingLabel.seriesIndex].dataY[existingLabel.dataIndex],
                            chartHeight,
                            minDataY,
                            maxDataY
                        );
                    }
                }
            }

            // Adjust Confidence Interval Labels to Prevent Overlap
            List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo> additionalLabels =
                new List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo>();
            // Each pair of labels on the same series, data point and axis produces one extra bar.
            // The bar is centred between the two icons, as long as their separation and 0.75
            // thick. For example, offsets 20 and -10 give a bar at 5 with length 30, and three
            // labels on one point give three bars.
            for (int i = 0; i < _customLabelInfosList.Count; i++)
            {
                var labelA = _customLabelInfosList[i];
                for (int j = i + 1; j < _customLabelInfosList.Count; j++)
                {
                    var labelB = _customLabelInfosList[j];
                    if (labelA.seriesIndex == labelB.seriesIndex &&
                        labelA.dataIndex == labelB.dataIndex &&
                        labelA.iconAxis == labelB.iconAxis
                    )
                    {
                        // Calculate average offset
                        float avgOffset = (labelA.iconOffset + labelB.iconOffset) / 2f;
                        float avgOffsetX = (labelA.iconOffsetX + labelB.iconOffsetX) / 2f;

                        // Determine the size to cover the full range
                        float rangeYOffset = Mathf.Abs(labelA.iconOffset - labelB.iconOffset);
                        // The combined label is tagged "GENERATED" so that the RemoveAll at the
                        // top discards it on the next run instead of stacking copies. Its text
                        // color is fully transparent, so only the icon shows.
                        float rangeXOffset = Mathf.Abs(labelA.iconOffsetX - labelB.iconOffsetX);

                        // Create a combined label
                        var combinedLabel = new E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo()
                        {
                            seriesIndex = labelA.seriesIndex,
                            dataIndex = labelA.dataIndex,
                            labelContent = "GENERATED",
                            labelTextOption =
                                new E2C.E2ChartOptions.TextOptions(new Color(0f, 0f, 0f, 0f), null, 14),
                            iconOffset = avgOffset,
                            iconOffsetX = avgOffsetX,
                            iconAxis = labelA.iconAxis,
                            iconAnchoredPosition = 1f,
                            iconSize = labelA.iconAxis == "x" ? new Vector2(rangeXOffset, 0.75f) :
                                new Vector2(0.75f, rangeYOffset),
                            iconColor = (CustomIconColor),
                            iconSprite = _squareSprite
                        };

                        // Add the combined label
                        additionalLabels.Add(combinedLabel);
                    }
                }
            }

            // Combine original and additional labels
            _customLabelInfosList = _customLabelInfosList.Concat(additionalLabels).ToList();

            // Apply all labels to the chart
            _activeE2Chart.gameObject.GetComponent<E2C.ChartBuilder.E2ChartCustomLabels>().labelInfo =
                _customLabelInfosList.ToArray();

            // Display the labels and update the chart

            ShowUncertaintyLines(_graphPanel.RightPanel.ShowUncertaintyToggle.isOn);
            // Both toggles are reapplied because the loop above set the parsed icons, and every
            // generated bar, to CustomIconColor regardless of the toggles.
            ShowModeValue(_graphPanel.RightPanel.ShowModeToggle.isOn);

            UpdateChart();
        }


        /// <summary>
        /// Colors come from the panel's SeriesColorManager by series name, so the same name gets
        /// the same color in every chart of the panel. When there are more series than colors, the
        /// array is grown first.
        /// </summary>
        private void ConfigureSeriesColors(List<Series> series, Color[] seriesColors)
        {
            if (series.Count > seriesColors.Length)
            {
                // Array.Resize rebinds only the local reference, so the resized array is assigned
                // back to the chart options.
                Array.Resize(ref seriesColors, series.Count);
                _activeE2Chart.chartOptions.plotOptions.seriesColors = seriesColors;
            }

            //Ensure that the same series name uses he same color across plots
            for (int i = 0; i < series.Count; i++)
            {
                var seriesName = series[i].name;
                var color = _graphPanel.SeriesColorManager.GetColor(seriesName);
                seriesColors[i] = color;
            }
        }

        // Sets Y-axis configuration for the 'Bar Chart' type graph
        private void ConfigureYAxis(E2C.E2Chart chart, string titleY)
        {
            // startFromZero is switched off before the range is computed, because
            // ComputeMinMaxAxisValues reads it; depths are then ranged around the data. Nothing in
            // this class sets the flag back to true.
            if (titleY == "Av Depth")
            {
                chart.chartOptions.yAxis.startFromZero = false;
            }

            // The range covers the visible series plus the uncertainty labels whose toggle is on.
            var chartAxisRange = GetChartAxisRange(chart);
            float minDataY = chartAxisRange.minY;
            float maxDataY = chartAxisRange.maxY;

            var attribute = _possibleAttributesGraph.Find(x => x.AttributeName == titleY);
            bool attributeIsFraction =
                String.Equals(attribute?.GetUnitSymbol(), ProspectUnitType.Fraction.ToString(),
                    StringComparison.OrdinalIgnoreCase);



            // Fraction attributes are capped at 1 on top; GetChartAxisRange applies the same cap
            // when the Y title matches an attribute.
            if (attributeIsFraction &&
                maxDataY > 1)
            {
                maxDataY = 1;
            }


            chart.chartOptions.yAxis.min = minDataY;
            chart.chartOptions.yAxis.max = maxDataY;

            // The format is computed after min and max are set, so it reflects the current range.
            CalculateSingleAxisFormat(_activeE2Chart.chartOptions.yAxis, attributeIsFraction);
            // Only the Y unit is passed, because SetAxisUnits ignores X for bar charts.
            SetAxisUnits(null, attribute?.GetUnitSymbol());
        }

        // Sets Scatter-Plot axis configurations for the 'Line Chart' type graph
        private void ConfigureScatterPlotAxes(string titleX, string titleY)
        {
            // An unknown title yields a null attribute. That axis then gets no fixed range, its
            // title gets empty brackets, and it is not treated as a fraction.
            var xAttribute = _possibleAttributesGraph.Find(x => x.AttributeName == titleX);
            var yAttribute = _possibleAttributesGraph.Find(x => x.AttributeName == titleY);

            SetAxisRangeByUnitType(xAttribute, yAttribute);
            SetAxisUnits(xAttribute?.GetUnitSymbol(), yAttribute?.GetUnitSymbol());

            bool isXFraction =
                String.Equals(xAttribute?.GetUnitSymbol(), ProspectUnitType.Fraction.ToString(),
                    StringComparison.OrdinalIgnoreCase);
            bool isYFraction =
                String.Equals(yAttribute?.GetUnitSymbol(), ProspectUnitType.Fraction.ToString(),
                    StringComparison.OrdinalIgnoreCase);

            // Formats are computed after SetAxisRangeByUnitType, so they reflect the new min and
            // max.
            CalculateSingleAxisFormat(_activeE2Chart.chartOptions.xAxis, isXFraction);
            CalculateSingleAxisFormat(_activeE2Chart.chartOptions.yAxis, isYFraction);
            
        }

        // This calculates a chart's labelNumericFormat property used by E2Chart
        // to format each tick's numeric label based on the magnitude of the min, max and interval values
        private void CalculateSingleAxisFormat(Axis axis, bool isFraction)
        {
            // Walks the tick values min, min+step and so on up to max, and reports whether each
            // lies within 1e-5 of an integer. A step of zero or less counts as not all integers.
            bool AreAllValuesIntegers(double min, double max, double intervalValue)
            {
                if (intervalValue <= 0)
                {
                    return false;
                }

                double epsilon = 0.00001; // For floating-point tolerance
                double currentValue = min;

                while (currentValue <= max + epsilon)
                {
                    if (Math.Abs(currentValue - Math.Round(currentValue)) > epsilon)
                    {
                        return false; // This value is not an integer
                    }

                    currentValue += intervalValue;

                    // Safety break (optional, but good for debugging potentially long loops)
                    if (currentValue > max + intervalValue * 1000)
                    {
                        break;
                    }
                }

                return true;
            }


            if (isFraction)
            {
                axis.labelNumericFormat = "0.00";
                return;
            }

            // axisDivision is the number of divisions, not the tick step; a value of zero or less
            // forces an integer format.
            double interval = axis.axisDivision;

            if (interval <= 0)
            {
                axis.labelNumericFormat = "0";
                return;
            }


            double min = axis.min;
            double max = axis.max;
            // The decimals are chosen from the largest absolute bound divided by the division
            // count. For example, 0..12.001 with 5 divisions gives 2.4 and so "0.0", while 0..0.5
            // with 5 divisions gives 0.1 and so "0.00".
            double maxMag = Math.Max(Math.Abs(min), Math.Abs(max));
            double magnitudeValue = maxMag / interval;

            if (magnitudeValue < 0.001)
            {
                axis.labelNumericFormat = "0.00000";
            }
            else if (magnitudeValue < 0.01)
            {
                axis.labelNumericFormat = "0.0000";
            }
            else if (magnitudeValue < 0.1)
            {
                axis.labelNumericFormat = "0.000";
            }
            else if (magnitudeValue < 1.0)
            {
                axis.labelNumericFormat = "0.00";
            }
            else if (magnitudeValue < 10)
            {
                axis.labelNumericFormat = "0.0";
            }
            else
            {
                axis.labelNumericFormat = "0";
            }

            // Reset to 'integer' force if it is all integers
            // The ticks are one division apart, so that step is checked; it is rounded to three
            // decimals because the axis max carries a 0.001 pad.
            if (axis.labelNumericFormat.Contains(".") && AreAllValuesIntegers(min, max, Math.Round((max - min) / interval, 3)))
            {
                // For example, 0..10.001 with 5 divisions rounds the step to 2, and the ticks 0,
                // 2, ..., 10 are all integers, so "0.0" becomes "0". For 0..12.001 the step is
                // 2.4, so "0.0" stays.
                axis.labelNumericFormat = "0";
            }
        }

        // Resets anchor points and redraws charts
        // Calls the native E2Chart.UpdateChart method for the active chart
        public void UpdateChart()
        {
            // Anchors are reset before every redraw so the chart fills its tile at the current
            // size. Chart types other than bar and line get only the anchor reset.
            SetAnchorsForGraphs();
            switch (ChartType)
            {
                case E2C.E2Chart.ChartType.BarChart:
                    CurrentGraph.UpdateChart();
                    break;

                case E2C.E2Chart.ChartType.LineChart:
                    ChartCombiner.UpdateChart();
                    break;
            }
        }

        // Defines local method to set all charts' anchor points
        // Calls local function
        private void SetAnchorsForGraphs()
        {
            // Set anchor pivot and sizeDelta for bar charts
            void SetAnchorXYCenter(RectTransform rectTransform)
            {
                // When the tile is not maximized, the rect is first stretched over its parent. The
                // rect is then re-anchored to the parent's centre and sized either to the size
                // read here, when maximized, or to the grid's cell size, when not.
                if (!_isMaximized)
                {
                    rectTransform.anchorMin = new Vector2(0f, 0f);
                    rectTransform.anchorMax = new Vector2(1f, 1f);
                    rectTransform.pivot = new Vector2(0.5f, 0.5f);
                }

            
                var size = rectTransform.rect.size; // already accounts for any padding added

                rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                rectTransform.anchoredPosition = new Vector2(0f, 0f);

                if (_isMaximized)
                {
                    rectTransform.sizeDelta = size;
                }
                else
                {
                    rectTransform.sizeDelta = _graphPanel.GridLayoutGroup.cellSize;
                }
            }

            // Use local function to set anchor points and pivots
            SetAnchorXYCenter(CurrentGraph.gameObject.RectTr());
            // All four rects are reset whichever chart type is active.
            SetAnchorXYCenter(ChartCombiner.gameObject.RectTr());
            SetAnchorXYCenter(ChartCombiner.charts[0].RectTr());
            SetAnchorXYCenter(ChartCombiner.charts[1].RectTr());
        }

        
        // Sorts chart data (both series ang categories) based on the sort criteria
        // Accepts a string representing either an attribute name or "Name" as criteria
        // Sorts categories alphabetically for "Name", or by Y-axis values for a series
        public void SortChartData(string sortCriteria, bool ascending)
        {
            // Builds a list of original positions in the new order, rebuilds each series' Y values
            // and the category list from it, remaps the uncertainty label indices and reloads
            // everything through LoadDataIntoChart.
            var seriesList = _activeE2Chart.chartData.series;

            // Empty or missing series return before the sort choice is stored.
            if (seriesList == null || seriesList.Count == 0)
            {
                Debug.LogWarning("No series data to sort.");
                return;
            }
            
            _currentSortCriteria = sortCriteria;
            _currentSortAscending = ascending;

            List<int> sortedIndices = new List<int>();
            var originalCategories = _activeE2Chart.chartData.categoriesX;

            // "Name" matches ignoring case; any other criteria must equal a series name exactly.
            if (sortCriteria.Equals("Name", StringComparison.OrdinalIgnoreCase))
            {
                // Sort categories alphabetically
                var sortedCategories = ascending
                    ? originalCategories.OrderBy(c => c)
                    : originalCategories.OrderByDescending(c => c);

                // Retrieve sorted indices
                var originalCategoriesCopy = new List<string>(originalCategories);

                // Positions are found with IndexOf, so when category names repeat, every copy maps
                // to the first occurrence.
                sortedIndices = sortedCategories
                    .Select(c => originalCategoriesCopy.IndexOf(c)) // Map sortedCategories back to original indices
                    .ToList();
            }
            else
            {
                // Sort based on a series' Y-axis values
                var referenceSeries = seriesList.FirstOrDefault(s => s.name.Equals(sortCriteria));

                // An unknown series name logs a warning; the new criteria and direction have
                // already been stored at this point.
                if (referenceSeries == null)
                {
                    Debug.LogWarning($"Sort criteria '{sortCriteria}' not found.");
                    return;
                }

                // Sort indices based on Y-axis values
                sortedIndices = Enumerable.Range(0, referenceSeries.dataY.Count)
                    .OrderBy(i => ascending ? referenceSeries.dataY[i] : -referenceSeries.dataY[i])
                    .ToList();
            }

            // Reorder series data and assign it back
            var sortedSeries = new List<E2C.E2ChartData.Series>();

            // OrderBy is stable, so equal values keep their original order in both directions, and
            // descending order comes from negating the values. For example, Y values [5, 2, 9]
            // give indices [1, 0, 2] ascending and [2, 0, 1] descending.
            foreach (var currentSeries in seriesList)
            {
                // Rebuilt series carry only Y values and leave dataX empty. Indices beyond a
                // shorter series are skipped.
                var sortedSeriesData = new E2C.E2ChartData.Series()
                {
                    name = currentSeries.name,
                    show = currentSeries.show,
                    dataX = new List<float>(),
                    dataY = new List<float>(),
                    dataName = currentSeries.dataName,
                };

                foreach (var index in sortedIndices)
                {
                    if (index < currentSeries.dataY.Count)
                    {
                        sortedSeriesData.dataY.Add(currentSeries.dataY[index]);
                    }
                }

                sortedSeries.Add(sortedSeriesData);
            }
            
            // Similarly, reorder the dataIndex values of the custom labels
            var sortedLabels = new List<string>();
            foreach (var index in sortedIndices)
            {
                if (index < originalCategories.Count)
                {
                    sortedLabels.Add(originalCategories[index]);
                }
            }
            
            // For example, sortedIndices [2, 0, 1] maps old index 2 to 0, 0 to 1 and 1 to 2, so a
            // label on old point 2 moves to point 0. The labels are changed in place before
            // LoadDataIntoChart copies the list.
            if (_customLabelInfosList != null && _customLabelInfosList.Count > 0)
            {
                // Build mapping from old index → new index using sortedIndices
                var originalToSortedIndexMap = new Dictionary<int, int>();
                
                for (int newIndex = 0; newIndex < sortedIndices.Count; newIndex++)
                {
                    int originalIndex = sortedIndices[newIndex];
                    originalToSortedIndexMap[originalIndex] = newIndex;
                }

                // Update data indices in the labels
                foreach (var labelInfo in _customLabelInfosList)
                {
                    if (originalToSortedIndexMap.TryGetValue(labelInfo.dataIndex, out int newDataIndex))
                    {
                        labelInfo.dataIndex = newDataIndex;
                    }
                    else
                    {
                        Debug.LogError($"Error updating custom label dataIndex during sorting. The dataIndex '{labelInfo.dataIndex} ' was not found in the index mapping.");
                    }
                }
            }
            
            // Reloads with the current X title and the active Y attributes, keeping the regression
            // line hidden if its legend is off.
            LoadDataIntoChart(ChartType, sortedLabels, sortedSeries, _activeE2Chart.chartData.title,
                new[] { _xAxisTitle }, _activeAttributes.ToArray(), _customLabelInfosList, !_regressionLineLegendState);
        }
        
        
        /// <summary>
        /// Writes the stored flags to each series' show field only when the series count equals the
        /// number of stored states. For line charts, the regression line on charts[1] follows its
        /// own flag.
        /// </summary>
        private void ApplyLegendStates()
        {
            foreach (var legend in _legendStates)
            {
                int index = legend.Key;
                bool isVisible = legend.Value;

                if (_activeE2Chart.chartData.series.Count == _legendStates.Count)
                {
                    _activeE2Chart.chartData.series[index].show = isVisible;
                }
            }

            // Special case, when visibility changes for the Scatterplot, manage the regression line's separately
            if (ChartType == E2C.E2Chart.ChartType.LineChart)
            {
                ChartCombiner.charts[1].chartData.series[0].show = _regressionLineLegendState;
            }
        }

        /// <summary>
        /// Collects the finite values of visible series, Y only for bar charts and X/Y pairs for
        /// line charts, and widens them by the labels whose toggle is on. Each axis is then rounded
        /// through ComputeMinMaxAxisValues and fraction attributes are capped at 1. A chart without
        /// series returns 0..1 on both axes.
        /// </summary>
        private (float minX, float maxX, float minY, float maxY) GetChartAxisRange(E2C.E2Chart chart)
        {
            _dataX.Clear();
            _dataY.Clear();

            var list = chart.chartData.series;

            if (list == null || list.Count == 0)
            {
                return (0f, 1f, 0f, 1f);
            }

            // Branches on this component's ChartType rather than on the chart passed in, and the
            // rounding below uses the active chart's axis options.
            if (ChartType == E2C.E2Chart.ChartType.BarChart)
            {
                for (int i = 0; i < chart.chartData.series.Count; i++)
                {
                    if (_legendStates.ContainsKey(i) && _legendStates[i])
                    {
                        foreach (var y in list[i].dataY)
                        {
                            if (!float.IsNaN(y) && !float.IsInfinity(y))
                            {
                                _dataY.Add(y);
                            }
                        }
                    }
                }
            }
            else if (ChartType == E2C.E2Chart.ChartType.LineChart)
            {
                for (int seriesIndex = 0; seriesIndex < chart.chartData.series.Count; seriesIndex++)
                {
                    if (_legendStates.ContainsKey(seriesIndex) && _legendStates[seriesIndex])
                    {
                        for (int i = 0; i < list[seriesIndex].dataX.Count; i++)
                        {
                            if (!float.IsNaN(list[seriesIndex].dataX[i]) && !float.IsInfinity(list[seriesIndex].dataX[i]) &&
                                !float.IsNaN(list[seriesIndex].dataY[i]) && !float.IsInfinity(list[seriesIndex].dataY[i]))
                            {
                                _dataX.Add(list[seriesIndex].dataX[i]);
                                _dataY.Add(list[seriesIndex].dataY[i]);
                            }
                        }
                    }
                }
            }

            float dataMinY = float.NaN;
            float dataMaxY = float.NaN;
            if (_dataY != null && _dataY.Count > 0)
            {
                dataMinY = _dataY.Min();
                dataMaxY = _dataY.Max();
            }

            float dataMinX = float.NaN;
            float dataMaxX = float.NaN;
            if (_dataX != null && _dataX.Count > 0)
            {
                dataMinX = _dataX.Min();
                dataMaxX = _dataX.Max();
            }
            
            // Include uncertainty bounds (from custom labels)
            if (_customLabelInfosList != null && _customLabelInfosList.Count > 0)
            {
                foreach (var customLabel in _customLabelInfosList)
                {
                    // Mode labels count only while the mode toggle is on, and all other labels
                    // only while the uncertainty toggle is on; RefreshRegressionLine applies the
                    // same rule.
                    if (customLabel.iconDescription == "Mode" && !_graphPanel.RightPanel.ShowModeToggle.isOn)
                    {
                        continue;
                    }
                    else if (!_graphPanel.RightPanel.ShowUncertaintyToggle.isOn && customLabel.iconDescription != "Mode")
                    {
                        continue;
                    }

                    // Parse the label content as a float (e.g., min or max value of a range)
                    if (float.TryParse(customLabel.labelContent, out float labelValue))
                    {
                        if (customLabel.iconAxis.Equals("y"))
                        {
                            dataMinY = Mathf.Min(dataMinY, labelValue);
                            dataMaxY = Mathf.Max(dataMaxY, labelValue);
                        }
                        else if (customLabel.iconAxis.Equals("x"))
                        {
                            dataMinX = Mathf.Min(dataMinX, labelValue);
                            dataMaxX = Mathf.Max(dataMaxX, labelValue);
                        }
                    }
                }
            }
            

            // Calculate initial Y-axis range
            float chartMinY = float.NaN;
            float chartMaxY = float.NaN;

            float chartMinX = float.NaN;
            float chartMaxX = float.NaN;

            
            // X is rounded only when X values exist; otherwise the X bounds are returned as NaN.
            if (!float.IsNaN(dataMinX) && !float.IsNaN(dataMaxX))
            {
                (chartMinX, chartMaxX) = ComputeMinMaxAxisValues(dataMinX, dataMaxX, _activeE2Chart.chartOptions.xAxis);
            }

            (chartMinY, chartMaxY) = ComputeMinMaxAxisValues(dataMinY, dataMaxY, _activeE2Chart.chartOptions.yAxis);
            
            var attributeX = _possibleAttributesGraph.Find(x => x.AttributeName == _xAxisTitle);
            var attributeY = _possibleAttributesGraph.Find(x => x.AttributeName == _yAxisTitle);

            // The unit symbol is compared, ignoring case, with the name of the Fraction unit type,
            // and a rounded max above 1 is clipped to 1.
            if (attributeX != null)
            {
                if ((attributeX.GetUnitSymbol().Equals(ProspectUnitType.Fraction.ToString(),
                         StringComparison.OrdinalIgnoreCase) &&
                     chartMaxX > 1))
                {
                    chartMaxX = 1;
                }
            }

            if (attributeY != null)
            {
                if ((attributeY.GetUnitSymbol().Equals(ProspectUnitType.Fraction.ToString(),
                         StringComparison.OrdinalIgnoreCase) &&
                     chartMaxY > 1))
                {
                    chartMaxY = 1;
                }
            }

            return (chartMinX, chartMaxX, chartMinY, chartMaxY);
        }

        /// <summary>
        /// Expands a data range to axis bounds that fall on round ticks. The span is split into
        /// axisDivision intervals, clamped to 1..100, and each interval is snapped by
        /// AdjustInterval. Every result carries a 0.001 pad on max.
        /// </summary>
        private (float min, float max) ComputeMinMaxAxisValues(float minValue, float maxValue, Axis chartAxis)
        {
            float originalMinValue = minValue;
            float originalMaxValue = maxValue;

            // Handle cases where all values are the same
            if (Math.Abs(minValue - maxValue) < 0.00001f)
            {
                // Equal values: with startFromZero, 5 gives 0..5.5, -5 gives -5.5..0 and 0 gives
                // -1..1. Without it, the range widens by 10% of the value on each side, or by 1
                // for zero.
                if (chartAxis.startFromZero)
                {
                    if (minValue > 0)
                    {
                        return (0, minValue * 1.1f);
                    }
                    else if (maxValue < 0)
                    {
                        return (maxValue * 1.1f, 0);
                    }
                    else
                    {
                        return (-1, 1); // Arbitrary range for zero values
                    }
                }
                else
                {
                    // Adjust range slightly to create a sensible interval
                    float range = Mathf.Abs(minValue) * 0.1f;
                    if (range == 0) range = 1; // Prevent zero range
                    return (minValue - range, maxValue + range);
                }
            }

            // Adjust for startFromZero
            if (chartAxis.startFromZero)
            {
                if (minValue > 0)
                {
                    minValue = 0;
                }

                if (maxValue < 0)
                {
                    maxValue = 0;
                }
            }

            if (minValue >= maxValue)
            {
                maxValue = minValue + 1;
            }

            int noIntervals = Mathf.Clamp(chartAxis.axisDivision, 1, 100);

            // Cross-zero inflation
            if (minValue < 0 && maxValue > 0)
            {
                // Ranges crossing zero keep zero on a tick. The ratio gives where zero falls (0 at
                // min, 1 at max), and the intervals are split between the two sides. For example,
                // -2..8 with 5 divisions gives ratio 0.2 and 4 intervals above zero of 10/4 = 2.5
                // each, so the result is -2.5..10.
                float ratioYLimit = Mathf.InverseLerp(minValue, maxValue, 0);
                float interval;

                if (ratioYLimit <= 0.5f)
                {
                    // Adjust max
                    float totalRange = maxValue * 1.25f;
                    int numberOfAboveZeroIntervals = Mathf.FloorToInt(noIntervals * (1 - ratioYLimit));
                    interval = totalRange / numberOfAboveZeroIntervals;
                    interval = AdjustInterval(interval);
                    maxValue = interval * numberOfAboveZeroIntervals;
                    minValue = -interval * (noIntervals - numberOfAboveZeroIntervals);
                }
                else
                {
                    // Adjust min
                    float totalRange = -minValue;
                    // Zero nearer the top splits the negative side into floor(divisions * ratio)
                    // intervals, and the rest go above zero. For example, -8..2 with 5 divisions
                    // gives four intervals of 2 below zero and one above, so -8..2.
                    int numberOfBelowZeroIntervals = Mathf.FloorToInt(noIntervals * ratioYLimit);
                    interval = totalRange / numberOfBelowZeroIntervals;
                    interval = AdjustInterval(interval);
                    minValue = -interval * numberOfBelowZeroIntervals;
                    maxValue = interval * (noIntervals - numberOfBelowZeroIntervals);
                }


                if (minValue + interval <= minValue)
                {
                    minValue += interval;
                    maxValue += interval;
                }
            }
            else
            {
                // Positive or negative range adjustment
                float range = maxValue - minValue;
                // Ranges that do not cross zero. A span within ComparisonTolerance falls back to
                // 10% of the min's magnitude.
                if (range <= ComparisonTolerance)
                {
                    range = Mathf.Abs(minValue) * 0.1f;
                }

                float interval = range / noIntervals;
                interval = AdjustInterval(interval);

                // Non-negative ranges: min snaps down to a multiple of the interval using the
                // original data min, and max is min plus all intervals. For example, 3..17 with 5
                // divisions gives 14/5 = 2.8, which snaps to 3, so min is 3 and max 18.
                if (minValue >= -ComparisonTolerance)
                {
                    // Adjust minY and maxY for positive ranges
                    minValue = interval * Mathf.FloorToInt((originalMinValue / interval) + ComparisonTolerance);
                    maxValue = minValue + (interval * noIntervals);

                    // While the top falls short of the data max, the interval grows and both
                    // bounds are recomputed. It grows to the nice value of the remaining span per
                    // division or, if that is not larger, to at least the nice value of 1.1 times
                    // the old interval.
                    while (maxValue < originalMaxValue - ComparisonTolerance)
                    {
                        float newRange = (originalMaxValue - minValue) / noIntervals;
                        float previousInterval = interval;
                        interval = AdjustInterval(newRange);

                        if (interval <= previousInterval + ComparisonTolerance)
                        {
                            interval = Mathf.Max(AdjustInterval(previousInterval * 1.1f),
                                previousInterval + ComparisonTolerance);
                        }


                        minValue = interval * Mathf.FloorToInt((originalMinValue / interval) + ComparisonTolerance);
                        maxValue = minValue + (interval * noIntervals);
                    }
                }
                else
                {
                    // Adjust minY and maxY for negative ranges
                    float totalRange = interval * noIntervals;
                    // Negative ranges: max snaps to the next multiple of the interval above the
                    // data max but never above zero, and min lies all the intervals below it. For
                    // example, -17..-3 with 5 divisions starts at interval 3, giving -15..0, which
                    // misses -17; the loop widens the interval to 4 and returns -20..0.
                    maxValue = interval * Mathf.Floor((originalMaxValue / interval) + ComparisonTolerance);
                    maxValue += interval;

                    // Ensure we stay below zero
                    if (maxValue > ComparisonTolerance)
                    {
                        maxValue = 0;
                    }

                    minValue = maxValue - totalRange;

                    while (minValue > originalMinValue + ComparisonTolerance && maxValue <= ComparisonTolerance)
                    {
                        interval = AdjustInterval(interval * 1.1f);
                        totalRange = interval * noIntervals;
                        maxValue = interval * Mathf.Floor((originalMaxValue / interval) + ComparisonTolerance) +
                                   interval;

                        if (maxValue > ComparisonTolerance)
                        {
                            maxValue = 0;
                        }

                        minValue = maxValue - totalRange;
                    }

                    // A result that spans less than the data is rebuilt from a span 25% larger.
                    if (maxValue - minValue < range - ComparisonTolerance)
                    {
                        interval = AdjustInterval(range * 1.25f / noIntervals);
                        totalRange = interval * noIntervals;
                        maxValue = interval * Mathf.Floor((originalMaxValue / interval) + ComparisonTolerance) +
                                   interval;

                        if (maxValue > ComparisonTolerance)
                        {
                            maxValue = 0;
                        }

                        minValue = maxValue - totalRange;
                    }
                }
            }

            // Final adjustments to ensure minY < maxY
            if (minValue >= maxValue)
            {
                // Collapsed bounds are widened on both sides by 10% of the larger magnitude, or by
                // 1 when both bounds are zero.
                float fallbackRange =
                    Mathf.Max(Mathf.Abs(minValue), Mathf.Abs(maxValue)) * 0.1f;
                if (fallbackRange == 0)
                    fallbackRange = 1; // Avoid zero range

                minValue -= fallbackRange;
                maxValue += fallbackRange;
            }

            // CalculateSingleAxisFormat rounds its step to three decimals to absorb this pad.
            float epsilon = 0.001f;
            
            return (minValue, maxValue + epsilon);
        }

        /// <summary>
        /// Snaps an interval up to the next nice value within its power of ten, keeping the sign.
        /// For example, 0.037 has magnitude 0.01 and normalized value 3.7, which snaps to 4,
        /// returning 0.04; 2.8 snaps to 3. Intervals within ComparisonTolerance of zero return 0.
        /// </summary>
        private float AdjustInterval(float itv)
        {
            itv = MathHelper.SanitizeFloat(itv);


            if (Mathf.Abs(itv) < ComparisonTolerance)
            {
                return 0;
            }

            bool isNegative = itv < 0;
            double absItv = Math.Abs(itv);

            if (absItv < float.Epsilon)
            {
                return 0;
            }

            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(absItv)));
            double normalizedItv = absItv / magnitude;

            double[] niceValues =
            {
                0.1, 0.12, 0.15, 0.2, 0.25, 0.3, 0.4,
                0.5, 0.6, 0.7, 0.75, 0.8, 1, 1.2, 1.25, 1.5,
                1.6, 2, 2.5, 3, 4, 5, 6, 7, 8, 10
            };

            double adjustedNormalizedItv = niceValues.Last();
            foreach (var niceValue in niceValues)
            {
                if (niceValue >= normalizedItv - 1e-10)
                {
                    adjustedNormalizedItv = niceValue;
                    break;
                }
            }

            // A normalized value above 7.5 that snapped to 10 is rewritten as 1 at the next power
            // of ten, the same number; for example, 8.3 gives 10.
            if (Math.Abs(adjustedNormalizedItv - 10) < 0.00001 && normalizedItv > 7.4999999999)
            {
                magnitude *= 10;
                adjustedNormalizedItv = 1;
            }

            double result = adjustedNormalizedItv * magnitude;
            return (float)(isNegative ? -result : result);
        }

        /// <summary>
        /// Fits an ordinary least-squares line and returns it as a two-point series across the X
        /// range, clipped to the Y range. For example, (0,1), (1,3) and (2,5) give sums 3, 9, 13
        /// and 5, denominator 6, slope 2 and intercept 1. Fewer than two points, or all X values
        /// equal, return a hidden placeholder.
        /// </summary>
        private Series CalculateRegressionLine(List<float> dataX, List<float> dataY, float chartMinX, float chartMaxX,
            float chartMinY, float chartMaxY)
        {
            int n = dataX.Count;
            if (n < 2)
            {
                Debug.Log("Need at least two data points.");
                return new Series()
                {
                    name = "Regression Line",
                    dataX = new List<float>() { 0, 0 },
                    dataY = new List<float>() { 0, 0 },
                    show = false
                };
            }

            float sumX = dataX.Sum();
            float sumY = dataY.Sum();
            float sumXY = dataX.Zip(dataY, (x, y) => x * y).Sum();
            float sumX2 = dataX.Sum(x => x * x);

            float denominator = n * sumX2 - sumX * sumX;
            if (denominator == 0)
            {
                Debug.Log("Cannot calculate regression (division by zero).");
                return new Series()
                {
                    name = "Regression Line",
                    dataX = new List<float>() { 0, 0 },
                    dataY = new List<float>() { 0, 0 },
                    show = false
                };
            }

            float slope = (n * sumXY - sumX * sumY) / denominator;
            float intercept = (sumY - slope * sumX) / n;

            // Compute regression line values
            float lineStartY = slope * chartMinX + intercept;
            float lineEndY = slope * chartMaxX + intercept;

            // Adjust X range to stay within Y-axis limits
            if (lineStartY < chartMinY)
            {
                // An end that leaves the Y range is moved onto that bound and its X is solved from
                // the line. For example, slope 2 and intercept 1 with Y up to 10 and X up to 6
                // would end at 13, so the end becomes (4.5, 10).
                lineStartY = chartMinY;
                chartMinX = (chartMinY - intercept) / slope; // Adjust minX
            }
            else if (lineStartY > chartMaxY)
            {
                lineStartY = chartMaxY;
                chartMinX = (chartMaxY - intercept) / slope; // Adjust minX
            }

            if (lineEndY < chartMinY)
            {
                lineEndY = chartMinY;
                chartMaxX = (chartMinY - intercept) / slope; // Adjust maxX
            }
            else if (lineEndY > chartMaxY)
            {
                lineEndY = chartMaxY;
                chartMaxX = (chartMaxY - intercept) / slope; // Adjust maxX
            }

            // Create lists for line data
            List<float> lineDataX = new List<float> { chartMinX, chartMaxX };
            List<float> lineDataY = new List<float> { lineStartY, lineEndY };

            // Return the regression line series
            return new Series()
            {
                name = "Regression Line",
                dataX = lineDataX,
                dataY = lineDataY,
                show = true
            };
        }

        /// <summary>
        /// Gathers the valid points of every visible series, plus matching uncertainty values, and
        /// rebuilds charts[0]'s per-point axis-title categories. It then fixes charts[1]'s axes to
        /// charts[0]'s computed range and stores the fitted line as charts[1]'s first series.
        /// </summary>
        private void RefreshRegressionLine(List<Series> series, bool hideRegressionLine = false)
        {
            _dataX.Clear();
            _dataY.Clear();
            // categoriesX and categoriesY get one display name per valid visible point, in step
            // with the points added below.
            ChartCombiner.charts[0].chartData.categoriesX.Clear();
            ChartCombiner.charts[0].chartData.categoriesY.Clear();

            // _legendStates must hold every index below series.Count or the lookup below throws;
            // LoadDataIntoChart rebuilds it before calling here.
            for (int i = 0; i < series.Count; i++)
            {
                // Check if the series is toggled on
                if (_legendStates[i])
                {
                    for (int j = 0; j < series[i].dataX.Count; j++)
                    {
                        // Add valid data points to the regression line
                        if (!float.IsNaN(series[i].dataX[j]) && !float.IsInfinity(series[i].dataX[j]) &&
                            !float.IsNaN(series[i].dataY[j]) && !float.IsInfinity(series[i].dataY[j]))
                        {
                            _dataX.Add(series[i].dataX[j]);
                            _dataY.Add(series[i].dataY[j]);

                            // Uncertainty values for the same point are added as extra X or Y
                            // entries under the same toggle rules as GetChartAxisRange, so the two
                            // lists can differ in length.
                            if (_customLabelInfosList != null && _customLabelInfosList.Count > 0)
                            {
                                foreach (var customLabel in _customLabelInfosList)
                                {
                                    if (customLabel.iconDescription == "Mode" &&
                                        !_graphPanel.RightPanel.ShowModeToggle.isOn)
                                    {
                                        continue;
                                    }

                                    if (!_graphPanel.RightPanel.ShowUncertaintyToggle.isOn &&
                                        customLabel.iconDescription != "Mode")
                                    {
                                        continue;
                                    }

                                    if (customLabel.seriesIndex == i && customLabel.dataIndex == j
                                                                     && float.TryParse(customLabel.labelContent,
                                                                         out float labelValue))
                                    {
                                        if (customLabel.iconAxis.Equals("x"))
                                        {
                                            _dataX.Add(labelValue);
                                        }
                                        else if (customLabel.iconAxis.Equals("y"))
                                        {
                                            _dataY.Add(labelValue);
                                        }
                                    }
                                }
                            }

                            //    Updates the axis titles
                            ChartCombiner.charts[0].chartData.categoriesX.Add(
                                ProspectAttributeFormatter.GetDisplayName(_xAxisTitle));
                            ChartCombiner.charts[0].chartData.categoriesY.Add(
                                ProspectAttributeFormatter.GetDisplayName(_yAxisTitle));
                        }
                    }
                }
            }

            // If there's no valid data, return a default regression line
            if (_dataX.Count == 0 || _dataY.Count == 0)
            {
                // With no visible valid points, the regression slot gets a hidden placeholder and
                // the axes keep their previous settings.
                ChartCombiner.charts[1].chartData.series[0] = new Series
                {
                    name = "Regression Line",
                    dataX = new List<float> { 0, 0 },
                    dataY = new List<float> { 0, 0 },
                    show = false
                };
                return;
            }

            // GetChartAxisRange clears and refills _dataX and _dataY with the visible finite
            // points of charts[0], so the fit below uses those pairs rather than the lists built
            // above.
            var chartAxisRange = GetChartAxisRange(ChartCombiner.charts[0]);
            float minDataX = chartAxisRange.minX;
            float maxDataX = chartAxisRange.maxX;

            float minDataY = chartAxisRange.minY;
            float maxDataY = chartAxisRange.maxY;

            // Adjust Axis based on the updated data values
            AdjustAxisRegressionLineGraph(minDataX, maxDataX, minDataY, maxDataY);

            // The same bounds set charts[1]'s fixed axes and clip the line, so the overlay lines
            // up with the scatter plot.
            var regressionLineData = CalculateRegressionLine(_dataX, _dataY, minDataX, maxDataX, minDataY, maxDataY);
            // Hiding is applied after the fit, so the series still carries its computed end
            // points.
            if (hideRegressionLine)
            {
                regressionLineData.show = false;
            }
            
            if (regressionLineData != null)
            {
                ChartCombiner.charts[1].chartData.series[0] = regressionLineData;
            }
        }

        /// <summary>
        /// Shows or hides every label not described as "Mode", generated range bars included, by
        /// switching its icon between CustomIconColor and full transparency. The labels keep their
        /// positions.
        /// </summary>
        public void ShowUncertaintyLines(bool show)
        {
            var customLabels = _activeE2Chart.gameObject.GetComponent<E2C.ChartBuilder.E2ChartCustomLabels>()
                .labelInfo;

            // Returns without redrawing when the chart has no labels.
            if (customLabels == null || customLabels.Length == 0)
            {
                return; // No custom labels to adjust
            }

            // Show or hide labels
            foreach (var labelInfo in customLabels)
            {
                if (labelInfo.iconDescription == "Mode")
                {
                    continue;
                }
                else
                {
                    labelInfo.iconColor = show ? (CustomIconColor) : new Color(0, 0, 0, 0);
                }
            }

            UpdateChart();
        }

        /// <summary>
        /// Works like ShowUncertaintyLines but for labels described as "Mode". It checks the
        /// internal list for emptiness, then walks the chart component's array.
        /// </summary>
        public void ShowModeValue(bool show)
        {
            if (_customLabelInfosList == null || _customLabelInfosList.Count == 0)
            {
                return; // No custom labels to adjust
            }

            var customLabels = _activeE2Chart.gameObject.GetComponent<E2C.ChartBuilder.E2ChartCustomLabels>()
                .labelInfo;

            // Show or hide labels
            foreach (var labelInfo in customLabels)
            {
                if (labelInfo.iconDescription == "Mode")
                {
                    labelInfo.iconColor = show ? (CustomIconColor) : new Color(0, 0, 0, 0);
                }
            }

            UpdateChart();
        }


        /// <summary>
        /// Turns off auto range so that charts[1] uses exactly the bounds computed for charts[0].
        /// </summary>
        private void AdjustAxisRegressionLineGraph(float minX, float maxX, float minY, float maxY)
        {
            ChartCombiner.charts[1].chartOptions.xAxis.autoAxisRange = false;
            ChartCombiner.charts[1].chartOptions.xAxis.min = minX;
            ChartCombiner.charts[1].chartOptions.xAxis.max = maxX;

            ChartCombiner.charts[1].chartOptions.yAxis.autoAxisRange = false;
            ChartCombiner.charts[1].chartOptions.yAxis.min = minY;
            ChartCombiner.charts[1].chartOptions.yAxis.max = maxY;
        }

        /// <summary>
        /// Handles the top (lineIndex 0) or base (1) reservoir input, creating both lines on first
        /// use. Empty or "NaN" input hides the line and leaves the stored value as it was. Other
        /// text is parsed in the current culture, with a failed parse giving 0, stored for later
        /// refreshes and drawn in red with the value as label.
        /// </summary>
        public void SetReservoirInputFieldEndEdit(string text, int lineIndex)
        {
            if (thresholdLines.thresholdInfo == null || thresholdLines.thresholdInfo.Length == 0)
            {
                InitializeThresholdLines();
            }

            if (text.Equals(string.Empty) || text.Equals("NaN"))
            {
                // Just clear the line as a result
                ChangeThresholdLine(0, lineIndex, new Color(0, 0, 0, 0), "");
                return;
            }

            float.TryParse(text, out float endValue);

            if (lineIndex == 0) topReservoirValue = endValue;
            else baseReservoirValue = endValue;

            ChangeThresholdLine(endValue, lineIndex, Color.red, endValue.ToString());
        }

        /// <summary>
        /// The new array is assigned before the two ChangeThresholdLine calls index thresholdInfo.
        /// </summary>
        public void InitializeThresholdLines()
        {
            // Two entries, one per reservoir line, both starting hidden.
            var thresholdInfoList = new E2C.ChartBuilder.E2ChartThresholdLines.ThresholdLineInfo[2];
            for (int i = 0; i < thresholdInfoList.Length; i++)
            {
                thresholdInfoList[i] = new E2C.ChartBuilder.E2ChartThresholdLines.ThresholdLineInfo();
            }

            thresholdLines.thresholdInfo = thresholdInfoList;
            ChangeThresholdLine(0, 0, new Color(0, 0, 0, 0), "");
            ChangeThresholdLine(0, 1, new Color(0, 0, 0, 0), "");
        }

        /// <summary>
        /// Places a threshold line as a ratio along the depth axis. It is horizontal on the Y axis
        /// when the Y title is "Av Depth", vertical on the X axis when the X title is, and hidden
        /// otherwise. For example, depth 1500 on an axis from 1000 to 3000 gives ratio 0.25.
        /// </summary>
        private void ChangeThresholdLine(float value, int lineIndex, Color color, string labelText)
        {
            void DisableThresholdLine() //local void to avoid clutter code
            {
                thresholdLines.thresholdInfo[lineIndex].ratio = 0f;
                thresholdLines.thresholdInfo[lineIndex].lineColor = new Color(0, 0, 0, 0);
                thresholdLines.thresholdInfo[lineIndex].tickColor = new Color(0, 0, 0, 0);
                thresholdLines.thresholdInfo[lineIndex].labelText = "";
            }

            // Uses the same rounded range as the drawn axes, so the ratio matches the plotted
            // scale.
            var chartAxisRange = GetChartAxisRange(_activeE2Chart);
            float minDataX = chartAxisRange.minX;
            float maxDataX = chartAxisRange.maxX;

            float minDataY = chartAxisRange.minY;
            float maxDataY = chartAxisRange.maxY;

            var yAxisLength = maxDataY - minDataY;
            var xAxisLength = maxDataX - minDataX;
            
            // ThresholdLines script
            thresholdLines.thresholdInfo[lineIndex].lineColor = color;
            thresholdLines.thresholdInfo[lineIndex].tickColor = color;
            thresholdLines.thresholdInfo[lineIndex].labelText = labelText;

            if (_yAxisTitle == "Av Depth") 
            {
                thresholdLines.axis = AxisDirection.Y;
                thresholdLines.labelRotationMode = LabelRotation.Horizontal;
                thresholdLines.labelOffset.x = +6f;
                thresholdLines.thresholdInfo[lineIndex].ratio = (value - minDataY) / yAxisLength;
            }
            else if (_xAxisTitle == "Av Depth")
            {
                thresholdLines.axis = AxisDirection.X;
                thresholdLines.labelRotationMode = LabelRotation.Left90;
                thresholdLines.labelOffset.x = -6f;
                thresholdLines.thresholdInfo[lineIndex].ratio = (value - minDataX) / xAxisLength;
            }
            else
            {
                DisableThresholdLine();
            }

            //Disable if out of bounds
            if (thresholdLines.thresholdInfo[lineIndex].ratio < 0f ||
                thresholdLines.thresholdInfo[lineIndex].ratio > 1f)
            {
                DisableThresholdLine();
            }
            
            // Reassigns the array and redraws.
            SetThresholdLines(thresholdLines.thresholdInfo);
        }

        /// <summary>
        /// Recomputes both lines from the stored reservoir values after the axis range may have
        /// changed. NaN values are skipped, and nothing happens before the lines exist.
        /// </summary>
        private void RefreshThresholdLines()
        {
            if (thresholdLines.thresholdInfo == null || thresholdLines.thresholdInfo.Length == 0)
            {
                return;
            }
            
            for (int i = 0; i < thresholdLines.thresholdInfo.Length; i++)
            {
                float value = i == 0 ? topReservoirValue : baseReservoirValue;

                if (!float.IsNaN(value))
                {
                    ChangeThresholdLine(value, i, Color.red, value.ToString());
                }
            }
        }


        private void SetThresholdLines(
            E2C.ChartBuilder.E2ChartThresholdLines.ThresholdLineInfo[] thresholdLines)
        {
            this.thresholdLines.thresholdInfo = thresholdLines;
            UpdateChart();
        }

        /// <summary>
        /// Passes back the sibling index stored by MaximizeGraph and shows the delete button again.
        /// </summary>
        private void MinimizeGraph()
        {
           _isMaximized = false;
            ButtonDelete.gameObject.SetActive(true);

            GraphPanelContent.SetGraphSize(this, _isMaximized, _childIndex);
        }

        /// <summary>
        /// Stores the current sibling index and hides delete; the panel content receives index 0
        /// here.
        /// </summary>
        private void MaximizeGraph()
        {
            _isMaximized = true;
            ButtonDelete.gameObject.SetActive(false);
            _childIndex = transform.GetSiblingIndex();

            GraphPanelContent.SetGraphSize(this, _isMaximized, 0);
        }

        /// <summary>
        /// Builds the action run by the sort button's trigger. Each run lists the currently shown
        /// series names, restores the last criteria and direction, and sets a callback that sorts
        /// by the chosen pair.
        /// </summary>
        private Action OpenSortingPopup()
        {
            Action action = new Action(() =>
            {
                _graphsSortingsOptionsPopup.Show();
                var activeSeries = _activeE2Chart.chartData.series.Where(s => s.show)
                    .Select(s => s.name)
                    .ToList();
                
                _graphsSortingsOptionsPopup.InitOptions(activeSeries, _currentSortCriteria, _currentSortAscending);
                _graphsSortingsOptionsPopup.SetSortingCallback(sortCriteria =>
                {
                    SortChartData(sortCriteria.Item1, sortCriteria.Item2);
                });
            });

           
            return action;
        }
        
        // Defines what an 'OptionSelector' instance will do when it's open
        private Action OpenOptionsPopup()
        {
            // Multiple-attribute charts open the prospect multi-select popup; the rest open the
            // X/Y options popup.
            Action action = new Action(() =>
            {
                if (CanHaveMultipleAttributes)
                {
                    OpenProspectOptions();
                    return;
                }

                _graphsOptionsPopup.Show();
                // The popup receives the stored ChangeAxisAttribute delegate and whether this tile
                // is on a prospect plot.
                _graphsOptionsPopup.InitOptions(_possibleAttributesGraph, _xAxisTitle, _yAxisTitle, ChartType,
                    _changeAxisAttributeAction, _graphPanel is ProspectPlotPanel.ProspectPlotPanel);
            });

            return action;
        }

        /// <summary>
        /// Fills the multi-select popup with every prospect attribute and preselects those
        /// currently plotted, in order. It then subscribes a handler that turns the chosen
        /// attributes into y0, y1, ... keys for ChangeAxisAttribute.
        /// </summary>
        private void OpenProspectOptions()
        {
            PlottableProspectAttributeValue[] properties =
                _possibleAttributesGraph.OfType<PlottableProspectAttributeValue>().ToArray();
            _prospectPlotSelectionInputPopup.SelectionInput.SetSelectionType(Components.ListSelectionInput.SelectionType
                .Multiple);
            _prospectPlotSelectionInputPopup.PreferredAlignment = Alignment.Right;

            // Removes the current selection handler when the popup hides.
            _prospectPlotSelectionInputPopup.OnHide += () =>
            {
                if (_selectionChangedHandler != null)
                {
                    _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
                }
            };

            string[] currentAxesAttributes = _activeAttributes.ToArray();


            // Plotted attributes that are no longer among the options map to null and are dropped
            // before preselecting.
            PlottableProspectAttributeValue[] currentAxesProperties =
                currentAxesAttributes.Select(selectedValue => properties.FirstOrDefault(x => x.AttributeName == selectedValue))
                    .ToArray();


            List<PlottableProspectAttributeValue> currentAxesPropertiesList = currentAxesProperties
                .Where(selected => selected != null)
                .ToList();

            _prospectPlotSelectionInputPopup.SetLayout(properties);
            _prospectPlotSelectionInputPopup.SelectionInput.SetSelected(currentAxesPropertiesList);

            // Any earlier handler is removed first, so at most one subscription exists at a time.
            if (_selectionChangedHandler != null)
            {
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            }

            _selectionChangedHandler = (selection) =>
            {
                var axisAttributes = new Dictionary<string, string>();
                
                    var selectionList = selection.Select(x => x.AttributeName).ToList();
                    foreach (var key in selectionList)
                    {
                        // For example, selecting A then B gives y0 = A and y1 = B. An empty
                        // selection changes nothing.
                        axisAttributes.Add("y" + axisAttributes.Count, key);
                    }

                    if (axisAttributes.Count > 0)
                    {
                        ChangeAxisAttribute(axisAttributes);
                    }


                // The handler removes itself after the first change, so each opening applies at
                // most one selection change.
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            };

            _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged += _selectionChangedHandler;
        }

        /// <summary>
        /// Reloads the chart for new axis attributes. Keys containing "x" supply the X attribute
        /// and keys containing "y" the Y attributes, in order; at least one Y attribute is required
        /// because the first becomes the title.
        /// </summary>
        private void ChangeAxisAttribute(Dictionary<string, string> axisAttributes)
        {
            CurrentGraph.Clear();

            var xAttribute =
                axisAttributes.Where(kv => kv.Key.Contains("x")).Select(kv => kv.Value).FirstOrDefault();
            var yAttributes =
                axisAttributes.Where(kv => kv.Key.Contains("y")).Select(kv => kv.Value).ToArray();

            ZonesGraphData currentGraphData = null;

            // Bar charts ask the panel with an empty X attribute and remember the Y list as the
            // active attributes; scatter plots pass the chosen X.
            if (ChartType == E2C.E2Chart.ChartType.BarChart)
            {
                _activeAttributes = yAttributes.ToList();
                currentGraphData = _graphPanel.GetMapobjectGraphData((new[] { "" }, yAttributes, ChartType));
            }
            else
            {
                currentGraphData = _graphPanel.GetMapobjectGraphData((new[] { xAttribute }, yAttributes, ChartType));
            }

            if (currentGraphData == null)
            {
                // A null reply becomes empty data, so the no-data panel is shown.
                currentGraphData = new ZonesGraphData()
                {
                    Categories = new List<string>(),
                    Series = new List<Series>(),
                    ScatterSeries = new List<Series>(),
                    CustomLabels = new List<E2C.ChartBuilder.E2ChartCustomLabels.CustomLabelInfo>()
                };
            }

            LoadDataIntoChart(ChartType, currentGraphData.Categories,
                ChartType == E2C.E2Chart.ChartType.BarChart ? currentGraphData.Series : currentGraphData.ScatterSeries,
                yAttributes[0], new[] { xAttribute }, yAttributes, currentGraphData.CustomLabels, !_regressionLineLegendState);
            // The panel learns of the new attributes after loading. The toggles and threshold
            // lines are then reapplied, because the reload replaced the labels and the axis range.
            _graphPanel.ModifyGraph(this, (new[] { xAttribute }, yAttributes, ChartType));

            ShowUncertaintyLines(_graphPanel.RightPanel.ShowUncertaintyToggle.isOn);
            ShowModeValue(_graphPanel.RightPanel.ShowModeToggle.isOn);

            RefreshThresholdLines();
        }

        // Sets axis titles to include units
        private void SetAxisUnits(string xAxisString, string yAxisString)
        {
            // Multi-attribute bar charts show only the unit, since several attributes share the
            // axis. A null unit yields "[]".
            if (ChartType == E2C.E2Chart.ChartType.BarChart)
            {
                if (CanHaveMultipleAttributes)
                {
                    CurrentGraph.chartData.yAxisTitle = "[" + yAxisString + "]";
                    return;
                }
                CurrentGraph.chartData.yAxisTitle = $"{_yAxisTitle} [" + yAxisString + "]";
            }
            else
            {
                // Scatter titles use display names and are written to charts[0] only.
                ChartCombiner.charts[0].chartData.xAxisTitle =
                    $"{ProspectAttributeFormatter.GetDisplayName(_xAxisTitle)} [" + xAxisString + "]";
                ChartCombiner.charts[0].chartData.yAxisTitle =
                    $"{ProspectAttributeFormatter.GetDisplayName(_yAxisTitle)} [" + yAxisString + "]";
            }
        }

        // Sets a fixed range on each axis that has an attribute, using the computed chart axis range
        private void SetAxisRangeByUnitType(IPlottableAttributeValue xAttributeValue, IPlottableAttributeValue yAttributeValue)
        {
            var chartAxisRange = GetChartAxisRange(_activeE2Chart);
            float minDataX = chartAxisRange.minX;
            float maxDataX = chartAxisRange.maxX;

            float minDataY = chartAxisRange.minY;
            float maxDataY = chartAxisRange.maxY;


            void SetAxisOptions(E2C.E2ChartOptions chartOptions, string axis, bool autoRange, float min, float max)
            {
                if (axis.Equals("x"))
                {
                    chartOptions.xAxis.autoAxisRange = autoRange;
                    chartOptions.xAxis.min = min;
                    chartOptions.xAxis.max = max;
                }
                else if (axis.Equals("y"))
                {
                    chartOptions.yAxis.autoAxisRange = autoRange;
                    chartOptions.yAxis.min = min;
                    chartOptions.yAxis.max = max;
                }
            }

            void UpdateAxisCharts(string axis, bool autoRange, float min, float max)
            {
                SetAxisOptions(CurrentGraph.chartOptions, axis, autoRange, min, max);
                SetAxisOptions(ChartCombiner.charts[0].chartOptions, axis, autoRange, min, max);
            }

            // Each axis whose attribute was found gets auto range switched off and the computed
            // bounds, on both the bar chart and charts[0].
            if (yAttributeValue != null)
            {
                UpdateAxisCharts("y", false, minDataY, maxDataY);
            }

            if (xAttributeValue != null)
            {
                UpdateAxisCharts("x", false, minDataX, maxDataX);
            }
        }

        /// <summary>
        /// Reads the width and height of the first child of the bar chart, or of the scatter
        /// chart's parent; that child must already exist.
        /// </summary>
        private (float width, float height) GetChartSize()
        {
            var _subBarChartBackground = ChartType == E2C.E2Chart.ChartType.LineChart
                ? this._activeE2Chart.transform.parent.GetChild(0).RectTr()
                : this._activeE2Chart.transform.GetChild(0).RectTr();
            return (_subBarChartBackground.Width(),
                _subBarChartBackground.Height());
        }

        /// <summary>
        /// Styles the five buttons and then recolors the charts, which also redraws.
        /// </summary>
        public void SetTheme(IUiStyle style)
        {
            ComponentStyling.StyleButton(ButtonDelete, style, SelectableStyle.Standard);
            ComponentStyling.StyleButton(ButtonMaximizeSize, style, SelectableStyle.Standard);
            ComponentStyling.StyleButton(ButtonMinimizeSize, style, SelectableStyle.Standard);
            ComponentStyling.StyleButton(_buttonOptions.gameObject.GetComponent<Button>(), style,
                SelectableStyle.Standard);
            ComponentStyling.StyleButton(_buttonSort.gameObject.GetComponent<Button>(), style,
                SelectableStyle.Standard);

            ChangeChartsTheme(style);
        }
        
        /// <summary>
        /// Builds new series with display names that share the original dataX and dataY lists, so
        /// in-place changes to one show in the other. dataName is kept only for non-bar charts on a
        /// prospect panel, matching the tooltip header set in Init.
        /// </summary>
        private List<Series> TrimSeriesNames(List<Series> series)
        {
            var trimmed = new List<Series>();
            foreach (var s in series)
            {
                var trimmedS = new Series()
                {
                    name = ProspectAttributeFormatter.GetDisplayName(s.name),
                    dataX = s.dataX,
                    dataY = s.dataY,
                    show = s.show,
                    dataName = _graphPanel is ProspectPlotPanel.ProspectPlotPanel && ChartType != E2C.E2Chart.ChartType.BarChart ? s.dataName : null,
                };

                trimmed.Add(trimmedS);
            }

            return trimmed;
        }

        private void ChangeChartsTheme(IUiStyle style)
        {
            var themeColor = style.IconColor;

            #region Local Functions

            void ChangeColors(E2C.E2Chart chart)
            {
                // Grid lines use the theme's icon color at 35% opacity. All three charts are
                // recolored whether or not they are active.
                Color gridLinesColor = new Color(themeColor.r, themeColor.g, themeColor.b, 0.35f);

                chart.chartOptions.xAxis.gridLineColor = gridLinesColor;
                chart.chartOptions.xAxis.axisLineColor = themeColor;
                chart.chartOptions.xAxis.tickColor = themeColor;
                chart.chartOptions.xAxis.labelTextOption.color = themeColor;
                chart.chartOptions.xAxis.titleTextOption.color = themeColor;

                chart.chartOptions.yAxis.gridLineColor = gridLinesColor;
                chart.chartOptions.yAxis.axisLineColor = themeColor;
                chart.chartOptions.yAxis.tickColor = themeColor;
                chart.chartOptions.yAxis.labelTextOption.color = themeColor;
                chart.chartOptions.yAxis.titleTextOption.color = themeColor;
            }

            #endregion

            CustomIconColor = themeColor;

            ChangeColors(CurrentGraph);
            ChangeColors(ChartCombiner.charts[0]);
            ChangeColors(ChartCombiner.charts[1]);

            CurrentGraph.chartOptions.legend.textOption.color = themeColor;
            ChartCombiner.charts[0].chartOptions.legend.textOption.color = themeColor;
            ChartCombiner.charts[1].chartOptions.legend.textOption.color = themeColor;

            UpdateChart();
        }

        /// <summary>
        /// Removes the resize subscription and the selection handler, and clears the listeners on
        /// the options and sorting popups.
        /// </summary>
        private void OnDestroy()
        {
            // Clean up event subscriptions to avoid memory leaks
            if (GraphPanelContent != null)
            {
                GraphPanelContent.OnGraphsResized -= AdjustUncertaintyLines;
            }

            if (_prospectPlotSelectionInputPopup?.SelectionInput != null && _selectionChangedHandler != null)
            {
                _prospectPlotSelectionInputPopup.SelectionInput.OnSelectionChanged -= _selectionChangedHandler;
            }

            if (_graphsOptionsPopup != null)
            {
                _graphsOptionsPopup.ClearListeners();
            }

            if (_graphsSortingsOptionsPopup != null)
            {
                _graphsSortingsOptionsPopup.ClearListeners();
            }
        }

        #endregion
    }
}
