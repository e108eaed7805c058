/*
 * Portfolio view tabs: production, economics, emissions, and reserves and resources.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public enum TabType
    {
        Production,
        Economics,
        Emissions,
        ReservesAndResources
    }
}
