/*
 * Enumerates input tools; Idle is first, so it is the zero default.
 */
namespace Dorvorio.Pres.Input.Tools
{
    public enum ToolType
    {
        Idle,
        SelectBox,
        SelectLasso,
        SelectRadius,
        Tag,
        DragDraw,
        ClickDraw,
        Ruler,
        Radius,
        AutoRadius,
        Eraser,
        Label,
        Comment
    }
}
