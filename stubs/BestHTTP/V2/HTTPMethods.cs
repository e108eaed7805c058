// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.

namespace BestHTTP
{
    /// <summary>
    /// The HTTP verbs a request can be sent with.
    /// </summary>
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge,
        Options,
        Connect
    }

    /// <summary>
    /// Where a request is in its life.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    /// <summary>
    /// Called on the frame loop when a request ends; the response is null when the transfer failed.
    /// </summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
