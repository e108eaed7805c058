namespace Dorvorio.Shared.Models.Generic.Countries
{
    /// <summary>
    /// The country a licence, application or prospect belongs to; stored by name.
    /// </summary>
    public enum Country
    {
        NotSet,
        Norway
    }
}
