namespace Dorvorio.Core.Managers.AppManagers
{
    /// <summary>
    /// The look of a tool's line: a solid color or the dotted line material.
    /// </summary>
    public enum LineRendererMaterialType
    {
        Solid,
        Dotted
    }
}
