/*
 * JSON form of main layer settings, with the id kept as a string and the sublayers as
 * SubLayerSettingsJson. The constructor numbers sublayers by their position. ToNiceObject rebuilds
 * a MainLayerSettings and fills missing values with defaults.
 */
using System;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MonoBehaviours.Map.Content;

namespace Dorvorio.Models.DataSourceLayer
{
    public class MainLayerSettingsJson : ISerializable<IMainLayerSettings>
    {
        public string Name;
        public string ContentId;
        public int OrderIndex;
        public Guid LayerAbove;
        public Guid LayerBelow;
        public bool IsExpanded;
        public bool IsEditable;
        public bool IsEnabled;
        public SubLayerSettingsJson[] SubLayers;

        public MainLayerSettingsJson()
        {
        }

        public MainLayerSettingsJson(IMainLayerSettings info)
        {
            ContentId = info.ContentId.ToString();
            Name = info.LayerName;
            OrderIndex = info.OrderIndex;
            LayerAbove = info.LayerAbove;
            LayerBelow = info.LayerBelow;
            IsExpanded = info.IsExpanded;
            IsEditable = info.IsEditable;
            IsEnabled = info.IsEnabled;
            // A null sublayer sequence stays null; otherwise positions 0, 1, 2 and so on become
            // each sublayer's OrderIndex.
            SubLayers = info.SubLayers?.Select((x, index) => new SubLayerSettingsJson(x, index)).ToArray();
        }

        public IMainLayerSettings ToNiceObject()
        {
            // The cast keeps each converted sublayer typed as SubLayerSettings; a result of any
            // other type becomes null in the array.
            var subLayers = SubLayers?.Select(l => l.ToNiceObject() as SubLayerSettings).ToArray();

            // Writes the default back into this object's Name field as well.
            if (Name == null)
                Name = "Layer";

            // A missing, empty or unparsable id gets a fresh Guid, so converting such JSON twice
            // gives two different ids.
            var id = Guid.NewGuid();
            if (ContentId != null && !ContentId.Equals(string.Empty) && Guid.TryParse(ContentId, out var parsedId))
                id = parsedId;

            return new MainLayerSettings(id, Name, OrderIndex, IsExpanded, IsEditable, IsEnabled, subLayers)
            {
                LayerAbove = LayerAbove,
                LayerBelow = LayerBelow
            };
        }
    }
}
