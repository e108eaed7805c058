/*
 * Fills a WellpathTaskbar from hand-built UiModel values and reads its private controls by name
 * through PlayerStart.Get. The first test checks that the CPI range dropdown lists the well's
 * welltops and that, of the graph toggles it inspects, only the por/perm one is shown for the
 * given log types. The second test fills the taskbar twice with the same model and checks that the
 * flat-on source chosen between the two fills survives, so a welltop picked afterwards belongs to
 * that source.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Player;
using Dorvorio.Pres.MonoBehaviours.UI.Components.SearchableList;
using Dorvorio.Pres.MonoBehaviours.UI.Panels.Taskbars.MapObjectTaskbar.Wellpath;
using Dorvorio.Pres.Utils;
using Dorvorio.Tests.Api;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dorvorio.Tests.WellView
{
    /// <summary>
    /// The well view's taskbar filled from the model the well view builds (WellpathTaskbar.InitAvailableContent).
    /// </summary>
    public class WellpathTaskbarTests
    {
        [Fact]
        public void OneWellWithCpiAndWelltopsFillsTheCpiAndLogSections()
        {
            var builder = ProgramUi.Builder();
            var taskbar = builder.AddToScene("WellpathTaskbar", false, null, typeof(RectTransform), typeof(WellpathTaskbar)).GetComponent<WellpathTaskbar>();
            builder.ActivateScene();
            var tops = new PlotSource(Dorvorio.Models.WellLogs.LogType.None, "NPD", "NPD", PlotItemType.Formation, PlotInputType.SingleValue);
            var range = new FloatRange(0.1f, 0.4f);
            // The one well appears in both the well list and the Cpi part, and the welltop
            // dictionary maps the single source to two names.
            taskbar.InitAvailableContent(new WellpathTaskbar.UiModel(new[] { "15/9-F-11" },
                new Dictionary<PlotSource, string[]> { [tops] = new[] { "DRAUPNE FM", "HEATHER FM" } }, true,
                new WellpathTaskbar.UiModel.Cpi(true, false, new[] { "15/9-F-11" }, range, range, range),
                new WellpathTaskbar.UiModel.Logs(true, new[] { PlotItemType.Formation, PlotItemType.PorPerm }, false)));

            // The CPI range offers the well's welltops, and the log section its por/perm graphs only.
            Assert.Equal(new[] { "DRAUPNE FM", "HEATHER FM" }, ((SearchableDropdown)PlayerStart.Get(taskbar, "_cpiFromWelltopDropdown")).Options.Select(o => o.Label));
            // A graph counts as offered when its Toggle's GameObject is active, whether or not the
            // toggle is on.
            bool Offered(string graph) => ((Toggle)PlayerStart.Get(PlayerStart.Get(taskbar, graph), "Toggle")).gameObject.activeSelf;
            Assert.True(Offered("_relativePorPermHelPor"));
            // The log types passed are Formation and PorPerm only, and the elements graph's toggle
            // stays hidden.
            Assert.False(Offered("_relativeElements"));
        }

        [Fact]
        public void ARefreshKeepsTheChosenFlatOnSourceAndItsWelltops()
        {
            var builder = ProgramUi.Builder();
            var taskbar = builder.AddToScene("WellpathTaskbar", false, null, typeof(RectTransform), typeof(WellpathTaskbar)).GetComponent<WellpathTaskbar>();
            builder.ActivateScene();
            var npd = new PlotSource(Dorvorio.Models.WellLogs.LogType.None, "NPD", "NPD", PlotItemType.Formation, PlotInputType.SingleValue);
            var op = new PlotSource(Dorvorio.Models.WellLogs.LogType.None, "Operator", "Operator", PlotItemType.Formation, PlotInputType.SingleValue);
            // Two formation sources, NPD then Operator, each with one welltop; the Cpi and Logs
            // parts are empty, so the test depends only on the flat-on controls.
            var model = new WellpathTaskbar.UiModel(new[] { "W-1", "W-2" },
                new Dictionary<PlotSource, string[]> { [npd] = new[] { "DRAUPNE FM" }, [op] = new[] { "TOP A" } }, true,
                new WellpathTaskbar.UiModel.Cpi(false, false, new string[0], null, null, null), new WellpathTaskbar.UiModel.Logs(false, new PlotItemType[0], false));
            // First fill; index 1 on the source dropdown then picks the Operator source, as the
            // final assertion confirms.
            taskbar.InitAvailableContent(model);
            ((SearchableDropdown)PlayerStart.Get(taskbar, "_flatOnSourceDropdown")).SetValue(1);

            // A refresh of the content (a log arriving) leaves the operator's source shown; a welltop chosen then is one of its.
            taskbar.InitAvailableContent(model);
            (PlotSource, string) flatOn = default;
            // The callback is attached after the refresh, so it records only the welltop choice
            // below.
            taskbar.OnFlatOnChanged = (source, welltop) => flatOn = (source, welltop);
            ((SearchableDropdown)PlayerStart.Get(taskbar, "_flatOnDropdown")).SetValue(1);
            // Index 1 of the welltop dropdown yields TOP A, the Operator source's only welltop,
            // which shows the Operator source stayed selected through the refresh.
            Assert.Equal((op, "TOP A"), flatOn);
        }
    }
}
