/*
 * Response shape read with Newtonsoft.Json. The JSON "result" field maps to SurfaceResult, and the
 * other members bind by their own names.
 */
using Dorvorio.Shared.Models.Surfaces;
using Newtonsoft.Json;

namespace Dorvorio.Surfaces {
    public class SurfaceDataForContentModel
    {
        [JsonProperty("result")]
        public SurfaceResult SurfaceResult { get; set; }
        public object targetUrl { get; set; }
        public bool success { get; set; }
        public object error { get; set; }
        public bool unAuthorizedRequest { get; set; }
        public bool __abp { get; set; }
    }
}
