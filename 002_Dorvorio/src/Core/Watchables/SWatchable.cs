namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable of a value type (struct or enum).
    /// </summary>
    public class SWatchable<T> : Watchable<T> where T : struct
    {
        public SWatchable()
        {
        }

        public SWatchable(T value) : base(value)
        {
        }

        /// <summary>
        /// Reads the current value, so a watchable can stand where its value is expected
        /// (comparisons, conditions). A null watchable reads as the default value.
        /// </summary>
        public static implicit operator T(SWatchable<T> watchable)
        {
            return watchable is null ? default : watchable.Value;
        }
    }
}
