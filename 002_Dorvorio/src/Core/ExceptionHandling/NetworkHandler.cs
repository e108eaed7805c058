using System;

namespace Dorvorio.Core.ExceptionHandling
{
    /// <summary>
    /// Keeps whether the cloud API can be reached and tells listeners when the connection is lost
    /// and when it comes back. Each event is raised only on a change of state.
    /// </summary>
    public static class NetworkHandler
    {
        /// <summary>Raised when a request fails for want of a connection after the last one got through.</summary>
        public static event Action OnConnectionLost;

        /// <summary>Raised when a request gets through again after the connection was lost.</summary>
        public static event Action OnReconnected;

        /// <summary>Whether the last reported request reached the server.</summary>
        public static bool IsConnected { get; private set; } = true;

        /// <summary>
        /// Records the outcome of a request: connected is false when it failed for want of a
        /// connection, true when it reached the server.
        /// </summary>
        public static void ReportConnection(bool connected)
        {
            if (connected == IsConnected) return;
            IsConnected = connected;
            if (connected) OnReconnected?.Invoke();
            else OnConnectionLost?.Invoke();
        }
    }
}
