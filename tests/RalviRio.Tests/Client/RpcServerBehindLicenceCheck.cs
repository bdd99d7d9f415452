using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using RalviRio.Core;
using RalviRio.Tests.Server;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The server as WindowsService starts it behind its licence check (ServiceBehindLicenceCheck) with its RPC listener
    /// on a free port of localhost, over TLS with a self-signed certificate (the client accepts it by its thumbprint,
    /// as --pkv3 gives it).
    /// </summary>
    sealed class RpcServerBehindLicenceCheck : IDisposable
    {
        readonly ServiceBehindLicenceCheck behindCheck = new ServiceBehindLicenceCheck();
        readonly TcpServer server;
        public readonly X509Certificate2 Certificate = (X509Certificate2)CertificateFactory.CreateNewSelfSignedCertificate("localhost", 1);

        public RpcServerBehindLicenceCheck()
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
            server = new TcpServer(IPAddress.Loopback, 0, Certificate, service, invoke, null);
            server.Start();
        }

        public string HostAndPort => "127.0.0.1:" + server.LocalPort;

        /// <summary>The server's store (what a test archives behind the check goes in here).</summary>
        public ArchiveFileGroupManager Store => behindCheck.Store;

        public int LocalPort => server.LocalPort;

        /// <summary>
        /// The client's connection to it as the default administrator (admin/admin) signs in: ServerConnection's password
        /// authentication, the session initialized (the certificate accepted by its thumbprint, as --pkv3 gives it).
        /// </summary>
        public ServerConnection ConnectAsAdministrator()
        {
            CertificateHelper2.InitializeNonInteractive(null, Certificate.Thumbprint);
            string userName = "admin";
            MSBinaryString sessionID = ServerConnection.PasswordAuthentication(HostAndPort, ref userName, "admin", false, null, out _, out _);
            var connection = new ServerConnection(HostAndPort, sessionID, userName, false, ServerConnection.AuthenticationMethod.Standard);
            connection.AuthenticateAndInitialize();
            return connection;
        }

        public void Dispose()
        {
            server.Dispose();
            behindCheck.Dispose();
        }
    }
}
