/*
 * Wraps an axis graph model as a panel view. GetContent builds a new object named AxisGraph on
 * every call, adds a WMG_GraphRenderer to it and initialises that renderer from GraphModel. It
 * returns the RectTransform the renderer hands back, so each call yields a separate graph that the
 * caller has to place.
 */
using System.Collections.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views
{
    public class BarGraphView<TViewModel> : GraphView<TViewModel>
    {
        protected AxisGraphModel GraphModel { get; set; }
        private readonly WMG_GraphRenderer _graphRenderer;
        private readonly List<WMG_Axis_Graph> _graphs;

        protected BarGraphView(TViewModel viewModel, AxisGraphModel graphModel) : base(viewModel)
        {
            GraphModel = graphModel;
        }

        public override string Name { get; }

        public override RectTransform GetContent()
        {
            var obj = "AxisGraph".NewRectTransformObject();
            var graph = obj.gameObject.AddComponent<WMG_GraphRenderer>();
            var graphTr = graph.InitAxisGraph(GraphModel);
            return graphTr.RectTr;
        }

        public override void Dispose()
        {
        }
    }
}
