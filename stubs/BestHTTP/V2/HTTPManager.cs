// Stand-in for BestHTTP (the Unity HTTP client, v2 API), written from this project's calls.
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    /// <summary>
    /// Sends requests on worker threads and hands their callbacks back to the frame loop:
    /// finished requests wait in a queue that <see cref="OnUpdate"/> drains once a frame, called
    /// by the <see cref="HTTPUpdateDelegator"/> object's Update.
    /// </summary>
    public static class HTTPManager
    {
        internal static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private static readonly ConcurrentQueue<Action> Finished = new ConcurrentQueue<Action>();
        private static int _running;

        /// <summary>Number of requests sent and not yet called back.</summary>
        public static int RunningRequests => Volatile.Read(ref _running);

        internal static void SendRequest(HTTPRequest request)
        {
            HTTPUpdateDelegator.CheckInstance();
            Interlocked.Increment(ref _running);
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                try
                {
                    response = await request.ProcessAsync(Client).ConfigureAwait(false);
                    request.State = HTTPRequestStates.Finished;
                }
                catch (OperationCanceledException ex)
                {
                    request.Exception = ex;
                    if (request.State != HTTPRequestStates.Aborted)
                    {
                        request.State = HTTPRequestStates.TimedOut;
                    }
                }
                catch (Exception ex)
                {
                    request.Exception = ex;
                    request.State = HTTPRequestStates.Error;
                }

                request.Response = response;
                Finished.Enqueue(() =>
                {
                    Interlocked.Decrement(ref _running);
                    request.Callback?.Invoke(request, response);
                });
            });
        }

        /// <summary>Queues work to run on the frame loop (the next <see cref="OnUpdate"/>).</summary>
        internal static void RunOnFrameLoop(Action action)
        {
            Finished.Enqueue(action);
        }

        /// <summary>Counts a request as running until its callback has run.</summary>
        internal static void BeginRequest()
        {
            HTTPUpdateDelegator.CheckInstance();
            Interlocked.Increment(ref _running);
        }

        /// <summary>Ends a request begun with <see cref="BeginRequest"/>.</summary>
        internal static void EndRequest()
        {
            Interlocked.Decrement(ref _running);
        }

        /// <summary>
        /// Runs the callbacks of the requests that ended since the last call; called once a frame
        /// by the frame loop.
        /// </summary>
        public static void OnUpdate()
        {
            var count = Finished.Count;
            while (count-- > 0 && Finished.TryDequeue(out var callback))
            {
                try
                {
                    callback();
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogException(ex);
                }
            }
        }
    }
}
