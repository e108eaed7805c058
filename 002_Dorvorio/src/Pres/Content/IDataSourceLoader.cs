using System;
using System.Collections.Generic;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using GeoJSON.Net.Feature;

namespace Dorvorio.Pres.Content
{
    /// <summary>
    /// Fetches the features of a data source's sublayers and hands them to its content.
    /// </summary>
    public interface IDataSourceLoader
    {
        IEditableDataSource DataSource { get; }
        /// <summary>The sublayers being loaded or loaded.</summary>
        IEnumerable<IEditableSublayer> LoadedLayers { get; }
        SWatchable<ContentLoadingState> Loading { get; }

        /// <summary>Raised with each batch of features fetched and the sublayer they belong to.</summary>
        event Action<IEnumerable<Feature>, IEditableSublayer> OnDataAdded;
        event Action<LoadingProgress> OnLoadProgress;

        /// <summary>Runs the action once the source can be loaded.</summary>
        void CallOnSourceInitialized(Action action);
        void LoadData(IEnumerable<IEditableSublayer> layers);
        void UnloadAll();
    }
}
