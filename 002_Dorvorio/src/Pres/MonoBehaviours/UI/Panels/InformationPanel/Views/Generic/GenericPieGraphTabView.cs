/*
 * Pie chart tab that hands the view model's GraphModel to PieGraphView for rendering and takes its
 * Name from the view model; it owns nothing extra, so Dispose is empty.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.ViewModels.Generic;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Views.Generic
{
    public class GenericPieGraphTabView : PieGraphView<GenericPieChartTabViewModel>
    {
        public override string Name { get; }

        public GenericPieGraphTabView(GenericPieChartTabViewModel viewModel)
            : base(viewModel, viewModel.GraphModel)
        {
            Name = viewModel.Name;
        }

        public override void Dispose()
        {
        }
    }
}
