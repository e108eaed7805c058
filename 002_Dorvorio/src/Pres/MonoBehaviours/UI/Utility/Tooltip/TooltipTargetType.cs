/*
 * Where a tooltip anchors: pointer, RectTransform, screen position or world position.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Tooltip
{
    public enum TooltipTargetType
    {
        Pointer,
        RectTransform,
        ScreenPosition,
        WorldPosition,
    }
}
