namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Small, medium or large; the order matches the size buttons that cast their index to it.
    /// </summary>
    public enum Size
    {
        Small,
        Medium,
        Large
    }
}
