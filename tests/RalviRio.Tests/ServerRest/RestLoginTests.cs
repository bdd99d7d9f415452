/*
 * Starts the REST API with OWIN on a free localhost port over a ServiceAdapter around the
 * licence-checked service, and talks to it with HttpWebRequest through Send. Each test logs in as
 * the default administrator at authenticate/internal, takes the access token from the JSON answer
 * and sends it as a Bearer header. The first test then reads the user information and the archives
 * and revokes the token. The second ends one session by changing the password in another.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using RalviRio.Tests.Server;
using Xunit;

namespace RalviRio.Tests.ServerRest
{
	/// <summary>
	/// Behind the licence check: the REST API as RestApiHost starts it over the archive service (WindowsService hands it
	/// a ServiceAdapter); the default administrator logs in (authenticate/internal), gets a reference token and with it
	/// his user information and the archives; after revoking the token the archives are refused.
	/// </summary>
	[Collection("EmbeddedFirebird")]
	public class RestLoginTests
	{
		/// <summary>
		/// Returns the status together with the body text, so a failed assertion can show the
		/// server's answer.
		/// </summary>
		private static (HttpStatusCode, string) Send(string method, string url, string token, string json)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.Timeout = 60000;
			if (token != null)
			{
				// Only requests given a token carry the header, so passing null tests the
				// anonymous path.
				request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
			}
			if (json != null)
			{
				request.ContentType = "application/json";
				byte[] body = Encoding.UTF8.GetBytes(json);
				using (Stream s = request.GetRequestStream())
				{
					s.Write(body, 0, body.Length);
				}
			}
			else if (method == "POST")
			{
				// A POST without a body still declares a length of zero, so HttpWebRequest sends
				// it as an empty body.
				request.ContentLength = 0;
			}
			using (HttpWebResponse response = TestHttp.Response(request))
			using (var reader = new StreamReader(response.GetResponseStream()))
			{
				return (response.StatusCode, reader.ReadToEnd());
			}
		}

		[Fact]
		public void TheDefaultAdministratorLogsInOverRestAndListsTheArchives()
		{
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				string root = "http://localhost:" + TestHttp.FreePort() + "/" + JsonConfig.ApiRoutes.Endpoint + "/";
				var options = new Microsoft.Owin.Hosting.StartOptions();
				options.Urls.Add(root);
				using (Microsoft.Owin.Hosting.WebApp.Start(options, app => WebApiConfigurator.ConfigureWebApi(app, new ServiceAdapter(behindCheck.Service))))
				{
					var (loginStatus, login) = Send("POST", root + "authenticate/internal", null, "{\"userName\":\"admin\",\"password\":\"admin\"}");
					Assert.True(loginStatus == HttpStatusCode.OK, login);
					// "$.." searches the whole answer, wherever the token sits in it.
					string token = (string)JObject.Parse(login).SelectToken("$..access_token");
					Assert.False(string.IsNullOrEmpty(token), login);

					var (userStatus, user) = Send("GET", root + "tokens/user", token, null);
					Assert.True(userStatus == HttpStatusCode.OK, user);
					Assert.Contains("admin", user);

					var (archivesStatus, archives) = Send("GET", root + "archives", token, null);
					Assert.True(archivesStatus == HttpStatusCode.OK, archives);

					// Revoking answers 204 No Content, and after that the same token is refused
					// with 401.
					Assert.Equal(HttpStatusCode.NoContent, Send("POST", root + "tokens/revoke", token, null).Item1);
					Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", root + "archives", token, null).Item1);
				}
			}
		}

		[Fact]
		public void ATokenWhoseSessionEndedIsRefusedAsUnauthorized()
		{
			using (var behindCheck = new ServiceBehindLicenceCheck())
			{
				string root = "http://localhost:" + TestHttp.FreePort() + "/" + JsonConfig.ApiRoutes.Endpoint + "/";
				var options = new Microsoft.Owin.Hosting.StartOptions();
				options.Urls.Add(root);
				using (Microsoft.Owin.Hosting.WebApp.Start(options, app => WebApiConfigurator.ConfigureWebApi(app, new ServiceAdapter(behindCheck.Service))))
				{
					string credentials = "{\"userName\":\"admin\",\"password\":\"admin\"}";
					// Two logins make two sessions with separate tokens.
					string first = (string)JObject.Parse(Send("POST", root + "authenticate/internal", null, credentials).Item2).SelectToken("$..access_token");
					string second = (string)JObject.Parse(Send("POST", root + "authenticate/internal", null, credentials).Item2).SelectToken("$..access_token");

					// Changing the password ends the user's other sessions (SessionChangePassword).
					var (changeStatus, change) = Send("POST", root + "tokens/changepassword", second, "{\"currentPassword\":\"admin\",\"newPassword\":\"Qx7-Lm2+Rt9#Vb4\"}");
					// The change goes through the second token, so the first session is the other
					// one that must end.
					Assert.True(changeStatus == HttpStatusCode.NoContent, change);

					var (status, answer) = Send("GET", root + "archives", first, null);
					// The first token is refused because its session has ended.
					Assert.True(status == HttpStatusCode.Unauthorized, answer);
				}
			}
		}
	}
}
