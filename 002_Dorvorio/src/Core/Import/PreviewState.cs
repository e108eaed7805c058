namespace Dorvorio.Core.Import
{
    /// <summary>
    /// How an import preview is shown.
    /// </summary>
    public enum PreviewState
    {
        None,
        Small,
        Editable,
        Uploading,
        TextOnly
    }
}
