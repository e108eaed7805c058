namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// A query node that matches content whose geometry lies within the geometry given as value
    /// (GeoJSON text, or the "$VALUE$" placeholder until the filter's value is chosen).
    /// </summary>
    public class SpatialWithinQueryParameterDto : QueryParameterDto
    {
        /// <summary>The property that holds a content's geometry.</summary>
        public const string GEOMETRY_PROPERTY = "geometry";

        /// <summary>The comparison that tests for lying within.</summary>
        public const string WITHIN_OPERATOR = "ST_WITHIN";

        public SpatialWithinQueryParameterDto(string logicalOperator, object value)
            : base(logicalOperator, GEOMETRY_PROPERTY, WITHIN_OPERATOR, value)
        {
        }
    }
}
