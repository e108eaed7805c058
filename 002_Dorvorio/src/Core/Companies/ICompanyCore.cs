namespace Dorvorio.Core.Companies
{
	/// <summary>
	/// The core facts of a company as the company views use them: its names, organisation number,
	/// nation, public registry id, and whether it is or was a licence operator or licensee.
	/// </summary>
	public interface ICompanyCore
	{
		string OperatorName { get; }
		string ShortName { get; }
		int OrganizationNumber { get; }
		NationCode NationCode { get; }
		bool CurrentlyLicenceOperator { get; }
		bool FormerLicenceOperator { get; }
		bool CurrentlyLicenceLicencee { get; }
		bool FormerLicenceLicencee { get; }
		int NpdId { get; }
	}
}
