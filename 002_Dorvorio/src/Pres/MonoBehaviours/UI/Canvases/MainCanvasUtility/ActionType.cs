namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility
{
    /// <summary>
    /// Kind of action a main canvas message offers.
    /// </summary>
    public enum ActionType
    {
        None,
        OpenFolder,
        Error,

        /// <summary>The message offers to try the failed action again.</summary>
        Retry
    }
}
