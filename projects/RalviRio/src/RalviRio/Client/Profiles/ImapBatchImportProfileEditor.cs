/*
 * Edits a batch IMAP import job. ReadFromProfile fills the host, protocol, SSL flag and CSV path
 * from an ImapBatchImportProfile, and WriteToProfile copies them back and then validates the host
 * and path. Changing the protocol suggests a new job name and shows the ignore-SSL-errors box only
 * for the encrypted choices.
 */
using System.ComponentModel;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public class ImapBatchImportProfileEditor : ProfileEditorBase, IHelpTopicProvider, IFinalCheck
	{
		private IContainer components;
		private MSLabel lblHost;
		private MSTextBox edtHost;
		private MSComboBox cmbProtocol;
		private MSLabel lblProtocol;
		private MSTextBox edtPath;
		private MSLabel lblPath;
		private ResourceLocalizer localizer;
		private MSCheckBox chkIgnoreSSLPolicyErrors;
		private MessageBoxControl messageBox;

		public ImapBatchImportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);

			BrowserLauncher.AutoCompleteFiles( edtPath );

			// Fills the message area with the ImapBatchCsvSpec resource text.
			messageBox.Text = StringResources.ImapBatchCsvSpec;
		}

		public override void ReadFromProfile( Profile2 profile )
		{
			base.ReadFromProfile(profile);

			ImapBatchImportProfile profile1 = (ImapBatchImportProfile)profile;
			edtHost.Text = profile1.Host;
			cmbProtocol.Text = profile1.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = profile1.IgnoreSSLPolicyErrors;
			// Plain "IMAP" hides the SSL box, and "IMAP-TLS" or "IMAP-SSL" shows it.
			chkIgnoreSSLPolicyErrors.Visible = profile1.Protocol != "IMAP";
			edtPath.Text = profile1.Path;
			DoSuggestProfileName();
		}

		public override void WriteToProfile( Profile2 profile )
		{
			base.WriteToProfile(profile);

			ImapBatchImportProfile profile1 = (ImapBatchImportProfile)profile;
			// The fields are assigned before the checks run, so the profile holds the entered
			// values whatever the validation outcome.
			profile1.Host = NormStr(edtHost.Text);
			profile1.Protocol = NormStr(cmbProtocol.Text);
			profile1.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			profile1.Path = NormStr(edtPath.Text);

			// The host must be non-null and must match the HostAndPort pattern.
			Validate( profile1.Host != null && HostValidation.HostAndPort.IsMatch( profile1.Host ), edtHost );
			Validate( profile1.Path != null, edtPath );
		}

		public bool DoFinalCheck()
		{
			return ShowInvalidPathInputReaction( edtPath );
		}

		void DoSuggestProfileName()
		{
			// With IMAP-TLS selected, this suggests DisplayNameMulti followed by " via IMAP-TLS".
			SuggestProfileName( Connectors.Imap.SR.DisplayNameMulti + " via " + cmbProtocol.Text );
		}

		void cmbProtocol_SelectedIndexChanged( object sender, System.EventArgs e )
		{
			DoSuggestProfileName();
			// Index 0 is "IMAP" in the item list built in InitializeComponent, so this agrees with
			// the text test in ReadFromProfile.
			chkIgnoreSSLPolicyErrors.Visible = cmbProtocol.SelectedIndex != 0;
		}

		#region IHelpTopicProvider Members

		public string GetHelpTopicId()
		{
			return "arch_imapbatch";
		}

		#endregion

		private void edtPath_KeyPress( object sender, KeyPressEventArgs e )
		{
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
			this.lblHost = new MSLabel();
			this.edtHost = new MSTextBox();
			this.cmbProtocol = new MSComboBox();
			this.lblProtocol = new MSLabel();
			this.edtPath = new MSTextBox();
			this.lblPath = new MSLabel();
			this.localizer = new ResourceLocalizer( this.components );
			this.chkIgnoreSSLPolicyErrors = new MSCheckBox();
			this.messageBox = new MessageBoxControl();
			((ISupportInitialize)this.localizer).BeginInit();
			this.SuspendLayout();
			// 
			// lblHost
			// 
			this.lblHost.AutoSize = true;
			this.lblHost.Location = new System.Drawing.Point( 0, 3 );
			this.lblHost.Name = "lblHost";
			this.localizer.SetPropertyName( this.lblHost, "" );
			this.localizer.SetResourceName( this.lblHost, "cm:Host" );
			this.lblHost.Size = new System.Drawing.Size( 62, 13 );
			this.lblHost.TabIndex = 28;
			// 
			// edtHost
			// 
			this.edtHost.Location = new System.Drawing.Point( 85, 0 );
			this.edtHost.Name = "edtHost";
			this.localizer.SetPropertyName( this.edtHost, "" );
			this.localizer.SetResourceName( this.edtHost, "" );
			this.edtHost.Size = new System.Drawing.Size( 206, 21 );
			this.edtHost.TabIndex = 0;
			// 
			// cmbProtocol
			// 
			this.cmbProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbProtocol.DropDownWidth = 70;
			this.cmbProtocol.Items.AddRange( new object[] { "IMAP", "IMAP-TLS", "IMAP-SSL" } );
			this.cmbProtocol.Location = new System.Drawing.Point( 85, 27 );
			this.cmbProtocol.Name = "cmbProtocol";
			this.localizer.SetPropertyName( this.cmbProtocol, "" );
			this.localizer.SetResourceName( this.cmbProtocol, "" );
			this.cmbProtocol.Size = new System.Drawing.Size( 70, 21 );
			this.cmbProtocol.TabIndex = 1;
			this.cmbProtocol.SelectedIndexChanged += new System.EventHandler( this.cmbProtocol_SelectedIndexChanged );
			// 
			// lblProtocol
			// 
			this.lblProtocol.AutoSize = true;
			this.lblProtocol.Location = new System.Drawing.Point( 0, 30 );
			this.lblProtocol.Name = "lblProtocol";
			this.localizer.SetPropertyName( this.lblProtocol, "" );
			this.localizer.SetResourceName( this.lblProtocol, "cm:Protocol" );
			this.lblProtocol.Size = new System.Drawing.Size( 79, 13 );
			this.lblProtocol.TabIndex = 31;
			// 
			// edtPath
			// 
			this.edtPath.Location = new System.Drawing.Point( 85, 186 );
			this.edtPath.Name = "edtPath";
			this.localizer.SetPropertyName( this.edtPath, "" );
			this.localizer.SetResourceName( this.edtPath, "" );
			this.edtPath.Size = new System.Drawing.Size( 194, 21 );
			this.edtPath.TabIndex = 3;
			this.edtPath.KeyPress += new KeyPressEventHandler( this.edtPath_KeyPress );
			// 
			// lblPath
			// 
			this.lblPath.AutoSize = true;
			this.lblPath.Location = new System.Drawing.Point( 0, 189 );
			this.lblPath.Name = "lblPath";
			this.localizer.SetPropertyName( this.lblPath, "" );
			this.localizer.SetResourceName( this.lblPath, "Path" );
			this.lblPath.Size = new System.Drawing.Size( 45, 13 );
			this.lblPath.TabIndex = 33;
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "ImapBatchImportProfileEditor_";
			this.localizer.ResourceSource = "RalviRio.Client.Profiles.UI";
			// 
			// chkIgnoreSSLPolicyErrors
			// 
			this.chkIgnoreSSLPolicyErrors.AutoSize = true;
			this.chkIgnoreSSLPolicyErrors.Location = new System.Drawing.Point( 161, 29 );
			this.chkIgnoreSSLPolicyErrors.Name = "chkIgnoreSSLPolicyErrors";
			this.localizer.SetPropertyName( this.chkIgnoreSSLPolicyErrors, "" );
			this.localizer.SetResourceName( this.chkIgnoreSSLPolicyErrors, "cm:IgnoreSSLPolicyErrors" );
			this.chkIgnoreSSLPolicyErrors.Size = new System.Drawing.Size( 164, 17 );
			this.chkIgnoreSSLPolicyErrors.TabIndex = 2;
			// 
			// messageBox
			// 
			this.messageBox.Location = new System.Drawing.Point( 0, 54 );
			this.messageBox.Name = "messageBox";
			this.localizer.SetPropertyName( this.messageBox, "" );
			this.localizer.SetResourceName( this.messageBox, "" );
			this.messageBox.Size = new System.Drawing.Size( 377, 124 );
			this.messageBox.TabIndex = 35;
			// 
			// ImapBatchImportProfileEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add( this.edtPath );
			this.Controls.Add( this.cmbProtocol );
			this.Controls.Add( this.edtHost );
			this.Controls.Add( this.messageBox );
			this.Controls.Add( this.chkIgnoreSSLPolicyErrors );
			this.Controls.Add( this.lblPath );
			this.Controls.Add( this.lblProtocol );
			this.Controls.Add( this.lblHost );
			this.Name = "ImapBatchImportProfileEditor";
			this.localizer.SetPropertyName( this, "" );
			this.localizer.SetResourceName( this, "" );
			this.Size = new System.Drawing.Size( 380, 290 );
			((ISupportInitialize)this.localizer).EndInit();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

		#endregion
	}
}
