namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// A side or a corner of a rectangle, made of side flags (TopLeft is Top and Left).
    /// </summary>
    [System.Flags]
    public enum CornerAlignment
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        TopLeft = Top | Left,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        BottomRight = Bottom | Right
    }
}
