/*
 * Serializable form of a data set's source name, file name, description and owning provider.
 * ToObject rebuilds the domain DataSetInfo and wraps the owner in a new DataProviderWrapper, which
 * starts that provider's logo fetch. Equality and the hash code use SourceName, FileName and Owner
 * only. Two DTOs that differ only in Description or OwnerName are therefore equal.
 */
using System;
using Dorvorio.Core.DataLayer;
using Dorvorio.Shared.Models.API.Content;
using Dorvorio.Shared.Models.Generic.DataSource;
using Newtonsoft.Json;

namespace Dorvorio.Models.DataSourceLayer
{
    public class DataSetInfoDto : IEquatable<DataSetInfoDto>
    {
        public string SourceName;
        public string FileName;
        public string Description;
        public DataProviderDto Owner;
        public string OwnerName;

        [JsonConstructor]
        public DataSetInfoDto(string sourceName, string fileName, DataProviderDto ownerDataData, string description)
        {
            SourceName = sourceName;
            FileName = fileName;
            Owner = ownerDataData;
            Description = description;
        }

        public DataSetInfoDto(DataSetInfo info)
        {
            SourceName = info.SourceName;
            FileName = info.FileName;
            Description = info.Description;
            // Copies the owner's raw provider into a fresh DTO, so info.Owner must be non-null
            // here.
            Owner = new DataProviderDto(info.Owner.DataProvider);
            OwnerName = info.OwnerName;
        }

        public DataSetInfo ToObject()
        {
            // A DTO without an Owner yields a wrapper around DataProvider.Empty instead of a null
            // owner.
            DataProvider owner = DataProvider.Empty;
            if (Owner != null)
                owner = Owner.ToNiceObject();

            return new DataSetInfo(SourceName, FileName, new DataProviderWrapper(owner), Description)
            { OwnerName = OwnerName };
        }

        public bool Equals(DataSetInfoDto other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The static object.Equals treats two null Owners as equal and otherwise defers to
            // Owner's own Equals.
            return SourceName == other.SourceName && FileName == other.FileName && Equals(Owner, other.Owner);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataSetInfoDto)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Prime-multiply combine: for field hashes a, b and c the result is
                // ((a*397)^b)*397^c. Null fields count as 0, and overflow wraps inside unchecked.
                return ((SourceName != null ? SourceName.GetHashCode() : 0) * 397 ^
                        (FileName != null ? FileName.GetHashCode() : 0)) * 397 ^ (Owner != null ? Owner.GetHashCode() : 0);
            }
        }
    }
}
