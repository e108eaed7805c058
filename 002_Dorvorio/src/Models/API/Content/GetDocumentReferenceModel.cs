using Dorvorio.Shared.Models.API;
using Dorvorio.Shared.Models.API.Content;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// The API envelope of the document references (attachments) found for a content.
    /// </summary>
    public class GetDocumentReferenceModel : DorvorioApiResponseEnvelope<DocumentReferenceDto[]>
    {
    }
}
