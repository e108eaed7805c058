namespace Dorvorio.Shared.Models.API.Content.SearchFilter
{
    /// <summary>
    /// How a query node combines with its siblings.
    /// </summary>
    public enum LogicalOperator
    {
        And,
        Or
    }
}
