extern alias server;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Microsoft.Owin.Hosting;
using Owin;
using Xunit;

namespace RalviRio.Tests.ServerMail
{
	/// <summary>
	/// The responsive web client at /app/ as WindowsService's pipeline (ConfigureStaticContentDirectory) serves it from
	/// RalviRioWebClient.dat: the index page of the language the browser asks for.
	/// </summary>
	public class WebClientTests
	{
		[Fact]
		public void TheWebClientServesTheIndexPageOfTheAskedLanguage()
		{
			MethodInfo configure = typeof(server::RalviRio.Server.WindowsService).GetMethod("ConfigureStaticContentDirectory", BindingFlags.NonPublic | BindingFlags.Static);
			string root = "http://localhost:" + TestHttp.FreePort() + "/app/";
			using (WebApp.Start(new StartOptions(root), app => configure.Invoke(null, new object[] { app })))
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(root);
				request.Headers["Accept-Language"] = "de-DE";
				using (HttpWebResponse response = TestHttp.Response(request))
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					Assert.Equal(HttpStatusCode.OK, response.StatusCode);
					Assert.Contains("<html lang=\"de\">", reader.ReadToEnd());
				}
			}
		}
	}
}
