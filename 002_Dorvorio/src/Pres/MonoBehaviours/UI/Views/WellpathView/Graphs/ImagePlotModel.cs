using Dorvorio.Core.Utils.Collections;
using Dorvorio.Pres.MonoBehaviours.UI.Popups;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    /// <summary>
    /// Images placed along depth (core photos): image i of the collection covers DepthRanges[i].
    /// </summary>
    public class ImagePlotModel : IGraphModel
    {
        public GraphType GraphType => GraphType.ImageRanges;
        public string Name { get; set; }

        /// <summary>True when there is at least one depth range.</summary>
        public bool HasData => DepthRanges.HasContent();

        /// <summary>The images, loaded on demand.</summary>
        public ImageCollectionLoader Images { get; }

        /// <summary>The depth each image covers, in the collection's order.</summary>
        public FloatRange[] DepthRanges { get; }

        public ImagePlotModel(ImageCollectionLoader images, FloatRange[] depthRanges)
        {
            Images = images;
            DepthRanges = depthRanges ?? new FloatRange[0];
        }
    }
}
