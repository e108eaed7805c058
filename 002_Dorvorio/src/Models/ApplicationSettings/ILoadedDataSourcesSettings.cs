using System;
using System.Collections.Generic;

namespace Dorvorio.Models.ApplicationSettings
{
    /// <summary>
    /// The data sources loaded last, each with the ids of its loaded sublayers.
    /// </summary>
    public interface ILoadedDataSourcesSettings
    {
        Dictionary<Guid, List<Guid>> LoadedDataSources { get; }
    }
}
