/*
 * Starts an HttpPrefixListener on a free localhost port with a test selector and sends GET
 * requests through TestHttp. The selector records the full and handler paths it was given. For a
 * path starting with fail it returns a handler that throws, for go it returns a redirect, and for
 * anything else it returns null. The tests check the status codes the listener answers with in
 * each of those cases and for paths it never hands to the selector.
 */
using System;
using System.Net;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The server's HTTP listener (web access and management API) on localhost: it hands each request to the
	/// handler its selector picks for the path, and answers itself where no handler applies.
	/// </summary>
	public class HttpListenerTests
	{
		/// <summary>
		/// LastFPath and LastVPath keep the paths of the latest GetHandler call, so the test can
		/// check what the listener passed and whether it called at all.
		/// </summary>
		private sealed class Selector : IRequestHandlerSelector
		{
			public string[] LastFPath;
			public string[] LastVPath;

			public IHttpRequestProcessor GetHandler(string[] fpath, string[] vpath)
			{
				LastFPath = fpath;
				LastVPath = vpath;
				if (fpath.Length > 0 && fpath[0] == "fail")
					return new FailingHandler();
				// Returning null means no handler applies, and the listener answers 404 itself.
				return fpath.Length > 0 && fpath[0] == "go" ? new RedirectHandler("/app/") : null;
			}

			public AuthenticationSchemes SelectAuthenticationScheme(string[] fpath)
			{
				return AuthenticationSchemes.Anonymous;
			}
		}

		private sealed class FailingHandler : IHttpRequestProcessor
		{
			public void ProcessRequest(HttpRequestContext context)
			{
				// The listener has to catch this exception and answer 500.
				throw new InvalidOperationException("the handler failed");
			}
		}

		[Fact]
		public void AHandlerThatFailsGetsAServerErrorAnswer()
		{
			int port = TestHttp.FreePort();
			string root = "http://localhost:" + port + "/";
			new HttpPrefixListener(new[] { root }, new Selector()).Start();

			using (HttpWebResponse response = TestHttp.Get(root + "fail/a"))
			{
				Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			}
		}

		[Fact]
		public void RequestsReachTheSelectedHandlerOrGetNotFound()
		{
			int port = TestHttp.FreePort();
			string root = "http://localhost:" + port + "/";
			Selector selector = new Selector();
			HttpPrefixListener listener = new HttpPrefixListener(new[] { root }, selector);
			listener.Start();

			using (HttpWebResponse response = TestHttp.Get(root + "go/a/b/c?x=1"))
			{
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/app/", response.Headers["Location"]);
				Assert.Equal("SAMEORIGIN", response.Headers["X-Frame-Options"]);
			}
			// The full path holds every segment of the URL path; the query string is not among
			// them.
			Assert.Equal(new[] { "go", "a", "b", "c" }, selector.LastFPath);
			// the handler path leaves out the first two segments
			Assert.Equal(new[] { "b", "c" }, selector.LastVPath);

			using (HttpWebResponse response = TestHttp.Get(root + "nothing/here"))
			{
				Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
			}

			// "m" paths are never served
			selector.LastFPath = null;
			using (HttpWebResponse response = TestHttp.Get(root + "m/go"))
			{
				Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
			}
			// Still null shows the selector was never asked for a handler for the m path.
			Assert.Null(selector.LastFPath);
		}
	}
}
