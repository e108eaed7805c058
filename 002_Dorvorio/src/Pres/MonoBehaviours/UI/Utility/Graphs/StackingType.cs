/*
 * Graph stacking: linear, or grouped by series name.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public enum StackingType
    {
        Linear,
        SeriesName
    }
}
