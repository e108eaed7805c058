// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    /// <summary>
    /// The answer to an <see cref="HTTPRequest"/>: status, headers and the whole body.
    /// </summary>
    public partial class HTTPResponse
    {
        private string _dataAsText;

        public HTTPResponse(int statusCode, string message, byte[] data, Dictionary<string, List<string>> headers)
        {
            StatusCode = statusCode;
            Message = message;
            Data = data ?? Array.Empty<byte>();
            Headers = headers ?? new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The HTTP status code.</summary>
        public int StatusCode { get; }

        /// <summary>The reason phrase of the status line.</summary>
        public string Message { get; }

        /// <summary>True for 2xx and 304 (BestHTTP's rule).</summary>
        public bool IsSuccess => (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304;

        /// <summary>The body.</summary>
        public byte[] Data { get; }

        /// <summary>The body decoded as UTF-8.</summary>
        public string DataAsText => _dataAsText ??= Encoding.UTF8.GetString(Data);

        /// <summary>The response headers, by name.</summary>
        public Dictionary<string, List<string>> Headers { get; }

        /// <summary>The first value of a header, or null.</summary>
        public string GetFirstHeaderValue(string name)
        {
            return Headers.TryGetValue(name, out var values) && values.Count > 0 ? values[0] : null;
        }
    }
}
