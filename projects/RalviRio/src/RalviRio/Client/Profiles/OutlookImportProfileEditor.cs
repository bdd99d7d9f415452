using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common;
using RalviRio.Common.Dialogs;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	[HelpTopic("arch_mailclients")]
	public class OutlookImportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		private String							defaultProfileName;
		private System.ComponentModel.IContainer components;
#pragma warning disable 169, 169, 649, 649, 649
		private ResourceLocalizer				localizer;
		private MSComboBox cmbProfile;
		private MSButton btnPSTFileNameBrowse;
		private MSRadioButton rdbAuto;
		private MSTextBox edtPSTFileName;
		private MSRadioButton rdbPST;
		private MSLabel lblPSTPassword;
		private MSTextBox edtPSTPassword;
		private MSLabel lblProfile;
		private MSLabel lblPSTFileName;
#pragma warning restore 169, 169, 649, 649, 649

		public OutlookImportProfileEditor()
		{
#if DEBUG
			if (this.DesignMode) return;
#endif

			InitializeComponent();

			localizer.Execute(this.GetType().Assembly);

			cmbProfile.Items.Clear();

			try
			{
				this.cmbProfile.Items.AddRange(OutlookInstallation.GetOutlookProfiles(out defaultProfileName));
			}
			catch (Exception) { ; }

			BrowserLauncher.AutoCompleteFiles(edtPSTFileName);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);

			OutlookProfileSettings outlookProfile = (OutlookProfileSettings)profile;

			if (outlookProfile.OutlookProfile != null && outlookProfile.OutlookProfile.Contains(@"\"))
			{
				rdbPST.Checked = true;
				cmbProfile.Text = null;
				edtPSTFileName.Text = (outlookProfile.OutlookProfile != @"\" ? outlookProfile.OutlookProfile : null);
				edtPSTPassword.Text = outlookProfile.Password;
			}
			else
			{
				rdbAuto.Checked = true;
				cmbProfile.Text = outlookProfile.OutlookProfile ?? defaultProfileName;
				edtPSTFileName.Text = null;
				edtPSTPassword.Text = null;
			}

			SuggestProfileName(new OutlookConnector().GetDisplayName());

			UpdateUI();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);

			OutlookProfileSettings outlookProfile = (OutlookProfileSettings)profile;

			if (rdbPST.Checked)
			{
				outlookProfile.OutlookProfile = NormStr(edtPSTFileName.Text);
				outlookProfile.Password = NormPasswordStr(edtPSTPassword.Text);
			}
			else
			{
				outlookProfile.OutlookProfile = NormStr(cmbProfile.Text);
				outlookProfile.Password = null;
			}

			if (rdbPST.Checked)
			{
				Validate(true, cmbProfile);
				Validate(outlookProfile.OutlookProfile != null, edtPSTFileName);
			}
			else
			{
				Validate(outlookProfile.OutlookProfile != null, cmbProfile);
				Validate(true, edtPSTFileName);
			}
		}

		public bool DoFinalCheck()
		{
			return !rdbPST.Checked || (ShowInvalidFilePathInputReaction(edtPSTFileName, "pst"));
		}

		private void UpdateUI()
		{
			bool enabled = rdbPST.Checked;

			cmbProfile.Enabled = !enabled;
			if (enabled)
			{
				cmbProfile.Text = null;
			}

			edtPSTFileName.Enabled = enabled;
			btnPSTFileNameBrowse.Enabled = enabled;
			if (!enabled)
			{
				edtPSTFileName.Text = null;
			}

			lblPSTPassword.Visible = enabled;
			edtPSTPassword.Visible = enabled;
			if (!enabled)
			{
				edtPSTPassword.Text = null;
			}

			ResetBackColor(cmbProfile);
			ResetBackColor(edtPSTFileName);
			ResetBackColor(edtPSTPassword);
		}

		private void ResetBackColor(Control control)
		{
			if (control.Enabled)
			{
				control.BackColor = SystemColors.Window;
			}
			else
			{
				control.BackColor = SystemColors.Control;
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = "Outlook PST";
				dlg.Filter = "Outlook PST Files (*.pst)|*.pst";

				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					this.edtPSTFileName.Text = dlg.FileName;
				}
			}
		}

		private void RadioButtonClick(object sender, EventArgs e)
		{
			if (sender == rdbAuto && String.IsNullOrEmpty(cmbProfile.Text) && cmbProfile.Items.Count > 0)
			{
				cmbProfile.SelectedIndex = 0;
			}

			UpdateUI();
		}

		private void edtPSTFileName_KeyPress(object sender, KeyPressEventArgs e)
		{
			CheckValidInputChar(e);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.localizer = new ResourceLocalizer(this.components);
			this.cmbProfile = new RalviRio.Controls.MSComboBox();
			this.btnPSTFileNameBrowse = new RalviRio.Controls.MSButton();
			this.rdbAuto = new RalviRio.Controls.MSRadioButton();
			this.edtPSTFileName = new RalviRio.Controls.MSTextBox();
			this.rdbPST = new RalviRio.Controls.MSRadioButton();
			this.lblPSTPassword = new RalviRio.Controls.MSLabel();
			this.edtPSTPassword = new RalviRio.Controls.MSTextBox();
			this.lblProfile = new RalviRio.Controls.MSLabel();
			this.lblPSTFileName = new RalviRio.Controls.MSLabel();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "OutlookImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// cmbProfile
			// 
			this.cmbProfile.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.cmbProfile.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
			this.cmbProfile.DropDownWidth = 206;
			this.cmbProfile.Location = new System.Drawing.Point(132, 26);
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName(this.cmbProfile, "");
			this.localizer.SetResourceName(this.cmbProfile, "");
			this.cmbProfile.Size = new System.Drawing.Size(197, 21);
			this.cmbProfile.TabIndex = 0;
			// 
			// btnPSTFileNameBrowse
			// 
			this.btnPSTFileNameBrowse.Location = new System.Drawing.Point(335, 87);
			this.btnPSTFileNameBrowse.Name = "btnPSTFileNameBrowse";
			this.localizer.SetPropertyName(this.btnPSTFileNameBrowse, "");
			this.localizer.SetResourceName(this.btnPSTFileNameBrowse, "");
			this.btnPSTFileNameBrowse.Size = new System.Drawing.Size(30, 23);
			this.btnPSTFileNameBrowse.TabIndex = 2;
			this.btnPSTFileNameBrowse.Text = "...";
			this.btnPSTFileNameBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// rdbAuto
			// 
			this.rdbAuto.AutoSize = true;
			this.rdbAuto.Checked = true;
			this.rdbAuto.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbAuto.Location = new System.Drawing.Point(0, 0);
			this.rdbAuto.Name = "rdbAuto";
			this.localizer.SetPropertyName(this.rdbAuto, "");
			this.localizer.SetResourceName(this.rdbAuto, "Auto");
			this.rdbAuto.Size = new System.Drawing.Size(70, 17);
			this.rdbAuto.TabIndex = 52;
			this.rdbAuto.TabStop = true;
			this.rdbAuto.UseVisualStyleBackColor = true;
			this.rdbAuto.Click += new System.EventHandler(this.RadioButtonClick);
			// 
			// edtPSTFileName
			// 
			this.edtPSTFileName.Location = new System.Drawing.Point(132, 89);
			this.edtPSTFileName.Name = "edtPSTFileName";
			this.localizer.SetPropertyName(this.edtPSTFileName, "");
			this.localizer.SetResourceName(this.edtPSTFileName, "");
			this.edtPSTFileName.Size = new System.Drawing.Size(197, 21);
			this.edtPSTFileName.TabIndex = 1;
			this.edtPSTFileName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtPSTFileName_KeyPress);
			// 
			// rdbPST
			// 
			this.rdbPST.AutoSize = true;
			this.rdbPST.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
			this.rdbPST.Location = new System.Drawing.Point(0, 66);
			this.rdbPST.Name = "rdbPST";
			this.localizer.SetPropertyName(this.rdbPST, "");
			this.localizer.SetResourceName(this.rdbPST, "PST");
			this.rdbPST.Size = new System.Drawing.Size(64, 17);
			this.rdbPST.TabIndex = 54;
			this.rdbPST.UseVisualStyleBackColor = true;
			this.rdbPST.Click += new System.EventHandler(this.RadioButtonClick);
			// 
			// lblPSTPassword
			// 
			this.lblPSTPassword.AutoSize = true;
			this.lblPSTPassword.Location = new System.Drawing.Point(40, 119);
			this.lblPSTPassword.Name = "lblPSTPassword";
			this.localizer.SetPropertyName(this.lblPSTPassword, "");
			this.localizer.SetResourceName(this.lblPSTPassword, "Password");
			this.lblPSTPassword.Size = new System.Drawing.Size(69, 13);
			this.lblPSTPassword.TabIndex = 55;
			// 
			// edtPSTPassword
			// 
			this.edtPSTPassword.Location = new System.Drawing.Point(187, 116);
			this.edtPSTPassword.Name = "edtPSTPassword";
			this.localizer.SetPropertyName(this.edtPSTPassword, "");
			this.localizer.SetResourceName(this.edtPSTPassword, "");
			this.edtPSTPassword.Size = new System.Drawing.Size(142, 21);
			this.edtPSTPassword.TabIndex = 3;
			this.edtPSTPassword.UseSystemPasswordChar = true;
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point(40, 29);
			this.lblProfile.Name = "lblProfile";
			this.localizer.SetPropertyName(this.lblProfile, "");
			this.localizer.SetResourceName(this.lblProfile, "Profile");
			this.lblProfile.Size = new System.Drawing.Size(53, 13);
			this.lblProfile.TabIndex = 56;
			// 
			// lblPSTFileName
			// 
			this.lblPSTFileName.AutoSize = true;
			this.lblPSTFileName.Location = new System.Drawing.Point(40, 92);
			this.lblPSTFileName.Name = "lblPSTFileName";
			this.localizer.SetPropertyName(this.lblPSTFileName, "");
			this.localizer.SetResourceName(this.lblPSTFileName, "PSTFileName");
			this.lblPSTFileName.Size = new System.Drawing.Size(84, 13);
			this.lblPSTFileName.TabIndex = 57;
			// 
			// OutlookImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.cmbProfile);
			this.Controls.Add(this.lblPSTFileName);
			this.Controls.Add(this.lblProfile);
			this.Controls.Add(this.edtPSTPassword);
			this.Controls.Add(this.lblPSTPassword);
			this.Controls.Add(this.rdbPST);
			this.Controls.Add(this.edtPSTFileName);
			this.Controls.Add(this.rdbAuto);
			this.Controls.Add(this.btnPSTFileNameBrowse);
			this.Name = "OutlookImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 150);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
