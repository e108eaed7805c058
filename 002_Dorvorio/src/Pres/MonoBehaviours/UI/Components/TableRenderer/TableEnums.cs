namespace Dorvorio.Pres.MonoBehaviours.UI.Components.TableRenderer
{
    /// <summary>
    /// Sort direction of a table column; None for unsorted.
    /// </summary>
    public enum ColumnSortDirection
    {
        None,
        Up,
        Down
    }

    /// <summary>
    /// What a table shows: its rows, or why there are none.
    /// </summary>
    public enum TableStatus
    {
        Rendering,
        NoData,
        NoRows,
        NoVisibleColumns
    }
}
