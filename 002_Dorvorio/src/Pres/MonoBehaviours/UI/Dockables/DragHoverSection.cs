using Dorvorio.Core.Utils;

namespace Dorvorio.Pres.MonoBehaviours.UI.Dockables
{
    /// <summary>
    /// Named sections of a block's drag-hover area (UiBlock.GetHoverArea). The header is the strip
    /// along the block's top edge.
    /// </summary>
    public static class DragHoverSection
    {
        public const Alignment Header = Alignment.Top;
    }
}
