/*
 * An info panel attachment that also carries a URL, extension and tag.
 */
namespace Dorvorio.Models.Media
{
    public interface IInfoPanelFile : IInfoPanelAttachment
    {
        string Url { get; }
        string Extension { get; }
        string Tag { get; }
    }

}
