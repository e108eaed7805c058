using BestHTTP;

namespace Dorvorio.Core.Utils
{
    /// <summary>
    /// Checks and log texts for HTTP responses.
    /// </summary>
    public static class HttpExtensions
    {
        /// <summary>
        /// True when there is a response and its status is a success.
        /// </summary>
        public static bool IsNonNullAndSuccess(this HTTPResponse response)
        {
            return response != null && response.IsSuccess;
        }

        /// <summary>
        /// Status code, status message and body of the response, for logs; a missing response says
        /// so.
        /// </summary>
        public static string FormatMessage(this HTTPResponse response)
        {
            if (response == null)
            {
                return "No response.";
            }

            return $"Status {response.StatusCode} {response.Message}: {response.DataAsText}";
        }
    }
}
