namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// The licensees' data.
    /// </summary>
    public interface ILicenseeManager
    {
    }
}
