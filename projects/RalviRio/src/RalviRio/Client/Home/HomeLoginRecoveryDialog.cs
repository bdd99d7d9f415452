/*
 * Runs a two-page wizard for getting back into the archive. The first page checks a recovery
 * passphrase against the key manager. The second sets a new password and stores its bytes in
 * MasterKeyPassword. The private constructor loads both pages into the wizard panel, grows the
 * form so the largest page fits, and moves onto the first page. OK runs the current page's
 * ProcessPage, and its result decides whether the dialog stays, advances or closes with OK. Pages
 * call back through IHomeLoginWizard to refresh the OK button and to reach the shared KeyManager.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using RalviRio.Controls;

namespace RalviRio.Client.Home
{
	[HelpTopic( "tech_passwordprotection" )]
	public class HomeLoginRecoveryDialog : MSForm, IHomeLoginWizard
	{
		#region Fields

		private KeyManager keyManagement;
		private IContainer components;
		private PictureBox picLoginDialogHeader;
		private MSButton btnHelp;
		private MSButton btnOK;
		private MSButton btnCancel;
		private ResourceLocalizer localizer;
		private WizardPanel wizard;

		#endregion

		#region Properties

		/// <summary>
		/// Stays null unless the reset page finishes, so a cancelled run hands back null.
		/// </summary>
		public byte[] MasterKeyPassword { get; set; }

		public KeyManager KeyManagement
		{
			get { return keyManagement; }
		}

		#endregion

		/// <summary>
		/// The password bytes are copied out before the using block disposes the form; callers
		/// should check the returned result, since the bytes are null unless the wizard finished.
		/// </summary>
		public static DialogResult ShowRecovery( IWin32Window owner, KeyManager keyManagement, out byte[] masterKeyPassword )
		{
			using( HomeLoginRecoveryDialog dialog = new HomeLoginRecoveryDialog( keyManagement ) )
			{
				dialog.ShowDialog( owner );
				masterKeyPassword = dialog.MasterKeyPassword;
				return dialog.DialogResult;
			}
		}

		public HomeLoginRecoveryDialog()
		{
			InitializeComponent();
			localizer.Execute( GetType().Assembly );
		}

		private HomeLoginRecoveryDialog( KeyManager keyManagement ): this()
		{
			this.keyManagement = keyManagement;
			MasterKeyPassword = null;

			// SetPages returns the largest page size, and the form grows by any shortfall. For
			// example, a page 400 wide in the 386-wide panel widens the form by 14, and the panel,
			// anchored on all sides, grows with it.
			Size biggestPageSize = wizard.SetPages( new Control[]
			{
				new HomeLoginRecoveryControl( this ),
				new HomeLoginResetPasswordControl( this ),
			} );

			if( wizard.Width < biggestPageSize.Width )
			{
				Width += biggestPageSize.Width - wizard.Width;
			}

			if( wizard.Height < biggestPageSize.Height )
			{
				Height += biggestPageSize.Height - wizard.Height;
			}

			// Advances the wizard so a page is current before UpdateUI reads it for the OK
			// button's state and text.
			wizard.GoNext();
			UpdateUI();
		}

		#region Event Handlers

		private void btnHelp_Click( object sender, EventArgs e )
		{
			HelpService.ProcessHelpRequest( this );
		}

		private void btnOk_Click( object sender, EventArgs e )
		{
			// Only pages that implement IHomeLoginWizardPage respond; with any other current page,
			// OK does nothing.
			IHomeLoginWizardPage page = wizard.CurrentPage as IHomeLoginWizardPage;
			if( page != null )
			{
				switch( page.ProcessPage() )
				{
					case HomeLoginWizardPageResult.Finished:
						// The confirmation is shown only when finishing from the last page, which
						// is the password-change step.
						if( wizard.IsLastPage )
						{
							MessageDisplay.Information( this, StringResources.FinishMessageChangePassword );
						}
						// Setting DialogResult on a modal form closes it.
						DialogResult = DialogResult.OK;
						break;

					case HomeLoginWizardPageResult.Incomplete:
						// The page has already shown its error, so the wizard stays put for the
						// user to correct the input.
						break;

					case HomeLoginWizardPageResult.GoNext:
						wizard.GoNext();
						UpdateUI();
						break;

					default: throw new InvalidOperationException( "Unknown wizard page result" );
				}
			}
		}

		#endregion

		#region IHomeLoginWizard Members

		public void UpdateUI()
		{
			IHomeLoginWizardPage page = wizard.CurrentPage as IHomeLoginWizardPage;
			if( page != null )
			{
				ImageListFactory.Focus( wizard.CurrentPage );
				// Runs after each page change and on every edit a page reports, so the OK button
				// follows CanGoNext and the page's label.
				btnOK.Enabled = page.CanGoNext;
				btnOK.Text = page.NextButtonText();
			}
		}

		/// <summary>
		/// Advances without calling ProcessPage, so the current page's checks are not run.
		/// </summary>
		public void SkipToNextStep()
		{
			wizard.GoNext();
			UpdateUI();
		}

		public void PropertiesChanged()
		{
			UpdateUI();
		}

		#endregion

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
			picLoginDialogHeader = new PictureBox();
			btnHelp = new MSButton();
			btnOK = new MSButton();
			btnCancel = new MSButton();
			localizer = new ResourceLocalizer( components );
			wizard = new WizardPanel();
			( (ISupportInitialize)( picLoginDialogHeader ) ).BeginInit();
			( (ISupportInitialize)( localizer ) ).BeginInit();
			SuspendLayout();
			// 
			// picLoginDialogHeader
			// 
			picLoginDialogHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			picLoginDialogHeader.Image = RalviRio.Resources.Images.LoginDialogHeader;
			picLoginDialogHeader.Location = new Point( 0, 0 );
			picLoginDialogHeader.Margin = new Padding( 3, 3, 3, 15 );
			picLoginDialogHeader.Name = "picLoginDialogHeader";
			localizer.SetPropertyName( picLoginDialogHeader, "" );
			localizer.SetResourceName( picLoginDialogHeader, "" );
			picLoginDialogHeader.Size = new Size( 410, 81 );
			picLoginDialogHeader.SizeMode = PictureBoxSizeMode.Zoom;
			picLoginDialogHeader.TabIndex = 11;
			picLoginDialogHeader.TabStop = false;
			// 
			// btnHelp
			// 
			btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnHelp.Location = new Point( 318, 198 );
			btnHelp.Name = "btnHelp";
			localizer.SetPropertyName( btnHelp, "" );
			localizer.SetResourceName( btnHelp, "Help" );
			btnHelp.Size = new Size( 80, 23 );
			btnHelp.TabIndex = 3;
			btnHelp.Click += new EventHandler( btnHelp_Click );
			// 
			// btnOK
			// 
			btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnOK.Location = new Point( 232, 198 );
			btnOK.Name = "btnOK";
			localizer.SetPropertyName( btnOK, "" );
			localizer.SetResourceName( btnOK, "" );
			btnOK.Size = new Size( 80, 23 );
			btnOK.TabIndex = 1;
			btnOK.Text = "[Next|Finish]";
			btnOK.Click += new EventHandler( btnOk_Click );
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point( 12, 198 );
			btnCancel.Name = "btnCancel";
			localizer.SetPropertyName( btnCancel, "" );
			localizer.SetResourceName( btnCancel, "Cancel" );
			btnCancel.Size = new Size( 80, 23 );
			btnCancel.TabIndex = 2;
			// 
			// localizer
			// 
			localizer.ResourcePrefix = "HomeLoginRecoveryDialog_";
			localizer.ResourceSource = "RalviRio.Client.Home.UI";
			// 
			// wizard
			// 
			wizard.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			wizard.Location = new Point( 12, 99 );
			wizard.Name = "wizard";
			localizer.SetPropertyName( wizard, "" );
			localizer.SetResourceName( wizard, "" );
			wizard.Size = new Size( 386, 93 );
			wizard.TabIndex = 0;
			// 
			// HomeLoginRecoveryDialog
			// 
			AcceptButton = btnOK;
			AutoScaleDimensions = new SizeF( 96F, 96F );
			AutoScaleMode = AutoScaleMode.Dpi;
			CancelButton = btnCancel;
			ClientSize = new Size( 410, 233 );
			Controls.Add( wizard );
			Controls.Add( btnHelp );
			Controls.Add( btnOK );
			Controls.Add( btnCancel );
			Controls.Add( picLoginDialogHeader );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "HomeLoginRecoveryDialog";
			localizer.SetPropertyName( this, "" );
			localizer.SetResourceName( this, "Title" );
			StartPosition = FormStartPosition.CenterScreen;
			( (ISupportInitialize)( picLoginDialogHeader ) ).EndInit();
			( (ISupportInitialize)( localizer ) ).EndInit();
			ResumeLayout( false );
		}
	}
}
