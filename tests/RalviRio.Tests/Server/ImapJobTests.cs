extern alias server;

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Rebex.Mime;
using Rebex.Net;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// Behind the licence check: the server's IMAP jobs. The administrator runs an IMAP profile on the server
    /// (ServerWorkerRunTemporaryProfile: ServerWorkerManager → ServerWorker → the profile its connector makes → the
    /// profile's worker, as the job scheduler runs stored profiles) against the dovecot of .ci/services/dovecot.sh
    /// (rrtest/rrtest on localhost:143), each in a folder of its own.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ImapJobTests
    {
        /// <summary>
        /// The import job signs in, lists the folder and reads the message put there first; the archive refuses it
        /// because the server has no licence (the check stays in force), and the store stays empty.
        /// </summary>
        [Fact]
        public void TheImportJobReadsTheMailboxAndTheArchiveRefusesWithoutALicence()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string folder = "RR-" + tag.Substring(0, 8);
            using (Imap imap = TestDovecot.ConnectImap())
            {
                imap.CreateFolder(folder);
                imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes(Message(tag))));
                imap.Disconnect();
            }
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    server::SessionContext session = AdministratorSession(behindCheck.Service);
                    RecoveryProperties properties = ImapProfile();
                    properties["emailAddress"] = "rrtest@example.org";
                    properties["includeSourceFolders"] = folder;
                    WorkerStatus status = RunOnServer(session, 'I', properties, out MSBinaryString worker);

                    // ArchiveComplianceService's MessageArchive hands the store the licence's details (LicenseInfo),
                    // and without a licence they are not valid.
                    Assert.Equal(ManagedWorkerResultType.CompletedWithErrors, status.Report.ResultType);
                    Assert.Equal(1, status.ItemsProcessed);
                    Assert.Equal(0, status.ItemsArchived);
                    string log = Encoding.UTF8.GetString(session.ServerWorkerDownloadDebugLog(worker).ToArray());
                    Assert.Contains("Retrieving message", log);
                    Assert.Contains(typeof(RalviRio.Common.Interfaces.ServerLicenseException).Name, log);
                    var criteria = new MessageSearchCriteria { Query = tag, QuerySubject = true };
                    Assert.Empty(session.MessageSearch(Guid.NewGuid(), criteria, false));
                }
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        /// <summary>
        /// A message archived in the administrator's folder behind the check (the store itself, no licence asked) is
        /// exported by the export job ("folder:" scope) into a folder of that name in the mailbox.
        /// </summary>
        [Fact]
        public void TheExportJobWritesTheArchiveFoldersMessagesIntoTheMailbox()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string folder = "RR-" + tag.Substring(0, 8);
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    var job = new ArchiveJob { Folder = "admin/" + folder, DateUtc = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) };
                    behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message(tag))), new[] { job }, null);

                    server::SessionContext session = AdministratorSession(behindCheck.Service);
                    RecoveryProperties properties = ImapProfile();
                    properties["scope"] = "folder:admin/" + folder;
                    WorkerStatus status = RunOnServer(session, 'E', properties, out _);

                    Assert.True(status.Report.ResultType == ManagedWorkerResultType.Succeeded, status.Report.ResultMessage);
                }
                using (Imap imap = TestDovecot.ConnectImap())
                {
                    imap.SelectFolder(folder);
                    ImapMessageCollection list = imap.GetMessageList(ImapListFields.Envelope);
                    Assert.Single(list);
                    MimeMessage message = imap.GetMimeMessage(list[0].UniqueId);
                    Assert.Equal("IMAP job check " + tag, message.Subject);
                    imap.SelectFolder("INBOX");
                    imap.Disconnect();
                }
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        /// <summary>
        /// A search the administrator saved (a custom date range, evaluated in local time) is exported by the export job
        /// ("search:" scope): the two messages in the range go into "RalviRio Export" and their folder's path in the
        /// mailbox, as the client's export puts them, the one before it does not.
        /// </summary>
        [Fact]
        public void TheExportJobWritesTheHitsOfASavedSearchIntoTheirFoldersInTheMailbox()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string folder = "RR-" + tag.Substring(0, 8);
            string path = null;
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    foreach (int day in new[] { 1, 9, 11 })
                    {
                        var job = new ArchiveJob { Folder = "admin/" + folder, DateUtc = new DateTime(2026, 12, day, 10, 0, 0, DateTimeKind.Utc) };
                        behindCheck.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(Message(tag + "-" + day))), new[] { job }, null);
                    }
                    server::SessionContext session = AdministratorSession(behindCheck.Service);
                    var criteria = new MessageSearchCriteria { Folder = "admin/" + folder, FolderRecurse = true, DateRange = MessageSearchCriteria.DateRangeEnum.Custom,
                        DateRangeFrom = new DateTime(2026, 12, 5), DateRangeTo = new DateTime(2026, 12, 11) };
                    session.UserDataSave("admin", "SearchCriteria", "December " + tag, criteria.SerializeAsString());
                    RecoveryProperties properties = ImapProfile();
                    properties["scope"] = "search:December " + tag;
                    WorkerStatus status = RunOnServer(session, 'E', properties, out _);

                    Assert.True(status.Report.ResultType == ManagedWorkerResultType.Succeeded, status.Report.ResultMessage);
                }
                using (Imap imap = TestDovecot.ConnectImap())
                {
                    path = string.Join(imap.GetFolderList()[0].Delimiter, "RalviRio Export", "admin", folder);
                    imap.SelectFolder(path);
                    ImapMessageCollection list = imap.GetMessageList(ImapListFields.Envelope);
                    Assert.Equal(2, list.Count);
                    Assert.Equal("IMAP job check " + tag + "-9", imap.GetMimeMessage(list[0].UniqueId).Subject);
                    Assert.Equal("IMAP job check " + tag + "-11", imap.GetMimeMessage(list[1].UniqueId).Subject);
                    imap.SelectFolder("INBOX");
                    imap.Disconnect();
                }
            }
            finally
            {
                if (path != null)
                    DeleteFolder(path);
            }
        }

        /// <summary>
        /// A profile without a target user (IMAP multidrop) files each message with the users its addresses map to: a
        /// message for no known user goes to the catch-all folder (where the archive then asks for the licence), and
        /// without a catch-all folder it is skipped as unmappable.
        /// </summary>
        [Fact]
        public void TheMultidropJobSendsAMessageForNoKnownUserToTheCatchAllFolderElseSkipsIt()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string folder = "RR-" + tag.Substring(0, 8);
            using (Imap imap = TestDovecot.ConnectImap())
            {
                imap.CreateFolder(folder);
                imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes(Message(tag).Replace("To: rrtest@", "To: " + tag + "@"))));
                imap.Disconnect();
            }
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    server::SessionContext session = AdministratorSession(behindCheck.Service);
                    RecoveryProperties properties = ImapProfile();
                    properties["subType"] = "3"; // IceWarp: every folder, not only the inbox
                    properties["catchallTargetFolder"] = null;
                    RunOnServer(session, 'I', properties, out MSBinaryString worker, "Multidrop");
                    // A multidrop profile reads every folder of the mailbox.
                    string log = Encoding.UTF8.GetString(session.ServerWorkerDownloadDebugLog(worker).ToArray());
                    Assert.Contains("ServerUnmappableException: No archive for: alice@example.org, " + tag + "@example.org", log);
                    Assert.DoesNotContain(typeof(RalviRio.Common.Interfaces.ServerLicenseException).Name, log);

                    properties["catchallTargetFolder"] = "catchall/unmapped";
                    RunOnServer(session, 'I', properties, out worker, "Multidrop");
                    log = Encoding.UTF8.GetString(session.ServerWorkerDownloadDebugLog(worker).ToArray());
                    Assert.Contains(typeof(RalviRio.Common.Interfaces.ServerLicenseException).Name, log);
                }
            }
            finally
            {
                DeleteFolder(folder);
            }
        }

        private static string Message(string tag)
        {
            return "From: Alice <alice@example.org>\r\nTo: rrtest@example.org\r\nSubject: IMAP job check " + tag + "\r\n" +
                "Message-ID: <" + tag + "@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nChecked by an IMAP job.\r\n";
        }

        private static RecoveryProperties ImapProfile()
        {
            var properties = new RecoveryProperties();
            properties["host"] = TestDovecot.Host + ":" + TestDovecot.ImapPort;
            properties["protocol"] = "IMAP";
            properties["userName"] = "rrtest";
            properties.WritePassword("password", "rrtest");
            return properties;
        }

        /// <summary>The default administrator's session, in-process as ServerWorker makes its own.</summary>
        internal static server::SessionContext AdministratorSession(ServiceHost host)
        {
            var remoteInfo = new server::RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 1));
            string userName = "admin";
            MSBinaryString sessionID = host.SessionLogin(remoteInfo, ref userName, "admin", "en-US", "en-US", "RalviRio.Tests",
                Environment.MachineName, LoginFlags.None, null, out _, out _).Value;
            return ServiceDispatcher.Create(host, remoteInfo, sessionID);
        }

        /// <summary>Runs a temporary IMAP profile of the type on the server (debug log on) and waits until it completes.</summary>
        internal static WorkerStatus RunOnServer(server::SessionContext session, char type, RecoveryProperties properties, out MSBinaryString worker, string connector = "IMAP")
        {
            worker = session.ServerWorkerRunTemporaryProfile("IMAP job", connector, type, properties, true, false);
            WorkerStatus status = session.ServerWorkerGetStatus(worker, -1, 0);
            var clock = Stopwatch.StartNew();
            while (status.StatusType != WorkerStatusType.Completed && clock.Elapsed < TimeSpan.FromMinutes(2))
                status = session.ServerWorkerGetStatus(worker, status.StatusVersion, 1000);
            Assert.Equal(WorkerStatusType.Completed, status.StatusType);
            return status;
        }

        private static void DeleteFolder(string folder)
        {
            using (Imap imap = TestDovecot.ConnectImap())
            {
                try { imap.DeleteFolder(folder); } catch (ImapException) { }
                imap.Disconnect();
            }
        }
    }
}
