/*
 * Colours a range by fill or by outline; Fill is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public enum RangeColoring
    {
        Fill,
        Outline
    }
}
