// Stand-in for BestHTTP (the Unity HTTP client, v3 API), written from this project's calls.
using Best.HTTP.Request.Upload;
using Best.HTTP.Response;

namespace Best.HTTP.Request.Settings
{
    /// <summary>Makes the stream a streamed body is written into.</summary>
    public delegate DownloadContentStream OnDownloadStreamFactory(HTTPRequest request, HTTPResponse response, IDownloadContentBufferAvailable bufferAvailableHandler);

    /// <summary>Raised on the frame loop when a streamed body starts arriving.</summary>
    public delegate void OnDownloadStartedDelegate(HTTPRequest request, HTTPResponse response, DownloadContentStream stream);

    /// <summary>How the answer of a request is received.</summary>
    public class DownloadSettings
    {
        /// <summary>Most bytes a download stream holds before the reader catches up.</summary>
        public long ContentStreamMaxBuffered { get; set; } = 1024 * 1024;

        /// <summary>When set, the body is streamed into the stream it makes instead of buffered.</summary>
        public OnDownloadStreamFactory DownloadStreamFactory { get; set; }

        /// <summary>Raised when a streamed body starts.</summary>
        public OnDownloadStartedDelegate OnDownloadStarted { get; set; }
    }

    /// <summary>What a request sends.</summary>
    public class UploadSettings
    {
        /// <summary>The body, read once when the request is sent.</summary>
        public UploadStreamBase UploadStream { get; set; }
    }
}
