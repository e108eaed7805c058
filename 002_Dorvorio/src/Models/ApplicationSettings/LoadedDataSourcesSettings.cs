/*
 * Holds a list of Guids for each data source Guid, behind ILoadedDataSourcesSettings. Only the
 * parameterless constructor creates a new dictionary. The other two keep the instance they are
 * given, so later changes through either holder are visible to both.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using System;
using System.Collections.Generic;

namespace Dorvorio.Models.ApplicationSettings
{
    public class LoadedDataSourcesSettings : ILoadedDataSourcesSettings
    {
        public Dictionary<Guid, List<Guid>> LoadedDataSources { get; }

        public LoadedDataSourcesSettings()
        {
            LoadedDataSources = new Dictionary<Guid, List<Guid>>();
        }

        public LoadedDataSourcesSettings(Dictionary<Guid, List<Guid>> loadedData)
        {
            LoadedDataSources = loadedData;
        }

        public LoadedDataSourcesSettings(ILoadedDataSourcesSettings sourcesSettings)
        {
            LoadedDataSources = sourcesSettings.LoadedDataSources;
        }
    }
}
