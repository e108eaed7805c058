namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// Material style given to a tool line renderer by ToolsManager.InitLineRenderer.
    /// </summary>
    public enum LineRendererMaterialType
    {
        Solid,
        Dotted
    }
}
