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
    }
}
