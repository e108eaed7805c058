namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Stratigraphy data.
    /// </summary>
    public interface IStratigraphyManager
    {
    }
}
