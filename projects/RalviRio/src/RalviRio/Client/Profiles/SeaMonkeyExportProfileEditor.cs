/*
 * Edits a job that exports archived mail into a SeaMonkey profile. The constructor fills the
 * profile list once from ThunderbirdProfiles.GetSeaMonkeyProfiles. ReadFromProfile shows the
 * stored profile or falls back to the first listed one, and WriteToProfile saves the combo text
 * and the folder-structure flag. The combo also accepts typed or browsed folder paths, and each
 * selection change suggests a job name from WebMailConnector's display name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class SeaMonkeyExportProfileEditor : ProfileEditorBase
	{
		private IContainer components;
		private MSComboBox cmbProfile;
		private GroupLabel lblExportTarget;
		private MSLabel lblProfile;
		private ResourceLocalizer localizer;
		private MSButton btnBrowse;
		private MSCheckBox chkRetainFolder;
		private GroupLabel lblRetainFolder;
		private MSPictureBox pictureBoxFolder;

		public SeaMonkeyExportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );

			cmbProfile.Items.Clear();
			try
			{
				List<string> seaMonkeyProfiles = new List<string>();

				Dictionary<string, string> seaMonkeyFoundProfiles = ThunderbirdProfiles.GetSeaMonkeyProfiles();

				// Only the dictionary keys are listed, sorted. If the lookup or the sort throws,
				// AddRange is never reached and the list stays empty, but typing and browsing
				// still work.
				if ( seaMonkeyFoundProfiles != null ) { seaMonkeyProfiles.AddRange( seaMonkeyFoundProfiles.Keys ); seaMonkeyProfiles.Sort(); }
				cmbProfile.Items.AddRange( seaMonkeyProfiles.ToArray() );
			}
			catch
			{
			}
		}

		public override void ReadFromProfile( Profile2 profile )
		{
			base.ReadFromProfile(profile);

			SeaMonkeyExportProfile exportProfile = (SeaMonkeyExportProfile)profile;

			cmbProfile.Text = exportProfile.SeaMonkeyProfile;
			if (string.IsNullOrEmpty(cmbProfile.Text))
			{
				if (cmbProfile.Items.Count > 0)
				{
					// With keys "work" and "default", sorting puts "default" first, so it is
					// selected when the job stores no profile.
					cmbProfile.SelectedIndex = 0;
				}
			}

			chkRetainFolder.Checked = exportProfile.RetainFolderStructure;

			// Runs unconditionally, so the suggestion follows the stored text even when no
			// selection change fired.
			DoSuggestProfileName();
		}

		public override void WriteToProfile( Profile2 profile )
		{
			base.WriteToProfile(profile);

			SeaMonkeyExportProfile exportProfile = (SeaMonkeyExportProfile)profile;

			// Stored as typed, without NormStr, unlike the text used for the name suggestion.
			exportProfile.SeaMonkeyProfile = cmbProfile.Text;
			exportProfile.RetainFolderStructure = chkRetainFolder.Checked;

			Validate( NormStr( exportProfile.SeaMonkeyProfile ) != null, cmbProfile );
		}

		private void DoSuggestProfileName()
		{
			string profileName = NormStr( cmbProfile.Text );
			// When NormStr gives null, only the display name is suggested; "default" gives that
			// name followed by " default".
			if ( profileName == null ) { SuggestProfileName( new WebMailConnector().GetDisplayName() ); return; }
			SuggestProfileName( new WebMailConnector().GetDisplayName() + " " + profileName );
		}

		private void btnBrowse_Click( object sender, System.EventArgs e )
		{
			using ( FolderBrowserDialog folderDialog = new FolderBrowserDialog() )
			{
				if ( folderDialog.ShowDialog( this ) == DialogResult.OK )
				{
					// A chosen folder path replaces the combo text, so the target can be a path
					// rather than a listed profile name.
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
			this.btnBrowse = new MSButton();
			this.lblExportTarget = new GroupLabel();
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
			this.cmbProfile.DropDownWidth = 206;
			this.cmbProfile.Location = new System.Drawing.Point( 85, 31 );
			this.cmbProfile.Name = "cmbProfile";
			this.localizer.SetPropertyName( this.cmbProfile, "" );
			this.localizer.SetResourceName( this.cmbProfile, "" );
			this.cmbProfile.Size = new System.Drawing.Size( 206, 21 );
			this.cmbProfile.TabIndex = 0;
			this.cmbProfile.SelectedIndexChanged += new System.EventHandler( this.cmbProfile_SelectedIndexChanged );
			// 
			// lblProfile
			// 
			this.lblProfile.AutoSize = true;
			this.lblProfile.Location = new System.Drawing.Point( 15, 34 );
			this.lblProfile.Name = "lblProfile";
			this.localizer.SetPropertyName( this.lblProfile, "" );
			this.localizer.SetResourceName( this.lblProfile, "Profile" );
			this.lblProfile.Size = new System.Drawing.Size( 53, 13 );
			this.lblProfile.TabIndex = 26;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "SeaMonkeyExportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point( 300, 30 );
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName( this.btnBrowse, "" );
			this.localizer.SetResourceName( this.btnBrowse, "Browse" );
			this.btnBrowse.Size = new System.Drawing.Size( 80, 23 );
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Click += new System.EventHandler( this.btnBrowse_Click );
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
			// chkRetainFolder
			// 
			this.chkRetainFolder.AutoSize = true;
			this.chkRetainFolder.Location = new System.Drawing.Point( 36, 121 );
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
			this.lblRetainFolder.Location = new System.Drawing.Point( 0, 88 );
			this.lblRetainFolder.Name = "lblRetainFolder";
			this.localizer.SetPropertyName( this.lblRetainFolder, "" );
			this.localizer.SetResourceName( this.lblRetainFolder, "Folders" );
			this.lblRetainFolder.Size = new System.Drawing.Size( 380, 23 );
			this.lblRetainFolder.TabIndex = 12;
			// 
			// pictureBoxFolder
			// 
			this.pictureBoxFolder.Image = RalviRio.Resources.Icons.Folder16;
			this.pictureBoxFolder.Location = new System.Drawing.Point( 13, 121 );
			this.pictureBoxFolder.Name = "pictureBoxFolder";
			this.localizer.SetPropertyName( this.pictureBoxFolder, "" );
			this.localizer.SetResourceName( this.pictureBoxFolder, "" );
			this.pictureBoxFolder.Size = new System.Drawing.Size( 17, 15 );
			this.pictureBoxFolder.SizeMode = PictureBoxSizeMode.Zoom;
			this.pictureBoxFolder.TabIndex = 12;
			this.pictureBoxFolder.TabStop = false;
			// 
			// SeaMonkeyExportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add( this.btnBrowse );
			this.Controls.Add( this.lblExportTarget );
			this.Controls.Add( this.lblProfile );
			this.Controls.Add( this.cmbProfile );
			this.Controls.Add( this.chkRetainFolder );
			this.Controls.Add( this.lblRetainFolder );
			this.Controls.Add( this.pictureBoxFolder );
			this.Name = "SeaMonkeyExportProfileEditor";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 380, 180 );
			((ISupportInitialize)this.localizer).EndInit();
			((ISupportInitialize)this.pictureBoxFolder).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
