/*
 * Obtains Gmail access for one address through browser consent. The dialog starts a local
 * ConsentAuthorizationServer in its constructor and opens the consent page in the browser when it
 * loads. It closes with OK when the server reports a non-empty authorization code, or with Abort
 * on an error. AuthorizeGoogleMailAccess shows the dialog and then exchanges the code, together
 * with the server's redirect URI, for a refresh token; it returns null on cancel, error or a
 * failed exchange.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;
using System.Web;

namespace RalviRio.Client.Profiles
{
        public class GoogleMailConsentDialog : MSForm
        {
    /// <summary>
    /// Null in the UI self-test context, where the constructor returns before creating it; both
    /// Load and Dispose cope with that.
    /// </summary>
    private ConsentAuthorizationServer consentServer;
    private string m_authorizationCode;
    private string m_emailAddress;
    private IContainer components;
    private ResourceLocalizer localizer;
    private Label lblMessage2;
    private PictureBox activityIndicator;
    private Label lblMessage;
    private Button btnCancel;

    public string AuthorizationCode
    {
      get
      {
        return this.m_authorizationCode;
      }
      private set
      {
        this.m_authorizationCode = value;
      }
    }

    public string EmailAddress
    {
      get
      {
        return this.m_emailAddress;
      }
      private set
      {
        this.m_emailAddress = value;
      }
    }

    public GoogleMailConsentDialog()
    {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);
            // In the self-test context the dialog is only built and localized: no server is
            // started and no handlers are attached.
            if (UiSelfTest.__UISelfTestContext)
            {
              return;
            }
            this.Text = ProductInfo.GetFullAppName(false);
      this.lblMessage2.Text = StringResources.GoogleMailAuthorizationMessage(ProductInfo.GetFullAppName(false));
      this.consentServer = new ConsentAuthorizationServer();
      this.consentServer.ProcessAuthorizationCode += new EventHandler<EventPayload<string>>(this.ProcessAuthorizationCode);
      this.consentServer.ProcessError += new EventHandler<EventPayload<string>>(this.ProcessError);
      // Started here, before Load, so its RedirectUri is available when Load builds the consent
      // URL.
      this.consentServer.Run();
    }

    public static string AuthorizeGoogleMailAccess(IWin32Window owner, string emailAddress)
    {
      string authorizationCode;
      string redirectUri;
      // A false result, from Cancel or a server error, leads to null with no message; the failure
      // message appears only when the code exchange itself fails.
      if (GoogleMailConsentDialog.ShowDialog(owner, emailAddress, out authorizationCode, out redirectUri))
      {
        GoogleOAuthClient authorizationProvider = new GoogleOAuthClient(GoogleAppCredentials.ClientID, null);
        if (authorizationProvider.AuthorizeInstalledApplication(GoogleAppCredentials.ClientSecret, authorizationCode, redirectUri))
          return authorizationProvider.RefreshToken;
        MessageDisplay.Show(owner, StringResources.GoogleAppsAuthorizationFailed, MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      return null;
    }

    private static bool ShowDialog(IWin32Window owner, string emailAddress, out string authorizationCode, out string redirectUri)
    {
      using (GoogleMailConsentDialog mailConsentDialog = new GoogleMailConsentDialog())
      {
        // Must be set before ShowDialog, because the Load handler reads it to build the consent
        // URL.
        mailConsentDialog.EmailAddress = emailAddress;
        if (mailConsentDialog.ShowDialog(owner) == DialogResult.OK)
        {
          authorizationCode = mailConsentDialog.AuthorizationCode;
          // Read inside the using block, because leaving the block disposes the dialog, and
          // disposal stops the consent server.
          redirectUri = mailConsentDialog.consentServer.RedirectUri;
          return true;
        }
      }
      // Failure yields empty strings rather than null; callers go by the bool result.
      authorizationCode = string.Empty;
      redirectUri = string.Empty;
      return false;
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
    }

    private void GoogleMailConsentDialog_Load(object sender, EventArgs e)
    {
      if (UiSelfTest.__UISelfTestContext)
        return;
      // Each of the four values is URL-encoded before it is placed into the
      // GoogleAuthUrls.LoginInstalledAppRedirect format string.
      BrowserLauncher.OpenInWebBrowser(string.Format(GoogleAuthUrls.LoginInstalledAppRedirect, HttpUtility.UrlEncode(GoogleScope.MailBox), HttpUtility.UrlEncode(this.consentServer.RedirectUri), HttpUtility.UrlEncode(this.EmailAddress), HttpUtility.UrlEncode(GoogleAppCredentials.ClientID)), false);
    }

    private void ProcessAuthorizationCode(object sender, EventPayload<string> e)
    {
      // A null or empty code is ignored and the dialog stays open, waiting for another callback or
      // for Cancel.
      if (string.IsNullOrEmpty(e.Value))
        return;
      this.AuthorizationCode = e.Value;
      // Setting DialogResult on a modal form closes it, which makes ShowDialog return OK.
      this.DialogResult = DialogResult.OK;
    }

    private void ProcessError(object sender, EventPayload<string> e)
    {
      // Abort is not OK, so ShowDialog reports failure and no code is stored.
      this.DialogResult = DialogResult.Abort;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The server is stopped before the designer components are disposed, and the null check
        // covers the self-test case where no server was created.
        ConsentAuthorizationServer consentServer = this.consentServer;
        if (consentServer != null)
          consentServer.Stop();
      }
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      this.localizer = new ResourceLocalizer(this.components);
      this.lblMessage2 = new Label();
      this.activityIndicator = new PictureBox();
      this.lblMessage = new Label();
      this.btnCancel = new Button();
      ((ISupportInitialize)this.localizer).BeginInit();
      ((ISupportInitialize)this.activityIndicator).BeginInit();
      this.SuspendLayout();
      this.localizer.ResourcePrefix = "GoogleMailConsentDialog_";
      this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
      this.lblMessage2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.lblMessage2.AutoEllipsis = true;
      this.lblMessage2.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
      this.localizer.SetPropertyName(this.lblMessage2, "");
      this.localizer.SetResourceName(this.lblMessage2, "");
      this.lblMessage2.Location = new System.Drawing.Point(34, 32);
      this.lblMessage2.Name = "lblMessage2";
      this.lblMessage2.Size = new System.Drawing.Size(328, 47);
      this.lblMessage2.TabIndex = 21;
      this.lblMessage2.Text = "[Message2]";
      this.activityIndicator.Image = Images.ProgressIndicator;
      this.activityIndicator.Location = new System.Drawing.Point(12, 12);
      this.localizer.SetPropertyName(this.activityIndicator, "");
      this.localizer.SetResourceName(this.activityIndicator, "");
      this.activityIndicator.Name = "activityIndicator";
      this.activityIndicator.Size = new System.Drawing.Size(16, 16);
      this.activityIndicator.SizeMode = PictureBoxSizeMode.Zoom;
      this.activityIndicator.TabIndex = 20;
      this.activityIndicator.TabStop = false;
      this.lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.lblMessage.AutoEllipsis = true;
      this.lblMessage.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Bold);
      this.localizer.SetPropertyName(this.lblMessage, "");
      this.localizer.SetResourceName(this.lblMessage, "Message1");
      this.lblMessage.Location = new System.Drawing.Point(34, 12);
      this.lblMessage.Name = "lblMessage";
      this.lblMessage.Size = new System.Drawing.Size(328, 16);
      this.lblMessage.TabIndex = 19;
      this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnCancel.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
      this.btnCancel.Cursor = Cursors.Default;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.localizer.SetPropertyName(this.btnCancel, "");
      this.localizer.SetResourceName(this.btnCancel, "Cancel");
      this.btnCancel.Location = new System.Drawing.Point(157, 86);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(76, 23);
      this.btnCancel.TabIndex = 18;
      this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
      this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.ClientSize = new System.Drawing.Size(374, 121);
      this.Controls.Add(this.lblMessage2);
      this.Controls.Add(this.activityIndicator);
      this.Controls.Add(this.lblMessage);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.localizer.SetPropertyName(this, "");
      this.localizer.SetResourceName(this, "");
      this.Name = "GoogleMailConsentDialog";
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "[WindowTitle]";
      this.Load += new EventHandler(this.GoogleMailConsentDialog_Load);
      ((ISupportInitialize)this.localizer).EndInit();
      ((ISupportInitialize)this.activityIndicator).EndInit();
      this.ResumeLayout(false);
    }
    }

};
