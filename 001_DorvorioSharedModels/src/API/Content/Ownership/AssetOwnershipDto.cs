/*
 * Converts an AssetOwnership into a form made of strings and DTOs, and back again. The constructor
 * writes the ids and the data type as text and copies each licensee as a company name and share
 * pair. ToNiceObject parses those strings and rebuilds the domain object, so a round trip keeps
 * every field as long as the strings still parse.
 */
using System;
using System.Linq;
using Dorvorio.Shared.Models.Generic.Assets.Ownership;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.API.Content.Ownership
{
    /// <summary>
    /// An asset ownership in wire form: ids and the data type as text, licensees as company and
    /// share.
    /// </summary>
    public class AssetOwnershipDto
    {
        public string ReferenceContentType { get; set; }
        public string ReferenceContentId { get; set; }
        public string ReferenceDataType { get; set; }
        public string ReferenceContentName { get; set; }
        public DataProviderDto DataProvider { get; set; }
        public Guid ParentSet { get; set; }
        public GenericLicenseeDto[] Licensees { get; set; }
        public AuditInfoDto AuditInfo { get; set; }
        public string ContentId { get; set; }

        public AssetOwnershipDto() { }

        public AssetOwnershipDto(AssetOwnership source)
        {
            ReferenceContentType = source.ReferenceContentType;
            // Guid.ToString gives the 36-character hyphenated form, which Guid.TryParse in
            // ToNiceObject reads back.
            ReferenceContentId = source.ReferenceContentId.ToString();
            // The enum is written by member name so that Enum.TryParse can read it back; a name it
            // cannot match comes back as the enum default.
            ReferenceDataType = source.ReferenceDataType.ToString();
            ReferenceContentName = source.ReferenceContentName;
            // A missing provider or audit info stays null here, and the null-conditional calls in
            // ToNiceObject keep it null on the way back.
            DataProvider = source.DataProvider != null ? new DataProviderDto(source.DataProvider) : null;
            ParentSet = source.ParentSet;
            Licensees = source.Licensees
                .Select(l => new GenericLicenseeDto { CompanyName = l.CompanyName, CompanyShare = l.CompanyShare })
                .ToArray();
            AuditInfo = source.AuditInfo != null ? new AuditInfoDto(source.AuditInfo) : null;
            ContentId = source.ContentId.ToString();
        }

        /// <summary>
        /// Ids that do not parse become Guid.Empty and an unknown data type the enum default.
        /// </summary>
        public AssetOwnership ToNiceObject()
        {
            Guid.TryParse(ReferenceContentId, out Guid referenceContentId);
            Guid.TryParse(ContentId, out Guid contentId);
            Enum.TryParse(ReferenceDataType, out DataType dataType);
            // A null Licensees array, which is what JSON without that field yields, becomes an
            // empty list instead of throwing inside Select.
            return new AssetOwnership(
                ReferenceContentType,
                referenceContentId,
                dataType,
                ReferenceContentName,
                DataProvider?.ToNiceObject(),
                ParentSet,
                (Licensees ?? Array.Empty<GenericLicenseeDto>()).Select(l => new GenericLicensee(l)).ToList(),
                AuditInfo?.ToNiceObject(),
                contentId);
        }
    }
}
