/*
 * Each test starts a server behind its licence check, connects as administrator and makes that
 * connection the client's ClientContext.Current, which is static and shared by all tests that set
 * it. The dialog under test then runs modally inside XvfbDisplay.Run, while a WinForms Timer polls
 * Application.OpenForms every 250 ms, finds controls by name, sets or clicks them and closes forms
 * through BeginInvoke so that the modal call returns. Only after that call has returned are the
 * server's state and the captured values checked.
 */
extern alias client;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The administrator's tools of the client, under Xvfb, against the server behind its licence check: the audit log
    /// export (AuditLogExportLogic, as the export dialog runs it), the user's properties (UserInfoDialog), a PostgreSQL
    /// file group's properties (CreateAttachFileGroupDialog) and the management shell (PageManagementShell).
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class AdminToolsJobTests
    {
        [Fact]
        public void TheAuditLogExportWritesAndDeletesTheChosenDaysOnly()
        {
            var dayBefore = new DateTime(2026, 12, 17);
            var chosen = new DateTime(2026, 12, 18);
            string dir = Path.Combine(Path.GetTempPath(), "auditexport-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (var server = new RpcServerBehindLicenceCheck())
                using (var connection = server.ConnectAsAdministrator())
                {
                    // One event on each day, both at 12:00, so the later read-back can tell which
                    // of the two days was removed.
                    server.Store.AuditLogWriteEvent(dayBefore.AddHours(12), AuditEventType.UserUpdate, "admin", true, new string[0], new string[0]);
                    server.Store.AuditLogWriteEvent(chosen.AddHours(12), AuditEventType.UserUpdate, "admin", true, new string[0], new string[0]);
                    client::ClientContext.Current = connection;

                    XvfbDisplay.Run(() =>
                    {
                        var timer = new Timer { Interval = 250 };
                        timer.Tick += (s, e) =>
                        {
                            // Matched by type name, with no reference to the dialog's class; the
                            // dialog is closed only once its close button is enabled, which is
                            // taken as the sign that the export has finished.
                            Form progress = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "TerminalProgressDialog");
                            Control close = progress?.Controls.Find("btnClose", true).Single();
                            // BeginInvoke defers the close until the Tick handler has returned,
                            // rather than closing the form from inside the timer's own callback.
                            if (close != null && close.Enabled)
                                progress.BeginInvoke((Action)progress.Close);
                        };
                        timer.Start();
                        // the dialog's From and To days: the export runs up to the day after To
                        client::RalviRio.Client.AdminTools.AuditLogExportLogic.Run(null, chosen, chosen.AddDays(1), dir, true, "exported");
                        timer.Dispose();
                    });

                    // Exactly one file, named after the chosen day (18 December 2026 gives
                    // LogExport-20261218.csv); the day before gets no file.
                    Assert.Equal(new[] { "LogExport-20261218.csv" }, Directory.GetFiles(dir).Select(Path.GetFileName));
                    var left = new List<DateTime>();
                    // Reads back the range from the day before up to the day after the chosen one,
                    // collecting each remaining event's timestamp.
                    server.Store.AuditLogReadEvents(dayBefore, chosen.AddDays(1), null, "admin", null, e => { left.Add(e.Timestamp); return true; });
                    Assert.Contains(dayBefore.AddHours(12), left); // the day before the chosen one stays at the server
                    Assert.DoesNotContain(chosen.AddHours(12), left);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no export folder is left in the temp
                // directory.
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AnInvalidEmailMappingLeavesTheUserAsItWas()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            using (var connection = server.ConnectAsAdministrator())
            {
                client::ClientContext.Current = connection;
                // Snapshot taken before the dialog opens, compared with the state read after it
                // has closed.
                var before = connection.Intf.UserGetInfo("admin", false, false);
                string error = null;

                XvfbDisplay.Run(() =>
                {
                    // A small state machine driven by the timer: edit fills in the fields and
                    // clicks OK, error reads and closes the message that follows, cancel closes
                    // the dialog; each tick takes at most one step.
                    string step = "edit";
                    var timer = new Timer { Interval = 250 };
                    timer.Tick += (s, e) =>
                    {
                        Form[] forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
                        Form dialog = forms.FirstOrDefault(f => f is client::RalviRio.Client.AdminTools.UserInfoDialog);
                        // Any other visible form, such as the message box raised by the invalid
                        // address.
                        Form message = forms.FirstOrDefault(f => f != dialog && !(f is client::RalviRio.Client.AdminTools.UserInfoDialog));
                        // Until the dialog is visible, ticks do nothing.
                        if (dialog == null)
                            return;
                        if (step == "edit")
                        {
                            dialog.Controls.Find("edtFullName", true).Single().Text = "Changed Name";
                            ((CheckBox)dialog.Controls.Find("chkMultiFactorAuthentication", true).Single()).Checked = true;
                            dialog.Controls.Find("edtEmailAddresses", true).Single().Text = "not an address";
                            // Advanced before the click, so the next tick already looks for the
                            // message that the click can open.
                            step = "error";
                            var ok = (Button)dialog.Controls.Find("btnOK", true).Single();
                            // Queued rather than clicked directly, because a modal message box
                            // opened by the click would otherwise block inside the Tick handler.
                            dialog.BeginInvoke((Action)(() => ok.PerformClick()));
                        }
                        else if (step == "error" && message != null)
                        {
                            // The caption and the text of every child control are joined; only the
                            // presence of some message is asserted.
                            error = message.Text + " " + string.Join(" ", message.Controls.Cast<Control>().Select(c => c.Text));
                            message.BeginInvoke((Action)message.Close);
                            step = "cancel";
                        }
                        else if (step == "cancel" && message == null)
                        {
                            // Stopped before cancelling, so no further tick runs against a dialog
                            // that is closing.
                            timer.Stop();
                            var cancel = (Button)dialog.Controls.Find("btnCancel", true).Single();
                            dialog.BeginInvoke((Action)(() => cancel.PerformClick()));
                        }
                    };
                    timer.Start();
                    // ShowDialog gives false because the dialog was left with Cancel.
                    Assert.False(client::RalviRio.Client.AdminTools.UserInfoDialog.ShowDialog(null, "admin"));
                    timer.Dispose();
                });

                Assert.NotNull(error); // the invalid address's message
                var after = connection.Intf.UserGetInfo("admin", false, false);
                Assert.Equal(before.FullName, after.FullName);
                // Full name and multi-factor authentication were both changed in the dialog, yet
                // neither reached the server, because the OK that was rejected committed nothing.
                Assert.Equal(ActivationState.Disabled, after.MFAStatus);
            }
        }

        [Fact]
        public void TheServerNameTypedOnThePostgreSQLPageLetsTheDialogFinish()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            using (var connection = server.ConnectAsAdministrator())
            {
                client::ClientContext.Current = connection;
                // Initialised to the opposite of the expected values, so if the tick never finds
                // the dialog, both assertions fail.
                bool before = true, after = false;

                XvfbDisplay.Run(() =>
                {
                    var timer = new Timer { Interval = 250 };
                    timer.Tick += (s, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f is client::RalviRio.Client.CreateAttachFilegroup.CreateAttachFileGroupDialog);
                        if (dialog == null)
                            return;
                        // Stopped at once, so the checks run exactly one time.
                        timer.Stop();
                        Control finish = dialog.Controls.Find("btnNext", true).Single();
                        before = finish.Enabled;
                        // Enabled is read straight after Text is set, so the test depends on the
                        // dialog updating btnNext synchronously from the text change.
                        dialog.Controls.Find("edtServername", true).Single().Text = "localhost";
                        after = finish.Enabled;
                        dialog.BeginInvoke((Action)dialog.Close);
                    };
                    timer.Start();
                    // The properties give no server name, which is why the button starts out
                    // disabled.
                    var properties = new FileGroupProperties { Type = "PostgreSQL", UserName = "rrtest", Password = "rrtest", DatabaseName = "rrdb", IndexPath = "/tmp/pg/Index" };
                    string name = "pg";
                    bool current = false;
                    // The name, properties and current flag are passed by reference; what the
                    // dialog writes back is not checked.
                    client::RalviRio.Client.CreateAttachFilegroup.CreateAttachFileGroupDialog.ShowDialog(null, client::RalviRio.Client.AdminTools.CreateAttachFileGroupDialogShowKind.Edit, ref name, ref properties, ref current);
                    timer.Dispose();
                });

                Assert.False(before); // no server name yet
                Assert.True(after);
            }
        }

        [Fact]
        public void ACommandEnteredInTheShellWhileOneRunsLeavesTheRunAsItWas()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            using (var connection = server.ConnectAsAdministrator())
            {
                client::ClientContext.Current = connection;
                bool busy = false;

                XvfbDisplay.Run(() =>
                {
                    var shell = new client::RalviRio.Client.AdminTools.PageManagementShell();
                    var form = new Form();
                    form.Controls.Add(shell);
                    // Hosting the page in a shown form gives it a window handle, which
                    // shell.Invoke needs.
                    form.Show();
                    Control console = shell.Controls.Find("console", true).Single();
                    // Found by the private handler's name through reflection, so renaming
                    // console_CommandEntered breaks this test.
                    var entered = shell.GetType().GetMethod("console_CommandEntered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    shell.RunWithTerminal(terminalID =>
                    {
                        // the user types a second command and Enter while this one runs
                        shell.Invoke((Action)(() => entered.Invoke(shell, new object[] { console, new client::CommandEventArgs("GetStores") })));
                        // Still true after the second command, which means the entered command
                        // neither ended nor replaced the run in progress.
                        busy = shell.IsBusy;
                        return null;
                    });
                    form.Close();
                });

                Assert.True(busy);
            }
        }
    }
}
