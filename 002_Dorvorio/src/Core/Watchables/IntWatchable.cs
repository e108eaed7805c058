/*
 * Gives SWatchable a concrete int type, built empty or from a starting value.
 */
namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable int.
    /// </summary>
    public class IntWatchable : SWatchable<int>
    {
        public IntWatchable()
        {
        }

        public IntWatchable(int value) : base(value)
        {
        }
    }
}
