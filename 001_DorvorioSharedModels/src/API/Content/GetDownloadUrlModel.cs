namespace Dorvorio.Shared.Models.API.Content
{
    /// <summary>
    /// The API envelope of a download link for a stored file.
    /// </summary>
    public class GetDownloadUrlModel : DorvorioApiResponseEnvelope<string>
    {
    }
}
