/*
 * Exposes an item's thumbnail and full image as raw byte arrays.
 */
namespace Dorvorio.Models.Media
{
    public interface IMedia
    {
        byte[] Thumbnail { get; }
        byte[] FullImage { get; }
    }
}
