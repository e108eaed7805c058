namespace Dorvorio.Shared.Models.Generic.Assets
{
    /// <summary>
    /// Whether a licence is granted (a production licence) or applied for.
    /// </summary>
    public enum LicenceType
    {
        Production,
        Application
    }
}
