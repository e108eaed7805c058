/*
 * Periodic table element categories; Unknown is last, so default(Category) is AlkaliMetal, not
 * Unknown.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{
    public enum Category
    {
        AlkaliMetal,
        AlkalineEarthMetal,
        TransitionMetal,
        BasicMetal,
        Metalloid,
        Nonmetal,
        Halogen,
        NobleGas,
        Lanthanide,
        Actinide,
        Unknown
    }
}
