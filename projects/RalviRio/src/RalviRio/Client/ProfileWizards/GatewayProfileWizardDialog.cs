/*
 * Modal dialog where four radio buttons pick the mail source that feeds the gateway. ShowDialogEx
 * shows it and, after OK, maps the checked button to a GatewayImportProfile with source type and
 * inbox/sent target folders. OK closes only if the user e-mail configuration check passes. The
 * localizer fills texts from "GatewayProfileWizard_" resources, and the constructor then overrides
 * the title with the gateway name.
 */
using RalviRio.Client.Profiles;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RalviRio.Client.ProfileWizards
{
    [HelpTopic("gateway_introduction")]
    public class GatewayProfileWizardDialog : RalviRio.Controls.MSForm
    {
        public GatewayProfileWizardDialog()
        {
            InitializeComponent();

            // Must follow InitializeComponent, which assigns each control its resource name.
            this.localizer.Execute(this.GetType().Assembly);

            this.picture.Image = IconLoader.Load("ZaldeLio", 48);

            // Set after localization so the gateway name replaces the localized "Title" text.
            this.Text = StringResources.WizardGatewayTitle(ProductInfo.GetGatewayName());
            this.lblTitle.Text = StringResources.WizardGatewayTitle(ProductInfo.GetGatewayName());
        }

        public static Profile2 ShowDialogEx(IWin32Window owner)
        {
            using GatewayProfileWizardDialog dlg = new();

            // Cancel, closing the window or any result other than OK returns null.
            if (dlg.ShowDialog(owner) != DialogResult.OK)
            {
                return null;
            }

            // Nullable so an unchecked state can be detected; Exchange Online is checked by
            // default in the designer.
            GatewayImportProfile.SourceKind? sourceType = null;

            if (dlg.rdbExchangeOnline.Checked)
            {
                sourceType = GatewayImportProfile.SourceKind.ExchangeOnline;
            }
            else if (dlg.rdbGSuite.Checked)
            {
                sourceType = GatewayImportProfile.SourceKind.GSuite;
            }
            else if (dlg.rdbOtherServer.Checked)
            {
                sourceType = GatewayImportProfile.SourceKind.MailServer;
            }
            else if (dlg.rdbClient.Checked)
            {
                sourceType = GatewayImportProfile.SourceKind.Client;
            }

            if (sourceType != null)
            {
                GatewayImportProfile connector = new(new RpcProfileAdapter(ClientContext.Current))
                {
                    SourceType = sourceType.Value
                };

                // Set the inbox/sent folder settings depending on the source type
                if (sourceType == GatewayImportProfile.SourceKind.ExchangeOnline)
                {
                    // Exchange Online uses fixed journal folder names.
                    connector.InboxRelativeTargetFolder = "Journal Incoming";
                    connector.SentRelativeTargetFolder = "Journal Outgoing";
                }
                else
                {
                    // Other sources use a per-user path built on the "{u-email}" placeholder, for
                    // example "{u-email}/INBOX", with a localized sent-folder name.
                    connector.InboxRelativeTargetFolder = "{u-email}/INBOX";
                    connector.SentRelativeTargetFolder = "{u-email}/" + StringResources.DefaultSentRelativeTargetFolder;
                }

                return connector;
            }

            return null;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpService.ProcessHelpRequest(this);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The selected button's text names the option in the prompt; on failure DialogResult
            // stays unset and the dialog remains open.
            if (!UsersAndEmailAddressesConfiguration.CheckConfig(this, GetSelectedRadioButtonText()))
            {
                return;
            }

            // Setting DialogResult closes the modal dialog with OK.
            this.DialogResult = DialogResult.OK;
        }


        /// <summary>
        /// Reads the text of the currently selected radio button. Returns null if none is selected.
        /// </summary>
        string GetSelectedRadioButtonText()
        {
            // The first checked button in this array order wins; null if none is checked.
            RadioButton selectedRadioButton = new[] { this.rdbExchangeOnline, this.rdbGSuite, this.rdbOtherServer, this.rdbClient }.FirstOrDefault(rdb => rdb.Checked);

            return selectedRadioButton?.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All four radio buttons sit directly on the form, so WinForms allows only one to be
        /// checked at a time.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            btnOK = new RalviRio.Controls.MSButton();
            btnCancel = new RalviRio.Controls.MSButton();
            picture = new System.Windows.Forms.PictureBox();
            lblTitle = new RalviRio.Controls.MSLabel();
            localizer = new ResourceLocalizer(components);
            btnHelp = new RalviRio.Controls.MSButton();
            rdbExchangeOnline = new System.Windows.Forms.RadioButton();
            label1 = new Controls.MSLabel();
            label2 = new Controls.MSLabel();
            rdbGSuite = new RadioButton();
            label3 = new Controls.MSLabel();
            rdbOtherServer = new RadioButton();
            label4 = new Controls.MSLabel();
            rdbClient = new RadioButton();
            ((ISupportInitialize)picture).BeginInit();
            ((ISupportInitialize)localizer).BeginInit();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Location = new System.Drawing.Point(211, 355);
            btnOK.Name = "btnOK";
            localizer.SetPropertyName(btnOK, "");
            localizer.SetResourceName(btnOK, "OK");
            btnOK.Size = new System.Drawing.Size(80, 23);
            btnOK.TabIndex = 9;
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(297, 355);
            btnCancel.Name = "btnCancel";
            localizer.SetPropertyName(btnCancel, "");
            localizer.SetResourceName(btnCancel, "Cancel");
            btnCancel.Size = new System.Drawing.Size(80, 23);
            btnCancel.TabIndex = 10;
            // 
            // picture
            // 
            picture.Image = RalviRio.Resources.Icons.ZaldeLio48;
            picture.Location = new System.Drawing.Point(13, 13);
            picture.Name = "picture";
            localizer.SetPropertyName(picture, "");
            localizer.SetResourceName(picture, "");
            picture.Size = new System.Drawing.Size(48, 48);
            picture.SizeMode = PictureBoxSizeMode.Zoom;
            picture.TabIndex = 13;
            picture.TabStop = false;
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            lblTitle.Location = new System.Drawing.Point(81, 18);
            lblTitle.Name = "lblTitle";
            localizer.SetPropertyName(lblTitle, "");
            localizer.SetResourceName(lblTitle, "");
            lblTitle.RightToLeft = RightToLeft.Inherit;
            lblTitle.Size = new System.Drawing.Size(65, 22);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "[Title]";
            // 
            // localizer
            // 
            localizer.ResourcePrefix = "GatewayProfileWizard_";
            localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
            // 
            // btnHelp
            // 
            btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnHelp.Location = new System.Drawing.Point(383, 355);
            btnHelp.Name = "btnHelp";
            localizer.SetPropertyName(btnHelp, "");
            localizer.SetResourceName(btnHelp, "Help");
            btnHelp.Size = new System.Drawing.Size(80, 23);
            btnHelp.TabIndex = 11;
            btnHelp.Click += btnHelp_Click;
            // 
            // rdbExchangeOnline
            // 
            rdbExchangeOnline.AutoSize = true;
            rdbExchangeOnline.Checked = true;
            rdbExchangeOnline.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point);
            rdbExchangeOnline.Location = new System.Drawing.Point(85, 70);
            rdbExchangeOnline.Name = "rdbExchangeOnline";
            localizer.SetPropertyName(rdbExchangeOnline, "");
            localizer.SetResourceName(rdbExchangeOnline, "ExchangeOnline");
            rdbExchangeOnline.Size = new System.Drawing.Size(132, 17);
            rdbExchangeOnline.TabIndex = 1;
            rdbExchangeOnline.TabStop = true;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(102, 90);
            label1.Name = "label1";
            localizer.SetPropertyName(label1, "");
            localizer.SetResourceName(label1, "ExchangeOnlineDesc");
            label1.Size = new System.Drawing.Size(361, 43);
            label1.TabIndex = 2;
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(102, 156);
            label2.Name = "label2";
            localizer.SetPropertyName(label2, "");
            localizer.SetResourceName(label2, "GSuiteDesc");
            label2.Size = new System.Drawing.Size(360, 43);
            label2.TabIndex = 4;
            // 
            // rdbGSuite
            // 
            rdbGSuite.AutoSize = true;
            rdbGSuite.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point);
            rdbGSuite.Location = new Point(85, 136);
            rdbGSuite.Name = "rdbGSuite";
            localizer.SetPropertyName(rdbGSuite, "");
            localizer.SetResourceName(rdbGSuite, "GSuite");
            rdbGSuite.Size = new Size(80, 17);
            rdbGSuite.TabIndex = 3;
            // 
            // label3
            // 
            label3.Location = new Point(102, 222);
            label3.Name = "label3";
            localizer.SetPropertyName(label3, "");
            localizer.SetResourceName(label3, "OtherServerDesc");
            label3.Size = new Size(360, 43);
            label3.TabIndex = 6;
            // 
            // rdbOtherServer
            // 
            rdbOtherServer.AutoSize = true;
            rdbOtherServer.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point);
            rdbOtherServer.Location = new Point(85, 202);
            rdbOtherServer.Name = "rdbOtherServer";
            localizer.SetPropertyName(rdbOtherServer, "");
            localizer.SetResourceName(rdbOtherServer, "OtherServer");
            rdbOtherServer.Size = new Size(113, 17);
            rdbOtherServer.TabIndex = 5;
            // 
            // label4
            // 
            label4.Location = new Point(102, 288);
            label4.Name = "label4";
            localizer.SetPropertyName(label4, "");
            localizer.SetResourceName(label4, "ClientDesc");
            label4.Size = new Size(361, 43);
            label4.TabIndex = 8;
            // 
            // rdbClient
            // 
            rdbClient.AutoSize = true;
            rdbClient.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point);
            rdbClient.Location = new Point(85, 268);
            rdbClient.Name = "rdbClient";
            localizer.SetPropertyName(rdbClient, "");
            localizer.SetResourceName(rdbClient, "Client");
            rdbClient.Size = new Size(75, 17);
            rdbClient.TabIndex = 7;
            // 
            // GatewayProfileWizardDialog
            // 
            AcceptButton = btnOK;
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.Control;
            CancelButton = btnCancel;
            ClientSize = new System.Drawing.Size(478, 391);
            Controls.Add(label4);
            Controls.Add(rdbClient);
            Controls.Add(label3);
            Controls.Add(rdbOtherServer);
            Controls.Add(label2);
            Controls.Add(rdbGSuite);
            Controls.Add(label1);
            Controls.Add(rdbExchangeOnline);
            Controls.Add(btnHelp);
            Controls.Add(lblTitle);
            Controls.Add(picture);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "GatewayProfileWizardDialog";
            Padding = new Padding(10);
            localizer.SetPropertyName(this, "");
            localizer.SetResourceName(this, "Title");
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)picture).EndInit();
            ((ISupportInitialize)localizer).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Owns the localizer and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private RalviRio.Controls.MSButton btnOK;
        private RalviRio.Controls.MSButton btnCancel;
        private System.Windows.Forms.PictureBox picture;
        private RalviRio.Controls.MSLabel lblTitle;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSButton btnHelp;
        private System.Windows.Forms.RadioButton rdbExchangeOnline;
        private RalviRio.Controls.MSLabel label1;
        private RalviRio.Controls.MSLabel label2;
        private System.Windows.Forms.RadioButton rdbGSuite;
        private RalviRio.Controls.MSLabel label3;
        private System.Windows.Forms.RadioButton rdbOtherServer;
        private RalviRio.Controls.MSLabel label4;
        private System.Windows.Forms.RadioButton rdbClient;
    }
}
