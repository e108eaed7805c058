/*
 * Exposes a content item's editable data source as a map-object main layer whose children are
 * MapObjectSubLayer instances mirroring the data source's sub-layers. The constructor subscribes
 * to the data source's update events and runs both syncs once. SyncLayers passes AddSubLayer and
 * RemoveSubLayer as callbacks to SyncCollection against _registeredDataLayers. Each child's
 * HasDrawData change calls RefreshHasMapObjects, which sets this layer's own HasDrawData. The
 * inactive override is then derived from that flag and the content's loading state.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Content;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;

namespace Dorvorio.Pres.Layers
{
    public class MapObjectMainLayer : MainLayer
    {
        /// <summary>
        /// Exact, case-sensitive name match; it decides in GetIsOverrideInactive whether activity
        /// depends on draw data alone.
        /// </summary>
        public bool IsPolygonLayer => Name == "Custom polygons";

        /// <summary>
        /// Cast throws if any child is not a MapObjectSubLayer, and a new array is built on every
        /// access.
        /// </summary>
        public MapObjectSubLayer[] ChildMapObjectLayers => ChildLayers.Cast<MapObjectSubLayer>().ToArray();

        /// <summary>
        /// Flattened lazily, so each enumeration rebuilds the child array and walks the children in
        /// order.
        /// </summary>
        public IEnumerable<MapObject> AllMapObjects =>
            ChildMapObjectLayers.SelectMany(layer => layer?.MapObjects);

        public override LayerType Type => LayerType.MapObject;

        /// <summary>
        /// Data-layer sub-layers that already have a child here; it is the reference list for
        /// syncing and the guard in RemoveSubLayer.
        /// </summary>
        private readonly List<Dorvorio.Core.DataLayer.SubLayer> _registeredDataLayers = new List<Dorvorio.Core.DataLayer.SubLayer>();

        public MapObjectMainLayer(EditableMainLayerSettings settings, IContent content) : 
            base(content.ContentId, content.ContentName, settings, content)
        {
            // Data sources that are not editable get no subscriptions and no children from this
            // constructor.
            if (content.GetDataSource() is IEditableDataSource dataSource)
            {
                dataSource.OnUpdated += SyncByDataSource;
                dataSource.OnLoadedDataUpdated += SyncLayers;
                // Both run once now so the name and children match the current data source without
                // waiting for an event.
                SyncByDataSource(dataSource);
                SyncLayers(dataSource);
            }
            RefreshIsOverrideInactive();
        }

        private void SyncByDataSource(IEditableDataSource dataSource) =>
            Settings.LayerName = dataSource.Name;

        private void SyncLayers(IEditableDataSource dataSource) =>
            dataSource.SubLayers.Cast<Dorvorio.Core.DataLayer.SubLayer>().SyncCollection(_registeredDataLayers, AddSubLayer, RemoveSubLayer);
        
        /// <summary>
        /// Returns the first match in child order, then in each child's list order, using ordinal
        /// case-sensitive string equality.
        /// </summary>
        public MapObject FindByName(string name) => AllMapObjects.FirstOrDefault(m => m.Name.Value.Equals(name));

        public MapObject FindById(System.Guid id) => AllMapObjects.FirstOrDefault(m => m.ContentId.Equals(id));

        public void AddSubLayer(Dorvorio.Core.DataLayer.SubLayer subLayer)
        {
            MapObjectSubLayer child = new MapObjectSubLayer(subLayer, this);
            // Subscribed before registration so any later draw-data change in the child updates
            // this layer's flag.
            child.HasDrawData.OnValueChanged += RefreshHasMapObjects;
            RegisterAddedLayer(child);
            // Recorded only after the child exists, so RemoveSubLayer can find a matching child
            // for it.
            _registeredDataLayers.Add(subLayer);
        }

        public void RemoveSubLayer(Dorvorio.Core.DataLayer.SubLayer subLayer)
        {
            // Sub-layers that were never added or were already removed are ignored.
            if (!_registeredDataLayers.Remove(subLayer)) return;
            
            // Matched by ContentId, which the child took from the data layer in its constructor.
            var mapObjectSubLayer = ChildLayers.FirstOrDefault(l => l.ContentId.Equals(subLayer.ContentId)) as MapObjectSubLayer;
            if (mapObjectSubLayer == null) return;
            
            // Unsubscribed before DeleteLayer, which disposes the child and clears its watchable
            // listeners.
            mapObjectSubLayer.HasDrawData.OnValueChanged -= RefreshHasMapObjects;
            UnRegisterAddedLayer(mapObjectSubLayer);
            mapObjectSubLayer.DeleteLayer();
        }

        protected override bool GetIsOverrideInactive()
        {
            var content = Content;
            var state = content.State;
            
            bool GetIsActive()
            {
                if (IsPolygonLayer)
                    return HasDrawData;
                // Non-polygon layers stay active while content exists or loading has left
                // NotInitialized, even if no child has draw data yet.
                return HasDrawData || state.HasContent || state.Loading.Value is not ContentLoadingState.NotInitialized;
            }

            return !GetIsActive();
        }

        /// <summary>
        /// True when at least one child has draw data; children with false and true give true, all
        /// false gives false.
        /// </summary>
        protected void RefreshHasMapObjects() => HasDrawData.Value = ChildMapObjectLayers.FirstOrDefault(l => l.HasDrawData) != null;
    }
}
