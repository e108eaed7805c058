/*
 * Chooses how a tooltip draws: Text, Rows or GetRows; Text is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
    public enum TooltipDrawingType
    {
        Text,
        Rows,
        GetRows,
    }
}
