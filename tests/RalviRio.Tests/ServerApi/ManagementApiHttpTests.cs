using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.ServerApi
{
    /// <summary>
    /// Behind the licence check: the archive service over a fresh data directory (as ServerLoginTests builds it),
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
            RalviRio.Tests.Storage.EmbeddedFirebird.Use();
            ComponentInitializer.Initialize();
            FirebirdFileGroupRegistration.Initialize();
            string directory = Path.Combine(Path.GetTempPath(), "RalviRioApiHttp-" + Guid.NewGuid().ToString("N"));
            string dataDirectory = Path.Combine(directory, "data");
            Directory.CreateDirectory(dataDirectory);
            ArchiveFileGroupManager.Create(dataDirectory, ProductType.Server, null, "recovery passphrase");
            var host = new RalviRio.Server.WindowsService();
            var service = new ArchiveComplianceService(host, dataDirectory, null, null,
                AuditLogTarget.Create(AuditLogType.FileSystem, dataDirectory), Path.Combine(directory, "Cache"), false);
            try
            {
                ((ServiceHost)service).StoreKickOffUnchecked();
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string prefix = "http://127.0.0.1:" + port + "/";
                new HttpPrefixListener(new[] { prefix }, new ApiHandlerFactory(new ServiceAdapter(service))).Start();

                JObject answer = Invoke(prefix + "api/invoke/GetUsers", "admin", "admin");
                Assert.Equal("Succeeded", (string)answer["statusCode"]);
                Assert.Contains((JArray)answer["result"], u => (string)u["userName"] == "admin");

                JObject refused = Invoke(prefix + "api/invoke/GetUsers", "admin", "wrong");
                Assert.Equal("Failed", (string)refused["statusCode"]);
            }
            finally
            {
                ((IDisposable)service).Dispose();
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
