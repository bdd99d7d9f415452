/*
 * Sends named string arguments to a remote HTTP API as a URL-encoded body and reads each reply as
 * a JSON GenericResponse, then polls long-running tasks until they finish. InvokeSynchronously
 * calls Invoke, which goes through PerformGenericRequest to PerformRequest. PerformRequest builds
 * the body, sends it with the stored credentials and hands the open response to a callback. While
 * the server reports InProgress, InvokeSynchronously keeps asking PerformGenericTaskStatusRequest
 * for the task's status. All requests of one instance share a keep-alive connection group, and
 * Dispose closes that group.
 */
using RalviRio;
using RalviRio.Cloud.Common;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Logging;
using RalviRio.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace RalviRio.Cloud.Common
{
    public sealed class ApiClient : IDisposable
    {
        /// <summary>
        /// url, userName and password must not be null, but the certificate callback is stored as
        /// given without a check.
        /// </summary>
        public ApiClient(string url, string userName, string password, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
        {
            if (url == null)
            {
                throw new ArgumentNullException(az.ctz.Get(15755));
            }

            if (userName == null)
            {
                throw new ArgumentNullException(az.ctz.Get(6140));
            }

            if (password == null)
            {
                throw new ArgumentNullException(az.ctz.Get(6627));
            }

            this.url = url;
            this.remoteCertificateValidationCallback = remoteCertificateValidationCallback;
            // A fresh GUID per instance keeps this client's pooled, authenticated connections
            // apart from those of other instances, so Dispose can close exactly its own.
            this.connectionGroupName = Guid.NewGuid().ToString();
            this.userName = userName;
            this.password = password;
        }

        private string url;
        private RemoteCertificateValidationCallback remoteCertificateValidationCallback;
        private string connectionGroupName;
        private string userName;
        private string password;

        public void Dispose()
        {
            // connectionGroupName is cleared after the first call, so a second Dispose does
            // nothing. ServicePointManager keys service points by scheme, host and port, so
            // looking up the base url finds the same point that url + serverMethod requests used.
            if (connectionGroupName != null)
            {
                ServicePointManager.FindServicePoint(url, null).CloseConnectionGroup(connectionGroupName);
            }

            connectionGroupName = null;
        }

        /// <summary>
        /// The whole body is built in memory first so that ContentLength is known before the
        /// request stream is opened. The response is disposed as soon as requestHandler returns, so
        /// any reading must happen inside the callback.
        /// </summary>
        private void PerformRequest(string serverMethod, NameValueCollection arguments, Action<HttpWebResponse> requestHandler)
        {
            using (var memoryStream = new RalviRio.Core.MSMemoryStream())
            {
                // The writer is flushed but never disposed, because disposing a StreamWriter would
                // also close memoryStream before it is copied.
                var writer = new StreamWriter(memoryStream, new UTF8Encoding(false));
                {
                    bool isFirst = true;

                    foreach (var argumentKey in arguments.AllKeys)
                    {
                        // The '&' goes only between pairs. For example, {a: "x y", b: null} is
                        // written as "a=x+y&b=".
                        if (!isFirst)
                        {
                            writer.Write('&');
                        }
                        else
                        {
                            isFirst = false;
                        }

                        writer.Write(HttpUtility.UrlEncode(argumentKey, Encoding.UTF8));
                        writer.Write('=');
                        // A null value is sent as an empty value, so its key still reaches the
                        // server.
                        writer.Write(HttpUtility.UrlEncode(arguments[argumentKey] ?? string.Empty, Encoding.UTF8));
                    }
                }

                // Without this flush the encoded bytes could still sit in the writer's buffer, and
                // both memoryStream.Length and the copy would miss them.
                writer.Flush();

                var request = (HttpWebRequest)WebRequest.Create(url + serverMethod);
                InfrastructureHttp.SetRemoteCertificateValidationCallback(request, remoteCertificateValidationCallback);

                try
                {
                    request.ConnectionGroupName = connectionGroupName;

                    request.Proxy = null;

                    request.Method = az.ctz.Get(28937);
                    request.KeepAlive = true;
                    request.ContentLength = memoryStream.Length;
                    request.ContentType = az.ctz.Get(73334);
                    request.Credentials = new NetworkCredential(userName, password);
                    // Together with PreAuthenticate, this lets later requests in the group reuse
                    // an already authenticated connection and send credentials without waiting for
                    // a challenge.
                    request.UnsafeAuthenticatedConnectionSharing = true;
                    request.PreAuthenticate = true;
                    request.AllowWriteStreamBuffering = true;

                    using (var requestStream = request.GetRequestStream())
                    {
                        // Writing left the position at the end, so the stream is rewound before
                        // its bytes are copied into the request.
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        RalviRio.RestApi.Utilities.StreamCopy(memoryStream, requestStream);
                    }

                    using (var response = request.GetResponse())
                    {
                        requestHandler((HttpWebResponse)response);
                    }
                }
                finally
                {
                    // Runs on both success and failure, including when GetResponse throws for an
                    // error status and requestHandler is never called.
                    InfrastructureHttp.SetHttpWebRequestFinalizerSuppression(request);
                }
            }
        }

        private RalviRio.RestApi.Models.GenericResponse PerformGenericRequest(string serverMethod, NameValueCollection arguments)
        {
            RalviRio.RestApi.Models.GenericResponse result = null;

            this.PerformRequest(serverMethod, arguments, (response) =>
            {
                using (var responseStream = response.GetResponseStream())
                {
                    using (var responseReader = new StreamReader(responseStream, Encoding.UTF8))
                    {
                        using (var responseJsonReader = new JsonTextReader(responseReader))
                        {
                            // With MissingMemberHandling.Error, a reply that has a JSON property
                            // GenericResponse does not define makes deserialization throw instead
                            // of ignoring the property.
                            var responseJsonSerializer = new JsonSerializer { MissingMemberHandling = MissingMemberHandling.Error };
                            result = responseJsonSerializer.Deserialize<RalviRio.RestApi.Models.GenericResponse>(responseJsonReader);
                        }
                    }
                }
            });

            // result is set inside the callback before PerformRequest returns. It stays null only
            // if the callback never runs, which happens when an exception propagates first.
            return result;
        }

        public RalviRio.RestApi.Models.GenericResponse Invoke(string method, NameValueCollection arguments)
        {
            return this.PerformGenericRequest(az.ctz.Get(293301) + method, arguments);
        }

        public RalviRio.RestApi.Models.GenericResponse PerformGenericTaskStatusRequest(string token, int statusVersion, int maxWaitTime)
        {
            var arguments = new NameValueCollection();
            arguments.Add(az.ctz.Get(10071), token);
            // Invariant culture keeps the numbers as plain digits whatever the server process's
            // culture is.
            arguments.Add(az.ctz.Get(244376), statusVersion.ToString(CultureInfo.InvariantCulture));
            arguments.Add(az.ctz.Get(244409), maxWaitTime.ToString(CultureInfo.InvariantCulture));
            return this.PerformGenericRequest(az.ctz.Get(293318), arguments);
        }

        public void DiscardTask(string token)
        {
            var arguments = new NameValueCollection();
            arguments.Add(az.ctz.Get(10071), token);
            // The empty handler ignores the reply body, and PerformRequest still disposes the
            // response.
            this.PerformRequest(az.ctz.Get(293339), arguments, (response) => { });
        }

        public T InvokeSynchronously<T>(string method) where T : class { return this.InvokeSynchronously<T>(method, null); }
        /// <summary>
        /// A null arguments is replaced by an empty collection. The loop has no count or time limit
        /// of its own: it ends only when the status is no longer InProgress or a request throws.
        /// </summary>
        public T InvokeSynchronously<T>(string method, NameValueCollection arguments) where T : class
        {
            if (arguments == null)
            {
                arguments = new NameValueCollection();
            }

            var response = Invoke(method, arguments);
            string token = null;

            while (response.StatusCode == RestApi.Models.ApiClientStatus.InProgress)
            {
                // Only the first token a response carries is kept, and later tokens are ignored. A
                // null StatusVersion is sent as -1, and each poll passes 5000 as the wait value.
                if (token == null && response.Token != null)
                {
                    token = response.Token;
                }

                response = PerformGenericTaskStatusRequest(token, response.StatusVersion ?? -1, 5000);
            }

            // A missing StatusCode counts as InvalidObject, so it falls to the default branch and
            // throws ApiClientException with response.Error.
            switch (response.StatusCode ?? RestApi.Models.ApiClientStatus.InvalidObject)
            {
                case RestApi.Models.ApiClientStatus.OK:
                    {
                        if (response.Result != null)
                        {
                            // A result that is already a T is returned as it is, and any other
                            // result is converted. A null result gives default(T), which is null
                            // because T is a class.
                            if (response.Result is T)
                            {
                                return response.Result as T;
                            }
                            else
                            {
                                return ak.ahd.ljo<T>(response.Result);
                            }
                        }
                        else
                        {
                            return default(T);
                        }
                    }

                case RestApi.Models.ApiClientStatus.Cancelled:
                    throw new ServerCancelledException();

                default:
                    throw new ApiClientException(response.Error);
            }
        }
    }
}
