extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client's own import jobs (file-based profiles run in the client): the profile's worker (MailboxImportWorker)
    /// reads the messages through the profile's mailbox and hands each to the server through the signed-in
    /// ServerConnection; the server behind its licence check refuses to archive them (the check stays in force).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class FileSystemImportJobTests
    {
        private static string Message(string subject)
        {
            return "From: Alice <alice@example.org>\r\nTo: admin@example.org\r\nSubject: " + subject + "\r\n" +
                "Message-ID: <" + Guid.NewGuid().ToString("N") + "@example.org>\r\nDate: Tue, 01 Dec 2026 10:00:00 +0000\r\n\r\nChecked.\r\n";
        }

        /// <summary>
        /// Runs the profile made for the signed-in administrator; each message read must be refused by the licence check.
        /// </summary>
        private static void RunAndExpectRefused(Func<client::IServerContext, string, client::ImportProfile2> makeProfile, int messages)
        {
            using (var server = new RpcServerBehindLicenceCheck())
            {
                using (var connection = server.ConnectAsAdministrator())
                {
                    string userName = connection.UserName;
                client::ClientContext.Current = connection; // the profile editor's pages ask the signed-in client
                    client::ImportProfile2 profile = makeProfile(new client::RpcProfileAdapter(connection), userName);
                    Assert.False(profile.RunOnServerSide);
                    using (var worker = (client::ReportingWorker)profile.CreateWorker())
                    {
                        var result = worker.StartAndWait();
                        Dictionary<CopyResult, int> statistics = worker.GetResults().CreateStatistics();
                        Assert.True(result.Type == ManagedWorkerResultType.CompletedWithErrors, result.Type + ": " + result.Message + " " + result.ExceptionDetail);
                        Assert.Equal(messages, statistics.TryGetValue(CopyResult.Error, out int errors) ? errors : 0);
                        Assert.False(statistics.ContainsKey(CopyResult.Archived));
                        ItemErrorEntry[] items = worker.GetResults().GetFoldersWithErrors().SelectMany(f => f.GetItemsWithErrors()).ToArray();
                        Assert.Equal(messages, items.Length);
                        Assert.All(items, item => Assert.Contains("licen", item.ErrorMessage + " " + item.ErrorDetails, StringComparison.OrdinalIgnoreCase));
                    }
                }
            }
        }

        /// <summary>
        /// A folder's .eml file, read once (the mailbox's folder tree lists the directory once).
        /// </summary>
        [Fact]
        public void TheFileSystemJobReadsTheFolderAndTheServerRefusesWithoutALicence()
        {
            string directory = Path.Combine(Path.GetTempPath(), "rr-fsjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "one.eml"), Message("file system job check"));
            try
            {
                RunAndExpectRefused((host, owner) => new client::FileSystemImportProfile(host) { Owner = owner, Path = directory, Name = "file system job" }, 1);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// A folder profile edited in its Properties (ProfileEditorDialog): Next from its folder page, the cut-off date
        /// ticked on the next page, Finish: the folder, Recurse and the file extensions are kept, and the profile runs.
        /// </summary>
        [Fact]
        public void AFolderProfileEditedOnAnotherPageKeepsItsFolderAndRuns()
        {
            string directory = Path.Combine(Path.GetTempPath(), "rr-fsedit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "one.eml"), Message("edited profile check"));
            try
            {
                RunAndExpectRefused((host, owner) =>
                {
                    var template = new client::FileSystemImportProfile(host) { Owner = owner, Path = directory, Recurse = true, CustomFileExtensions = "eml", Name = "edited" };
                    var info = template.ToProfileInfo();
                    string name = info.Name;
                    template.ProfileID = client::ClientContext.Current.Intf.ProfileAdd(owner, info.Type, info.Connector, ref name, info.Properties, info.ServerSideExecution);
                    var edited = (client::FileSystemImportProfile)null;
                    XvfbDisplay.Run(() =>
                    {
                        var timer = new Timer { Interval = 250 };
                        timer.Tick += (s, e) =>
                        {
                            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Name == "ProfileEditorDialog");
                            var cutOff = (CheckBox)dialog?.Controls.Find("chkCutOffDate", true).Single();
                            if (cutOff == null || (cutOff.Visible && cutOff.Checked))
                                return;
                            if (cutOff.Visible) // the user's click on the box
                                typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(cutOff, new object[] { EventArgs.Empty });
                            var next = (Button)dialog.Controls.Find("btnNext", true).Single();
                            dialog.BeginInvoke((Action)next.PerformClick);
                        };
                        timer.Start();
                        edited = (client::FileSystemImportProfile)client::RalviRio.Client.Profiles.ProfileEditorDialog.ShowDialog(null, null, template);
                        timer.Dispose();
                    });
                    Assert.Equal(new object[] { directory, true, "eml" }, new object[] { edited.Path, edited.Recurse, edited.CustomFileExtensions });
                    Assert.NotNull(edited.CutOffDate);
                    return edited;
                }, 1);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        /// <summary>
        /// A new folder profile: Next from its folder page shows the next page under that page's own title (the
        /// wizard's look-ahead at the pages around it, PageShowing with testOnly, changes none of them).
        /// </summary>
        [Fact]
        public void TheNextPageOfANewFolderProfileShowsItsOwnTitle()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            using (var connection = server.ConnectAsAdministrator())
            {
                client::ClientContext.Current = connection;
                var template = new client::FileSystemImportProfile(new client::RpcProfileAdapter(connection)) { Owner = connection.UserName, Path = Path.GetTempPath() };
                string title = null;
                XvfbDisplay.Run(() =>
                {
                    var timer = new Timer { Interval = 250 };
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Name == "ProfileEditorDialog");
                        var cutOff = (CheckBox)dialog?.Controls.Find("chkCutOffDate", true).Single();
                        if (cutOff == null)
                            return;
                        if (!cutOff.Visible) // the folder page
                        {
                            ((Button)dialog.Controls.Find("btnNext", true).Single()).PerformClick();
                            return;
                        }
                        timer.Stop();
                        title = dialog.Controls.Find("lblPageTitle", true).Single().Text;
                        dialog.Close();
                    };
                    timer.Start();
                    client::RalviRio.Client.Profiles.ProfileEditorDialog.ShowDialog(null, null, template);
                    timer.Dispose();
                });
                Assert.Equal(client::RalviRio.Client.StringResources.ProfileEditorDialogSettingsAdvanced, title);
            }
        }

        /// <summary>
        /// An mbox file (MboxImportProfile over MozillaMailbox) is split at its "From " lines into its two messages.
        /// </summary>
        [Fact]
        public void TheMboxJobReadsEachMessageOfTheFile()
        {
            string file = Path.Combine(Path.GetTempPath(), "rr-mboxjob-" + Guid.NewGuid().ToString("N") + ".mbox");
            File.WriteAllText(file,
                "From alice@example.org Tue Dec  1 10:00:00 2026\n" + Message("mbox job check 1").Replace("\r\n", "\n") + "\n" +
                "From alice@example.org Tue Dec  1 10:05:00 2026\n" + Message("mbox job check 2").Replace("\r\n", "\n") + "\n");
            try
            {
                RunAndExpectRefused((host, owner) => new client::MboxImportProfile(host) { Owner = owner, Path = file, Name = "mbox job" }, 2);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An Outlook .msg file (OutlookMsgImportSource: FileSystemMailbox over *.msg, converted to MIME) made from a
        /// message by the client's own converter.
        /// </summary>
        [Fact]
        public void TheMsgJobReadsTheOutlookFile()
        {
            string directory = Path.Combine(Path.GetTempPath(), "rr-msgjob-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string eml = Path.Combine(directory, "one.eml.txt");
            File.WriteAllText(eml, Message("msg job check"));
            client::OutlookMsgConverter.ToOutlookMsg(eml, Path.Combine(directory, "one.msg"), 0);
            File.Delete(eml);
            try
            {
                RunAndExpectRefused((host, owner) => new client::OutlookMsgImportSource(host) { Owner = owner, Path = directory, Name = "msg job" }, 1);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }
    
        /// <summary>
        /// A Thunderbird profile (ThunderbirdImportProfile over MozillaMailbox): its account directory is read from
        /// prefs.js, and the Inbox mbox file's messages are read.
        /// </summary>
        [Fact]
        public void TheThunderbirdJobReadsTheProfilesLocalFolders()
        {
            string profileDirectory = Path.Combine(Path.GetTempPath(), "rr-tbjob-" + Guid.NewGuid().ToString("N"));
            string localFolders = Path.Combine(profileDirectory, "Mail", "Local Folders");
            Directory.CreateDirectory(localFolders);
            File.WriteAllText(Path.Combine(profileDirectory, "prefs.js"),
                "user_pref(\"mail.server.server1.directory\", \"" + localFolders.Replace("\\", "\\\\") + "\");\n" +
                "user_pref(\"mail.server.server1.hostname\", \"Local Folders\");\n" +
                "user_pref(\"mail.server.server1.name\", \"Local Folders\");\n" +
                "user_pref(\"mail.server.server1.type\", \"none\");\n");
            File.WriteAllText(Path.Combine(localFolders, "Inbox"),
                "From - Tue Dec  1 10:00:00 2026\n" + Message("thunderbird job check 1").Replace("\r\n", "\n") + "\n" +
                "From - Tue Dec  1 10:05:00 2026\n" + Message("thunderbird job check 2").Replace("\r\n", "\n") + "\n");
            try
            {
                RunAndExpectRefused((host, owner) => new client::ThunderbirdImportProfile(host) { Owner = owner, ThunderbirdProfile = profileDirectory, Name = "thunderbird job" }, 2);
            }
            finally
            {
                Directory.Delete(profileDirectory, true);
            }
        }
    }
}
