/*
 * Depth axis choice, MD or TVD; MD is the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView
{
    public enum DepthScale
    {
        MD,
        TVD
    }
}
