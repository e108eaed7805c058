namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Unit system of a value (depths in metres or feet); Missing when the source does not say.
    /// </summary>
    public enum UnitSystem
    {
        Missing,
        Metric,
        Imperial
    }
}
