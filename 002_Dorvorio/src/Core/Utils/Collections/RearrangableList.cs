using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Dorvorio.Core.Utils.Collections
{
    /// <summary>
    /// An ordered list whose items can be moved around. OnOrderChanged follows a move,
    /// OnCollectionChanged follows an add or remove, and OnAnyChange follows either.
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
            _items.Add(item);
            RaiseCollectionChanged();
        }

        public bool Remove(T item)
        {
            if (!_items.Remove(item)) return false;
            RaiseCollectionChanged();
            return true;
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
        /// Brings a mirror of this list up to date: calls onAdd for each item of this list missing
        /// from current, and onRemove for each item of current no longer in this list.
        /// </summary>
        public void SyncCollection(IEnumerable<T> current, Action<T> onAdd, Action<T> onRemove)
        {
            var existing = current?.ToList() ?? new List<T>();
            var wanted = new HashSet<T>(_items);

            foreach (var item in existing)
            {
                if (!wanted.Contains(item)) onRemove?.Invoke(item);
            }

            var had = new HashSet<T>(existing);
            foreach (var item in _items)
            {
                if (!had.Contains(item)) onAdd?.Invoke(item);
            }
        }

        /// <summary>
        /// Drops every listener.
        /// </summary>
        public void RemoveAllListeners()
        {
            OnOrderChanged = null;
            OnCollectionChanged = null;
            OnAnyChange = null;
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
