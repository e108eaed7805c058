/*
 * Gives SWatchable a concrete double type, built empty or from a starting value.
 */
namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable double.
    /// </summary>
    public class DoubleWatchable : SWatchable<double>
    {
        public DoubleWatchable()
        {
        }

        public DoubleWatchable(double value) : base(value)
        {
        }
    }
}
