namespace Dorvorio.Models.WellLogs
{
    /// <summary>
    /// Kind of well log; None is the first member and so the default value.
    /// </summary>
    public enum LogType 
    {
        None,
        Cpi,
        Xrf,
        Xrd,
        QemScan,
        SpecCam,
        Toc,
        Rgb,
        DrllingParameterLog,
        CompositeLog,

        /// <summary>
        /// A log the user plots from a file of their own.
        /// </summary>
        Custom,

        /// <summary>
        /// Lithology interval data (depth ranges with a lithology name), which has no shared unit
        /// and is shown in a tooltip without a fraction.
        /// </summary>
        Lithology,
    }
}
