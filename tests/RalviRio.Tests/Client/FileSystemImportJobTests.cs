extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client's own import job (a file-system profile runs in the client): FileSystemImportProfile's worker
    /// (MailboxImportWorker over FileSystemMailbox) reads the folder's .eml file and hands it to the server through the
    /// signed-in ServerConnection; the server behind its licence check refuses to archive it (the check stays in force).
    /// The file is read once: the mailbox's folder tree lists the directory once.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class FileSystemImportJobTests
    {
        [Fact]
        public void TheFileSystemJobReadsTheFolderAndTheServerRefusesWithoutALicence()
        {
            string directory = Path.Combine(Path.GetTempPath(), "rr-fsjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "one.eml"),
                "From: Alice <alice@example.org>\r\nTo: admin@example.org\r\nSubject: file system job check\r\n" +
                "Message-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nChecked.\r\n");
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                {
                    using (var connection = server.ConnectAsAdministrator())
                    {
                        string userName = connection.UserName;
                        var profile = new client::FileSystemImportProfile(new RpcProfileAdapter(connection)) { Owner = userName, Path = directory, Name = "file system job" };
                        Assert.False(profile.RunOnServerSide);
                        using (var worker = (client::ReportingWorker)profile.CreateWorker())
                        {
                            var result = worker.StartAndWait();
                            Dictionary<CopyResult, int> statistics = worker.GetResults().CreateStatistics();
                            Assert.True(result.Type == ManagedWorkerResultType.CompletedWithErrors, result.Type + ": " + result.Message);
                            Assert.Equal(1, statistics.TryGetValue(CopyResult.Error, out int errors) ? errors : 0);
                            Assert.False(statistics.ContainsKey(CopyResult.Archived));
                            ItemErrorEntry item = worker.GetResults().GetFoldersWithErrors().SelectMany(f => f.GetItemsWithErrors()).Single();
                            Assert.Contains("licen", item.ErrorMessage + " " + item.ErrorDetails, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    }
}
