/*
 * Lets the user pick one of six Exchange profile kinds with radio buttons and shows a side panel
 * of guide buttons that open help topics. ShowDialogEx builds the dialog, fills the guide panel,
 * shows it modally, then turns the checked radio button into a new profile built on an
 * RpcProfileAdapter over ClientContext.Current. Cancelling returns null. The OK handler runs a
 * configuration check before it closes the dialog for the multiple-mailbox,
 * multiple-archive-mailbox and journal choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using RalviRio.Client;
using RalviRio.Client.ProfileWizards;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
    [HelpTopic("xchg_introduction")]
    public class ExchangeProfileWizardDialog : MSForm
    {
        public ExchangeProfileWizardDialog()
        {
            // Creates every designer control and the localizer, so it must run before the
            // localizer and picture are used below.
            InitializeComponent();

            // Applies localized text to each control whose resource name was set in
            // InitializeComponent, using the "ExchangeProfileWizard_" prefix.
            localizer.Execute(this.GetType().Assembly);

            picture.Image = IconLoader.Load("Exchange", 48);
        }

        #region Public Methods

        /// <summary>
        /// Returns null on Cancel or if no radio button matches. The radio buttons share one
        /// container, so at most one is checked, and rdbMailboxSingle starts checked.
        /// </summary>
        public static Profile2 ShowDialogEx(IWin32Window owner)
        {
            using (var dialog = new ExchangeProfileWizardDialog())
            {
                // The guide buttons are added after construction but before ShowDialog, so the
                // panel is filled when the dialog appears.
                dialog.InitializeImplementationGuides();

                if (dialog.ShowDialog(owner) != DialogResult.OK)
                    return null;

                // The radio states are read inside the using block, before the dialog is disposed.
                if (dialog.rdbMailboxSingle.Checked)
                    return new ExchangeProfile(new RpcProfileAdapter(ClientContext.Current));
                if (dialog.rdbMailboxMultiple.Checked)
                    return new MultiMailboxProfileSetup(new RpcProfileAdapter(ClientContext.Current));
                if (dialog.rdbMailboxPublic.Checked)
                    return new ExchangeProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.PublicFolders);
                if (dialog.rdbJournal.Checked)
                    return new ExchangeJournalImportProfile(new RpcProfileAdapter(ClientContext.Current));
                if (dialog.rdbArchiveMailboxSingle.Checked)
                    return new ExchangeProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox);
                if (dialog.rdbArchiveMailboxMultiple.Checked)
                    return new MultiMailboxProfileSetup(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox);
            }
            // Reached after Cancel, or if none of the six buttons is checked.
            return null;
        }

        #endregion

        #region Private Methods

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpService.ProcessHelpRequest(this);
        }

        /// <summary>
        /// btnOK has no DialogResult of its own and is also the AcceptButton, so a click or Enter
        /// closes the dialog only when this handler sets the result.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (rdbMailboxMultiple.Checked || rdbArchiveMailboxMultiple.Checked || rdbJournal.Checked)
            {
                // One of the three buttons is known to be checked here, so this picks its
                // localized caption and passes it to the configuration check.
                var checkedButton = new[] { rdbMailboxMultiple, rdbArchiveMailboxMultiple, rdbJournal }.FirstOrDefault((RadioButton rdb) => rdb.Checked)?.Text;
                // On a failed check the method returns without setting DialogResult, so the dialog
                // stays open for another choice.
                if (!UsersAndEmailAddressesConfiguration.CheckConfig(this, checkedButton))
                    return;
            }

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Each parsed entry becomes one button: Value is the caption and Key goes into Tag for the
        /// click handler. With an empty list, the panel is simply cleared.
        /// </summary>
        private void InitializeImplementationGuides()
        {
            var xresList = ImplementationGuideReader.LoadImplementationGuideListResource(ImplementationGuideReader.GuideListKind.Exchange);
            var parsedXres = ImplementationGuideReader.ParseImplementationGuidePropertySet(xresList);

            var buttons = new List<GalleryButton>();
            foreach (var item in parsedXres)
            {
                var button = new GalleryButton();
                button.Image = IconLoader.Load("Exchange", 16);
                button.Height = button.GetPreferredSize().Height;
                // Matching the panel's client width lets every button span the panel.
                button.Width = pnlImplementationGuides.ClientSize.Width;
                button.Text = item.Value;
                button.Tag = item.Key;
                button.Click += ImplementationGuideButtonClick;
                buttons.Add(button);
            }

            pnlImplementationGuides.Controls.Clear();
            // Auto-scroll is turned off and the position reset so the buttons are laid out from an
            // unscrolled origin. Auto-scroll is turned back on afterwards so scroll bars appear if
            // the buttons overflow.
            pnlImplementationGuides.AutoScroll = false;
            pnlImplementationGuides.AutoScrollPosition = System.Drawing.Point.Empty;

            ImageListFactory.AlignControlsVertically(pnlImplementationGuides, buttons);
            pnlImplementationGuides.AutoScroll = true;
        }

        private void ImplementationGuideButtonClick(object sender, EventArgs e)
        {
            // Tag holds the guide key. If Tag is not a string, `as` yields null.
            HelpService.ProcessHelpRequest(((Control)sender).Tag as string);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// components owns the localizer, which was created with it, so both are disposed with the
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Fields

        private System.ComponentModel.IContainer components;

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new global::RalviRio.Controls.MSButton();
            this.btnCancel = new global::RalviRio.Controls.MSButton();
            this.picture = new System.Windows.Forms.PictureBox();
            this.lblTitle = new global::RalviRio.Controls.MSLabel();
            this.localizer = new global::RalviRio.ResourceLocalizer(this.components);
            this.btnHelp = new global::RalviRio.Controls.MSButton();
            this.rdbMailboxSingle = new System.Windows.Forms.RadioButton();
            this.lblSingleMailboxDesc = new global::RalviRio.Controls.MSLabel();
            this.lblMultipleMailboxesDesc = new global::RalviRio.Controls.MSLabel();
            this.rdbMailboxMultiple = new System.Windows.Forms.RadioButton();
            this.lblPublicFoldersDesc = new global::RalviRio.Controls.MSLabel();
            this.rdbMailboxPublic = new System.Windows.Forms.RadioButton();
            this.lblJournalingDesc = new global::RalviRio.Controls.MSLabel();
            this.rdbJournal = new System.Windows.Forms.RadioButton();
            this.lblOnlineHelp = new global::RalviRio.Controls.MSLabel();
            this.line = new System.Windows.Forms.Panel();
            this.pnlImplementationGuides = new System.Windows.Forms.Panel();
            this.lblOnlineHelpHelpText = new global::RalviRio.Controls.MSLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblMultipleArchiveMailboxesDesc = new global::RalviRio.Controls.MSLabel();
            this.rdbArchiveMailboxMultiple = new System.Windows.Forms.RadioButton();
            this.lblSingleArchiveMailboxDesc = new global::RalviRio.Controls.MSLabel();
            this.rdbArchiveMailboxSingle = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(256, 374);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(342, 374);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 5;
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
            this.localizer.ResourcePrefix = "ExchangeProfileWizard_";
            this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(428, 374);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 6;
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
            // lblSingleMailboxDesc
            // 
            this.lblSingleMailboxDesc.AutoSize = true;
            this.lblSingleMailboxDesc.Location = new System.Drawing.Point(114, 90);
            this.lblSingleMailboxDesc.Name = "lblSingleMailboxDesc";
            this.localizer.SetPropertyName(this.lblSingleMailboxDesc, "");
            this.localizer.SetResourceName(this.lblSingleMailboxDesc, "MailboxSingleDesc");
            this.lblSingleMailboxDesc.Size = new System.Drawing.Size(110, 13);
            this.lblSingleMailboxDesc.TabIndex = 20;
            // 
            // lblMultipleMailboxesDesc
            // 
            this.lblMultipleMailboxesDesc.AutoSize = true;
            this.lblMultipleMailboxesDesc.Location = new System.Drawing.Point(114, 136);
            this.lblMultipleMailboxesDesc.Name = "lblMultipleMailboxesDesc";
            this.localizer.SetPropertyName(this.lblMultipleMailboxesDesc, "");
            this.localizer.SetResourceName(this.lblMultipleMailboxesDesc, "MailboxMultipleDesc");
            this.lblMultipleMailboxesDesc.Size = new System.Drawing.Size(118, 13);
            this.lblMultipleMailboxesDesc.TabIndex = 22;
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
            // lblPublicFoldersDesc
            // 
            this.lblPublicFoldersDesc.AutoSize = true;
            this.lblPublicFoldersDesc.Location = new System.Drawing.Point(114, 182);
            this.lblPublicFoldersDesc.Name = "lblPublicFoldersDesc";
            this.localizer.SetPropertyName(this.lblPublicFoldersDesc, "");
            this.localizer.SetResourceName(this.lblPublicFoldersDesc, "MailboxPublicDesc");
            this.lblPublicFoldersDesc.Size = new System.Drawing.Size(109, 13);
            this.lblPublicFoldersDesc.TabIndex = 24;
            // 
            // rdbMailboxPublic
            // 
            this.rdbMailboxPublic.AutoSize = true;
            this.rdbMailboxPublic.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbMailboxPublic.Location = new System.Drawing.Point(85, 162);
            this.rdbMailboxPublic.Name = "rdbMailboxPublic";
            this.localizer.SetPropertyName(this.rdbMailboxPublic, "");
            this.localizer.SetResourceName(this.rdbMailboxPublic, "MailboxPublic");
            this.rdbMailboxPublic.Size = new System.Drawing.Size(120, 17);
            this.rdbMailboxPublic.TabIndex = 2;
            // 
            // lblJournalingDesc
            // 
            this.lblJournalingDesc.AutoSize = true;
            this.lblJournalingDesc.Location = new System.Drawing.Point(114, 228);
            this.lblJournalingDesc.Name = "lblJournalingDesc";
            this.localizer.SetPropertyName(this.lblJournalingDesc, "");
            this.localizer.SetResourceName(this.lblJournalingDesc, "JournalDesc");
            this.lblJournalingDesc.Size = new System.Drawing.Size(81, 13);
            this.lblJournalingDesc.TabIndex = 26;
            // 
            // rdbJournal
            // 
            this.rdbJournal.AutoSize = true;
            this.rdbJournal.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbJournal.Location = new System.Drawing.Point(85, 208);
            this.rdbJournal.Name = "rdbJournal";
            this.localizer.SetPropertyName(this.rdbJournal, "");
            this.localizer.SetResourceName(this.rdbJournal, "Journal");
            this.rdbJournal.Size = new System.Drawing.Size(85, 17);
            this.rdbJournal.TabIndex = 3;
            // 
            // lblOnlineHelp
            // 
            this.lblOnlineHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblOnlineHelp.BackColor = System.Drawing.Color.Gainsboro;
            this.lblOnlineHelp.Location = new System.Drawing.Point(536, 13);
            this.lblOnlineHelp.Name = "lblOnlineHelp";
            this.localizer.SetPropertyName(this.lblOnlineHelp, "");
            this.localizer.SetResourceName(this.lblOnlineHelp, "OnlineHelp");
            this.lblOnlineHelp.Size = new System.Drawing.Size(265, 22);
            this.lblOnlineHelp.TabIndex = 54;
            this.lblOnlineHelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // line
            // 
            this.line.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.line.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.line.Location = new System.Drawing.Point(526, 13);
            this.line.Name = "line";
            this.localizer.SetPropertyName(this.line, "");
            this.localizer.SetResourceName(this.line, "");
            this.line.Size = new System.Drawing.Size(4, 384);
            this.line.TabIndex = 53;
            // 
            // pnlImplementationGuides
            // 
            this.pnlImplementationGuides.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlImplementationGuides.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlImplementationGuides.Location = new System.Drawing.Point(8, 51);
            this.pnlImplementationGuides.Name = "pnlImplementationGuides";
            this.localizer.SetPropertyName(this.pnlImplementationGuides, "");
            this.localizer.SetResourceName(this.pnlImplementationGuides, "");
            this.pnlImplementationGuides.Size = new System.Drawing.Size(247, 295);
            this.pnlImplementationGuides.TabIndex = 0;
            // 
            // lblOnlineHelpHelpText
            // 
            this.lblOnlineHelpHelpText.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblOnlineHelpHelpText.Location = new System.Drawing.Point(8, 8);
            this.lblOnlineHelpHelpText.Name = "lblOnlineHelpHelpText";
            this.localizer.SetPropertyName(this.lblOnlineHelpHelpText, "");
            this.localizer.SetResourceName(this.lblOnlineHelpHelpText, "OnlineHelpHelpText");
            this.lblOnlineHelpHelpText.Size = new System.Drawing.Size(247, 40);
            this.lblOnlineHelpHelpText.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.pnlImplementationGuides);
            this.panel1.Controls.Add(this.lblOnlineHelpHelpText);
            this.panel1.Location = new System.Drawing.Point(536, 38);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(8);
            this.localizer.SetPropertyName(this.panel1, "");
            this.localizer.SetResourceName(this.panel1, "");
            this.panel1.Size = new System.Drawing.Size(265, 359);
            this.panel1.TabIndex = 52;
            // 
            // lblMultipleArchiveMailboxesDesc
            // 
            this.lblMultipleArchiveMailboxesDesc.AutoSize = true;
            this.lblMultipleArchiveMailboxesDesc.Location = new System.Drawing.Point(114, 320);
            this.lblMultipleArchiveMailboxesDesc.Name = "lblMultipleArchiveMailboxesDesc";
            this.localizer.SetPropertyName(this.lblMultipleArchiveMailboxesDesc, "");
            this.localizer.SetResourceName(this.lblMultipleArchiveMailboxesDesc, "ArchiveMailboxMultipleDesc");
            this.lblMultipleArchiveMailboxesDesc.Size = new System.Drawing.Size(154, 13);
            this.lblMultipleArchiveMailboxesDesc.TabIndex = 58;
            // 
            // rdbArchiveMailboxMultiple
            // 
            this.rdbArchiveMailboxMultiple.AutoSize = true;
            this.rdbArchiveMailboxMultiple.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbArchiveMailboxMultiple.Location = new System.Drawing.Point(85, 300);
            this.rdbArchiveMailboxMultiple.Name = "rdbArchiveMailboxMultiple";
            this.localizer.SetPropertyName(this.rdbArchiveMailboxMultiple, "");
            this.localizer.SetResourceName(this.rdbArchiveMailboxMultiple, "ArchiveMailboxMultiple");
            this.rdbArchiveMailboxMultiple.Size = new System.Drawing.Size(175, 17);
            this.rdbArchiveMailboxMultiple.TabIndex = 56;
            this.rdbArchiveMailboxMultiple.Tag = "";
            // 
            // lblSingleArchiveMailboxDesc
            // 
            this.lblSingleArchiveMailboxDesc.AutoSize = true;
            this.lblSingleArchiveMailboxDesc.Location = new System.Drawing.Point(114, 274);
            this.lblSingleArchiveMailboxDesc.Name = "lblSingleArchiveMailboxDesc";
            this.localizer.SetPropertyName(this.lblSingleArchiveMailboxDesc, "");
            this.localizer.SetResourceName(this.lblSingleArchiveMailboxDesc, "ArchiveMailboxSingleDesc");
            this.lblSingleArchiveMailboxDesc.Size = new System.Drawing.Size(146, 13);
            this.lblSingleArchiveMailboxDesc.TabIndex = 57;
            // 
            // rdbArchiveMailboxSingle
            // 
            this.rdbArchiveMailboxSingle.AutoSize = true;
            this.rdbArchiveMailboxSingle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.rdbArchiveMailboxSingle.Location = new System.Drawing.Point(85, 254);
            this.rdbArchiveMailboxSingle.Name = "rdbArchiveMailboxSingle";
            this.localizer.SetPropertyName(this.rdbArchiveMailboxSingle, "");
            this.localizer.SetResourceName(this.rdbArchiveMailboxSingle, "ArchiveMailboxSingle");
            this.rdbArchiveMailboxSingle.Size = new System.Drawing.Size(164, 17);
            this.rdbArchiveMailboxSingle.TabIndex = 55;
            // 
            // ExchangeProfileWizardDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(814, 410);
            this.Controls.Add(this.lblMultipleArchiveMailboxesDesc);
            this.Controls.Add(this.rdbArchiveMailboxMultiple);
            this.Controls.Add(this.lblSingleArchiveMailboxDesc);
            this.Controls.Add(this.rdbArchiveMailboxSingle);
            this.Controls.Add(this.lblOnlineHelp);
            this.Controls.Add(this.line);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.lblJournalingDesc);
            this.Controls.Add(this.rdbJournal);
            this.Controls.Add(this.lblPublicFoldersDesc);
            this.Controls.Add(this.rdbMailboxPublic);
            this.Controls.Add(this.lblMultipleMailboxesDesc);
            this.Controls.Add(this.rdbMailboxMultiple);
            this.Controls.Add(this.lblSingleMailboxDesc);
            this.Controls.Add(this.rdbMailboxSingle);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExchangeProfileWizardDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "Title");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private RalviRio.Controls.MSButton btnOK;
        private RalviRio.Controls.MSButton btnCancel;
        private System.Windows.Forms.PictureBox picture;
        private RalviRio.Controls.MSLabel lblTitle;
        private ResourceLocalizer localizer;
        private RalviRio.Controls.MSButton btnHelp;
        private System.Windows.Forms.RadioButton rdbMailboxSingle;
        private MSLabel lblSingleMailboxDesc;
        private MSLabel lblMultipleMailboxesDesc;
        private System.Windows.Forms.RadioButton rdbMailboxMultiple;
        private MSLabel lblPublicFoldersDesc;
        private System.Windows.Forms.RadioButton rdbMailboxPublic;
        private MSLabel lblJournalingDesc;
        private System.Windows.Forms.RadioButton rdbJournal;
        private MSLabel lblOnlineHelp;
        private System.Windows.Forms.Panel line;
        private System.Windows.Forms.Panel pnlImplementationGuides;
        private MSLabel lblOnlineHelpHelpText;
        private System.Windows.Forms.Panel panel1;
        private MSLabel lblMultipleArchiveMailboxesDesc;
        private System.Windows.Forms.RadioButton rdbArchiveMailboxMultiple;
        private MSLabel lblSingleArchiveMailboxDesc;
        private System.Windows.Forms.RadioButton rdbArchiveMailboxSingle;
    }
}
