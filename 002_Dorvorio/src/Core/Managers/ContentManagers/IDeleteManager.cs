using System;
using System.Collections.Generic;

namespace Dorvorio.Core.Managers.ContentManagers
{
    /// <summary>
    /// A manager that deletes several of its contents at once.
    /// </summary>
    public interface IDeleteManager
    {
        void DeleteMultiple(List<Guid> ids, Action<bool, string> onFinished);
    }
}
