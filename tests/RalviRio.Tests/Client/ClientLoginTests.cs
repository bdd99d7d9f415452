using RalviRio.Common.Interfaces;
using RalviRio.Core;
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
            using (var server = new RpcServerBehindLicenceCheck())
            {
                string hostAndPort = server.HostAndPort;
                // The server's own certificate is accepted by its thumbprint, as the command line's --pkv3 gives it.
                CertificateHelper2.InitializeNonInteractive(null, server.Certificate.Thumbprint);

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
