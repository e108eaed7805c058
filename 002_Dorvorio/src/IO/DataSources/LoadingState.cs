namespace Dorvorio.IO.DataSources
{
    /// <summary>
    /// Loading state of a sublayer. Values after NotInitialized count as loaded or loading.
    /// </summary>
    public enum LoadingState
    {
        NotStarted,
        NotInitialized,
        Loading,
        Loaded
    }
}
