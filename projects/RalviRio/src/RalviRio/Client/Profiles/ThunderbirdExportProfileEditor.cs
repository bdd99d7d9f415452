/*
 * Edits a job that exports archived mail into a Thunderbird profile. The constructor lists the
 * profile names found by ThunderbirdProfiles.GetThunderbirdProfiles. ReadFromProfile selects the
 * stored name or, if none is stored, the first sorted entry, and WriteToProfile stores the combo
 * text and the folder-structure flag. Selection changes suggest a job name from
 * LocalMailClientConnector's display name, and Browse lets a folder path stand in for a listed
 * name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class ThunderbirdExportProfileEditor : ProfileEditorBase
	{
		private IContainer components;
		private MSComboBox cmbProfile;
		private MSLabel lblProfile;
		private ResourceLocalizer localizer;
		private MSButton btnBrowse;
		private MSCheckBox chkRetainFolder;
		private GroupLabel lblRetainFolder;
		private GroupLabel lblExportTarget;
		private MSPictureBox pictureBoxFolder;

		public ThunderbirdExportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );

			cmbProfile.Items.Clear();
			try
			{
				List<string> thunderbirdProfiles = new List<string>();

				Dictionary<string, string> thunderbirdFoundProfiles = ThunderbirdProfiles.GetThunderbirdProfiles();

				// The names come from the dictionary keys and are sorted alphabetically. Any
				// exception skips AddRange and leaves the list empty, and the combo still accepts
				// typed text.
				if ( thunderbirdFoundProfiles != null ) { thunderbirdProfiles.AddRange( thunderbirdFoundProfiles.Keys ); thunderbirdProfiles.Sort(); }
				cmbProfile.Items.AddRange( thunderbirdProfiles.ToArray() );
			}
			catch
			{
			}
		}

		public override void ReadFromProfile( Profile2 profile )
		{
			base.ReadFromProfile(profile);

			ThunderbirdExportProfile exportProfile = (ThunderbirdExportProfile)profile;

			cmbProfile.Text = exportProfile.ThunderbirdProfile;
			if (string.IsNullOrEmpty(cmbProfile.Text))
			{
				if (cmbProfile.Items.Count > 0)
				{
					// With found names "work" and "default", "default" is selected because the
					// list was sorted.
					cmbProfile.SelectedIndex = 0;
				}
			}

			chkRetainFolder.Checked = exportProfile.RetainFolderStructure;

			// Called directly because the stored text may not have changed the selection, and then
			// SelectedIndexChanged would not have fired.
			DoSuggestProfileName();
		}

		public override void WriteToProfile( Profile2 profile )
		{
			base.WriteToProfile(profile);

			ThunderbirdExportProfile exportProfile = (ThunderbirdExportProfile)profile;

			// Takes the raw combo text, either a listed profile name or a browsed folder path,
			// without NormStr.
			exportProfile.ThunderbirdProfile = cmbProfile.Text;
			exportProfile.RetainFolderStructure = chkRetainFolder.Checked;

			Validate( NormStr( exportProfile.ThunderbirdProfile ) != null, cmbProfile );
		}

		private void DoSuggestProfileName()
		{
			string profileName = NormStr( cmbProfile.Text );
			// When NormStr gives null, only the display name is suggested; "default" gives the
			// display name plus " default".
			if ( profileName == null ) { SuggestProfileName(new LocalMailClientConnector().GetDisplayName()); return; }
			SuggestProfileName(new LocalMailClientConnector().GetDisplayName() + " " + profileName);
		}

		private void btnBrowse_Click( object sender, System.EventArgs e )
		{
			using ( FolderBrowserDialog folderDialog = new FolderBrowserDialog() )
			{
				if ( folderDialog.ShowDialog( this ) == DialogResult.OK )
				{
					// The selected folder path becomes the combo text, and Cancel leaves the text
					// unchanged.
					cmbProfile.Text = folderDialog.SelectedPath;
				}
			}
		}

		private void cmbProfile_SelectedIndexChanged( object sender, System.EventArgs e )
		{
			DoSuggestProfileName();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new Container();
			this.cmbProfile = new MSComboBox();
			this.lblProfile = new MSLabel();
			this.localizer = new ResourceLocalizer( this.components );
			this.lblExportTarget = new GroupLabel();
			this.btnBrowse = new MSButton();
			this.chkRetainFolder = new MSCheckBox();
			this.lblRetainFolder = new GroupLabel();
			this.pictureBoxFolder = new MSPictureBox();
			((ISupportInitialize)this.localizer).BeginInit();
			((ISupportInitialize)this.pictureBoxFolder).BeginInit();
			this.SuspendLayout();
			// 
			// cmbProfile
			// 
			this.cmbProfile.AutoCompleteMode = AutoCompleteMode.Suggest;
			this.cmbProfile.AutoCompleteSource = AutoCompleteSource.FileSystemDirectories;
			this.cmbProfile.DropDownWidth = 193;
			this.cmbProfile.Location = new System.Drawing.Point( 98, 29 );
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName( this.cmbProfile, "" );
			this.localizer.SetResourceName( this.cmbProfile, "" );
			this.cmbProfile.Size = new System.Drawing.Size( 193, 21 );
			this.cmbProfile.TabIndex = 0;
			this.cmbProfile.SelectedIndexChanged += new System.EventHandler( this.cmbProfile_SelectedIndexChanged );
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point( 13, 29 );
			this.lblProfile.Name = "lblProfile";
			this.localizer.SetPropertyName( this.lblProfile, "" );
			this.localizer.SetResourceName( this.lblProfile, "Profile" );
			this.lblProfile.Size = new System.Drawing.Size( 53, 13 );
			this.lblProfile.TabIndex = 26;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ThunderbirdExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// lblExportTarget
			// 
			this.lblExportTarget.Dock = DockStyle.Top;
			this.lblExportTarget.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.lblExportTarget.Location = new System.Drawing.Point( 0, 0 );
			this.lblExportTarget.Name = "lblExportTarget";
			this.localizer.SetPropertyName( this.lblExportTarget, "" );
			this.localizer.SetResourceName( this.lblExportTarget, "ExportTarget" );
			this.lblExportTarget.Size = new System.Drawing.Size( 380, 23 );
			this.lblExportTarget.TabIndex = 0;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point( 300, 29 );
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName( this.btnBrowse, "" );
			this.localizer.SetResourceName( this.btnBrowse, "Browse" );
			this.btnBrowse.Size = new System.Drawing.Size( 80, 23 );
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Click += new System.EventHandler( this.btnBrowse_Click );
			// 
			// chkRetainFolder
			// 
			this.chkRetainFolder.AutoSize = true;
			this.chkRetainFolder.Location = new System.Drawing.Point( 36, 108 );
			this.chkRetainFolder.Margin = new Padding( 4 );
			this.chkRetainFolder.Name = "chkRetainFolder";
			this.localizer.SetPropertyName( this.chkRetainFolder, "" );
			this.localizer.SetResourceName( this.chkRetainFolder, "RetainFolder" );
			this.chkRetainFolder.Size = new System.Drawing.Size( 103, 17 );
			this.chkRetainFolder.TabIndex = 4;
			// 
			// lblRetainFolder
			// 
			this.lblRetainFolder.Font = new System.Drawing.Font( "Tahoma", 8.25F );
			this.lblRetainFolder.Location = new System.Drawing.Point( 0, 85 );
			this.lblRetainFolder.Name = "lblRetainFolder";
			this.localizer.SetPropertyName( this.lblRetainFolder, "" );
			this.localizer.SetResourceName( this.lblRetainFolder, "Folders" );
			this.lblRetainFolder.Size = new System.Drawing.Size( 380, 23 );
			this.lblRetainFolder.TabIndex = 12;
			// 
			// pictureBoxFolder
			// 
			this.pictureBoxFolder.Image = RalviRio.Resources.Icons.Folder16;
			this.pictureBoxFolder.Location = new System.Drawing.Point( 13, 108 );
			this.pictureBoxFolder.Name = "pictureBoxFolder";
			this.localizer.SetPropertyName( this.pictureBoxFolder, "" );
			this.localizer.SetResourceName( this.pictureBoxFolder, "" );
			this.pictureBoxFolder.Size = new System.Drawing.Size( 17, 15 );
			this.pictureBoxFolder.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBoxFolder.TabIndex = 12;
			this.pictureBoxFolder.TabStop = false;
			// 
			// ThunderbirdExportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add( this.lblExportTarget );
			this.Controls.Add( this.btnBrowse );
			this.Controls.Add( this.lblProfile );
			this.Controls.Add( this.cmbProfile );
			this.Controls.Add( this.chkRetainFolder );
			this.Controls.Add( this.lblRetainFolder );
			this.Controls.Add( this.pictureBoxFolder );
			this.Name = "ThunderbirdExportProfileEditor";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 380, 130 );
			((ISupportInitialize)this.localizer).EndInit();
			((ISupportInitialize)this.pictureBoxFolder).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
