using RalviRio.Controls;

namespace RalviRio.Client.AdminTools
{
	partial class JobSchedulerDialog
	{
		private System.ComponentModel.IContainer components;
		private FormLocalizer localizer;
		private System.Windows.Forms.Panel pnlButtons;
		private MSButton btnCancel;
		private MSLabel lblTitle;
		private System.Windows.Forms.PictureBox picture;
		private System.Windows.Forms.Panel pnlTitle;
		private System.Windows.Forms.Panel pnlEditorHost;
		private MSButton btnOk;
		private System.Windows.Forms.Panel pnlScheduleHost;
		private MSButton btnHelp;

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
			this.localizer = new FormLocalizer(this.components);
			this.pnlButtons = new System.Windows.Forms.Panel();
			this.btnHelp = new MSButton();
			this.btnOk = new MSButton();
			this.btnCancel = new MSButton();
			this.lblTitle = new MSLabel();
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.pnlEditorHost = new System.Windows.Forms.Panel();
			this.pnlScheduleHost = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.pnlButtons.SuspendLayout();
			this.pnlTitle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "JobSchedulerDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// pnlButtons
			// 
			this.pnlButtons.Controls.Add(this.btnHelp);
			this.pnlButtons.Controls.Add(this.btnOk);
			this.pnlButtons.Controls.Add(this.btnCancel);
			this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlButtons.Location = new System.Drawing.Point(0, 431);
			this.pnlButtons.Name = "pnlButtons";
			this.localizer.SetPropertyName(this.pnlButtons, "");
			this.localizer.SetResourceName(this.pnlButtons, "");
			this.pnlButtons.Size = new System.Drawing.Size(468, 45);
			this.pnlButtons.TabIndex = 9;
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnHelp.Location = new System.Drawing.Point(376, 10);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "");
			this.localizer.SetResourceName(this.btnHelp, "JobHelp");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 6;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnOk
			// 
			this.btnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnOk.Location = new System.Drawing.Point(204, 10);
			this.btnOk.Name = "btnOk";
			this.localizer.SetPropertyName(this.btnOk, "");
			this.localizer.SetResourceName(this.btnOk, "JobOK");
			this.btnOk.Size = new System.Drawing.Size(80, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(290, 10);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "");
			this.localizer.SetResourceName(this.btnCancel, "JobCancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 1;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(77, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "");
			this.localizer.SetResourceName(this.lblTitle, "");
			this.lblTitle.Size = new System.Drawing.Size(65, 22);
			this.lblTitle.TabIndex = 20;
			this.lblTitle.Text = "[Title]";
			// 
			// pnlTitle
			// 
			this.pnlTitle.Controls.Add(this.picture);
			this.pnlTitle.Controls.Add(this.lblTitle);
			this.pnlTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTitle.Location = new System.Drawing.Point(0, 0);
			this.pnlTitle.Name = "pnlTitle";
			this.localizer.SetPropertyName(this.pnlTitle, "");
			this.localizer.SetResourceName(this.pnlTitle, "");
			this.pnlTitle.Size = new System.Drawing.Size(468, 68);
			this.pnlTitle.TabIndex = 49;
			// 
			// picture
			// 
			this.picture.Image = Resources.Icons.Clock48;
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 19;
			this.picture.TabStop = false;
			// 
			// pnlEditorHost
			// 
			this.pnlEditorHost.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlEditorHost.Location = new System.Drawing.Point(0, 68);
			this.pnlEditorHost.Name = "pnlEditorHost";
			this.localizer.SetPropertyName(this.pnlEditorHost, "");
			this.localizer.SetResourceName(this.pnlEditorHost, "");
			this.pnlEditorHost.Size = new System.Drawing.Size(468, 136);
			this.pnlEditorHost.TabIndex = 0;
			// 
			// pnlScheduleHost
			// 
			this.pnlScheduleHost.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlScheduleHost.Location = new System.Drawing.Point(0, 204);
			this.pnlScheduleHost.Name = "pnlScheduleHost";
			this.localizer.SetPropertyName(this.pnlScheduleHost, "");
			this.localizer.SetResourceName(this.pnlScheduleHost, "");
			this.pnlScheduleHost.Size = new System.Drawing.Size(468, 227);
			this.pnlScheduleHost.TabIndex = 1;
			// 
			// JobSchedulerDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(468, 476);
			this.Controls.Add(this.pnlEditorHost);
			this.Controls.Add(this.pnlScheduleHost);
			this.Controls.Add(this.pnlButtons);
			this.Controls.Add(this.pnlTitle);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "JobSchedulerDialog";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "[Title]";
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.pnlButtons.ResumeLayout(false);
			this.pnlTitle.ResumeLayout(false);
			this.pnlTitle.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
