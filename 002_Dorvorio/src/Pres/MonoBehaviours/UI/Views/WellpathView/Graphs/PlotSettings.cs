/*
 * Holds the live plot type, alignment and scale of a graph as watchable values, with defaults Bar,
 * Left and Linear that match PlotSettingsDto.Default. Any change to any of the three raises the
 * single OnAnyChange callback. Apply loads a DTO into the values, and GetCurrentState takes a
 * snapshot back out.
 */
using System;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    public class PlotSettings {
        public readonly SWatchable<GraphPlotType> GraphPlotType = new SWatchable<GraphPlotType>(UI.Views.WellpathView.Graphs.GraphPlotType.Bar);
        public readonly SWatchable<GraphAlignment> Alignment = new SWatchable<GraphAlignment>(GraphAlignment.Left);
        public readonly SWatchable<GraphScaleType> Scale = new SWatchable<GraphScaleType>(GraphScaleType.Linear);

        public Action OnAnyChange;

        public PlotSettings() {
            GraphPlotType.OnValueChanged += () => OnAnyChange?.Invoke();
            Alignment.OnValueChanged += () => OnAnyChange?.Invoke();
            Scale.OnValueChanged += () => OnAnyChange?.Invoke();
        }

        /// <summary>
        /// A null DTO leaves every value unchanged. Each assignment goes through its own watchable,
        /// so OnAnyChange subscribers may be notified once per field rather than once for the whole
        /// DTO.
        /// </summary>
        public void Apply(PlotSettingsDto settings) {
            if (settings == null) {
                return;
            }

            GraphPlotType.Value = settings.GraphPlotType;
            Alignment.Value = settings.Alignment;
            Scale.Value = settings.Scale;
        }

        public PlotSettingsDto GetCurrentState() {
            return new PlotSettingsDto {
                Alignment = Alignment.Value,
                GraphPlotType = GraphPlotType.Value,
                Scale = Scale.Value
            };
        }
    }
}
