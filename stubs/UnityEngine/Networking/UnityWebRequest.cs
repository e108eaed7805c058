// Stand-in for UnityEngine (the Unity engine), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>An HTTP request, sent with System.Net.Http.HttpClient; the result lands on the main thread.</summary>
    public class UnityWebRequest : IDisposable
    {
        /// <summary>Outcome of a request.</summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        /// <summary>
        /// Every request shares this client, and redirectLimit, chunkedTransfer and useHttpContinue
        /// are never applied to it, so redirects follow HttpClientHandler's own cap, whereas Unity
        /// fails the request after redirectLimit redirects (32 by default).
        /// </summary>
        private static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true });
        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_ResponseHeaders;
        private CancellationTokenSource m_Cancel;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }
        public UnityWebRequest(Uri uri) : this(uri.AbsoluteUri) { }

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool chunkedTransfer { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Reads 0 for the whole transfer and 1 once done, with no values in between, whereas Unity
        /// reports the fraction received so far.
        /// </summary>
        public float downloadProgress => isDone ? 1f : (downloadHandler != null ? 0f : -1f);
        /// <summary>
        /// Likewise 0 until done, where Unity reports the share of the body sent so far.
        /// </summary>
        public float uploadProgress => isDone ? 1f : 0f;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);
        public ulong uploadedBytes => (ulong)(uploadHandler?.data?.Length ?? 0);

        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;
        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out string v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out string v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        /// <summary>Starts the request; yield the operation, await its completed event, or poll isDone.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation(this);
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0) m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            HttpRequestMessage msg;
            try
            {
                msg = BuildMessage();
            }
            catch (Exception e)
            {
                Finish(op, Result.ConnectionError, e.Message, 0, null, null);
                return op;
            }
            Task.Run(async () =>
            {
                try
                {
                    using (HttpResponseMessage resp = await s_Client.SendAsync(msg, m_Cancel.Token).ConfigureAwait(false))
                    {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                        int code = (int)resp.StatusCode;
                        bool ok = code < 400;
                        Finish(op, ok ? Result.Success : Result.ProtocolError, ok ? null : "HTTP/1.1 " + code + " " + resp.ReasonPhrase, code, body, headers);
                    }
                }
                catch (OperationCanceledException)
                {
                    Finish(op, Result.ConnectionError, m_Aborted ? "Request aborted" : "Request timeout", 0, null, null);
                }
                catch (Exception e)
                {
                    Finish(op, Result.ConnectionError, e.InnerException?.Message ?? e.Message, 0, null, null);
                }
            });
            return op;
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null && uploadHandler.data != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.data);
                string ct = uploadHandler.contentType;
                if (m_RequestHeaders.TryGetValue("Content-Type", out string hct)) ct = hct;
                if (!string.IsNullOrEmpty(ct)) msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(ct);
            }
            foreach (KeyValuePair<string, string> h in m_RequestHeaders)
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) msg.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return msg;
        }

        private bool m_Aborted;

        private void Finish(UnityWebRequestAsyncOperation op, Result r, string err, long code, byte[] body, Dictionary<string, string> headers)
        {
            PlayerLoop.RunOnMainThread(() =>
            {
                if (isDone) return;
                result = r;
                error = err;
                responseCode = code;
                m_ResponseHeaders = headers;
                if (body != null) downloadHandler?.Receive(body, GetResponseHeader("Content-Type"));
                isDone = true;
                op.Complete();
            });
        }

        public void Abort()
        {
            m_Aborted = true;
            m_Cancel?.Cancel();
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            m_Cancel?.Dispose();
        }

        /// <summary>Percent-encodes a string (spaces as '+', as Unity does).</summary>
        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");
        /// <summary>
        /// The encoding argument is ignored and the text is always escaped as UTF-8, while Unity
        /// escapes with the encoding it is given.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) => EscapeURL(s);
    }

    /// <summary>The pending request of SendWebRequest.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
        /// <summary>
        /// A fixed 0.5 while pending, unlike Unity, whose operation progress follows the transfer.
        /// </summary>
        public override float progress => webRequest.isDone ? 1f : 0.5f;
        internal new void Complete() => base.Complete();
    }

    /// <summary>Receives a response body.</summary>
    public abstract class DownloadHandler : IDisposable
    {
        private byte[] m_Data;

        public bool isDone { get; private set; }
        public string error { get; protected set; }
        public virtual byte[] data => m_Data;
        public virtual string text => m_Data == null ? null : DecodeText(m_Data);
        public byte[] nativeData => m_Data;

        private static string DecodeText(byte[] b)
        {
            string s = Encoding.UTF8.GetString(b);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        internal virtual void Receive(byte[] body, string contentType)
        {
            m_Data = body;
            isDone = true;
        }

        public virtual void Dispose() { }
    }

    /// <summary>Keeps the body in memory.</summary>
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }

    /// <summary>Decodes the body as a texture.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private readonly bool m_Readable;
        private Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }
        /// <summary>
        /// The readable flag is stored but never applied to the texture built in Receive, whereas
        /// in Unity false drops the CPU-side copy of the pixels after upload.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture => m_Texture;

        internal override void Receive(byte[] body, string contentType)
        {
            base.Receive(body, contentType);
            m_Texture = new Texture2D(2, 2);
            if (!m_Texture.LoadImage(body)) error = "Failed to decode the image";
        }

        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    /// <summary>Supplies a request body.</summary>
    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Always 0, where Unity reports how much of the data has been sent.
        /// </summary>
        public float progress => 0f;
        public virtual void Dispose() { }
    }

    /// <summary>Texture requests.</summary>
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri);
    }
}

