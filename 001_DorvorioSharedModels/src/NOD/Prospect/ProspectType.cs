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
        NotSet,

        /// <summary>
        /// The type an APA application gives its prospects when the stored type is not recognised
        /// (the median, P50, case).
        /// </summary>
        P50
    }
}
