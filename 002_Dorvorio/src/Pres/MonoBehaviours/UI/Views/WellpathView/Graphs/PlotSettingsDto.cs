/*
 * A serializable snapshot of plot settings that compares by value: two instances are equal when
 * their plot type, alignment and scale match. Default returns a new Bar, Left, Linear instance on
 * each access, so changing it never affects later defaults.
 */
using System;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    public class PlotSettingsDto
        : IEquatable<PlotSettingsDto> {
        public GraphPlotType GraphPlotType;
        public GraphAlignment Alignment;
        public GraphScaleType Scale;

        public static PlotSettingsDto Default => new PlotSettingsDto {
            Alignment = GraphAlignment.Left,
            GraphPlotType = UI.Views.WellpathView.Graphs.GraphPlotType.Bar,
            Scale = GraphScaleType.Linear
        };


        public bool Equals(PlotSettingsDto other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return GraphPlotType == other.GraphPlotType && Alignment == other.Alignment && Scale == other.Scale;
        }

        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }

            if (ReferenceEquals(this, obj)) {
                return true;
            }

            // An exact runtime type check means an instance of a derived type never equals a base
            // instance, even when all three fields match.
            if (obj.GetType() != GetType()) {
                return false;
            }

            return Equals((PlotSettingsDto) obj);
        }

        /// <summary>
        /// The hash combines the fields with multiplier 397 and XOR, inside unchecked so that
        /// overflow wraps around. For underlying values 1, 0 and 1, the steps are 1, then 1*397^0 =
        /// 397, then 397*397^1 = 157609^1 = 157608.
        /// </summary>
        public override int GetHashCode() {
            unchecked {
                int hashCode = (int) GraphPlotType;
                hashCode = (hashCode * 397) ^ (int) Alignment;
                hashCode = (hashCode * 397) ^ (int) Scale;
                return hashCode;
            }
        }
    }
}
