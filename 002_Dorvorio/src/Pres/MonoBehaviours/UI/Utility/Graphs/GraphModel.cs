/*
 * Holds the data for one graph: its type, parent RectTransform, series names, labels and colours,
 * with the values kept as raw floats and as Vector2 points. The four constructors cover one or
 * several series, given either as floats (one-dimensional) or as points (two-dimensional), and set
 * Dimension and Population to match. Float input is also turned into points with 1-based x
 * positions, while point input leaves FloatValues null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public class GraphModel
    {
        public enum GraphType
        {
            Line,
            Bar,
            Pie,
            Rings
        }

        public enum GraphDimension
        {
            One,
            Two
        }

        public enum GraphPopulation
        {
            Single,
            Multiple
        }

        public GraphType Type { get; }
        public GraphDimension Dimension { get; }
        public GraphPopulation Population { get; }
        public RectTransform Parent { get; }
        public List<string> SeriesNames { get; }
        public List<string> Labels { get; }
        public List<List<float>> FloatValues { get; }
        public List<List<Vector2>> Vector2Values { get; }
        public List<Color> Colors { get; }

        /// <summary>
        /// Both flags default to true; nothing in this class reads them.
        /// </summary>
        public bool ConvertToPercentage = true;
        public bool AddPercentageValueToLabel = true;

        public GraphModel(GraphType graphType, string seriesName, RectTransform parent, List<float> values,
            List<string> labels = null, List<Color> colors = null)
        {
            Type = graphType;
            Dimension = GraphDimension.One;
            Population = GraphPopulation.Single;
            Parent = parent;
            SeriesNames = new List<string> { seriesName };
            Labels = labels;
            // The caller's list is stored directly, so later edits to it show through FloatValues.
            FloatValues = new List<List<float>> { values };
            Vector2Values = new List<List<Vector2>>();
            Vector2Values.Add(new List<Vector2>());

            for (int i = 0; i < values.Count; i++)
            {
                // x is the 1-based index, so values [5, 7] become (1, 5) and (2, 7).
                Vector2Values[0].Add(new Vector2(i + 1, values[i]));
            }

            if (colors == null)
            {
                // Without colours an empty list is stored; the argument only sets capacity, so
                // Colors.Count is 0.
                colors = new List<Color>(values.Count);
            }

            Colors = colors;
        }

        public GraphModel(GraphType graphType, string seriesName, RectTransform parent, List<Vector2> values,
            List<string> labels = null, List<Color> colors = null)
        {
            Type = graphType;
            Dimension = GraphDimension.Two;
            Population = GraphPopulation.Single;
            Parent = parent;
            SeriesNames = new List<string> { seriesName };
            Labels = labels;
            // FloatValues is never assigned here and stays null for point data.
            Vector2Values = new List<List<Vector2>> { values };

            if (colors == null)
            {
                colors = new List<Color>(values.Count);
            }

            Colors = colors;
        }

        public GraphModel(GraphType graphType, List<string> seriesNames, RectTransform parent,
            List<List<float>> values,
            List<string> labels = null, List<Color> colors = null)
        {
            Type = graphType;
            Dimension = GraphDimension.One;
            Population = GraphPopulation.Multiple;
            Parent = parent;
            SeriesNames = seriesNames;
            Labels = labels;
            FloatValues = values;

            Vector2Values = new List<List<Vector2>>();

            // Each series gets its own point list with x numbered from 1, so series of different
            // lengths keep their own counts.
            for (int i = 0; i < values.Count; i++)
            {
                Vector2Values.Add(new List<Vector2>());

                for (int j = 0; j < values[i].Count; j++)
                {
                    Vector2Values[i].Add(new Vector2(j + 1, values[i][j]));
                }
            }

            if (colors == null)
            {
                // For several series the capacity is the series count rather than the point count,
                // and the list is still empty.
                colors = new List<Color>(values.Count);
            }

            Colors = colors;
        }

        public GraphModel(GraphType graphType, List<string> seriesNames, RectTransform parent,
            List<List<Vector2>> values,
            List<string> labels = null, List<Color> colors = null)
        {
            Type = graphType;
            Dimension = GraphDimension.Two;
            Population = GraphPopulation.Multiple;
            Parent = parent;
            SeriesNames = seriesNames;
            Labels = labels;
            Vector2Values = values;

            if (colors == null)
            {
                colors = new List<Color>(values.Count);
            }

            Colors = colors;
        }
    }
}
