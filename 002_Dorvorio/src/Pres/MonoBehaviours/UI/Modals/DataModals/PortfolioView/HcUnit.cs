namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    /// <summary>
    /// Hydrocarbon unit: a rate (kboepd) or a volume (millSm3oe).
    /// </summary>
    public enum HcUnit
    {
        kboepd,
        millSm3oe,

        /// <summary>
        /// Thousand barrels per day, a rate like kboepd.
        /// </summary>
        KBBLPD
    }
}
