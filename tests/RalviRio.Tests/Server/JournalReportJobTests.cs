extern alias server;

using System;
using System.IO;
using System.Text;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Rebex.Net;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// Behind the licence check: a profile that archives Exchange journal reports (the Gateway profile, POP3S to the dovecot
    /// of .ci/services/dovecot.sh as rrtest) unpacks an envelope journal report.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class JournalReportJobTests
    {
        /// <summary>
        /// The worker hands the archive the original message the report carries, for the archive of the user the envelope's
        /// recipient (written in mixed case) maps to. The archive holds that message there already, so the job ends
        /// without storing (which it would refuse without a licence); the report's own addresses map to no user.
        /// </summary>
        [Fact]
        public void TheOriginalOfAJournalReportGoesToTheArchiveOfTheListedRecipient()
        {
            string original = "From: dana.sender@example.com\r\nTo: erin.recipient@example.com\r\nSubject: Figures\r\n" +
                "Message-ID: <figures-1@example.com>\r\nDate: Tue, 15 Dec 2026 09:30:00 +0000\r\n\r\nThe figures.\r\n";
            string report = "From: MicrosoftExchange329e71ec88ae4615bbc36ab6ce41109e@example.com\r\nTo: journal@example.com\r\n" +
                "Subject: Figures\r\nMessage-ID: <report-1@example.com>\r\nX-MS-Journal-Report:\r\nMIME-Version: 1.0\r\n" +
                "Content-Type: multipart/mixed; boundary=\"b\"\r\n\r\n--b\r\nContent-Type: text/plain\r\n\r\n" +
                "Sender: Dana.Sender@Example.com\r\nMessage-Id: <figures-1@example.com>\r\nTo: Erin.Recipient@Example.com\r\n\r\n" +
                "--b\r\nContent-Type: message/rfc822\r\n\r\n" + original + "\r\n--b--\r\n";
            string uniqueId;
            using (Imap imap = TestDovecot.ConnectImap())
            {
                uniqueId = imap.StoreMessage("INBOX", new MemoryStream(Encoding.ASCII.GetBytes(report)));
                imap.Disconnect();
            }
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    var header = RalviRio.Common.Mime.Header.Parse(original);
                    var job = new ArchiveJob { Folder = "admin/erin.recipient@example.com/Inbox", MessageID = header.NormalizedMessageID,
                        HeaderHash = header.NormalizedHeaderHash, DateUtc = DateTime.UtcNow };
                    behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(original)), new[] { job }, null);

                    server::SessionContext session = ImapJobTests.AdministratorSession(behindCheck.Service);
                    session.UserSetMappings("admin", "SMTP", new[] { "erin.recipient@example.com" });
                    var properties = new RecoveryProperties();
                    properties["host"] = TestDovecot.Host + ":995";
                    properties["userName"] = "rrtest";
                    properties.WritePassword("password", "rrtest");
                    properties["ignoreSSLPolicyErrors"] = "1";
                    properties["inboxRelativeTargetFolder"] = "{h-email}/Inbox";
                    properties["catchallTargetFolder"] = null;
                    WorkerStatus status = ImapJobTests.RunOnServer(session, 'I', properties, out MSBinaryString worker, "Gateway");

                    string log = Encoding.UTF8.GetString(session.ServerWorkerDownloadDebugLog(worker).ToArray());
                    // read and processed, neither unmappable (the report's own addresses) nor stored (the licence refusal)
                    Assert.True(status.Report.ResultType == ManagedWorkerResultType.Succeeded, log);
                    Assert.Equal(1, status.ItemsProcessed);
                    Assert.DoesNotContain(typeof(RalviRio.Common.Interfaces.ServerUnmappableException).Name, log);
                    Assert.DoesNotContain(typeof(RalviRio.Common.Interfaces.ServerLicenseException).Name, log);
                }
            }
            finally
            {
                using (Imap imap = TestDovecot.ConnectImap())
                {
                    imap.SelectFolder("INBOX");
                    imap.DeleteMessage(uniqueId);
                    imap.Purge();
                    imap.Disconnect();
                }
            }
        }
    }
}
