/*
 * Enumerates list selection layouts: flex, vertical or grid; Flex is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public enum LayoutType
    {
        Flex,
        Vertical,
        Grid
    }
}
