/*
 * A licence name paired with a drilling status string.
 */
namespace Dorvorio.Models.NPD.Licences
{
    public interface ILicenceDrillStatus
    {
        string LicenceName { get; set; }
        string Status { get; set; }
    }
}
