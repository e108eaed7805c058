/*
 * Holds the data for a single-series pie graph and exposes it through IGraphContent, whose
 * list-of-series members wrap that one series. Labels, values and colors come either empty, as
 * given, or with RGB colors converted to Unity colors.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.Utils;
using Dorvorio.Shared.Models.Internal.Colors;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic
{
    public class PieGraphContent : IGraphContent
    {
        public string SeriesName { get; }

        /// <summary>
        /// A new one-element list is built on each read, and it holds null after the parameterless
        /// constructor.
        /// </summary>
        public List<string> SeriesNames => new List<string> {SeriesName};

        public List<string> Labels { get; }

        public List<float> Value { get; }

        /// <summary>
        /// The outer list is new on each read, but its only element is Value itself, so editing
        /// Values[0] changes Value.
        /// </summary>
        public List<List<float>> Values => new List<List<float>> {Value};

        public List<Color> Colors { get; }

        public PieGraphContent()
        {
            Labels = new List<string>();
            Value = new List<float>();
            Colors = new List<Color>();
        }

        public PieGraphContent(string seriesName, List<string> labels, List<float> values, List<Color> colors)
        {
            SeriesName = seriesName;
            // The caller's lists are kept by reference, so later changes to them show up here.
            Labels = labels;
            Value = values;
            Colors = colors;
        }

        public PieGraphContent(string seriesName, List<string> labels, List<float> values, List<RGB> colors)
        {
            SeriesName = seriesName;
            Labels = labels;
            Value = values;
            // Converting into a new list means Colors has as many entries as colors but is no
            // longer linked to it.
            Colors = colors.Select(x => x.ToUnityColor()).ToList();
        }
    }
}
