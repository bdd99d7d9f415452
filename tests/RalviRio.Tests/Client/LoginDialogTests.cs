/*
 * Opens the login dialog at its user-name step and closes it again, reading its texts from a timer
 * that polls the open forms while ShowDialog is in its modal loop. The captured values are checked
 * once the display run is over. The title is compared with the one built from the product name,
 * and the button and help texts with the common UI resource set. The two fields must be in the
 * user-name step's state: the user name shown and the password hidden.
 */
using System;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Core;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The login dialog as ClientApplication.Run shows it (LoginDialog.ShowDialog, first step: the user name), under Xvfb.
    /// </summary>
    [Collection("WinForms")]
    public class LoginDialogTests
    {
        [Fact]
        public void ShowsTheUsernameStepWithItsTexts()
        {
            string title = null, next = null, help = null;
            // Each flag starts opposite to the value asserted at the end, so the test fails if the
            // timer never found the dialog.
            bool usernameVisible = false, passwordVisible = true;
            bool shown = false;

            XvfbDisplay.Run(() =>
            {
                // Environment and branding are set on the display thread before ShowDialog creates
                // the dialog, so the dialog is built with them.
                ProductInfo.Environment = MSEnv.Environment_.BriteTec;
                ProductInfo.MaybeLoadClientBranding();

                var timer = new Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    var dialog = Application.OpenForms.OfType<LoginDialog>().FirstOrDefault();
                    // ShowDialog blocks this thread in its modal loop and the Tick runs inside
                    // that loop; until the form exists and is visible, the tick just returns and
                    // waits for the next one.
                    if (dialog == null || !dialog.Visible)
                        return;
                    timer.Stop();
                    title = dialog.Text;
                    next = dialog.Controls.Find("btnNext", true).Single().Text;
                    help = dialog.Controls.Find("lblHelp", true).Single().Text;
                    usernameVisible = dialog.Controls.Find("edtUsername", true).Single().Visible;
                    passwordVisible = dialog.Controls.Find("edtPassword", true).Single().Visible;
                    // Closing the dialog ends the modal loop, so ShowDialog returns; its result is
                    // asserted below as false, closed without signing in.
                    dialog.Close();
                };
                timer.Start();

                string userName = null, password = null, token = null;
                bool? remember = null;
                ServerConnection client = null;
                shown = LoginDialog.ShowDialog(null, "localhost", ref userName, ref password, ref token, ref remember,
                    LoginDialog.Options.CanChangeLanguage, ref client, LoginDialog.Step.Username, null);
                timer.Dispose();
            });

            var ui = new ResourceManager("RalviRio.Common.UI", typeof(LoginDialog).Assembly);
            Assert.False(shown); // closed without signing in
            Assert.Equal(global::RalviRio.Common.SR.LoginDialogTitle(ProductInfo.GetFullAppName(false)), title);
            Assert.Equal(ui.GetString("LoginDialog_Next"), next);
            Assert.Equal(ui.GetString("LoginDialog_Help"), help);
            Assert.False(string.IsNullOrEmpty(next));
            Assert.True(usernameVisible);
            Assert.False(passwordVisible);
        }
    }
}
