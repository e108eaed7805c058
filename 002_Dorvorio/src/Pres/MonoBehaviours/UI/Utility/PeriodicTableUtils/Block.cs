/*
 * Periodic table blocks S, D, P and F, with None as the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.PeriodicTableUtils
{

    public enum Block
    {
        None,
        S,
        D,
        P,
        F
    }
}
