/*
 * Sends authenticated GET and DELETE requests to a Graph API endpoint, retrying when the transport
 * fails or the service throttles, and can write a connection log. Each public call starts a retry
 * counter at zero and passes it by reference to a request method. That method builds the request
 * through the authentication object, increments the counter and sends it. On an
 * HttpResponseException it hands off to a handler, which may sleep and call the request method
 * again, so retries run as mutual recursion. Logging happens only after Initialize has created the
 * debug log.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using SR = RalviRio.Connectors.Mailboxes.SR;

/// <summary>
/// HttpConnection abstracting REST/HTTP operations (GET/DELETE) using <see cref="JsonSerializer"/>.
/// </summary>
internal sealed class GraphClient : IDisposable
{
    /// <summary>
    /// Builds every request and supplies the URLs and scope logged in Initialize; the constructor
    /// rejects null, so it is never null.
    /// </summary>
    private readonly IGraphAuthentication authentication;
    /// <summary>
    /// Stays null unless Initialize is called with true; every log method skips writing while it is
    /// null.
    /// </summary>
    private DebugLog connlog = null;

    /// <summary>
    /// Response header read by TryDetermineDelay as a wait in whole seconds.
    /// </summary>
    private const string RetryAfter = "Retry-After";
    /// <summary>
    /// Request header added on every attempt after the first.
    /// </summary>
    private const string RetryAttempt = "Retry-Attempt";
    /// <summary>
    /// Multiplier in TryDetermineDelay, which waits 2^retryCount * 3 seconds.
    /// </summary>
    private const int ExponentialDelayBase = 3;
    private const int ExponentialMaxDelay = 180;
    private const int StandardMaxDelay = 10;
    /// <summary>
    /// The retry handlers give up once the shared counter exceeds this, so one call reaches the
    /// server at most four times.
    /// </summary>
    private const int MaxRetryCount = 3;

    /// <summary>
    /// Makes JSON property names match regardless of letter case.
    /// </summary>
    private static readonly JsonSerializerOptions DefaultDeserializeOptions = new JsonSerializerOptions()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// Starting at MinValue guarantees a notice on the first throttle; after that, notices come at
    /// most once a minute.
    /// </summary>
    private DateTime lastThrottlingMessage = DateTime.MinValue;


    public GraphClient(IGraphAuthentication authentication)
    {
        if (authentication == null)
        {
            throw new ArgumentNullException(nameof(authentication));
        }

        this.authentication = authentication;
    }


    /// <summary>
    /// Logs the endpoints and scope, then creates the debug log only when asked.
    /// </summary>
    public void Initialize(bool writeConnectionDebugLog)
    {
        Logger.Info("Graph Authentication endpoint used : $", authentication.AuthorityBaseUrl);
        Logger.Info("Graph API endpoint used : $", authentication.GraphApiBaseUrl);
        Logger.Info("Graph API scope used : $", authentication.GraphApiScope);
        
        if (writeConnectionDebugLog)
        {
            Logger.Info("Graph connection debug log enabled.");
            connlog = new DebugLog();
        }
        else
        {
            Logger.Info("Graph connection debug log disabled.");
        }
    }


    /// <summary>
    /// Disposes the debug log and sets the field to null, so later log calls write nothing.
    /// </summary>
    public void Dispose()
    {
        GC.SuppressFinalize(this);
        DisposeHelper.DisposeAndNull(ref connlog);
    }

    
    /// <summary>
    /// Copies the body into the caller's stream. Only the transport and throttling retries apply
    /// here; there is no loop for bad JSON.
    /// </summary>
    internal void ExecuteGetRequestStream(string requestUri, Stream stream)
    {
        var retryCount = 0;
        using (var response = InternalGetExecuteRequest(requestUri, "application/octet-stream,application/json", ref retryCount))
        {
            response.FillResponseStream(stream);
        }
    }


    /// <summary>
    /// Retries a JsonException by sending the request again. It uses the same counter as the
    /// transport retries, so both kinds draw on one budget.
    /// </summary>
    internal T ExecuteGetRequest<T>(string requestUri, string acceptHeader = "application/json") where T : class
    {
        var retryCount = 0;
        // Example with no transport failures: each call raises the counter by one. Three parse
        // failures in a row sleep 2, 4 and 8 seconds, the loop ends at 3, and GraphException is
        // thrown.
        while (retryCount < MaxRetryCount)
        {
            using (var response = InternalGetExecuteRequest(requestUri, acceptHeader, ref retryCount))
            {
                try
                {
                    return Deserialize<T>(response);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);

                    // Any other exception is logged and rethrown, including GraphException from
                    // the handlers.
                    if (ex is JsonException)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(BackoffDelay(retryCount)));
                        // Leaving the using block disposes this response before the next request
                        // is sent.
                        continue;
                    }

                    throw;
                }
            }
        }

        throw new GraphException(SR.GraphResponseExceptionText);
    }


    /// <summary>
    /// Returns the response of the first GET that succeeds, either this one or a retry reached
    /// through the handler. Exceptions other than HttpResponseException go straight to the caller.
    /// </summary>
    private IHttpResponse InternalGetExecuteRequest(string requestUri, string acceptHeader, ref int retryCount)
    {
        IHttpRequestInfo request;
        if (retryCount == 0)
        {
            request = authentication.GetAuthenticatedGraphRequest(requestUri, "GET", acceptHeader);
        }
        else
        {
            // The header carries the value before this attempt's increment, so the second request
            // sends 1 and the third sends 2.
            request = authentication.GetAuthenticatedGraphRequest(requestUri, "GET", acceptHeader, (RetryAttempt, $"{retryCount}"));
        }
        retryCount++;

        LogRequest(request);

        IHttpResponse response = null;
        try
        {
            response = request.GetResponse();
            LogResponse(response);
        }
        catch (HttpResponseException ex)
        {
            LogWebException(ex);
            // Capturing the exception keeps its original stack trace if it is rethrown later.
            response = HandleExceptionAndMaybeRetry(ExceptionDispatchInfo.Capture(ex), requestUri, acceptHeader, ref retryCount);
        }
        return response;
    }

    /// <summary>
    /// After a failed GET, either rethrows, gives up with GraphException, or waits and resends.
    /// </summary>
    private IHttpResponse HandleExceptionAndMaybeRetry(ExceptionDispatchInfo edi, string requestUri, string acceptHeader, ref int retryCount)
    {
        HttpResponseException ex = edi.SourceException as HttpResponseException;
        try
        {
            // With no response (a transport failure), retries follow BackoffDelay: counts 1, 2 and
            // 3 retry after 2, 4 and 8 seconds, and at 4 the original exception is rethrown.
            if (ex.Response == null)
            {
                if (retryCount > MaxRetryCount)
                {
                    edi.Throw();
                    // Throw always throws, so this line is never reached; it only satisfies the
                    // compiler.
                    throw new Exception();
                }

                Thread.Sleep(TimeSpan.FromSeconds(BackoffDelay(retryCount)));
                return InternalGetExecuteRequest(requestUri, acceptHeader, ref retryCount);
            }

            // Codes other than 429, 503 and 504 are rethrown unchanged.
            if (!ShouldRetry(ex.Response.StatusCode))
            {
                edi.Throw();
                throw new Exception();
            }

            int delay;
            if (retryCount > MaxRetryCount)
            {
                var msg = ex.Response.StatusCode switch
                {
                    (HttpStatusCode)429 => SR.GraphRetriesExceededTenantThrottledException,
                    HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout => SR.GraphRetriesExceededServiceThrottledException,
                    _ => SR.GraphResponseExceptionText,
                };
                throw new GraphException(msg);
            }

            if (lastThrottlingMessage.AddMinutes(1) < DateTime.UtcNow)
            {
                UserMessageList.Current.Information(SR.GraphThrottlingOccured(Convert.ToInt32(ex.Response.StatusCode)), false);
                lastThrottlingMessage = DateTime.UtcNow;
            }
                
            // When this returns false, the request is resent at once with no sleep.
            if (TryDetermineDelay(ex.Response, retryCount, out delay))
            {
                Logger.Warn($"Graph delaying next request for {delay} seconds.");
                Thread.Sleep(TimeSpan.FromSeconds(delay));
            }

            return InternalGetExecuteRequest(requestUri, acceptHeader, ref retryCount);
        }
        finally
        {
            // Runs after any nested retry returns or throws, so failed responses are disposed in
            // reverse order.
            ex.Response?.Dispose();
        }
    }

    internal void ExecuteDeleteRequest(string requestUri)
    {
        var retryCount = 0;
        InternalDeleteRequest(requestUri, ref retryCount);
    }

    /// <summary>
    /// Returns normally only after some DELETE attempt, this one or a nested retry, succeeds.
    /// </summary>
    private void InternalDeleteRequest(string requestUri, ref int retryCount)
    {
        IHttpRequestInfo request;
        if (retryCount == 0)
        {
            request = authentication.GetAuthenticatedGraphRequest(requestUri, "DELETE", "application/json");
        }
        else
        {
            request = authentication.GetAuthenticatedGraphRequest(requestUri, "DELETE", "application/json", (RetryAttempt, $"{retryCount}"));
        }
        retryCount++;

        LogRequest(request);

        IHttpResponse response = null;
        try
        {
            response = request.GetResponse();
            LogResponse(response);

            return;
        }
        catch (HttpResponseException ex)
        {
            LogWebException(ex);
            // False rethrows the original exception; true means a nested attempt already
            // succeeded.
            if (!HandleExceptionAndMaybeRetryDelete(ex, requestUri, ref retryCount))
            {
                throw;
            }
        }
        finally
        {
            // On the failure path, response is still null; the handler disposes the failed
            // response instead.
            response?.Dispose();
        }
    }

    /// <summary>
    /// Follows the GET handler, but returns false instead of rethrowing and shows no throttling
    /// notice.
    /// </summary>
    private bool HandleExceptionAndMaybeRetryDelete(HttpResponseException ex, string requestUri, ref int retryCount)
    {
        try
        {
            if (ex.Response == null)
            {
                if (retryCount > MaxRetryCount)
                {
                    return false;
                }

                Thread.Sleep(TimeSpan.FromSeconds(BackoffDelay(retryCount)));
                InternalDeleteRequest(requestUri, ref retryCount);
                return true;
            }

            if (!ShouldRetry(ex.Response.StatusCode))
            {
                return false;
            }

            int delay;
            if (retryCount > MaxRetryCount)
            {
                var msg = ex.Response.StatusCode switch
                {
                    (HttpStatusCode)429 => SR.GraphRetriesExceededTenantThrottledException,
                    HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout => SR.GraphRetriesExceededServiceThrottledException,
                    _ => SR.GraphResponseExceptionText,
                };
                throw new GraphException(msg);
            }

            if (TryDetermineDelay(ex.Response, retryCount, out delay))
            {
                Thread.Sleep(TimeSpan.FromSeconds(delay));
            }

            InternalDeleteRequest(requestUri, ref retryCount);
        }
        finally
        {
            ex.Response?.Dispose();
        }

        return true;
    }


    /// <summary>
    /// Replaces the Authorization value with *** in any letter case, so the token is not written to
    /// the log.
    /// </summary>
    private void LogRequest(IHttpRequestInfo request)
    {
        if (connlog == null)
        {
            return;
        }

        connlog.WriteLine("Request: " + request.Method + " " + request.RequestUri);
        connlog.WriteLine("Request Time: " + DateTime.Now.ToString("O", CultureInfo.InvariantCulture));
        connlog.WriteLine("Request Headers:");
        foreach (var item in request.Headers)
        {
            connlog.WriteLine(item.Key + ": " + (string.Equals(item.Key, "Authorization", StringComparison.OrdinalIgnoreCase) ? "***" : item.Value));
        }

        connlog.WriteCRLF();
    }


    private void LogResponse(IHttpResponse response)
    {
        if (connlog == null)
        {
            return;
        }

        connlog.WriteLine("Response Time: " + DateTime.Now.ToString("O", CultureInfo.InvariantCulture));
        if (response == null)
        {
            connlog.WriteLine("Response: (no response - transport-level failure)");
        }
        else
        {
            connlog.WriteLine($"Response: {(int)response.StatusCode} {response.StatusDescription}");
            connlog.WriteLine("Response Headers:");
            foreach (var item in response.Headers)
            {
                connlog.WriteLine(item.Key + ": " + item.Value);
            }
        }

        connlog.WriteCRLF();
    }

    private void LogWebException(HttpResponseException ex)
    {
        // The status is written only when the log exists; LogResponse checks for null on its own.
        connlog?.WriteLine($"Response WebException Status: {ex.Status}");
        LogResponse(ex.Response);
    }

    /// <summary>
    /// Buffers the whole body first. The reader detects a byte-order mark, falls back to UTF-8, and
    /// leaves the memory stream open for the outer using to dispose.
    /// </summary>
    private static T Deserialize<T>(IHttpResponse response) where T : class
    {
        using (var ms = new MemoryStream())
        {
            response.FillResponseStream(ms);
            // Rewinds so reading starts at the first byte.
            ms.Position = 0;

            using (var reader = new StreamReader(ms, Encoding.UTF8, true, 1024, true))
            {
                return JsonSerializer.Deserialize<T>(reader.ReadToEnd(), DefaultDeserializeOptions);
            }
        }
    }

    /// <summary>
    /// Returns false for codes that are not retried, and for a Retry-After of zero or less, so the
    /// caller does not sleep.
    /// </summary>
    private bool TryDetermineDelay(IHttpResponse response, int retryCount, out int delay)
    {
        delay = -1;
        if (!ShouldRetry(response.StatusCode))
        {
            return false;
        }

        // A missing or non-integer Retry-After falls through to the computed backoff.
        if (response.Headers.ContainsKey(RetryAfter) && int.TryParse(response.Headers[RetryAfter], out delay))
        {
            return delay > 0;
        }

        // Apply standard exponential backoff mechanism for for Hard Throttling.
        delay = Math.Min((int)Math.Pow(2, retryCount) * ExponentialDelayBase, ExponentialMaxDelay);
        // Counts 1, 2 and 3 give 6, 12 and 24 seconds. The 180 cap would first apply at count 6,
        // but the handlers stop above 3.
        return true;
    }

    /// <summary>
    /// Waits 2^retryCount seconds capped at 10: counts 1 to 3 give 2, 4 and 8, and count 4 gives
    /// 10. It also logs the wait.
    /// </summary>
    private int BackoffDelay(int retryCount)
    {
        var delay = Math.Min((int)Math.Pow(2, retryCount), StandardMaxDelay);
        Logger.Warn($"Graph delaying next request for {delay} seconds.");
        return delay;
    }


    /// <summary>
    /// Both retry handlers and TryDetermineDelay check codes against this test.
    /// </summary>
    private static bool ShouldRetry(HttpStatusCode statusCode)
    {
        return statusCode == HttpStatusCode.ServiceUnavailable
            || statusCode == HttpStatusCode.GatewayTimeout
            || statusCode == (HttpStatusCode)429 /* HttpCode 429 TooManyRequest introduced in .NET 4.7 */;
    }
}
