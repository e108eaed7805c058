namespace Dorvorio.Pres.MonoBehaviours.UI.Components
{
    /// <summary>
    /// A table view layout with one item per row, stacked vertically. Subclasses set up new row
    /// uis in OnItemUiInstantiated and per-item state in OnItemUiInitialized.
    /// </summary>
    public abstract class AbstractVerticalTableViewLayout<TItem, TItemUi> : AbstractTableViewLayout<TItem, TItemUi>
        where TItemUi : TableViewRow<TItem>
    {
    }
}
