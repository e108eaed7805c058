/*
 * Exposes gamma values as a single array of doubles.
 */
namespace Dorvorio.Models.WellLogs
{
    public interface IGammaLog
    {
        double[] GammaData { get; }
    }
}
