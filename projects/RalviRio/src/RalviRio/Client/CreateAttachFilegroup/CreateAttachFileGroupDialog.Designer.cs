namespace RalviRio.Client.CreateAttachFilegroup
{
	partial class CreateAttachFileGroupDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnBack = new global::RalviRio.Controls.MSButton();
			this.picture = new System.Windows.Forms.PictureBox();
			this.lblTitle = new global::RalviRio.Controls.MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.btnHelp = new global::RalviRio.Controls.MSButton();
			this.btnCancel = new global::RalviRio.Controls.MSButton();
			this.wizard = new global::RalviRio.Controls.WizardPanel();
			this.btnNext = new global::RalviRio.Controls.MSButton();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBack.Location = new System.Drawing.Point(283, 202);
			this.btnBack.Name = "btnBack";
			this.localizer.SetPropertyName(this.btnBack, "");
			this.localizer.SetResourceName(this.btnBack, "Back");
			this.btnBack.Size = new System.Drawing.Size(80, 23);
			this.btnBack.TabIndex = 3;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// picture
			// 
			this.picture.Image = global::RalviRio.Resources.Icons.DataNew48;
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
			this.localizer.SetResourceName(this.lblTitle, "");
			this.lblTitle.Size = new System.Drawing.Size(65, 22);
			this.lblTitle.TabIndex = 14;
			this.lblTitle.Text = "[Title]";
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "CAFGDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.CreateAttachFilegroup.UI";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(455, 202);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 5;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(85, 202);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 6;
			// 
			// wizard
			// 
			this.wizard.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.wizard.Location = new System.Drawing.Point(85, 62);
			this.wizard.Name = "wizard";
			this.localizer.SetPropertyName(this.wizard, "");
			this.localizer.SetResourceName(this.wizard, "");
			this.wizard.Size = new System.Drawing.Size(450, 126);
			this.wizard.TabIndex = 1;
			// 
			// btnNext
			// 
			this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNext.Location = new System.Drawing.Point(369, 202);
			this.btnNext.Name = "btnNext";
			this.localizer.SetPropertyName(this.btnNext, "");
			this.localizer.SetResourceName(this.btnNext, "Next");
			this.btnNext.Size = new System.Drawing.Size(80, 23);
			this.btnNext.TabIndex = 4;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// CreateAttachFileGroupDialog
			// 
			this.AcceptButton = this.btnNext;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(550, 238);
			this.Controls.Add(this.btnNext);
			this.Controls.Add(this.wizard);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.btnBack);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CreateAttachFileGroupDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "[DialogTitle]";
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private global::RalviRio.Controls.MSButton btnBack;
		private System.Windows.Forms.PictureBox picture;
		private global::RalviRio.Controls.MSLabel lblTitle;
		private ResourceLocalizer localizer;
		private global::RalviRio.Controls.MSButton btnHelp;
		private global::RalviRio.Controls.MSButton btnCancel;
		private global::RalviRio.Controls.WizardPanel wizard;
		private global::RalviRio.Controls.MSButton btnNext;
	}
}
