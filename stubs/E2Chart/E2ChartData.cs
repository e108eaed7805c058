// Stand-in for E2Chart (E2C, chart components for Unity UI), written from this project's calls.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace E2C
{
    /// <summary>What a chart shows: titles, categories and series.</summary>
    [Serializable]
    public class E2ChartData
    {
        /// <summary>One data series.</summary>
        [Serializable]
        public class Series
        {
            /// <summary>Series name (legend).</summary>
            public string name = "";

            /// <summary>Whether the series is shown.</summary>
            public bool show = true;

            /// <summary>X values (for x-y charts).</summary>
            public List<float> dataX;

            /// <summary>Y values.</summary>
            public List<float> dataY = new List<float>();

            /// <summary>Point names.</summary>
            public List<string> dataName;

            /// <summary>Whether each point is shown.</summary>
            public List<bool> dataShow;
        }

        /// <summary>Chart title.</summary>
        public string title = "";

        /// <summary>X axis title.</summary>
        public string xAxisTitle = "";

        /// <summary>Y axis title.</summary>
        public string yAxisTitle = "";

        /// <summary>X categories.</summary>
        public List<string> categoriesX = new List<string>();

        /// <summary>Y categories.</summary>
        public List<string> categoriesY = new List<string>();

        /// <summary>The series.</summary>
        public List<Series> series = new List<Series>();
    }

    /// <summary>How a chart looks: axes, legend, tooltip and series colours.</summary>
    [Serializable]
    public class E2ChartOptions
    {
        /// <summary>Which axis a threshold line is measured along.</summary>
        public enum AxisDirection
        {
            X,
            Y
        }

        /// <summary>How a threshold line's label is turned.</summary>
        public enum LabelRotation
        {
            Horizontal,
            Left90,
            Right90
        }

        /// <summary>Text style.</summary>
        [Serializable]
        public class TextOptions
        {
            /// <summary>Text colour.</summary>
            public Color color;

            /// <summary>Legacy font.</summary>
            public Font font;

            /// <summary>Font size.</summary>
            public int fontSize;

            /// <summary>TextMesh Pro font.</summary>
            public TMP_FontAsset fontTMP;

            /// <summary>Creates a text style.</summary>
            public TextOptions(Color color, Font font, int fontSize, TMP_FontAsset fontTMP = null)
            {
                this.color = color;
                this.font = font;
                this.fontSize = fontSize;
                this.fontTMP = fontTMP;
            }
        }

        /// <summary>An axis.</summary>
        [Serializable]
        public class Axis
        {
            /// <summary>Whether min and max follow the data.</summary>
            public bool autoAxisRange = true;

            /// <summary>Whether an automatic range starts at zero.</summary>
            public bool startFromZero = true;

            /// <summary>Range.</summary>
            public float min, max;

            /// <summary>Number of divisions.</summary>
            public int axisDivision = 5;

            /// <summary>Label number format.</summary>
            public string labelNumericFormat = "N0";

            /// <summary>Colours.</summary>
            public Color gridLineColor, axisLineColor, tickColor;

            /// <summary>Label and title text styles.</summary>
            public TextOptions labelTextOption = new TextOptions(Color.black, null, 14);

            /// <summary>Title text style.</summary>
            public TextOptions titleTextOption = new TextOptions(Color.black, null, 14);
        }

        /// <summary>Legend settings.</summary>
        [Serializable]
        public class Legend
        {
            /// <summary>Whether the legend is shown.</summary>
            public bool enable = true;

            /// <summary>Text style.</summary>
            public TextOptions textOption = new TextOptions(Color.black, null, 14);
        }

        /// <summary>Tooltip settings.</summary>
        [Serializable]
        public class Tooltip
        {
            /// <summary>Whether the tooltip is shown.</summary>
            public bool enable = true;

            /// <summary>Header pattern ("{dataName}" etc.).</summary>
            public string headerContent = "{category}";

            /// <summary>Number format.</summary>
            public string numericFormat = "N1";
        }

        /// <summary>Plot settings.</summary>
        [Serializable]
        public class PlotOptions
        {
            /// <summary>Colours of the series, in order.</summary>
            public Color[] seriesColors = { Color.blue, Color.red, Color.green, Color.yellow, Color.cyan, Color.magenta };
        }

        /// <summary>X axis.</summary>
        public Axis xAxis = new Axis();

        /// <summary>Y axis.</summary>
        public Axis yAxis = new Axis();

        /// <summary>Legend.</summary>
        public Legend legend = new Legend();

        /// <summary>Tooltip.</summary>
        public Tooltip tooltip = new Tooltip();

        /// <summary>Plot settings.</summary>
        public PlotOptions plotOptions = new PlotOptions();
    }

    /// <summary>Events raised by a chart.</summary>
    public class E2ChartEvents : MonoBehaviour
    {
        /// <summary>Raised with (series index, data index or -1, shown) when a legend entry is toggled.</summary>
        public UnityEvent<int, int, bool> onLegendToggled = new UnityEvent<int, int, bool>();
    }
}
