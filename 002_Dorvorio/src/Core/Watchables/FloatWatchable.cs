/*
 * Gives SWatchable a concrete float type, built empty or from a starting value.
 */
namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable float.
    /// </summary>
    public class FloatWatchable : SWatchable<float>
    {
        public FloatWatchable()
        {
        }

        public FloatWatchable(float value) : base(value)
        {
        }
    }
}
