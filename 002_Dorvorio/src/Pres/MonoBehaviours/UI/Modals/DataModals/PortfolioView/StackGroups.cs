/*
 * Chooses between stacking all series and comparing profile sets.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.PortfolioView
{
    public enum StackGroups
    {
        StackAll,
        CompareProfileSets
    }
}
