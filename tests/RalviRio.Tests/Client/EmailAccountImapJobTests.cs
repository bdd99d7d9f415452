extern alias client;

using Rebex.Net;
using RalviRio.Common.Types;
using RalviRio.Common.Types.AutoConfig;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The e-mail account wizard's last step (ThunderbirdAutoConfig2.FinalizeProfile) for an IMAP account: the client's
    /// own IMAP connector (ImapImportProfile → MailboxFactory → ImapMailbox) reads the dovecot mailbox's folders and takes
    /// the sent-items folder by its name, then the server behind its licence check tests the finished profile and lists
    /// its folders for the profile editor.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class EmailAccountImapJobTests
    {
        [Fact]
        public void TheWizardReadsTheMailboxFoldersAndTheServerAcceptsTheProfile()
        {
            bool created = false;
            using (Imap imap = TestDovecot.ConnectImap())
            {
                if (!imap.FolderExists("Sent"))
                {
                    imap.CreateFolder("Sent");
                    created = true;
                }
                imap.Disconnect();
            }
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                {
                    using (var connection = server.ConnectAsAdministrator())
                    {
                        string userName = connection.UserName;
                        var incoming = new client::ThunderbirdAutoConfig(ThunderbirdServerType.Imap, TestDovecot.Host, TestDovecot.ImapPort, ConnectionSecurity.Plain, "%EMAILLOCALPART%");
                        EwsAutoConfig result = client::ThunderbirdAutoConfig2.FinalizeProfile(incoming, new client::RpcProfileAdapter(connection), userName,
                            null, "rrtest", "rrtest@example.org", false, true);
                        Assert.False(result.HasSSLPolicyError);
                        client::Profile2 profile = client::Profile2.FromProfileInfo(new client::RpcProfileAdapter(connection), result.ProfileInfo);
                        var imapProfile = Assert.IsType<client::ImapImportProfile>(profile);
                        Assert.Equal("rrtest", imapProfile.UserName);
                        Assert.Contains("Sent", imapProfile.SentFolders);
                        // the profile editor's folder list of this server-side profile: the server reads the mailbox
                        ProfileInfo info = result.ProfileInfo;
                        FolderTree folders = connection.Intf.ProfileGetFolders(info.Owner, info.Type, info.Connector, info.Properties, false);
                        Assert.Contains(folders.GetAllFolders(), f => f.Path == "Sent");
                    }
                }
            }
            finally
            {
                if (created)
                {
                    using (Imap imap = TestDovecot.ConnectImap())
                    {
                        try { imap.DeleteFolder("Sent"); } catch (ImapException) { }
                        imap.Disconnect();
                    }
                }
            }
        }
    }
}
