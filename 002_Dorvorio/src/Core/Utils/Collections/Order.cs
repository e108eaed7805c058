namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// Which end of an ordered collection an item goes to.
    /// </summary>
    public enum Order
    {
        First,
        Last
    }
}
