// Stand-in for Graph Maker (WMG_*, chart components for Unity UI), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>An axis of an axis graph: range, ticks, labels and title, and how the range follows the data.</summary>
[Serializable]
public class WMG_Axis
{
    /// <summary>How the axis labels are placed.</summary>
    public enum labelTypes
    {
        ticks,
        ticks_center,
        groups,
        manual
    }

    /// <summary>Lowest value on the axis.</summary>
    public float AxisMinValue;

    /// <summary>Highest value on the axis.</summary>
    public float AxisMaxValue = 20;

    /// <summary>Number of ticks.</summary>
    public int AxisNumTicks = 5;

    /// <summary>Labels skipped between shown ones.</summary>
    public int AxisLabelSkipInterval;

    /// <summary>Whether Refresh lowers the minimum to the data's lowest value.</summary>
    public bool MinAutoGrow;

    /// <summary>Whether Refresh raises the minimum to the data's lowest value.</summary>
    public bool MinAutoShrink;

    /// <summary>Whether Refresh raises the maximum to the data's highest value.</summary>
    public bool MaxAutoGrow;

    /// <summary>Whether Refresh lowers the maximum to the data's highest value.</summary>
    public bool MaxAutoShrink;

    /// <summary>Label placement.</summary>
    public labelTypes LabelType = labelTypes.ticks;

    /// <summary>Title text.</summary>
    public string AxisTitleString;

    /// <summary>Title offset.</summary>
    public Vector2 AxisTitleOffset;

    /// <summary>Label font.</summary>
    public Font AxisLabelFont;

    /// <summary>Label colour.</summary>
    public Color AxisLabelColor = Color.black;

    /// <summary>Label rotation in degrees.</summary>
    public float AxisLabelRotation;

    /// <summary>The title object.</summary>
    public GameObject AxisTitle;

    /// <summary>Visibility switches.</summary>
    public bool hideAxisLine, hideGrid, hideLabels, hideTick, hideTicks;

    /// <summary>Moves the range to the data range as the auto grow/shrink flags allow.</summary>
    internal void ApplyAutoRange(float dataMin, float dataMax)
    {
        if ((MinAutoGrow && dataMin < AxisMinValue) || (MinAutoShrink && dataMin > AxisMinValue)) AxisMinValue = dataMin;
        if ((MaxAutoGrow && dataMax > AxisMaxValue) || (MaxAutoShrink && dataMax < AxisMaxValue)) AxisMaxValue = dataMax;
    }
}

/// <summary>A legend entry (one per series).</summary>
public class WMG_Legend_Entry
{
    /// <summary>The series it names.</summary>
    public WMG_Series seriesRef;
}

/// <summary>The legend of a graph.</summary>
[Serializable]
public class WMG_Legend
{
    /// <summary>Entries, one per series.</summary>
    public List<WMG_Legend_Entry> legendEntries = new List<WMG_Legend_Entry>();

    /// <summary>Whether the legend is hidden.</summary>
    public bool hideLegend;

    /// <summary>Distance from the graph.</summary>
    public float offset;

    /// <summary>Entry font.</summary>
    public Font legendEntryFont;

    /// <summary>Whether entry widths follow their labels.</summary>
    public bool setWidthFromLabels;

    /// <summary>The background object.</summary>
    public GameObject background;

    /// <summary>Label colour.</summary>
    public Color labelColor = Color.black;

    /// <summary>Whether the background shows.</summary>
    public bool showBackground = true;

    /// <summary>Padding inside the background.</summary>
    public float backgroundPadding;

    /// <summary>Spacing between an entry's link and label.</summary>
    public float legendEntryLinkSpacing;

    /// <summary>Spacing between entries.</summary>
    public float legendEntrySpacing;

    /// <summary>Removes the entry at an index.</summary>
    public void deleteLegendEntry(int index)
    {
        if (index >= 0 && index < legendEntries.Count) legendEntries.RemoveAt(index);
    }
}

/// <summary>The graph's hover tooltip.</summary>
[Serializable]
public class WMG_Graph_Tooltip
{
    /// <summary>The tooltip object.</summary>
    public GameObject tooltipObject;

    /// <summary>The tooltip's label object.</summary>
    public GameObject tooltipLabel;

    /// <summary>Sets the object shown as tooltip and its label.</summary>
    public void SetTooltipObject(GameObject tooltip, GameObject label)
    {
        tooltipObject = tooltip;
        tooltipLabel = label;
    }
}

/// <summary>One data series: points and colours.</summary>
public class WMG_Series : MonoBehaviour
{
    /// <summary>Series name (shown in the legend).</summary>
    public string seriesName = "";

    /// <summary>The points.</summary>
    public WMG_List<Vector2> pointValues = new WMG_List<Vector2>();

    /// <summary>Whether each point has its own colour.</summary>
    public bool usePointColors;

    /// <summary>Per-point colours.</summary>
    public WMG_List<Color> pointColors = new WMG_List<Color>();

    /// <summary>Series colour.</summary>
    public Color pointColor = Color.white;
}

/// <summary>
/// A line or bar graph with x and y axes, series, groups and a legend. Refresh fits the axis
/// ranges to the data as the axes' auto grow/shrink flags allow; nothing is drawn.
/// </summary>
public class WMG_Axis_Graph : MonoBehaviour
{
    /// <summary>Graph kinds.</summary>
    public enum graphTypes
    {
        line,
        line_stacked,
        bar_side,
        bar_stacked,
        bar_stacked_percent,
        combo
    }

