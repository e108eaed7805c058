/*
 * Enumerates None, Single, SingleAndNone and Multiple selection modes; None is the default.
 */
namespace Dorvorio.Pres.MonoBehaviours.UI.Components.ListSelectionInput
{
    public enum SelectionType
    {
        None,
        Single,
        SingleAndNone,
        Multiple,
    }
}
