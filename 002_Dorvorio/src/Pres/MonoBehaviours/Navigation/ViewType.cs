/*
 * Enumerates the main views: map, wellbore and document; Map is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.Navigation
{
    public enum ViewType
    {
        Map,
        Wellbore,
        Document
    }
}
