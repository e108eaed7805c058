// Stand-in for Azure.StorageServices (Azure Storage REST client for Unity), written from this project's calls.
using System;
using System.Collections;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RESTClient;

namespace Azure.StorageServices
{
    /// <summary>
    /// Reads and writes blobs over the Blob service REST API. Each call is a coroutine: it sends
    /// the request, waits a frame at a time until the answer is in, then calls back.
    /// </summary>
    public class BlobService
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly StorageServiceClient _client;

        internal BlobService(StorageServiceClient client)
        {
            _client = client;
        }

        /// <summary>Gets the blob at "container/blob" and reads its JSON into <typeparamref name="T"/>.</summary>
        public IEnumerator GetJsonBlob<T>(Action<IRestResponse<T>> callback, string resourcePath)
        {
            // Nothing runs until the enumerator is first stepped. The loop below then yields one
            // null per step, so whoever drives the enumerator, for instance a Unity coroutine,
            // decides how often completion is checked.
            var request = new HttpRequestMessage(HttpMethod.Get, BlobUri(resourcePath));
            var task = Send(request);
            while (!task.IsCompleted)
            {
                yield return null;
            }

            // Send turns transport failures and non-2xx statuses into error text, so error is null
            // only for a successful answer; any other exception from Send is rethrown here by
            // task.Result, wrapped in an AggregateException.
            var (status, url, text, error) = task.Result;
            if (error != null)
            {
                callback?.Invoke(new RestResponse<T>(error, status, url, text));
                yield break;
            }

            T data;
            try
            {
                // A body that is not valid JSON for T is reported with the parser's message, the
                // status and the raw text, instead of throwing out of the coroutine.
                data = JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException e)
            {
                callback?.Invoke(new RestResponse<T>(e.Message, status, url, text));
                yield break;
            }
            callback?.Invoke(new RestResponse<T>(status, url, text, data));
        }

        /// <summary>Writes text as a block blob.</summary>
        public IEnumerator PutTextBlob(Action<RestResponse> callback, string text, string container, string blob, string contentType = "text/plain; charset=UTF-8")
        {
            // A null text writes an empty blob; the text is encoded as UTF-8 to match the charset
            // in the default content type.
            return PutBlob(callback, Encoding.UTF8.GetBytes(text ?? string.Empty), container, blob, contentType);
        }

        /// <summary>Writes bytes as a block blob.</summary>
        public IEnumerator PutBlob(Action<RestResponse> callback, byte[] bytes, string container, string blob, string contentType = "application/octet-stream")
        {
            // A trailing slash on the container is dropped so the path has exactly one separator:
            // "docs/" and "a.txt" give "docs/a.txt". A null byte array is sent as zero bytes.
            var request = new HttpRequestMessage(HttpMethod.Put, BlobUri(container.TrimEnd('/') + "/" + blob))
            {
                Content = new ByteArrayContent(bytes ?? new byte[0])
            };
            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            // The Put Blob call of the Blob service requires x-ms-blob-type; BlockBlob writes or
            // replaces the whole blob in a single request.
            request.Headers.Add("x-ms-blob-type", "BlockBlob");
            var task = Send(request);
            while (!task.IsCompleted)
            {
                yield return null;
            }

            var (status, url, text, error) = task.Result;
            callback?.Invoke(error != null ? new RestResponse(error, status, url, text) : new RestResponse(status, url, text));
        }

        private Uri BlobUri(string resourcePath)
        {
            // Leading slashes are trimmed because a relative path that starts with "/" would
            // replace the endpoint's own path instead of extending it.
            return new Uri(_client.BlobEndpoint, resourcePath.TrimStart('/'));
        }

        private async Task<(HttpStatusCode status, string url, string text, string error)> Send(HttpRequestMessage request)
        {
            string url = request.RequestUri.ToString();
            try
            {
                _client.Sign(request);
                using (var response = await Http.SendAsync(request).ConfigureAwait(false))
                {
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A failed status still returns the response body as text; the error is the
                    // reason phrase, or text such as "HTTP 503" when the response has none.
                    string error = response.IsSuccessStatusCode ? null : response.ReasonPhrase ?? ("HTTP " + (int)response.StatusCode);
                    return (response.StatusCode, url, text, error);
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is FormatException)
            {
                // Status 0 marks that no HTTP answer arrived at all.
                return (0, url, null, e.Message);
            }
            finally
            {
                // The request and its content are disposed in every case, so a message passed to
                // Send cannot be sent again.
                request.Dispose();
            }
        }
    }
}
