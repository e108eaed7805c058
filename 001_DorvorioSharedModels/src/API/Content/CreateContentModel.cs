/*
 * Request body naming a new content item by id and content type. Public fields, so both are
 * serialized.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    public class CreateContentModel
    {
        public string Id;
        public string ContentType;

        public CreateContentModel(string id, string contentType)
        {
            Id = id;
            ContentType = contentType;
        }
    }
}
