/*
 * Runs named API methods on a thread-pool worker and tracks each call by a random token, so a slow
 * call can be polled or cancelled later. ProcessAuthenticatedInvokeRequest builds an
 * ApiCallContext, stores it in a token-keyed dictionary, starts InternalInvoke asynchronously and
 * waits up to the given timeout. The worker resolves the method through ApiMethodRegistry and
 * records success, cancellation or failure on the context. ProcessGetStatusRequest and
 * ProcessCancelAsyncRequest later find the same context by token, and every access to the shared
 * dictionary happens under a lock on it. An entry is removed once its status is consumed, or when
 * a later invoke finds it expired.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using RalviRio;
using RalviRio.Common.Interfaces;

internal sealed class ApiHost {
    private ApiMethodRegistry _apiTypeInfo;
    /// <summary>
    /// Shared by concurrent request threads and always accessed under lock(_contextDict).
    /// </summary>
    private Dictionary<string, ApiCallContext> _contextDict = new Dictionary<string, ApiCallContext>();
    private string _tokenPrefix;

    public ApiHost(Type type, string tokenPrefix = "") {
        if (type == null) {
            throw new ArgumentNullException("type");
        }
        _apiTypeInfo = new ApiMethodRegistry(type);

        _tokenPrefix = tokenPrefix;
    }

    public ApiCallStatus ProcessAuthenticatedInvokeRequest(RemoteClientInfo remoteInfo, object authInfo, Action<Action<object>> provideInvokeTarget, string methodName, NameValueCollection args, int millisecondsTimeout) {
        if (provideInvokeTarget == null) {
            throw new ArgumentNullException("provideInvokeTarget");
        }

        if (methodName == null) {
            throw new ArgumentNullException("methodName");
        }

        if (args == null) {
            throw new ArgumentNullException("args");
        }

        // generate token
        Byte[] binData = new Byte[16];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create()) {
            random.GetBytes(binData);
        }
        // The token is the prefix followed by the string form of 16 bytes from a cryptographic
        // generator.
        string token = _tokenPrefix + ByteArrayUtility.ToString(binData);

        // build apiCallContext
        ApiCallContext context = new ApiCallContext(remoteInfo, authInfo, token, methodName, args);

        // remove completed requests that were not fetched by the client within the expirationTime
        CleanupContextDict();

        // add to context dict
        lock (_contextDict) {
            // Add throws ArgumentException on a duplicate key, so each token must be unique in the
            // dictionary.
            _contextDict.Add(context.Token, context);
        }

        // BeginInvoke runs InternalInvoke on a thread-pool thread, and WaitOne returns on
        // completion or after millisecondsTimeout; if the timeout elapses first, the call keeps
        // running in the background.
        InternalInvokeHandler begInv = this.InternalInvoke;

        // wait for completion
        int pendingUsers = 2;
        IAsyncResult asyncResult = begInv.BeginInvoke(provideInvokeTarget, context, ar => {
            begInv.EndInvoke(ar);
            if (Interlocked.Decrement(ref pendingUsers) == 0) {
                ar.AsyncWaitHandle.Close();
            }
        }, null);
        asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout);
        if (Interlocked.Decrement(ref pendingUsers) == 0) {
            asyncResult.AsyncWaitHandle.Close();
        }

        // tell the caller that we have a result or we will notify him later
        bool isConsumed;
        // isConsumed decides whether the entry can be dropped now or whether the token must be
        // handed back so the client can poll.
        var result = context.GetApiCallStatus(-1, 0, out isConsumed);

        // remove
        if (isConsumed) {
            lock (_contextDict) {
                _contextDict.Remove(context.Token);
            }
        } else {
            result.Token = context.Token;
        }

        return result;
    }

    /// <summary>
    /// Cleanup expired elements on every call
    /// </summary>
    private void CleanupContextDict() {
        lock (_contextDict) {
            List<string> expiredTokens = new List<string>();
            foreach (KeyValuePair<string, ApiCallContext> kvp in _contextDict) {
                if (kvp.Value.HasExpired == true) {
                    expiredTokens.Add(kvp.Key);
                }
            }

            // Removal happens in a second pass because changing a Dictionary while it is being
            // enumerated throws InvalidOperationException.
            foreach (string token in expiredTokens) {
                _contextDict.Remove(token);
            }
        }
    }

    private delegate void InternalInvokeHandler(Action<Action<object>> provideInvokeTarget, ApiCallContext context);

    /// <summary>
    /// Invokes the API method in the other thread
    /// </summary>
    private void InternalInvoke(Action<Action<object>> provideInvokeTarget, ApiCallContext context) {
        try {
            CultureHelper.SafeSetCulturesIfNotNull("en-US", "en-US"); // Make some less important parts of the application (e.g. Date formats) behave independently of the client's culture.

            try {
                var apiMethodInfo = _apiTypeInfo.GetMethodInfo(context.MethodName);
                object result = null;
                // The guard stays attached only while the method runs and is disposed even when
                // the method throws.
                using (CancellationGuard.Attach(context)) {
                    // The caller supplies the target object by invoking this callback, so it
                    // decides what the API method runs against; result is captured through the
                    // closure.
                    provideInvokeTarget((target) => {
                        result = apiMethodInfo.Invoke(context, target);
                    });
                }
                context.SetStatusSucceeded(result);
            } catch (ServerCancelledException) {
                context.SetStatusCancelled();
            } catch (Exception ex) {
                context.SetStatusFailed(ex);
            }
        } catch {
        }
    }

    public ApiCallStatus ProcessGetStatusRequest(string token, int lastKnownStatusVersion, int millisecondsTimeout) {
        if (token == null) {
            throw new ArgumentNullException("token");
        }

        // retrieve from contextdict
        ApiCallContext context;
        // Only the lookup is locked, so the wait below runs outside the lock and does not block
        // other requests.
        lock (_contextDict) {
            _contextDict.TryGetValue(token, out context);
        }

        // An unknown token means the entry was consumed, removed as expired, or never issued.
        if (context == null) {
            throw new InvalidOperationException("The API call status is no longer available.");
        }

        // wait for a change
        bool isConsumed;
        var result = context.GetApiCallStatus(lastKnownStatusVersion, millisecondsTimeout, out isConsumed);

        // remove from dictionary
        if (isConsumed) {
            lock (_contextDict) {
                _contextDict.Remove(context.Token);
            }
        }

        // set token
        result.Token = context.Token;
        return result;
    }

    public void ProcessCancelAsyncRequest(string token) {
        if (token == null) {
            throw new ArgumentNullException("token");
        }

        lock (_contextDict) {
            ApiCallContext context;
            // Unknown or already removed tokens are ignored without error.
            if (_contextDict.TryGetValue(token, out context)) {
                context.CancelAsync();
            }
        }
    }

    public bool ContainsMethod(string methodName) {
        return _apiTypeInfo.ContainsMethod(methodName);
    }
}
