// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    /// <summary>
    /// One HTTP request: built, then sent once with <see cref="Send"/>; the callback runs on the
    /// frame loop (see <see cref="HTTPManager"/>). Sent through System.Net.Http.
    /// </summary>
    public class HTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private readonly List<(string Field, byte[] Content, string FileName, string MimeType)> _binaryFields = new List<(string, byte[], string, string)>();
        private CancellationTokenSource _abort;

        public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get, null)
        {
        }

        public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType) : this(uri, methodType, null)
        {
        }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        /// <summary>The address the request goes to.</summary>
        public Uri Uri { get; set; }

        /// <summary>The verb.</summary>
        public HTTPMethods MethodType { get; set; }

        /// <summary>Called when the request ends.</summary>
        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>The body sent as is (takes precedence over form fields).</summary>
        public byte[] RawData { get; set; }

        /// <summary>Where the request is in its life.</summary>
        public HTTPRequestStates State { get; internal set; }

        /// <summary>The failure of the transfer, when State is Error.</summary>
        public Exception Exception { get; internal set; }

        /// <summary>The response, once finished.</summary>
        public HTTPResponse Response { get; internal set; }

        /// <summary>Free slot for the caller.</summary>
        public object Tag { get; set; }

        /// <summary>Time allowed for the whole request.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

        /// <summary>Whether the request has ended (finished, failed, aborted or timed out).</summary>
        public bool IsDone => State >= HTTPRequestStates.Finished;

        /// <summary>Adds a header value (headers with the same name are all sent).</summary>
        public void AddHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Sets a header, replacing earlier values of that name.</summary>
        public void SetHeader(string name, string value)
        {
            _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Adds a text form field.</summary>
        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }

        /// <summary>Adds a file form field; the body is then sent as multipart/form-data.</summary>
        public void AddBinaryData(string fieldName, byte[] content, string fileName = null, string mimeType = null)
        {
            _binaryFields.Add((fieldName, content, fileName ?? fieldName, mimeType ?? "application/octet-stream"));
        }

        /// <summary>Starts the request; the callback is raised on the frame loop when it ends.</summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Queued;
            HTTPManager.SendRequest(this);
            return this;
        }

        /// <summary>Stops the request; the callback gets a null response and State Aborted.</summary>
        public void Abort()
        {
            if (IsDone)
            {
                return;
            }

            State = HTTPRequestStates.Aborted;
            _abort?.Cancel();
        }

        internal async Task<HTTPResponse> ProcessAsync(HttpClient client)
        {
            State = HTTPRequestStates.Processing;
            _abort = new CancellationTokenSource(Timeout);
            using var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
            message.Content = BuildContent();
            foreach (var header in _headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            using var reply = await client.SendAsync(message, _abort.Token).ConfigureAwait(false);
            var data = await reply.Content.ReadAsByteArrayAsync(_abort.Token).ConfigureAwait(false);
            var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in reply.Headers)
            {
                headers[header.Key] = new List<string>(header.Value);
            }

            foreach (var header in reply.Content.Headers)
            {
                headers[header.Key] = new List<string>(header.Value);
            }

            return new HTTPResponse((int)reply.StatusCode, reply.ReasonPhrase ?? string.Empty, data, headers);
        }

        private HttpContent BuildContent()
        {
            if (RawData != null)
            {
                return new ByteArrayContent(RawData);
            }

            if (_binaryFields.Count > 0)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var field in _fields)
                {
                    multipart.Add(new StringContent(field.Value ?? string.Empty, Encoding.UTF8), field.Key);
                }

                foreach (var file in _binaryFields)
                {
                    var part = new ByteArrayContent(file.Content ?? Array.Empty<byte>());
                    part.Headers.ContentType = MediaTypeHeaderValue.Parse(file.MimeType);
                    multipart.Add(part, file.Field, file.FileName);
                }

                return multipart;
            }

            if (_fields.Count > 0)
            {
                return new FormUrlEncodedContent(_fields);
            }

            return null;
        }
    }
}
