namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// How a primitive query compares its property with its value; NotInUse for joins.
    /// </summary>
    public enum ComparisonOperator
    {
        Equal,
        NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,
        In,
        NotInUse
    }
}
