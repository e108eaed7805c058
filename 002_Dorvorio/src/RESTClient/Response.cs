using System.Net;

namespace RESTClient
{
    /// <summary>
    /// Response base model
    /// </summary>
    public abstract class Response
    {
        public bool IsError { get; set; }
        public string ErrorMessage { get; set; }
        public string Url { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Only 2xx codes count as success: 204 gives IsError false, while 302 and 404 give true.
        /// Url, Content and ErrorMessage stay null here.
        /// </summary>
        protected Response(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;

            var code = (int)statusCode;
            IsError = code < 200 || code >= 300;
        }

        /// <summary>
        /// IsError is forced false whatever the status code, so passing 500 here still produces a
        /// non-error response.
        /// </summary>
        protected Response(HttpStatusCode statusCode, string url, string text)
        {
            IsError = false;
            Url = url;
            ErrorMessage = null;
            StatusCode = statusCode;
            Content = text;
        }

        /// <summary>
        /// IsError is forced true whatever the status code. Any status with a non-null error text
        /// counts as an error.
        /// </summary>
        protected Response(string error, HttpStatusCode statusCode, string url, string text)
        {
            IsError = true;
            Url = url;
            ErrorMessage = error;
            StatusCode = statusCode;
            Content = text;
        }

    }

    /// <summary>
    /// Rest response implementeation for responses 
    /// without message body
    /// </summary>
    public sealed class RestResponse : Response
    {
        public RestResponse(
            HttpStatusCode statusCode, string url, string text) :
            base(statusCode, url, text)
        {
        }

        public RestResponse(
            string error, HttpStatusCode statusCode, string url, string text) :
            base(error, statusCode, url, text)
        {
        }

    }

    /// <summary>
    /// Rest response for requests with a simple object in the message body
    /// </summary>
    /// <typeparam name="T">Type of the object in the message body</typeparam>
    public sealed class RestResponse<T> : Response, IRestResponse<T>
    {
        public T Data { get; set; }

        public RestResponse(
            HttpStatusCode statusCode, string url, string text, T data)
            : base(statusCode, url, text)
        {
            Data = data;
        }

        /// <summary>
        /// Data keeps default(T), which is null for reference types.
        /// </summary>
        public RestResponse(HttpStatusCode statusCode, string url, string text) :
            base(statusCode, url, text)
        {
        }

        public RestResponse(
            string error, HttpStatusCode statusCode, string url, string text) :
            base(error, statusCode, url, text)
        {
        }

    }

    /// <summary>
    /// Rest response for a request with wrapped objects in the message body
    /// </summary>
    /// <typeparam name="T">Type of the objects in the message body</typeparam>
    internal sealed class RestResult<T> : Response
    {
        public T AnObject { get; set; }
        
        public T[] AnArrayOfObjects { get; set; }

        /// <summary>
        /// IsError comes from the status code range only. AnObject and AnArrayOfObjects stay unset
        /// until assigned.
        /// </summary>
        public RestResult(HttpStatusCode statusCode) : base(statusCode)
        {
        }
    }

    /// <summary>
    /// Rest response for a request with wrapped objects in the message body
    /// </summary>
    internal sealed class RestResult : Response
    {
        public RestResult(HttpStatusCode statusCode) : base(statusCode)
        {
        }
    }

}
