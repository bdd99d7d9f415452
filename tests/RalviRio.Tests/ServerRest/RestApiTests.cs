extern alias server;

using System;
using System.Net;
using Xunit;

namespace RalviRio.Tests.ServerRest
{
	/// <summary>
	/// The REST API as RestApiHost starts it (WebApiConfigurator: controllers, dependency injection checked by
	/// container.Verify, AutoMapper profiles checked by AssertConfigurationIsValid) on localhost: the derefer redirect
	/// follows only a URL the server registered with its token, and a session controller refuses a request without
	/// token.
	/// </summary>
	public class RestApiTests
	{
		[Fact]
		public void DereferFollowsOnlyRegisteredUrlsAndArchivesNeedAToken()
		{
			string root = "http://localhost:" + TestHttp.FreePort() + "/" + server::JsonConfig.ApiRoutes.Endpoint + "/";
			var options = new Microsoft.Owin.Hosting.StartOptions();
			options.Urls.Add(root);
			using (Microsoft.Owin.Hosting.WebApp.Start(options, app => server::WebApiConfigurator.ConfigureWebApi(app, new UnlicensedServer())))
			{
				string target = "https://example.org/help";
				string query = server::UrlValidator.Instance.ProtectAndRegisterUrl(target);

				using (HttpWebResponse response = TestHttp.Get(root + "derefer" + query))
				{
					Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
					Assert.Equal(target, response.Headers["Location"]);
				}

				using (HttpWebResponse response = TestHttp.Get(root + "derefer?url=" + Uri.EscapeDataString("https://example.org/other") + "&token=x"))
				{
					Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
				}

				using (HttpWebResponse response = TestHttp.Get(root + "archives"))
				{
					Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
				}
			}
		}
	}
}
