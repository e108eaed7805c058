namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Reading array items without range checks at the call site.
    /// </summary>
    public static class ArrayValueExtensions
    {
        /// <summary>
        /// The item at the index, or the default (null) when the array is null or the index is
        /// outside it, e.g. -1 for "nothing chosen".
        /// </summary>
        public static T GetFixedValue<T>(this T[] array, int index)
        {
            return array != null && index >= 0 && index < array.Length ? array[index] : default;
        }
    }
}
