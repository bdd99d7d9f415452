extern alias client;

using System;
using System.IO;
using System.Linq;
using System.Text;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client's own export job: FileSystemExportProfile's worker (FileSystemExportWorker) reads an archive folder
    /// of the server behind its licence check through the signed-in ServerConnection ("folder:" scope) and writes its
    /// message as a file into the target directory; the run's result is reported to the server.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class FileSystemExportJobTests
    {
        [Fact]
        public void TheExportJobWritesTheArchiveFoldersMessageIntoTheDirectory()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string directory = Path.Combine(Path.GetTempPath(), "rr-fsexport-" + tag);
            Directory.CreateDirectory(directory);
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                {
                    ArchiveMessage(server, "admin/Export " + tag, "export job check", tag);

                    using (var connection = server.ConnectAsAdministrator())
                    {
                        string userName = connection.UserName;
                        var profile = new client::FileSystemExportProfile(new client::RpcProfileAdapter(connection))
                        {
                            Owner = userName, Name = "file system export", TargetDirectory = directory, Scope = "folder:admin/Export " + tag
                        };
                        Assert.False(profile.RunOnServerSide);
                        using (var worker = profile.CreateWorker())
                        {
                            var result = worker.StartAndWait();
                            Assert.True(result.Type == ManagedWorkerResultType.Succeeded, result.Type + ": " + result.Message + " " + result.ExceptionDetail);
                        }
                        // the run's result is reported to the server (WorkerHelper.WorkerCompleted), as the job reports page lists it
                        var range = new DateRange(DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1));
                        var reported = Assert.Single(connection.Intf.WorkerResultList(range, null, userName));
                        Assert.Equal('E', reported.Type);
                        Assert.Equal(ManagedWorkerResultType.Succeeded, reported.Result);
                    }
                }
                string[] files = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
                Assert.Single(files);
                Assert.Contains("Subject: export job check " + tag, File.ReadAllText(files[0]));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// A synchronising export that flattens the folders (copy-always and retain-folder-structure off) compares a
        /// subfolder's message with the file in the target directory, so a second run leaves the up-to-date file alone.
        /// </summary>
        [Fact]
        public void AFlattenedSyncExportLeavesTheUpToDateFileOfASubfolder()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string directory = Path.Combine(Path.GetTempPath(), "rr-fssync-" + tag);
            Directory.CreateDirectory(directory);
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                {
                    ArchiveMessage(server, "admin/Sync " + tag + "/Sub", "sync check", tag);
                    using (var connection = server.ConnectAsAdministrator())
                    {
                        var profile = new client::FileSystemExportProfile(new client::RpcProfileAdapter(connection))
                        {
                            Owner = connection.UserName, Name = "sync export", TargetDirectory = directory, Scope = "folder:admin/Sync " + tag,
                            CopyAlways = false, RetainFolderStructure = false
                        };
                        for (int run = 0; run < 2; run++)
                        {
                            using (var worker = profile.CreateWorker())
                            {
                                var result = worker.StartAndWait();
                                Assert.True(result.Type == ManagedWorkerResultType.Succeeded, result.Type + ": " + result.Message + " " + result.ExceptionDetail);
                            }
                            string file = Assert.Single(Directory.GetFiles(directory, "*", SearchOption.AllDirectories));
                            if (run == 0)
                            {
                                // a mark of the same length and time: only a new copy would take it away
                                DateTime time = File.GetLastWriteTimeUtc(file);
                                File.WriteAllText(file, File.ReadAllText(file).Replace("Exported.", "Unchanged"));
                                File.SetLastWriteTimeUtc(file, time);
                            }
                        }
                        Assert.Contains("Unchanged", File.ReadAllText(Directory.GetFiles(directory)[0]));
                    }
                }
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    
        /// <summary>
        /// The export bundle (ExportProfile2: CloudZipFileSourceWorker over CloudExportMailbox) writes the signing
        /// certificate of its signed-envelope credential and a zip of the folder's message, each signed (PSS) with it.
        /// </summary>
        [Fact]
        public void TheExportBundleJobWritesTheCertificateAndASignedZip()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 12);
            string directory = Path.Combine(Path.GetTempPath(), "rr-bundle-" + tag);
            Directory.CreateDirectory(directory);
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                {
                    ArchiveMessage(server, "admin/Bundle " + tag, "bundle job check", tag);
                    using (var connection = server.ConnectAsAdministrator())
                    {
                        var credential = new Credential { Description = "signing", Type = CredentialType.SignedEnvelope };
                        credential.Setting = new SignedEnvelopeSettings { Certificate = CertificateFactory.CreateNewSelfSignedCertificate("RalviRio export", 1) };
                        long? credentialId = connection.Intf.CredentialAdd(credential).CredentialId;
                        var profile = new client::ExportProfile2(new client::RpcProfileAdapter(connection))
                        {
                            Owner = connection.UserName, Name = "bundle", TargetFolder = directory, CredentialId = credentialId, Scope = "folder:admin/Bundle " + tag
                        };
                        using (var worker = profile.CreateWorker())
                        {
                            var result = worker.StartAndWait();
                            string messages = result.SecondaryMessageList == null ? "" : string.Join(" | ", result.SecondaryMessageList.Select(m => m.Text));
                            Assert.True(result.Type == ManagedWorkerResultType.Succeeded, result.Type + ": " + result.Message + " " + result.ExceptionDetail + " " + messages);
                        }
                    }
                }
                Assert.Single(Directory.GetFiles(directory, "*.cer"));
                Assert.Single(Directory.GetFiles(directory, "*.mszip"));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>Archives one message (subject and Message-ID made from the tag) into the folder of the server behind its licence check.</summary>
        private static void ArchiveMessage(RpcServerBehindLicenceCheck server, string folder, string subject, string tag)
        {
            var job = new ArchiveJob { Folder = folder, DateUtc = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc) };
            string message = "From: Alice <alice@example.org>\r\nTo: admin@example.org\r\nSubject: " + subject + " " + tag + "\r\n" +
                "Message-ID: <" + tag + "@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nExported.\r\n";
            server.Store.MessageArchive(null, new MemoryStream(Encoding.ASCII.GetBytes(message)), new[] { job }, null);
        }
    }
}
