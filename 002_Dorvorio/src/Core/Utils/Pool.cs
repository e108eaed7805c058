using System;
using System.Collections.Generic;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Reuses items: Get hands out a returned item or creates a new one, Return takes an item back.
    /// The optional hooks run on every item handed out and on every item taken back.
    /// </summary>
    public class Pool<T>
    {
        private readonly Func<T> _create;
        private readonly Action<T> _onGet;
        private readonly Action<T> _onReturn;
        private readonly Stack<T> _available = new Stack<T>();
        private readonly List<T> _all = new List<T>();

        public Pool(Func<T> create, Action<T> onGet = null, Action<T> onReturn = null)
        {
            _create = create ?? throw new ArgumentNullException(nameof(create));
            _onGet = onGet;
            _onReturn = onReturn;
        }

        /// <summary>
        /// Number of items waiting in the pool.
        /// </summary>
        public int CountAvailable => _available.Count;

        /// <summary>
        /// Hands out a pooled item, or a new one when the pool is empty.
        /// </summary>
        public T Get()
        {
            var item = _available.Count > 0 ? _available.Pop() : Create();
            _onGet?.Invoke(item);
            return item;
        }

        /// <summary>
        /// Takes an item back into the pool. An item already in the pool is not added twice.
        /// </summary>
        public void Return(T item)
        {
            if (item == null || _available.Contains(item))
            {
                return;
            }

            _onReturn?.Invoke(item);
            _available.Push(item);
        }

        /// <summary>
        /// Every item this pool has created, handed out or waiting.
        /// </summary>
        public IEnumerable<T> GetAllPooled()
        {
            return _all;
        }

        /// <summary>
        /// Creates items ahead of time until at least count items wait in the pool.
        /// </summary>
        public void SetPrewarm(int count)
        {
            while (_available.Count < count)
            {
                var item = Create();
                _onReturn?.Invoke(item);
                _available.Push(item);
            }
        }

        private T Create()
        {
            var item = _create();
            _all.Add(item);
            return item;
        }
    }
}
