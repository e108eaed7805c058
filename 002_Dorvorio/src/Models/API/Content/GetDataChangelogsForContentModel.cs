using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.API.Content;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// The API envelope of the data changelog entries of a content.
    /// </summary>
    public class GetDataChangelogsForContentModel : DorvorioApiResponseEnvelope<DataChangelogDto[]>
    {
    }
}
