/*
 * Lets the user choose how IceWarp mail is archived: one mailbox, several mailboxes, or a
 * multidrop mailbox. The choice becomes a matching profile definition with the IceWarp subtype.
 * Captions come from resources with the IceWarpProfileWizardDialog_ prefix. For the two
 * multi-mailbox choices, OK closes the dialog only after the users-and-addresses check passes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using RalviRio;
using RalviRio.Controls;
using System.Reflection;
using System.Drawing;

namespace RalviRio.Client.ProfileWizards {
    public class IceWarpProfileWizardDialog : MSForm, IHelpTopicProvider {

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The single-mailbox option starts checked. No texts are set here: each control only gets
        /// a resource name, which the localizer fills in later.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new RalviRio.Controls.MSButton();
            this.btnCancel = new RalviRio.Controls.MSButton();
            this.picture = new System.Windows.Forms.PictureBox();
            this.lblTitle = new RalviRio.Controls.MSLabel();
            this.localizer = new ResourceLocalizer(this.components);
            this.btnHelp = new RalviRio.Controls.MSButton();
            this.rdbMailboxSingle = new System.Windows.Forms.RadioButton();
            this.lblMailboxSingle = new RalviRio.Controls.MSLabel();
            this.lblMailboxMultiple = new RalviRio.Controls.MSLabel();
            this.rdbMailboxMultiple = new System.Windows.Forms.RadioButton();
            this.lblMailboxMultidrop = new RalviRio.Controls.MSLabel();
            this.rdbMailboxMultidrop = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(186, 247);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(272, 247);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 4;
            // 
            // picture
            // 
            this.picture.Location = new System.Drawing.Point(13, 13);
            this.picture.Name = "picture";
            this.localizer.SetPropertyName(this.picture, "");
            this.localizer.SetResourceName(this.picture, "");
            this.picture.Size = new System.Drawing.Size(48, 48);
            this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picture.TabIndex = 13;
            this.picture.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(81, 18);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "Title");
            this.lblTitle.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.lblTitle.Size = new System.Drawing.Size(79, 22);
            this.lblTitle.TabIndex = 14;
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "IceWarpProfileWizardDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(358, 247);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 5;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // rdbMailboxSingle
            // 
            this.rdbMailboxSingle.AutoSize = true;
            this.rdbMailboxSingle.Checked = true;
            this.rdbMailboxSingle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbMailboxSingle.Location = new System.Drawing.Point(85, 70);
            this.rdbMailboxSingle.Name = "rdbMailboxSingle";
            this.localizer.SetPropertyName(this.rdbMailboxSingle, "");
            this.localizer.SetResourceName(this.rdbMailboxSingle, "MailboxSingle");
            this.rdbMailboxSingle.Size = new System.Drawing.Size(121, 17);
            this.rdbMailboxSingle.TabIndex = 0;
            this.rdbMailboxSingle.TabStop = true;
            // 
            // lblMailboxSingle
            // 
            this.lblMailboxSingle.AutoSize = true;
            this.lblMailboxSingle.Location = new System.Drawing.Point(114, 90);
            this.lblMailboxSingle.Name = "lblMailboxSingle";
            this.localizer.SetPropertyName(this.lblMailboxSingle, "");
            this.localizer.SetResourceName(this.lblMailboxSingle, "MailboxSingleDesc");
            this.lblMailboxSingle.Size = new System.Drawing.Size(110, 13);
            this.lblMailboxSingle.TabIndex = 20;
            // 
            // lblMailboxMultiple
            // 
            this.lblMailboxMultiple.AutoSize = true;
            this.lblMailboxMultiple.Location = new System.Drawing.Point(114, 136);
            this.lblMailboxMultiple.Name = "lblMailboxMultiple";
            this.localizer.SetPropertyName(this.lblMailboxMultiple, "");
            this.localizer.SetResourceName(this.lblMailboxMultiple, "MailboxMultipleDesc");
            this.lblMailboxMultiple.Size = new System.Drawing.Size(118, 13);
            this.lblMailboxMultiple.TabIndex = 22;
            // 
            // rdbMailboxMultiple
            // 
            this.rdbMailboxMultiple.AutoSize = true;
            this.rdbMailboxMultiple.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbMailboxMultiple.Location = new System.Drawing.Point(85, 116);
            this.rdbMailboxMultiple.Name = "rdbMailboxMultiple";
            this.localizer.SetPropertyName(this.rdbMailboxMultiple, "");
            this.localizer.SetResourceName(this.rdbMailboxMultiple, "MailboxMultiple");
            this.rdbMailboxMultiple.Size = new System.Drawing.Size(132, 17);
            this.rdbMailboxMultiple.TabIndex = 1;
            // 
            // lblMailboxMultidrop
            // 
            this.lblMailboxMultidrop.AutoSize = true;
            this.lblMailboxMultidrop.Location = new System.Drawing.Point(114, 182);
            this.lblMailboxMultidrop.Name = "lblMailboxMultidrop";
            this.localizer.SetPropertyName(this.lblMailboxMultidrop, "");
            this.localizer.SetResourceName(this.lblMailboxMultidrop, "MailboxMultidropDesc");
            this.lblMailboxMultidrop.Size = new System.Drawing.Size(126, 13);
            this.lblMailboxMultidrop.TabIndex = 24;
            // 
            // rdbMailboxMultidrop
            // 
            this.rdbMailboxMultidrop.AutoSize = true;
            this.rdbMailboxMultidrop.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbMailboxMultidrop.Location = new System.Drawing.Point(85, 162);
            this.rdbMailboxMultidrop.Name = "rdbMailboxMultidrop";
            this.localizer.SetPropertyName(this.rdbMailboxMultidrop, "");
            this.localizer.SetResourceName(this.rdbMailboxMultidrop, "MailboxMultidrop");
            this.rdbMailboxMultidrop.Size = new System.Drawing.Size(141, 17);
            this.rdbMailboxMultidrop.TabIndex = 2;
            // 
            // IceWarpProfileWizardDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(453, 283);
            this.Controls.Add(this.lblMailboxMultidrop);
            this.Controls.Add(this.rdbMailboxMultidrop);
            this.Controls.Add(this.lblMailboxMultiple);
            this.Controls.Add(this.rdbMailboxMultiple);
            this.Controls.Add(this.lblMailboxSingle);
            this.Controls.Add(this.rdbMailboxSingle);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IceWarpProfileWizardDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "Title");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private MSButton btnOK;
        private MSButton btnCancel;
        private PictureBox picture;
        private MSLabel lblTitle;
        private ResourceLocalizer localizer;
        private MSButton btnHelp;
        private RadioButton rdbMailboxSingle;
        private MSLabel lblMailboxSingle;
        private MSLabel lblMailboxMultiple;
        private RadioButton rdbMailboxMultiple;
        private MSLabel lblMailboxMultidrop;
        private RadioButton rdbMailboxMultidrop;

        /// <summary>
        /// Must follow InitializeComponent, which registers the resource names that Execute applies
        /// from this assembly.
        /// </summary>
        public IceWarpProfileWizardDialog() {
            InitializeComponent();
            // Lokalisierung
            localizer.Execute(this.GetType().Assembly);
            // Icon laden
            picture.Image = IconLoader.Load("IceWarp", 48);
        }

        /// <summary>
        /// Returns null unless the dialog is closed with OK. Otherwise the checked option picks the
        /// profile class, each bound to the current client context.
        /// </summary>
        public static Profile2 ShowDialogEx(IWin32Window owner) {
            Profile2 definition;
            using (IceWarpProfileWizardDialog dlg = new IceWarpProfileWizardDialog()) {
                if (dlg.ShowDialog(owner) != DialogResult.OK) {
                    return null;
                }
                if (dlg.rdbMailboxSingle.Checked) {
                    definition = new ImapImportProfile(new RpcProfileAdapter(ClientContext.Current)) {
                        SubType = ImapImportProfile.ImapServerType.IceWarp
                    };
                }
                else if (dlg.rdbMailboxMultiple.Checked) {
                    definition = new MultiMailboxImportProfile(new RpcProfileAdapter(ClientContext.Current)) {
                        SubType = MultiMailboxImportProfile.MultiMailboxSubType.IceWarp
                    };
                }
                else if (dlg.rdbMailboxMultidrop.Checked) {
                    definition = new MultidropMailboxProfile(new RpcProfileAdapter(ClientContext.Current)) {
                        SubType = MultidropMailboxProfile.MultidropSubType.IceWarp
                    };
                }
                else {
                    definition = null;
                }
                return definition;
            }
        }

        private void btnHelp_Click(object sender, EventArgs e) {
            HelpService.ProcessHelpRequest(this);
        }

        #region IHelpTopicProvider Members

        /// <summary>
        /// This is the topic id the dialog offers through IHelpTopicProvider. The Help button hands
        /// the dialog itself to HelpService.
        /// </summary>
        public string GetHelpTopicId() {
            return "arch_icewarp";
        }

        #endregion

        /// <summary>
        /// OK has no DialogResult of its own, so the dialog closes only when this handler sets it.
        /// For the two multi-mailbox options, the radio's displayed text is passed to the
        /// configuration check, and a failed check leaves the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e) {
            if (rdbMailboxMultiple.Checked || rdbMailboxMultidrop.Checked) {
                string method;
                if (rdbMailboxMultiple.Checked) {
                    method = rdbMailboxMultiple.Text;
                }
                else {
                    method = rdbMailboxMultidrop.Text;
                }
                if (!UsersAndEmailAddressesConfiguration.CheckConfig(this, method)) {
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
