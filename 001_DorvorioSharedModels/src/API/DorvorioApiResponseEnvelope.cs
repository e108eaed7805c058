/*
 * Generic API response wrapper: the payload is in result, typed by T, with success, error and
 * authorization status beside it.
 */
namespace Dorvorio.Shared.Models.API
{
    public class DorvorioApiResponseEnvelope<T>
    {
        public T result { get; set; }
        public object targetUrl { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
    }

}
