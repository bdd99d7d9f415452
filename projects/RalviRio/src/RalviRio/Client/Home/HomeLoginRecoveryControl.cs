/*
 * The first wizard page shows the passphrase identifier from the key manager and checks the typed
 * recovery passphrase. ProcessPage loads the normalized passphrase into the shared KeyManager. It
 * answers GoNext only if the encryption key can then be decrypted, and the reset page continues
 * with that key manager state. Each keystroke tells the wizard to recheck whether OK should be
 * enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Controls;

namespace RalviRio.Client.Home
{
	public class HomeLoginRecoveryControl : MSUserControl, IHomeLoginWizardPage
	{
		#region Fields

		IHomeLoginWizard wizard;
		private IContainer components;
		private MSLabel lblMessage;
		private MSLabel lblIdentifier;
		private MSLabel lblPassphraseId;
		private ResourceLocalizer localizer;
		private MSLabel lblPassphrase;
		private MSTextBox edtPassphrase;

		#endregion

		public HomeLoginRecoveryControl()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );
		}

		/// <summary>
		/// Reads wizard.KeyManagement here; the dialog sets its KeyManager before it builds its
		/// pages.
		/// </summary>
		public HomeLoginRecoveryControl( IHomeLoginWizard wizard ): this()
		{
			this.wizard = wizard;
			lblPassphraseId.Text = wizard.KeyManagement.GetPassphraseId();
		}

		#region IHomeLoginWizardPage Members

		public HomeLoginWizardPageResult ProcessPage()
		{
			KeyManager keyManagement = wizard.KeyManagement;
			// The check uses TextNormalized, while CanGoNext tests the raw Text; the box also
			// turns typed letters to lower case.
			keyManagement.SetRecoveryPassphrase( edtPassphrase.TextNormalized );
			if( keyManagement.CanDecryptEncryptionKey( null ) )
			{
				return HomeLoginWizardPageResult.GoNext;
			}
			else
			{
				MessageDisplay.Error( this, StringResources.InvalidRecoveryKey );
				// Incomplete keeps this page current after the error is shown.
				return HomeLoginWizardPageResult.Incomplete;
			}
		}

		public string NextButtonText()
		{
			return StringResources.NextButtonTextNext;
		}

		public bool CanGoNext
		{
			get { return !string.IsNullOrEmpty( edtPassphrase.Text ); }
		}

		#endregion

		private void edtPassphrase_TextChanged( object sender, EventArgs e )
		{
			wizard.PropertiesChanged();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new Container();
			lblMessage = new MSLabel();
			lblIdentifier = new MSLabel();
			lblPassphraseId = new MSLabel();
			localizer = new ResourceLocalizer( components );
			lblPassphrase = new MSLabel();
			edtPassphrase = new MSTextBox();
			( (ISupportInitialize)( localizer ) ).BeginInit();
			SuspendLayout();
			// 
			// lblMessage
			// 
			lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lblMessage.Location = new Point( 0, 0 );
			lblMessage.Name = "lblMessage";
			localizer.SetPropertyName( lblMessage, "" );
			localizer.SetResourceName( lblMessage, "Message" );
			lblMessage.Size = new Size( 386, 37 );
			lblMessage.TabIndex = 2;
			// 
			// lblIdentifier
			// 
			lblIdentifier.AutoSize = true;
			lblIdentifier.Location = new Point( 0, 38 );
			lblIdentifier.Name = "lblIdentifier";
			localizer.SetPropertyName( lblIdentifier, "" );
			localizer.SetResourceName( lblIdentifier, "Identifier" );
			lblIdentifier.Size = new Size( 67, 13 );
			lblIdentifier.TabIndex = 3;
			// 
			// lblPassphraseId
			// 
			lblPassphraseId.AutoSize = true;
			lblPassphraseId.Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			lblPassphraseId.Location = new Point( 146, 38 );
			lblPassphraseId.Name = "lblPassphraseId";
			localizer.SetPropertyName( lblPassphraseId, "" );
			localizer.SetResourceName( lblPassphraseId, "" );
			lblPassphraseId.Size = new Size( 215, 13 );
			lblPassphraseId.TabIndex = 1;
			lblPassphraseId.Text = "00000000-0000-0000-0000-000000000000";
			// 
			// localizer
			// 
			localizer.ResourcePrefix = "HomeLoginRecoveryControl_";
			localizer.ResourceSource = "RalviRio.Client.Home.UI";
			// 
			// lblPassphrase
			// 
			lblPassphrase.AutoSize = true;
			lblPassphrase.Location = new Point( 0, 62 );
			lblPassphrase.Name = "msLabel1";
			localizer.SetPropertyName( lblPassphrase, "" );
			localizer.SetResourceName( lblPassphrase, "Passphrase" );
			lblPassphrase.Size = new Size( 78, 13 );
			lblPassphrase.TabIndex = 4;
			// 
			// edtPassphrase
			// 
			edtPassphrase.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			edtPassphrase.CharacterCasing = CharacterCasing.Lower;
			edtPassphrase.Location = new Point( 149, 59 );
			edtPassphrase.Name = "edtPassphrase";
			localizer.SetPropertyName( edtPassphrase, "" );
			localizer.SetResourceName( edtPassphrase, "" );
			edtPassphrase.Size = new Size( 237, 21 );
			edtPassphrase.TabIndex = 0;
			edtPassphrase.TextChanged += new EventHandler( edtPassphrase_TextChanged );
			// 
			// HomeLoginRecoveryControl
			// 
			AutoScaleDimensions = new SizeF( 96F, 96F );
			AutoScaleMode = AutoScaleMode.Dpi;
			Controls.Add( edtPassphrase );
			Controls.Add( lblPassphrase );
			Controls.Add( lblPassphraseId );
			Controls.Add( lblIdentifier );
			Controls.Add( lblMessage );
			Font = new Font( "Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ( (byte)( 0 ) ) );
			Name = "HomeLoginRecoveryControl";
			localizer.SetPropertyName( this, "" );
			localizer.SetResourceName( this, "" );
			Size = new Size( 386, 85 );
			( (ISupportInitialize)( localizer ) ).EndInit();
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
