/*
 * Describes the initial scale of a plot axis: its unit and an optional locked range.
 */
using Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs {
    public class ScaleDataModel {
        public UnitType Unit;
        public FloatRange? LockedScale;

        /// <summary>
        /// A lock equal to FloatRange.Zero counts as no lock.
        /// </summary>
        public bool HasLockedScale => LockedScale.HasValue && LockedScale.Value != FloatRange.Zero;

        public ScaleDataModel(UnitType unit, FloatRange? lockedScale = null) {
            Unit = unit;
            LockedScale = lockedScale;
        }

        /// <summary>
        /// The locked range is used when present. Otherwise the result is FloatRange.One scaled by
        /// the unit's maximum from PlotUtility, or by 10 when the unit has no maximum.
        /// </summary>
        public FloatRange GetInitialScale() {
            if (HasLockedScale) {
                return LockedScale.Value;
            }

            if (!PlotUtility.HasMaxValue(Unit)) {
                return FloatRange.One * 10;
            }
            return FloatRange.One * PlotUtility.UnitMaxValue( Unit);
        }
    }
}
