using System;

namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// Watchable bool that also raises OnTrue or OnFalse after each change.
    /// </summary>
    public class BoolWatchable : SWatchable<bool>
    {
        /// <summary>
        /// Raised when the value changes to true.
        /// </summary>
        public Action OnTrue { get; set; }

        /// <summary>
        /// Raised when the value changes to false.
        /// </summary>
        public Action OnFalse { get; set; }

        public BoolWatchable()
        {
        }

        public BoolWatchable(bool defaultValue) : base(defaultValue)
        {
        }

        protected override void OnValueNotified(bool value)
        {
            if (value)
            {
                OnTrue?.Invoke();
            }
            else
            {
                OnFalse?.Invoke();
            }
        }

        public override void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            OnTrue = null;
            OnFalse = null;
        }

        /// <summary>
        /// Flips the value (and notifies, as any change does).
        /// </summary>
        public void Toggle()
        {
            Value = !Value;
        }
    }
}
