/*
 * Saves and restores the loaded-data-sources settings under the storage key "DataModalSettings".
 * ToJson wraps the settings in LastUsedDataHistoryJson, whose map from Guid to Guid lists is the
 * stored form. ToNiceObject turns that map back into a LoadedDataSourcesSettings.
 */
using System;
using System.Collections.Generic;
using Dorvorio.IO.Serialization;
using Dorvorio.IO.ValueStorage;
using Dorvorio.Models.ApplicationSettings;

namespace Dorvorio.Core.Managers
{
    public class StoredDataSourceModalSettings : StoredObjectReference<ILoadedDataSourcesSettings, StoredDataSourceModalSettings.LastUsedDataHistoryJson>
    {
        
        public class LastUsedDataHistoryJson : ISerializable<ILoadedDataSourcesSettings>
        {
            public Dictionary<Guid, List<Guid>> LoadedData;

            public LastUsedDataHistoryJson() { }
            
            public LastUsedDataHistoryJson(ILoadedDataSourcesSettings source)
            {
                // A null source leaves LoadedData null instead of throwing.
                LoadedData = source?.LoadedDataSources;
            }

            public ILoadedDataSourcesSettings ToNiceObject()
            {
                return new LoadedDataSourcesSettings (LoadedData);
            }
        }

        public StoredDataSourceModalSettings(IValueStorage values) : base(values, "DataModalSettings") { }

        protected override LastUsedDataHistoryJson ToJson(ILoadedDataSourcesSettings value)
        {
            return new LastUsedDataHistoryJson(value);
        }
    }
}
