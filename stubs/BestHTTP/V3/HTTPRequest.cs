// Stand-in for BestHTTP (the Unity HTTP client, v3 API), written from this project's calls.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Best.HTTP.Request.Settings;
using Best.HTTP.Request.Upload;
using Best.HTTP.Response;
using Best.HTTP.Shared.PlatformSupport.Memory;

namespace Best.HTTP
{
    /// <summary>Where a request is in its life.</summary>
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

    /// <summary>Called on the frame loop when a request ends; the response is null when the transfer failed.</summary>
    public delegate void OnRequestFinishedDelegate(HTTPRequest req, HTTPResponse resp);

    /// <summary>
    /// One HTTP request (v3): upload and download settings, sent once with <see cref="Send"/>
    /// through System.Net.Http; the callback and the download-started event run on the frame
    /// loop (BestHTTP.HTTPManager.OnUpdate).
    /// </summary>
    public class HTTPRequest
    {
        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback = null)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        /// <summary>The address the request goes to.</summary>
        public Uri Uri { get; }

        /// <summary>The verb.</summary>
        public HTTPMethods MethodType { get; }

        /// <summary>Called when the request ends.</summary>
        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>What is sent.</summary>
        public UploadSettings UploadSettings { get; } = new UploadSettings();

        /// <summary>How the answer is received.</summary>
        public DownloadSettings DownloadSettings { get; set; } = new DownloadSettings();

        /// <summary>Where the request is in its life.</summary>
        public HTTPRequestStates State { get; private set; }

        /// <summary>The failure of the transfer, when State is Error.</summary>
        public Exception Exception { get; private set; }

        /// <summary>Headers sent with the request.</summary>
        public System.Collections.Generic.Dictionary<string, string> Headers { get; } = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets a header.</summary>
        public void SetHeader(string name, string value)
        {
            Headers[name] = value;
        }

        /// <summary>Starts the request.</summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            BestHTTP.HTTPManager.BeginRequest();
            Task.Run(ProcessAsync);
            return this;
        }

        private async Task ProcessAsync()
        {
            HTTPResponse response = null;
            try
            {
                State = HTTPRequestStates.Processing;
                using var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                var upload = UploadSettings.UploadStream;
                if (upload != null)
                {
                    upload.BeforeSendHeaders(this);
                    using var buffer = new MemoryStream();
                    await upload.CopyToAsync(buffer).ConfigureAwait(false);
                    message.Content = new ByteArrayContent(buffer.ToArray());
                }

                foreach (var header in Headers)
                {
                    if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                        message.Content.Headers.Remove(header.Key);
                        message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                using var reply = await BestHTTP.HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                response = new HTTPResponse(this, (int)reply.StatusCode, reply.ReasonPhrase ?? string.Empty);
                using var body = await reply.Content.ReadAsStreamAsync().ConfigureAwait(false);
                if (DownloadSettings.DownloadStreamFactory != null && response.IsSuccess)
                {
                    var stream = DownloadSettings.DownloadStreamFactory(this, response, null);
                    var started = response;
                    BestHTTP.HTTPManager.RunOnFrameLoop(() => DownloadSettings.OnDownloadStarted?.Invoke(this, started, stream));
                    var chunk = new byte[16384];
                    int read;
                    while ((read = await body.ReadAsync(chunk, 0, chunk.Length).ConfigureAwait(false)) > 0)
                    {
                        var segment = BufferPool.Get(read);
                        Buffer.BlockCopy(chunk, 0, segment.Data, 0, read);
                        stream.Write(segment.Slice(0, read));
                    }

                    stream.CompleteAdding();
                }
                else
                {
                    using var buffer = new MemoryStream();
                    await body.CopyToAsync(buffer).ConfigureAwait(false);
                    response.Data = buffer.ToArray();
                }

                State = HTTPRequestStates.Finished;
            }
            catch (TaskCanceledException ex)
            {
                Exception = ex;
                State = HTTPRequestStates.TimedOut;
                response = null;
            }
            catch (Exception ex)
            {
                Exception = ex;
                State = HTTPRequestStates.Error;
                response = null;
            }

            BestHTTP.HTTPManager.RunOnFrameLoop(() =>
            {
                BestHTTP.HTTPManager.EndRequest();
                Callback?.Invoke(this, response);
            });
        }
    }

    /// <summary>The HTTP verbs (v3 names).</summary>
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
        Connect,
        Query
    }

    /// <summary>
    /// The answer to a v3 request: status, and the body when it was buffered (not streamed).
    /// </summary>
    public class HTTPResponse
    {
        private string _text;

        public HTTPResponse(HTTPRequest request, int statusCode, string message)
        {
            Request = request;
            StatusCode = statusCode;
            Message = message;
        }

        /// <summary>The request this answers.</summary>
        public HTTPRequest Request { get; }

        /// <summary>The HTTP status code.</summary>
        public int StatusCode { get; }

        /// <summary>The reason phrase.</summary>
        public string Message { get; }

        /// <summary>True for 2xx and 304.</summary>
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

        /// <summary>The buffered body (empty when the body was streamed).</summary>
        public byte[] Data { get; internal set; } = Array.Empty<byte>();

        /// <summary>The buffered body as UTF-8 text.</summary>
        public string DataAsText => _text ??= System.Text.Encoding.UTF8.GetString(Data);
    }
}
