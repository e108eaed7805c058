namespace Dorvorio.Shared.Models.API.Content.Ownership
{
    /// <summary>
    /// A licensee in wire form: the company and its share.
    /// </summary>
    public class GenericLicenseeDto
    {
        public string CompanyName { get; set; }
        public double CompanyShare { get; set; }
    }
}