    /// <summary>The kind of graph.</summary>
    public graphTypes graphType = graphTypes.line;

    /// <summary>The x axis.</summary>
    public WMG_Axis xAxis = new WMG_Axis();

    /// <summary>The y axis.</summary>
    public WMG_Axis yAxis = new WMG_Axis();

    /// <summary>The series objects.</summary>
    public List<GameObject> lineSeries = new List<GameObject>();

    /// <summary>The legend.</summary>
    public WMG_Legend legend = new WMG_Legend();

    /// <summary>The tooltip.</summary>
    public WMG_Graph_Tooltip theTooltip = new WMG_Graph_Tooltip();

    /// <summary>Whether x positions are group indexes.</summary>
    public bool useGroups;

    /// <summary>Group names.</summary>
    public WMG_List<string> groups = new WMG_List<string>();

    /// <summary>Whether changes animate.</summary>
    public bool autoAnimationsEnabled = true;

    /// <summary>Whether padding follows the labels.</summary>
    public bool autoPaddingEnabled = true;

    /// <summary>Left and right padding.</summary>
    public Vector2 paddingLeftRight;

    /// <summary>Top and bottom padding.</summary>
    public Vector2 paddingTopBottom;

    /// <summary>Bar width and spacing auto update.</summary>
    public float autoUpdateBarWidthSpacing;

    /// <summary>Prepares the graph: creates the axis titles and the legend background when the graph has none.</summary>
    public void Init()
    {
        if (xAxis.AxisTitle == null) xAxis.AxisTitle = NewChild("XAxisTitle", typeof(UnityEngine.UI.Text));
        if (yAxis.AxisTitle == null) yAxis.AxisTitle = NewChild("YAxisTitle", typeof(UnityEngine.UI.Text));
        if (legend.background == null) legend.background = NewChild("LegendBackground", typeof(UnityEngine.UI.Image));
    }

    private GameObject NewChild(string name, Type component)
    {
        var go = new GameObject(name, typeof(RectTransform), component);
        go.transform.SetParent(transform, false);
        return go;
    }

    /// <summary>Adds a series (with its legend entry) and returns it.</summary>
    public WMG_Series addSeries()
    {
        var go = new GameObject("Series" + lineSeries.Count);
        go.transform.SetParent(transform, false);
        var series = go.AddComponent<WMG_Series>();
        lineSeries.Add(go);
        legend.legendEntries.Add(new WMG_Legend_Entry { seriesRef = series });
        return series;
    }

    /// <summary>Removes the last series and its legend entry.</summary>
    public void deleteSeries()
    {
        if (lineSeries.Count == 0) return;
        var go = lineSeries[lineSeries.Count - 1];
        lineSeries.RemoveAt(lineSeries.Count - 1);
        var series = go != null ? go.GetComponent<WMG_Series>() : null;
        legend.legendEntries.RemoveAll(e => e.seriesRef == series);
        if (go != null) Destroy(go);
    }

    /// <summary>Fits the axis ranges to the series data as the auto flags allow.</summary>
    public void Refresh()
    {
        var series = lineSeries.Where(s => s != null).Select(s => s.GetComponent<WMG_Series>()).Where(s => s != null).ToList();
        var points = series.SelectMany(s => s.pointValues.list).ToList();
        if (points.Count == 0) return;
        xAxis.ApplyAutoRange(points.Min(p => p.x), points.Max(p => p.x));
        bool stacked = graphType == graphTypes.bar_stacked || graphType == graphTypes.line_stacked;
        float maxY = stacked
            ? points.GroupBy(p => p.x).Max(g => g.Sum(p => p.y))
            : points.Max(p => p.y);
        float minY = graphType == graphTypes.bar_stacked_percent ? 0 : points.Min(p => p.y);
        if (graphType == graphTypes.bar_stacked_percent) maxY = 100;
        yAxis.ApplyAutoRange(minY, maxY);
    }
}

/// <summary>A ring (donut/pie) graph: values with labels and band colours. Nothing is drawn.</summary>
public class WMG_Ring_Graph : MonoBehaviour
{
    /// <summary>The values.</summary>
    public WMG_List<float> values = new WMG_List<float>();

    /// <summary>The labels.</summary>
    public WMG_List<string> labels = new WMG_List<string>();

    /// <summary>The band colours.</summary>
    public WMG_List<Color> bandColors = new WMG_List<Color>();

    /// <summary>Display settings.</summary>
    public bool hideZeroLabelLine, bandMode = true, pieMode, showDataLabels = true;

    /// <summary>Geometry settings.</summary>
    public float innerRadiusPercentage, bandPadding, ringWidth, pieModeDegreeOffset, degrees, minValue, maxValue = 100;

    /// <summary>Ring line colour.</summary>
    public Color ringColor = Color.white;

    /// <summary>Parent of the ring labels.</summary>
    public GameObject ringLabelsParent;

    /// <summary>Prepares the graph: creates the labels' parent when the graph has none.</summary>
    public void Init()
    {
        if (ringLabelsParent == null)
        {
            ringLabelsParent = new GameObject("RingLabels", typeof(RectTransform));
            ringLabelsParent.transform.SetParent(transform, false);
        }
    }

    /// <summary>Applies the values; nothing is drawn.</summary>
    public void Refresh()
    {
    }
}
