/*
 * Adapts a licence licensee to the company core shape: both names take the licensee's long name,
 * the organization number is zero, operator status comes from the licensee, and it is always
 * marked a current licensee.
 */
using Dorvorio.Models.NPD.Licences;
namespace Dorvorio.Core.Companies
{
	public class CompanyCoreFromLicenceLicencee : ICompanyCore
	{
		public string OperatorName { get; }
		public string ShortName { get; }
		public int OrganizationNumber { get; }
		public NationCode NationCode { get; }
		public bool CurrentlyLicenceOperator { get; }
		public bool FormerLicenceOperator { get; }
		public bool CurrentlyLicenceLicencee { get; }
		public bool FormerLicenceLicencee { get; }

		public int NpdId { get; }
		
		public CompanyCoreFromLicenceLicencee(ILicenceLicensee licencee)
		{
			OperatorName = licencee.CompanyLongName;
			ShortName = licencee.CompanyLongName;
			OrganizationNumber = 0;
			CurrentlyLicenceOperator = licencee.IsOperator;
			CurrentlyLicenceLicencee = true;
		}
	}
}
