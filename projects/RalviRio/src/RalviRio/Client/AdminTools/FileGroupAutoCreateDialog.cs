/*
 * Edits the store's auto-creation settings. ShowDialog_ loads the store path and the current
 * configuration from ClientContext.Current.Intf and fills the size-threshold edit, its check box
 * and the synced directory edits before showing the form. The OK button has no DialogResult of its
 * own. The form therefore closes with OK only when btnOK_Click finds no errors and sets it. After
 * OK, the three directories are stored relative to the store path, the threshold is stored only if
 * its check box is ticked, and the configuration is written back.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

using RalviRio.Client.CreateAttachFilegroup;
using RalviRio.Controls;
using RalviRio.Resources;

using Icons = RalviRio.Resources.Icons;

namespace RalviRio.Client.AdminTools
{
	/// <summary>
	/// Represents the dialog for defining the parameters for the auto creation of a store.
	/// </summary>
	[HelpTopic( "tech_storageloc" )]
	public class FileGroupAutoCreateDialog : MSForm
	{
		/// <summary>
		/// Shows the dialog and applies the auto creation configuration to the selected store.
		/// </summary>
		/// <param name="owner">The owner window</param>
		/// <returns><c>true</c> if the dialog was confirmed by the user (default action). Otherwise, <c>false</c>.</returns>
		public static Boolean ShowDialog_( IWin32Window owner )
		{
			using ( FileGroupAutoCreateDialog dialog = new FileGroupAutoCreateDialog() )
			{
				String storePath = ClientContext.Current.Intf.StoreGetPath();
				AutoCreateStoreConfiguration config = ClientContext.Current.Intf.StoreGetAutoCreateConfiguration();

				// A null threshold leaves the edit empty and the check box cleared. Any value,
				// such as 20, fills the edit with "20" and ticks the box.
				dialog.edtSizeThreshold.Text = config.SizeThreshold?.ToString();
				dialog.chkSizeThreshold.Checked = config.SizeThreshold != null;
				dialog.syncedDirectoriesEdits.Initialize( default( CreateAttachFileGroupDialogShowKind? ), storePath, config.DatabaseBaseDirectory, config.ContentBaseDirectory, config.IndexBaseDirectory );

				// The warning stays hidden when IsLegacyConfiguration is null or false. Only true
				// shows it.
				if( config.IsLegacyConfiguration != null )
				{
					if( config.IsLegacyConfiguration.Value )
					{
						dialog.msgDeprecatedSettingsFound.Text = StringResources.AutoCreateStoreDialogDeprecatedSettingsFound;
						dialog.msgDeprecatedSettingsFound.Visible = true;
					}
				}

				// Without this call the edit would stay enabled even when no threshold is set,
				// because its state otherwise changes only on a check box click.
				dialog.UpdateUI();

				if( dialog.ShowDialog( owner ) == DialogResult.OK )
				{
					// Each directory goes through GetRelativePathOrNullMS against storePath. An
					// unticked check box stores a null threshold, whatever the edit still holds.
					AutoCreateConfig settings = new AutoCreateConfig
					{
						DatabaseBaseDirectory = PathHelper2.GetRelativePathOrNullMS( storePath, dialog.syncedDirectoriesEdits.DatabasePath ),
						ContentBaseDirectory = PathHelper2.GetRelativePathOrNullMS( storePath, dialog.syncedDirectoriesEdits.ContentPath ),
						IndexBaseDirectory = PathHelper2.GetRelativePathOrNullMS( storePath, dialog.syncedDirectoriesEdits.IndexPath ),
						SizeThreshold = dialog.chkSizeThreshold.Checked ? TextNormalizer.ToInt32( dialog.edtSizeThreshold.Text ) : null,
					};

					// The configuration is written only on OK. Cancel returns false and sends
					// nothing.
					ClientContext.Current.Intf.StoreSetAutoCreateConfiguration( settings );
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="FileGroupAutoCreateDialog"/> class.
		/// </summary>
		public FileGroupAutoCreateDialog()
		{
			InitializeComponent();
			// Runs after InitializeComponent because it relies on the resource names that
			// InitializeComponent assigns to the controls.
			localizer.Execute( this.GetType().Assembly );
		}

		private void btnHelp_Click( Object? sender, EventArgs e )
		{
			HelpRequester.ProcessHelpRequest( this );
		}

		private void btnOK_Click( Object? sender, EventArgs e )
		{
			// Both checks run before any message is shown, so the user sees every error in a
			// single message box.
			StringBuilder str = new StringBuilder();
			Boolean anyErrors = false;
			String? err;

			if( ( err = syncedDirectoriesEdits.DoFinalCheck() ) != null )
			{
				str.AppendLine( err );
				anyErrors = true;
			}

			// The threshold is checked only while its box is ticked. An empty edit or one holding
			// 0 fails the greater-than-zero condition passed to Validate.
			if( chkSizeThreshold.Checked && !ImageListFactory.Validate( TextNormalizer.ToInt32( edtSizeThreshold.Text ) > 0, new Control[] { edtSizeThreshold } ) )
			{
				str.AppendLine( StringResources.AutoCreateStoreDialogWrongMaximumSize );
				anyErrors = true;
			}

			if( anyErrors )
			{
				MessageReporter.Error( this.Owner, str.ToString() );
				// Returning without setting DialogResult keeps the dialog open so the user can
				// correct the input.
				return;
			}

			// Setting DialogResult closes the modal form and makes ShowDialog_ apply the settings.
			this.DialogResult = DialogResult.OK;
		}

		private void RadioButton_Click( Object? sender, EventArgs e )
		{
			UpdateUI();
		}

		private void CheckBox_Click( Object? sender, EventArgs e )
		{
			UpdateUI();
		}

		private void UpdateUI()
		{
			// The threshold edit is usable only while its check box is ticked.
			edtSizeThreshold.Enabled = chkSizeThreshold.Checked;
		}

		private void edtSizeThreshold_KeyPress( Object? sender, KeyPressEventArgs e )
		{
			// Rejects every key that is neither a digit nor a control character such as Backspace.
			// Typing 5, x, 0 leaves "50" in the edit.
			e.Handled = !Char.IsDigit( e.KeyChar ) && !Char.IsControl( e.KeyChar );
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Created in InitializeComponent and handed to the localizer. Dispose disposes it when
		/// disposing is true.
		/// </summary>
		private System.ComponentModel.IContainer? components;
		private MSButton btnOK;
		private PictureBox picture;
		private MSLabel lblTitle;
		private FormLocalizer localizer;
		private MSButton btnHelp;
		private MSButton btnCancel;
		private MSLabel lblSizeThreshold;
		private MSTextBox edtSizeThreshold;
		private MSCheckBox chkSizeThreshold;
		private MSLabel lblHelpText;
		private GroupLabel grpStorageLocations;
		private GroupLabel grpSizeThreshold;
		private SyncedDirectoriesEditsControl syncedDirectoriesEdits;
		private MessageBoxControl msgDeprecatedSettingsFound;

		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose( Boolean disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. Der Inhalt der Methode darf nicht
		/// mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.btnOK = new MSButton();
			this.lblTitle = new MSLabel();
			this.localizer = new FormLocalizer( this.components );
			this.btnHelp = new MSButton();
			this.btnCancel = new MSButton();
			this.lblSizeThreshold = new MSLabel();
			this.edtSizeThreshold = new MSTextBox();
			this.chkSizeThreshold = new MSCheckBox();
			this.lblHelpText = new MSLabel();
			this.grpStorageLocations = new GroupLabel();
			this.grpSizeThreshold = new GroupLabel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.msgDeprecatedSettingsFound = new RalviRio.Controls.MessageBoxControl();
			this.syncedDirectoriesEdits = new RalviRio.Client.CreateAttachFilegroup.SyncedDirectoriesEditsControl();
			( (System.ComponentModel.ISupportInitialize)( this.localizer ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.picture ) ).BeginInit();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnOK.Location = new System.Drawing.Point( 312, 522 );
			this.btnOK.Name = "btnOK";
			this.localizer.SetPropertyName( this.btnOK, "" );
			this.localizer.SetResourceName( this.btnOK, "OK" );
			this.btnOK.Size = new System.Drawing.Size( 80, 23 );
			this.btnOK.TabIndex = 15;
			this.btnOK.Click += new System.EventHandler( this.btnOK_Click );
			// 
			// lblTitle
			// 
			this.lblTitle.AutoSize = true;
			this.lblTitle.Font = new System.Drawing.Font( "Tahoma", 13F, System.Drawing.FontStyle.Bold );
			this.lblTitle.Location = new System.Drawing.Point( 81, 18 );
			this.lblTitle.Name = "lblTitle";
			this.localizer.SetPropertyName( this.lblTitle, "" );
			this.localizer.SetResourceName( this.lblTitle, "Title" );
			this.lblTitle.Size = new System.Drawing.Size( 79, 22 );
			this.lblTitle.TabIndex = 14;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "FileGroupAutoCreateDialog_";
			this.localizer.ResourceSource = "RalviRio.Client.AdminTools.UI";
			// 
			// btnHelp
			// 
			this.btnHelp.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnHelp.Location = new System.Drawing.Point( 484, 522 );
			this.btnHelp.Name = "btnHelp";
			this.localizer.SetPropertyName( this.btnHelp, "" );
			this.localizer.SetResourceName( this.btnHelp, "Help" );
			this.btnHelp.Size = new System.Drawing.Size( 80, 23 );
			this.btnHelp.TabIndex = 17;
			this.btnHelp.Click += new System.EventHandler( this.btnHelp_Click );
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point( 398, 522 );
			this.btnCancel.Name = "btnCancel";
			this.localizer.SetPropertyName( this.btnCancel, "" );
			this.localizer.SetResourceName( this.btnCancel, "Cancel" );
			this.btnCancel.Size = new System.Drawing.Size( 80, 23 );
			this.btnCancel.TabIndex = 16;
			// 
			// lblSizeThreshold
			// 
			this.lblSizeThreshold.AutoSize = true;
			this.lblSizeThreshold.Location = new System.Drawing.Point( 226, 202 );
			this.lblSizeThreshold.Name = "lblSizeThreshold";
			this.localizer.SetPropertyName( this.lblSizeThreshold, "" );
			this.localizer.SetResourceName( this.lblSizeThreshold, "" );
			this.lblSizeThreshold.Size = new System.Drawing.Size( 20, 13 );
			this.lblSizeThreshold.TabIndex = 24;
			this.lblSizeThreshold.Text = "GB";
			// 
			// edtSizeThreshold
			// 
			this.edtSizeThreshold.Location = new System.Drawing.Point( 133, 199 );
			this.edtSizeThreshold.Name = "edtSizeThreshold";
			this.localizer.SetPropertyName( this.edtSizeThreshold, "" );
			this.localizer.SetResourceName( this.edtSizeThreshold, "" );
			this.edtSizeThreshold.Size = new System.Drawing.Size( 87, 21 );
			this.edtSizeThreshold.TabIndex = 8;
			this.edtSizeThreshold.KeyPress += new System.Windows.Forms.KeyPressEventHandler( this.edtSizeThreshold_KeyPress );
			// 
			// chkSizeThreshold
			// 
			this.chkSizeThreshold.AutoSize = true;
			this.chkSizeThreshold.Location = new System.Drawing.Point( 112, 202 );
			this.chkSizeThreshold.Name = "chkSizeThreshold";
			this.localizer.SetPropertyName( this.chkSizeThreshold, "" );
			this.localizer.SetResourceName( this.chkSizeThreshold, "" );
			this.chkSizeThreshold.Size = new System.Drawing.Size( 15, 14 );
			this.chkSizeThreshold.TabIndex = 7;
			this.chkSizeThreshold.UseVisualStyleBackColor = true;
			this.chkSizeThreshold.Click += new System.EventHandler( this.CheckBox_Click );
			// 
			// lblHelpText
			// 
			this.lblHelpText.Location = new System.Drawing.Point( 82, 56 );
			this.lblHelpText.Name = "lblHelpText";
			this.localizer.SetPropertyName( this.lblHelpText, "" );
			this.localizer.SetResourceName( this.lblHelpText, "HelpText" );
			this.lblHelpText.Size = new System.Drawing.Size( 482, 111 );
			this.lblHelpText.TabIndex = 26;
			// 
			// grpStorageLocations
			// 
			this.grpStorageLocations.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.grpStorageLocations.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold );
			this.grpStorageLocations.Location = new System.Drawing.Point( 85, 233 );
			this.grpStorageLocations.Margin = new System.Windows.Forms.Padding( 3, 10, 3, 3 );
			this.grpStorageLocations.Name = "grpStorageLocations";
			this.localizer.SetPropertyName( this.grpStorageLocations, "" );
			this.localizer.SetResourceName( this.grpStorageLocations, "StorageLocations" );
			this.grpStorageLocations.Size = new System.Drawing.Size( 479, 23 );
			this.grpStorageLocations.TabIndex = 27;
			// 
			// grpSizeThreshold
			// 
			this.grpSizeThreshold.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.grpSizeThreshold.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Bold );
			this.grpSizeThreshold.Location = new System.Drawing.Point( 85, 170 );
			this.grpSizeThreshold.Name = "grpSizeThreshold";
			this.localizer.SetPropertyName( this.grpSizeThreshold, "" );
			this.localizer.SetResourceName( this.grpSizeThreshold, "SizeThresholdCaption" );
			this.grpSizeThreshold.Size = new System.Drawing.Size( 479, 23 );
			this.grpSizeThreshold.TabIndex = 28;
			// 
			// picture
			// 
			this.picture.Image = ((System.Drawing.Image)(RalviRio.Resources.Icons.DataNew48));
			this.picture.Location = new System.Drawing.Point( 13, 13 );
			this.picture.Name = "picture";
			this.localizer.SetPropertyName( this.picture, "" );
			this.localizer.SetResourceName( this.picture, "" );
			this.picture.Size = new System.Drawing.Size( 48, 48 );
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.picture.TabIndex = 13;
			this.picture.TabStop = false;
			// 
			// msgDeprecatedSettingsFound
			// 
			this.msgDeprecatedSettingsFound.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left ) ) );
			this.msgDeprecatedSettingsFound.Icon = System.Windows.Forms.MessageBoxIcon.Exclamation;
			this.msgDeprecatedSettingsFound.Location = new System.Drawing.Point( 85, 383 );
			this.msgDeprecatedSettingsFound.Name = "msgDeprecatedSettingsFound";
			this.localizer.SetPropertyName( this.msgDeprecatedSettingsFound, "" );
			this.localizer.SetResourceName( this.msgDeprecatedSettingsFound, "" );
			this.msgDeprecatedSettingsFound.Size = new System.Drawing.Size( 479, 133 );
			this.msgDeprecatedSettingsFound.TabIndex = 30;
			this.msgDeprecatedSettingsFound.Text = "[set in code]";
			this.msgDeprecatedSettingsFound.Visible = false;
			// 
			// syncedDirectoriesEdits
			// 
			this.syncedDirectoriesEdits.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.syncedDirectoriesEdits.Font = new System.Drawing.Font( "Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
			this.syncedDirectoriesEdits.Location = new System.Drawing.Point( 108, 262 );
			this.syncedDirectoriesEdits.Name = "syncedDirectoriesEdits";
			this.localizer.SetPropertyName( this.syncedDirectoriesEdits, "" );
			this.localizer.SetResourceName( this.syncedDirectoriesEdits, "" );
			this.syncedDirectoriesEdits.Size = new System.Drawing.Size( 468, 115 );
			this.syncedDirectoriesEdits.TabIndex = 29;
			// 
			// FileGroupAutoCreateDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size( 579, 558 );
			this.Controls.Add( this.msgDeprecatedSettingsFound );
			this.Controls.Add( this.syncedDirectoriesEdits );
			this.Controls.Add( this.grpSizeThreshold );
			this.Controls.Add( this.grpStorageLocations );
			this.Controls.Add( this.lblHelpText );
			this.Controls.Add( this.chkSizeThreshold );
			this.Controls.Add( this.edtSizeThreshold );
			this.Controls.Add( this.lblSizeThreshold );
			this.Controls.Add( this.btnCancel );
			this.Controls.Add( this.btnHelp );
			this.Controls.Add( this.lblTitle );
			this.Controls.Add( this.picture );
			this.Controls.Add( this.btnOK );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FileGroupAutoCreateDialog";
			this.Padding = new System.Windows.Forms.Padding( 10 );
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "DialogTitle" );
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			( (System.ComponentModel.ISupportInitialize)( this.localizer ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.picture ) ).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion

		#endregion
	}
}
