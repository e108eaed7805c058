using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.API.Content;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// The API envelope of the raw data items that refer to a content, as property maps.
    /// </summary>
    public class GetRawDataModel : DorvorioApiResponseEnvelope<System.Collections.Generic.Dictionary<string, object>[]>
    {
    }
}
