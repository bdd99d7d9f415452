/*
 * Lets the user pick one of six Microsoft 365 import kinds and turns that choice into a new
 * profile object. The two static entry points differ only in the environment name they put into
 * the labels and in whether they build Global or China profile classes. Each entry point calls
 * SetupLabels before ShowDialog. The OK handler runs a configuration check only for the choices
 * that cover many users, and it keeps the dialog open when that check fails.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards;

public class Microsoft365ProfileWizardDialog : MSForm, IHelpTopicProvider
{
    private IContainer? components;
    private MSButton btnOK;
    private MSButton btnCancel;
    private PictureBox picture;
    private MSLabel lblTitle;
    private ResourceLocalizer localizer;
    private MSButton btnHelp;
    private RadioButton rdbSingleMailbox;
    private MSLabel lblSingleMailboxDesc;
    private MSLabel lblMultipleMailboxesDesc;
    private RadioButton rdbMultipleMailboxes;
    private MSLabel lblPublicFoldersDesc;
    private RadioButton rdbPublicFolders;
    private MSLabel lblJournalingDesc;
    private RadioButton rdbJournaling;
    private MSLabel lblMultipleArchiveMailboxesDesc;
    private RadioButton rdbMultipleArchiveMailboxes;
    private MSLabel lblSingleArchiveMailboxDesc;
    private RadioButton rdbSingleArchiveMailbox;

    public Microsoft365ProfileWizardDialog()
    {
        InitializeComponent();

        // This runs after InitializeComponent because the localizer and each control's resource
        // name are created there. Controls with an empty resource name keep their "[SetByCode]"
        // text until SetupLabels replaces it.
        this.localizer.Execute(GetType().Assembly);

        // The icon is requested at 48 pixels, which matches the 48x48 picture box.
        this.picture.Image = IconLoader.Load("Microsoft365", 48);
    }

    /// <summary>
    /// Returns null unless the dialog closes with OK. Otherwise the radio buttons are tested in a
    /// fixed order: single mailbox, multiple mailboxes, public folders, journaling, single archive,
    /// multiple archive. Journaling gives a gateway profile with an Exchange Online source and two
    /// fixed target folders. If no button is checked, the result is null.
    /// </summary>
    public static Profile2? ShowDialogGlobal(IWin32Window? owner)
    {
        // The whole return expression is evaluated inside the using scope, so the radio states are
        // read before the dialog is disposed.
        using var dialog = new Microsoft365ProfileWizardDialog();

        dialog.SetupLabels(EndpointRegistry.GlobalEndpoints.Name);

        return dialog.ShowDialog(owner) != DialogResult.OK
            ? null
            : dialog.rdbSingleMailbox.Checked
                ? new Microsoft365GlobalImportProfile(new RpcProfileAdapter(ClientContext.Current))
                : dialog.rdbMultipleMailboxes.Checked
                    ? new Microsoft365GlobalBatchImportProfile(new RpcProfileAdapter(ClientContext.Current))
                    : dialog.rdbPublicFolders.Checked
                        ? new Microsoft365GlobalImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.PublicFolders)
                        : dialog.rdbJournaling.Checked
                            ? new GatewayImportProfile(new RpcProfileAdapter(ClientContext.Current))
                            {
                                SourceType = GatewayImportProfile.SourceKind.ExchangeOnline,
                                InboxRelativeTargetFolder = "Journal Incoming",
                                SentRelativeTargetFolder = "Journal Outgoing"
                            }
                            : dialog.rdbSingleArchiveMailbox.Checked
                                ? new Microsoft365GlobalImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox)
                                : dialog.rdbMultipleArchiveMailboxes.Checked
                                    ? new Microsoft365GlobalBatchImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox)
                                    : null;
    }

    /// <summary>
    /// Uses the same mapping as ShowDialogGlobal but builds the China profile classes and shows the
    /// China endpoint name. The journaling branch is identical in both methods.
    /// </summary>
    public static Profile2? ShowDialogChina(IWin32Window? owner)
    {
        using var dialog = new Microsoft365ProfileWizardDialog();

        dialog.SetupLabels(EndpointRegistry.ChinaEndpoints.Name);

        return dialog.ShowDialog(owner) != DialogResult.OK
            ? null
            : dialog.rdbSingleMailbox.Checked
                ? new Microsoft365ChinaImportProfile(new RpcProfileAdapter(ClientContext.Current))
                : dialog.rdbMultipleMailboxes.Checked
                    ? new Microsoft365ChinaBatchImportProfile(new RpcProfileAdapter(ClientContext.Current))
                    : dialog.rdbPublicFolders.Checked
                        ? new Microsoft365ChinaImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.PublicFolders)
                        : dialog.rdbJournaling.Checked
                            ? new GatewayImportProfile(new RpcProfileAdapter(ClientContext.Current))
                            {
                                SourceType = GatewayImportProfile.SourceKind.ExchangeOnline,
                                InboxRelativeTargetFolder = "Journal Incoming",
                                SentRelativeTargetFolder = "Journal Outgoing"
                            }
                            : dialog.rdbSingleArchiveMailbox.Checked
                                ? new Microsoft365ChinaImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox)
                                : dialog.rdbMultipleArchiveMailboxes.Checked
                                    ? new Microsoft365ChinaBatchImportProfile(new RpcProfileAdapter(ClientContext.Current), MailboxKind.ArchiveMailbox)
                                    : null;
    }

    /// <summary>
    /// Only the caption, the title and the three descriptions that name the environment are set
    /// here. These are the controls left with an empty resource name, so the localizer does not
    /// fill them.
    /// </summary>
    private void SetupLabels(string environment)
    {
        Text = StringResources.Microsoft365WizardTitle(environment);
        lblTitle.Text = StringResources.Microsoft365WizardTitle(environment);
        lblSingleMailboxDesc.Text = StringResources.Microsoft365SingleMailboxDesc(environment);
        lblPublicFoldersDesc.Text = StringResources.Microsoft365PublicFoldersDesc(environment);
        lblSingleArchiveMailboxDesc.Text = StringResources.Microsoft365SingleArchiveMailboxDesc(environment);
    }

    private void btnHelp_Click(object sender, EventArgs e)
    {
        HelpService.ProcessHelpRequest(this);
    }

    /// <summary>
    /// Assigning DialogResult closes the modal dialog. Returning early leaves it open, so the user
    /// can fix the configuration or pick another option. Single mailbox, public folders and single
    /// archive skip the check. Cancel closes the dialog through the DialogResult set on btnCancel.
    /// </summary>
    private void btnOK_Click(object sender, EventArgs e)
    {
        if
        (
            (rdbMultipleMailboxes.Checked || rdbMultipleArchiveMailboxes.Checked || rdbJournaling.Checked)
            && !UsersAndEmailAddressesConfiguration.CheckConfig(this, GetSelectedRadioButtonText())
        )
        {
            return;
        }

        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Returns the displayed text of the first checked button in this array order. It returns null
    /// when none is checked.
    /// </summary>
    private string? GetSelectedRadioButtonText()
    {
        return new[]
        {
            rdbSingleMailbox,
            rdbMultipleMailboxes,
            rdbPublicFolders,
            rdbJournaling,
            rdbSingleArchiveMailbox,
            rdbMultipleArchiveMailboxes
        }
        .FirstOrDefault(rdb => rdb.Checked)?.Text;
    }

    /// <summary>
    /// The topic id is fixed and does not depend on the chosen option or environment.
    /// </summary>
    public string? GetHelpTopicId()
    {
        return "arch_microsoft365";
    }

    /// <summary>
    /// The components container owns the localizer, so disposing it here releases the localizer as
    /// well.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Single mailbox starts out checked. All the radio buttons share the form as their parent, so
    /// checking one clears the others.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    private void InitializeComponent()
    {
            this.components = new System.ComponentModel.Container();
            this.btnOK = new MSButton();
            this.btnCancel = new MSButton();
            this.picture = new System.Windows.Forms.PictureBox();
            this.lblTitle = new MSLabel();
            this.localizer = new ResourceLocalizer(this.components);
            this.btnHelp = new MSButton();
            this.rdbSingleMailbox = new System.Windows.Forms.RadioButton();
            this.lblSingleMailboxDesc = new MSLabel();
            this.lblMultipleMailboxesDesc = new MSLabel();
            this.rdbMultipleMailboxes = new System.Windows.Forms.RadioButton();
            this.lblPublicFoldersDesc = new MSLabel();
            this.rdbPublicFolders = new System.Windows.Forms.RadioButton();
            this.lblJournalingDesc = new MSLabel();
            this.rdbJournaling = new System.Windows.Forms.RadioButton();
            this.lblMultipleArchiveMailboxesDesc = new MSLabel();
            this.rdbMultipleArchiveMailboxes = new System.Windows.Forms.RadioButton();
            this.lblSingleArchiveMailboxDesc = new MSLabel();
            this.rdbSingleArchiveMailbox = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnOK.Location = new System.Drawing.Point(249, 495);
            this.btnOK.Name = "btnOK";
            this.localizer.SetPropertyName(this.btnOK, "");
            this.localizer.SetResourceName(this.btnOK, "OK");
            this.btnOK.Size = new System.Drawing.Size(80, 23);
            this.btnOK.TabIndex = 13;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(335, 495);
            this.btnCancel.Name = "btnCancel";
            this.localizer.SetPropertyName(this.btnCancel, "");
            this.localizer.SetResourceName(this.btnCancel, "Cancel");
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 14;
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
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblTitle.Location = new System.Drawing.Point(81, 18);
            this.lblTitle.Name = "lblTitle";
            this.localizer.SetPropertyName(this.lblTitle, "");
            this.localizer.SetResourceName(this.lblTitle, "");
            this.lblTitle.RightToLeft = System.Windows.Forms.RightToLeft.Inherit;
            this.lblTitle.Size = new System.Drawing.Size(122, 22);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "[SetByCode]";
            // 
            // localizer
            // 
            this.localizer.ResourcePrefix = "Microsoft365ProfileWizard_";
            this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = (System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnHelp.Location = new System.Drawing.Point(421, 495);
            this.btnHelp.Name = "btnHelp";
            this.localizer.SetPropertyName(this.btnHelp, "");
            this.localizer.SetResourceName(this.btnHelp, "Help");
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 15;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // rdbSingleMailbox
            // 
            this.rdbSingleMailbox.AutoSize = true;
            this.rdbSingleMailbox.Checked = true;
            this.rdbSingleMailbox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbSingleMailbox.Location = new System.Drawing.Point(85, 70);
            this.rdbSingleMailbox.Name = "rdbSingleMailbox";
            this.localizer.SetPropertyName(this.rdbSingleMailbox, "");
            this.localizer.SetResourceName(this.rdbSingleMailbox, "SingleMailbox");
            this.rdbSingleMailbox.Size = new System.Drawing.Size(121, 17);
            this.rdbSingleMailbox.TabIndex = 1;
            this.rdbSingleMailbox.TabStop = true;
            // 
            // lblSingleMailboxDesc
            // 
            this.lblSingleMailboxDesc.Location = new System.Drawing.Point(102, 90);
            this.lblSingleMailboxDesc.Name = "lblSingleMailboxDesc";
            this.localizer.SetPropertyName(this.lblSingleMailboxDesc, "");
            this.localizer.SetResourceName(this.lblSingleMailboxDesc, "");
            this.lblSingleMailboxDesc.Size = new System.Drawing.Size(361, 43);
            this.lblSingleMailboxDesc.TabIndex = 2;
            this.lblSingleMailboxDesc.Text = "[SetByCode]";
            // 
            // lblMultipleMailboxesDesc
            // 
            this.lblMultipleMailboxesDesc.Location = new System.Drawing.Point(102, 156);
            this.lblMultipleMailboxesDesc.Name = "lblMultipleMailboxesDesc";
            this.localizer.SetPropertyName(this.lblMultipleMailboxesDesc, "");
            this.localizer.SetResourceName(this.lblMultipleMailboxesDesc, "MultipleMailboxesDesc");
            this.lblMultipleMailboxesDesc.Size = new System.Drawing.Size(360, 43);
            this.lblMultipleMailboxesDesc.TabIndex = 4;
            // 
            // rdbMultipleMailboxes
            // 
            this.rdbMultipleMailboxes.AutoSize = true;
            this.rdbMultipleMailboxes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbMultipleMailboxes.Location = new System.Drawing.Point(85, 136);
            this.rdbMultipleMailboxes.Name = "rdbMultipleMailboxes";
            this.localizer.SetPropertyName(this.rdbMultipleMailboxes, "");
            this.localizer.SetResourceName(this.rdbMultipleMailboxes, "MultipleMailboxes");
            this.rdbMultipleMailboxes.Size = new System.Drawing.Size(145, 17);
            this.rdbMultipleMailboxes.TabIndex = 3;
            // 
            // lblPublicFoldersDesc
            // 
            this.lblPublicFoldersDesc.Location = new System.Drawing.Point(102, 222);
            this.lblPublicFoldersDesc.Name = "lblPublicFoldersDesc";
            this.localizer.SetPropertyName(this.lblPublicFoldersDesc, "");
            this.localizer.SetResourceName(this.lblPublicFoldersDesc, "");
            this.lblPublicFoldersDesc.Size = new System.Drawing.Size(360, 43);
            this.lblPublicFoldersDesc.TabIndex = 6;
            this.lblPublicFoldersDesc.Text = "[SetByCode]";
            // 
            // rdbPublicFolders
            // 
            this.rdbPublicFolders.AutoSize = true;
            this.rdbPublicFolders.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbPublicFolders.Location = new System.Drawing.Point(85, 202);
            this.rdbPublicFolders.Name = "rdbPublicFolders";
            this.localizer.SetPropertyName(this.rdbPublicFolders, "");
            this.localizer.SetResourceName(this.rdbPublicFolders, "PublicFolders");
            this.rdbPublicFolders.Size = new System.Drawing.Size(117, 17);
            this.rdbPublicFolders.TabIndex = 5;
            // 
            // lblJournalingDesc
            // 
            this.lblJournalingDesc.Location = new System.Drawing.Point(102, 288);
            this.lblJournalingDesc.Name = "lblJournalingDesc";
            this.localizer.SetPropertyName(this.lblJournalingDesc, "");
            this.localizer.SetResourceName(this.lblJournalingDesc, "ExternalJournalingDesc");
            this.lblJournalingDesc.Size = new System.Drawing.Size(361, 43);
            this.lblJournalingDesc.TabIndex = 8;
            // 
            // rdbJournaling
            // 
            this.rdbJournaling.AutoSize = true;
            this.rdbJournaling.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbJournaling.Location = new System.Drawing.Point(85, 268);
            this.rdbJournaling.Name = "rdbJournaling";
            this.localizer.SetPropertyName(this.rdbJournaling, "");
            this.localizer.SetResourceName(this.rdbJournaling, "ExternalJournaling");
            this.rdbJournaling.Size = new System.Drawing.Size(149, 17);
            this.rdbJournaling.TabIndex = 7;
            // 
            // lblMultipleArchiveMailboxesDesc
            // 
            this.lblMultipleArchiveMailboxesDesc.Location = new System.Drawing.Point(102, 422);
            this.lblMultipleArchiveMailboxesDesc.Name = "lblMultipleArchiveMailboxesDesc";
            this.localizer.SetPropertyName(this.lblMultipleArchiveMailboxesDesc, "");
            this.localizer.SetResourceName(this.lblMultipleArchiveMailboxesDesc, "MultipleArchiveMailboxesDesc");
            this.lblMultipleArchiveMailboxesDesc.Size = new System.Drawing.Size(360, 43);
            this.lblMultipleArchiveMailboxesDesc.TabIndex = 12;
            // 
            // rdbMultipleArchiveMailboxes
            // 
            this.rdbMultipleArchiveMailboxes.AutoSize = true;
            this.rdbMultipleArchiveMailboxes.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbMultipleArchiveMailboxes.Location = new System.Drawing.Point(85, 402);
            this.rdbMultipleArchiveMailboxes.Name = "rdbMultipleArchiveMailboxes";
            this.localizer.SetPropertyName(this.rdbMultipleArchiveMailboxes, "");
            this.localizer.SetResourceName(this.rdbMultipleArchiveMailboxes, "MultipleArchiveMailboxes");
            this.rdbMultipleArchiveMailboxes.Size = new System.Drawing.Size(188, 17);
            this.rdbMultipleArchiveMailboxes.TabIndex = 11;
            // 
            // lblSingleArchiveMailboxDesc
            // 
            this.lblSingleArchiveMailboxDesc.Location = new System.Drawing.Point(102, 356);
            this.lblSingleArchiveMailboxDesc.Name = "lblSingleArchiveMailboxDesc";
            this.localizer.SetPropertyName(this.lblSingleArchiveMailboxDesc, "");
            this.localizer.SetResourceName(this.lblSingleArchiveMailboxDesc, "");
            this.lblSingleArchiveMailboxDesc.Size = new System.Drawing.Size(361, 43);
            this.lblSingleArchiveMailboxDesc.TabIndex = 10;
            this.lblSingleArchiveMailboxDesc.Text = "[SetByCode]";
            // 
            // rdbSingleArchiveMailbox
            // 
            this.rdbSingleArchiveMailbox.AutoSize = true;
            this.rdbSingleArchiveMailbox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.rdbSingleArchiveMailbox.Location = new System.Drawing.Point(85, 336);
            this.rdbSingleArchiveMailbox.Name = "rdbSingleArchiveMailbox";
            this.localizer.SetPropertyName(this.rdbSingleArchiveMailbox, "");
            this.localizer.SetResourceName(this.rdbSingleArchiveMailbox, "SingleArchiveMailbox");
            this.rdbSingleArchiveMailbox.Size = new System.Drawing.Size(164, 17);
            this.rdbSingleArchiveMailbox.TabIndex = 9;
            // 
            // Microsoft365ProfileWizardDialog
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(516, 531);
            this.Controls.Add(this.lblMultipleArchiveMailboxesDesc);
            this.Controls.Add(this.rdbMultipleArchiveMailboxes);
            this.Controls.Add(this.lblSingleArchiveMailboxDesc);
            this.Controls.Add(this.rdbSingleArchiveMailbox);
            this.Controls.Add(this.lblJournalingDesc);
            this.Controls.Add(this.rdbJournaling);
            this.Controls.Add(this.lblPublicFoldersDesc);
            this.Controls.Add(this.rdbPublicFolders);
            this.Controls.Add(this.lblMultipleMailboxesDesc);
            this.Controls.Add(this.rdbMultipleMailboxes);
            this.Controls.Add(this.lblSingleMailboxDesc);
            this.Controls.Add(this.rdbSingleMailbox);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.picture);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Microsoft365ProfileWizardDialog";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.localizer.SetPropertyName(this, "");
            this.localizer.SetResourceName(this, "");
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "[SetByCode]";
            ((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
}
