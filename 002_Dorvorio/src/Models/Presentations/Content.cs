using System.Collections.Generic;

namespace Dorvorio.Models.Presentations
{
    /// <summary>
    /// A stored content item by id, with the files to download for it.
    /// </summary>
    public class Content
    {
        public string Id { get; }
        public List<ContentFile> Files { get; } = new List<ContentFile>();

        public Content(string id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// One file of a content item: its name and download url.
    /// </summary>
    public class ContentFile
    {
        public string FileName { get; }
        public string Url { get; }

        public ContentFile(string fileName, string url)
        {
            FileName = fileName;
            Url = url;
        }
    }
}
