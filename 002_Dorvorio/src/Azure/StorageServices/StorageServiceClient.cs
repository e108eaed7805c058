// Stand-in for Azure.StorageServices (Azure Storage REST client for Unity), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Azure.StorageServices
{
    /// <summary>
    /// A storage account: its blob endpoint and the Shared Key that signs each request.
    /// </summary>
    public class StorageServiceClient
    {
        private readonly byte[] _key;

        private StorageServiceClient(string account, string accessKey, string version)
        {
            Account = account;
            Version = version;
            _key = Convert.FromBase64String(accessKey ?? string.Empty);
            // Without an account (none configured) there is no endpoint; UpdaterController logs that.
            BlobEndpoint = string.IsNullOrEmpty(account) ? null : new Uri(string.Format(BlobEndpointFormat, account));
        }

        /// <summary>
        /// The blob endpoint's address, "{0}" standing for the account: the storage cloud's by default;
        /// a setting points it elsewhere, e.g. path-style at the API stand-in ("&lt;its address&gt;/blob/{0}/").
        /// </summary>
        public static string BlobEndpointFormat = "https://{0}.blob.core.windows.net/";

        /// <summary>Storage account name.</summary>
        public string Account { get; }

        /// <summary>The x-ms-version sent with each request.</summary>
        public string Version { get; }

        /// <summary>Base address of the account's blobs.</summary>
        public Uri BlobEndpoint { get; }

        /// <summary>Creates the client for an account, its base64 access key and a service version.</summary>
        public static StorageServiceClient Create(string account, string accessKey, string version = "2017-04-17")
        {
            return new StorageServiceClient(account, accessKey, version);
        }

        /// <summary>The blob service of the account.</summary>
        public BlobService GetBlobService() => new BlobService(this);

        /// <summary>
        /// Adds x-ms-date, x-ms-version and the Shared Key Authorization header to a request
        /// whose other x-ms- headers and content headers are already set.
        /// </summary>
        internal void Sign(HttpRequestMessage request)
        {
            request.Headers.Add("x-ms-date", DateTime.UtcNow.ToString("R"));
            request.Headers.Add("x-ms-version", Version);

            var content = request.Content;
            long length = content?.Headers.ContentLength ?? 0;
            var stringToSign = new StringBuilder()
                .Append(request.Method.Method).Append('\n')
                .Append(string.Join(",", content?.Headers.ContentEncoding ?? Enumerable.Empty<string>())).Append('\n')
                .Append(string.Join(",", content?.Headers.ContentLanguage ?? Enumerable.Empty<string>())).Append('\n')
                .Append(length > 0 ? length.ToString() : string.Empty).Append('\n')
                .Append(content?.Headers.ContentMD5 != null ? Convert.ToBase64String(content.Headers.ContentMD5) : string.Empty).Append('\n')
                .Append(content?.Headers.ContentType?.ToString() ?? string.Empty).Append('\n')
                .Append('\n') // Date: x-ms-date is used instead
                .Append('\n').Append('\n').Append('\n').Append('\n').Append('\n'); // If-* and Range

            foreach (var header in request.Headers
                         .Where(h => h.Key.StartsWith("x-ms-", StringComparison.OrdinalIgnoreCase))
                         .Select(h => new KeyValuePair<string, string>(h.Key.ToLowerInvariant(), string.Join(",", h.Value).Trim()))
                         .OrderBy(h => h.Key, StringComparer.Ordinal))
            {
                stringToSign.Append(header.Key).Append(':').Append(header.Value).Append('\n');
            }

            stringToSign.Append('/').Append(Account).Append(request.RequestUri.AbsolutePath);
            var query = request.RequestUri.Query.TrimStart('?');
            if (query.Length > 0)
            {
                foreach (var pair in query.Split('&')
                             .Select(p => p.Split(new[] { '=' }, 2))
                             .GroupBy(p => Uri.UnescapeDataString(p[0]).ToLowerInvariant())
                             .OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    stringToSign.Append('\n').Append(pair.Key).Append(':')
                        .Append(string.Join(",", pair.Select(p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : string.Empty).OrderBy(v => v, StringComparer.Ordinal)));
                }
            }

            using (var hmac = new HMACSHA256(_key))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign.ToString())));
                request.Headers.TryAddWithoutValidation("Authorization", "SharedKey " + Account + ":" + signature);
            }
        }
    }
}
