using System;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.Core.DataLayer
{
    /// <summary>
    /// Where a sublayer's data came from: the source and file name, the provider that owns it and
    /// a description. Equal when source, file and owner match, like its dto.
    /// </summary>
    public class DataSetInfo : IEquatable<DataSetInfo>
    {
        public string SourceName { get; }
        public string FileName { get; }
        public string Description { get; }
        public DataProviderWrapper Owner { get; }
        /// <summary>The owner's name as typed, for sets whose provider is not known.</summary>
        public string OwnerName { get; set; }

        public DataSetInfo(string sourceName, string fileName, DataProviderWrapper owner, string description)
        {
            SourceName = sourceName;
            FileName = fileName;
            Owner = owner;
            Description = description;
        }

        public bool Equals(DataSetInfo other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return SourceName == other.SourceName && FileName == other.FileName && Equals(Owner, other.Owner);
        }

        public override bool Equals(object obj) => obj is DataSetInfo other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(SourceName, FileName, Owner);

        /// <summary>
        /// The owner's name, or the stored owner name when there is no owner or it has no name
        /// (the empty provider of a data set the user made).
        /// </summary>
        public string GetOwnerName() => string.IsNullOrEmpty(Owner?.Name) ? OwnerName : Owner.Name;
    }
}
