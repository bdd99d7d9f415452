extern alias client;
extern alias server;

using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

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

        /// <summary>
        /// The wizard's lookup of the domain's own autoconfig file (the client's ThunderbirdAutoConfig2 and the server's
        /// ThunderbirdAutoConfig that the wizard asks): a domain that answers it over plain http is not taken, as the
        /// answer is what the password is later sent to.
        /// </summary>
        [Fact]
        public void TheDomainsAutoconfigFileIsNotTakenOverPlainHttp()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "dave@127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Task answering = Task.Run(() =>
            {
                const string xml = "<clientConfig version=\"1.1\"><emailProvider id=\"127.0.0.1\"><incomingServer type=\"imap\">"
                    + "<hostname>mail.example.org</hostname><port>993</port><socketType>SSL</socketType></incomingServer></emailProvider></clientConfig>";
                try
                {
                    while (true)
                    {
                        using (TcpClient connection = listener.AcceptTcpClient())
                        {
                            try
                            {
                                NetworkStream stream = connection.GetStream();
                                stream.Read(new byte[8192], 0, 8192);
                                byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + xml.Length + "\r\n\r\n" + xml);
                                stream.Write(answer, 0, answer.Length);
                            }
                            catch (System.IO.IOException) { } // the requesting side gave up (a TLS handshake)
                        }
                    }
                }
                catch (SocketException) { } // stopped
                catch (System.ObjectDisposedException) { }
            });
            try
            {
                Assert.Null(client::ThunderbirdAutoConfig2.LoadAutoConfigXml(address));
                Assert.Null(server::ThunderbirdAutoConfig.LoadAutoConfigXml(address));
            }
            finally
            {
                listener.Stop();
                answering.Wait();
            }
        }
    }
}
