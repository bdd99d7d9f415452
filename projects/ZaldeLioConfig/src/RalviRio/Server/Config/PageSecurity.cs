/*
 * A settings page that manages the server's master-key file. It loads the file, reports into the
 * host's status flags whether the master key needs recovery, and switches its buttons on or off
 * from the service state and the key state. It also runs key recovery, passphrase change or reset,
 * and the external locksmith process. Initialize must run after Host is set: it hooks the host's
 * service start and stop events, and Dispose unhooks them. After each successful action,
 * UpdateKeyManagement reloads the key state and UpdateUI(false) redraws the page.
 */
namespace RalviRio.Server.Config;

using System;
using System.Windows.Forms;

using RalviRio.Controls;
using RalviRio.Core;

public class PageSecurity : MSUserControl, IConfigPage
{
	/// <summary>
	/// Null when the key file does not exist; every action checks it before use.
	/// </summary>
	public KeyManager? keyManagement;
	/// <summary>
	/// Cached result of MasterKeyNeedsRecovery from the last UpdateKeyManagement call; false when
	/// there is no key file.
	/// </summary>
	private bool masterKeyNeedsRecovery;
	private IConfigPageHost? host;

	private System.ComponentModel.IContainer? components;
	private ComponentLocalizer localizer;
	private TransparentPanel panContainer;
	private MSButton btnLocksmith;
	private MSLabel lblLocksmithHelpText;
	private MSPictureBox pbLocksmith;
	private GroupLabel lblLocksmithTitle;
	private MSLabel lblRecoverHelpText;
	private MSButton btnRecover;
	private MSPictureBox pbRecover;
	private GroupLabel lblRecoverTitle;
	private MSLabel lblPassphraseHelpText;
	private MSButton btnResetPassphrase;
	private MSButton btnChangePassphrase;
	private MSPictureBox pbChangePassphrase;
	private GroupLabel lblChangePassphraseTitle;
	private MSLabel lblShowPassphraseKind;
	private MSLabel lblPassphraseKind;

	public PageSecurity()
	{
		this.InitializeComponent();
		this.localizer.Execute( GetType().Assembly );

		// The localizer runs first, so the caption already has its localized width. The value
		// label is then placed 4 DPI-scaled pixels to its right.
		this.lblShowPassphraseKind.Left = this.lblPassphraseKind.Right + DpiScaling.Apply( 4 );
	}

	#region IConfigPage Members

	public IConfigPageHost Host
	{
		get { return this.host!; }
		set { this.host = value; }
	}

	public bool CloseQuery()
	{
		return true;
	}

	#endregion

	#region key management and UI management

	/// <summary>
	/// Reloads the key file from the data directory. Only a missing file is caught, and it leaves
	/// keyManagement null with no recovery needed; any other exception reaches the caller. The
	/// NeedsRecovery bit is then set or cleared, and no other bit of ConfigStatus is touched.
	/// </summary>
	public void UpdateKeyManagement()
	{
		try
		{
			this.keyManagement = KeyManager.FromKeyFile( System.IO.Path.Combine( ApplicationHost.Instance.DataDirectory, "RalviRioMaster.fdb" ) );
		}
		catch ( System.IO.FileNotFoundException )
		{
			this.keyManagement = null;
		}
		this.masterKeyNeedsRecovery = this.keyManagement?.MasterKeyNeedsRecovery() ?? false;

		if ( this.masterKeyNeedsRecovery )
		{
			this.Host.ConfigStatus |= ConfigStatus.NeedsRecovery;
		}
		else
		{
			this.Host.ConfigStatus &= ~ConfigStatus.NeedsRecovery;
		}
	}

	void ServiceStarted( object sender, EventArgs e )
	{
		this.UpdateUI( true );
	}

	/// <summary>
	/// The product key and the key file are read again before the page is enabled.
	/// </summary>
	void ServiceStopped( object sender, EventArgs e )
	{
		this.Host.RefreshProductKey();
		this.UpdateKeyManagement();
		this.UpdateUI( false );
	}

