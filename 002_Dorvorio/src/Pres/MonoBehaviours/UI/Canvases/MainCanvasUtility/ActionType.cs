namespace Dorvorio.Pres.MonoBehaviours.UI.Canvases.MainCanvasUtility
{
    /// <summary>
    /// Kind of action a main canvas message offers.
    /// </summary>
    public enum ActionType
    {
        None,
        OpenFolder,
        Error
    }
}
