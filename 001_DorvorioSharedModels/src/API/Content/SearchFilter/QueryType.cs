namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// The kind of a query node: the root, a single comparison, or a join of sub-queries.
    /// </summary>
    public enum QueryType
    {
        Initial,
        Primitive,
        Join
    }
}
