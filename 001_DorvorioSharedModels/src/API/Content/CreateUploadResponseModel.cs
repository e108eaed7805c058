/*
 * Response to an upload call whose result is a string. It has the same shape as
 * DorvorioApiResponseEnvelope<string> plus the __abp flag.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    public class CreateUploadResponseModel
    {
        public string result { get; set; }
        public object targetUrl { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
        public bool __abp { get; set; }
    }
}
