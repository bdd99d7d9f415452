using System;
using System.IO;
using System.Net;
using System.Text;
using RalviRio.Common.Types;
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

		/// <summary>Starts web access over the service behind the check and signs the administrator in; gives its root.</summary>
		private static string SignInAdministrator(ServiceBehindLicenceCheck behindCheck, CookieContainer cookie)
		{
			WebResources.Initialize(new WebBranding2());
			int port = TestHttp.FreePort();
			ServiceClient2 client = new ServiceAdapter(behindCheck.Service);
			new HttpPrefixListener(new[] { "http://localhost:" + port + "/" }, new LicensedRequests(client)).Start();
			string root = "http://localhost:" + port + "/a/" + client.WebVersion + "/";
			Send(root + "login/", cookie, "u=admin&p=admin").Close();
			return root;
		}

		private static string Page(HttpWebResponse response)
		{
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// The pages come from the templates of the built RalviRioWeb.dat: a wrong password gets the login page again
		/// with its failure shown, the right one a session; the folder tree, the search result and the message page
		/// show the message archived in the administrator's folder.
		/// </summary>
		[Fact]
		public void ThePagesFromTheWebResourcesShowTheArchivedMessage()
		{
			WebResources.Initialize(new WebBranding2());
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				var job = new ArchiveJob { Folder = "admin/Invoices", DateUtc = DateTime.UtcNow };
				ArchivedMessageResult archived = behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(
					"From: alice@example.com\r\nTo: admin@example.com\r\nSubject: Invoice March\r\n\r\nPlease pay soon.\r\n")), new[] { job }, null)[0];
				int port = TestHttp.FreePort();
				ServiceClient2 client = new ServiceAdapter(behindCheck.Service);
				new HttpPrefixListener(new[] { "http://localhost:" + port + "/" }, new LicensedRequests(client)).Start();
				string root = "http://localhost:" + port + "/a/" + client.WebVersion + "/";
				string message = "message/" + archived.Gid + "/" + archived.Mid + "/";

				var cookie = new CookieContainer();
				using (HttpWebResponse refused = Send(root + "login/", cookie, "u=admin&p=wrong"))
				using (var reader = new StreamReader(refused.GetResponseStream()))
				{
					Assert.Equal(440, (int)refused.StatusCode);
					Assert.Contains("#boxFailed { display: block; }", reader.ReadToEnd());
				}
				using (HttpWebResponse login = Send(root + "login/", cookie, "u=admin&p=admin"))
				{
					Assert.Equal(HttpStatusCode.Found, login.StatusCode);
				}

				Assert.Contains("get-subfolders", Page(Send(root + "foldertree/", cookie, null)));
				Assert.Contains("Invoices", Page(Send(root + "foldertree/get-subfolders", cookie, null)));
				Assert.Contains("admin/Invoices", Page(Send(root + "search-result/?c-f=admin/Invoices&c-f-r=0", cookie, null)));
				string items = Page(Send(root + "search-result/get-messages/?c-f=admin/Invoices&c-f-r=0", cookie, null));
				Assert.Contains("Invoice March", items);
				Assert.Contains(message, items);
				Assert.Contains("<h1>Invoice March</h1>", Page(Send(root + message, cookie, null)));
				Assert.Contains("Please pay soon.", Page(Send(root + message + "body.html", cookie, null)));
			}
		}

		/// <summary>
		/// A user who never searched opens the search page: its ajax/init call (with the page's Anti-XSRF token) gets
		/// the criteria "New query" gives, the administrator's own archive and today's dates.
		/// </summary>
		[Fact]
		public void TheSearchPageGivesANewUserTheNewCriteriaOnItsFirstLoad()
		{
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				var cookie = new CookieContainer();
				string root = SignInAdministrator(behindCheck, cookie);

				string page = Page(Send(root + "search/", cookie, null));
				string token = page.Split(new[] { "msweb_antiXsrfToken = \"" }, StringSplitOptions.None)[1].Split('"')[0];
				string criteria = Page(Send(root + "search/ajax/init", cookie, "_antiXsrfToken=" + Uri.EscapeDataString(token)));
				Assert.Contains("c-f=admin&c-f-r=1", criteria);
				Assert.Contains("c-dr-from=" + DateTime.Now.ToString("yyyy-MM-dd"), criteria);
			}
		}

		/// <summary>
		/// A user whose formatting culture (es-PA, month/day/year with slashes) differs from the UI culture gets the
		/// formatting culture and its date format in the page's web vars.
		/// </summary>
		[Fact]
		public void ThePageGivesTheFormattingCultureAndItsDateFormat()
		{
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				var cookie = new CookieContainer();
				string root = SignInAdministrator(behindCheck, cookie);
				cookie.Add(new Cookie(HandlerBase.CookieUICulture, "en", "/", "localhost"));
				cookie.Add(new Cookie(HandlerBase.CookieCulture, "es-PA", "/", "localhost"));

				string page = Page(Send(root + "search/", cookie, null));
				Assert.Contains("msweb_culture = \"es-pa\";", page);
				Assert.Contains("msweb_uiculture = \"en\";", page);
				Assert.Contains("msweb_dateFormat = \"mm/dd/yyyy\";", page);
			}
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
