using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorvorio.Core.Watchables;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// A list that raises OnValueChanged after each change of its content, and calls the optional
    /// per-item hooks when an item enters or leaves the list.
    /// </summary>
    public class WatchableList<T> : IWatchable, IList<T>, IReadOnlyList<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly Action<T> _onAdded;
        private readonly Action<T> _onRemoved;

        /// <summary>
        /// Raised after the content of the list has changed.
        /// </summary>
        public Action OnValueChanged { get; set; }

        public WatchableList()
        {
        }

        /// <summary>
        /// The hooks are called for each item added to or removed from the list; either may be null.
        /// </summary>
        public WatchableList(Action<T> onAdded, Action<T> onRemoved)
        {
            _onAdded = onAdded;
            _onRemoved = onRemoved;
        }

        /// <summary>
        /// Starts with the given items, without calling any listener.
        /// </summary>
        public WatchableList(IEnumerable<T> items)
        {
            if (items != null)
            {
                _items.AddRange(items);
            }
        }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => _items[index];
            set
            {
                var old = _items[index];
                _items[index] = value;
                _onRemoved?.Invoke(old);
                _onAdded?.Invoke(value);
                Notify();
            }
        }

        public void Add(T item)
        {
            _items.Add(item);
            _onAdded?.Invoke(item);
            Notify();
        }

        /// <summary>
        /// Adds the items and notifies once.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null) return;
            var added = items.ToArray();
            if (added.Length == 0) return;
            _items.AddRange(added);
            foreach (var item in added) _onAdded?.Invoke(item);
            Notify();
        }

        /// <summary>
        /// Inserts each item at its place in the sorted order (by the items' default comparer),
        /// and notifies once.
        /// </summary>
        public void AddRangeAlphabetically(IEnumerable<T> items)
        {
            if (items == null) return;
            var added = items.ToArray();
            if (added.Length == 0) return;
            foreach (var item in added)
            {
                _items.Insert(SortedIndexOf(_items, item), item);
            }
            foreach (var item in added) _onAdded?.Invoke(item);
            Notify();
        }

        /// <summary>
        /// Index after the last item that sorts before or equal to the given item.
        /// </summary>
        internal static int SortedIndexOf(List<T> list, T item)
        {
            var comparer = Comparer<T>.Default;
            int lo = 0, hi = list.Count;
            while (lo < hi)
            {
                var mid = (lo + hi) / 2;
                if (comparer.Compare(list[mid], item) <= 0) lo = mid + 1;
                else hi = mid;
            }
            return lo;
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            _onAdded?.Invoke(item);
            Notify();
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item)) return false;
            _onRemoved?.Invoke(item);
            Notify();
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            _onRemoved?.Invoke(item);
            Notify();
        }

        /// <summary>
        /// Removes every item that matches and notifies once if any did.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            var removed = _items.Where(i => match(i)).ToArray();
            if (removed.Length == 0) return 0;
            _items.RemoveAll(match);
            foreach (var item in removed) _onRemoved?.Invoke(item);
            Notify();
            return removed.Length;
        }

        /// <summary>
        /// Removes the items that are in the list and notifies once if any were.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            if (items == null) return;
            var removed = new List<T>();
            foreach (var item in items.ToArray())
            {
                if (_items.Remove(item)) removed.Add(item);
            }
            if (removed.Count == 0) return;
            foreach (var item in removed) _onRemoved?.Invoke(item);
            Notify();
        }

/// <summary>
        /// Runs the action on each item (over a snapshot, so the action may change the list).
        /// </summary>
        public void ForEach(Action<T> action)
        {
            foreach (var item in _items.ToArray()) action(item);
        }

        /// <summary>
        /// Empties the list; notifies only if it held items.
        /// </summary>
        public void Clear()
        {
            if (_items.Count == 0) return;
            var removed = _items.ToArray();
            _items.Clear();
            foreach (var item in removed) _onRemoved?.Invoke(item);
            Notify();
        }

        /// <summary>
        /// Replaces the content with the given items (sorted by the items' default comparer if
        /// alphabetically is set) and notifies. The per-item hooks are called for items that
        /// leave or enter the list.
        /// </summary>
        public void ReplaceAllWith(IEnumerable<T> items, bool alphabetically = false)
        {
            var newItems = items?.ToList() ?? new List<T>();
            if (alphabetically) newItems.Sort();
            var oldItems = _items.ToArray();
            _items.Clear();
            _items.AddRange(newItems);

            if (_onRemoved != null || _onAdded != null)
            {
                var newSet = new HashSet<T>(newItems);
                var oldSet = new HashSet<T>(oldItems);
                foreach (var item in oldItems)
                {
                    if (!newSet.Contains(item)) _onRemoved?.Invoke(item);
                }
                foreach (var item in newItems)
                {
                    if (!oldSet.Contains(item)) _onAdded?.Invoke(item);
                }
            }

            Notify();
        }

        /// <summary>
        /// Sorts the items and notifies.
        /// </summary>
        public void Sort(Comparison<T> comparison)
        {
            _items.Sort(comparison);
            Notify();
        }

        /// <summary>
        /// Sorts the items with the default comparer and notifies.
        /// </summary>
        public void Sort()
        {
            _items.Sort();
            Notify();
        }

        public List<T> FindAll(Predicate<T> match) => _items.FindAll(match);

        public bool Contains(T item) => _items.Contains(item);

        public int IndexOf(T item) => _items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Raises OnValueChanged.
        /// </summary>
        public void Notify()
        {
            OnValueChanged?.Invoke();
        }

        public void RemoveAllListeners()
        {
            OnValueChanged = null;
        }
    }
}
