/*
 * Plain data holders passed between graph panels and chart building. ZonesGraphData collects the
 * categories, series, scatter series and custom labels for one chart, and GraphDataParameters and
 * its wellbore and prospect subclasses describe the attributes and values behind a graph.
 */
using System.Collections.Generic;
using E2C;
using E2C.ChartBuilder;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.GraphPanel
{
    public class ZonesGraphData
    {
        /// <summary>
        /// These lists start empty, so callers can add to them without null checks.
        /// </summary>
        public List<string> Categories { get; set; } = new();
        public List<E2ChartData.Series> Series { get; set; } = new();
        public List<E2ChartData.Series> ScatterSeries { get; set; } = new();
        public List<E2ChartCustomLabels.CustomLabelInfo> CustomLabels { get; set; } = new();
    }

    public class GraphDataParameters
    {
        public string XAttribute { get; set; }
        public string YAttribute { get; set; }
        /// <summary>
        /// Unlike ZonesGraphData, these lists stay null until assigned.
        /// </summary>
        public List<string> Categories { get; set; }
        public List<float> XValues { get; set; }
        public List<float> YValues { get; set; }
        public List<E2ChartData.Series> Series { get; set; }
        public List<E2ChartCustomLabels.CustomLabelInfo> CustomLabelInfos { get; set; }
    }

    public class WellboreDataParameters : GraphDataParameters
    {
        public string ZoneName { get; set; }
    }

    public class ProspectDataParameters : GraphDataParameters
    {
        public string VolumeName { get; set; }
        public string PropertyName { get; set; }
    }
}
