namespace Dorvorio.Shared.Models.Generic.Time
{
    /// <summary>
    /// Time unit for time-related values
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        /// Unknown is last, so it is not the default value; an uninitialised TimeUnit reads as
        /// Years.
        /// </summary>
        Years,
        Months,
        Weeks,
        Days,
        Hours,
        Minutes,
        Seconds,
        Milliseconds,
        Unknown
    }
}
