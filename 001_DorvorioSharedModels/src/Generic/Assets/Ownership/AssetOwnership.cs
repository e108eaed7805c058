using System;
using System.Collections.Generic;
using Dorvorio.Shared.Models.Generic.AuditInfo;
using Dorvorio.Shared.Models.Generic.DataSource;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;

namespace Dorvorio.Shared.Models.Generic.Assets.Ownership
{
    /// <summary>
    /// An asset's ownership in one ownership set: the asset it refers to, the set (ParentSet), the
    /// data provider, and the licensees with their shares.
    /// </summary>
    public partial class AssetOwnership : IContentReference, IAuditable
    {
        public string ReferenceContentType { get; }
        public Guid ReferenceContentId { get; }
        public DataType ReferenceDataType { get; }
        public string ReferenceContentName { get; }
        public DataProvider DataProvider { get; }
        /// <summary>The data provider's name, or empty without one.</summary>
        public string Source => DataProvider?.Name ?? string.Empty;
        /// <summary>The content id of the ownership set this ownership belongs to.</summary>
        public Guid ParentSet { get; private set; }
        public List<GenericLicensee> Licensees { get; }
        public AuditInfo.AuditInfo AuditInfo { get; }
        /// <summary>The content id of this ownership.</summary>
        public Guid ContentId { get; }

        [JsonConstructor]
        public AssetOwnership(string referenceContentType, Guid referenceContentId, DataType referenceDataType,
            string referenceContentName, DataProvider dataProvider, Guid parentSet, List<GenericLicensee> licensees,
            AuditInfo.AuditInfo auditInfo, Guid contentId)
        {
            ReferenceContentType = referenceContentType;
            ReferenceContentId = referenceContentId;
            ReferenceDataType = referenceDataType;
            ReferenceContentName = referenceContentName;
            DataProvider = dataProvider;
            ParentSet = parentSet;
            Licensees = licensees ?? new List<GenericLicensee>();
            AuditInfo = auditInfo;
            ContentId = contentId;
        }

        /// <summary>
        /// Makes the ownership belong to the set.
        /// </summary>
        public void AssignParentSet(OwnershipSet set)
        {
            ParentSet = set.ContentId;
        }
    }
}
