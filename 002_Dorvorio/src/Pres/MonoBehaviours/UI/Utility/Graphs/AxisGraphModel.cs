using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.InfoPanels;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    /// <summary>
    /// An axis graph ready to draw: series of points with Unity colours, how they are laid out
    /// (Type, Align, Coloring, Labeling, inherited with their enums from the serializable model),
    /// and the padding, axis labels and legend setting.
    /// </summary>
    public class AxisGraphModel : SerializableAxisGraphModel, IGraphModel
    {
        /// <summary>Always GraphType.Axis.</summary>
        public GraphType GraphType => GraphType.Axis;

        /// <summary>The graph's name (the tab or stack name).</summary>
        public new string Name { get; set; }

        /// <summary>The series to draw.</summary>
        public new SeriesModel[] Graphs { get; set; }

        /// <summary>Padding, axis labels and legend.</summary>
        public new GraphSettings Settings { get; set; }

        /// <summary>True when some series has a point.</summary>
        public bool HasData => Graphs.HasContent() && Graphs.Any(g => g != null && g.Points.HasContent());

        /// <summary>An empty line graph, to fill with an object initializer.</summary>
        public AxisGraphModel() : this(AxisType.Line, new SeriesModel[0])
        {
        }

        /// <summary>A graph of the given type; null settings give GraphSettings.None.</summary>
        public AxisGraphModel(AxisType type, SeriesModel[] graphs, GraphSettings settings = null)
            : base(null, type, new SeriesModelJson[0])
        {
            Graphs = graphs ?? new SeriesModel[0];
            Settings = settings ?? GraphSettings.None;
        }

        /// <summary>
        /// The same graph (type, layout options, settings, name) with other series.
        /// </summary>
        public AxisGraphModel MakeCopyWithNewSeries(SeriesModel[] series)
        {
            return new AxisGraphModel(Type, series, Settings)
            {
                Name = Name,
                Align = Align,
                Coloring = Coloring,
                Labeling = Labeling
            };
        }

        /// <summary>
        /// One series: its name, colour, points and how it is drawn.
        /// </summary>
        public class SeriesModel
        {
            public string Name { get; set; }
            public Color Color { get; set; }
            public Point[] Points { get; set; }

            /// <summary>Drawn as bars, a line or points.</summary>
            public GraphPlotType PlotType { get; set; }

            /// <summary>Which way values are drawn (Standard: as they are).</summary>
            public PlotDirection OverridePlotDirection { get; set; }

            /// <summary>Marker used when PlotType is Point.</summary>
            public PointPlotSymbol PointPlotSymbol { get; set; }

            public SeriesModel()
            {
                Name = string.Empty;
                Points = new Point[0];
            }

            public SeriesModel(string name, Color color, params Point[] points)
            {
                Name = name;
                Color = color;
                Points = points ?? new Point[0];
            }

            /// <summary>A series of valid points at the given positions.</summary>
            public SeriesModel(string name, Color color, params Vector2[] positions)
                : this(name, color, positions?.Select(p => new Point(p)).ToArray())
            {
            }

            /// <summary>From the serialized form; point colours fall back to the series colour.</summary>
            public SeriesModel(SeriesModelJson json)
            {
                Name = json.Name;
                Color = json.Color.ToUnityColor();
                var seriesColor = Color;
                Points = json.PointsJson?.Select(p => new Point(
                    new Vector2((float)p.Position.X, (float)p.Position.Y),
                    p.Name,
                    p.Color.Equals(default(Shared.Models.Internal.Colors.RGB)) ? seriesColor : p.Color.ToUnityColor())).ToArray() ?? new Point[0];
            }

            /// <summary>The same series (name, colour, drawing options) with other points.</summary>
            public SeriesModel MakeCopyWithNewPoints(Point[] points)
            {
                return new SeriesModel(Name, Color, points)
                {
                    PlotType = PlotType,
                    OverridePlotDirection = OverridePlotDirection,
                    PointPlotSymbol = PointPlotSymbol
                };
            }
        }

        /// <summary>
        /// One point: position (x along the axis, y the value), an optional name and colour, and
        /// whether it holds a value (invalid points keep indices aligned but are not drawn).
        /// </summary>
        public class Point
        {
            public Vector2 Position;
            public string Name { get; set; }
            public Color Color { get; set; }
            public bool IsValid { get; set; } = true;

            public Point(Vector2 position) : this(position, string.Empty, Color.white)
            {
            }

            /// <summary>
            /// A white, unnamed point at (x, y).
            /// </summary>
            public Point(float x, float y) : this(new Vector2(x, y))
            {
            }

            public Point(Vector2 position, string name, Color color)
            {
                Position = position;
                Name = name;
                Color = color;
            }
        }

        /// <summary>
        /// Padding around the plot, the two axis labels and whether the legend is shown.
        /// </summary>
        public class GraphSettings
        {
            public RectBounds Padding { get; set; }
            public Axis AxisX { get; set; }
            public Axis AxisY { get; set; }
            public bool ShowLegend { get; set; }

            /// <summary>No padding, empty axis labels, legend shown.</summary>
            public static GraphSettings None => new GraphSettings
            {
                AxisX = new Axis(),
                AxisY = new Axis(),
                ShowLegend = true
            };

            public GraphSettings()
            {
            }

            /// <summary>From the serialized form.</summary>
            public GraphSettings(GraphSettingsJson json)
            {
                Padding = new RectBounds(json.Padding);
                AxisX = new Axis(json.AxisX);
                AxisY = new Axis(json.AxisY);
                ShowLegend = json.ShowLegend;
            }

            /// <summary>An axis label and its offset.</summary>
            public class Axis
            {
                public string Label { get; set; } = string.Empty;
                public Vector2 LabelOffset { get; set; }

                public Axis()
                {
                }

                public Axis(GraphSettingsJson.AxisJson json)
                {
                    Label = json.Label ?? string.Empty;
                    LabelOffset = new Vector2((float)json.LabelOffset.X, (float)json.LabelOffset.Y);
                }
            }
        }
    }
}
