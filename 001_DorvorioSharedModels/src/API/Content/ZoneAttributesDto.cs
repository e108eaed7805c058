/*
 * Zone attribute values attached to a referenced content item, with the zone case and source. All
 * ids are held as strings.
 */
namespace Dorvorio.Shared.Models.API.Content
{
    using System.Collections.Generic;
    
    public class ZoneAttributesDto
    {
        public string ReferenceDataType { get; set; }
        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceContentName { get; set; }
        public string ContentId { get; set; }
        public string ZoneCase { get; set; }
        public string Source { get; set; }
        public List<Generic.ZoneAttributes.ZoneAttribute> ZoneAttributeValues { get; set; }
    }
}
