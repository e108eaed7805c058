using System;

namespace Dorvorio.Core.Watchables
{
    /// <summary>
    /// A value holder that tells its listeners when its value changes.
    /// </summary>
    public interface IWatchable
    {
        /// <summary>
        /// Raised after the value has changed (not when the same value is set again).
        /// </summary>
        Action OnValueChanged { get; set; }

        /// <summary>
        /// Drops every listener of this watchable.
        /// </summary>
        void RemoveAllListeners();
    }
}
