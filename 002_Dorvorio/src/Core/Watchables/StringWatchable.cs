/*
 * Gives Watchable, not SWatchable, a concrete string type, built empty or from a starting value.
 */
namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable string.
    /// </summary>
    public class StringWatchable : Watchable<string>
    {
        public StringWatchable()
        {
        }

        public StringWatchable(string value) : base(value)
        {
        }
    }
}
