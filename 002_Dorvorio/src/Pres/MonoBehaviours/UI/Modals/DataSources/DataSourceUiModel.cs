/*
 * Holds UI state for one data source: its row height, its expansion and filter flags, and one
 * LayerUiModel per sub-layer. The layer list is rebuilt from the source's sub-layers on
 * construction and after every OnUpdated event, until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Pres.MonoBehaviours.UI.Modals.DataSources
{
    public class DataSourceUiModel : IDisposable
    {
        public readonly IEditableDataSource DataSource;

        /// <summary>
        /// Row height, starting at 28; layout code listens for changes to it.
        /// </summary>
        public readonly FloatWatchable UiHeight = new(28);
        public bool IsExpanded;
        public bool IsSubLayersExpanded;
        public bool IsVisibleByFilters;
        public bool ShowEmptyLayers;
        public bool IsFavorite;
        public readonly List<LayerUiModel> LayerModels = new();

        /// <summary>
        /// Starts true, so permissions are treated as needing a refresh.
        /// </summary>
        public bool PermissionsDirty = true;

        public DataSourceUiModel(IEditableDataSource dataSource)
        {
            DataSource = dataSource;
            dataSource.OnUpdated += SyncLayers;
            SyncLayers(dataSource);
        }

        private void SyncLayers(IEditableDataSource dataSource)
        {
            // Callbacks for SyncCollection: a new layer gets a fresh model, and a removed layer
            // loses the model with the same ContentId, which does nothing when none matches.
            dataSource.SubLayers.SyncCollection(LayerModels.Select(m => m.Layer),
                layer => LayerModels.Add(new(layer)),
                layer => LayerModels.Remove(LayerModels.FirstOrDefault(m => m.Layer.ContentId == layer.ContentId)),
                layer =>
                {
                    // A replaced layer gets a new model at the end of the list, so its toggle
                    // state is recomputed from its object count.
                    LayerModels.Remove(LayerModels.FirstOrDefault(m => m.Layer.ContentId == layer.ContentId));
                    LayerModels.Add(new LayerUiModel(layer));
                }
            );
        }

        public void Dispose()
        {
            DataSource.OnUpdated -= SyncLayers;
        }
    }

    public class LayerUiModel
    {
        public readonly IEditableSublayer Layer;
        public bool IsToggleOn;

        public LayerUiModel(IEditableSublayer layer)
        {
            Layer = layer;
            // Layers with objects start included; empty ones start excluded.
            IsToggleOn = layer.NumberOfObjects > 0;
        }
    }
}
