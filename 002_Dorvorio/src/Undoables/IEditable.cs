namespace Dorvorio.Undoables
{
    /// <summary>
    /// An object the input handler can put into edit mode; it gets EditStart, an EditUpdate each
    /// frame while edited, and EditEnd.
    /// </summary>
    public interface IEditable
    {
        /// <summary>
        /// False when the object refuses to be edited now.
        /// </summary>
        bool CanSetToEdit();

        void EditStart();

        void EditUpdate();

        void EditEnd();
    }
}
