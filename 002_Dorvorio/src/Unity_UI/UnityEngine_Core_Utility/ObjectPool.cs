using System.Collections.Generic;
using UnityEngine.Events;

namespace Dorvorio.Unity_UI.UnityEngine_Core_Utility
{
    /// <summary>
    /// Pool of objects created with new(); the optional actions run when an object is handed out
    /// and when it is released back.
    /// </summary>
    internal class ObjectPool<T> where T : new()
    {
        private readonly Stack<T> _stack = new Stack<T>();
        private readonly UnityAction<T> _actionOnGet;
        private readonly UnityAction<T> _actionOnRelease;

        public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease)
        {
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
        }

        /// <summary>
        /// Hands out a released object, or a new one.
        /// </summary>
        public T Get()
        {
            var element = _stack.Count == 0 ? new T() : _stack.Pop();
            _actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>
        /// Takes an object back for later use.
        /// </summary>
        public void Release(T element)
        {
            _actionOnRelease?.Invoke(element);
            _stack.Push(element);
        }
    }
}
