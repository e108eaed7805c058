using System;
using Dorvorio.Models.Wellpath;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// Loads wellpaths from the cloud; OnWellpathLoaded reports each one loaded.
    /// </summary>
    public interface IWellpathManager
    {
        void GetWellpathFromCloud(Guid id);
        Action<IWellpathRaw> OnWellpathLoaded { get; set; }
    }
}
