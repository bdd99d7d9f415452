/*
 * Installs a test certificate with its key, points the HTTPS web end point and the HTTPS
 * management end point at free loopback ports, and builds the service behind the licence check. It
 * then registers the certificate through two non-public static WindowsService methods and starts
 * the management listener and the REST host. Requests go out as JSON POSTs whose certificate check
 * is pinned to the thumbprint. The finally block undoes everything in reverse: it stops the REST
 * host, deletes both SSL bindings, restores the three saved configuration values and uninstalls
 * the certificate with its key.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalviRio.Tests.ServerApi
{
    /// <summary>
    /// Behind the licence check, with the certificate from the machine store: WindowsService registers it for the
    /// management API and the web/REST end point (InternalRegisterApiCertificate, InternalRegisterWebAndRestCertificate),
    /// the listeners start on https prefixes, and over TLS the management API answers GetUsers and the REST API logs the
    /// administrator in and refuses a wrong password.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class HttpsEndpointsTests
    {
        [Fact]
        public void TheManagementAndRestApisAnswerOverTlsWithTheRegisteredCertificate()
        {
            // The certificate and its key come from the renewal tests' helper, and both are handed
            // back to Uninstall in the finally block so the machine store ends as it began.
            var certificate = LetsEncrypt.CertificateRenewalTests.InstallWithKey("localhost", 2, out var key);
            ServerConfiguration config = ServerConfiguration.Instance;
            // The three values are saved as a tuple and assigned back in the finally block,
            // because the changes below go into the configuration object that Instance returns.
            var (web, api, thumbprint) = (config.EndpointHttps, config.EndpointApiViaHttps, config.TlsCertificateThumbprint);
            // Each end point gets its own free port on 127.0.0.1. GetEffectivePort reads these
            // ports again to build the URLs and to delete the SSL bindings.
            config.EndpointHttps = new EndpointConfiguration(true, TestHttp.FreePort()) { Host = "127.0.0.1" };
            config.EndpointApiViaHttps = new EndpointConfiguration(true, TestHttp.FreePort()) { Host = "127.0.0.1" };
            // Declared before the try so the finally block can stop the REST host even when an
            // assertion fails; it stays null if the failure comes before RestApiHost is built,
            // hence the ?. call.
            var rest = (RestApiHost)null;
            try
            {
                using (var server = new Server.ServiceBehindLicenceCheck())
                {
                    // The register methods take no arguments, so the certificate reaches them only
                    // through this thumbprint, which must be set before they run.
                    config.TlsCertificateThumbprint = certificate.Thumbprint;
                    // The methods are looked up by name with NonPublic and Static; if one is
                    // renamed, GetMethod returns null and Invoke throws a NullReferenceException.
                    foreach (string register in new[] { "InternalRegisterApiCertificate", "InternalRegisterWebAndRestCertificate" })
                        typeof(RalviRio.Server.WindowsService).GetMethod(register, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                    string apiRoot = "https://127.0.0.1:" + config.EndpointApiViaHttps.GetEffectivePort() + "/";
                    new HttpPrefixListener(new[] { apiRoot }, new ApiHandlerFactory(new ServiceAdapter(server.Service))).Start();
                    // RestApiHost is given no URL; the login request below goes to EndpointHttps's
                    // port, which is where the test expects it to listen.
                    rest = new RestApiHost(new ServiceAdapter(server.Service));
                    rest.Run();

                    string basic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));
                    // GetUsers takes no form arguments, so the body is empty and only the basic
                    // credentials go with it.
                    var (usersStatus, users) = Send(apiRoot + "api/invoke/GetUsers", basic, "", certificate.Thumbprint);
                    // Assert.True with the body as the message, so a failing status shows the
                    // server's answer.
                    Assert.True(usersStatus == HttpStatusCode.OK, users);
                    Assert.Equal("Succeeded", (string)JObject.Parse(users)["statusCode"]);

                    string login = "https://127.0.0.1:" + config.EndpointHttps.GetEffectivePort() + "/api/authenticate/internal";
                    var (status, answer) = Send(login, null, "{\"userName\":\"admin\",\"password\":\"admin\"}", certificate.Thumbprint);
                    Assert.True(status == HttpStatusCode.OK, answer);
                    // The recursive-descent path finds access_token at any depth of the answer, so
                    // the test does not depend on where the login response nests it.
                    Assert.NotNull(JObject.Parse(answer).SelectToken("$..access_token"));
                    // Only the status matters here; Send returns error statuses as values rather
                    // than throwing.
                    Assert.Equal(HttpStatusCode.Unauthorized, Send(login, null, "{\"userName\":\"admin\",\"password\":\"wrong\"}", certificate.Thumbprint).Item1);
                }
            }
            finally
            {
                rest?.Stop();
                // Removes the SSL bindings on loopback for the two ports that the register calls
                // above bound the certificate to.
                HttpApi.DeleteSsl(new IPEndPoint(IPAddress.Loopback, config.EndpointHttps.GetEffectivePort()));
                HttpApi.DeleteSsl(new IPEndPoint(IPAddress.Loopback, config.EndpointApiViaHttps.GetEffectivePort()));
                (config.EndpointHttps, config.EndpointApiViaHttps, config.TlsCertificateThumbprint) = (web, api, thumbprint);
                LetsEncrypt.CertificateRenewalTests.Uninstall(certificate, key);
            }
        }

        /// <summary>A POST of JSON over TLS that trusts only the server certificate with the thumbprint.</summary>
        static (HttpStatusCode, string) Send(string url, string authorization, string json, string thumbprint)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Timeout = 60000;
            // The connection is accepted only when the presented certificate's hash equals the
            // thumbprint; chain and name errors are otherwise ignored. The comparison is ordinal,
            // so both strings must be in the same hex case.
            request.ServerCertificateValidationCallback = (sender, cert, chain, errors) => cert.GetCertHashString() == thumbprint;
            if (authorization != null)
                request.Headers[HttpRequestHeader.Authorization] = authorization;
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(json);
            using (Stream s = request.GetRequestStream())
                s.Write(body, 0, body.Length);
            // TestHttp.Response is used instead of GetResponse because the wrong-password check
            // expects a 401 to come back as a status and not as an exception.
            using (HttpWebResponse response = TestHttp.Response(request))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return (response.StatusCode, reader.ReadToEnd());
        }
    }
}
