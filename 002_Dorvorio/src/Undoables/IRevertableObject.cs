namespace Dorvorio.Undoables
{
    /// <summary>
    /// An object whose state can be taken as a snapshot for undo.
    /// </summary>
    public interface IRevertableObject
    {
        /// <summary>
        /// A snapshot of the current state.
        /// </summary>
        IRevertableState GetState();
    }
}
