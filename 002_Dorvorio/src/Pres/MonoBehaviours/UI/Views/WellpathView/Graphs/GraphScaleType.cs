/*
 * Graph value scale: linear or logarithmic; Linear is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Graphs
{
    public enum GraphScaleType
    {
        Linear,
        Logarithmic
    }
}
