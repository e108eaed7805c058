namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// The discoveries' data.
    /// </summary>
    public interface IDiscoveryManager
    {
    }
}
