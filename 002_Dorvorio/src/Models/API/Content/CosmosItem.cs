using System;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using UnityEngine;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// An item found in the document store (Cosmos), listed where the user picks an asset; read
    /// from the items' ContentType, ContentId, DataType and Name, and tagged with the data source
    /// and sublayer that hold it.
    /// </summary>
    public class CosmosItem : MapObjectIdentifier
    {
        [JsonConstructor]
        public CosmosItem(string contentType, string contentId, string dataType, string name)
            : base(name, Guid.TryParse(contentId, out var id) ? id : Guid.Empty, contentType,
                Enum.TryParse(dataType, true, out DataType type) ? type : default)
        {
        }

        /// <summary>The item's name.</summary>
        public string Name => NameRef;

        /// <summary>The data source that holds the item, once set.</summary>
        public string DataSourceName { get; private set; }

        /// <summary>The sublayer that holds the item, once set.</summary>
        public string SublayerName { get; private set; }

        /// <summary>The data source's icon, once set.</summary>
        public Sprite DataSourceIcon { get; private set; }

        /// <summary>Records the data source and sublayer that hold the item.</summary>
        public void SetSublayerInfo(string dataSourceName, string sublayerName, Sprite dataSourceIcon)
        {
            DataSourceName = dataSourceName;
            SublayerName = sublayerName;
            DataSourceIcon = dataSourceIcon;
        }
    }
}
