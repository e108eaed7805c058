/*
 * Runtime settings for a main map layer, holding its order and neighbouring layer ids, display
 * flags and sublayer settings. The content type is fixed as "LayerSettings", and ContentId can
 * only be set through a constructor. SubLayers exposes the same SubLayerSettings array as an
 * interface sequence, so it is null whenever that array is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.IO.Serialization;
using Dorvorio.Pres.Layers;
using Dorvorio.Shared.Models.Generic;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.MonoBehaviours.Map.Content;

namespace Dorvorio.Models.DataSourceLayer
{
    public class MainLayerSettings : IMainLayerSettings, IContentModel
    {
        public string LayerName { get; set; }
        public string ContentType => "LayerSettings";
        public Guid ContentId { get; }
        public int OrderIndex { get; set; }
        public Guid LayerAbove { get; set; }
        public Guid LayerBelow { get; set; }
        public bool IsExpanded { get; set; }
        public bool IsEditable { get; set; }
        public bool IsEnabled { get; set; }
        public IEnumerable<ISubLayerSettings> SubLayers => SubLayerSettings;
        public SubLayerSettings[] SubLayerSettings { get; set; }

        /// <summary>
        /// Leaves ContentId as Guid.Empty and SubLayerSettings null until properties are set.
        /// </summary>
        public MainLayerSettings()
        {
        }

        /// <summary>
        /// Each sublayer's order is rewritten from its position in copy.SubLayers. LayerAbove and
        /// LayerBelow are copied from the source.
        /// </summary>
        public MainLayerSettings(IMainLayerSettings copy)
            : this(copy.ContentId, copy.LayerName, copy.OrderIndex, copy.IsExpanded, copy.IsEditable, copy.IsEnabled,
                copy.SubLayers.Select((l, index) => new SubLayerSettings(l, index)).ToArray())
        {
            LayerAbove = copy.LayerAbove;
            LayerBelow = copy.LayerBelow;
        }

        /// <summary>
        /// Stores the given array itself, so later changes to that array show through
        /// SubLayerSettings and SubLayers.
        /// </summary>
        public MainLayerSettings(Guid contentId, string name, int orderIndex, bool isExpanded, bool idEditable,
            bool isEnabled, Dorvorio.Pres.MonoBehaviours.Map.Content.SubLayerSettings[] subLayers)
        {
            ContentId = contentId;
            LayerName = name;
            OrderIndex = orderIndex;
            IsExpanded = isExpanded;
            IsEditable = idEditable;
            IsEnabled = isEnabled;
            SubLayerSettings = subLayers;
        }
    }
}
