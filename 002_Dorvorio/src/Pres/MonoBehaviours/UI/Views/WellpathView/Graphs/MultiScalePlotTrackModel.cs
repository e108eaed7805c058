using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// A plot track of several curves, each on its own locked scale (e.g. neutron and density).
    /// The selection is fixed.
    /// </summary>
    public class MultiScalePlotTrackModel : IPlotTrackModel
    {
        public PlotTrackType TrackType => PlotTrackType.MultiScale;
        public PlotSource PlotSource { get; }

        /// <summary>The curves with their scales, in drawing order.</summary>
        public ItemScale[] Selection { get; }

        public bool CanChangeSelection => false;
        public bool HasLockedScale => true;
        public float GridDepthIntervalUtmMeters { get; set; }
        public PlotSettingsDto Settings { get; set; }

        /// <summary>
        /// Colouring of the areas where the curves cross each other, or null for none.
        /// </summary>
        public Crossover CrossoverSettings { get; set; }

        public MultiScalePlotTrackModel(PlotSource plotSource, ItemScale[] selection)
        {
            PlotSource = plotSource;
            Selection = selection ?? new ItemScale[0];
        }

        /// <summary>How the areas between crossing curves are filled.</summary>
        public class Crossover
        {
            public Color Color { get; }

            public Crossover(Color color)
            {
                Color = color;
            }
        }

        /// <summary>A curve and the scale it is drawn on.</summary>
        public class ItemScale
        {
            public IPlotItem Item { get; }
            public FloatRange Scale { get; }

            public ItemScale(IPlotItem item, FloatRange scale)
            {
                Item = item;
                Scale = scale;
            }
        }
    }
}
