using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
  partial class GoogleAppsProfileWizardDialog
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
      this.label1 = new MSLabel();
      this.label2 = new MSLabel();
      this.rdbMailboxMultiple = new RadioButton();
      this.msLabel1 = new MSLabel();
      this.rdbMailboxMultiDrop = new RadioButton();
      ((ISupportInitialize)this.picture).BeginInit();
      ((ISupportInitialize)this.localizer).BeginInit();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnOK.Location = new Point(186, 247);
      this.btnOK.Margin = new Padding(3, 12, 3, 3);
      this.btnOK.Name = "btnOK";
      this.localizer.SetPropertyName(this.btnOK, "");
      this.localizer.SetResourceName(this.btnOK, "OK");
      this.btnOK.Size = new Size(80, 23);
      this.btnOK.TabIndex = 4;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Location = new Point(272, 247);
      this.btnCancel.Name = "btnCancel";
      this.localizer.SetPropertyName(this.btnCancel, "");
      this.localizer.SetResourceName(this.btnCancel, "Cancel");
      this.btnCancel.Size = new Size(80, 23);
      this.btnCancel.TabIndex = 5;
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
      this.lblTitle.Margin = new Padding(3, 0, 3, 17);
      this.lblTitle.Name = "lblTitle";
      this.localizer.SetPropertyName(this.lblTitle, "");
      this.localizer.SetResourceName(this.lblTitle, "Title");
      this.lblTitle.RightToLeft = RightToLeft.Inherit;
      this.lblTitle.Size = new Size(79, 22);
      this.lblTitle.TabIndex = 14;
      // 
      // localizer
      // 
      this.localizer.ResourcePrefix = "GoogleAppsProfileWizard_";
      this.localizer.ResourceSource = "RalviRio.Client.ProfileWizards.UI";
      // 
      // btnHelp
      // 
      this.btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.btnHelp.Location = new Point(358, 247);
      this.btnHelp.Name = "btnHelp";
      this.localizer.SetPropertyName(this.btnHelp, "");
      this.localizer.SetResourceName(this.btnHelp, "Help");
      this.btnHelp.Size = new Size(80, 23);
      this.btnHelp.TabIndex = 6;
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
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new Point(114, 90);
      this.label1.Name = "label1";
      this.localizer.SetPropertyName(this.label1, "");
      this.localizer.SetResourceName(this.label1, "MailboxSingleDesc");
      this.label1.Size = new Size(110, 13);
      this.label1.TabIndex = 20;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new Point(114, 136);
      this.label2.Name = "label2";
      this.localizer.SetPropertyName(this.label2, "");
      this.localizer.SetResourceName(this.label2, "MailboxMultipleDesc");
      this.label2.Size = new Size(118, 13);
      this.label2.TabIndex = 22;
      // 
      // rdbMailboxMultiple
      // 
      this.rdbMailboxMultiple.AutoSize = true;
      this.rdbMailboxMultiple.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
      this.rdbMailboxMultiple.Location = new Point(85, 116);
      this.rdbMailboxMultiple.Margin = new Padding(3, 13, 3, 3);
      this.rdbMailboxMultiple.Name = "rdbMailboxMultiple";
      this.localizer.SetPropertyName(this.rdbMailboxMultiple, "");
      this.localizer.SetResourceName(this.rdbMailboxMultiple, "MailboxMultiple");
      this.rdbMailboxMultiple.Size = new Size(132, 17);
      this.rdbMailboxMultiple.TabIndex = 1;
      // 
      // msLabel1
      // 
      this.msLabel1.AutoSize = true;
      this.msLabel1.Location = new Point(114, 182);
      this.msLabel1.Name = "msLabel1";
      this.localizer.SetPropertyName(this.msLabel1, "");
      this.localizer.SetResourceName(this.msLabel1, "MailboxMultidropDesc");
      this.msLabel1.Size = new Size(126, 13);
      this.msLabel1.TabIndex = 24;
      // 
      // rdbMailboxMultiDrop
      // 
      this.rdbMailboxMultiDrop.AutoSize = true;
      this.rdbMailboxMultiDrop.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
      this.rdbMailboxMultiDrop.Location = new Point(85, 162);
      this.rdbMailboxMultiDrop.Margin = new Padding(3, 13, 3, 3);
      this.rdbMailboxMultiDrop.Name = "rdbMailboxMultiDrop";
      this.localizer.SetPropertyName(this.rdbMailboxMultiDrop, "");
      this.localizer.SetResourceName(this.rdbMailboxMultiDrop, "MailboxMultidrop");
      this.rdbMailboxMultiDrop.Size = new Size(141, 17);
      this.rdbMailboxMultiDrop.TabIndex = 23;
      // 
      // GoogleAppsProfileWizardDialog
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new SizeF(96f, 96f);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.BackColor = SystemColors.Control;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new Size(453, 283);
      this.Controls.Add(this.msLabel1);
      this.Controls.Add(this.rdbMailboxMultiDrop);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.rdbMailboxMultiple);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.rdbMailboxSingle);
      this.Controls.Add(this.btnHelp);
      this.Controls.Add(this.lblTitle);
      this.Controls.Add(this.picture);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnCancel);
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "GoogleAppsProfileWizardDialog";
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
    private MSLabel label1;
    private MSLabel label2;
    private RadioButton rdbMailboxMultiple;
    private MSLabel msLabel1;
    private RadioButton rdbMailboxMultiDrop;
  }
}
