/*
 * Preferences tabs: filters, map, widgets, performance and screenshots.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.Preferences
{
    public enum Tab
    {
        Filters,
        Map,
        Widgets,
        Performance,
        Screenshots
    }
}
