/*
 * Enumerates the item kinds passed to IPlotDataLog.GetAvailableData and carried by
 * IPlotItem.ItemType.
 */
namespace Dorvorio.Models.WellLogs
{
    public enum PlotItemType
    {
        TraceElement,
        MajorElement,
        RatioElement,
        Mineral,
        Lithotype,
        Organic,
        Gamma,
        Cpi,
        Rgb,
        Welltop,
        Formation,
        Group,
        Core,
        CorePhoto,
        Casing,
        BitSize,
        Composite,
        Chrono,
        ChronoSystem,
        ChronoSeries,
        ChronoStage,
        Sequence,
        SequenceSecond,
        SequenceThird,
        SequenceFourth,
        Litho,
        LithoGroup,
        LithoFormation,
        Lithology,
        Facies,
        Environments,
        PorPerm,
        /// <summary>
        /// None is declared last, so it is not the zero value: default(PlotItemType) is
        /// TraceElement.
        /// </summary>
        None
    }
}
