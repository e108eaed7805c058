/*
 * Wraps Best.HTTP requests in Tasks for a JSON API whose responses may come in an ABP-style
 * envelope with result, success and error fields. Small builders produce JSON, multipart and
 * URL-encoded upload bodies. ExecuteWithRetryAsync rebuilds and resends a request through a
 * caller-supplied send function, backs off between transient failures, and refreshes
 * authentication when that function throws UnauthorizedAccessException. The buffered senders read
 * the whole body as text and unwrap the envelope. The streaming senders have a pump task pass
 * downloaded segments through a ProducerStream to a parser task that reads the result array one
 * item at a time. Each sender completes its task through TrySet calls from a request callback or a
 * worker task, so the first outcome reported wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using API.Shared;
using Best.HTTP;
using Best.HTTP.Request.Settings;
using Best.HTTP.Request.Upload.Forms;
using Dorvorio.Models.API.Content;
using Dorvorio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dorvorio.IO.API
{
    /// <summary>
    /// Holds no per-instance state; the only shared mutable state is the static ReauthGate used by
    /// ExecuteWithRetryAsync.
    /// </summary>
    public static class DorvorioApiClientUtils
    {
        /// <summary>
        /// Equals 134,217,728 bytes (128 × 1024 × 1024); the senders below set their own limits of
        /// 5 MiB and 8 MiB directly.
        /// </summary>
        public const int DefaultMaxBuffered = 128 * 1024 * 1024; // 128 MB safety ceiling

        //Json
        // Build JSON request body (Newtonsoft only) 
        public static Best.HTTP.Request.Upload.UploadStreamBase JsonBody<TReq>(TReq body)
        {
            // Wraps body in a NewtonsoftJsonDataStream, the same upload type
            // StreamArrayAsync<TReq, TItem> builds inline; the result can be assigned to
            // UploadSettings.UploadStream or returned from the upload factory the senders take.
            return new Dorvorio.IO.Serialization.NewtonsoftJsonDataStream<TReq>(body);
        }

        // Multipart (file + fields)
        public static MultipartFormDataStream MultipartBody(Action<MultipartFormDataStream> build)
        {
            var s = new MultipartFormDataStream();
            // The builder runs synchronously before the stream is returned, so fields and files
            // must be added inside it; an exception from build propagates and the half-built
            // stream is not returned.
            build(s);
            return s;
        }

        // URL-encoded form 
        public static UrlEncodedStream FormBody(Action<UrlEncodedStream> build)
        {
            // Same pattern as MultipartBody: the caller fills the URL-encoded stream inside build,
            // and the stream is returned only after build finishes.
            var s = new UrlEncodedStream();
            build(s);
            return s;
        }

        /// <summary>
        /// Static with a count of one, so a single refresh runs at a time across every
        /// ExecuteWithRetryAsync call; callers that hit a 401 together queue here, and each one
        /// then runs its own refreshAuthAsync in turn.
        /// </summary>
        private static readonly SemaphoreSlim ReauthGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Calls buildRequest anew on each attempt, so every try sends a fresh request object, and
        /// returns the first parsed result. Re-auth happens only when sendAndParse throws
        /// UnauthorizedAccessException, which SendBufferedJsonAsync&lt;TRes&gt; does for a 401, and
        /// only when refreshAuthAsync is supplied.
        /// </summary>
        public static async Task<T> ExecuteWithRetryAsync<T>(
            Func<HTTPRequest> buildRequest,
            Func<HTTPRequest, Task<T>> sendAndParse,
            Func<CancellationToken, Task<bool>> refreshAuthAsync = null,   // ← returns true if token updated
            Models.API.Retry.RetryOptions opt = null,
            CancellationToken ct = default)
        {
            // A null opt falls back to a default RetryOptions, so MaxAttempts, the delays and
            // IsTransient all come from its defaults.
            opt ??= new Models.API.Retry.RetryOptions();
            // Used only for jitter; a new instance is created per call.
            var rnd = new System.Random();
            // Holds what is thrown once attempts run out: the last transient failure or the
            // re-auth marker set below.
            Exception last = null;

            // Attempts are 1-based; with MaxAttempts 3 the body runs at most three times. With
            // MaxAttempts 0 or less the body never runs, and the method throws the exhausted
            // message.
            for (var attempt = 1; attempt <= opt.MaxAttempts; attempt++)
            {
                // Checked before each attempt, so a cancellation between attempts ends the loop
                // with OperationCanceledException instead of sending again.
                ct.ThrowIfCancellationRequested();

                try
                {
                    var req = buildRequest();
                    return await sendAndParse(req).ConfigureAwait(false);
                }
                catch (System.UnauthorizedAccessException) when (refreshAuthAsync != null)
                {
                    // Waits with ct, so a cancelled caller stops queuing behind another refresh;
                    // Release sits in finally, so a refresh that throws still frees the gate.
                    await ReauthGate.WaitAsync(ct).ConfigureAwait(false);
                    try
                    {
                        var refreshed = await refreshAuthAsync(ct).ConfigureAwait(false);
                        // Thrown from inside a catch block, so the sibling transient catch below
                        // cannot take it, and it leaves the method at once without further
                        // attempts.
                        if (!refreshed) throw new Models.API.Content.ApiException("Re-auth failed");
                    }
                    finally { ReauthGate.Release(); }

                    // Kept as last instead of the 401 itself; if this was the final attempt, this
                    // marker is what the method ends up throwing.
                    last = new Models.API.Content.ApiException("Retrying after re-auth");
                }
                catch (Exception ex) when (attempt < opt.MaxAttempts && opt.IsTransient(ex))
                {
                    // On the last attempt the filter is false, so that failure propagates
                    // unchanged rather than being logged and kept. Exceptions that IsTransient
                    // rejects propagate on any attempt.
                    Debug.LogWarning($"[API Retry] Attempt {attempt}/{opt.MaxAttempts} failed: {ex.GetType().Name}: {ex.Message}");
                    last = ex;
                }

                // Backs off only when another attempt follows or when this pass ended in re-auth;
                // a successful attempt has already returned. The marker is recognised by type and
                // exact message text, so the string here and the one above must stay identical.
                if (attempt < opt.MaxAttempts || (last is Models.API.Content.ApiException && last.Message == "Retrying after re-auth"))
                {
                    // Exponential backoff capped by MaxDelay: with FirstDelay 500 ms,
                    // BackoffFactor 2 and MaxDelay 3 s, attempts 1 to 4 wait 500, 1000, 2000 and
                    // 3000 ms, the last being 4000 capped.
                    var delayMs = Math.Min(opt.MaxDelay.TotalMilliseconds, opt.FirstDelay.TotalMilliseconds * Math.Pow(opt.BackoffFactor, attempt - 1));
                    // rnd.Next(0, 250) adds 0 to 249 ms, so with jitter the wait can exceed
                    // MaxDelay by up to that much.
                    if (opt.Jitter) delayMs += rnd.Next(0, 250);
                    // Cancellation during the wait throws TaskCanceledException out of the method.
                    await Task.Delay(TimeSpan.FromMilliseconds(delayMs), ct).ConfigureAwait(false);
                }
            }

            // Reached only when no attempt returned; last is null only when the loop body never
            // ran.
            throw last ?? new Models.API.Content.ApiException("All retry attempts exhausted");
        }

        /// <summary>
        /// Sends req with an optional upload body and resolves with the envelope's result. This
        /// overload does not check the status code, so the body alone decides: any response with a
        /// parseable envelope is judged by its success flag, and a 401 surfaces as ApiException,
        /// not UnauthorizedAccessException.
        /// </summary>
        public static Task<TRes> SendBufferedJsonAsync<TReq, TRes>(
            HTTPRequest req,
             Func<Best.HTTP.Request.Upload.UploadStreamBase> upload)
        {
            // RunContinuationsAsynchronously keeps the awaiting code from running inline on the
            // HTTP callback's thread when the result is set.
            var tcs = new TaskCompletionSource<TRes>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The factory is invoked here, once, while the request is being configured; a null
            // factory leaves the upload settings as they were.
            if (upload is not null)
                req.UploadSettings.UploadStream = upload();

            // Ensures DownloadSettings exists before the buffer limit is written further down.
            req.DownloadSettings = req.DownloadSettings ?? new DownloadSettings();
            // Runs when the request finishes; every path through it, including a throw inside,
            // ends in one TrySet on tcs.
            req.Callback += (r, resp) =>
            {
                try
                {
                    // A null response means no HTTP response arrived; r.State and r.Exception
                    // describe the transport failure.
                    if (resp == null)
                        throw new Models.API.Content.ApiException($"HTTP error: {r.State}", null, null, r.Exception);

                    // Blank or whitespace-only bodies are rejected with the status code, so an
                    // empty reply is never turned into a default result.
                    var bodyText = resp.DataAsText;
                    if (string.IsNullOrWhiteSpace(bodyText))
                        throw new Models.API.Content.ApiException("Empty response body", resp.StatusCode);

                    AbpEnvelope<TRes> env = null;
                    try
                    {
                        // Only JsonException is translated; the resulting message embeds the full
                        // raw body, however long.
                        env = JsonConvert.DeserializeObject<AbpEnvelope<TRes>>(bodyText);
                    }
                    catch (JsonException jex)
                    {
                        throw new Models.API.Content.ApiException(
                            $"JSON Parsing Failed. Server returned: '{bodyText}'. Error: {jex.Message}",
                            resp.StatusCode);
                    }

                    // Newtonsoft returns null for a body that is the literal null, which ends up
                    // here.
                    if (env == null) throw new Models.API.Content.ApiException("Deserialized Envelope is null", resp.StatusCode);

                    // A false success fails the task whatever the HTTP status; the error object is
                    // serialized indented and passed both in the message and as a separate
                    // argument.
                    if (!env.success)
                    {
                        var errorDetails = env.error != null
                            ? JsonConvert.SerializeObject(env.error, Formatting.Indented)
                            : "null";

                        throw new Models.API.Content.ApiException(
                            $"ABP success=false. HTTP {resp.StatusCode}.\nError Details: {errorDetails}\n\nRaw Response: {bodyText}",
                            resp.StatusCode,
                            errorDetails
                        );
                    }

                    // Resolves with whatever result held, null included.
                    tcs.TrySetResult(env.result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };

            // 5,242,880 bytes is 5 × 1024 × 1024, the in-memory cap for the buffered body.
            req.DownloadSettings.ContentStreamMaxBuffered = 5_242_880;

            // Request full response:
            req.Send();
            // Returned before the request completes; the callback finishes it later.
            return tcs.Task;
        }

        // SendBufferedJsonAsync<TRes>
        public static Task<TRes> SendBufferedJsonAsync<TRes>(HTTPRequest req)
        {
            // Resolves with TRes from either an ABP envelope or a bare JSON value. It pairs with
            // ExecuteWithRetryAsync because a 401 becomes UnauthorizedAccessException, which lets
            // the retry loop refresh authentication.
            var tcs = new TaskCompletionSource<TRes>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Like the other overload, each path either sets the result or sets the caught
            // exception.
            req.Callback += (r, resp) =>
            {
                try
                {
                    if (resp is null)
                        throw new Models.API.Content.ApiException($"HTTP error: {r.State}", null, null, r.Exception);

                    // 401 is checked before IsSuccess, so it surfaces as
                    // UnauthorizedAccessException rather than as the generic HTTP ApiException
                    // below.
                    var code = resp.StatusCode;
                    if (code == 401)
                        throw new UnauthorizedAccessException("401");

                    // Other non-success codes fail with the raw body text included in the message.
                    if (!resp.IsSuccess)
                    {
                        // Attempt to get the error body
                        string errorBody = resp.DataAsText; 
                        throw new Models.API.Content.ApiException(
                            $"HTTP {resp.StatusCode}: {resp.Message}\nServer Details: {errorBody}", 
                            code);
                    }

                    // From here on the status is a success. Invalid JSON makes the parse below
                    // throw outside any inner try, so the outer catch fails the task with
                    // Newtonsoft's reader exception; a blank body leaves root null.
                    var text = resp.DataAsText;

                    // First, parse the JSON to check for ABP envelope
                    var root = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);

                    // Check if it's an ABP envelope (has result, success, error properties)
                    bool isAbpEnvelope = false;
                    try
                    {
                        // An envelope needs all three keys present on a root object, whatever
                        // their values. An object with result, success and error keys qualifies; a
                        // bare array, or an object missing error, goes down the direct path.
                        isAbpEnvelope = root is JObject obj &&
                                       obj.ContainsKey("result") &&
                                       obj.ContainsKey("success") &&
                                       obj.ContainsKey("error");
                    }
                    catch (Newtonsoft.Json.JsonException) { Debug.Log("Failed to deserialize AbpEnvelope. Trying to deserialize as plain JSON."); /* Not an envelope, continue */ }

                    AbpEnvelope<TRes> env = null;
                    TRes actualResult = default;

                    // Within an envelope, a success value of false or null throws, carrying the
                    // error token's text.
                    if (isAbpEnvelope)
                    {
                        // Handle wrapped response (ABP Framework format)
                        if ((bool?)root["success"] != true)
                        {
                            var err = root["error"]?.ToString();
                            throw new Models.API.Content.ApiException(
                                $"ABP success=false",
                                code,
                                err
                            );
                        }

                        // Try to deserialize with wrapper
                        try
                        {
                            // Typed deserialization is tried first; if it throws, only the result
                            // token is converted, so a type mismatch in error does not fail the
                            // call. A null or missing result then yields default(TRes).
                            env = JsonConvert.DeserializeObject<AbpEnvelope<TRes>>(text);
                        }
                        catch (Exception)
                        {
                            // Wrapper deserialization failed, extract result manually
                            var resultToken = root["result"];

                            if (resultToken != null && resultToken.Type != JTokenType.Null)
                            {
                                actualResult = resultToken.ToObject<TRes>();
                            }

                            // Create a synthetic envelope with the extracted result
                            env = new AbpEnvelope<TRes>
                            {
                                result = actualResult,
                                success = true  // We know it's successful here
                            };
                        }
                    }
                    else
                    {
                        // Direct deserialization as TRes (not wrapped)
                        try
                        {
                            // Non-envelope bodies are deserialized whole as TRes, so a plain array
                            // [1,2] with TRes as List<int> resolves to that list.
                            var directResult = JsonConvert.DeserializeObject<TRes>(text);
                            // Create a synthetic envelope with success = true
                            env = new AbpEnvelope<TRes>
                            {
                                result = directResult,
                                success = true
                            };
                        }
                        catch (Exception ex)
                        {
                            throw new Models.API.Content.ApiException(
                                $"Failed to deserialize response: {ex.Message}",
                                code
                            );
                        }
                    }

                    if (env == null)
                        throw new Models.API.Content.ApiException("Invalid JSON - envelope is null", code);

                    // Every path above either built env or threw, so what is set here is the
                    // unwrapped or direct value.
                    tcs.TrySetResult(env.result);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            };

            // Buffer up to 5 MB in memory; for huge bodies prefer streaming variant below
            req.DownloadSettings.ContentStreamMaxBuffered = 5_242_880;

            // The callback and buffer limit are attached before Send, so they are in place when
            // the response arrives.
            req.Send();

            return tcs.Task;
        }
         
        /// <summary>
        /// Streams a response whose top-level object holds a result array, and resolves with the
        /// items as a list once the body is fully parsed. When the download starts, two tasks run:
        /// a pump copying segments from the blocking download stream into a ProducerStream, and a
        /// parser reading JSON tokens from it. The request callback only reports HTTP failure;
        /// success is reported by the parser.
        /// </summary>
        public static Task<List<TItem>> SendStreamingArrayAsync<TItem>(HTTPRequest req)
        {
            var tcs = new TaskCompletionSource<List<TItem>>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Filled only by the parser task and handed back as the task's result.
            var items = new System.Collections.Generic.List<TItem>(); 
            // 8,388,608 bytes is 8 × 1024 × 1024; the factory below reads this setting when the
            // download begins and uses it as the blocking stream's capacity.
            req.DownloadSettings.ContentStreamMaxBuffered = 8388608;  // 8MB to handle large responses without blocking

            // Capacity: 8MB ring buffer to prevent blocking on large responses
            req.DownloadSettings.DownloadStreamFactory = (r, resp, cb) =>
                new Best.HTTP.Response.BlockingDownloadContentStream(resp, r.DownloadSettings.ContentStreamMaxBuffered, cb);
            // Joins the pump task as writer and the parser task as reader; CompleteWriting is what
            // lets the parser reach end of input.
            var pipe = new ProducerStream();

            // Acts only on failure; a successful response leaves completion to the parser. Because
            // both use TrySet, whichever reports first decides the task.
            req.Callback += (r, resp) =>
            {
                if (resp is null || !resp.IsSuccess)
                {
                    var err = resp is null
                        ? $"HTTP request failed: {r.State} {r.Exception?.Message}"
                        : $"HTTP {resp.StatusCode}: {resp.Message}";
                    // resp?.StatusCode passes null as the status when no response arrived.
                    tcs.TrySetException(new Models.API.Content.ApiException(err, resp?.StatusCode));
                }
            };

                // The cast below expects the stream made by the factory set above.
                req.DownloadSettings.OnDownloadStarted += (r, resp, stream) =>
                {
                    var blocking = (Best.HTTP.Response.BlockingDownloadContentStream)stream;

                    // ---- Single BCL pump: BCL drain -> pipe ----
                    _ = System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // CRITICAL: More aggressive wait with timeout to prevent blocking forever
                            var startTime = DateTime.UtcNow;
                            var timeout = TimeSpan.FromSeconds(60); // Max wait time per chunk

                            // Loops until the blocking stream reports completion, taking whatever
                            // segments are ready without waiting on it.
                            while (!blocking.IsCompleted)
                            {
                                // Use TryTake to actually consume data from the BCL buffer
                                if (!blocking.TryTake(out var seg))
                                {
                                    // Check timeout
                                    if (DateTime.UtcNow - startTime > timeout)
                                    {
                                        // The 60 s window restarts after each segment, so it
                                        // limits the gap between segments, not the whole download.
                                        // After a stall the parser gets end of input, and the
                                        // outcome depends on where the JSON was cut.
                                        UnityEngine.Debug.LogWarning($"[API] Stream stalled for {timeout.TotalSeconds}s, aborting");
                                        break;
                                    }
                                    // BCL buffer empty, yield briefly
                                    System.Threading.Thread.Sleep(50);
                                    continue;
                                }

                                // Reset timeout on successful read
                                startTime = DateTime.UtcNow;

                                try
                                {
                                    // Push into our token-gated pump
                                    pipe.Write(seg.Data, seg.Offset, seg.Count);
                                }
                                finally
                                {
                                    // The pooled segment is released right after Write, so Write
                                    // has to be finished with seg.Data before it returns.
                                    Best.HTTP.Shared.PlatformSupport.Memory.BufferPool.Release(seg);
                                }
                            }
                        }
                        finally
                        {
                            // Runs on every exit, including a stall or a throw, so the parser's
                            // reads can reach end of input.
                            pipe.CompleteWriting();
                            blocking.Dispose();
                        }
                    });

                    // ---- Streaming parser (one token per read; yield per item) ----
                    _ = System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // UTF-8 is assumed unless a byte order mark says otherwise; 16384 is a
                            // 16 KiB read buffer.
                            using var sr = new StreamReader(pipe, new System.Text.UTF8Encoding(false), detectEncodingFromByteOrderMarks: true, bufferSize: 16384);
                            // CloseInput lets disposing the reader close the StreamReader and,
                            // with it, the pipe.
                            using var jr = new JsonTextReader(sr) { CloseInput = true };

                            // success stays null when the body has no boolean success field, and
                            // null is treated as success at the end.
                            bool? success = null;
                            string err = null;

                            // A plain JsonSerializer uses Newtonsoft's built-in defaults, not
                            // JsonConvert.DefaultSettings, so globally registered converters do
                            // not apply to items.
                            var ser = new JsonSerializer();

                            while (jr.Read())
                            {
                                // Start tokens such as the root object's brace are passed over;
                                // only property names are acted on, matched case-insensitively, so
                                // Success or RESULT count too.
                                if (jr.TokenType != JsonToken.PropertyName) continue;
                                var prop = (string)jr.Value;

                                if (prop.Equals("success", StringComparison.OrdinalIgnoreCase))
                                {
                                    jr.Read();
                                    if (jr.TokenType == JsonToken.Boolean)
                                        success = (bool)jr.Value;
                                    continue;
                                }
                                // An object error is kept as compact JSON and a string error as it
                                // is; a null error leaves err as it was.
                                if (prop.Equals("error", StringComparison.OrdinalIgnoreCase))
                                {
                                    jr.Read();
                                    if (jr.TokenType == JsonToken.StartObject)
                                        err = JObject.Load(jr).ToString(Formatting.None);
                                    else if (jr.TokenType == JsonToken.String)
                                        err = (string)jr.Value; // Plain string error
                                    continue;
                                }
                                // Items are collected as soon as the array is read, which may be
                                // before a later success field turns out false; in that case the
                                // collected items are dropped and the task fails.
                                if (prop.Equals("result", StringComparison.OrdinalIgnoreCase))
                                {
                                    jr.Read(); // step into array
                                    // A "result" that is not an array (null or object) is skipped
                                    // and yields an empty list.
                                    if (jr.TokenType != JsonToken.StartArray) { jr.Skip(); continue; }

                                    while (jr.Read())
                                    {
                                        if (jr.TokenType == JsonToken.EndArray) break;

                                        // The reader sits on the item's first token when
                                        // Deserialize is called, and rests on its last token
                                        // afterwards, so the next Read moves to the following item
                                        // or EndArray.
                                        var item = ser.Deserialize<TItem>(jr); // consumes exactly one item
                                        items.Add(item);
                                    }
                                    // Reading goes on after the array's end so that later
                                    // envelope fields are still read.
                                    continue;
                                }

                                // Skip consumes the whole value of an unrecognised property, so
                                // names nested inside it are never matched; a body whose root is a
                                // bare array is not read as items.
                                jr.Skip(); // ignore other properties
                            }

                            // Only an explicit false fails. The captured error is appended, which
                            // adds nothing after error= when no error was read.
                            if (success is not null && !success.Value)
                                throw new Models.API.Content.ApiException("ABP success=false. error=" + err);

                            tcs.TrySetResult(items);
                        }
                        catch (Exception ex)
                        {
                            tcs.TrySetException(ex);
                        }
                    });
                }; 

            req.Send();
            return tcs.Task;
        }
         


        /// <summary>
        /// Same pipeline as SendStreamingArrayAsync&lt;TItem&gt;, plus an optional upload body, and
        /// it resolves with an array instead of the list.
        /// </summary>
        public static Task<TItem[]> SendStreamingArrayAsync<TReq, TItem>(
            HTTPRequest req,
            Func<Best.HTTP.Request.Upload.UploadStreamBase> upload)
        {
            var tcs = new TaskCompletionSource<TItem[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            var items = new System.Collections.Generic.List<TItem>();

            // The upload factory runs once here, before the download settings are changed.
            if (upload is not null)
                req.UploadSettings.UploadStream = upload();

            req.DownloadSettings.ContentStreamMaxBuffered = 8388608;  // 8MB to handle large responses without blocking

            // Capacity: 8MB ring buffer to prevent blocking on large responses
            req.DownloadSettings.DownloadStreamFactory = (r, resp, cb) =>
                new Best.HTTP.Response.BlockingDownloadContentStream(resp, r.DownloadSettings.ContentStreamMaxBuffered, cb);
            var pipe = new ProducerStream();

            // On failure this completes the task first; a parser that finishes later finds it
            // already set, and its TrySet has no effect.
            req.Callback += (r, resp) =>
            {
                if (resp is null || !resp.IsSuccess)
                {
                    var err = resp is null
                        ? $"HTTP request failed: {r.State} {r.Exception?.Message}"
                        : $"HTTP {resp.StatusCode}: {resp.Message}";
                    tcs.TrySetException(new Models.API.Content.ApiException(err, resp?.StatusCode));
                }
            };

            // Wired before Send, so it is in place when the body begins to arrive.
            req.DownloadSettings.OnDownloadStarted += (r, resp, stream) =>
            {
                var blocking = (Best.HTTP.Response.BlockingDownloadContentStream)stream;

                // BCL pump -> pipe (single place that reads BCL)
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // CRITICAL: More aggressive wait with timeout to prevent blocking forever
                        var startTime = DateTime.UtcNow;
                        var timeout = TimeSpan.FromSeconds(60); // Max wait time per chunk

                        while (!blocking.IsCompleted)
                        {
                            // Use TryTake to actually consume data from the BCL buffer
                            if (!blocking.TryTake(out var seg))
                            {
                                // Check timeout
                                if (DateTime.UtcNow - startTime > timeout)
                                {
                                    UnityEngine.Debug.LogWarning($"[API] Stream stalled for {timeout.TotalSeconds}s, aborting");
                                    // Breaking out still reaches the finally below, which closes
                                    // the pipe so the parser can finish.
                                    break;
                                }
                                // BCL buffer empty, yield briefly
                                System.Threading.Thread.Sleep(50);
                                continue;
                            }

                            // Reset timeout on successful read
                            startTime = DateTime.UtcNow;

                            try
                            {
                                // Push into our token-gated pump
                                pipe.Write(seg.Data, seg.Offset, seg.Count);
                            }
                            finally
                            {
                                Best.HTTP.Shared.PlatformSupport.Memory.BufferPool.Release(seg);
                            }
                        }
                    }
                    finally
                    {
                        // Closing the pipe before disposing the download stream lets the parser
                        // drain what was written and then see end of input.
                        pipe.CompleteWriting();
                        blocking.Dispose();
                    }
                });

                // Streaming parser (one token per read; yield per item)
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        using var sr = new StreamReader(pipe, new System.Text.UTF8Encoding(false),
                                                        detectEncodingFromByteOrderMarks: true, bufferSize: 16384);
                        using var jr = new JsonTextReader(sr) { CloseInput = true };

                        bool? success = null;
                        string err = null;

                        // Envelope fields may come in any order; each is handled when its property
                        // name is met.
                        while (jr.Read())
                        {
                            if (jr.TokenType != JsonToken.PropertyName) continue;
                            var prop = (string)jr.Value;

                            if (prop.Equals("success", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.Boolean) success = (bool)jr.Value;
                                continue;
                            }
                            if (prop.Equals("error", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.StartObject)
                                    err = JObject.Load(jr).ToString(Formatting.None);
                                else if (jr.TokenType == JsonToken.String)
                                    err = (string)jr.Value; // Plain string error
                                continue;
                            }
                            if (prop.Equals("result", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read(); // step into array
                                if (jr.TokenType != JsonToken.StartArray) { jr.Skip(); continue; }

                                // Created inside the result branch, so it is only built when a
                                // result array is actually met.
                                var ser = new JsonSerializer();
                                while (jr.Read())
                                {
                                    if (jr.TokenType == JsonToken.EndArray) break;
                                    TItem item = ser.Deserialize<TItem>(jr);

                                    items.Add(item);
                                }
                                continue;
                            }

                            jr.Skip();
                        }

                        // A missing success field passes, as in the list variant; only an explicit
                        // false fails the task.
                        if (success is not null && !success.Value)
                            throw new Models.API.Content.ApiException("ABP success=false. error=" + err);

                        // ToArray copies the collected items once into the array the task resolves
                        // with.
                        tcs.TrySetResult(items.ToArray());
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });
            };

            req.Send();
            return tcs.Task;
        }


        // --- Streaming JSON array<TItem> with an event per item ---
        public static Task StreamArrayAsync<TItem>(
            HTTPRequest req,
            Action<TItem> onItem,
            Action<bool?, string> onCompleted = null, // success, errorRaw
            Action<Exception> onError = null)
        {
            // Streams the result array and hands each item to onItem as soon as it is parsed,
            // instead of collecting them. onCompleted receives the success flag and the captured
            // error, and the task completes after it returns. A success of false does not fail
            // this task; it reaches the caller only through onCompleted.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Use a sufficiently large buffer for huge responses
            req.DownloadSettings.ContentStreamMaxBuffered = 8388608;  // 8MB to handle large responses without blocking

            // Capacity: 8MB ring buffer to prevent blocking on large responses
            req.DownloadSettings.DownloadStreamFactory = (r, resp, cb) =>
                new Best.HTTP.Response.BlockingDownloadContentStream(resp, r.DownloadSettings.ContentStreamMaxBuffered, cb);
            // The pump task writes into this pipe and the parser task reads from it.
            var pipe = new ProducerStream();

            // HTTP failures complete the task here without calling onError, which hears only about
            // failures inside the parser task.
            req.Callback += (r, resp) =>
            {
                if (resp is null || !resp.IsSuccess)
                {
                    var err = resp is null
                        ? $"HTTP request failed: {r.State} {r.Exception?.Message}"
                        : $"HTTP {resp.StatusCode}: {resp.Message}";
                    tcs.TrySetException(new Models.API.Content.ApiException(err, resp?.StatusCode));
                }
            };

            // The pump and parser are started only once the body begins downloading, so nothing
            // runs for a request that never gets that far.
            req.DownloadSettings.OnDownloadStarted += (r, resp, stream) =>
            {
                var blocking = (Best.HTTP.Response.BlockingDownloadContentStream)stream;

                // --- Single BCL pump: BCL drain -> pipe ---
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // CRITICAL: More aggressive wait with timeout to prevent blocking forever
                        var startTime = DateTime.UtcNow;
                        var timeout = TimeSpan.FromSeconds(60); // Max wait time per chunk

                        // Polls with a 50 ms sleep when no segment is ready, holding a thread-pool
                        // thread for the length of the download.
                        while (!blocking.IsCompleted)
                        {
                            // Use TryTake to actually consume data from the BCL buffer
                            if (!blocking.TryTake(out var seg))
                            {
                                // Check timeout
                                if (DateTime.UtcNow - startTime > timeout)
                                {
                                    UnityEngine.Debug.LogWarning($"[API] Stream stalled for {timeout.TotalSeconds}s, aborting");
                                    break;
                                }
                                // BCL buffer empty, yield briefly
                                System.Threading.Thread.Sleep(50);
                                continue;
                            }

                            // Reset timeout on successful read
                            startTime = DateTime.UtcNow;

                            try
                            {
                                // Push into our token-gated pump
                                pipe.Write(seg.Data, seg.Offset, seg.Count);
                            }
                            finally
                            {
                                Best.HTTP.Shared.PlatformSupport.Memory.BufferPool.Release(seg);
                            }
                        }
                    }
                    finally
                    {
                        // Completing the pipe here is what lets the parser's Read loop end once
                        // the body or a stall is over.
                        pipe.CompleteWriting();
                        blocking.Dispose();
                    }
                });

                // --- Streaming parser (pull tokens; one item -> event) ---
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Reads from the pipe on this parser task, so parsing keeps pace with the
                        // pump instead of waiting for the full body.
                        using var sr = new StreamReader(pipe, new System.Text.UTF8Encoding(false),
                                                        detectEncodingFromByteOrderMarks: true, bufferSize: 16384);
                        using var jr = new JsonTextReader(sr) { CloseInput = true };

                        // Parse the ABP envelope lightly: we look for key properties
                        bool? success = null;
                        string err = null;

                        var serializer = new JsonSerializer();

                        // Walk: {"result": [ ... ], "success": true, "error": null}
                        // We read tokens through the whole envelope, including the "result" array.
                        while (jr.Read())
                        {
                            if (jr.TokenType != JsonToken.PropertyName) continue;

                            var prop = (string)jr.Value;

                            // Only a boolean token sets success; any other value leaves it null.
                            if (prop.Equals("success", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.Boolean) success = (bool)jr.Value;
                                continue;
                            }

                            if (prop.Equals("error", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.StartObject)
                                    err = JObject.Load(jr).ToString(Formatting.None); // capture error payload
                                else if (jr.TokenType == JsonToken.String)
                                    err = (string)jr.Value; // Plain string error
                                continue;
                            }

                            // Because success may follow result in the body, onItem can run for
                            // every item before a false success is known.
                            if (prop.Equals("result", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read(); // step into StartArray
                                if (jr.TokenType != JsonToken.StartArray) { jr.Skip(); continue; }

                                // Read items until EndArray
                                while (jr.Read())
                                {
                                    if (jr.TokenType == JsonToken.EndArray) break;

                                    // Deserialize exactly one TItem from current token
                                    TItem item = serializer.Deserialize<TItem>(jr);
                                    // Runs on the parser's thread-pool thread, not Unity's main
                                    // thread; an exception thrown from onItem stops parsing and
                                    // goes to onError and the task.
                                    onItem?.Invoke(item); 
                                }

                                continue;
                            }

                            // Not "result": skip quickly
                            jr.Skip();
                        }

                        // Also runs on the parser thread; an exception from onCompleted lands in
                        // the catch below, so onError is called too.
                        onCompleted?.Invoke(success, err);
                        tcs.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        // onError runs before the task faults, so its side effects are in place
                        // when awaiting code resumes.
                        onError?.Invoke(ex);
                        tcs.TrySetException(ex);
                    }
                });
            };

            req.Send();
            return tcs.Task;
        }

        /// <summary>
        /// Same as StreamArrayAsync&lt;TItem&gt;, except that it always uploads body as JSON
        /// through NewtonsoftJsonDataStream, replacing any upload stream already set on req.
        /// </summary>
        public static Task StreamArrayAsync<TReq, TItem>(
            HTTPRequest req,
            TReq body,                                    // <-- generic body
            Action<TItem> onItem,
            Action<bool?, string> onCompleted = null,
            Action<Exception> onError = null)
        {
            // The task carries no value; it only marks the end of streaming or a failure.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

            // Upload JSON
            req.UploadSettings.UploadStream = new Dorvorio.IO.Serialization.NewtonsoftJsonDataStream<TReq>(body);

            // Download buffer
            req.DownloadSettings.ContentStreamMaxBuffered = 8388608;  // 8MB to handle large responses without blocking

            // Capacity: 8MB ring buffer to prevent blocking on large responses
            req.DownloadSettings.DownloadStreamFactory = (r, resp, cb) =>
                new Best.HTTP.Response.BlockingDownloadContentStream(
                    resp,
                    r.DownloadSettings.ContentStreamMaxBuffered,
                    cb
                );

            // The pump task fills this pipe and the parser task drains it, as in the other
            // streaming senders.
            var pipe = new ProducerStream();

            // Reports HTTP failure only; onItem may already have run for items parsed before this
            // fires.
            req.Callback += (r, resp) =>
            {
                if (resp is null || !resp.IsSuccess)
                {
                    var err = resp is null
                        ? $"HTTP request failed: {r.State} {r.Exception?.Message}"
                        : $"HTTP {resp.StatusCode}: {resp.Message}";
                    tcs.TrySetException(new Models.API.Content.ApiException(err, resp?.StatusCode));
                }
            };

            // The pump and parser start together when the body begins downloading.
            req.DownloadSettings.OnDownloadStarted += (r, resp, stream) =>
            {
                var blocking = (Best.HTTP.Response.BlockingDownloadContentStream)stream;

                // BCL → pipe
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // CRITICAL: More aggressive wait with timeout to prevent blocking forever
                        var startTime = DateTime.UtcNow;
                        var timeout = TimeSpan.FromSeconds(60); // Max wait time per chunk

                        // Each segment taken is copied into the pipe and then released back to the
                        // pool.
                        while (!blocking.IsCompleted)
                        {
                            // Use TryTake to actually consume data from the BCL buffer
                            if (!blocking.TryTake(out var seg))
                            {
                                // Check timeout
                                if (DateTime.UtcNow - startTime > timeout)
                                {
                                    UnityEngine.Debug.LogWarning($"[API] Stream stalled for {timeout.TotalSeconds}s, aborting");
                                    break;
                                }
                                // BCL buffer empty, yield briefly
                                System.Threading.Thread.Sleep(50);
                                continue;
                            }

                            // Reset timeout on successful read
                            startTime = DateTime.UtcNow;

                            try
                            {
                                // Push into our token-gated pump
                                pipe.Write(seg.Data, seg.Offset, seg.Count);
                            }
                            finally
                            {
                                Best.HTTP.Shared.PlatformSupport.Memory.BufferPool.Release(seg);
                            }
                        }
                    }
                    finally
                    {
                        // Closing the pipe here lets the parser's Read loop end once the body or a
                        // stall is over.
                        pipe.CompleteWriting();
                        blocking.Dispose();
                    }
                });

                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        using var sr = new StreamReader(
                            pipe,
                            new System.Text.UTF8Encoding(false),
                            detectEncodingFromByteOrderMarks: true,
                            bufferSize: 16384
                        );

                        using var jr = new JsonTextReader(sr) { CloseInput = true };

                        // Optional: handle ABP envelope fields
                        bool? success = null;
                        string err = null;

                        var serializer = new JsonSerializer();

                        // Walks the envelope token by token; only top-level property names reach
                        // the checks below.
                        while (jr.Read())
                        {
                            if (jr.TokenType != JsonToken.PropertyName) continue;

                            var prop = (string)jr.Value;

                            if (prop.Equals("success", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.Boolean)
                                    success = (bool)jr.Value;
                                continue;
                            }

                            if (prop.Equals("error", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read();
                                if (jr.TokenType == JsonToken.StartObject)
                                    err = JObject.Load(jr).ToString(Formatting.None);
                                else if (jr.TokenType == JsonToken.String)
                                    err = (string)jr.Value; // Plain string error
                                continue;
                            }

                            // A result that is not an array is skipped whole and produces no
                            // onItem calls.
                            if (prop.Equals("result", StringComparison.OrdinalIgnoreCase))
                            {
                                jr.Read(); // move to StartArray
                                if (jr.TokenType != JsonToken.StartArray)
                                {
                                    jr.Skip();
                                    continue;
                                }

                                while (jr.Read())
                                {
                                    if (jr.TokenType == JsonToken.EndArray) break;

                                    var item = serializer.Deserialize<TItem>(jr);
                                    // A null onItem still parses every item and then discards it.
                                    onItem?.Invoke(item);
                                }

                                continue;
                            }

                            // unknown property
                            jr.Skip();
                        }

                        // Called with null success when the body had no boolean success field.
                        onCompleted?.Invoke(success, err);
                        tcs.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        // Parser failures go to onError before the task faults; HTTP failures
                        // reach only the task.
                        onError?.Invoke(ex);
                        tcs.TrySetException(ex);
                    }
                });
            };

            // Returns at once; the task completes from the callback on HTTP failure or from the
            // parser task.
            req.Send();
            return tcs.Task;
        }
    }
}
