/*
 * Plot layout modes: custom, vertically fitted or flex; Custom is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Views.WellpathView.Plotting
{
    public enum LayoutType
    {
        Custom,
        VerticalFitted,
        Flex,
    }
}
