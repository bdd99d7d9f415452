/*
 * Edits a Thunderbird import profile by choosing a profile name from a sorted list or giving a
 * folder path. The constructor fills the list once. ReadFromProfile loads the stored value, picks
 * the first entry when the stored value is empty, and suggests a profile name. WriteToProfile
 * stores the combo text back and validates it. Each change of selection refreshes the suggested
 * name.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;
using System.Collections.Generic;

namespace RalviRio.Client.Profiles
{
    [HelpTopic("arch_mailclients")]
	public class ThunderbirdImportProfileEditor : ProfileEditorBase
	{
		private System.ComponentModel.IContainer components;
		private MSComboBox cmbProfile;
		private MSLabel lblProfile;
		private ResourceLocalizer localizer;
		private MSButton btnBrowse;

		public ThunderbirdImportProfileEditor()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// This runs after InitializeComponent because the localizer can only apply texts once
			// the controls exist.
			this.localizer.Execute(this.GetType().Assembly);
			cmbProfile.Items.Clear();
			// Any exception while reading profiles leaves the list empty, and the editor still
			// opens so the user can browse or type a path.
			try
			{
				var items = new List<string>();
				// A null result skips the list. The keys are sorted so the first entry, used as
				// the default in ReadFromProfile, does not depend on enumeration order.
				var profiles = ThunderbirdProfiles.GetThunderbirdProfiles();
				if (profiles != null)
				{
					items.AddRange(profiles.Keys);
					items.Sort();
				}
				cmbProfile.Items.AddRange(items.ToArray());

			}
			catch
			{
				//do not import profiles
			}
		}



		#region ProfileEditorBase Members

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			ThunderbirdImportProfile item = (ThunderbirdImportProfile)profile;

			cmbProfile.Text = item.ThunderbirdProfile;
			// Setting SelectedIndex from -1 to 0 raises SelectedIndexChanged. The explicit call
			// below also covers the case where the index does not change.
			if (string.IsNullOrEmpty(cmbProfile.Text) && cmbProfile.Items.Count > 0)
				cmbProfile.SelectedIndex = 0;
			DoSuggestProfileName();
		}



		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			ThunderbirdImportProfile item = (ThunderbirdImportProfile)profile;
			item.ThunderbirdProfile = cmbProfile.Text;
			Validate(NormStr(item.ThunderbirdProfile) != null, this.cmbProfile);
		}

		#endregion

		/// <summary>
		/// Appends the normalized profile text after the display name, separated by one space. For
		/// example, display name D and profile abc give "D abc". A null result from NormStr gives
		/// just D.
		/// </summary>
		private void DoSuggestProfileName()
		{
			string profile = NormStr(cmbProfile.Text);

			if (profile == null)
			{
				SuggestProfileName((new LocalMailClientConnector()).GetDisplayName());
			}
			else
			{
				SuggestProfileName((new LocalMailClientConnector()).GetDisplayName() + " " + profile);
			}
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			// The using block disposes the dialog after use. Only an OK result overwrites the
			// combo text.
			using (var dlgBrowse = new FolderBrowserDialog())
			{
				dlgBrowse.ShowNewFolderButton = false;
				DialogResult result = dlgBrowse.ShowDialog(this);
				if (result == DialogResult.OK)
				{
					cmbProfile.Text = dlgBrowse.SelectedPath;
				}
			}
		}

		private void cmbProfile_SelectedIndexChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		#region Component Designer generated code
		/// <summary>
		/// Disposing components also disposes the localizer, which was created inside that
		/// container.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// This method is required for Windows.Forms Designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cmbProfile = new MSComboBox();
			this.lblProfile = new MSLabel();
			this.localizer = new ResourceLocalizer(this.components);
			this.btnBrowse = new MSButton();
			LocalizedComponent textLocalizer = new LocalizedComponent(this.components);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// cmbProfile
			// 
			this.cmbProfile.AutoCompleteMode = AutoCompleteMode.Suggest;
			this.cmbProfile.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
			this.cmbProfile.DropDownWidth = 206;
			this.cmbProfile.Location = new System.Drawing.Point(85, 1);
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName(this.cmbProfile, "");
			this.localizer.SetResourceName(this.cmbProfile, "");
			this.cmbProfile.Size = new System.Drawing.Size(206, 21);
			this.cmbProfile.TabIndex = 0;
			this.cmbProfile.SelectedIndexChanged += new System.EventHandler(this.cmbProfile_SelectedIndexChanged);
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point(0, 4);
			this.lblProfile.Name = "lblProfile";
			this.localizer.SetPropertyName(this.lblProfile, "");
			this.localizer.SetResourceName(this.lblProfile, "Profile");
			this.lblProfile.Size = new System.Drawing.Size(53, 13);
			this.lblProfile.TabIndex = 26;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ThunderbirdImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// btnBrowse
			// 
			this.btnBrowse.BackColor = System.Drawing.SystemColors.Control;
			this.btnBrowse.Location = new System.Drawing.Point(300, 0);
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName(this.btnBrowse, "");
			this.localizer.SetResourceName(this.btnBrowse, "Browse");
			this.btnBrowse.Size = new System.Drawing.Size(80, 23);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// textLocalizer
			// 
			this.localizer.SetPropertyName(textLocalizer, "");
			this.localizer.SetResourceName(textLocalizer, "");
			// 
			// ThunderbirdImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.lblProfile);
			this.Controls.Add(this.cmbProfile);
			this.Name = "ThunderbirdImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 30);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
}
