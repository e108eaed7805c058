/*
 * The side a graph aligns to; Right is the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    public enum GraphAlignment
    {
        Right,
        Left
    }
}
