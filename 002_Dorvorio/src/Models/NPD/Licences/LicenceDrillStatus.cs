namespace Dorvorio.Models.NPD.Licences
{
    /// <summary>
    /// Whether a licence's drilling obligation is met.
    /// </summary>
    public class LicenceDrillStatus : ILicenceDrillStatus
    {
        public string LicenceName { get; set; }
        public string Status { get; set; }

        public LicenceDrillStatus(string licenceName, string status)
        {
            LicenceName = licenceName;
            Status = status;
        }
    }
}
