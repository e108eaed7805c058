using System;
using System.Collections.Generic;
using Dorvorio.Core.PermissionHandling;
using Dorvorio.Models.DataSourceLayer;
using UnityEngine;

namespace Dorvorio.Core.DataLayer
{
    /// <summary>
    /// A data source whose sublayers can be added, removed, renamed, loaded and unloaded. DataSource
    /// is the implementation the DataManager keeps.
    /// </summary>
    public interface IEditableDataSource : IDataSource, IPermissionObject
    {
        IEnumerable<DataSetInfo> UniqueDataSetInfos { get; }

        event Action<IEditableDataSource> OnUpdated;
        event Action<IEditableDataSource> OnLoadedDataUpdated;
        event Action<IEditableSublayer, IEnumerable<Guid>> OnDataAdded;
        event Action<IEditableSublayer, IEnumerable<Guid>> OnDataRemoved;

        void AddSubLayer(IEditableSublayer subLayer);
        void RemoveSubLayer(IEditableSublayer subLayer);
        void AddDataToSubLayer(IEditableSublayer layer, IEnumerable<Guid> contentIds, bool newlyImported);
        void Rename(string newName);
        void UpdateFromDto(DataSourceDto dto);
        bool CanLoad();
        bool CanUnload();
        void LoadAndDrawData(IEnumerable<IEditableSublayer> layers);
        void UnloadData(IEnumerable<IEditableSublayer> layers);
        /// <summary>
        /// Unloads the one layer.
        /// </summary>
        void UnloadData(IEditableSublayer layer) => UnloadData(new[] { layer });
        void UnloadAllData();
        IEnumerable<KeyValuePair<string, Texture2D>> GetSources();
    }
}
