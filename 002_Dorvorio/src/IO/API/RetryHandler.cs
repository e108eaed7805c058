/*
 * Runs an async attempt up to MaxAttempts times, passing the 1-based attempt number, and returns
 * the first result; cancellation rethrows at once, while other failures wait a capped exponential
 * delay with optional jitter, and the last failure is rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorvorio.Models.API.Retry;

namespace Dorvorio.IO.API
{
	public static class RetryHandler
	{
		public static async Task<T> RetryAsync<T>(
			Func<int, Task<T>> attempt, // attempt number (1-based)
			RetryOptions opt,
			CancellationToken ct,
			Action<int, Exception> onRetry = null)
		{
			Random rnd = new Random();
			Exception last = null;

			for (int i = 1; i <= opt.MaxAttempts; i++)
			{
				ct.ThrowIfCancellationRequested();

				try
				{
					return await attempt(i).ConfigureAwait(false);
				}
				catch (OperationCanceledException) { throw; }
				catch (Exception ex)
				{
					last = ex;

					if (i == opt.MaxAttempts) break;

					// With FirstDelay 100 ms and factor 2, attempt 3 fails into a 400 ms wait,
					// capped at MaxDelay.
					var delay = TimeSpan.FromMilliseconds(
						Math.Min(opt.MaxDelay.TotalMilliseconds,
						opt.FirstDelay.TotalMilliseconds * Math.Pow(opt.BackoffFactor, i - 1)));

					if (opt.Jitter) delay += TimeSpan.FromMilliseconds(rnd.Next(0, 250));

					onRetry?.Invoke(i, ex);
					await Task.Delay(delay, ct).ConfigureAwait(false);
				}
			}
			throw last!;
		}
	}
}
