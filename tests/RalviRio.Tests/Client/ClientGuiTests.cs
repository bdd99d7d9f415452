using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Client;
using RalviRio.Common.Dialogs;
using RalviRio.Core;
using RalviRio.Tests.Config;
using Xunit;

namespace RalviRio.Tests.Client
{
    /// <summary>
    /// The client's start as "gui" runs it (ClientApplication.Run), under Xvfb, against the server behind its licence
    /// check: the login dialog asks for the user name, then the password; a wrong password shows the dialog's error, the
    /// right one opens the main window with its tree.
    /// </summary>
    [Collection("EmbeddedFirebird")]
    public class ClientGuiTests
    {
        [Fact]
        public void LoginDialogThenMainWindowWithItsTree()
        {
            using (var server = new RpcServerBehindLicenceCheck())
            {
                string error = null, licenceDialog = null;
                var treeTexts = new List<string>();
                string step = "username";

                XvfbDisplay.Run(() =>
                {
                    ProductInfo.Environment = MSEnv.Environment_.BriteTec;
                    ProductInfo.MaybeLoadClientBranding();
                    var timer = new Timer { Interval = 250 };
                    timer.Tick += (s, e) =>
                    {
                        Form[] forms = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToArray();
                        var login = forms.OfType<LoginDialog>().FirstOrDefault();
                        var main = forms.OfType<MainForm>().FirstOrDefault();
                        Form message = forms.FirstOrDefault(f => !(f is LoginDialog) && !(f is MainForm) && f.GetType().Name != "ProgressDialog");
                        if (message != null && step == "wrong password")
                        {
                            error = message.Text;
                            message.Close();
                            step = "right password";
                        }
                        else if (message != null && step == "main window")
                        {
                            // the main window asks for a licence first: the server has none (the check stays in force)
                            licenceDialog = message.Text;
                            message.BeginInvoke((Action)message.Close);
                        }
                        else if (main != null)
                        {
                            var tree = (TreeView)main.Controls.Find("masterTreeView", true).Single();
                            if (tree.Nodes.Count == 0)
                                return;
                            treeTexts.AddRange(tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                            timer.Stop();
                            main.BeginInvoke((Action)main.Close);
                        }
                        else if (login != null)
                        {
                            var username = login.Controls.Find("edtUsername", true).Single();
                            var password = login.Controls.Find("edtPassword", true).Single();
                            if (step == "username" && username.Visible)
                            {
                                username.Text = "admin";
                                Click(login, "btnNext");
                                step = "password";
                            }
                            else if (step == "password" && password.Visible)
                            {
                                password.Text = "wrong";
                                step = "wrong password";
                                Click(login, "btnSignIn");
                            }
                            else if (step == "right password" && password.Visible)
                            {
                                password.Text = "admin";
                                step = "new password";
                                Click(login, "btnSignIn");
                            }
                            else if (step == "new password" && login.Controls.Find("edtNewPassword", true).Single().Visible)
                            {
                                // the default administrator's password must be changed at the first sign-in
                                login.Controls.Find("edtNewPassword", true).Single().Text = "Gui-Test-Passw0rd!";
                                login.Controls.Find("edtRepeatPassword", true).Single().Text = "Gui-Test-Passw0rd!";
                                step = "main window";
                                Click(login, "btnOkNewPassword");
                            }
                        }
                    };
                    timer.Start();
                    // -t: the server certificate's thumbprint that ClientApplication hands to the certificate check
                    ClientApplication.Run(new[] { "--s=" + server.HostAndPort, "--t=" + server.Certificate.Thumbprint });
                    timer.Dispose();
                });

                Assert.NotNull(error); // the error message box of the wrong password
                Assert.NotNull(licenceDialog);
                Assert.NotEmpty(treeTexts);
            }
        }

        // Clicked after the timer's tick returned: the click's modal dialogs (progress, error) then run in the main
        // loop, where the timer goes on ticking.
        static void Click(Form form, string buttonName)
        {
            var button = (Button)form.Controls.Find(buttonName, true).Single();
            form.BeginInvoke((Action)(() => button.PerformClick()));
        }

        static IEnumerable<Control> AllControls(Control control)
        {
            return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(AllControls));
        }
    }
}
