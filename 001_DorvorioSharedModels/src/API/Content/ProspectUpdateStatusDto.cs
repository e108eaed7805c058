/*
 * Flat record of a prospect's update status: license, assignee, which kinds of info exist, where
 * the info came from, who checked it, and notes. Storage metadata fields (id, _rid, _self, _etag,
 * _attachments, _ts) sit beside them. Property names must match the JSON keys, including the
 * leading underscores.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System;
    
    public class ProspectUpdateStatusDto
    {
        public string ReferenceContentType { get; set; }
        /// <summary>
        /// Unlike the other ids, this one is a Guid, so the JSON must hold valid GUID text here.
        /// </summary>
        public System.Guid ReferenceContentId { get; set; }
        public string ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public string ProspectName { get; set; }
        public string License { get; set; }
        public string Assigned { get; set; }
        public bool HasQuickInfo { get; set; }
        public bool HasDeepInfo { get; set; }
        public bool HasImages { get; set; }
        /// <summary>
        /// UpdateStatus and InfoComesFrom are plain integers; no mapping to named values is defined
        /// here.
        /// </summary>
        public int UpdateStatus { get; set; }
        public int InfoComesFrom { get; set; }
        public string QualityControlledBy { get; set; }
        public string Notes { get; set; }
        public string ContentType { get; set; }
        public string ContentId { get; set; }
        
       public string id { get; set; }
       
       public int TenantId { get; set; }
       
       public string FileName { get; set; }
       
       public string _rid { get; set; }
       
       public string _self { get; set; }
       
       public string _etag { get; set; }
       
       public string _attachments { get; set; }
       
       public int _ts { get; set; }
    }
}
