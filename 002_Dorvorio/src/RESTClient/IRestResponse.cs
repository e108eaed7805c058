// Stand-in for RESTClient (REST helper library of the Azure storage client), written from this project's calls.
using System.Net;

namespace RESTClient
{
    /// <summary>
    /// A REST response with a typed body.
    /// </summary>
    public interface IRestResponse<T>
    {
        /// <summary>True for a failed request or a status outside 2xx.</summary>
        bool IsError { get; }

        /// <summary>Why the request failed, null on success.</summary>
        string ErrorMessage { get; }

        /// <summary>The requested URL.</summary>
        string Url { get; }

        /// <summary>HTTP status code.</summary>
        HttpStatusCode StatusCode { get; }

        /// <summary>The body as text.</summary>
        string Content { get; }

        /// <summary>The body read as <typeparamref name="T"/>.</summary>
        T Data { get; }
    }
}
