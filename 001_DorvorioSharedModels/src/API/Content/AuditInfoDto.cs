/*
 * Carries audit details (who created and last updated an item, and when) in a JSON-friendly form
 * and converts to and from the AuditInfo model. Null names arriving through the JSON constructor
 * become empty strings.
 */
using System;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content
{
    public class AuditInfoDto
    {
        public string CreatedBy;
        public DateTime DateCreated;
        public DateTime LastUpdated;
        public string LastUpdatedBy;

        [JsonConstructor]
        public AuditInfoDto(string createdBy, DateTime dateCreated, DateTime lastUpdated, string lastUpdatedBy)
        {
            CreatedBy = createdBy ?? "";
            DateCreated = dateCreated;
            LastUpdated = lastUpdated;
            LastUpdatedBy = lastUpdatedBy ?? "";
        }

        public AuditInfoDto(AuditInfo source)
        {
            if (source != null)
            {
                CreatedBy = source.CreatedBy;
                DateCreated = source.DateCreated;
                LastUpdated = source.DateUpdated;
                LastUpdatedBy = source.LastUpdatedBy;
            }
            else
            {
                // With no source, the dates span the widest possible range: created at
                // DateTime.MinValue, last updated at DateTime.MaxValue.
                CreatedBy = "";
                DateCreated = DateTime.MinValue;
                LastUpdated = DateTime.MaxValue;
                LastUpdatedBy = "";
            }
        }
        
        /// <summary>
        /// LastUpdated goes back into the model's updated date, the reverse of the source
        /// constructor's mapping.
        /// </summary>
        public AuditInfo ToNiceObject()
        {
            return new AuditInfo(CreatedBy, DateCreated, LastUpdated, LastUpdatedBy);
        }
    }
}