	/// <summary>
	/// The whole panel is disabled while the service runs. For example, if the product key is the
	/// passphrase and it matches, Reset stays disabled because the passphrase is already the
	/// product key.
	/// </summary>
	void UpdateUI( bool serviceActive )
	{
		this.panContainer.Enabled = !serviceActive;

		if ( this.keyManagement != null )
		{
			bool usesProductKeyAsPassphrase = this.keyManagement.UsesProductKeyAsPassphrase();
			// && binds tighter than ?:, so IsCorrectPassphrase is only called when product-key
			// mode is on and the product key is non-empty; otherwise the result is false.
			bool showsProductKeyAsPassphrase = usesProductKeyAsPassphrase && !string.IsNullOrEmpty( this.Host.ProductKey ) ? this.keyManagement.IsCorrectPassphrase( this.Host.ProductKey ) : false;

			this.btnRecover.Enabled = this.masterKeyNeedsRecovery;

			this.lblShowPassphraseKind.Text = usesProductKeyAsPassphrase ? SR.RecoveryPassphraseKindProductKey : SR.RecoveryPassphraseKindRandom;
			this.btnChangePassphrase.Enabled = !this.masterKeyNeedsRecovery;
			this.btnResetPassphrase.Enabled = !this.masterKeyNeedsRecovery && !showsProductKeyAsPassphrase;
		}
		else
		{
			this.lblShowPassphraseKind.Text = SR.SecurityPagePassphraseKindUnknown;
			this.btnRecover.Enabled = false;
			this.btnChangePassphrase.Enabled = false;
			this.btnResetPassphrase.Enabled = false;
		}
	}

	#endregion

	#region IConfigPage interface implementation

	public void Initialize()
	{
		if ( this.Host == null )
		{
			throw new NullReferenceException( "Host not set!" );
		}

		this.Host.ServiceIsRunning += this.ServiceStarted;
		this.Host.ServiceIsStopped += this.ServiceStopped;

		var serviceStatus = this.Host.GetServiceStatus();
		this.Host.RefreshProductKey();
		this.UpdateKeyManagement();
		// A null status counts as inactive. Any status other than Stopped, such as StartPending,
		// counts as running.
		this.UpdateUI( serviceStatus != null && serviceStatus.Value != System.ServiceProcess.ServiceControllerStatus.Stopped );
	}

	protected override void Dispose( bool disposing )
	{
		if ( disposing )
		{
			if ( this.components != null )
			{
				this.components.Dispose();
			}
			// Removing the handlers keeps the host's events from holding on to a disposed page.
			if ( this.Host != null )
			{
				this.Host.ServiceIsRunning -= this.ServiceStarted;
				this.Host.ServiceIsStopped -= this.ServiceStopped;
			}
		}
		base.Dispose( disposing );
	}

	public bool SaveQuery()
	{
		return true;
	}

	#endregion

	#region button callbacks

	/// <summary>
	/// A missing product key throws instead of showing a message. If the master key needs recovery,
	/// the product key is tried when it is the passphrase; otherwise the user is asked. The key is
	/// then bound to the current product key.
	/// </summary>
	void btnLocksmith_Click( object? sender, EventArgs e )
	{
		if ( string.IsNullOrEmpty( this.Host.ProductKey ) ) { throw new Exception( "Product key is null or empty" ); }
		string commandlineoptions = "";
		if ( this.keyManagement != null )
		{
			string? recoveryKeyPassphrase = null;
			if ( this.masterKeyNeedsRecovery )
			{
				if ( this.keyManagement.UsesProductKeyAsPassphrase() && this.keyManagement.IsCorrectPassphrase( this.Host.ProductKey ) )
				{
					if ( !this.keyManagement.RecoverMasterKey( this.Host.ProductKey ) )
					{
						MessageDisplay.Error( this, SR.RecoveryError );
						return;
					}
				}
				else
				{
					if ( !ShowCheckPassphraseDialog( CheckPassphraseDialog.DialogKind.LocksmithWithRecovery, out recoveryKeyPassphrase ) ) { return; }
					if ( !this.keyManagement.RecoverMasterKey( recoveryKeyPassphrase! ) )
					{
						MessageDisplay.Error( this, SR.RecoveryError );
						return;
					}
				}
			}

			this.keyManagement.ChangeProductKey( this.Host.ProductKey );

			if ( this.keyManagement.UsesProductKeyAsPassphrase() )
			{
				recoveryKeyPassphrase = this.Host.ProductKey;
			}

			// The passphrase may already be set by the recovery dialog or by product-key mode. If
			// neither set it, the user is asked, and cancelling aborts before anything is saved or
			// launched.
			if ( recoveryKeyPassphrase == null && !ShowCheckPassphraseDialog( CheckPassphraseDialog.DialogKind.Locksmith, out recoveryKeyPassphrase ) ) { return; }
			commandlineoptions = " --recoveryKeyPassphrase=" + recoveryKeyPassphrase;
		}
		// Host changes are saved before the locksmith process starts.
		this.Host.SaveChanges();
		using ( var locksmithProcess = System.Diagnostics.Process.Start( ServerLocator.GetServerExecutablePath(), "/locksmith" + commandlineoptions ) )
		{
			// Waits at most 10 seconds and carries on even if the process is still running.
			locksmithProcess.WaitForExit( 10000 );
		}
		this.ResetClientCredentials();
		this.UpdateKeyManagement();
		this.UpdateUI( false );
	}

