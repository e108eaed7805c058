namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// A side of a rectangle; None for no side. The values 1 to 4 are the four sides.
    /// </summary>
    public enum Alignment
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }
}
