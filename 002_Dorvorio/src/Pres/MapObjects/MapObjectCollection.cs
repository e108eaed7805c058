/*
 * Keeps a list of map objects, optionally merged from child collections, and exposes watchable
 * counts derived from it. Add and Remove update the list, hook or unhook each object's IsActive,
 * and then raise OnAdded or OnRemoved with the batch. The counts are not updated at once; they are
 * recomputed on the next frame through InputHandler. AddCollection copies a child's objects into
 * this list and then follows the child's later OnAdded and OnRemoved events, so changes flow
 * upward. Dispose drops the listeners first and then clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Utils.Collections;
using Dorvorio.Core.Watchables;
using Dorvorio.Pres.Input;

namespace Dorvorio.Pres.MapObjects
{
    public class MapObjectCollection :
        AbstractEnumerable<MapObject>, IDisposable
    {
        public Action<IEnumerable<MapObject>> OnAdded, OnRemoved;
        public Action OnCollectionChanged, OnActiveChanged;

        private readonly List<MapObjectCollection> _childCollections = new();
        private readonly List<MapObject> _mapObjects = new();

        /// <summary>
        /// These are set only by the Refresh methods, a frame after a change, so reading them
        /// straight after Add or Remove gives the old values.
        /// </summary>
        public readonly BoolWatchable HasMapObjects = new(), IsBeingFiltered = new();
        public readonly IntWatchable TotalCount = new(), ActiveCount = new();

        private readonly Guid _id = Guid.NewGuid();

        public MapObjectCollection()
        {
            // True whenever some objects are inactive; e.g. 10 total with 7 active gives true, and
            // it goes back to false once all 10 are active again.
            void RefreshIsBeingFiltered() => IsBeingFiltered.Value = TotalCount.Value != ActiveCount.Value;

            // This calls whatever OnCollectionChanged holds when the total changes, including
            // handlers assigned to OnCollectionChanged after construction.
            TotalCount.OnValueChanged += () => OnCollectionChanged?.Invoke();
            TotalCount.OnValueChanged += RefreshIsBeingFiltered;
            ActiveCount.OnValueChanged += RefreshIsBeingFiltered;
        }

        public override IEnumerator<MapObject> GetEnumerator() => _mapObjects.GetEnumerator();

        public void Add(MapObject mapObject)
        {
            Add(new[] { mapObject });
        }

        public void Add(IEnumerable<MapObject> mapObjects)
        {
            // Materializes the input once, so a lazy sequence is not enumerated twice and the same
            // array is handed to OnAdded.
            var addedArray = mapObjects as MapObject[] ?? mapObjects.ToArray();
            _mapObjects.AddRange(addedArray);
            foreach (var o in addedArray)
            {
                // Any later change of an object's IsActive schedules a recount of active objects
                // and an OnActiveChanged call on the next frame.
                o.IsActive.OnValueChanged += DirtyActiveCount;
                o.IsActive.OnValueChanged += DirtyActiveMapObjectsChanged;
            }
            // An empty batch raises no event and schedules no refresh, though the loop above has
            // already run over nothing.
            if (addedArray.Length == 0) return;
            OnAdded?.Invoke(addedArray);
            DirtyAll();
        }

        public void AddCollection(MapObjectCollection collection)
        {
            _childCollections.Add(collection);
            Add(collection);
            // Later batches added to or removed from the child arrive here as Add and RemoveRange
            // calls, so this collection keeps mirroring the child.
            collection.OnAdded += Add;
            collection.OnRemoved += RemoveRange;
        }

        public bool Remove(MapObject mapObject)
        {
            return Remove(new[] { mapObject });
        }

        private void RemoveRange(IEnumerable<MapObject> mapObjects)
        {
            Remove(mapObjects);
        }

        public bool Remove(IEnumerable<MapObject> mapObjects)
        {
            var objects = mapObjects as MapObject[] ?? mapObjects.ToArray();
            var removed = false;
            foreach (var o in objects)
            {
                // removed ends true if at least one object was in the list; detaching handlers
                // from an object that was never added does nothing.
                if (_mapObjects.SwapRemove(o) && !removed) removed = true;
                o.IsActive.OnValueChanged -= DirtyActiveCount;
                o.IsActive.OnValueChanged -= DirtyActiveMapObjectsChanged;
            }
            if (objects.Length == 0) return removed;
            OnRemoved?.Invoke(objects);
            DirtyAll();
            return removed;
        }

        public void RemoveCollection(MapObjectCollection collection)
        {
            _childCollections.Remove(collection);
            Remove(collection);
            collection.OnAdded -= Add;
            collection.OnRemoved -= RemoveRange;
        }

        /// <summary>
        /// The key combines this instance's Guid with the name, so scheduled refreshes of different
        /// collections never share a key.
        /// </summary>
        private void Dirty(string id, Action action)
        {
            InputHandler.Instance.CallNextFrameId($"{_id}_{id}", action);
        }

        private void DirtyAll()
        {
            DirtyHasMapObjects();
            DirtyTotalCount();
            DirtyActiveCount();
        }

        private void DirtyHasMapObjects() => Dirty("hasMapObjects", RefreshHasMapObjects);
        private void DirtyTotalCount() => Dirty("totalCount", RefreshTotalCount);
        private void DirtyActiveCount() => Dirty("activeCount", RefreshActiveCount);

        private void DirtyActiveMapObjectsChanged()
        {
            Dirty("activeChanged", () => OnActiveChanged?.Invoke());
        }

        /// <summary>
        /// Reads each child's HasMapObjects as it stands, which may itself still be waiting for
        /// that child's own next-frame refresh.
        /// </summary>
        private void RefreshHasMapObjects() =>
            HasMapObjects.Value = _mapObjects.Count > 0 || _childCollections.Any(c => c.HasMapObjects);

        private void RefreshTotalCount() =>
            TotalCount.Value = _mapObjects.Count;

        private void RefreshActiveCount() =>
            ActiveCount.Value = _mapObjects.Count(m => m.IsActive);

        public void Clear()
        {
            // Remove copies the list to an array before iterating, so passing the live list works
            // while its items are being removed.
            Remove(_mapObjects);
            foreach (var c in _childCollections.ToArray()) // needs to copy to be able to loop over it while it's being modified
            {
                RemoveCollection(c);
            }
        }

        /// <summary>
        /// Listeners are dropped before Clear, so the removal it performs raises no OnRemoved and
        /// the count refreshes it schedules notify no one.
        /// </summary>
        public void Dispose()
        {
            OnAdded = null;
            OnRemoved = null;
            OnCollectionChanged = null;
            HasMapObjects.RemoveAllListeners();
            TotalCount.RemoveAllListeners();
            ActiveCount.RemoveAllListeners();
            Clear();
        }
        
    }
}
