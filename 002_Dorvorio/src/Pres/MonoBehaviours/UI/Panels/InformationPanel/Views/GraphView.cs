/*
 * Base classes for graph tabs. GraphView ties a view model to the tab interface and leaves Name,
 * content and disposal to subclasses. PieGraphView holds a PieGraphModel and draws it with a pie
 * graph renderer when content is requested.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using Dorvorio.Pres.Utils;
using Dorvorio.Startup;
using TMPro;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public abstract class GraphView<TViewModel> : View<TViewModel>, ITabView
    {
        public RectTransform NoContentRect { get; }

        protected GraphView(TViewModel viewModel) : base(viewModel)
        {
        }

        public abstract string Name { get; }

        public abstract RectTransform GetContent();

        public abstract void Dispose();
    }

    public abstract class PieGraphView<TViewModel> : GraphView<TViewModel>
    {
        protected PieGraphModel GraphModel { get; set; }

        protected PieGraphView(TViewModel viewModel, PieGraphModel graphModel) :
            base(viewModel)
        {
            GraphModel = graphModel;
        }

        public override RectTransform GetContent()
        {
            // Each call creates a new object with no parent and its own renderer, and returns its
            // RectTransform; no reference to it is kept here, so the caller has to parent it.
            var graphRenderer = UiSetupProvider.NewRectTransformObject("PieGraph", null, null)
                .gameObject.AddComponent<WMG_GraphRenderer>().InitPieGraph(GraphModel);

            return graphRenderer.RectTr;
        }
    }
}
