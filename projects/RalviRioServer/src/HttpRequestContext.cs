/*
 * Wraps one HttpListener request and its response behind HttpRequestContext: it reads request
 * metadata, the query string, cookies, Basic credentials and a body that may be gzip-compressed,
 * and it writes the status, content type, caching headers, cookies and body. ResponseWriter
 * buffers text in memory and gzip-compresses it when the client's Accept-Encoding mentions gzip.
 * It then hands the buffer to HttpRequestContext.WriteResponse and marks the response as
 * gzip-encoded. The string-body WriteResponse and the fixed 400/401/403/404/302 responses all go
 * through ResponseWriter. Cookies and the cacheable flag are stored on the context and only
 * applied inside WriteResponse, so they must be set before it runs. ServerCertificateManager and
 * SslBinding manage HTTP API SSL entries per endpoint, and SslBinding frees in Dispose the
 * unmanaged memory that GetConfigInformation allocates.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web;
using RalviRio.Core;

internal sealed class HttpRequestContext {
    /// <summary>
    /// Each thread has its own copy of this field, so it starts as null on every thread until
    /// something assigns it there.
    /// </summary>
    [ThreadStatic]
    public static HttpRequestContext Current;

    private HttpListenerContext listenerContext;
    /// <summary>
    /// Stored as given and exposed unchanged through RequestFPath; the constructor guarantees it is
    /// never null.
    /// </summary>
    private string[] requestFPath;
    private string[] requestVPath;
    /// <summary>
    /// Cache filled by the first read of RequestQueryString; null means not parsed yet.
    /// </summary>
    private NameValueCollection requestQueryString;

    /// <summary>
    /// Set by SetResponseCacheable and read only in WriteResponse to choose between the one-day
    /// caching headers and the no-cache headers.
    /// </summary>
    private bool responseCacheable;
    /// <summary>
    /// Created lazily by ResponseCookies; while null, WriteResponse emits no Set-Cookie headers.
    /// </summary>
    private CookieCollection responseCookies;
    /// <summary>
    /// When true, WriteResponse leaves the final response.Close() to the OWIN host.
    /// </summary>
    private readonly bool inOwinContext;

    /// <summary>
    /// Rejects null for each of the three required arguments; inOwinContext defaults to false,
    /// meaning the response is closed after writing.
    /// </summary>
    public HttpRequestContext(HttpListenerContext listenerContext, string[] requestFPath, string[] requestVPath, bool inOwinContext = false) {
        if (listenerContext == null) {
            throw new ArgumentNullException("listenerContext");
        }
        if (requestFPath == null) {
            throw new ArgumentNullException("requestFPath");
        }
        if (requestVPath == null) {
            throw new ArgumentNullException("requestVPath");
        }

        this.listenerContext = listenerContext;
        this.requestFPath = requestFPath;
        this.requestVPath = requestVPath;
        this.inOwinContext = inOwinContext;
    }

    /// <summary>
    /// Returns a normalized SID string only for an authenticated WindowsIdentity that has a SID;
    /// anonymous, Basic or other identities yield null.
    /// </summary>
    public string RemoteIdentitySid {
        get {
            string remoteSid = null;
            var user = listenerContext.User;
            if (user != null) {
                var winUser = user.Identity as System.Security.Principal.WindowsIdentity;
                if ((winUser != null) && winUser.IsAuthenticated && (winUser.User != null)) {
                    remoteSid = StringNormalizer.Normalize(winUser.User.Value);
                }
            }

            return remoteSid;
        }
    }

    public System.Net.IPEndPoint RemoteEndPoint {
        get { return listenerContext.Request.RemoteEndPoint; }
    }

    public string RequestHttpMethod {
        // Upper-cased so callers can compare against "GET" or "POST" regardless of the client's
        // casing.
        get { return listenerContext.Request.HttpMethod.ToUpperInvariant(); }
    }

    public string RequestAbsolutePath {
        get { return listenerContext.Request.Url.AbsolutePath; }
    }

    public string RequestPathAndQuery {
        get { return listenerContext.Request.Url.PathAndQuery; }
    }

    public bool RequestIsSecureConnection {
        get { return listenerContext.Request.IsSecureConnection; }
    }

    public string[] RequestFPath {
        get { return requestFPath; }
    }

    public string[] RequestVPath {
        get { return requestVPath; }
    }

    /// <summary>
    /// Parses once and caches the result, so later reads return the same collection, including any
    /// changes callers made to it. Example: "?a=1&amp;b=%C3%A9" is trimmed to "a=1&amp;b=%C3%A9",
    /// giving a="1" and b="é" decoded as UTF-8.
    /// </summary>
    public NameValueCollection RequestQueryString {
        get {
            if (requestQueryString != null) {
                return requestQueryString;
            }

            var queryString = listenerContext.Request.Url.Query;
            if (queryString != null) {
                // TrimStart removes every leading '?', so "??a=1" also becomes "a=1".
                queryString = queryString.TrimStart(new[] { '?' });
                if (queryString != string.Empty) {
                    requestQueryString = HttpUtility.ParseQueryString(queryString, Encoding.UTF8);
                    return requestQueryString;
                }
            }

            // A missing query, or one that is just "?", yields an empty collection rather than
            // null.
            requestQueryString = new NameValueCollection();
            return requestQueryString;
        }
    }

    /// <summary>
    /// Returns the cookie value URL-decoded as UTF-8 and normalized, or null when there are no
    /// cookies, no cookie with this name, or a null value.
    /// </summary>
    public string GetRequestCookieValue(string name) {
        var cookies = listenerContext.Request.Cookies;
        if (cookies != null) {
            var cookie = cookies[name];
            if ((cookie != null) && (cookie.Value != null)) {
                return StringNormalizer.Normalize(HttpUtility.UrlDecode(cookie.Value, Encoding.UTF8));
            }
        }

        return null;
    }

    public NameValueCollection RequestHeaders {
        get { return listenerContext.Request.Headers; }
    }

    public string RequestUserAgent {
        get { return listenerContext.Request.UserAgent; }
    }

    public string[] RequestUserLanguages {
        get { return listenerContext.Request.UserLanguages; }
    }

    public string[] RequestAcceptTypes {
        get { return listenerContext.Request.AcceptTypes; }
    }

    public string RequestContentType {
        get { return listenerContext.Request.ContentType; }
    }

    public bool RequestGZip {
        get {
            var header = RequestHeaders["Accept-Encoding"];
            // Plain case-sensitive substring test: "gzip, deflate" gives true, "GZIP" gives false,
            // and "gzip;q=0" still gives true.
            return header != null && header.Contains("gzip");
        }
    }

    public CookieCollection ResponseCookies {
        get {
            // Merely reading this property creates the collection, which WriteResponse then
            // iterates; an empty collection adds no headers.
            if (responseCookies == null) {
                responseCookies = new CookieCollection();
            }
            return responseCookies;
        }
    }

    /// <summary>
    /// Null unless the listener authenticated the request with Basic authentication.
    /// </summary>
    public string RequestBasicUserName {
        get {
            if (listenerContext.User == null) {
                return null;
            }

            var id = listenerContext.User.Identity as HttpListenerBasicIdentity;
            if (id == null) {
                return null;
            }

            return StringNormalizer.Normalize(id.Name);
        }
    }

    public string RequestBasicPassword {
        get {
            if (listenerContext.User == null) {
                return null;
            }

            var id = listenerContext.User.Identity as HttpListenerBasicIdentity;
            if (id == null) {
                return null;
            }

            // An empty password is reported as null, so callers cannot tell an empty password from
            // a missing one.
            if (id.Password == string.Empty) {
                return null;
            }

            return id.Password;
        }
    }

    /// <summary>
    /// Reads the whole body as text. The StreamReader picks the charset from a byte order mark or
    /// falls back to UTF-8, and the encoding argument is used only to URL-decode the form values.
    /// </summary>
    public NameValueCollection GetRequestPostData(System.Text.Encoding encoding) {
        using (Stream inStream = GetRequestPostData()) {
            using (var reader = new StreamReader(inStream, true)) {
                return HttpUtility.ParseQueryString(reader.ReadToEnd(), encoding);
            }
        }
    }

    /// <summary>
    /// Buffers the entire request body in memory, decompressing it when Content-Encoding is gzip
    /// (compared case-insensitively). The caller owns and must dispose the returned stream. On any
    /// failure the partly filled stream is disposed and the exception rethrown.
    /// </summary>
    public MSMemoryStream GetRequestPostData() {
        var inputData = new MSMemoryStream();
        try {
            var inputContentEncoding = StringNormalizer.Normalize(RequestHeaders["Content-Encoding"]);
            if (inputContentEncoding != null && string.Compare(inputContentEncoding, "gzip", StringComparison.OrdinalIgnoreCase) == 0) {
                // leaveOpen is true, so disposing the GZipStream does not close the listener's
                // input stream.
                using (var gzip = new GZipStream(listenerContext.Request.InputStream, CompressionMode.Decompress, true)) {
                    StreamHelper.CopyToEnd(gzip, inputData);
                }
            }
            else {
                StreamHelper.CopyToEnd(listenerContext.Request.InputStream, inputData);
            }
            // Rewound so the caller reads from the first byte.
            inputData.Seek(0, SeekOrigin.Begin);
            return inputData;
        }
        catch {
            DisposeHelper.DisposeAndNull(ref inputData);
            throw;
        }
    }
    
    public void SetResponseCacheable() {
        this.responseCacheable = true;
    }

    public void SetResponseGZip() {
        // Only sets the header; the body must already be gzip data, as ResponseWriter produces.
        ResponseAddHeader("Content-Encoding", "gzip");
    }

    public void ResponseAddHeader(string name, string value) {
        listenerContext.Response.Headers.Add(name, value);
    }

    /// <summary>
    /// Headers are all set before the output stream is touched, because writing the body sends
    /// them. The stream must be seekable and report a Length, which becomes Content-Length.
    /// </summary>
    public void WriteResponse(int statusCode, string mediaType, Stream stream) {
        var response = listenerContext.Response;
        response.StatusCode = statusCode;

        if (mediaType != null) {
            var contentType = mediaType;
            // "text/html" becomes "text/html; charset=utf-8", while "application/json" is left
            // unchanged.
            if (mediaType.StartsWith("text/", StringComparison.Ordinal)) {
                contentType += "; charset=utf-8";
            }
            response.ContentType = contentType;
        }

        // 86400 seconds is one day. Last-Modified is now and Expires is now plus one day, both in
        // RFC 1123 format ("R").
        if (responseCacheable) {
            response.AppendHeader("Cache-Control", "private");
            response.AppendHeader("Cache-Control", "max-age=86400"); // 1 day
            var now = DateTime.UtcNow;
            response.AddHeader("Last-Modified", now.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
            response.AddHeader("Expires", now.AddDays(1).ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }
        else {
            // Old Internet Explorer versions fail to download content with the caching headers used here when the
            // response has the Content-Disposition header set to
            // "attachment; filename=$filename". Thus, omit the caching headers in that case.
            bool ugly_ie8_hack = false;
            // The local variable shadows the property of the same name; only user agents
            // containing "MSIE 6." take the short-cache path.
            var RequestUserAgent = this.RequestUserAgent;
            if (RequestUserAgent != null && RequestUserAgent.Contains("MSIE 6.")) {
                // The Content-Disposition header must already be on the response, as
                // WriteResponseFileDownload arranges before calling here.
                var contentDisposition = response.Headers["Content-Disposition"];
                ugly_ie8_hack = contentDisposition != null && contentDisposition.StartsWith("attachment", StringComparison.Ordinal);
            }

            if (ugly_ie8_hack) {
                response.AppendHeader("Cache-Control", "private");
                response.AppendHeader("Cache-Control", "max-age=300"); // 5 minutes
            }
            else {
                // Every other response gets the full set of no-cache directives plus an Expires
                // date one day in the past.
                response.AppendHeader("Cache-Control", "no-cache");
                response.AppendHeader("Cache-Control", "private");
                response.AppendHeader("Cache-Control", "no-store");
                response.AppendHeader("Cache-Control", "must-revalidate");
                response.AppendHeader("Cache-Control", "max-stale=0");
                response.AppendHeader("Cache-Control", "post-check=0");
                response.AppendHeader("Cache-Control", "pre-check=0");
                response.AppendHeader("Pragma", "no-cache");
                response.AppendHeader("Expires", DateTime.UtcNow.AddDays(-1).ToString("R", System.Globalization.CultureInfo.InvariantCulture)); // expires yesterday
            }
        }

        // add response cookies
        if (responseCookies != null) {
            // Builds Set-Cookie by hand from Name, Value, Expires and a fixed path=/ only, so
            // other Cookie properties such as Domain, Secure or HttpOnly are not sent. A cookie
            // sid=abc with no expiry becomes "sid=abc; path=/".
            foreach (Cookie cookie in responseCookies) {
                var headerValue = cookie.Name + "=" + cookie.Value;
                // DateTime.MinValue is the Cookie default, meaning no expires attribute, that is,
                // a session cookie.
                if (cookie.Expires != DateTime.MinValue) {
                    headerValue += "; expires=" + cookie.Expires.ToUniversalTime().ToString("R", System.Globalization.CultureInfo.InvariantCulture);
                }
                headerValue += "; path=/";
                response.Headers.Add("Set-Cookie", headerValue);
            }
        }

        // write output
        response.ContentLength64 = stream.Length;

        // reset source stream read position
        stream.Seek(0, SeekOrigin.Begin);

        // copy source stream to response stream
        using (var output = response.OutputStream) {
            // Content-Length was taken from stream.Length and the stream rewound, so the whole
            // stream is sent whatever its position on entry. Disposing the output stream ends the
            // body. 1048576 bytes is a 1 MiB buffer.
            StreamHelper.CopyToEndWithAsLargeAsPossibleBuffer(stream, output, 1048576); // "as large as possible" for best performance on large downloads
        }

        // Close() must only be called if there is no OWIN context, otherwise the
        // OWIN context will call Close() for us.
        if (!inOwinContext) {
            // Outside OWIN the response is closed here; inside OWIN the host closes it.
            response.Close();
        }
    }

    /// <summary>
    /// Write response where the numbers of bytes to write and the source stream
    /// have to be given as one does not want to read the whole stream into a
    /// byte array before sending.
    /// </summary>
    public void WriteResponsePlain(int statusCode, string contentType, long contentLength, Stream streamNoSeek) {
        // Unlike WriteResponse, this adds no caching headers, cookies or charset and does not call
        // response.Close(). contentLength is sent as Content-Length before copying, so it has to
        // equal the number of bytes the stream yields.
        var response = listenerContext.Response;
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        response.ContentLength64 = contentLength;
        using (var streamOutput = response.OutputStream) {
            StreamHelper.CopyToEndWithAsLargeAsPossibleBuffer(streamNoSeek, streamOutput, 1048576); // "as large as possible" for best performance on large downloads
        }
    }

    /// <summary>
    /// Same as the stream overload, but Content-Length comes from the array length and the bytes
    /// are written in one call.
    /// </summary>
    public void WriteResponsePlain(int statusCode, string contentType, byte[] content) {
        var response = listenerContext.Response;
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        response.ContentLength64 = content.Length;
        using (var streamOutput = response.OutputStream) {
            streamOutput.Write(content, 0, content.Length);
        }
    }

    public void WriteResponse(int statusCode, string mediaType, string data) {
        // Routing the text through ResponseWriter lets it be gzip-compressed when the request's
        // Accept-Encoding allows it.
        var content = new ResponseWriter(this);

        content.Write(data);
        content.WriteResponse(statusCode, mediaType);
    }

    /// <summary>
    /// SendChunked means no Content-Length is needed; the action writes directly to the network
    /// stream, and disposing that stream after the action returns ends the response. No caching
    /// headers or cookies are added.
    /// </summary>
    public void WriteResponseChunked(int statusCode, string contentType, Action<Stream> action) {
        var response = listenerContext.Response;
        response.StatusCode = statusCode;
        response.ContentType = contentType;
        response.SendChunked = true;
        using (var outputStream = response.OutputStream) {
            action(outputStream);
        }
    }

    /// <summary>
    /// The Content-Disposition header is added before WriteResponse so that method's MSIE 6 check
    /// can see it. The filename is inserted unquoted: "report.pdf" gives "attachment;
    /// filename=report.pdf".
    /// </summary>
    public void WriteResponseFileDownload(int statusCode, string filename, Stream stream) {
        var response = listenerContext.Response;
        if (filename != null) {
            response.AddHeader("Content-Disposition", "attachment; filename=" + filename);
        }
        else {
            response.AddHeader("Content-Disposition", "attachment");
        }
        stream.Seek(0, SeekOrigin.Begin);
        WriteResponse(statusCode, "application/octet-stream", stream);
    }

    public void WriteResponse400InvalidRequest() {
        WriteResponse(400, "text/html", "<html><body><h1>400 Invalid Request</h1></body></html>");
    }

    public void WriteResponse401NotAuthorized(int? delay = null) {
        // Lifted comparison on a nullable: null > 0 is false, so a null, zero or negative delay
        // adds no header, while a delay of 5 adds "Retry-After: 5".
        if (delay > 0) {
            ResponseAddHeader("Retry-After", delay.ToString());
        }

        WriteResponse(401, "text/html", "<html><body><h1>401 Not Authorized</h1></body></html>");
    }

    public void WriteResponse403AccessDenied() {
        WriteResponse(403, "text/html", "<html><body><h1>403 Access Denied</h1></body></html>");
    }

    public void WriteResponse404NotFound() {
        WriteResponse(404, "text/html", "<html><body><h1>404 Not Found</h1></body></html>");
    }

    public void WriteResponse302Redirect(string url) {
        // Set before the body is written so the Location header goes out with the 302.
        listenerContext.Response.RedirectLocation = url;
        WriteResponse(302, "text/html", "<html><body><h1>302 Found</h1></body></html>");
    }
}
/// <summary>
/// Write text through the Write overloads or TextWriter, then call WriteResponse once; that call
/// closes the gzip layer when one is present.
/// </summary>
internal sealed class ResponseWriter {
    private HttpRequestContext context;
    private MSMemoryStream stream;
    private StreamWriter writer;

    public ResponseWriter(HttpRequestContext context) {
        this.context = context;
        this.stream = new MSMemoryStream();
        if (context.RequestGZip) {
            // leaveOpen is true, so closing the gzip stream leaves the memory stream readable for
            // WriteResponse's Length and Seek.
            Stream gzipStream = new GZipStream(stream, CompressionMode.Compress, true);
            this.writer = new StreamWriter(gzipStream, Encoding.UTF8);
        } else {
            this.writer = new StreamWriter(stream, Encoding.UTF8);
		}
    }

    public TextWriter TextWriter {
        get { return this.writer; }
    }

    public void WriteResponse(int statusCode, string contentType) {
        // Flush must come first: it pushes the writer's buffered characters into the gzip or
        // memory stream. Closing the gzip stream next writes its final block, and without the
        // flush the buffered text would be missing from the output.
        this.writer.Flush();

        if (this.writer.BaseStream is GZipStream) {
            this.writer.BaseStream.Close(); // close gzip stream to indicate the complete gzipped data stream has been written to the underlying memory stream
            // The response is marked gzip-encoded only when the body was actually compressed.
            this.context.SetResponseGZip();
        }
        // The memory stream is passed directly; WriteResponse rewinds it before sending.
        this.context.WriteResponse(statusCode, contentType, this.stream);
    }

    public void Write(string value) {
        this.writer.Write(value);
    }

    /// <summary>
    /// Composite formatting as in string.Format: Write("{0} items", 3) writes "3 items".
    /// </summary>
    public void Write(string format, object arg0) {
        this.writer.Write(format, arg0);
    }

    public void Write(string format, params object[] args) {
        this.writer.Write(format, args);
    }
}
internal static class ServerCertificateManager {
    /// <summary>
    /// An empty GUID is rejected. Every HTTP API SSL entry whose AppId equals appID is deleted, and
    /// entries belonging to other AppIds are left alone.
    /// </summary>
    public static void DeleteServerCertificates(Guid appID) {
        if (appID.Equals(Guid.Empty)) {
            throw new ArgumentOutOfRangeException("appID");
        }

        Logger.Info("Retrieving a list of all HTTP API SSL entries with AppID $", appID);
        foreach (var config in HttpApi.GetHttpSslConfig()) {
            if (config.AppId.Equals(appID)) {
                Logger.Info("Deleting HTTP API SSL entry for endpoint $", config.EndPoint);
                HttpApi.DeleteSsl(config.EndPoint);
            }
        }
    }

    public static void SetServerCertificate(System.Net.IPEndPoint endPoint, System.Security.Cryptography.X509Certificates.X509Certificate cert, Guid appID) {
        Logger.Info("Deleting HTTP API SSL entry for endpoint $", endPoint);
        HttpApi.DeleteSsl(endPoint); // if there is an existing entry for the endpoint, delete it first

        Logger.Info("Setting HTTP API SSL entry for endpoint $", endPoint);
        // The certificate is identified by its hash in hex string form, bound to the endpoint and
        // tagged with appID.
        HttpApi.CreateSsl(new SslConfigEntry(endPoint, cert.GetCertHashString(), appID));
    }
}
internal static class HttpPlatform {
    public static bool CheckPlatform() {
        return System.Net.HttpListener.IsSupported;
    }

    public static string CreateUniqueIdentifier() {
        // Yields "_" followed by the 32 lowercase hex digits of a new GUID with its dashes
        // removed, 33 characters in all.
        return "_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
    }
}
/// <summary>
/// Answers every request with a 302 redirect to the fixed URL given at construction.
/// </summary>
internal sealed class RedirectHandler : IHttpRequestProcessor {
    private string _url;

    public RedirectHandler(string url) {
        if (url == null) {
            throw new ArgumentNullException("url");
        }

        _url = url;
    }

    public void ProcessRequest(HttpRequestContext context) {
        context.WriteResponse302Redirect(_url);
    }
}
internal sealed class SslConfigList : System.Collections.Generic.List<SslConfigEntry> {
    public SslConfigList() {
    }

    public static SslConfigList GetHttpSslConfig() {
        return HttpApi.GetHttpSslConfig();
    }

    public void Add(HttpApi.HttpServiceConfigSslKey key, HttpApi.HttpServiceConfigSslParam param) {
        // Wraps a raw interop key and parameter pair in an SslConfigEntry before adding it.
        this.Add(new SslConfigEntry(key, param));
    }
}
/// <summary>
/// Holds unmanaged buffers created by GetConfigInformation; Dispose should run only after the
/// native call that uses the returned structure has finished.
/// </summary>
internal sealed class SslBinding : IDisposable {
    private SslConfigEntry entry;
    private HttpApi.HttpServiceConfigSslSet interop;
    private System.Net.IPEndPoint iPEndPoint;

    /// <summary>
    /// The endpoint constructor runs first, then the entry is stored; with the endpoint-only
    /// constructor entry stays null, so only the key part gets filled.
    /// </summary>
    public SslBinding(SslConfigEntry entry)
        : this(entry.EndPoint) {
        this.entry = entry;
    }

    public SslBinding(System.Net.IPEndPoint iPEndPoint) {
        this.iPEndPoint = iPEndPoint;
    }

    /// <summary>
    /// Frees each of the two unmanaged buffers whose pointer is non-zero.
    /// </summary>
    public void Dispose() {
        if (interop.KeyDesc.pIpPort != System.IntPtr.Zero) {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(interop.KeyDesc.pIpPort);
        }
        if (interop.ParamDesc.pSslHash != System.IntPtr.Zero) {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(interop.ParamDesc.pSslHash);
        }
    }

    /// <summary>
    /// Serializes the endpoint into SocketAddress bytes (16 bytes for IPv4, 28 for IPv6) and copies
    /// them byte by byte into a newly allocated unmanaged buffer.
    /// </summary>
    public HttpApi.HttpServiceConfigSslSet GetConfigInformation() {
        interop = new HttpApi.HttpServiceConfigSslSet();

        // Serialize the IPEndPoint structure.
        var socketAddress = iPEndPoint.Serialize();
        interop.KeyDesc.pIpPort = System.Runtime.InteropServices.Marshal.AllocHGlobal(socketAddress.Size);
        for (var i = 0; i < socketAddress.Size; i++) {
            System.Runtime.InteropServices.Marshal.WriteByte(interop.KeyDesc.pIpPort, i, socketAddress[i]);
        }

        // Copy the required information from the supplied ConfigEntry.
        if (entry != null) {

            interop.ParamDesc.AppId = entry.AppId;
            interop.ParamDesc.DefaultCertCheckMode = entry.DefaultCertCheckMode;
            interop.ParamDesc.DefaultFlags = entry.DefaultFlags;
            // Freshness time is passed in seconds and the retrieval timeout in milliseconds; a
            // two-minute TimeSpan gives 120 and 120000 respectively, and any fractions are
            // truncated by the casts.
            interop.ParamDesc.DefaultRevocationFreshnessTime = (uint)entry.DefaultRevocationFreshnessTime.TotalSeconds;
            interop.ParamDesc.DefaultRevocationUrlRetrievalTimeout = (uint)entry.DefaultRevocationUrlRetrievalTimeout.TotalMilliseconds;
            interop.ParamDesc.pDefaultSslCtlIdentifier = entry.DefaultSslCtlIdentifier;
            interop.ParamDesc.pDefaultSslCtlStoreName = entry.DefaultSslCtlStoreName;
            // Defaults to no store name; it is only set when a hash is present.
            interop.ParamDesc.pSslCertStoreName = null;

            if (entry.SslHash != null) {
                // Manually allocate memory for the entry.SslHash when not null.
                interop.ParamDesc.pSslHash = System.Runtime.InteropServices.Marshal.AllocHGlobal(entry.SslHash.Length);
                // The hash bytes are copied into unmanaged memory, which Dispose frees, and their
                // count is recorded as SslHashLength.
                System.Runtime.InteropServices.Marshal.Copy(entry.SslHash, 0, interop.ParamDesc.pSslHash, entry.SslHash.Length);
                interop.ParamDesc.SslHashLength = (uint)entry.SslHash.Length;

                // Make sure we ignore the "My" store name value.
                if (!string.IsNullOrEmpty(entry.SslCertStoreName) && string.Compare(entry.SslCertStoreName, "my", true) != 0) {
                    interop.ParamDesc.pSslCertStoreName = entry.SslCertStoreName;
                }
            }
            else {
                // SslHash is null when the calling code passes in the URL ACL information only.
                interop.ParamDesc.pSslHash = IntPtr.Zero;
                // With no hash, both the pointer and the length stay zero, so Dispose has nothing
                // to free for it.
                interop.ParamDesc.SslHashLength = 0;
            }
        }

        return interop;
    }
}
