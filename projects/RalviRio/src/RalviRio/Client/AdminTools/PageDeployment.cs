/*
 * Builds a settings page from which an administrator downloads a ZIP app package whose manifest
 * points at this server's web access address. Initialize sets up the page from branding
 * completeness and the user's cloud-archive admin flag, and may move controls vertically. The
 * download click handler validates the address as an absolute https URI, asks for a target file,
 * then builds the manifest and ZIP. It reads and writes two global properties, "teamsapp.AppId"
 * and "teamsapp.Version", so the package id stays stable across downloads and each download
 * records the version it used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
    [HelpTopic("tech_deployment")]
    public class PageDeployment : MSUserControl, IPage
    {
        private IPageHost host;
        private IContainer components;
        private PictureBox pictureBox1;
        private MSLabel lblHelpText;
        private FormLocalizer localizer;
        private GroupLabel lblDownloadManifestTitle;
        private MSButton btnDownloadManifest;
        private MSLabel lblDownloadManifest;
        private Panel panel1;
        private Panel panel2;
        private MessageBoxControl msgDisabledDownload;
        private MSLabel lblWebAccessUri;
        private MSTextBox edtWebAccessUri;

        public PageDeployment()
        {
            this.InitializeComponent();
            this.localizer.Execute(base.GetType().Assembly);
            _ = UiSelfTest.__UISelfTestContext;
        }
        public IPageHost Host
        {
            get
            {
                return this.host;
            }
            set
            {
                this.host = value;
            }
        }
        /// <summary>
        /// Must run after construction, and only once, because the Top adjustments add to the
        /// current positions. When branding is incomplete, every control in panel1 moves down by
        /// the scaled 16 pixels. The second shift uses a difference of positions, so it is
        /// unaffected by that first move.
        /// </summary>
        public void Initialize()
        {
            bool appSettingsComplete = ProductInfo.ClientBranding.AppSettingsComplete;
            this.msgDisabledDownload.Visible = !appSettingsComplete;
            this.btnDownloadManifest.Enabled = appSettingsComplete;
            if (!appSettingsComplete)
            {
                foreach (object item in this.panel1.Controls)
                {
                    Control control = item as Control;

                    if (control != null)
                    {
                        control.Top += DpiScaler.Apply(16);
                    }
                }
            }

            this.lblWebAccessUri.Visible = ClientContext.Current.UserInfo.IsCloudArchiveAdmin;
            this.edtWebAccessUri.Visible = ClientContext.Current.UserInfo.IsCloudArchiveAdmin;

            if (ClientContext.Current.UserInfo.IsCloudArchiveAdmin)
            {
                this.edtWebAccessUri.Text = this.GetDefaultWebAccessUri(ClientContext.Current);
            }
            else
            {
                // Shift controls up in place of the hidden edit box.
                int y = this.btnDownloadManifest.Top - this.edtWebAccessUri.Top - (this.edtWebAccessUri.Height - this.btnDownloadManifest.Height) / 2;
                this.btnDownloadManifest.Top -= y;
                this.lblDownloadManifest.Top -= y;
            }
        }
        private string GetDefaultWebAccessUri(Authentication rpcclientBase)
        {
            ServerConnection connection = rpcclientBase as ServerConnection;

            if (connection != null)
            {
                string text = (connection.Port != 443) ? string.Format(":{0}", connection.Port) : string.Empty;
                return string.Concat(new string[]
                {
                    "https://",
                    connection.Host,
                    text, "/",
                    connection.ServerEnvironmentInfo.CloudInstanceID
                });
            }

            return string.Empty;
        }
        private void btnDownloadManifest_Click(object sender, EventArgs e)
        {
            // Only cloud-archive admins can edit the address; everyone else always gets the
            // computed default.
            string text = ClientContext.Current.UserInfo.IsCloudArchiveAdmin ? this.edtWebAccessUri.Text : this.GetDefaultWebAccessUri(ClientContext.Current);

            // The address is accepted only if it is non-blank, parses as an absolute URI and uses
            // the https scheme; otherwise an error message is shown and nothing is written.
            if (string.IsNullOrWhiteSpace(text) || !Uri.TryCreate(text, UriKind.Absolute, out Uri uri) || !(uri.Scheme == Uri.UriSchemeHttps))
            {
                MessageReporter.Show(this, StringResources.InvalidUriString, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = "Manifest ZIP File (*.zip)|*.zip",
                RestoreDirectory = true,
                FileName = "EmailArchiveApp.zip",
            };

            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The id and version are only fetched after the user confirms the save dialog, so a
            // cancelled dialog leaves the stored properties untouched.
            Guid id = GetId();
            string version = GetUpdatedVersion();
            // Four of the fields come from the same full app name, each cut to its own maximum
            // length.
            string shortAppName = TextNormalizer.WithMaxLength(ProductInfo.GetFullAppName(false), AppPackaging.AppShortNameMaxLength);
            string fullAppName = TextNormalizer.WithMaxLength(ProductInfo.GetFullAppName(false), AppPackaging.AppFullNameMaxLength);
            string shortAppDescription = TextNormalizer.WithMaxLength(ProductInfo.GetFullAppName(false), AppPackaging.AppShortDescriptionMaxLength);
            string longAppDescription = StringResources.OutlookAppDescription;
            string appPublisherName = TextNormalizer.WithMaxLength(ProductInfo.ClientBranding.AppPublisherName, AppPackaging.AppPublisherNameMaxLength);
            string appPrivacyUrl = ProductInfo.ClientBranding.AppPrivacyUrl;
            string appTermsOfUseUrl = ProductInfo.ClientBranding.AppTermsOfUseUrl;
            string localAppName = TextNormalizer.WithMaxLength(ProductInfo.GetFullAppName(false), AppPackaging.TabNameMaxLength);
            // The tab URL and the web access URL are both the validated address.
            string tabUrl = text;
            string webAccessUrl = text;
            string helpUrl = ProductInfo.ClientBranding.HelpUrl;

            // Create version 1.16 manifest.
            string manifest = AppPackaging.CreateV116Content(id, version, shortAppName, fullAppName, shortAppDescription, longAppDescription, appPublisherName, appPrivacyUrl, appTermsOfUseUrl, localAppName, tabUrl, webAccessUrl, helpUrl);
            AppPackaging.CreateZipV116(saveFileDialog.FileName, manifest, ProductInfo.ClientBranding);
        }
        /// <summary>
        /// On the first call a new GUID is generated and stored, and later calls reuse it, so
        /// repeated downloads carry the same app id. Guid.Parse throws if the stored value is not
        /// in GUID form.
        /// </summary>
        private static Guid GetId()
        {
            string id = ClientContext.Current.StoreGetGlobalProperty("teamsapp.AppId");
            if (string.IsNullOrWhiteSpace(id))
            {
                id = Guid.NewGuid().ToString();
                ClientContext.Current.StoreSetGlobalProperty("teamsapp.AppId", id.ToString(), null);
            }

            return Guid.Parse(id);
        }
        /// <summary>
        /// The previously stored version is passed as null when none is stored. The result is
        /// formatted with three components and written back before the ZIP is created, so it is
        /// already stored even if packaging later throws. new Version throws on a malformed stored
        /// value.
        /// </summary>
        private static string GetUpdatedVersion()
        {
            string str = ClientContext.Current.StoreGetGlobalProperty("teamsapp.Version");
            string appVersion = AppPackaging.GetNextAppVersion(string.IsNullOrWhiteSpace(str) ? null : new Version(str), new Version(RalviRio.Core.MSEnv.AppVersion)).ToString(3);

            ClientContext.Current.StoreSetGlobalProperty("teamsapp.Version", appVersion, null);

            return appVersion;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        /// <summary>
        /// Inside panel2, panel1 fills the space left below msgDisabledDownload, which is docked to
        /// the top and hidden by default. The localizer resolves each control's text from the
        /// resource names set here. The download button's Click handler is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.lblHelpText = new MSLabel();
            this.localizer = new FormLocalizer(this.components);
            this.pictureBox1 = new PictureBox();
            this.lblDownloadManifestTitle = new GroupLabel();
            this.btnDownloadManifest = new MSButton();
            this.lblDownloadManifest = new MSLabel();
            this.panel1 = new Panel();
            this.lblWebAccessUri = new MSLabel();
            this.edtWebAccessUri = new MSTextBox();
            this.panel2 = new Panel();
            this.msgDisabledDownload = new MessageBoxControl();
            LocalizedComponent resources = new LocalizedComponent(this.components);
            ((ISupportInitialize)this.localizer).BeginInit();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.localizer.SetPropertyName(resources, "");
            this.localizer.SetResourceName(resources, "");

            this.lblHelpText.Location = new System.Drawing.Point(78, 16);
            this.lblHelpText.Margin = new Padding(6, 0, 6, 0);
            this.lblHelpText.Name = "lblHelpText";
            this.localizer.SetPropertyName(this.lblHelpText, "");
            this.localizer.SetResourceName(this.lblHelpText, "HelpText");
            this.lblHelpText.Size = new Size(609, 46);
            this.lblHelpText.TabIndex = 0;
            this.localizer.ResourcePrefix = "PageTeamsApp_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";

            this.pictureBox1.Image = Resources.Icons.Software48;
            this.pictureBox1.Location = new System.Drawing.Point(16, 10);
            this.pictureBox1.Margin = new Padding(6);
            this.pictureBox1.Name = "pictureBox1";
            this.localizer.SetPropertyName(this.pictureBox1, "");
            this.localizer.SetResourceName(this.pictureBox1, "");
            this.pictureBox1.Size = new Size(48, 48);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 36;
            this.pictureBox1.TabStop = false;

            this.lblDownloadManifestTitle.Font = new System.Drawing.Font("Tahoma", 10f);
            this.lblDownloadManifestTitle.ForeColor = System.Drawing.Color.FromArgb(0, 51, 153);
            this.lblDownloadManifestTitle.Location = new System.Drawing.Point(77, 82);
            this.lblDownloadManifestTitle.Margin = new Padding(6);
            this.lblDownloadManifestTitle.Name = "lblDownloadManifestTitle";
            this.localizer.SetPropertyName(this.lblDownloadManifestTitle, "");
            this.localizer.SetResourceName(this.lblDownloadManifestTitle, "lblDownloadManifestTitle");
            this.lblDownloadManifestTitle.Size = new Size(610, 21);
            this.lblDownloadManifestTitle.TabIndex = 1;

            this.btnDownloadManifest.BackColor = System.Drawing.SystemColors.Control;
            this.btnDownloadManifest.Location = new System.Drawing.Point(345, 41);
            this.btnDownloadManifest.Margin = new Padding(6);
            this.btnDownloadManifest.Name = "btnDownloadManifest";
            this.localizer.SetPropertyName(this.btnDownloadManifest, "");
            this.localizer.SetResourceName(this.btnDownloadManifest, "Download");
            this.btnDownloadManifest.Size = new Size(140, 23);
            this.btnDownloadManifest.TabIndex = 1;
            this.btnDownloadManifest.UseVisualStyleBackColor = true;
            this.btnDownloadManifest.Click += new EventHandler(this.btnDownloadManifest_Click);
            this.lblDownloadManifest.Location = new System.Drawing.Point(20, 46);
            this.lblDownloadManifest.Margin = new Padding(6, 0, 6, 0);
            this.lblDownloadManifest.Name = "lblDownloadManifest";
            this.localizer.SetPropertyName(this.lblDownloadManifest, "");
            this.localizer.SetResourceName(this.lblDownloadManifest, "lblDownloadManifest");
            this.lblDownloadManifest.Size = new Size(317, 38);
            this.lblDownloadManifest.TabIndex = 2;
            this.panel1.Controls.Add(this.lblWebAccessUri);
            this.panel1.Controls.Add(this.edtWebAccessUri);
            this.panel1.Controls.Add(this.lblDownloadManifest);
            this.panel1.Controls.Add(this.btnDownloadManifest);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 29);
            this.panel1.Margin = new Padding(6);
            this.panel1.Name = "panel1";
            this.localizer.SetPropertyName(this.panel1, "");
            this.localizer.SetResourceName(this.panel1, "");
            this.panel1.Size = new Size(606, 105);
            this.panel1.TabIndex = 39;
            this.lblWebAccessUri.AutoSize = true;
            this.lblWebAccessUri.Location = new System.Drawing.Point(20, 11);
            this.lblWebAccessUri.Name = "lblWebAccessUri";
            this.localizer.SetPropertyName(this.lblWebAccessUri, "");
            this.localizer.SetResourceName(this.lblWebAccessUri, "WebAccessUri");
            this.lblWebAccessUri.Size = new System.Drawing.Size(91, 13);
            this.lblWebAccessUri.TabIndex = 89;
            this.edtWebAccessUri.Location = new System.Drawing.Point(211, 8);
            this.edtWebAccessUri.Name = "edtWebAccessUri";
            this.localizer.SetPropertyName(this.edtWebAccessUri, "");
            this.localizer.SetResourceName(this.edtWebAccessUri, "");
            this.edtWebAccessUri.Size = new System.Drawing.Size(274, 21);
            this.edtWebAccessUri.TabIndex = 0;
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Controls.Add(this.msgDisabledDownload);
            this.panel2.Location = new System.Drawing.Point(81, 109);
            this.panel2.Margin = new Padding(6);
            this.panel2.Name = "panel2";
            this.localizer.SetPropertyName(this.panel2, "");
            this.localizer.SetResourceName(this.panel2, "");
            this.panel2.Size = new Size(606, 134);
            this.panel2.TabIndex = 40;
            this.msgDisabledDownload.Cursor = System.Windows.Forms.Cursors.Hand;
            this.msgDisabledDownload.Dock = DockStyle.Top;
            this.msgDisabledDownload.Location = new System.Drawing.Point(0, 0);
            this.msgDisabledDownload.Margin = new Padding(6);
            this.msgDisabledDownload.Name = "msgDisabledDownload";
            this.localizer.SetPropertyName(this.msgDisabledDownload, "");
            this.localizer.SetResourceName(this.msgDisabledDownload, "msgDisabledDownload");
            this.msgDisabledDownload.Size = new Size(606, 29);
            this.msgDisabledDownload.TabIndex = 0;
            this.msgDisabledDownload.Visible = false;
            base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            base.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.lblHelpText);
            base.Controls.Add(this.lblDownloadManifestTitle);
            this.Font = new System.Drawing.Font("Tahoma", 8.25f);
            base.Margin = new Padding(6);
            base.Name = "PageDeployment";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            base.Size = new Size(700, 500);
            ((ISupportInitialize)this.localizer).EndInit();
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
