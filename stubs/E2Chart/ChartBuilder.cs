// Stand-in for E2Chart (E2C, chart components for Unity UI), written from this project's calls.
using System;
using UnityEngine;

namespace E2C.ChartBuilder
{
    /// <summary>Extra labels and icons put on data points.</summary>
    public class E2ChartCustomLabels : MonoBehaviour
    {
        /// <summary>A label or icon on a data point.</summary>
        [Serializable]
        public class CustomLabelInfo
        {
            /// <summary>Series and point the label belongs to.</summary>
            public int seriesIndex, dataIndex;

            /// <summary>Label text.</summary>
            public string labelContent;

            /// <summary>Label text style.</summary>
            public E2ChartOptions.TextOptions labelTextOption;

            /// <summary>Label placement.</summary>
            public float labelOffset, labelAnchoredPosition;

            /// <summary>Icon sprite.</summary>
            public Sprite iconSprite;

            /// <summary>Icon colour.</summary>
            public Color iconColor;

            /// <summary>Icon placement.</summary>
            public float iconOffset, iconOffsetX, iconAnchoredPosition;

            /// <summary>Axis the icon is placed along ("x" or "y").</summary>
            public string iconAxis;

            /// <summary>Icon size.</summary>
            public Vector2 iconSize;

            /// <summary>What the icon marks (e.g. "Mode").</summary>
            public string iconDescription;
        }

        /// <summary>The labels.</summary>
        public CustomLabelInfo[] labelInfo = new CustomLabelInfo[0];
    }

    /// <summary>Threshold lines across a chart at ratios along an axis.</summary>
    public class E2ChartThresholdLines : MonoBehaviour
    {
        /// <summary>One threshold line.</summary>
        [Serializable]
        public struct ThresholdLineInfo
        {
            /// <summary>Position along the axis, 0 to 1.</summary>
            public float ratio;

            /// <summary>Colours.</summary>
            public Color lineColor, tickColor;

            /// <summary>Label text.</summary>
            public string labelText;
        }

        /// <summary>The axis the ratios are measured along.</summary>
        public E2ChartOptions.AxisDirection axis = E2ChartOptions.AxisDirection.Y;

        /// <summary>Label rotation.</summary>
        public E2ChartOptions.LabelRotation labelRotationMode;

        /// <summary>Label offset.</summary>
        public Vector2 labelOffset;

        /// <summary>The lines.</summary>
        public ThresholdLineInfo[] thresholdInfo = new ThresholdLineInfo[0];
    }
}
