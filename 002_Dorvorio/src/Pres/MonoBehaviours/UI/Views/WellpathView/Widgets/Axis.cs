/*
 * Chart axis choice, X or Y; X is the zero default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Widgets
{
    public enum Axis
    {
        X,
        Y
    }
}
