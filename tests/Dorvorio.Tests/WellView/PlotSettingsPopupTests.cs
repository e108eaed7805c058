/*
 * Checks that one graph options popup, given first a graph with all-default options and then a
 * second graph whose options allow bar plots together with a logarithmic scale, ends up showing
 * that second graph's bar plot type and log scale.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs;
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Popups;
using Dorvorio.Tests.Api;
using UnityEngine;
using Xunit;

namespace Dorvorio.Tests.WellView
{
    /// <summary>
    /// The well view's graph options popup, shared by every bar plot graph (BarPlotGraph opens it with its own settings).
    /// </summary>
    public class PlotSettingsPopupTests
    {
        [Fact]
        public void APopupReusedForAGraphThatAllowsBarWithLogShowsItsBarPlot()
        {
            // Creates the Managers object only when none exists yet, so repeated tests never add a
            // second one.
            if (GameObject.Find("Managers") == null)
            {
                new GameObject("Managers");
            }

            var builder = ProgramUi.Builder();
            var popup = builder.AddToScene("PlotSettingsPopup", false, null, typeof(RectTransform), typeof(PlotSettingsPopup)).GetComponent<PlotSettingsPopup>();
            var lineGraph = builder.AddToScene("Graph", false, null, typeof(RectTransform), typeof(BarPlotGraph)).GetComponent<BarPlotGraph>();
            var porPermGraph = builder.AddToScene("PorPermGraph", false, null, typeof(RectTransform), typeof(BarPlotGraph)).GetComponent<BarPlotGraph>();
            builder.ActivateScene();
            // The log scale is set on the graph's own settings before the popup receives this
            // graph, so the popup can only get it from the graph.
            porPermGraph.PlotSettings.Scale.Value = GraphScaleType.Logarithmic;

            // Handing over a default graph first makes the second call reuse an already filled
            // popup.
            popup.SetSettings(lineGraph, AvailablePlotSettings.AllDefault);
            popup.SetSettings(porPermGraph, new AvailablePlotSettings(true, true, true) { AllowBarAndLog = true });

            Assert.Equal(GraphPlotType.Bar, popup.PlotType.Value);
            Assert.Equal(GraphScaleType.Logarithmic, popup.Scale.Value);
        }
    }
}
