using Dorvorio.Models.WellLogs;

namespace Dorvorio.Models.NOD.Wells
{
    /// <summary>
    /// Ordering and grouping of well metadata for the well view.
    /// </summary>
    public static class MetaDataExtensions
    {
        /// <summary>
        /// The data sources shown first, in this order; other sources follow.
        /// </summary>
        public static readonly string[] OrderedDataSources =
        {
            "Norwegian Petroleum Directorate",
            "Diskos",
            "BELNEZA"
        };

        /// <summary>
        /// The metadata item types in the order they are listed within a source; other types
        /// follow.
        /// </summary>
        public static readonly PlotItemType[] OrderedItemTypes =
        {
            PlotItemType.Welltop, PlotItemType.Group, PlotItemType.Formation,
            PlotItemType.Chrono, PlotItemType.ChronoSystem, PlotItemType.ChronoSeries, PlotItemType.ChronoStage,
            PlotItemType.Sequence, PlotItemType.SequenceSecond, PlotItemType.SequenceThird, PlotItemType.SequenceFourth,
            PlotItemType.Litho, PlotItemType.LithoGroup, PlotItemType.LithoFormation,
            PlotItemType.Lithology, PlotItemType.Facies, PlotItemType.Environments,
            PlotItemType.Core, PlotItemType.CorePhoto, PlotItemType.Casing, PlotItemType.BitSize,
            PlotItemType.Rgb, PlotItemType.PorPerm
        };

        /// <summary>
        /// The kind of data an item type is a level of: Group and Formation are well tops, the
        /// chrono, sequence and litho levels are their stratigraphies, bit size belongs to casing.
        /// Other types are their own parent.
        /// </summary>
        public static PlotItemType GetParentType(this PlotItemType itemType)
        {
            switch (itemType)
            {
                case PlotItemType.Group:
                case PlotItemType.Formation:
                    return PlotItemType.Welltop;
                case PlotItemType.ChronoSystem:
                case PlotItemType.ChronoSeries:
                case PlotItemType.ChronoStage:
                    return PlotItemType.Chrono;
                case PlotItemType.SequenceSecond:
                case PlotItemType.SequenceThird:
                case PlotItemType.SequenceFourth:
                    return PlotItemType.Sequence;
                case PlotItemType.LithoGroup:
                case PlotItemType.LithoFormation:
                    return PlotItemType.Litho;
                case PlotItemType.BitSize:
                    return PlotItemType.Casing;
                default:
                    return itemType;
            }
        }
    }
}
