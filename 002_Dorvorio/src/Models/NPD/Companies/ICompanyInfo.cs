/*
 * Settable company profile data: names, homesite URL, free-text history and address records.
 */
namespace Dorvorio.Models.NPD.Companies
{
    public interface ICompanyInfo
    {
        string CompanyLongName { get; set; }
        string CompanyShortName { get; set; }
        string HomesiteUrl { get; set; }
        string HistoryFreeText { get; set; }
        Address[] Addresses { get; set; }
    }
}
