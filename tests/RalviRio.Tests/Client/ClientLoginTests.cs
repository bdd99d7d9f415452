using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RalviRio.Common.Interfaces;
using RalviRio.Core;
using RalviRio.Tests.Server;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client's sign-in (ServerConnection's password authentication, then the session it opens) against a server
    /// behind its licence check: the archive service with its RPC listener on localhost, as WindowsService starts them.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ClientLoginTests
    {
        [Fact]
        public void TheClientSignsInThroughItsServerConnectionAndAWrongPasswordIsRefused()
        {
            using (var behindCheck = new ServiceBehindLicenceCheck())
            {
                ArchiveComplianceService service = behindCheck.Service;
                // WindowsService.MSTcpServer_FastRpcInvoke's dispatch: the call runs in the session's context.
                FastRpcInvokeHandler invoke = (remoteInfo, sessionID, method, requestStream) =>
                {
                    MSMemoryStream response = null;
                    ((ServiceHost)service).SessionInvoke(remoteInfo, sessionID, session =>
                    {
                        response = new MSMemoryStream();
                        requestStream.Seek(0, SeekOrigin.Begin);
                        ApiDispatcher.Invoke(session, method, new BinaryReader(requestStream), new BinaryWriter(response));
                    });
                    return response;
                };
                var certificate = (X509Certificate2)CertificateFactory.CreateNewSelfSignedCertificate("localhost", 1);
                using (var server = new TcpServer(IPAddress.Loopback, 0, certificate, service, invoke, null))
                {
                    server.Start();
                    string hostAndPort = "127.0.0.1:" + server.LocalPort;
                    // The server's own certificate is accepted by its thumbprint, as the command line's --pkv3 gives it.
                    CertificateHelper2.InitializeNonInteractive(null, certificate.Thumbprint);

                    string userName = "admin";
                    Assert.Throws<ServerLoginFailedException>(() =>
                        ServerConnection.PasswordAuthentication(hostAndPort, ref userName, "wrong", false, null, out _, out _));

                    MSBinaryString sessionID = ServerConnection.PasswordAuthentication(hostAndPort, ref userName, "admin", false, null, out bool mfaCodeRequired, out _);
                    Assert.False(mfaCodeRequired);
                    using (var connection = new ServerConnection(hostAndPort, sessionID, userName, false, ServerConnection.AuthenticationMethod.Standard))
                    {
                        connection.AuthenticateAndInitialize();
                        Assert.True(connection.UserInfo.IsAdmin);
                        Assert.Contains(connection.Intf.UserList(false, false), u => u.UserName == "admin");
                    }
                }
            }
        }
    }
}
