namespace Dorvorio.Shared.Models.API.Content
{
    public class ContentDto
    {
        public string id { get; set; }
        public string contentType { get; set; }
        /// <summary>
        /// contentType under the name the search queries use for it ("ContentType"); not part of
        /// the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ContentType => contentType;
        /// <summary>
        /// Typed as object, so any JSON value, including null, is accepted as is.
        /// </summary>
        public object url { get; set; }
        public FileDto[] files { get; set; }
        /// <summary>
        /// Deserializes as a plain DateTime with no time-zone conversion done here.
        /// </summary>
        public System.DateTime lastExecutionTime { get; set; }
        public object trigger { get; set; }
        public bool isPublished { get; set; }
        public bool isPublic { get; set; }
    }
}
