using System;
using System.Collections.Generic;

namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Holds a value and raises OnChanged (with the new value) and OnValueChanged when the value
    /// changes. Setting an equal value raises nothing.
    /// </summary>
    public class Watchable<T> : IWatchable
    {
        private T _value;

        /// <summary>
        /// Raised with the new value after a change.
        /// </summary>
        public Action<T> OnChanged { get; set; }

        /// <summary>
        /// Raised after a change.
        /// </summary>
        public Action OnValueChanged { get; set; }

        public Watchable()
        {
        }

        public Watchable(T value)
        {
            _value = value;
        }

        /// <summary>
        /// The current value; setting a different value notifies the listeners.
        /// </summary>
        public T Value
        {
            get => _value;
            set => Set(value);
        }

        /// <summary>
        /// Reads the current value, so a watchable can be passed where its value is expected. A
        /// null watchable reads as the default value.
        /// </summary>
        public static implicit operator T(Watchable<T> watchable)
        {
            return watchable is null ? default : watchable.Value;
        }

        /// <summary>
        /// Sets the value and notifies the listeners when it differs from the current one.
        /// </summary>
        public void Set(T value)
        {
            if (EqualityComparer<T>.Default.Equals(_value, value))
            {
                return;
            }

            _value = value;
            Notify();
        }

        /// <summary>
        /// Sets the value without telling any listener.
        /// </summary>
        public void SetWithoutNotify(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Sets the value without telling any listener.
        /// </summary>
        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Raises the change events for the current value, changed or not.
        /// </summary>
        public void Notify()
        {
            OnChanged?.Invoke(_value);
            OnValueChanged?.Invoke();
            OnValueNotified(_value);
        }

        /// <summary>
        /// Called after the listeners on each notification; derived watchables add their own events.
        /// </summary>
        protected virtual void OnValueNotified(T value)
        {
        }

        /// <summary>
        /// Drops every listener.
        /// </summary>
        public virtual void RemoveAllListeners()
        {
            OnChanged = null;
            OnValueChanged = null;
        }

        public override string ToString()
        {
            return _value == null ? "null" : _value.ToString();
        }
    }
}
