/*
 * Plot direction modes, including forced sign, inverse and tooltip-only output.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Graphs
{
    public enum PlotDirection
    {
        Standard,
        ForcePositive,
        ForceNegative,
        Inverse,
        TooltipOnly,
    }
}
