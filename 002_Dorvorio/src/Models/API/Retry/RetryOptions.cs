using System;
using System.IO;
using System.Net.Http;
using Dorvorio.Models.API.Content;

namespace Dorvorio.Models.API.Retry
{
    /// <summary>
    /// How often and how long to retry an API call: attempts, geometric backoff with a cap, and
    /// optional jitter.
    /// </summary>
    public class RetryOptions
    {
        /// <summary>Number of attempts in all (the first one included).</summary>
        public int MaxAttempts { get; set; } = 3;

        /// <summary>Delay before the second attempt.</summary>
        public TimeSpan FirstDelay { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>Largest delay between attempts.</summary>
        public TimeSpan MaxDelay { get; set; } = TimeSpan.FromSeconds(8);

        /// <summary>Factor the delay grows by after each failure.</summary>
        public double BackoffFactor { get; set; } = 2.0;

        /// <summary>Whether a random 0-249 ms is added to each delay.</summary>
        public bool Jitter { get; set; } = true;

        /// <summary>
        /// Whether a failure is worth retrying: transfer failures, time-outs, and server errors
        /// (5xx), 408 and 429; not other client errors.
        /// </summary>
        public bool IsTransient(Exception ex)
        {
            switch (ex)
            {
                case ApiException api:
                    return api.StatusCode == null || api.StatusCode >= 500 || api.StatusCode == 408 || api.StatusCode == 429;
                case TimeoutException:
                case IOException:
                case HttpRequestException:
                    return true;
                default:
                    return false;
            }
        }
    }
}
