namespace Dorvorio.Pres.Utils
{
    /// <summary>
    /// A range of whole numbers from From to To.
    /// </summary>
    public interface IIntRange
    {
        int From { get; }

        int To { get; }
    }
}
