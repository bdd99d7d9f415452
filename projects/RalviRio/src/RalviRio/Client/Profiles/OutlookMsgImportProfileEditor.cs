/*
 * Edits a job that imports Outlook message files from a folder. ReadFromProfile fills the folder
 * path and the recurse flag from an OutlookMsgImportSource. WriteToProfile stores them back and
 * requires a path, and DoFinalCheck checks the path again. Every text change in the folder box,
 * whether typed or set by the Browse dialog, suggests a job name built from the connector's
 * display name and the folder's name.
 */
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	[HelpTopic( "arch_filesystem" )]
	public class OutlookMsgImportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		private IContainer components;
		private MSTextBox edtDirectory;
		private MSLabel lblDirectory;
		private MSButton btnBrowse;
		private MSCheckBox chkRecurse;
		private ResourceLocalizer localizer;

		public OutlookMsgImportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );

			BrowserLauncher.AutoCompleteDirectories( edtDirectory );
		}

		public override void ReadFromProfile( Profile2 profile )
		{
			base.ReadFromProfile( profile );

			OutlookMsgImportSource outlookMsgImportProfile = (OutlookMsgImportSource)profile;
			edtDirectory.Text = outlookMsgImportProfile.Path;
			chkRecurse.Checked = outlookMsgImportProfile.Recurse;
			// Suggests the display name plus the folder name, as edtDirectory_TextChanged does
			// whenever the box text changes.
			edtDirectory_TextChanged( edtDirectory, System.EventArgs.Empty );
		}

		public override void WriteToProfile( Profile2 profile )
		{
			base.WriteToProfile( profile );

			OutlookMsgImportSource outlookMsgImportProfile = (OutlookMsgImportSource)profile;
			outlookMsgImportProfile.Path = NormStr( edtDirectory.Text );
			outlookMsgImportProfile.Recurse = chkRecurse.Checked;

			Validate( outlookMsgImportProfile.Path != null, edtDirectory );
		}

		public bool DoFinalCheck()
		{
			return ShowInvalidPathInputReaction( edtDirectory );
		}

		private void btnBrowse_Click( object sender, System.EventArgs e )
		{
			using ( FolderBrowserDialog dialog = new FolderBrowserDialog() )
			{
				if ( dialog.ShowDialog( this ) == DialogResult.OK )
				{
					// Setting Text raises TextChanged, so a chosen folder also updates the
					// suggested name, while Cancel leaves the box unchanged.
					edtDirectory.Text = dialog.SelectedPath;
				}
			}
		}

		private void edtDirectory_TextChanged( object sender, System.EventArgs e )
		{
			string path = NormStr( edtDirectory.Text );
			string name = PathHelper.SafeGetFileName( path );
			// A null file name falls back to the whole path, and an empty one drops the suffix.
			// With name "Inbox" the suggestion is the display name plus " Inbox", and with no name
			// it is the display name alone.
			if ( name == null ) { name = path; }
			if ( name == string.Empty ) { name = null; }
			string suggestedName = new OutlookMsgImportConnector().GetDisplayName();
			if ( name != null ) { suggestedName += " " + name; }
			SuggestProfileName( suggestedName );
		}

		private void edtDirectory_KeyPress( object sender, KeyPressEventArgs e )
		{
			// Runs on every keystroke, before the character reaches the box.
			CheckValidInputChar( e );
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
			this.edtDirectory = new MSTextBox();
			this.lblDirectory = new MSLabel();
			this.btnBrowse = new MSButton();
			this.chkRecurse = new MSCheckBox();
			this.localizer = new ResourceLocalizer( this.components );
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// edtDirectory
			// 
			this.edtDirectory.Location = new System.Drawing.Point( 85, 1 );
			this.edtDirectory.Name = "edtDirectory";
			this.localizer.SetPropertyName( this.edtDirectory, "" );
			this.localizer.SetResourceName( this.edtDirectory, "" );
			this.edtDirectory.Size = new System.Drawing.Size( 194, 21 );
			this.edtDirectory.TabIndex = 0;
			this.edtDirectory.TextChanged += new System.EventHandler( this.edtDirectory_TextChanged );
			this.edtDirectory.KeyPress += new KeyPressEventHandler( this.edtDirectory_KeyPress );
			// 
			// lblDirectory
			// 
			this.lblDirectory.AutoSize = true;
			this.lblDirectory.Location = new System.Drawing.Point( 0, 4 );
			this.lblDirectory.Name = "lblDirectory";
			this.localizer.SetPropertyName( this.lblDirectory, "" );
			this.localizer.SetResourceName( this.lblDirectory, "Folder" );
			this.lblDirectory.Size = new System.Drawing.Size( 53, 13 );
			this.lblDirectory.TabIndex = 43;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point( 285, 0 );
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName( this.btnBrowse, "" );
			this.localizer.SetResourceName( this.btnBrowse, "Browse" );
			this.btnBrowse.Size = new System.Drawing.Size( 92, 23 );
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Click += new System.EventHandler( this.btnBrowse_Click );
			// 
			// chkRecurse
			// 
			this.chkRecurse.AutoSize = true;
			this.chkRecurse.Location = new System.Drawing.Point( 85, 27 );
			this.chkRecurse.Name = "chkRecurse";
			this.localizer.SetPropertyName( this.chkRecurse, "" );
			this.localizer.SetResourceName( this.chkRecurse, "Recurse" );
			this.chkRecurse.Size = new System.Drawing.Size( 81, 17 );
			this.chkRecurse.TabIndex = 2;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "OutlookMsgImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// OutlookMsgImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add( this.chkRecurse );
			this.Controls.Add( this.btnBrowse );
			this.Controls.Add( this.edtDirectory );
			this.Controls.Add( this.lblDirectory );
			this.Name = "OutlookMsgImportProfileEditor";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 380, 60 );
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
