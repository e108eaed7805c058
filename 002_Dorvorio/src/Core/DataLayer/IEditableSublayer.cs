using System;
using System.Collections.Generic;
using Dorvorio.Models.DataSourceLayer;

namespace Dorvorio.Core.DataLayer
{
    /// <summary>
    /// A sublayer whose content ids can be added, removed and synced from the API. SubLayer is the
    /// implementation.
    /// </summary>
    public interface IEditableSublayer : ISubLayer, IDisposable
    {
        IEditableDataSource Parent { get; set; }

        event Action<IEnumerable<Guid>> OnDataAdded;
        event Action<IEnumerable<Guid>> OnDataRemoved;
        event Action OnUpdated;

        void AddContent(Guid id, bool newlyImported);
        void AddContent(IEnumerable<Guid> ids, bool newlyImported);
        void RemoveContent(Guid id);
        void RemoveContent(IEnumerable<Guid> ids);
        void Rename(string newName);
        void Sync(SubLayerDto dto);
        bool CanLoad();
        bool CanUnload();
    }
}
