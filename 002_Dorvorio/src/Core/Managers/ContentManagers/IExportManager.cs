namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// A manager that exports its contents.
    /// </summary>
    public interface IExportManager
    {
    }
}
