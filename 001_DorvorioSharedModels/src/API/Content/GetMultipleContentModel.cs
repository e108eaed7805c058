namespace Dorvorio.Shared.Models.API.Content
{
    /// <summary>
    /// The API envelope of a list of content records (ids, types and files).
    /// </summary>
    public class GetMultipleContentModel : DorvorioApiResponseEnvelope<ContentDto[]>
    {
    }
}
