/*
 * Gathers the map objects of every sub-layer registered for one data type and keeps summary flags
 * in step with them. AddLayer subscribes to a layer's events and pulls in its current objects.
 * Layer events then drive AddMapObjects and RemoveMapObjects, which update the local list, raise
 * the change callbacks and link each object to filter additions and removals. When HasMapObjects
 * turns true, filters are rebuilt from the saved user preferences, and when no objects remain all
 * filters are deleted. Loading state is tracked on its own, from contents that report through
 * NotifyLoadingContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Managers.ContentManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Layers;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MapObjects.Tags;
using Dorvorio.Shared.Models.Internal.DataManagement;
using Dorvorio.Pres.Input;
using Dorvorio.Startup;
using Dorvorio.Core.Filters;

namespace Dorvorio.Pres.Content
{
    public class DataTypeContent
    {
        public readonly DataType DataType;
        
        private readonly List<MapObject> _mapObjects = new();
        
        public readonly BoolWatchable HasMapObjects = new ();
        
        /// <summary>
        /// Raised with the batch passed to AddMapObjects, after the local list has been updated.
        /// </summary>
        public Action<IEnumerable<MapObject>> OnMapObjectsAdded;
        public Action<IEnumerable<MapObject>> OnMapObjectsRemoved;
        public Action OnMapObjectCollectionChanged { get; set; }

        public readonly BoolWatchable IsBeingFiltered = new ();

        public readonly BoolWatchable IsBeingCustomOverridden = new(false);

        public Action OnActiveMapObjectsChanged { get; set; }

        public readonly FilterCollection Filters;

        public IEnumerable<MapObject> MapObjects => _mapObjects;
        
        /// <summary>
        /// Counts are summed over the registered layers on each read rather than taken from
        /// _mapObjects, so they fall as soon as a layer leaves _layers.
        /// </summary>
        public int MapObjectCount => _layers.Select(l => l.MapObjectCount).Sum();
        public int ActiveMapObjectCount => _layers.Select(l => l.ActiveMapObjectCount).Sum();
        
        private readonly List<MapObjectSubLayer> _layers = new();
        
        public readonly BoolWatchable IsLoadingContent = new();
        /// <summary>
        /// Contents that reported loading and have not yet reported done; duplicates are kept out
        /// so one "done" call clears an entry.
        /// </summary>
        private readonly List<IContent> _relatedLoadingContents = new();
        
        private readonly WatchableList<IMapObjectIdentifier> _watchableList = new();

        /// <summary>
        /// Keeps the exact delegate instances subscribed per map object, because unsubscribing with
        /// a newly written lambda would not match and would leave the old handler attached.
        /// </summary>
        private readonly Dictionary<MapObject, (Action<PermissionFilterModel<bool, bool>> Added, Action<PermissionFilterModel<bool, bool>> Removed)> _filterHandlers = new();

        public DataTypeContent(DataType dataType)
        {
            DataType = dataType;
            
            // The second argument is true only for the five data types listed here and false for
            // every other type.
            Filters = new FilterCollection(this, dataType switch
            {
                DataType.Expenditures2024 => true,
                DataType.Expenditures2025 => true,
                DataType.Workflow => true,
                DataType.Project => true,
                DataType.PhotoBased => true,
                _ => false
            });

            // Filters are rebuilt from saved preferences each time this handler sees the value
            // become true, not when it becomes false.
            HasMapObjects.OnChanged += hasMapObjects =>
            {
                if(hasMapObjects)
                    InitializeFilters();
            };
        }

        /// <summary>
        /// For example, A starts, B starts, then A finishes: the list still holds B, so
        /// IsLoadingContent stays true until B reports done.
        /// </summary>
        public void NotifyLoadingContent(IContent content, bool isLoading)
        {
            if (isLoading)
            {
                if (!_relatedLoadingContents.Contains(content))
                    _relatedLoadingContents.Add(content);
            }
            else
            {
                _relatedLoadingContents.Remove(content);
            }
            
            RefreshIsLoading();
        }
        
        private void RefreshIsLoading()
        {
            IsLoadingContent.Value = _relatedLoadingContents.Any();
        }

        private void RefreshHasMapObjects()
        {
            HasMapObjects.Value = _layers.Any(l => l.HasDrawData);
        }

        private void RefreshIsBeingFiltered()
        {
            IsBeingFiltered.Value = _layers.Any(l => l.IsBeingFiltered);
        }

        private void RefreshIsBeingCustomOverridden()
        {
            IsBeingCustomOverridden.Value = _layers.Any(l => l.MapObjectCustomOverrideIds.Any());
        }

        private void AddMapObjects(IEnumerable<MapObject> mapObjects)
        {
            // The list is updated before the callbacks fire, so handlers reading MapObjects
            // already see the new objects.
            _mapObjects.AddRangeAlphabetically(mapObjects);

            OnMapObjectCollectionChanged?.Invoke();
            OnMapObjectsAdded?.Invoke(mapObjects);
            
            Filters.TrySetInitialSettings();

            // Each object first gets the ids of the filters that already exist, legacy and new,
            // and then stays subscribed so later new-style filter changes update its ids.
            foreach (var mapObject in mapObjects)
            {
                mapObject.AddFilterIds(Filters.IdsLegacy);
                mapObject.AddFilterIds(Filters.IdsNew);

                //Subscribe to future filter additions
                Action<PermissionFilterModel<bool, bool>> onFilterAdded = filter => mapObject.AddFilterId(filter.ContentId);
                Action<PermissionFilterModel<bool, bool>> onFilterRemoved = filter => mapObject.RemoveFilterId(filter.ContentId);
                Filters.OnFilterAddedNew += onFilterAdded;
                Filters.OnFilterRemovedNew += onFilterRemoved;
                _filterHandlers[mapObject] = (onFilterAdded, onFilterRemoved);
            }
        }

        private void RemoveMapObjects(IEnumerable<MapObject> mapObjects)
        {
            foreach (var mapObject in mapObjects)
            {
                _mapObjects.Remove(mapObject);
                
                // Objects with no stored handlers are still removed from the list; only the filter
                // subscriptions depend on this lookup.
                if (_filterHandlers.TryGetValue(mapObject, out var handlers))
                {
                    Filters.OnFilterAddedNew -= handlers.Added;
                    Filters.OnFilterRemovedNew -= handlers.Removed;
                    _filterHandlers.Remove(mapObject);
                }
            }
                
            OnMapObjectCollectionChanged?.Invoke();
            OnMapObjectsRemoved?.Invoke(mapObjects);

            // MapObjectCount is summed over the remaining layers, so after the last layer is gone
            // this reaches zero and the flag is cleared and every filter is deleted.
            if (MapObjectCount <= 0)
            {
                HasMapObjects.Value = false;
                Filters.DeleteAllFilters();
            }
        }
        
        public void AddLayer(MapObjectSubLayer layer)
        {
            // Guards against subscribing the same layer twice, which would make every later event
            // count double.
            if (_layers.Contains(layer))
                return;
            
            _layers.Add(layer);
            
            layer.OnMapObjectsAdded += AddMapObjects;
            layer.OnMapObjectsRemoved += RemoveMapObjects;
            layer.HasDrawData.OnValueChanged += RefreshHasMapObjects;
            layer.IsBeingFiltered.OnValueChanged += RefreshIsBeingFiltered;
            layer.OnActiveMapObjectsChanged += DirtyActiveMapObjects;
            layer.MapObjectCustomOverrideIds.OnValueChanged += RefreshIsBeingCustomOverridden;
            
            // Objects the layer already holds are added straight away, because the subscriptions
            // above only catch later changes.
            AddMapObjects(layer.MapObjects);
            RefreshHasMapObjects();
            
            // A layer that goes inactive or is being deleted removes itself, which also drops its
            // objects.
            layer.OnOverrideInactive += () => RemoveLayer(layer);
            layer.OnDeleting += () => RemoveLayer(layer);
        }

        private void RemoveLayer(MapObjectSubLayer layer)
        {
            // The layer leaves _layers before its objects are removed, so the count check in
            // RemoveMapObjects no longer includes it.
            _layers.Remove(layer);
            
            layer.OnMapObjectsAdded -= AddMapObjects;
            layer.OnMapObjectsRemoved -= RemoveMapObjects;
            layer.HasDrawData.OnValueChanged -= RefreshHasMapObjects;
            layer.IsBeingFiltered.OnValueChanged -= RefreshIsBeingFiltered;
            layer.OnActiveMapObjectsChanged -= DirtyActiveMapObjects;
            layer.MapObjectCustomOverrideIds.OnValueChanged -= RefreshIsBeingCustomOverridden;
            
            RemoveMapObjects(layer.MapObjects);
            RefreshHasMapObjects();
        }

        private void DirtyActiveMapObjects()
        {
            // The callback is scheduled under an id built from the data type name, so several
            // layer changes map to the same id rather than to one id per layer.
            InputHandler.Instance.CallNextFrameId($"{DataType}_activeMapObjects",
                () => OnActiveMapObjectsChanged?.Invoke());
        }
        
        private void InitializeFilters()
        {
            // Filters are initialized before any saved settings are applied; the method returns
            // early when this data type has no saved settings or no available specs.
            Filters.InitializeFilters();
            
            var filterSet = ApplicationSettings.UserPreferences.FilterSettings;

            if (filterSet.Settings == null || !filterSet.Settings.TryGetValue(DataType, out var setting))
                return;

            if (!setting.HasSettings)
                return;

            var availableSpecs = FilterManager.Instance.CurrentAvailableFiltersSpec.Where(f => f.DataType == DataType).ToList();

            if (availableSpecs.Count == 0)
            {
                Debug.LogWarning($"No filters available for {DataType} in initialize filters");
                return;
            }
            
            foreach (var settings in setting.AdvanceFilterSettings)
            {
                // A saved filter whose id is not among the available specs for this data type is
                // skipped.
                var existingSpec = availableSpecs.FirstOrDefault(f => f.ContentId == settings.Key);
                if (existingSpec == null)
                    continue;
                // Each saved filter is added to the collection first, and its stored value is
                // applied after that.
                var filter = new FilterModelCustom(existingSpec, this);
                Filters.AddFilter(filter);

                filter.SetValue(settings.Value.Value);
            }
        }

        /// <summary>
        /// The callback gets false when no new-style filter has this id; otherwise the result is
        /// left to the collection.
        /// </summary>
        public void DeleteFilter(Guid filterId, Action<bool> isFilterDeleted)
        {
            var filter = Filters.AllNew.FirstOrDefault(f => f.ContentId == filterId);
            
            if (filter == null)
            {
                isFilterDeleted?.Invoke(false);
                return;
            }
            
            Filters.DeleteFilter(filter, isFilterDeleted);
        }
        
        public WatchableList<IMapObjectIdentifier> GetWatchableList()
        {
            // The same list instance is refilled from the current objects on every call, so
            // earlier callers keep a reference that is updated as well.
            _watchableList.ReplaceAllWith(_mapObjects, false);

            return _watchableList;
        }

        /// <summary>
        /// Reads each layer's objects directly, so lookups below see every registered layer and not
        /// only _mapObjects.
        /// </summary>
        public IEnumerable<MapObject> AllMapObjects => _layers.SelectMany(l => l.MapObjects);

        public MapObject FindById(Guid id) => AllMapObjects.FirstOrDefault(m => m.ContentId.Equals(id));

        /// <summary>
        /// Uses string equality, so the match is ordinal and case-sensitive, and the first match
        /// found is returned.
        /// </summary>
        public MapObject FindByName(string name) => AllMapObjects.FirstOrDefault(m => m.Name.Value.Equals(name));
    }
}
