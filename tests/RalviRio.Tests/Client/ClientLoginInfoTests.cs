using RalviRio.Client;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>The remembered login: the client reads back what it wrote (the password protected in the store) and forgets it on request.</summary>
    public class ClientLoginInfoTests
    {
        [Fact]
        public void RemembersAndForgetsTheLogin()
        {
            try
            {
                ClientLoginInfo.Write("jdoe", "s3cret", "device-token");
                ClientLoginInfo.Read(out string userName, out string password, out string token);
                Assert.Equal(("jdoe", "s3cret", "device-token"), (userName, password, token));
                Assert.True(ClientLoginInfo.PasswordOrTrustedDeviceTokenStored);

                ClientLoginInfo.ClearPasswordAndTrustedDeviceToken();
                ClientLoginInfo.Read(out userName, out password, out token);
                Assert.Equal(("jdoe", null, null), (userName, password, token));
                Assert.False(ClientLoginInfo.PasswordOrTrustedDeviceTokenStored);
            }
            finally
            {
                ClientLoginInfo.Write(null, null, null);
            }
        }
    }
}
