/*
 * Declares graph kinds and a graph model exposing its kind, an editable name and a has-data flag.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public enum GraphType
    {
        Pie,
        Axis,
        Range,
        ImageRanges,
        Mixed
    }
    public interface IGraphModel
    {
        GraphType GraphType { get; }
        string Name { get; set; }
        bool HasData { get; }
    }
}
