/*
 * Production profile layouts: import, info panel, or moving a profile set.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Panels.InformationPanel.Attachments
{
    public enum ProdLayoutType
    {
        Import,
        InfoPanel,
        MoveProfileSet
    }
}
