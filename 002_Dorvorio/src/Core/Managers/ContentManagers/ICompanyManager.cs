namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// The companies' data.
    /// </summary>
    public interface ICompanyManager
    {
    }
}
