/*
 * Enumerates the layouts an info panel tab can take, ranging from text lists and images to bar and
 * pie graphs, task lists and descriptions.
 */
namespace Dorvorio.Shared.Models.Internal.InfoPanels
{
    public enum InfoPanelTabType
    {
        TextListAndImage,
        TextList,
        ImageOnly,
        ImageGallery,
        BarGraph,
        PieGraph,
        TaskList,
        Description,
        TextWithImageList,
        SingleImage,
        Info
    }
}