	/// <summary>
	/// Clears the stored client login in both credential stores and removes the saved hostname and
	/// always-connect values. Passing false to DeleteValue means a missing value does not throw.
	/// Any failure is logged and not rethrown.
	/// </summary>
	void ResetClientCredentials()
	{
		try
		{
			CredentialStore g = new CredentialStore( CredentialStore.LicenseEdition.Enterprise );
			g[ CredentialStore.ClientLoginAuthenticationKey, true ] = null;
			g[ CredentialStore.ClientLoginUsernameKey, true ] = null;
			g[ CredentialStore.ClientLoginPasswordKey, true ] = null;

			CredentialStore lm = new CredentialStore( CredentialStore.LicenseEdition.LocalMachine );
			lm[ CredentialStore.ClientLoginTrustedDeviceTokenKey, true ] = null;

			using ( var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey( MSConstants.RegistryRalviRioLoginKey, true ) )
			{
				if ( key != null )
				{
					key.DeleteValue( MSConstants.RegistryRalviRioLoginHostname, false );
					key.DeleteValue( MSConstants.RegistryRalviRioLoginAlwaysConnectToThisServer, false );
				}
			}
		}
		catch ( Exception ex )
		{
			Logger.ExceptionInContext( nameof( PageSecurity ), ex, nameof( this.ResetClientCredentials ), 232 );
		}
	}

	void btnRecover_Click( object? sender, EventArgs e )
	{
		if ( this.keyManagement != null )
		{
			string? passphrase = this.Host.ProductKey;
			if ( this.GetRecoveryKeyPassphrase( this.keyManagement, out passphrase ) )
			{
				// A wrong passphrase or a failed recovery shows an error and leaves the key bound
				// to its old product key.
				if ( !this.keyManagement.RecoverMasterKey( passphrase! ) )
				{
					MessageDisplay.Error( this, SR.RecoveryError );
					return;
				}
				if ( string.IsNullOrEmpty( this.Host.ProductKey ) ) { throw new Exception( "Product key is null or empty" ); }
				this.keyManagement.ChangeProductKey( this.Host.ProductKey );
				this.UpdateKeyManagement();
				this.UpdateUI( false );		// may have changed, as this uses the product key as passphrase!

				MessageDisplay.Information( this, SR.RecoverySuccess );
			}
		}
		else
		{
			MessageDisplay.Information( this, SR.RecoveryPassphraseChangeNoKeyFile );
		}
	}

	/// <summary>
	/// The product key is tried silently first, and the dialog appears only when it does not match.
	/// </summary>
	bool GetRecoveryKeyPassphrase( KeyManager keyManagement, out string? passphrase )
	{
		if ( !string.IsNullOrEmpty( this.Host.ProductKey ) && keyManagement.IsCorrectPassphrase( this.Host.ProductKey ) )
		{
			passphrase = this.Host.ProductKey;
			return true;
		}
		return this.ShowCheckPassphraseDialog( CheckPassphraseDialog.DialogKind.Recovery, out passphrase );
	}

	bool ShowCheckPassphraseDialog( CheckPassphraseDialog.DialogKind dialogKind, out string? passphrase )
	{
		// Returns true only when the dialog closes with OK.
		return CheckPassphraseDialog.ShowDialog_( this, this.keyManagement!, this.Host.ProductKey, dialogKind, out passphrase ) == DialogResult.OK;
	}

