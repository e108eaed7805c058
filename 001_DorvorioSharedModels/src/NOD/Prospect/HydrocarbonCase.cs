namespace Dorvorio.Shared.Models.NOD.Prospect
{
    /// <summary>
    /// NotSet is last, so default(HydrocarbonCase) is Oil.
    /// </summary>
    public enum HydrocarbonCase
    {
        Oil,
        Gas,
        OilAndGas,
        Other,
        NotSet
    }
}
