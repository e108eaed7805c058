namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// The axis a layout runs along.
    /// </summary>
    public enum AlignmentAxis
    {
        Horizontal,
        Vertical
    }
}
