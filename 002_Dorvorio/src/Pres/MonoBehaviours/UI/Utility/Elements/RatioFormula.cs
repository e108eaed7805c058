/*
 * How a ratio value is formed: none, a ratio, or a difference.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Utility.Elements
{
    public enum RatioFormula
    {
        None,
        Ratio,
        Difference
    }
}
