extern alias server;

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Rebex.Net;
using Xunit;

namespace RalviRio.Tests.Server
{
    /// <summary>
    /// Behind the licence check: the server's IMAP import job. The administrator runs an IMAP import profile on the
    /// server (ServerWorkerRunTemporaryProfile: ServerWorkerManager → ServerWorker → the profile its connector makes →
    /// the profile's worker, as the job scheduler runs stored profiles) against the dovecot of .ci/services/dovecot.sh
    /// (rrtest/rrtest on localhost:143). The job signs in, lists the folder and reads the message put there first; the
    /// archive call refuses it because the server has no licence (the check stays in force), and the store stays empty.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ImapImportJobTests
    {
        private static string Host { get { return Environment.GetEnvironmentVariable("RR_IMAP_HOST") ?? "127.0.0.1"; } }

        private static int Port { get { return int.Parse(Environment.GetEnvironmentVariable("RR_IMAP_PORT") ?? "143"); } }

        [Fact]
        public void TheServersImapImportJobReadsTheMailboxAndTheArchiveRefusesWithoutALicence()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string folder = "RR-" + tag.Substring(0, 8);
            string raw = "From: Alice <alice@example.org>\r\nTo: rrtest@example.org\r\nSubject: Import check " + tag + "\r\n" +
                "Message-ID: <" + tag + "@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nRead by the import job.\r\n";
            using (Imap imap = new Imap())
            {
                imap.Timeout = 20000;
                imap.Connect(Host, Port);
                imap.Login("rrtest", "rrtest");
                imap.CreateFolder(folder);
                imap.StoreMessage(folder, new MemoryStream(Encoding.ASCII.GetBytes(raw)));
                imap.Disconnect();
            }
            try
            {
                using (var behindCheck = new ServiceBehindLicenceCheck())
                {
                    ServiceHost host = behindCheck.Service;
                    var remoteInfo = new server::RemoteClientInfo(new IPEndPoint(IPAddress.Loopback, 1));
                    string userName = "admin";
                    MSBinaryString sessionID = host.SessionLogin(remoteInfo, ref userName, "admin", "en-US", "en-US", "RalviRio.Tests",
                        Environment.MachineName, LoginFlags.None, null, out _, out _).Value;
                    server::SessionContext session = ServiceDispatcher.Create(host, remoteInfo, sessionID);

                    var properties = new RecoveryProperties();
                    properties["host"] = Host + ":" + Port;
                    properties["protocol"] = "IMAP";
                    properties["userName"] = "rrtest";
                    properties["emailAddress"] = "rrtest@example.org";
                    properties["includeSourceFolders"] = folder;
                    properties.WritePassword("password", "rrtest");
                    MSBinaryString worker = session.ServerWorkerRunTemporaryProfile("IMAP import", "IMAP", 'I', properties, true, false);

                    WorkerStatus status = session.ServerWorkerGetStatus(worker, -1, 0);
                    var clock = Stopwatch.StartNew();
                    while (status.StatusType != WorkerStatusType.Completed && clock.Elapsed < TimeSpan.FromMinutes(2))
                        status = session.ServerWorkerGetStatus(worker, status.StatusVersion, 1000);
                    Assert.Equal(WorkerStatusType.Completed, status.StatusType);

                    // The job read the message from the mailbox; the archive refused it: ArchiveComplianceService's
                    // MessageArchive hands the store the licence's details (LicenseInfo), and without a licence they
                    // are not valid. The licence check stays in force, so nothing lands in the store.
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
                using (Imap imap = new Imap())
                {
                    imap.Connect(Host, Port);
                    imap.Login("rrtest", "rrtest");
                    imap.DeleteFolder(folder);
                    imap.Disconnect();
                }
            }
        }
    }
}
