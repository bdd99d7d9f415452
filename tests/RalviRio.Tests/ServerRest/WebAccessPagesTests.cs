using System.IO;
using System.Net;
using System.Text;
using RalviRio.Tests.Server;
using Xunit;

namespace RalviRio.Tests.ServerRest
{
	/// <summary>
	/// Web access behind the licence check (RestHandlerFactory hands a licensed request to ResourceHandlerFactory) over
	/// the archive service: the login page signs the default administrator in with a session cookie; with it the web
	/// REST handler (/rest/, RequestBuilder's resources) follows a registered derefer URL and the folder tree answers
	/// JSON; without it /rest/ is refused.
	/// </summary>
	[Collection("EmbeddedFirebird")]
	public class WebAccessPagesTests
	{
		private sealed class LicensedRequests : IRequestHandlerSelector
		{
			private readonly ServiceClient2 serviceClient;
			private readonly RestHandlerFactory factory;

			public LicensedRequests(ServiceClient2 serviceClient)
			{
				this.serviceClient = serviceClient;
				factory = new RestHandlerFactory(serviceClient);
			}

			public AuthenticationSchemes SelectAuthenticationScheme(string[] fpath) => factory.SelectAuthenticationScheme(fpath);

			public IHttpRequestProcessor GetHandler(string[] fpath, string[] vpath) => ResourceHandlerFactory.GetHandler(vpath.Length == 0 ? null : vpath[0], serviceClient);
		}

		private static HttpWebResponse Send(string url, CookieContainer cookies, string form)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.AllowAutoRedirect = false;
			request.Timeout = 60000;
			request.CookieContainer = cookies;
			if (form != null)
			{
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				byte[] body = Encoding.UTF8.GetBytes(form);
				using (Stream s = request.GetRequestStream())
				{
					s.Write(body, 0, body.Length);
				}
			}
			return TestHttp.Response(request);
		}

		[Fact]
		public void TheAdministratorSignsInAndUsesTheRestHandlerAndTheFolderTree()
		{
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				int port = TestHttp.FreePort();
				ServiceClient2 client = new ServiceAdapter(behindCheck.Service);
				new HttpPrefixListener(new[] { "http://localhost:" + port + "/" }, new LicensedRequests(client)).Start();
				string root = "http://localhost:" + port + "/a/" + client.WebVersion + "/";
				string target = "https://example.org/help";
				string derefer = root + "rest/derefer" + UrlValidator.Instance.ProtectAndRegisterUrl(target);

				var cookie = new CookieContainer();
				using (HttpWebResponse refused = Send(derefer, cookie, null))
				{
					Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
				}

				using (HttpWebResponse login = Send(root + "login/", cookie, "u=admin&p=admin"))
				{
					Assert.Equal(HttpStatusCode.Found, login.StatusCode);
					Assert.NotNull(login.Cookies[HandlerBase.CookieSessionID]);
				}

				using (HttpWebResponse redirect = Send(derefer, cookie, null))
				{
					Assert.Equal(HttpStatusCode.Found, redirect.StatusCode);
					Assert.Equal(target, redirect.Headers["Location"]);
				}

				using (HttpWebResponse tree = Send(root + "foldertree/get-subfolders", cookie, null))
				using (var reader = new StreamReader(tree.GetResponseStream()))
				{
					Assert.Equal(HttpStatusCode.OK, tree.StatusCode);
					Assert.StartsWith("[", reader.ReadToEnd());
				}
			}
		}
	}
}
