using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.API.Content;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// The API envelope of a single content record (its id, type and files).
    /// </summary>
    public class GetSingleContentModel : DorvorioApiResponseEnvelope<ContentDto>
    {
    }
}
