using System;

namespace Dorvorio.Models.API.Content
{
    /// <summary>
    /// A failed API call: the message, the HTTP status when there was one, and the error details
    /// the server sent.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int? statusCode = null, string errorDetails = null, Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ErrorDetails = errorDetails;
        }

        /// <summary>The HTTP status code, or null when the transfer itself failed.</summary>
        public int? StatusCode { get; }

        /// <summary>The error payload the server sent, as text.</summary>
        public string ErrorDetails { get; }
    }
}
