/*
 * Gathers extension helpers for plot item types, ratio categories and formulas, and units. They
 * decide which item types scatter and pie plots accept and which use an input widget or a single
 * fixed item. They also supply display names, symbols and unit upper bounds, and decide whether a
 * sample counts as a null value for its item type. Most switches throw for enum values they do not
 * list, so adding an enum member means adding a case here.
 */
using System;
using System.Linq;
using Dorvorio.Models.WellLogs;
using Dorvorio.Pres.MonoBehaviours.UI.Utility;
using Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements;
using Dorvorio.Pres.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public static class PlotUtility
    {
        /// <summary>
        /// Item types offered for scatter plots; RatioElement is not among them.
        /// </summary>
        public static readonly PlotItemType[] ScatterPlotTypes =
        {
            PlotItemType.TraceElement,
            PlotItemType.MajorElement,
            PlotItemType.Mineral,
            PlotItemType.Lithotype,
            PlotItemType.Organic,
            PlotItemType.Gamma,
            PlotItemType.PorPerm,
        };

        /// <summary>
        /// Pie charts accept a smaller set than scatter plots: element, mineral and lithotype data
        /// only.
        /// </summary>
        public static readonly PlotItemType[] PieChartPlotTypes =
        {
            PlotItemType.TraceElement,
            PlotItemType.MajorElement,
            PlotItemType.Mineral,
            PlotItemType.Lithotype,
        };

        /// <summary>
        /// True for types whose plot items are chosen through an input widget. Cpi throws
        /// NotImplementedException, and any unlisted value throws with its name as the message.
        /// </summary>
        public static bool HasPlotInputWidget(this PlotItemType plotItemType)
        {
            switch (plotItemType)
            {
                case PlotItemType.TraceElement:
                case PlotItemType.MajorElement:
                case PlotItemType.RatioElement:
                case PlotItemType.Mineral:
                case PlotItemType.Lithotype:
                case PlotItemType.Composite:
                case PlotItemType.PorPerm:
                    return true;
                case PlotItemType.Organic:
                case PlotItemType.Gamma:
                case PlotItemType.Rgb:
                case PlotItemType.Welltop:
                case PlotItemType.Formation:
                case PlotItemType.Group:
                case PlotItemType.Core:
                case PlotItemType.CorePhoto:
                case PlotItemType.Casing:
                case PlotItemType.BitSize:
                case PlotItemType.Chrono:
                case PlotItemType.ChronoSystem:
                case PlotItemType.ChronoSeries:
                case PlotItemType.ChronoStage:
                case PlotItemType.Sequence:
                case PlotItemType.SequenceSecond:
                case PlotItemType.SequenceThird:
                case PlotItemType.SequenceFourth:
                case PlotItemType.Litho:
                case PlotItemType.LithoGroup:
                case PlotItemType.LithoFormation:
                case PlotItemType.Lithology:
                case PlotItemType.Facies:
                case PlotItemType.Environments:
                    return false;
                case PlotItemType.Cpi:
                    throw new NotImplementedException();
                default:
                    throw new ArgumentOutOfRangeException(plotItemType.ToString());
            }
        }

        /// <summary>
        /// True for exactly the two types that GetSinglePlotItem can resolve; check this before
        /// calling it.
        /// </summary>
        public static bool HasSinglePlotItem(this PlotItemType plotItemType) => plotItemType is PlotItemType.Organic or PlotItemType.Gamma;

        /// <summary>
        /// Returns the one fixed item for Organic or Gamma and throws NotSupportedException for any
        /// other type.
        /// </summary>
        public static IPlotItem GetSinglePlotItem(this PlotItemType plotItemType)
        {
            switch (plotItemType)
            {
                case PlotItemType.Organic:
                    return OrganicContent.Nuts;
                case PlotItemType.Gamma:
                    return CuttingsQemscanRawLog.Gamma.Standard;
                default:
                    throw new NotSupportedException(plotItemType.ToString());
            }
        }

        /// <summary>
        /// PlotSourceUi uses these names as item labels; any type without a case throws.
        /// </summary>
        public static string Name(this PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Cpi:
                    return "CPI";
                case PlotItemType.TraceElement:
                    return "Trace Elements";
                case PlotItemType.MajorElement:
                    return "Major Elements";
                case PlotItemType.RatioElement:
                    return "Element ratios";
                case PlotItemType.Mineral:
                    return "Minerals";
                case PlotItemType.Lithotype:
                    return "Lithotypes";
                case PlotItemType.Organic:
                    return "Total organic content";
                case PlotItemType.Gamma:
                    return "Gamma";
                case PlotItemType.Rgb:
                    return "RGB";
                case PlotItemType.Welltop:
                    return "Welltops";
                case PlotItemType.Formation:
                    return "Formations";
                case PlotItemType.Group:
                    return "Groups";
                case PlotItemType.Core:
                    return "Cores";
                case PlotItemType.CorePhoto:
                    return "Core photos";
                case PlotItemType.Casing:
                    return "Casings";
                case PlotItemType.BitSize:
                    return "Bit size";
                case PlotItemType.Composite:
                    return "Composite log";
                case PlotItemType.Litho:
                    return "Litho Stratigraphy";
                case PlotItemType.LithoGroup:
                    return "Litho Group";
                case PlotItemType.LithoFormation:
                    return "Litho Formation";
                case PlotItemType.Chrono:
                    return "Chrono Stratigraphy";
                case PlotItemType.ChronoSystem:
                    return "Chrono System";
                case PlotItemType.ChronoSeries:
                    return "Chrono Series";
                case PlotItemType.ChronoStage:
                    return "Chrono Stage";
                case PlotItemType.Sequence:
                    return "Sequence Stratigraphy";
                case PlotItemType.SequenceSecond:
                    return "Sequence 2nd Order";
                case PlotItemType.SequenceThird:
                    return "Sequence 3rd Order";
                case PlotItemType.SequenceFourth:
                    return "Sequence 4th Order";
                case PlotItemType.Lithology:
                    return "Lithology";
                case PlotItemType.Facies:
                    return "Facies";
                case PlotItemType.Environments:
                    return "Environments";
                case PlotItemType.PorPerm:
                    return "Routine Core Analysis";
                default:
                    throw new ArgumentOutOfRangeException(itemType.ToString());
            }
        }

        /// <summary>
        /// NotSet gives an empty string so no heading text is shown.
        /// </summary>
        public static string Name(this RatioCategory ratioCategory)
        {
            switch (ratioCategory)
            {
                case RatioCategory.NotSet:
                    return string.Empty;
                case RatioCategory.Sand:
                    return "Sand markers";
                case RatioCategory.ShaleCarbonate:
                    return "Shale & Carbonate Markers";
                case RatioCategory.BiogenicProd:
                    return "Biogenic Productivity";
                case RatioCategory.OrganicPres:
                    return "Organic Preservation";
                case RatioCategory.ProvDeposit:
                    return "Provenance Markers & Deposition Breaks";
                default:
                    throw new ArgumentOutOfRangeException(nameof(ratioCategory), ratioCategory, null);
            }
        }

        /// <summary>
        /// The symbol placed between the two parts of a ratio; None gives an empty string.
        /// </summary>
        public static string GetSymbol(this RatioFormula formula)
        {
            switch (formula)
            {
                case RatioFormula.None:
                    return string.Empty;
                case RatioFormula.Ratio:
                    return "/";
                case RatioFormula.Difference:
                    return "vs";
                default:
                    throw new ArgumentOutOfRangeException(nameof(formula), formula, null);
            }
        }

        /// <summary>
        /// Only units whose bound is above 1 count. Percentage (100), Ppm (1e6) and Gapi (150) give
        /// true; Ratio (1) and every unit returning 0 give false.
        /// </summary>
        public static bool HasMaxValue(this UnitType unit) => UnitMaxValue(unit) > 1;

        /// <summary>
        /// Units without a case return 0 instead of throwing, which HasMaxValue reads as no bound.
        /// </summary>
        public static float UnitMaxValue(this UnitType type)
        {
            switch (type)
            {
                case UnitType.Percentage:
                    return 100;
                case UnitType.Ppm:
                    return 1e6F;
                case UnitType.Ratio:
                    return 1;
                case UnitType.Gapi:
                    return 150;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unlike UnitMaxValue, any unit without a case throws here.
        /// </summary>
        public static string Symbol(this UnitType type)
        {
            switch (type)
            {
                case UnitType.None:
                    return string.Empty;
                case UnitType.Percentage:
                    return "%";
                case UnitType.Ppm:
                    return "ppm";
                case UnitType.Ratio:
                    return "fr.";
                case UnitType.Gapi:
                    return "GAPI";
                case UnitType.Micron:
                    return "micron";
                case UnitType.Inch:
                    return "inches";
                case UnitType.Foot:
                    return "ft";
                case UnitType.SqrM:
                    return "m3";
                case UnitType.GSqrCm:
                    return "g/cm3";
                case UnitType.Ohm:
                    return "ohm";
                case UnitType.Md:
                    return "mD";
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// A sample with no type: missing when not finite or equal to the standard null value.
        /// </summary>
        public static bool IsNull(this float value)
        {
            return !value.IsValidValue() || value == LogExtensions.StandardNullValue;
        }

        /// <summary>
        /// Forwards to the overload that takes the item type, so the source's type picks the null
        /// set.
        /// </summary>
        public static bool IsNull(this PlotSource source, double value)
        {
            return IsNull(source.ItemType, value);
        }

        /// <summary>
        /// Forwards the same way, using the item's own type.
        /// </summary>
        public static bool IsNull(this IPlotItem item, double value)
        {
            return IsNull(item.ItemType, value);
        }
        
        /// <summary>
        /// Rejects values that fail IsValidValue first, then compares exactly against the null
        /// values of the log family for that type. A value even slightly off a listed null does not
        /// match, and types without a case throw.
        /// </summary>
        public static bool IsNull(this PlotItemType itemType, double value)
        {
            if (!value.IsValidValue())
                return true;

            switch (itemType)
            {
                case PlotItemType.TraceElement:
                case PlotItemType.MajorElement:
                case PlotItemType.RatioElement:
                    return CuttingsXrfLog.GenericNullValues.Any(n => n.Equals(value));
                case PlotItemType.Mineral:
                case PlotItemType.Lithotype:
                case PlotItemType.Gamma:
                    return CuttingsMineralLog.GenericNullValues.Any(n => n.Equals(value));
                case PlotItemType.Organic:
                    return CuttingsMineralLog.GenericNullValues.Any(n => n.Equals(value));
                case PlotItemType.Composite:
                    return CompositeLog.GenericNullValues.Any(n => n.Equals(value));
                case PlotItemType.PorPerm:
                    // PorPerm uses this single literal rather than a list, so only exactly -999.25
                    // is null for it.
                    return (-999.25).Equals(value);
                default:
                    throw new ArgumentOutOfRangeException(nameof(itemType), itemType, null);
            }
        }
    }
}
