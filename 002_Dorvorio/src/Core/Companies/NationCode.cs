namespace Dorvorio.Core.Companies
{
	/// <summary>
	/// The country a company is registered in (the registry's nation code). No code names a
	/// member yet, so a company whose nation is not known keeps the default value.
	/// </summary>
	public enum NationCode
	{
	}
}
