namespace Dorvorio.Shared.Models.NOD.Prospect
{
    /// <summary>
    /// NotSet is last, so default(ProspectType) is Discovery.
    /// </summary>
    public enum ProspectType
    {
        Discovery,
        Prospect,
        Lead,
        NotSet
    }
}
