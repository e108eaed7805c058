namespace Dorvorio.Models.NPD.Companies
{
    /// <summary>
    /// One address of a company in the company info JSON; nothing reads its parts yet.
    /// </summary>
    public class Address
    {
    }
}
