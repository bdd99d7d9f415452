/*
 * Modal dialog that asks for either a product key or a recovery key for one file group and hands
 * the entry to FileGroupEnsureKeyFileIsCurrent. The constructor asks the interface once for the
 * group's passphrase kind. It then sets the text casing, message texts and the visibility of the
 * identifier row to match that kind. OK is enabled only while the normalized text is non-null. A
 * click on OK closes the dialog only if the interface accepts the key; otherwise it shows an error
 * and stays open for another try. ShowAndDoRecovery wraps creation, display and disposal, and
 * returns whether the key was accepted.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Resources;
using RalviRio.Common.Security;

namespace RalviRio.Client.AdminTools
{
	[HelpTopic("tech_storageloc")]
    public class FileGroupRecoveryDialog : MSForm
    {
        #region Members

        private readonly FileGroup fileGroup;
        private readonly bool askForProductKey;

        private System.ComponentModel.IContainer components;

        private MSButton btnHelp;
        private MSButton btnOK;
        private MSButton btnCancel;

        private FormLocalizer localizer;
        
        private MSTextBox edtPassphrase;
        private MSLabel lblPassphrase;
        private MSLabel lblPassphraseId;
        private MSLabel lblIdentifier;
        private MSLabel lblMessage;
        private MSPictureBox msPictureBox1;
        private MSLabel lblTitle;

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves fileGroup null, so pressing OK on a dialog built only through this constructor
        /// throws InvalidOperationException.
        /// </summary>
        public FileGroupRecoveryDialog()
        {
            this.InitializeComponent();
            this.localizer.Execute(this.GetType().Assembly);
        }

        public FileGroupRecoveryDialog(FileGroup fileGroup)
            : this()
        {
            if (fileGroup == null)
            {
                throw new ArgumentNullException(nameof(fileGroup));
            }

            this.fileGroup = fileGroup;
            var passphraseDescription = ClientContext.Current.Intf.FileGroupGetPassphraseDescription(fileGroup.FileGroupID);
            // The kind is read only once here, and every later branch, including the error text in
            // btnOK_Click, relies on this stored flag.
            this.askForProductKey = passphraseDescription.Kind == PassphraseKind.ProductKey;

            // Input is forced to upper case for product keys and to lower case for recovery keys
            // while the user types.
            edtPassphrase.CharacterCasing = askForProductKey ? CharacterCasing.Upper : CharacterCasing.Lower;
            lblMessage.Text = askForProductKey ? StringResources.FGRDMessageProductKey(fileGroup.Name) : StringResources.FGRDMessageRecoveryKey(fileGroup.Name);
            lblPassphrase.Text = askForProductKey ? StringResources.FGRDProductKey : StringResources.FGRDRecoveryKey;
            this.lblIdentifier.Visible = !this.askForProductKey;
            this.lblPassphraseId.Visible = !this.askForProductKey;
            this.lblPassphraseId.Text = passphraseDescription.Id;

            if (this.askForProductKey)
            {
                // The identifier row is hidden for product keys, so the form shrinks by one label
                // height. The bottom-anchored edit box and buttons move up with it and close the
                // gap.
                Height -= this.lblIdentifier.Height;
            }
        }

        /// <summary>
        /// Disposes the dialog once ShowDialog returns. It returns true only when btnOK_Click set
        /// OK, which means the interface accepted the key.
        /// </summary>
        public static bool ShowAndDoRecovery(IWin32Window owner, FileGroup fileGroup)
        {
            using (var dialog = new FileGroupRecoveryDialog(fileGroup))
            {
                return dialog.ShowDialog(owner) == DialogResult.OK;
            }
        }

        #endregion

        #region Event Handlers / UI

        private void UpdateUI()
        {
            // Any entry that normalizes to null keeps OK disabled. btnOK_Click still checks for
            // null again before it calls the interface.
            this.btnOK.Enabled = edtPassphrase.TextNormalized != null;
        }

        #endregion

        #region Event Handlers / Buttons

        void btnOK_Click(object sender, EventArgs e)
        {
            if (this.fileGroup == null)
            {
                throw new InvalidOperationException("Dialog not properly initialized!");
            }

            // Setting DialogResult closes the modal dialog. On a rejected key the dialog stays
            // open with its text intact so the user can correct it.
            if (edtPassphrase.TextNormalized != null &&
                ClientContext.Current.Intf.FileGroupEnsureKeyFileIsCurrent(this.fileGroup.FileGroupID, edtPassphrase.TextNormalized))
            {
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                MessageReporter.Error(this, askForProductKey ? StringResources.FGRDInvalidProductKey : StringResources.FGRDInvalidRecoveryKey);
            }
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        void btnHelp_Click(object sender, EventArgs e)
        {
            HelpRequester.ProcessHelpRequest(this);
        }

        private void edtPassphrase_TextChanged(object sender, EventArgs e)
        {
            UpdateUI();
        }

        #endregion

        #region Misc

        /// <summary>
        /// The components container owns the localizer, so disposing it here also releases the
        /// localizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. btnOK starts out disabled until text is entered. Enter is mapped to
        /// btnOK and Esc to btnCancel. The localizer fills in texts using the
        /// "FileGroupRecoveryDialog_" resource prefix.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnHelp = new RalviRio.Controls.MSButton();
            this.btnOK = new RalviRio.Controls.MSButton();
            this.btnCancel = new RalviRio.Controls.MSButton();
            this.localizer = new FormLocalizer(this.components);
            this.edtPassphrase = new RalviRio.Controls.MSTextBox();
            this.lblPassphrase = new RalviRio.Controls.MSLabel();
            this.lblPassphraseId = new RalviRio.Controls.MSLabel();
            this.lblIdentifier = new RalviRio.Controls.MSLabel();
            this.lblMessage = new RalviRio.Controls.MSLabel();
            this.msPictureBox1 = new RalviRio.Controls.MSPictureBox();
            this.lblTitle = new RalviRio.Controls.MSLabel();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(387, 172);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(301, 172);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(81, 172);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "FileGroupRecoveryDialog_";
            this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
            // 
            // edtPassphrase
            // 
            this.edtPassphrase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.edtPassphrase.Location = new System.Drawing.Point(230, 130);
            this.edtPassphrase.Name = "edtPassphrase";
            this.localizer.SetPropertyName(this.edtPassphrase, "");
            this.localizer.SetResourceName(this.edtPassphrase, "");
            this.edtPassphrase.Size = new System.Drawing.Size(237, 21);
            this.edtPassphrase.TabIndex = 1;
            this.edtPassphrase.TextChanged += new System.EventHandler(this.edtPassphrase_TextChanged);
            // 
            // lblPassphrase
            // 
            this.lblPassphrase.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPassphrase.AutoSize = true;
            this.lblPassphrase.Location = new System.Drawing.Point(81, 133);
            this.lblPassphrase.Name = "lblPassphrase";
            this.localizer.SetPropertyName(this.lblPassphrase, "");
            this.localizer.SetResourceName(this.lblPassphrase, "");
            this.lblPassphrase.Size = new System.Drawing.Size(70, 13);
            this.lblPassphrase.TabIndex = 20;
            this.lblPassphrase.Text = "[Passphrase]";
            // 
            // lblPassphraseId
            // 
            this.lblPassphraseId.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblPassphraseId.AutoSize = true;
            this.lblPassphraseId.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPassphraseId.Location = new System.Drawing.Point(227, 109);
            this.lblPassphraseId.Name = "lblPassphraseId";
            this.localizer.SetPropertyName(this.lblPassphraseId, "");
            this.localizer.SetResourceName(this.lblPassphraseId, "");
            this.lblPassphraseId.Size = new System.Drawing.Size(215, 13);
            this.lblPassphraseId.TabIndex = 17;
            this.lblPassphraseId.Text = "00000000-0000-0000-0000-000000000000";
            // 
            // lblIdentifier
            // 
            this.lblIdentifier.AutoSize = true;
            this.lblIdentifier.Location = new System.Drawing.Point(81, 109);
            this.lblIdentifier.Name = "lblIdentifier";
            this.localizer.SetPropertyName(this.lblIdentifier, "");
            this.localizer.SetResourceName(this.lblIdentifier, "Identifier");
            this.lblIdentifier.Size = new System.Drawing.Size(67, 13);
            this.lblIdentifier.TabIndex = 19;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(81, 53);
            this.lblMessage.Name = "lblMessage";
            this.localizer.SetPropertyName(this.lblMessage, "");
            this.localizer.SetResourceName(this.lblMessage, "");
            this.lblMessage.Size = new System.Drawing.Size(386, 49);
            this.lblMessage.TabIndex = 18;
            this.lblMessage.Text = "[Message]";
            // 
            // msPictureBox1
            // 
            this.msPictureBox1.Image = global::RalviRio.Resources.Icons.DataKey48;
            this.msPictureBox1.Location = new System.Drawing.Point(12, 18);
            this.msPictureBox1.Name = "msPictureBox1";
            this.localizer.SetPropertyName(this.msPictureBox1, "");
            this.localizer.SetResourceName(this.msPictureBox1, "");
            this.msPictureBox1.Size = new System.Drawing.Size(48, 48);
            this.msPictureBox1.TabIndex = 21;
            this.msPictureBox1.TabStop = false;
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
            this.lblTitle.Location = new System.Drawing.Point(79, 19);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "Title");
            this.lblTitle.Size = new System.Drawing.Size(79, 22);
            this.lblTitle.TabIndex = 22;
            // 
            // FileGroupRecoveryDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(478, 207);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.msPictureBox1);
            this.Controls.Add(this.edtPassphrase);
            this.Controls.Add(this.lblPassphrase);
            this.Controls.Add(this.lblPassphraseId);
            this.Controls.Add(this.lblIdentifier);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FileGroupRecoveryDialog";
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "Title");
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.msPictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
