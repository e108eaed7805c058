namespace Dorvorio.IO.DataSources
{
    /// <summary>
    /// Loading state of a content or data source.
    /// </summary>
    public enum ContentLoadingState
    {
        NotInitialized,
        Queued,
        Loading,
        Loaded,
        Unloaded
    }
}
