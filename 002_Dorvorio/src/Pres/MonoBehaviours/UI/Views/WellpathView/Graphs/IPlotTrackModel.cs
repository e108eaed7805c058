/*
 * Describes a plot track: its type and data source, whether its selection can change and its scale
 * is locked, a settable grid depth interval and a settings DTO.
 */
using Dorvorio.Models.WellLogs;
using UnityEngine;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    public interface IPlotTrackModel
    {
        PlotTrackType TrackType { get; }
        PlotSource PlotSource { get; }

        bool CanChangeSelection { get; }
        bool HasLockedScale { get; }
        float GridDepthIntervalUtmMeters { get; set; }

        PlotSettingsDto Settings { get; set; }
    }
}
