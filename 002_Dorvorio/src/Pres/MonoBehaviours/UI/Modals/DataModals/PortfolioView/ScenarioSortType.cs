/*
 * Scenario sort keys: name, creation date or author; Name is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public enum ScenarioSortType
    {
        Name,
        DateCreated,
        Author
    }
}
