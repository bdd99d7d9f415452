using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalviRio.Tests.ServerApi
{
    /// <summary>
    /// Behind the licence check: the archive service over a fresh data directory (ServiceBehindLicenceCheck),
    /// the management API's HTTP listener on localhost as WindowsService starts it (HttpPrefixListener with
    /// ApiHandlerFactory over ServiceAdapter), and a call of GetUsers with the default administrator's basic
    /// credentials, answered from the master database.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ManagementApiHttpTests
    {
        [Fact]
        public void GetUsersOverHttpAnswersFromTheMasterDatabase()
        {
            using (var server = new RalviRio.Tests.Server.ServiceBehindLicenceCheck())
            {
                string prefix = "http://127.0.0.1:" + TestHttp.FreePort() + "/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();

                JObject answer = Invoke(prefix + "api/invoke/GetUsers", "admin", "admin");
                Assert.Equal("Succeeded", (string)answer["statusCode"]);
                Assert.Contains((JArray)answer["result"], u => (string)u["userName"] == "admin");

                JObject refused = Invoke(prefix + "api/invoke/GetUsers", "admin", "wrong");
                Assert.Equal("Failed", (string)refused["statusCode"]);
            }
        }

        static JObject Invoke(string url, string userName, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            request.ContentLength = 0;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }
    }
}
