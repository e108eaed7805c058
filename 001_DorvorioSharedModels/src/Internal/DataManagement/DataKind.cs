namespace Dorvorio.Shared.Models.Internal.DataManagement
{
    /// <summary>
    ///     Enumeration of all data kinds.
    /// </summary>
    public enum DataKind
    {
        /// <summary>
        /// NotSet is last, so default(DataKind) is Visualizable, not NotSet.
        /// </summary>
        Visualizable,
        NonVisualizable,
        NotSet,
    }
}
