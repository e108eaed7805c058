/*
 * Carries an OwnershipSet over the wire and rebuilds it. Newtonsoft fills the get-only properties
 * through the JSON constructor, or they are copied from a domain set. ToNiceObject turns the
 * nested DTOs back into domain objects.
 */
using System;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.DataSource;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.API.Content.Ownership
{
    /// <summary>
    /// An ownership set in wire form, built and read back like ProfileSetDto.
    /// </summary>
    public class OwnershipSetDto
    {
        public string Name { get; }
        public string Description { get; }
        public Guid ContentId { get; }
        public string Source { get; }
        public DataProviderDto DataProvider { get; }
        public AuditInfoDto AuditInfo { get; }

        /// <summary>
        /// Newtonsoft matches these parameter names to the JSON properties without regard to case;
        /// this constructor is the only way the get-only properties get their values.
        /// </summary>
        [JsonConstructor]
        public OwnershipSetDto(string name, string description, Guid contentId, string source, DataProviderDto dataProvider, AuditInfoDto auditInfo)
        {
            Name = name;
            Description = description;
            ContentId = contentId;
            Source = source;
            DataProvider = dataProvider;
            AuditInfo = auditInfo;
        }

        /// <summary>
        /// A set without a data provider or audit info gets the empty ones.
        /// </summary>
        public OwnershipSetDto(OwnershipSet set)
        {
            Name = set.Name;
            Description = set.Description;
            ContentId = set.ContentId;
            DataProvider = new DataProviderDto(set.DataProvider ?? Generic.DataSource.DataProvider.Empty);
            // This reads the DataProvider property assigned on the line before, so the order
            // matters; a set without a provider takes the empty provider's Name as its source and
            // drops its own Source.
            Source = set.DataProvider != null ? set.Source : DataProvider.Name;
            AuditInfo = new AuditInfoDto(set.AuditInfo ?? Generic.AuditInfo.AuditInfo.Empty);
        }

        public OwnershipSet ToNiceObject()
        {
            // Missing parts are replaced by the Empty instances, so the rebuilt set never holds a
            // null provider or null audit info.
            DataProvider dataProvider = DataProvider?.ToNiceObject() ?? Generic.DataSource.DataProvider.Empty;
            AuditInfo auditInfo = AuditInfo?.ToNiceObject() ?? Generic.AuditInfo.AuditInfo.Empty;
            return new OwnershipSet(Name, Description, ContentId, dataProvider, auditInfo);
        }
    }
}
