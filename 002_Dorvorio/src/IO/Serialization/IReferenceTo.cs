namespace Dorvorio.IO.Serialization
{
    /// <summary>
    /// A stored value that can be read and replaced.
    /// </summary>
    public interface IReferenceTo<TValue>
    {
        /// <summary>
        /// Reads the stored value.
        /// </summary>
        TValue Value();

        /// <summary>
        /// Replaces the stored value.
        /// </summary>
        void ChangeTo(TValue value);
    }
}
