extern alias server;
using System.IO;
using System.Net;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// Web access behind the licence check: while the licence is not valid (the licence stand-in always refuses),
	/// RestHandlerFactory answers every page with the licence-expired error instead of its handler: JSON to a request
	/// that accepts JSON, else the licence page of the web resources (RalviRioWeb.dat), for a static file too.
	/// </summary>
	public class WebAccessLicenceTests
	{
		[Fact]
		public void UnlicensedWebAccessAnswersLicenceExpired()
		{
			string root = "http://localhost:" + TestHttp.FreePort() + "/";
			var listener = new server::HttpPrefixListener(new[] { root }, new server::RestHandlerFactory(new UnlicensedServer()));
			listener.Start();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(root + "a/1/search/");
			request.Accept = "application/json";
			request.Timeout = 10000;
			using (HttpWebResponse response = TestHttp.Response(request))
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				Assert.Contains("2005", reader.ReadToEnd());
			}

			server::WebResources.Initialize(new server::WebBranding2());
			using (HttpWebResponse response = TestHttp.Get(root + "a/1/static/images/logo.png"))
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.StartsWith("text/html", response.ContentType);
				Assert.Contains("license has expired", reader.ReadToEnd());
			}
		}
	}
}
