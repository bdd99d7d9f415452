/*
 * Hosts the PageSecurity control in a form, pointed at a temporary data directory with a key file.
 * A button is clicked, and a timer hands each modal dialog that opens to a callback. One test
 * changes the recovery passphrase and checks the key file afterwards. The other resets to an empty
 * product key and expects the page's error, with the old passphrase still valid. The UI runs
 * through XvfbDisplay.Run on an STA thread.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common.Security;
using RalviRio.Server.Config;
using Xunit;

namespace RalviRio.Tests.Config
{
    /// <summary>
    /// ZaldeLioConfig's security page on a server data directory with a key file, its dialogs answered as a user would.
    /// </summary>
    [Collection("WinForms")]
    public class PageSecurityTests
    {
        /// <summary>The configuration window's part the page talks to; the product key stands for the licence's.</summary>
        sealed class Host : IConfigPageHost
        {
            /// <summary>
            /// The host only supplies the given product key; its other members do nothing, and the
            /// service status is null.
            /// </summary>
            public Host(string productKey) { ProductKey = productKey; }
            public void ConfigModified() { }
            public string ProductKey { get; }
            public void RefreshProductKey() { }
            public event EventHandler ServiceIsRunning { add { } remove { } }
            public event EventHandler ServiceIsStopped { add { } remove { } }
            public ServiceControllerStatus? GetServiceStatus() => null;
            public ConfigStatus ConfigStatus { get; set; }
            public void SaveChanges() { }
        }

        static string NewDataDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The data directory is set on the shared ServerConfiguration instance so the page
            // works in this temporary directory; the returned database path is what the key file
            // is created and read by.
            ServerConfiguration.Instance.DataDirectory = dir;
            return Path.Combine(dir, "RalviRioMaster.fdb");
        }

        /// <summary>Shows the page in a window and clicks a button; <paramref name="answer"/> answers each dialog that opens.</summary>
        static void Click(string button, string productKey, Action<Form> answer)
        {
            using (var form = new Form())
            {
                var page = new PageSecurity();
                page.Dock = DockStyle.Fill;
                // The form takes the page's size before the page is added, so the window fits the
                // page's layout.
                form.ClientSize = page.Size;
                form.Controls.Add(page);
                page.Host = new Host(productKey);
                page.Initialize();
                form.Show();
                // PerformClick blocks while a modal dialog runs its own message loop. This Windows
                // Forms timer ticks on that loop, so it can find and answer the dialog on the same
                // thread.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    // One visible modal form other than the page's own is answered per tick; a
                    // dialog opened after it is found by a later tick.
                    foreach (Form open in Application.OpenForms)
                        if (open != form && open.Visible && open.Modal)
                        {
                            answer(open);
                            break;
                        }
                };
                timer.Start();
                try
                {
                    ((Button)page.Controls.Find(button, true)[0]).PerformClick();
                }
                finally
                {
                    // Stopping in finally keeps the timer from answering anything after the click
                    // returns or throws, before the form is disposed.
                    timer.Stop();
                }
            }
        }

        static void Close(Form dialog, DialogResult result, string passphrase = null)
        {
            if (passphrase != null)
                dialog.Controls.Find("edtPassphrase", true)[0].Text = passphrase;
            // Setting DialogResult on a modal form closes it and makes ShowDialog return that
            // result.
            dialog.DialogResult = result;
        }

        [Fact]
        public void ChangingTheRecoveryPassphraseStoresTheNewOneInTheKeyFile()
        {
            string database = NewDataDirectory();
            KeyManager.CreateNewArchiveKeyFile(database, PassphraseKind.ProductKey, Encoding.UTF8.GetBytes("PK-2024-TEST"));
            string shown = null;

            // Every dialog is accepted; from the PrintPassphraseDialog, the passphrase it displays
            // is read before it closes.
            XvfbDisplay.Run(() => Click("btnChangePassphrase", "PK-2024-TEST", dialog =>
            {
                if (dialog is PrintPassphraseDialog)
                    shown = dialog.Controls.Find("edtPassphrase", true)[0].Text;
                Close(dialog, DialogResult.OK);
            }));

            var keyManager = KeyManager.FromKeyFile(database);
            Assert.False(string.IsNullOrEmpty(shown));
            Assert.True(keyManager.IsCorrectPassphrase(shown));
            // The product key the file was made with no longer opens it, and the file no longer
            // counts as using the product key.
            Assert.False(keyManager.IsCorrectPassphrase("PK-2024-TEST"));
            Assert.False(keyManager.UsesProductKeyAsPassphrase());
        }

        [Fact]
        public void ResettingThePassphraseToAnEmptyProductKeyGetsThePagesErrorAndKeepsTheKeyFile()
        {
            string database = NewDataDirectory();
            string passphrase = KeyManager.GeneratePassphrase();
            KeyManager.CreateNewArchiveKeyFile(database, PassphraseKind.Untyped, Encoding.UTF8.GetBytes(passphrase));

            // The reset dialog gets the current passphrase and is accepted. The page's error for
            // the empty product key comes back from Run's STA thread, rethrown with its original
            // stack.
            var error = Assert.ThrowsAny<Exception>(() => XvfbDisplay.Run(() => Click("btnResetPassphrase", "", dialog => Close(dialog, DialogResult.OK, passphrase))));

            Assert.Equal("Product key is null or empty", error.Message);
            // The failed reset left the key file alone: the generated passphrase still opens it.
            Assert.True(KeyManager.FromKeyFile(database).IsCorrectPassphrase(passphrase));
        }
    }
}
