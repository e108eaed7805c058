using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// An ordered list whose items can be moved around. OnOrderChanged follows a move,
    /// OnCollectionChanged follows an add or remove (OnAdded and OnRemoved per item), and
    /// OnAnyChange follows either.
    /// </summary>
    public class RearrangableList<T> : IReadOnlyList<T>
    {
        private readonly List<T> _items;

        /// <summary>
        /// Raised after items have been moved.
        /// </summary>
        public Action OnOrderChanged { get; set; }

        /// <summary>
        /// Raised after items have been added or removed.
        /// </summary>
        public Action OnCollectionChanged { get; set; }

        /// <summary>
        /// Raised after any move, add or remove.
        /// </summary>
        public Action OnAnyChange { get; set; }

        /// <summary>
        /// Raised for each item added.
        /// </summary>
        public Action<T> OnAdded { get; set; }

        /// <summary>
        /// Raised for each item removed.
        /// </summary>
        public Action<T> OnRemoved { get; set; }

        public RearrangableList()
        {
            _items = new List<T>();
        }

        /// <summary>
        /// Starts with a copy of the given items, in their order.
        /// </summary>
        public RearrangableList(IEnumerable<T> items)
        {
            _items = items?.ToList() ?? new List<T>();
        }

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public int IndexOf(T item) => _items.IndexOf(item);

        public void Add(T item)
        {
            Add(item, _items.Count);
        }

        /// <summary>
        /// Adds the item at the start or the end.
        /// </summary>
        public void Add(T item, Order order)
        {
            Add(item, order == Order.First ? 0 : _items.Count);
        }

        /// <summary>
        /// Inserts the item at the index (clamped to the list).
        /// </summary>
        public void Add(T item, int index)
        {
            index = Math.Max(0, Math.Min(index, _items.Count));
            _items.Insert(index, item);
            OnAdded?.Invoke(item);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Appends the items in their order and notifies once.
        /// </summary>
        public void AddRangeLast(IEnumerable<T> items)
        {
            var added = items?.ToArray() ?? new T[0];
            if (added.Length == 0) return;
            _items.AddRange(added);
            foreach (var item in added) OnAdded?.Invoke(item);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Puts the item at the index in place of the one there; nothing is raised when it is the
        /// same item.
        /// </summary>
        public void AssignItemAtIndex(T item, int index)
        {
            var old = _items[index];
            if (EqualityComparer<T>.Default.Equals(old, item)) return;
            _items[index] = item;
            OnRemoved?.Invoke(old);
            OnAdded?.Invoke(item);
            RaiseCollectionChanged();
        }

        public bool Remove(T item)
        {
            var index = _items.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            var item = _items[index];
            _items.RemoveAt(index);
            OnRemoved?.Invoke(item);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Removes every item; notifies only if there were any.
        /// </summary>
        public void ClearCollection()
        {
            if (_items.Count == 0) return;
            var removed = _items.ToArray();
            _items.Clear();
            foreach (var item in removed) OnRemoved?.Invoke(item);
            RaiseCollectionChanged();
        }

        /// <summary>
        /// Moves the item at fromIndex to toIndex, shifting the items between.
        /// </summary>
        public void MoveItem(int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex) return;
            if (fromIndex < 0 || fromIndex >= _items.Count) throw new ArgumentOutOfRangeException(nameof(fromIndex));
            toIndex = Math.Max(0, Math.Min(toIndex, _items.Count - 1));
            var item = _items[fromIndex];
            _items.RemoveAt(fromIndex);
            _items.Insert(toIndex, item);
            RaiseOrderChanged();
        }

        /// <summary>
        /// Moves the item to toIndex, shifting the items between; nothing happens if it is absent.
        /// </summary>
        public void MoveItem(T item, int toIndex)
        {
            var index = _items.IndexOf(item);
            if (index >= 0) MoveItem(index, toIndex);
        }

        /// <summary>
        /// Moves the item one place towards the start; nothing happens if it is first or absent.
        /// </summary>
        public void MoveUp(T item)
        {
            var index = _items.IndexOf(item);
            if (index > 0) MoveItem(index, index - 1);
        }

        /// <summary>
        /// Moves the item one place towards the end; nothing happens if it is last or absent.
        /// </summary>
        public void MoveDown(T item)
        {
            var index = _items.IndexOf(item);
            if (index >= 0 && index < _items.Count - 1) MoveItem(index, index + 1);
        }

        /// <summary>
        /// Moves the item to the start of the list.
        /// </summary>
        public void MoveToFirst(T item)
        {
            var index = _items.IndexOf(item);
            if (index > 0) MoveItem(index, 0);
        }

/// <summary>
        /// Drops every listener.
        /// </summary>
        public void RemoveAllListeners()
        {
            OnOrderChanged = null;
            OnCollectionChanged = null;
            OnAnyChange = null;
            OnAdded = null;
            OnRemoved = null;
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void RaiseOrderChanged()
        {
            OnOrderChanged?.Invoke();
            OnAnyChange?.Invoke();
        }

        private void RaiseCollectionChanged()
        {
            OnCollectionChanged?.Invoke();
            OnAnyChange?.Invoke();
        }
    }
}