	/// <summary>
	/// The current passphrase is needed first. A reset binds the product key and asks for
	/// confirmation. A change generates a random passphrase and reserves an id, both shown in the
	/// print dialog. If the user cancels, the reserved id is discarded and nothing changes.
	/// </summary>
	void ChangePassphrase( bool toProductKey )
	{
		if ( this.keyManagement != null )
		{
			string? currentPassphrase;
			if ( this.GetRecoveryKeyPassphrase( this.keyManagement, out currentPassphrase ) )
			{
				string newPassphrase;
				bool ok;
				if ( toProductKey )
				{
					if ( String.IsNullOrEmpty( this.Host.ProductKey ) ) { throw new Exception( "Product key is null or empty" ); }
					this.keyManagement.SetProductKey( this.Host.ProductKey );

					newPassphrase = null!;
					ok = MessageDisplay.ConfirmYesNo( this, SR.RecoveryPassphraseReallyReset );
				}
				else
				{
					newPassphrase = KeyManager.GeneratePassphrase();
					var passphraseId = this.keyManagement.ReservePassphraseId().ToString();

					ok = PrintPassphraseDialog.ShowDialog_( this, newPassphrase, passphraseId ) == DialogResult.OK;
				}

				if ( !ok )
				{
					this.keyManagement.DiscardReservedPassphraseId();
					MessageDisplay.Information( this, SR.RecoveryPassphraseChangeNoChange );
					return;
				}

				// In reset mode newPassphrase is null, and that null is what gets passed here.
				this.keyManagement.ChangePassphrase( newPassphrase, currentPassphrase );
				this.UpdateKeyManagement();

				currentPassphrase = toProductKey ? this.Host.ProductKey : newPassphrase;
				this.lblShowPassphraseKind.Text = toProductKey ? SR.RecoveryPassphraseKindProductKey : SR.RecoveryPassphraseKindRandom;
				MessageDisplay.Information( this, toProductKey ? SR.RecoveryPassphraseResetSuccess : SR.RecoveryPassphraseChangeSuccess );
				this.UpdateUI( false );
			}
		}
		else
		{
			MessageDisplay.Information( this, SR.RecoveryPassphraseChangeNoKeyFile );
		}
	}

	void btnChangePassphrase_Click( object? sender, EventArgs e )
	{
		this.ChangePassphrase( false );
	}

	void btnResetPassphrase_Click( object? sender, EventArgs e )
	{
		this.ChangePassphrase( true );
	}

	#endregion

	#region designer layout

