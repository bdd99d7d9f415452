/*
 * A WinForms editor panel that moves the settings of a file-system import profile between its
 * controls and the profile object. ReadFromProfile fills the controls and then recomputes the
 * suggested profile name. WriteToProfile normalizes the extension list, copies the values back and
 * validates the directory. Edits to the directory box keep the suggested name up to date, and the
 * custom-extension box is shown only while its checkbox is ticked.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;

using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	#region ProfileEditor

	[HelpTopic("arch_filesystem")]
	public class FileSystemImportProfileEditor : ProfileEditorBase, IFinalCheck
	{
		public FileSystemImportProfileEditor()
		{
			InitializeComponent();
			this.localizer.Execute( GetType().Assembly );
			BrowserLauncher.AutoCompleteDirectories(edtDirectory);
		}

		public override void ReadFromProfile( Profile2 profile )
		{
			base.ReadFromProfile( profile );
			FileSystemImportProfile p = ( FileSystemImportProfile )profile;
			this.edtDirectory.Text = p.Path;
			this.chkRecurse.Checked = p.Recurse;
			this.chkReadXRalviRioHeaders.Checked = p.ReadXRalviRioHeaders;
			// A null extension list means the option is off. If ticking the box here raises
			// CheckedChanged, that handler may insert the default list, which the next line then
			// overwrites with the profile value.
			this.chkCustomFileExtensions.Checked = p.CustomFileExtensions != null;
			this.edtCustomFileExtensions.Text = p.CustomFileExtensions;
			this.edtCustomFileExtensions.Visible = p.CustomFileExtensions != null;
			this.chkVerifySignature.Checked = p.VerifySignature;
			// Called directly so a name is suggested even when the assigned text equals the
			// current one and TextChanged does not fire.
			edtDirectory_TextChanged( this.edtDirectory, EventArgs.Empty );
		}

		public override void WriteToProfile( Profile2 profile )
		{
			base.WriteToProfile( profile );
			FixupCustomFileExtensions(); // als Sicherheitsnetz, falls der user das Eingabefeld doch nicht verlässt
			FileSystemImportProfile p = ( FileSystemImportProfile )profile;
			p.Path = NormStr( this.edtDirectory.Text );
			p.Recurse = this.chkRecurse.Checked;
			p.ReadXRalviRioHeaders = this.chkReadXRalviRioHeaders.Checked;
			if( this.chkCustomFileExtensions.Checked )
			{
				p.CustomFileExtensions = NormStr( this.edtCustomFileExtensions.Text );
			}
			else
			{
				p.CustomFileExtensions = null;
			}
			p.VerifySignature = chkVerifySignature.Checked;

			// The check passes only when the normalized directory is non-null; edtDirectory is the
			// control tied to a failure.
			Validate( p.Path != null, new Control[] { edtDirectory } );
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					this.edtDirectory.Text = dlg.SelectedPath;
				}
			}
		}

		public bool DoFinalCheck()
		{
			return ShowInvalidPathInputReaction( edtDirectory );
		}

		private void edtDirectory_TextChanged( object sender, EventArgs e )
		{
			string path = NormStr( this.edtDirectory.Text );
			// When the helper returns null, the whole normalized path is used as the folder part.
			string folder = PathHelper.SafeGetFileName( path ) ?? path;
			if( folder == string.Empty )
			{
				folder = null; // sonst entstünde ein Vorschlag mit Leerzeichen am Ende
			}
			// The base name comes from a fresh profile, not the one being edited, and the folder
			// part is appended after one space.
			string suggestion = new FileSystemImportProfile( new RpcProfileAdapter( ClientContext.Current ) ).GetDisplayName();
			if( folder != null )
			{
				suggestion += " " + folder;
			}
			SuggestProfileName( suggestion );
		}

		private void FixupCustomFileExtensions()
		{
			char[] separatorChars = new char[] { '*', '.', ' ', ',', ';', '"', '\'' };
			// Stars, dots, spaces, commas, semicolons and quotes all act as separators, so "*.EML,
			// .Msg;" becomes "eml msg". A dotted entry such as "tar.gz" is split into "tar gz".
			string[] extensions = this.edtCustomFileExtensions.Text.Split( separatorChars, StringSplitOptions.RemoveEmptyEntries );
			StringBuilder sb = new StringBuilder();
			for( int i = 0; i < extensions.Length; i++ )
			{
				if( i != 0 )
				{
					sb.Append( ' ' );
				}
				sb.Append( extensions[ i ].ToLowerInvariant() );
			}
			this.edtCustomFileExtensions.Text = sb.ToString();
		}

		private void edtCustomFileExtensions_Leave( object sender, EventArgs e )
		{
			FixupCustomFileExtensions();
		}

		private void chkCustomFileExtensions_CheckedChanged(object sender, EventArgs e)
		{
			if( chkCustomFileExtensions.Checked )
			{
				if( string.IsNullOrEmpty( edtCustomFileExtensions.Text ) )
				{
					// An empty box gets this default list when the option is ticked. Text that is
					// already there is kept.
					edtCustomFileExtensions.Text = "eml cnm msg";
				}
				edtCustomFileExtensions.Visible = true;
			}
			else
			{
				edtCustomFileExtensions.Visible = false;
			}
		}

		private void edtDirectory_KeyPress( object sender, KeyPressEventArgs e )
		{
			CheckValidInputChar( e );
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form Designer generierter Code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.edtDirectory = new RalviRio.Controls.MSTextBox();
			this.lblDirectory = new RalviRio.Controls.MSLabel();
			this.btnBrowse = new RalviRio.Controls.MSButton();
			this.chkRecurse = new RalviRio.Controls.MSCheckBox();
			this.localizer = new ResourceLocalizer(this.components);
			this.lblReadXRalviRioHeadersDesc = new RalviRio.Controls.MSLabel();
			this.chkReadXRalviRioHeaders = new RalviRio.Controls.MSCheckBox();
			this.chkCustomFileExtensions = new RalviRio.Controls.MSCheckBox();
			this.edtCustomFileExtensions = new RalviRio.Controls.MSTextBox();
			this.chkVerifySignature = new RalviRio.Controls.MSCheckBox();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			// 
			// edtDirectory
			// 
			this.edtDirectory.Location = new System.Drawing.Point(85, 1);
			this.edtDirectory.Name = "edtDirectory";
			this.localizer.SetPropertyName(this.edtDirectory, "");
			this.localizer.SetResourceName(this.edtDirectory, "");
			this.edtDirectory.Size = new System.Drawing.Size(194, 21);
			this.edtDirectory.TabIndex = 1;
			this.edtDirectory.TextChanged += new System.EventHandler(this.edtDirectory_TextChanged);
			this.edtDirectory.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edtDirectory_KeyPress);
			// 
			// lblDirectory
			// 
			this.lblDirectory.AutoSize = true;
			this.lblDirectory.Location = new System.Drawing.Point(0, 4);
			this.lblDirectory.Name = "lblDirectory";
			this.localizer.SetPropertyName(this.lblDirectory, "");
			this.localizer.SetResourceName(this.lblDirectory, "Folder");
			this.lblDirectory.Size = new System.Drawing.Size(53, 13);
			this.lblDirectory.TabIndex = 0;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(285, 0);
			this.btnBrowse.Name = "btnBrowse";
			this.localizer.SetPropertyName(this.btnBrowse, "");
			this.localizer.SetResourceName(this.btnBrowse, "Browse");
			this.btnBrowse.Size = new System.Drawing.Size(92, 23);
			this.btnBrowse.TabIndex = 2;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// chkRecurse
			// 
			this.chkRecurse.AutoSize = true;
			this.chkRecurse.Location = new System.Drawing.Point(85, 27);
			this.chkRecurse.Name = "chkRecurse";
			this.localizer.SetPropertyName(this.chkRecurse, "");
			this.localizer.SetResourceName(this.chkRecurse, "Recurse");
			this.chkRecurse.Size = new System.Drawing.Size(81, 17);
			this.chkRecurse.TabIndex = 3;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "FileSystemImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// lblReadXRalviRioHeadersDesc
			// 
			this.lblReadXRalviRioHeadersDesc.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblReadXRalviRioHeadersDesc.Location = new System.Drawing.Point(101, 72);
			this.lblReadXRalviRioHeadersDesc.Name = "lblReadXRalviRioHeadersDesc";
			this.localizer.SetPropertyName(this.lblReadXRalviRioHeadersDesc, "");
			this.localizer.SetResourceName(this.lblReadXRalviRioHeadersDesc, "ReadXRalviRioHeadersDesc");
			this.lblReadXRalviRioHeadersDesc.Size = new System.Drawing.Size(278, 29);
			this.lblReadXRalviRioHeadersDesc.TabIndex = 5;
			// 
			// chkReadXRalviRioHeaders
			// 
			this.chkReadXRalviRioHeaders.AutoSize = true;
			this.chkReadXRalviRioHeaders.Location = new System.Drawing.Point(85, 51);
			this.chkReadXRalviRioHeaders.Name = "chkReadXRalviRioHeaders";
			this.localizer.SetPropertyName(this.chkReadXRalviRioHeaders, "");
			this.localizer.SetResourceName(this.chkReadXRalviRioHeaders, "ReadXRalviRioHeaders");
			this.chkReadXRalviRioHeaders.Size = new System.Drawing.Size(157, 17);
			this.chkReadXRalviRioHeaders.TabIndex = 4;
			// 
			// chkCustomFileExtensions
			// 
			this.chkCustomFileExtensions.AutoSize = true;
			this.chkCustomFileExtensions.Location = new System.Drawing.Point(85, 123);
			this.chkCustomFileExtensions.Name = "chkCustomFileExtensions";
			this.localizer.SetPropertyName(this.chkCustomFileExtensions, "");
			this.localizer.SetResourceName(this.chkCustomFileExtensions, "CustomFileExtensions");
			this.chkCustomFileExtensions.Size = new System.Drawing.Size(146, 17);
			this.chkCustomFileExtensions.TabIndex = 7;
			this.chkCustomFileExtensions.CheckedChanged += new System.EventHandler(this.chkCustomFileExtensions_CheckedChanged);
			// 
			// edtCustomFileExtensions
			// 
			this.edtCustomFileExtensions.Location = new System.Drawing.Point(100, 143);
			this.edtCustomFileExtensions.Name = "edtCustomFileExtensions";
			this.localizer.SetPropertyName(this.edtCustomFileExtensions, "");
			this.localizer.SetResourceName(this.edtCustomFileExtensions, "");
			this.edtCustomFileExtensions.Size = new System.Drawing.Size(179, 21);
			this.edtCustomFileExtensions.TabIndex = 8;
			this.edtCustomFileExtensions.Leave += new System.EventHandler(this.edtCustomFileExtensions_Leave);
			// 
			// chkVerifySignature
			// 
			this.chkVerifySignature.AutoSize = true;
			this.chkVerifySignature.Location = new System.Drawing.Point(85, 99);
			this.chkVerifySignature.Name = "chkVerifySignature";
			this.localizer.SetPropertyName(this.chkVerifySignature, "");
			this.localizer.SetResourceName(this.chkVerifySignature, "VerifySignature");
			this.chkVerifySignature.Size = new System.Drawing.Size(116, 17);
			this.chkVerifySignature.TabIndex = 6;
			// 
			// FileSystemImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.chkVerifySignature);
			this.Controls.Add(this.edtCustomFileExtensions);
			this.Controls.Add(this.chkCustomFileExtensions);
			this.Controls.Add(this.lblReadXRalviRioHeadersDesc);
			this.Controls.Add(this.chkReadXRalviRioHeaders);
			this.Controls.Add(this.chkRecurse);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.edtDirectory);
			this.Controls.Add(this.lblDirectory);
			this.Name = "FileSystemImportProfileEditor";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(380, 170);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private MSTextBox edtDirectory;
		private MSLabel lblDirectory;
		private MSButton btnBrowse;
		private MSCheckBox chkRecurse;
		private ResourceLocalizer localizer;
		private MSLabel lblReadXRalviRioHeadersDesc;
		private MSCheckBox chkReadXRalviRioHeaders;
		private MSCheckBox chkCustomFileExtensions;
		private MSTextBox edtCustomFileExtensions;
		/// <summary>
		/// Owns the localizer created in InitializeComponent and is disposed together with this
		/// control.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private MSCheckBox chkVerifySignature;
	}

	#endregion
}
