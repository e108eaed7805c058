/*
 * Holds one ownership share, kept as both a text form and a double that the constructor stores
 * side by side without checking that they agree.
 */
namespace Dorvorio.Shared.Models.JALLATOR
{
    public class JallatorOwnership
    {
        public string VelvoTiaame;
        public string NpdName;
        public string CompanyShareAsText;
        public double CompanyShare;

        public JallatorOwnership(string velvoTiaame, string npdName, string companyShareAsText, double companyShare)
        {
            VelvoTiaame = velvoTiaame;
            NpdName = npdName;
            CompanyShareAsText = companyShareAsText;
            CompanyShare = companyShare;
        }
    }
}
