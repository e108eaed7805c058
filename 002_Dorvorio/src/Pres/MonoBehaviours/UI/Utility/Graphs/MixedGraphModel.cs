/*
 * Groups several graph models into one, reporting data when the Graphs array has content and any
 * member has data.
 */
using Dorvorio.Core.Utils.Collections;

namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public class MixedGraphModel : IGraphModel
    {
        public GraphType GraphType => GraphType.Mixed;
        public string Name { get; set; }
        public IGraphModel[] Graphs;
        public bool HasData => Graphs.HasContent() && Graphs.HasAny(g => g.HasData);
    }
}
