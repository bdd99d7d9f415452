using System.Linq;
using RalviRio.Common.Types;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// A Microsoft 365 app credential the client adds over its ServerConnection (as the credential manager builds it) is
    /// listed back with its settings, as the Microsoft 365 profile editors list them (CredentialsGet).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class CredentialRpcTests
    {
        [Fact]
        public void AnAddedCredentialIsListedWithItsSettings()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            using (var connection = server.ConnectAsAdministrator())
            {
                var credential = new Credential { Description = "tenant app", Type = CredentialType.Office365_Modern };
                credential.Setting = new Office365Credentials { ApplicationId = "app-id", TenantId = "tenant-id" };
                long? id = connection.Intf.CredentialAdd(credential).CredentialId;
                Credential listed = connection.Intf.CredentialsGet().Single(c => c.CredentialId == id);
                Assert.Equal(CredentialType.Office365_Modern, listed.Type);
                Assert.Equal("tenant-id", listed.SettingAs<Office365Credentials>().TenantId);
            }
        }
    }
}
