/*
 * One file of a content item: its name and the URL it is reached at. ContentDto.files holds an
 * array of these.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    public class FileDto
    {
        public string fileName { get; set; }
        public string url { get; set; }
    }
}