	/// <summary>
	/// Builds the layout and wires the button handlers. The localizer looks up each control's text
	/// in the listed resource source, using the "PageSecurity_" prefix plus the resource name set
	/// for that control.
	/// </summary>
	void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.localizer = new ComponentLocalizer( this.components );
		this.panContainer = new TransparentPanel();
		this.lblPassphraseKind = new MSLabel();
		this.lblShowPassphraseKind = new MSLabel();
		this.lblPassphraseHelpText = new MSLabel();
		this.btnResetPassphrase = new MSButton();
		this.btnChangePassphrase = new MSButton();
		this.pbChangePassphrase = new MSPictureBox();
		this.lblChangePassphraseTitle = new GroupLabel();
		this.lblRecoverHelpText = new MSLabel();
		this.btnRecover = new MSButton();
		this.pbRecover = new MSPictureBox();
		this.lblRecoverTitle = new GroupLabel();
		this.btnLocksmith = new MSButton();
		this.lblLocksmithHelpText = new MSLabel();
		this.pbLocksmith = new MSPictureBox();
		this.lblLocksmithTitle = new GroupLabel();
		( (System.ComponentModel.ISupportInitialize)this.localizer ).BeginInit();
		this.panContainer.SuspendLayout();
		( (System.ComponentModel.ISupportInitialize)this.pbChangePassphrase ).BeginInit();
		( (System.ComponentModel.ISupportInitialize)this.pbRecover ).BeginInit();
		( (System.ComponentModel.ISupportInitialize)this.pbLocksmith ).BeginInit();
		this.SuspendLayout();
		//
		// localizer
		//
		this.localizer.ResourcePrefix = "PageSecurity_";
		this.localizer.ResourceSource = "RalviRio.Server.Config.UI";
		//
		// panContainer
		//
		this.panContainer.BackColor = System.Drawing.Color.Transparent;
		this.panContainer.BorderStyle = BorderStyle.FixedSingle;
		this.panContainer.Controls.Add( this.lblPassphraseKind );
		this.panContainer.Controls.Add( this.lblShowPassphraseKind );
		this.panContainer.Controls.Add( this.lblPassphraseHelpText );
		this.panContainer.Controls.Add( this.btnResetPassphrase );
		this.panContainer.Controls.Add( this.btnChangePassphrase );
		this.panContainer.Controls.Add( this.pbChangePassphrase );
		this.panContainer.Controls.Add( this.lblChangePassphraseTitle );
		this.panContainer.Controls.Add( this.lblRecoverHelpText );
		this.panContainer.Controls.Add( this.btnRecover );
		this.panContainer.Controls.Add( this.pbRecover );
		this.panContainer.Controls.Add( this.lblRecoverTitle );
		this.panContainer.Controls.Add( this.btnLocksmith );
		this.panContainer.Controls.Add( this.lblLocksmithHelpText );
		this.panContainer.Controls.Add( this.pbLocksmith );
		this.panContainer.Controls.Add( this.lblLocksmithTitle );
		this.panContainer.Dock = DockStyle.Fill;
		this.panContainer.Location = new System.Drawing.Point( 0, 0 );
		this.panContainer.Name = "panContainer";
		this.localizer.SetPropertyName( this.panContainer, "" );
		this.localizer.SetResourceName( this.panContainer, "" );
		this.panContainer.Size = new System.Drawing.Size( 642, 561 );
		this.panContainer.TabIndex = 0;
		//
		// lblPassphraseKind
		//
		this.lblPassphraseKind.AutoSize = true;
		this.lblPassphraseKind.Font = new System.Drawing.Font( "Tahoma", 8.25f );
		this.lblPassphraseKind.Location = new System.Drawing.Point( 103, 366 );
		this.lblPassphraseKind.Name = "lblPassphraseKind";
		this.localizer.SetPropertyName( this.lblPassphraseKind, "" );
		this.localizer.SetResourceName( this.lblPassphraseKind, "PassphraseKind" );
		this.lblPassphraseKind.Size = new System.Drawing.Size( 98, 13 );
		this.lblPassphraseKind.TabIndex = 10;
		//
		// lblShowPassphraseKind
		//
		this.lblShowPassphraseKind.AutoSize = true;
		this.lblShowPassphraseKind.Font = new System.Drawing.Font( "Tahoma", 8.25f, System.Drawing.FontStyle.Bold );
		this.lblShowPassphraseKind.Location = new System.Drawing.Point( 299, 366 );
		this.lblShowPassphraseKind.Name = "lblShowPassphraseKind";
		this.localizer.SetPropertyName( this.lblShowPassphraseKind, "" );
		this.localizer.SetResourceName( this.lblShowPassphraseKind, "" );
		this.lblShowPassphraseKind.Size = new System.Drawing.Size( 143, 13 );
		this.lblShowPassphraseKind.TabIndex = 11;
		this.lblShowPassphraseKind.Text = "[ShownPassphraseKind]";
		//
		// lblPassphraseHelpText
		//
		this.lblPassphraseHelpText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblPassphraseHelpText.Location = new System.Drawing.Point( 103, 286 );
		this.lblPassphraseHelpText.Name = "lblPassphraseHelpText";
		this.localizer.SetPropertyName( this.lblPassphraseHelpText, "" );
		this.localizer.SetResourceName( this.lblPassphraseHelpText, "PassphraseHelpText" );
		this.lblPassphraseHelpText.Size = new System.Drawing.Size( 411, 74 );
		this.lblPassphraseHelpText.TabIndex = 7;
		//
		// btnResetPassphrase
		//
		this.btnResetPassphrase.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnResetPassphrase.Location = new System.Drawing.Point( 520, 315 );
		this.btnResetPassphrase.Name = "btnResetPassphrase";
		this.localizer.SetPropertyName( this.btnResetPassphrase, "" );
		this.localizer.SetResourceName( this.btnResetPassphrase, "ResetPassphrase" );
		this.btnResetPassphrase.Size = new System.Drawing.Size( 101, 23 );
		this.btnResetPassphrase.TabIndex = 9;
		this.btnResetPassphrase.UseVisualStyleBackColor = true;
		this.btnResetPassphrase.Click += this.btnResetPassphrase_Click;
		//
		// btnChangePassphrase
		//
		this.btnChangePassphrase.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnChangePassphrase.Location = new System.Drawing.Point( 520, 286 );
		this.btnChangePassphrase.Name = "btnChangePassphrase";
		this.localizer.SetPropertyName( this.btnChangePassphrase, "" );
		this.localizer.SetResourceName( this.btnChangePassphrase, "ChangePassphrase" );
		this.btnChangePassphrase.Size = new System.Drawing.Size( 101, 23 );
		this.btnChangePassphrase.TabIndex = 8;
		this.btnChangePassphrase.UseVisualStyleBackColor = true;
		this.btnChangePassphrase.Click += this.btnChangePassphrase_Click;
		//
		// pbChangePassphrase
		//
		this.pbChangePassphrase.Image = RalviRio.Resources.Icons.KeyEdit48;
		this.pbChangePassphrase.Location = new System.Drawing.Point( 32, 286 );
		this.pbChangePassphrase.Name = "pbChangePassphrase";
		this.localizer.SetPropertyName( this.pbChangePassphrase, "" );
		this.localizer.SetResourceName( this.pbChangePassphrase, "" );
		this.pbChangePassphrase.Size = new System.Drawing.Size( 48, 48 );
		this.pbChangePassphrase.SizeMode = PictureBoxSizeMode.Zoom;
		this.pbChangePassphrase.TabIndex = 83;
		this.pbChangePassphrase.TabStop = false;
		//
		// lblChangePassphraseTitle
		//
		this.lblChangePassphraseTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblChangePassphraseTitle.Font = new System.Drawing.Font( "Tahoma", 8.25f, System.Drawing.FontStyle.Bold );
		this.lblChangePassphraseTitle.Location = new System.Drawing.Point( 6, 253 );
		this.lblChangePassphraseTitle.Name = "lblChangePassphraseTitle";
		this.localizer.SetPropertyName( this.lblChangePassphraseTitle, "" );
		this.localizer.SetResourceName( this.lblChangePassphraseTitle, "ChangePassphraseTitle" );
		this.lblChangePassphraseTitle.Size = new System.Drawing.Size( 615, 20 );
		this.lblChangePassphraseTitle.TabIndex = 6;
		//
		// lblRecoverHelpText
		//
		this.lblRecoverHelpText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblRecoverHelpText.Location = new System.Drawing.Point( 100, 175 );
		this.lblRecoverHelpText.Name = "lblRecoverHelpText";
		this.localizer.SetPropertyName( this.lblRecoverHelpText, "" );
		this.localizer.SetResourceName( this.lblRecoverHelpText, "RecoverHelpText" );
		this.lblRecoverHelpText.Size = new System.Drawing.Size( 414, 48 );
		this.lblRecoverHelpText.TabIndex = 4;
		//
		// btnRecover
		//
		this.btnRecover.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnRecover.Location = new System.Drawing.Point( 520, 175 );
		this.btnRecover.Name = "btnRecover";
		this.localizer.SetPropertyName( this.btnRecover, "" );
		this.localizer.SetResourceName( this.btnRecover, "RecoverButton" );
		this.btnRecover.Size = new System.Drawing.Size( 101, 23 );
		this.btnRecover.TabIndex = 5;
		this.btnRecover.UseVisualStyleBackColor = true;
		this.btnRecover.Click += this.btnRecover_Click;
		//
		// pbRecover
		//
		this.pbRecover.Image = RalviRio.Resources.Icons.KeyOK48;
		this.pbRecover.Location = new System.Drawing.Point( 32, 175 );
		this.pbRecover.Name = "pbRecover";
		this.localizer.SetPropertyName( this.pbRecover, "" );
		this.localizer.SetResourceName( this.pbRecover, "" );
		this.pbRecover.Size = new System.Drawing.Size( 48, 48 );
		this.pbRecover.SizeMode = PictureBoxSizeMode.Zoom;
		this.pbRecover.TabIndex = 79;
		this.pbRecover.TabStop = false;
		//
		// lblRecoverTitle
		//
		this.lblRecoverTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblRecoverTitle.Font = new System.Drawing.Font( "Tahoma", 8.25f, System.Drawing.FontStyle.Bold );
		this.lblRecoverTitle.Location = new System.Drawing.Point( 6, 142 );
		this.lblRecoverTitle.Name = "lblRecoverTitle";
		this.localizer.SetPropertyName( this.lblRecoverTitle, "" );
		this.localizer.SetResourceName( this.lblRecoverTitle, "RecoverTitle" );
		this.lblRecoverTitle.Size = new System.Drawing.Size( 615, 20 );
		this.lblRecoverTitle.TabIndex = 3;
		//
		// btnLocksmith
		//
		this.btnLocksmith.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		this.btnLocksmith.Location = new System.Drawing.Point( 520, 39 );
		this.btnLocksmith.Name = "btnLocksmith";
		this.localizer.SetPropertyName( this.btnLocksmith, "" );
		this.localizer.SetResourceName( this.btnLocksmith, "LocksmithButton" );
		this.btnLocksmith.Size = new System.Drawing.Size( 101, 23 );
		this.btnLocksmith.TabIndex = 2;
		this.btnLocksmith.UseVisualStyleBackColor = true;
		this.btnLocksmith.Click += this.btnLocksmith_Click;
		//
		// lblLocksmithHelpText
		//
		this.lblLocksmithHelpText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblLocksmithHelpText.Location = new System.Drawing.Point( 100, 39 );
		this.lblLocksmithHelpText.Name = "lblLocksmithHelpText";
		this.localizer.SetPropertyName( this.lblLocksmithHelpText, "" );
		this.localizer.SetResourceName( this.lblLocksmithHelpText, "LocksmithHelpText" );
		this.lblLocksmithHelpText.Size = new System.Drawing.Size( 414, 100 );
		this.lblLocksmithHelpText.TabIndex = 1;
		//
		// pbLocksmith
		//
		this.pbLocksmith.Image = RalviRio.Resources.Icons.UserLock48;
		this.pbLocksmith.Location = new System.Drawing.Point( 32, 39 );
		this.pbLocksmith.Name = "pbLocksmith";
		this.localizer.SetPropertyName( this.pbLocksmith, "" );
		this.localizer.SetResourceName( this.pbLocksmith, "" );
		this.pbLocksmith.Size = new System.Drawing.Size( 48, 48 );
		this.pbLocksmith.SizeMode = PictureBoxSizeMode.Zoom;
		this.pbLocksmith.TabIndex = 75;
		this.pbLocksmith.TabStop = false;
		//
		// lblLocksmithTitle
		//
		this.lblLocksmithTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		this.lblLocksmithTitle.Font = new System.Drawing.Font( "Tahoma", 8.25f, System.Drawing.FontStyle.Bold );
		this.lblLocksmithTitle.Location = new System.Drawing.Point( 6, 6 );
		this.lblLocksmithTitle.Name = "lblLocksmithTitle";
		this.localizer.SetPropertyName( this.lblLocksmithTitle, "" );
		this.localizer.SetResourceName( this.lblLocksmithTitle, "LocksmithTitle" );
		this.lblLocksmithTitle.Size = new System.Drawing.Size( 615, 20 );
		this.lblLocksmithTitle.TabIndex = 0;
		//
		// PageSecurity
		//
		this.AutoScaleDimensions = new System.Drawing.SizeF( 96f, 96f );
		this.AutoScaleMode = AutoScaleMode.Dpi;
		this.Controls.Add( this.panContainer );
		this.Font = new System.Drawing.Font( "Tahoma", 8.25f );
		this.Name = "PageSecurity";
		this.localizer.SetPropertyName( this, "" );
		this.localizer.SetResourceName( this, "" );
		this.Size = new System.Drawing.Size( 642, 561 );
		( (System.ComponentModel.ISupportInitialize)this.localizer ).EndInit();
		this.panContainer.ResumeLayout( false );
		this.panContainer.PerformLayout();
		( (System.ComponentModel.ISupportInitialize)this.pbChangePassphrase ).EndInit();
		( (System.ComponentModel.ISupportInitialize)this.pbRecover ).EndInit();
		( (System.ComponentModel.ISupportInitialize)this.pbLocksmith ).EndInit();
		this.ResumeLayout( false );
	}

	#endregion
}
