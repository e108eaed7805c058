using Dorvorio.Shared.Models.API;

namespace Dorvorio.Models.API.UserContent
{
    /// <summary>
    /// The API envelope of a call whose result callers read as text (such as a download link).
    /// </summary>
    public class GetResult : DorvorioApiResponseEnvelope<object>
    {
    }
}
