/*
 * Enumerates hierarchy item kinds: asset or profile set; Asset is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView.Hierarchy
{
    public enum HierarchyType
    {
        Asset,
        ProfileSet
    }
}
