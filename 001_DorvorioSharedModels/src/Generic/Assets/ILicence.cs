using Dorvorio.Shared.Models.Generic.Countries;
using Dorvorio.Shared.Models.Internal.DataManagement;

namespace Dorvorio.Shared.Models.Generic.Assets
{
    /// <summary>
    /// A licence (granted or applied for): its name, id, operator, country and kind.
    /// </summary>
    public interface ILicence : IContentModel
    {
        string Name { get; }
        int ObjectId { get; }
        string Operator { get; }
        Country CountryCode { get; }
        LicenceType LicenceType { get; set; }
    }
}
