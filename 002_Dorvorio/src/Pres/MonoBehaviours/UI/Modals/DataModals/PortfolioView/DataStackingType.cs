namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    /// <summary>
    /// Grouping used when stacking portfolio data.
    /// </summary>
    public enum DataStackingType
    {
        Company,
        Profile,
        Asset,
        Phase,

        /// <summary>
        /// Unstacked lines, stacking by licensee, and the scenario and results views.
        /// </summary>
        Linear,
        Licensee,
        Scenario,
        Results,
    }
}
