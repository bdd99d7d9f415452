/*
 * Wraps one HttpListener request and its response: the read accessors give the user's identity,
 * method, path, query, cookies, headers and a buffered, optionally gunzipped body, and the Respond
 * family writes the answer. Response-side state (DisableCaching, ResponseCookies, headers added
 * through AddHeader) must be set before a Respond call, because Respond turns it into headers,
 * copies the body and closes the response. ResponseBuffer collects text for one reply,
 * gzip-compressing it when the client's Accept-Encoding mentions gzip, and hands the finished
 * memory stream to RequestContext.Respond. The string-based Respond overloads and the not-found,
 * unauthorized, redirect and rendered helpers all go through a ResponseBuffer.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Web;
using RalviRio.Core;
using PathUtils;
using Renderers;
using Templates;

namespace App.Http
{
	public class RequestContext
	{
		/// <summary>
		/// Per-thread slot: each thread sees its own value, so it has to be set on the thread that
		/// handles the request.
		/// </summary>
		[ThreadStatic]
		public static RequestContext Current;

		private readonly HttpListenerContext mListenerContext;
		private readonly string[] mRequestFPath;
		private readonly string[] mRequestVPath;

		private NameValueCollection mQuery;
		private bool mCachingDisabled;
		private CookieCollection mResponseCookies;

		/// <summary>
		/// requestVPath must not be null, while requestFPath is stored as given and may be null;
		/// FilePaths then returns null.
		/// </summary>
		internal RequestContext(HttpListenerContext listenerContext, string[] requestFPath, string[] requestVPath)
		{
			if (listenerContext == null)
				throw new ArgumentNullException("listenerContext");
			if (requestVPath == null)
				throw new ArgumentNullException("requestVPath");

			mListenerContext = listenerContext;
			mRequestFPath = requestFPath;
			mRequestVPath = requestVPath;
		}

		/// <summary>
		/// Null unless the user is an authenticated Windows identity that carries a SID; the SID
		/// string is then passed through DelimitedText.DeAsciify.
		/// </summary>
		public string UserSid
		{
			get
			{
				string user = null;
				if (mListenerContext.User != null)
				{
					var identity = mListenerContext.User.Identity as WindowsIdentity;
					if (identity != null)
					{
						if (identity.IsAuthenticated && (identity.User != null))
							user = DelimitedText.DeAsciify(identity.User.Value);
					}
				}
				return user;
			}
		}

		public string HttpMethod
		{
			// ReSharper disable once PossibleNullReferenceException
			get { return mListenerContext.Request.HttpMethod.ToUpperInvariant(); }
		}

		public string PathAndQuery
		{
			// ReSharper disable once PossibleNullReferenceException
			get { return mListenerContext.Request.Url.PathAndQuery; }
		}

		public string[] FilePaths
		{
			get { return mRequestFPath; }
		}

		public string[] VirtualPaths
		{
			get { return mRequestVPath; }
		}

		/// <summary>
		/// Parsed once and cached in mQuery. An absent or bare "?" query gives an empty collection
		/// that is cached too; for example "?a=1&amp;b=2" is trimmed to "a=1&amp;b=2" and parsed as
		/// UTF-8 into a=1 and b=2.
		/// </summary>
		public NameValueCollection QueryString
		{
			get
			{
				if (mQuery != null)
					return mQuery;

				// ReSharper disable once PossibleNullReferenceException
				var query = mListenerContext.Request.Url.Query;
				// ReSharper disable once ConditionIsAlwaysTrueOrFalse
				if (query != null)
				{
					query = query.TrimStart('?');
					if (query != string.Empty)
					{
						mQuery = HttpUtility.ParseQueryString(query, Encoding.UTF8);
						return mQuery;
					}
				}

				mQuery = new NameValueCollection();
				return mQuery;
			}
		}

		/// <summary>
		/// Returns null when there are no cookies, no cookie of that name, or no value; otherwise
		/// the value is URL-decoded as UTF-8 before DeAsciify.
		/// </summary>
		public string GetCookie(string name)
		{
			var cookies = mListenerContext.Request.Cookies;
			if (cookies != null)
			{
				var cookie = cookies[name];
				if ((cookie != null) && (cookie.Value != null))
					return DelimitedText.DeAsciify(HttpUtility.UrlDecode(cookie.Value, Encoding.UTF8));
			}
			return null;
		}

		public NameValueCollection Headers
		{
			get { return mListenerContext.Request.Headers; }
		}

		public string UserAgent
		{
			// ReSharper disable once PossibleNullReferenceException
			get { return mListenerContext.Request.UserAgent; }
		}

		public string[] UserLanguages
		{
			// ReSharper disable once PossibleNullReferenceException
			get { return mListenerContext.Request.UserLanguages; }
		}

		/// <summary>
		/// Plain substring test, so both "gzip, deflate" and "x-gzip" count as accepting gzip.
		/// </summary>
		public bool AcceptsGzip
		{
			get
			{
				string s = Headers["Accept-Encoding"];
				return (s != null) && s.Contains("gzip");
			}
		}

		/// <summary>
		/// Created on first access; Respond writes Set-Cookie headers only when this collection has
		/// been created.
		/// </summary>
		public CookieCollection ResponseCookies
		{
			get
			{
				if (mResponseCookies == null)
					mResponseCookies = new CookieCollection();
				return mResponseCookies;
			}
		}

		public string BasicUserName
		{
			get
			{
				if (mListenerContext.User == null)
					return null;
				var httpIdentity = mListenerContext.User.Identity as HttpListenerBasicIdentity;
				if (httpIdentity == null)
					return null;
				return DelimitedText.DeAsciify(httpIdentity.Name);
			}
		}

		/// <summary>
		/// An empty Basic password is reported as null, the same as when there is no Basic
		/// identity.
		/// </summary>
		public string BasicPassword
		{
			get
			{
				// ReSharper disable once ConditionIsAlwaysTrueOrFalse
				if (mListenerContext.User == null)
					return null;
				var httpIdentity = mListenerContext.User.Identity as HttpListenerBasicIdentity;
				if (httpIdentity == null)
					return null;
				// ReSharper disable once PossibleNullReferenceException
				if (httpIdentity.Password == string.Empty)
					return null;
				return httpIdentity.Password;
			}
		}

		/// <summary>
		/// StreamReader looks for a byte order mark to pick the text encoding; the given encoding
		/// is only used to decode the percent-escapes in the form fields.
		/// </summary>
		public NameValueCollection ReadBodyParams(Encoding encoding)
		{
			using (var stream = ReadBodyStream())
			{
				string s = new StreamReader(stream, true).ReadToEnd();
				return HttpUtility.ParseQueryString(s, encoding);
			}
		}

		/// <summary>
		/// Copies the whole body into memory and returns it rewound to position 0; the caller owns
		/// and must dispose the stream. On any failure the partial stream is freed and the
		/// exception rethrown.
		/// </summary>
		public MSMemoryStream ReadBodyStream()
		{
			var stream = new MSMemoryStream();
			try
			{
				string compression = DelimitedText.DeAsciify(Headers["Content-Encoding"]);
				// The Content-Encoding test ignores case. The GZipStream is opened with leaveOpen
				// true, so disposing it leaves the request's input stream open.
				if (compression != null && String.Compare(compression, "gzip", StringComparison.OrdinalIgnoreCase) == 0)
				{
					// ReSharper disable once AssignNullToNotNullAttribute
					using (var gZipStream = new GZipStream(mListenerContext.Request.InputStream, CompressionMode.Decompress, true))
						StreamCopier.Copy(gZipStream, stream);
				}
				else
					StreamCopier.Copy(mListenerContext.Request.InputStream, stream);
				stream.Seek(0, SeekOrigin.Begin);
				return stream;
			}
			catch
			{
				DisposeHelper.Free(ref stream);
				throw;
			}
		}

		/// <summary>
		/// Only takes effect if called before Respond, which reads the flag when it chooses the
		/// cache headers.
		/// </summary>
		public void DisableCaching()
		{
			mCachingDisabled = true;
		}

		/// <summary>
		/// Marks the response body as gzip; ResponseBuffer calls it after finishing its compressed
		/// stream.
		/// </summary>
		public void ResetEncoding()
		{
			AddHeader("Content-Encoding", "gzip");
		}

		public void AddHeader(string name, string value)
		{
			// ReSharper disable once PossibleNullReferenceException
			HttpListenerResponse response = mListenerContext.Response;
			// ReSharper disable once PossibleNullReferenceException
			response.Headers.Add(name, value);
		}

		/// <summary>
		/// Sets status and content type, emits cache headers and cookies, then sends the stream
		/// from position 0 with its full length as Content-Length and closes the response, so
		/// nothing can be added afterwards. A text/ type gets "; charset=utf-8" appended, e.g.
		/// "text/plain" becomes "text/plain; charset=utf-8".
		/// </summary>
		public void Respond(int statusCode, string charType, Stream stream)
		{
			// ReSharper disable once PossibleNullReferenceException
			HttpListenerResponse response = mListenerContext.Response;
			response.StatusCode = statusCode;
			if (charType != null)
			{
				string type = charType;
				if (charType.StartsWith("text/", StringComparison.Ordinal))
					type += "; charset=utf-8";
				response.ContentType = type;
			}

			if (mCachingDisabled)
			{
				// Deactivate caching
				response.AppendHeader("cache-control", "no-cache");
				response.AppendHeader("Pragma", "no-cache");
				DateTime expiry = DateTime.UtcNow;
				response.AddHeader("Date", expiry.ToString("R", CultureInfo.InvariantCulture));
				response.AddHeader("Expires", expiry.AddDays(1.0).ToString("R", CultureInfo.InvariantCulture));
			}
			else
			{
				// The lighter must-revalidate headers are used only when the agent contains "MSIE"
				// and the response headers already hold a Content-Type starting with
				// "text/javascript"; every other response without DisableCaching gets the full
				// no-cache set.
				bool isIE = false;
				string userAgent = UserAgent;
				if (userAgent != null)
				{
					if (userAgent.Contains("MSIE"))
					{
						string headerContentType = response.Headers["Content-Type"];
						isIE = headerContentType != null && headerContentType.StartsWith("text/javascript", StringComparison.Ordinal);
					}
				}
				if (isIE)
				{
					// Force content expiration, but allow offline caching
					// ReSharper disable once PossibleNullReferenceException
					response.AppendHeader("Cache-Control", "must-revalidate");
					// ReSharper disable once PossibleNullReferenceException
					response.AppendHeader("Pragma", "public");
				}
				else
				{
					// Force clients to not cache the response by default.
					response.AppendHeader("Cache-Control", "no-cache, no-store, must-revalidate, proxy-revalidate, max-age=0");
					response.AppendHeader("Pragma", "no-cache");
					response.AppendHeader("Expires", "0");
					response.AppendHeader("Date", "0");
					response.AppendHeader("Vary", "*");
					response.AppendHeader("X-Accel-Expires", "0");
					response.AppendHeader("X-Proxy-Cache", "MISS");
					response.AppendHeader("X-Cache", "NONE");
					response.AppendHeader("If-Last-Modified", DateTime.UtcNow.AddDays(-1).ToString("R", CultureInfo.InvariantCulture));
				}
			}

			if (mResponseCookies != null)
			{
				foreach (Cookie cookie in mResponseCookies)
				{
					// Each cookie is written by hand as name=value, with an RFC 1123 expiry in UTC
					// only when Expires is set, and always with path=/; other Cookie properties
					// such as Domain are not written.
					string cookieValue = cookie.Name + "=" + cookie.Value;
					if (cookie.Expires != DateTime.MinValue)
						cookieValue += "; expires=" + cookie.Expires.ToUniversalTime().ToString("r");
					cookieValue += "; path=/";
					// ReSharper disable once PossibleNullReferenceException
					response.Headers.Add("Set-Cookie", cookieValue);
				}
			}

			// ReSharper disable once PossibleNullReferenceException
			response.ContentLength64 = stream.Length;
			// Rewinds so the whole stream is sent even if the caller left it at its end; 1048576
			// (1 MiB) is passed to the copy as its size argument.
			stream.Seek(0, SeekOrigin.Begin);
			using (Stream acceptStream = response.OutputStream)
				StreamCopier.Copy(stream, acceptStream, 1048576);
			response.Close();
		}

		/// <summary>
		/// Buffers the text through a ResponseBuffer, which may gzip it, then sends it with the
		/// given status and type.
		/// </summary>
		public void Respond(int statusCode, string charType, string s)
		{
			var sb = new ResponseBuffer(this);
			sb.Write(s);
			sb.Respond(statusCode, charType);
		}

		public void RespondRendered(int statusCode, ErrorData data)
		{
			var sb = new ResponseBuffer(this);
			TemplateRenderer.Render(data, sb.Writer);
			sb.Respond(statusCode, "RENDERED_CONTENT_TYPE");
		}

		/// <summary>
		/// Adds the download header, built from the file name when one is given, before Respond
		/// closes the response.
		/// </summary>
		public void RespondDownload(int statusCode, string fileName, Stream stream)
		{
			// ReSharper disable once PossibleNullReferenceException
			HttpListenerResponse response = mListenerContext.Response;
			if (fileName != null)
				response.AddHeader("DOWNLOAD_HEADER_NAME", "DOWNLOAD_HEADER_PREFIX" + fileName);
			else
				response.AddHeader("DOWNLOAD_DEFAULT_HEADER_NAME", "DOWNLOAD_DEFAULT_HEADER_VALUE");
			stream.Seek(0, SeekOrigin.Begin);
			Respond(statusCode, "DOWNLOAD_CONTENT_TYPE", stream);
		}

		public void RespondUnauthorized()
		{
			Respond(401, "text/plain", "Not Authorized");
		}

		public void RespondNotFound()
		{
			Respond(404, "text/plain", "Not Found");
		}

		/// <summary>
		/// RedirectLocation has to be set before Respond, since Respond closes the response.
		/// </summary>
		public void RespondRedirect(string url)
		{
			// ReSharper disable once PossibleNullReferenceException
			mListenerContext.Response.RedirectLocation = url;
			Respond(302, "text/plain", "Moved");
		}
	}


	/// <summary>
	/// Owns an in-memory buffer for one response. Call Respond once when writing is done: it
	/// flushes the writer and, in the gzip case, closes the compressor to finish the compressed
	/// data before sending.
	/// </summary>
	public class ResponseBuffer
	{
		private readonly RequestContext mContext;
		private readonly MSMemoryStream mMemoryStream;
		private StreamWriter mWriter;

		public ResponseBuffer(RequestContext context)
		{
			mContext = context;
			mMemoryStream = new MSMemoryStream();
			// The GZipStream leaves mMemoryStream open, so closing it in Respond finishes the gzip
			// data while the buffer stays readable.
			if (context.AcceptsGzip)
			{
				Stream stream = new GZipStream(mMemoryStream, CompressionMode.Compress, true);
				mWriter = new StreamWriter(stream, Encoding.UTF8);
			}
			else
				mWriter = new StreamWriter(mMemoryStream, Encoding.UTF8);
		}

		public TextWriter Writer
		{
			get { return mWriter; }
		}

		public void Respond(int statusCode, string charType)
		{
			// Flush first so all buffered text reaches the compressor or buffer; closing the
			// GZipStream then writes its final bytes, and only after that is Content-Encoding set
			// and the length known.
			mWriter.Flush();
			if (mWriter.BaseStream is GZipStream)
			{
				mWriter.BaseStream.Close();
				mContext.ResetEncoding();
			}
			mContext.Respond(statusCode, charType, mMemoryStream);
		}

		public void Write(string s)
		{
			mWriter.Write(s);
		}

		public void Write(string format, object j)
		{
			mWriter.Write(format, j);
		}

		public void Write(string format, params object[] j)
		{
			mWriter.Write(format, j);
		}
	}
}
