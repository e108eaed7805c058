using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.API.Content;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// The API envelope of the FilterData items that refer to a content.
    /// </summary>
    public class GetFilterDataForContentModel : DorvorioApiResponseEnvelope<FilterDataDto[]>
    {
    }
}
