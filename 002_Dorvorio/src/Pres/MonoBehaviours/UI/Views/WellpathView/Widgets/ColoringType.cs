/*
 * Widget colouring by nothing, depth or welltop source; None is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public enum ColoringType
    {
        None,
        Depth,
        WelltopSource
    }
}
