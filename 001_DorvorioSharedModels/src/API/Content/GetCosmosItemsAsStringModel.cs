using Newtonsoft.Json.Linq;

namespace Dorvorio.Shared.Models.API.Content
{
    /// <summary>
    /// The API envelope of a document-store query: the matching items as JSON, which callers
    /// read into their own types.
    /// </summary>
    public class GetCosmosItemsAsStringModel : DorvorioApiResponseEnvelope<JToken>
    {
        /// <summary>The name of the items' content type property, as queries name it.</summary>
        public string ContentType { get; set; }
    }
}
