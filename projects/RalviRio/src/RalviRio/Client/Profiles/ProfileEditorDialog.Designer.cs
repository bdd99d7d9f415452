namespace RalviRio.Client.Profiles
{
	partial class ProfileEditorDialog
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnBack = new RalviRio.Controls.MSButton();
			this.btnNext = new RalviRio.Controls.MSButton();
			this.wizard = new RalviRio.Controls.WizardPanel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.lblTitle = new RalviRio.Controls.MSLabel();
			this.lblPageTitle = new RalviRio.Controls.GroupLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.btnHelp = new RalviRio.Controls.MSButton();
			this.btnCancel = new RalviRio.Controls.MSButton();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// btnBack
			// 
			this.btnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnBack.Location = new System.Drawing.Point(213, 238);
			this.btnBack.Name = "btnBack";
			this.localizer.SetPropertyName(this.btnBack, "Text");
			this.localizer.SetResourceName(this.btnBack, "Back");
			this.btnBack.Size = new System.Drawing.Size(80, 23);
			this.btnBack.TabIndex = 4;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnNext
			// 
			this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnNext.Location = new System.Drawing.Point(294, 238);
			this.btnNext.Name = "btnNext";
			this.localizer.SetPropertyName(this.btnNext, "Text");
			this.localizer.SetResourceName(this.btnNext, "");
			this.btnNext.Size = new System.Drawing.Size(80, 23);
			this.btnNext.TabIndex = 1;
			this.btnNext.Text = "[Next/Finish]";
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// wizard
			// 
			this.wizard.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.wizard.Location = new System.Drawing.Point(85, 83);
			this.wizard.Name = "wizard";
			this.localizer.SetPropertyName(this.wizard, "Text");
			this.localizer.SetResourceName(this.wizard, "");
			this.wizard.Size = new System.Drawing.Size(380, 131);
			this.wizard.TabIndex = 0;
			// 
			// picture
			// 
			this.picture.Location = new System.Drawing.Point(13, 13);
			this.picture.Name = "picture";
			this.localizer.SetPropertyName(this.picture, "Image");
			this.localizer.SetResourceName(this.picture, "");
			this.picture.Size = new System.Drawing.Size(48, 48);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// lblTitle
			// 
			this.lblTitle.AutoEllipsis = true;
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(81, 18);
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName(this.lblTitle, "Text");
			this.localizer.SetResourceName(this.lblTitle, "");
			this.lblTitle.Size = new System.Drawing.Size(384, 22);
			this.lblTitle.TabIndex = 14;
			this.lblTitle.Text = "[Title]";
			// 
			// lblPageTitle
			// 
			this.lblPageTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblPageTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.lblPageTitle.Location = new System.Drawing.Point(85, 56);
			this.lblPageTitle.Name = "lblPageTitle";
			this.localizer.SetPropertyName(this.lblPageTitle, "Text");
			this.localizer.SetResourceName(this.lblPageTitle, "");
			this.lblPageTitle.Size = new System.Drawing.Size(380, 20);
			this.lblPageTitle.TabIndex = 18;
			this.lblPageTitle.Text = "[PageTitle]";
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ImportProfileEditorDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnHelp.Location = new System.Drawing.Point(385, 238);
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName(this.btnHelp, "Text");
			this.localizer.SetResourceName(this.btnHelp, "Help");
			this.btnHelp.Size = new System.Drawing.Size(80, 23);
			this.btnHelp.TabIndex = 2;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(85, 238);
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName(this.btnCancel, "Text");
			this.localizer.SetResourceName(this.btnCancel, "Cancel");
			this.btnCancel.Size = new System.Drawing.Size(80, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// ProfileEditorDialog
			// 
			this.AcceptButton = this.btnNext;
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(480, 274);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.lblPageTitle);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.wizard);
			this.Controls.Add(this.btnBack);
			this.Controls.Add(this.btnNext);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProfileEditorDialog";
			this.Padding = new System.Windows.Forms.Padding(10);
			this.localizer.SetPropertyName(this, "Text");
			this.localizer.SetResourceName(this, "");
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "<Title>";
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private RalviRio.Controls.MSButton btnBack;
		private RalviRio.Controls.MSButton btnNext;
		private RalviRio.Controls.WizardPanel wizard;
		private System.Windows.Forms.PictureBox picture;
		private RalviRio.Controls.MSLabel lblTitle;
		private RalviRio.Controls.GroupLabel lblPageTitle;
		private ResourceLocalizer localizer;
		private RalviRio.Controls.MSButton btnHelp;
		private RalviRio.Controls.MSButton btnCancel;
	}
}
