/*
 * Holds the map objects of one data-layer sub-layer and keeps their counts and filter state in
 * step. AddMapObjects and RemoveAndDeleteMapObjects change the watchable list and then raise the
 * added or removed callbacks. The constructor chains both callbacks into
 * OnMapObjectCollectionChanged, which recounts and schedules an active-object recount. That
 * recount is deferred to a later frame through InputHandler, keyed by content id, and its result
 * sets IsBeingFiltered. ColorableAttribute is built when the data layer's state reaches Loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.DataLayer;
using Dorvorio.Core.Managers.AppManagers;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.IO.DataSources;
using Dorvorio.Pres.Input;
using Dorvorio.Pres.MapObjects;
using Dorvorio.Pres.MonoBehaviours.UI.Modals.DataModals.ColorEditor;
using Dorvorio.Pres.Attributes;

namespace Dorvorio.Pres.Layers
{
    public class MapObjectSubLayer : SubLayer
    {
        public IEnumerable<MapObject> MapObjects => _mapObjects;

        public Action<IEnumerable<MapObject>> OnMapObjectsAdded { get; set; }
        public Action<IEnumerable<MapObject>> OnMapObjectsRemoved { get; set; }
        public Action OnMapObjectCollectionChanged { get; set; }

        public Action OnActiveMapObjectsChanged { get; set; }

        private readonly WatchableList<MapObject> _mapObjects = new WatchableList<MapObject>();
        public readonly BoolWatchable IsBeingFiltered = new BoolWatchable();
        
        /// <summary>
        /// Stays false until the data layer has loaded and ColorableAttribute exists.
        /// </summary>
        public bool HasAttributes => ColorableAttribute?.HasAttributes ?? false;

        public int AttributesCount =>
            HasAttributes ? ColorableAttribute.AttributeWithPresetColor.Length : 0;

        public ColorableAttribute ColorableAttribute { get; private set; }

        public readonly WatchableList<Guid> MapObjectCustomOverrideIds = new WatchableList<Guid>();

        public int MapObjectCount => _mapObjectCount;
        public int ActiveMapObjectCount => _activeMapObjectCount;
        /// <summary>
        /// Incremented once per added object and never decreased on removal, so it counts additions
        /// over the layer's life.
        /// </summary>
        public int MapObjectCreationOrder { get; private set; }
        private int _mapObjectCount;
        private int _activeMapObjectCount;

        public readonly string ContentType = null;
        /// <summary>
        /// Reused on every removal call; OnMapObjectsRemoved handlers receive this same list, which
        /// is cleared at the start of the next removal.
        /// </summary>
        private readonly List<MapObject> _removedCache = new List<MapObject>();

        public MapObjectSubLayer(Dorvorio.Core.DataLayer.SubLayer dataLayer, MapObjectMainLayer parent) : 
            base(dataLayer.Name, dataLayer.ContentId, parent, dataLayer.DataTypeInfo.Type)
        {
            // Keeps the settings name in step with later renames of the data layer.
            dataLayer.OnUpdated += () =>
            {
                Settings.Name = dataLayer.Name;
            };
            // Adding and removing both end in OnMapObjectCollectionChanged, so counts refresh on
            // either path.
            OnMapObjectsAdded += _ => OnMapObjectCollectionChanged?.Invoke();
            ContentType = dataLayer.DataTypeInfo.ContentType;
            OnMapObjectsRemoved += _ => OnMapObjectCollectionChanged?.Invoke();
            OnMapObjectCollectionChanged += () =>
            {
                CountMapObjects();
                DirtyActiveMapObjects();
            };
            // Filtered means some objects are inactive: 10 objects with 7 active sets it true, 10
            // of 10 sets it false.
            OnActiveMapObjectsChanged += () =>
            {
                IsBeingFiltered.Value = !(_activeMapObjectCount == _mapObjectCount);
            };
            // Every transition to Loaded builds a fresh ColorableAttribute, replacing any earlier
            // one.
            dataLayer.State.OnChanged += TryGetColorAttributes;
            RefreshIsOverrideInactive();
        }

        private void TryGetColorAttributes(LoadingState state)
        {
            if (state is LoadingState.Loaded)
                ColorableAttribute = new ColorableAttribute(this);
        }
        
        public MapObject FindByName(string name) => MapObjects.FirstOrDefault(m => m.Name.Value.Equals(name));

        public MapObject FindById(System.Guid id) => MapObjects.FirstOrDefault(m => m.ContentId.Equals(id));

        public void AddMapObjects(params IEnumerable<MapObject> mapObjects)
        {
            // Materialised once so the input is enumerated only a single time, and arrays pass
            // through without copying.
            var mapObjectCollection = mapObjects as MapObject[] ?? mapObjects.ToArray();
            
            if (!mapObjectCollection.HasContent()) return;
            
           _mapObjects.AddRangeAlphabetically(mapObjectCollection);

            foreach (var m in mapObjectCollection)
            {
                // Each object's active toggle schedules a deferred recount of active objects.
                m.IsActive.OnValueChanged += DirtyActiveMapObjects;
                // A data-type mismatch is only logged; the object stays in the list.
                if (m.DataType != DataType)
                    Debug.LogError($"Added {m.Name} ({m.DataType}) to layer {Name} ({DataType}), this is not supported and might cause issues");
                
                m.OnAssignedToLayer?.Invoke();
                MapObjectCreationOrder++;
            }

            // The constructor's handler chain also recounts; the direct call below keeps counts
            // correct even if the handler property is reassigned.
            OnMapObjectsAdded?.Invoke(mapObjectCollection);
            CountMapObjects();
        }

        public void RemoveAndDeleteMapObjects(params IEnumerable<MapObject> mapObjects)
        {
            _removedCache.Clear();
            
            foreach (var ptl in mapObjects)
            {
                // Each object is disposed whether or not it was in the list; objects that were not
                // found are only logged.
                var wasSuccesss = _mapObjects.Remove(ptl);
                ptl.Dispose();

                if (wasSuccesss)  _removedCache.Add(ptl);
                else Debug.LogError($"Failed removing {ptl.Name} from layer: {Name}");
            }

            // No callback and no recount when nothing was actually removed.
            if (_removedCache.Count == 0) return;
            
            OnMapObjectsRemoved?.Invoke(_removedCache);

            CountMapObjects();
            DirtyActiveMapObjects();
        }

        private void CountMapObjects()
        {
            _mapObjectCount = _mapObjects.Count;
            // Changing HasDrawData refreshes the inactive override in SubLayer and the parent's
            // RefreshHasMapObjects.
            HasDrawData.Value = _mapObjectCount > 0;
        }

        private void CountActiveMapObjects()
        {
            _activeMapObjectCount = MapObjects.Count(m => m.IsActive);
        }

        private void DirtyActiveMapObjects()
        {
            // The count and the event run on a later frame, so ActiveMapObjectCount and
            // IsBeingFiltered can lag the list until then.
            InputHandler.Instance.CallNextFrameId($"{ContentId}_activeMapObjects", () =>
            {
                CountActiveMapObjects();
                OnActiveMapObjectsChanged?.Invoke();
            });
        }
        
        protected override bool GetIsOverrideInactive()
        {
            MapObjectMainLayer parentAsMapObject = Parent as MapObjectMainLayer;
            var state = Parent.Content.State;
            
            bool GetIsActive()
            {
                // Children of the polygon layer depend only on their own draw data, matching the
                // parent's rule.
                if (parentAsMapObject is {IsPolygonLayer: true})
                    return HasDrawData;

                return HasDrawData || state.HasContent || state.Loading.Value is not ContentLoadingState.NotInitialized;
            }

            return !GetIsActive();
        }

        /// <summary>
        /// Disposes every object and empties the list without raising removal callbacks or
        /// refreshing counts.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (MapObject mapObject in _mapObjects)
            {
                mapObject.Dispose();
            }
            _mapObjects.Clear();
            Debug.Log("Disposed and cleared MapObject layer " + Name);
        }
    }
}
