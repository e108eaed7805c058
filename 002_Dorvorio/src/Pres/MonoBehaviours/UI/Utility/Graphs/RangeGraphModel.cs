/*
 * Describes a graph made of consecutive ranges along a depth axis, each with a name, span, value
 * and colour. ToRangeModel turns an axis series into such ranges: each point's x starts a range,
 * the next point's x ends it, and the point's y becomes its value. AddBorders pairs a range model
 * with a horizontal axis model of vertical line series at range boundaries and wraps both in a
 * MixedGraphModel.
 */
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public class RangeGraphModel : IGraphModel
    {
        public GraphType GraphType => GraphType.Range;
        public string Name { get; set; }
        public Range[] Ranges;
        public bool HasData => Ranges.HasContent();
        public RangeColoring Coloring { get; set; }
        public RangeAlignment Alignment { get; set; }
        public bool ShowRangeLabels { get; set; }
        public Color? BorderColorBetween { get; set; }
        public bool HasValues { get; set; }

        /// <summary>
        /// An empty point array gives an empty Ranges array; only Ranges is set on the result, and
        /// the other properties keep their defaults.
        /// </summary>
        public static RangeGraphModel ToRangeModel(AxisGraphModel.SeriesModel axisModel)
        {
            var ranges = new Range[axisModel.Points.Length];

            for (int i = 0; i < ranges.Length; i++)
            {
                var point = axisModel.Points[i];
                if (i == ranges.Length - 1)
                {
                    // Try to make it be the same span as the second to last, so that it is visible
                    var span = i > 0 ? ranges[i - 1].DepthRange.Range() : 0;
                    // Points at x 0, 10 and 25 give ranges 0..10, 10..25 and 25..40; a lone point
                    // gets span 0.
                    ranges[i] = new Range(axisModel.Points[i].Name, new(point.Position.x, point.Position.x + span), point.Position.y, point.Color);
                }
                else
                {
                    ranges[i] = new Range(axisModel.Points[i].Name, new(point.Position.x, axisModel.Points[i + 1].Position.x), point.Position.y, point.Color);
                }
            }

            return new RangeGraphModel()
            {
                Ranges = ranges,
            };
        }

        /// <summary>
        /// Scratch list shared by every AddBorders call; it is cleared at the start of each call
        /// and copied with ToArray, so returned models do not share it.
        /// </summary>
        private static readonly List<AxisGraphModel.SeriesModel> _outlineModelCache = new();

        /// Intended to only have visual effects on Equal borders.
        public static MixedGraphModel AddBorders(RangeGraphModel rangeModel, Color outlineColor, bool outlineEveryRange = false)
        {
            _outlineModelCache.Clear();
            void AddValueToCache(float value)
            {
                // Each border is a line series from (value, 0) to (value, 1), a vertical mark at
                // that depth.
                _outlineModelCache.Add(new AxisGraphModel.SeriesModel(
                    string.Empty,
                    outlineColor,
                    new Vector2(value, 0),
                    new Vector2(value, 1)
                )
                {
                    PlotType = GraphPlotType.Line
                });
            }

            if (outlineEveryRange)
            {
                // Both ends of every range are marked, so adjacent ranges that share an end give
                // two lines at the same position.
                foreach (var range in rangeModel.Ranges)
                {
                    var dRange = range.DepthRange;
                    AddValueToCache(dRange.From);
                    AddValueToCache(dRange.To);
                }
            }
            else
            {
                // Only boundaries between consecutive ranges are checked, so the end of the last
                // range never gets a line here; for ranges ending at 10 and 25, at most the line
                // at 10 is added.
                for (int i = 0; i < rangeModel.Ranges.Length - 1; i++)
                {
                    var thisRange = rangeModel.Ranges[i].DepthRange;
                    var nextRange = rangeModel.Ranges[i + 1].DepthRange;
                    if (thisRange.Min <= nextRange.Max + 1)
                    {
                        AddValueToCache(thisRange.To);
                    }
                }
            }

            // Graphs holds the range model first and then the outline axis model; Name is left
            // unset.
            return new MixedGraphModel()
            {
                Graphs = new IGraphModel[]
                {
                    rangeModel,
                    new AxisGraphModel(
                        SerializableAxisGraphModel.AxisType.Horizontal,
                        _outlineModelCache.ToArray()),
                }
            };
        }

        public struct Range
        {
            public string Name;
            public FloatRange DepthRange;
            public float Value;
            public Color Color;

            /// <summary>
            /// The three-argument constructor passes 1 as Value.
            /// </summary>
            public Range(string name, FloatRange range, Color color)
                : this(name, range, 1, color) { }
            public Range(string name, FloatRange range, float value, Color color)
            {
                Name = name;
                DepthRange = range;
                Value = value;
                Color = color;
            }

            public override string ToString()
            {
                return $"{Name}: range: {DepthRange}, value: {Value}";
            }
        }
    }
}
