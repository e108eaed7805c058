namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// The licences' data.
    /// </summary>
    public interface ILicenceManager
    {
    }
}
