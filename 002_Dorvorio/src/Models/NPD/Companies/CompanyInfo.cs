namespace Dorvorio.Models.NPD.Companies
{
    /// <summary>
    /// Contact and profile details of a company, read from JSON by property name.
    /// </summary>
    public class CompanyInfo : ICompanyInfo
    {
        public string CompanyLongName { get; set; }
        public string CompanyShortName { get; set; }
        public string HomesiteUrl { get; set; }
        public string HistoryFreeText { get; set; }
        public Address[] Addresses { get; set; }

        /// <summary>
        /// An empty record, also used by the JSON reader before it sets the properties.
        /// </summary>
        public CompanyInfo()
        {
            CompanyLongName = string.Empty;
            CompanyShortName = string.Empty;
            HomesiteUrl = string.Empty;
            HistoryFreeText = string.Empty;
            Addresses = new Address[0];
        }
    }
}
