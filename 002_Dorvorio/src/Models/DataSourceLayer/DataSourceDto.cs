/*
 * Describes a data source with its sublayers. The constructor replaces a null name, description or
 * sublayer list with an empty value, which Equals relies on when it calls Name.Equals and
 * Description.Equals. Two DTOs are equal when id, name and description match and their sublayers
 * hold the same total number of content ids, for example 3+2 against 5. UpdatedOn is not compared.
 * Hashing uses ContentId only, which stays consistent because equal DTOs share an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Models.DataSourceLayer
{
    public class DataSourceDto : IEquatable<DataSourceDto>
    {
        public Guid ContentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime UpdatedOn { get; set; }
        public List<SubLayerDto> SubLayers { get; }

        public DataSourceDto(Guid contentId, string name, string description, DateTime updatedOn,
            List<SubLayerDto> subLayers)
        {
            ContentId = contentId;
            Name = name ?? "";
            Description = description ?? "";
            UpdatedOn = updatedOn;
            SubLayers = subLayers ?? new List<SubLayerDto>();
        }

        public bool Equals(DataSourceDto other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Flattens every sublayer's content list to count all ids across the source.
            var contentCount = SubLayers.SelectMany(x => x.LayerContent).Count();
            var otherContentCount = other.SubLayers.SelectMany(x => x.LayerContent).Count();
            return ContentId.Equals(other.ContentId) && Name.Equals(other.Name) &&
                   Description.Equals(other.Description) && contentCount.Equals(otherContentCount);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DataSourceDto)obj);
        }

        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
    }
}
