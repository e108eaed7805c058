using System;
using Dorvorio.Shared.Models.API;

namespace Dorvorio.Models.API.Filter
{
    /// <summary>
    /// The API envelope of a filter run: the ids of the contents that matched.
    /// </summary>
    public class GetFilterResultModel : DorvorioApiResponseEnvelope<Guid[]>
    {
    }
}
