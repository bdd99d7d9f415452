using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
  partial class EmailFilesProfileWizardDialog
  {
    private IContainer components;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new Container();
      this.btnOK = new MSButton();
      this.btnCancel = new MSButton();
      this.picture = new PictureBox();
      this.lblTitle = new MSLabel();
      this.localizer = new ResourceLocalizer(this.components);
      this.btnHelp = new MSButton();
      this.rdbMailboxSingle = new RadioButton();
      this.lblMailboxSingleDesc = new MSLabel();
      this.lblMailboxMultipleDesc = new MSLabel();
      this.rdbMailboxMultiple = new RadioButton();
      this.lblMailboxExportDesc = new MSLabel();
      this.rdbMailboxExport = new RadioButton();
      ((ISupportInitialize)this.picture).BeginInit();
      ((ISupportInitialize)this.localizer).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnOK.Location = new Point(183, 249);
      this.btnOK.Name = "btnOK";
      this.localizer.SetPropertyName(this.btnOK, "");
      this.localizer.SetResourceName(this.btnOK, "OK");
      this.btnOK.Size = new Size(80, 23);
      this.btnOK.TabIndex = 3;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point(269, 249);
      this.btnCancel.Name = "btnCancel";
      this.localizer.SetPropertyName(this.btnCancel, "");
      this.localizer.SetResourceName(this.btnCancel, "Cancel");
      this.btnCancel.Size = new Size(80, 23);
      this.btnCancel.TabIndex = 4;
      // 
      // picture
      // 
      this.picture.Location = new Point(13, 13);
      this.picture.Name = "picture";
      this.localizer.SetPropertyName(this.picture, "");
      this.localizer.SetResourceName(this.picture, "");
      this.picture.Size = new Size(48, 48);
      this.picture.SizeMode = PictureBoxSizeMode.Zoom;
      this.picture.TabIndex = 13;
      this.picture.TabStop = false;
      // 
      // lblTitle
      // 
      this.lblTitle.AutoSize = true;
      this.lblTitle.Font = new Font("Tahoma", 13f, FontStyle.Bold);
      this.lblTitle.Location = new Point(81, 18);
      this.lblTitle.Name = "lblTitle";
      this.localizer.SetPropertyName(this.lblTitle, "");
      this.localizer.SetResourceName(this.lblTitle, "Title");
      this.lblTitle.RightToLeft = RightToLeft.Inherit;
      this.lblTitle.Size = new Size(79, 22);
      this.lblTitle.TabIndex = 14;
      // 
      // localizer
      // 
      this.localizer.ResourcePrefix = "EmailFilesProfileWizard_";
      this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
      // 
      // btnHelp
      // 
      this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnHelp.Location = new Point(355, 249);
      this.btnHelp.Name = "btnHelp";
      this.localizer.SetPropertyName(this.btnHelp, "");
      this.localizer.SetResourceName(this.btnHelp, "Help");
      this.btnHelp.Size = new Size(80, 23);
      this.btnHelp.TabIndex = 5;
      this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
      // 
      // rdbMailboxSingle
      // 
      this.rdbMailboxSingle.AutoSize = true;
      this.rdbMailboxSingle.Checked = true;
      this.rdbMailboxSingle.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
      this.rdbMailboxSingle.Location = new Point(85, 70);
      this.rdbMailboxSingle.Name = "rdbMailboxSingle";
      this.localizer.SetPropertyName(this.rdbMailboxSingle, "");
      this.localizer.SetResourceName(this.rdbMailboxSingle, "MailboxSingle");
      this.rdbMailboxSingle.Size = new Size(121, 17);
      this.rdbMailboxSingle.TabIndex = 0;
      this.rdbMailboxSingle.TabStop = true;
      // 
      // lblMailboxSingleDesc
      // 
      this.lblMailboxSingleDesc.AutoSize = true;
      this.lblMailboxSingleDesc.Location = new Point(114, 90);
      this.lblMailboxSingleDesc.Name = "lblMailboxSingleDesc";
      this.localizer.SetPropertyName(this.lblMailboxSingleDesc, "");
      this.localizer.SetResourceName(this.lblMailboxSingleDesc, "MailboxSingleDesc");
      this.lblMailboxSingleDesc.Size = new Size(110, 13);
      this.lblMailboxSingleDesc.TabIndex = 20;
      // 
      // lblMailboxMultipleDesc
      // 
      this.lblMailboxMultipleDesc.Location = new Point(114, 136);
      this.lblMailboxMultipleDesc.Name = "lblMailboxMultipleDesc";
      this.localizer.SetPropertyName(this.lblMailboxMultipleDesc, "");
      this.localizer.SetResourceName(this.lblMailboxMultipleDesc, "MailboxMultipleDesc");
      this.lblMailboxMultipleDesc.Size = new Size(321, 39);
      this.lblMailboxMultipleDesc.TabIndex = 22;
      // 
      // rdbMailboxMultiple
      // 
      this.rdbMailboxMultiple.AutoSize = true;
      this.rdbMailboxMultiple.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
      this.rdbMailboxMultiple.Location = new Point(85, 116);
      this.rdbMailboxMultiple.Name = "rdbMailboxMultiple";
      this.localizer.SetPropertyName(this.rdbMailboxMultiple, "");
      this.localizer.SetResourceName(this.rdbMailboxMultiple, "MailboxMultiple");
      this.rdbMailboxMultiple.Size = new Size(132, 17);
      this.rdbMailboxMultiple.TabIndex = 1;
      // 
      // lblMailboxExportDesc
      // 
      this.lblMailboxExportDesc.Location = new Point(114, 198);
      this.lblMailboxExportDesc.Name = "lblMailboxExportDesc";
      this.localizer.SetPropertyName(this.lblMailboxExportDesc, "");
      this.localizer.SetResourceName(this.lblMailboxExportDesc, "MailboxExportDesc");
      this.lblMailboxExportDesc.Size = new Size(321, 39);
      this.lblMailboxExportDesc.TabIndex = 24;
      // 
      // rdbMailboxExport
      // 
      this.rdbMailboxExport.AutoSize = true;
      this.rdbMailboxExport.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
      this.rdbMailboxExport.Location = new Point(85, 178);
      this.rdbMailboxExport.Name = "rdbMailboxExport";
      this.localizer.SetPropertyName(this.rdbMailboxExport, "");
      this.localizer.SetResourceName(this.rdbMailboxExport, "MailboxExport");
      this.rdbMailboxExport.Size = new Size(124, 17);
      this.rdbMailboxExport.TabIndex = 2;
      // 
      // EmailFilesProfileWizardDialog
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new SizeF(96f, 96f);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = SystemColors.Control;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size(450, 285);
      this.Controls.Add(this.lblMailboxExportDesc);
      this.Controls.Add(this.rdbMailboxExport);
      this.Controls.Add(this.lblMailboxMultipleDesc);
      this.Controls.Add(this.rdbMailboxMultiple);
      this.Controls.Add(this.lblMailboxSingleDesc);
      this.Controls.Add(this.rdbMailboxSingle);
      this.Controls.Add(this.btnHelp);
      this.Controls.Add(this.lblTitle);
      this.Controls.Add(this.picture);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "EmailFilesProfileWizardDialog";
      this.Padding = new Padding(10);
      this.localizer.SetPropertyName(this, "");
      this.localizer.SetResourceName(this, "Title");
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = FormStartPosition.CenterParent;
      ((ISupportInitialize)this.picture).EndInit();
      ((ISupportInitialize)this.localizer).EndInit();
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
    private MSLabel lblMailboxSingleDesc;
    private MSLabel lblMailboxMultipleDesc;
    private RadioButton rdbMailboxMultiple;
    private MSLabel lblMailboxExportDesc;
    private RadioButton rdbMailboxExport;
  }
}
