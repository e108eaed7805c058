/*
 * Stored list of downloadable resources for a data provider and access level. ResourceListModelDto
 * holds groups, one ResourceListDto per content type, and each group holds files as ResourceDto
 * name and download URL pairs. Storage metadata fields sit alongside.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    public class ResourceListModelDto
    {
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        public string  DataProviderName { get; set; }
        public string  DataProviderId { get; set; }
        public string AccessLevel { get; set; }
        public ResourceListDto[] ResourceList { get; set ; }
        public string id { get; set; }
       
        public int TenantId { get; set; }
       
        public string FileName { get; set; }
       
        public string _rid { get; set; }
       
        public string _self { get; set; }
       
        public string _etag { get; set; }
       
        public string _attachments { get; set; }
       
        public int _ts { get; set; }
    }

    /// <summary>
    /// One group of the list: every file under one content type.
    /// </summary>
    public class ResourceListDto
    {
        public string ContentType { get; set; }
        public ResourceDto[] Resource { get; set; }
    }

    public class ResourceDto
    {
        public string FileName { get; set; }
        public string DownloadUrl { get; set; }
    }
}
