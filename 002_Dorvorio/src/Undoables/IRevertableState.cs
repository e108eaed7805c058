namespace Dorvorio.Undoables
{
    /// <summary>
    /// A snapshot of an object that can be put back (undo), giving the snapshot it replaced (redo).
    /// </summary>
    public interface IRevertableState
    {
        /// <summary>
        /// The object this snapshot belongs to.
        /// </summary>
        IRevertableObject RevertableObject { get; }

        /// <summary>
        /// Puts the snapshot back on its object and returns the state that was there before.
        /// </summary>
        IRevertableState SetState();

        /// <summary>
        /// True when the snapshot can no longer be applied (its object is gone) and is to be dropped.
        /// </summary>
        bool CancelState();
    }
}
