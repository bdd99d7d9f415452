/*
 * A login dialog that leads the user through username entry, password sign-in or browser-based
 * OpenID sign-in, a forced password change, and MFA setup or code entry, showing one panel at a
 * time. The static ShowDialog seeds the fields, calls SetStep and reads the results back after the
 * dialog closes with OK. Each button handler calls ServerConnection and then either moves to
 * another step through SetStep or sets DialogResult. The client field is the shared session:
 * sign-in creates it, MFA and password change use it, the back links and cancel dispose it, and on
 * OK it is handed to the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Database;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;
using RalviRio.Resources;

namespace RalviRio.Common.Dialogs
{
	//-----------------------------------------------------------------------------
	/// <exclude/>
	internal sealed partial class LoginDialog : MSForm, IHelpTopicProvider
	{
		#region options
		//---------------------------------------------------------------------
		[Flags]
		public enum Options
		{
			None = 0,
			/// <summary>
			/// Bit values combine with |; LoginDialog_Shown turns each set flag into an enabled
			/// control, and ShowDialog writes rememberPassword back only when this bit is set.
			/// </summary>
			CanChangeRememberPassword = 1,
			CanChangeLanguage = 2
		}

		//---------------------------------------------------------------------
		public enum Step
		{
			/// <summary>
			/// SetStep and SetVisibleStep dispatch on these values by case, so a new step needs a
			/// case in both plus a stored panel height.
			/// </summary>
			Username = 0,
			Password,
			NewPassword,
			FinalizeMfa,
			MfaCode,
		}
		#endregion
		#region dialog height
		//--------------------------------------------------------------------
		private Options options;

		/// <summary>
		/// Window frame height plus header and bottom bar, measured in the constructor; SetStep
		/// adds the active panel's height to it. With the designer sizes that is 81 + 42 plus the
		/// frame.
		/// </summary>
		private int dlgHeightWithoutPanels;
		/// <summary>
		/// Designed panel heights, captured right after InitializeComponent so each step can size
		/// the form to its own panel.
		/// </summary>
		private int pnlPasswordHeight;
		private int pnlUsernameHeight;
		private int pnlNewPasswordHeight;
		private int pnlFinalizeMfaHeight;
		private int pnlTotpHeight;

		/// <summary>
		/// Passed to every ServerConnection call; in the FinalizeMfa step its URI path also
		/// supplies the tenant name.
		/// </summary>
		private string hostAndPort;
		/// <summary>
		/// The password given to ShowDialog: the old password for SessionChangePassword and an
		/// input to IsValidRepeatedPassword.
		/// </summary>
		private string initialPassword;
		/// <summary>
		/// Sent with password authentication; when non-null, SetStep pre-checks the trust-device
		/// box on both MFA steps.
		/// </summary>
		private string initialTrustedDeviceToken;
		/// <summary>
		/// Returned to the caller; ShowDialog resets it to null, and it is set on a non-MFA sign-in
		/// or by a successful MFA unlock that returned a token.
		/// </summary>
		private string newTrustedDeviceToken;
		private ServerConnection client;
		private Step initialStep;
		private Step currentStep;
		/// <summary>
		/// UTC time before which sign-in stays delayed; ShowDialog starts it at now, so the first
		/// Password step has no wait.
		/// </summary>
		private DateTime nextAllowedLoginTime;
		/// <summary>
		/// When non-null after password authentication, MFA still needs setting up, and this secret
		/// feeds the QR code.
		/// </summary>
		private string mfaSecret;
		#endregion
		#region events
		//---------------------------------------------------------------------
		private void LoginDialog_Shown(object sender, EventArgs e)
		{
			chkRememberPassword.Enabled = FlagsHelper.IsSet(options, Options.CanChangeRememberPassword);
			cmbLanguage.Enabled = FlagsHelper.IsSet(options, Options.CanChangeLanguage);

			// SetStep already ran in ShowDialog; running it again here repeats the focus and caret
			// placement now that the controls are visible.
			SetStep(initialStep);
			CenterToParent();
		}

		//---------------------------------------------------------------------
		private void cmbLanguage_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Localize re-applies every resource string in the new language before the choice is
			// persisted.
			CultureSetup.DefaultUILanguage = cmbLanguage.Text;
			Localize();

			CultureSetup.WriteToRegistry();
		}

		//---------------------------------------------------------------------
		private void lblHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}

		//---------------------------------------------------------------------
		private void lblAbout_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// An unknown product type is resolved from the whitelabel flag before the check, which
			// accepts only Server and ServiceProviderEdition.
			if (ProductInfo.ProductType == ProductType.Unknown)
			{
				ProductInfo.ProductType = ProductInfo.IsWhitelabel ? ProductType.ServiceProviderEdition : ProductType.Server;
			}

			if (!FlagsHelper.In(ProductInfo.ProductType, new[] { ProductType.Server, ProductType.ServiceProviderEdition }))
			{
				throw new Exception("Invalid Product");
			}

			HtmlViewerDialog.ShowDialog(this, ProductInfo.GetProductAboutHtml(), 2f, null);
		}

		//---------------------------------------------------------------------
		private void btnSignIn_Click(object sender, EventArgs e)
		{
			// lblUsername holds the name confirmed at the Password step; it is passed by ref, so
			// the name the server returns is the one stored in the new ServerConnection.
			string username = lblUsername.Text;
			string password = edtPassword.Text;
			// True when the dialog was opened directly at the Password step rather than after the
			// Next button.
			bool doPasswordOnlyLogin = (initialStep == Step.Password);

			try
			{
				MSBinaryString? sessionID = null;
				bool mfaCodeRequired = false;

				// Authentication runs inside the progress dialog; sessionID, mfaCodeRequired and
				// mfaSecret are assigned in the lambda and read after Show returns.
				ProgressDialog.Show(this, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
					_ =>
					{
						try
						{
							sessionID = ServerConnection.PasswordAuthentication(hostAndPort, ref username, password, doPasswordOnlyLogin, initialTrustedDeviceToken, out mfaCodeRequired, out mfaSecret);
						}
						catch
						{
							// Make sure we show the certificate validation exception (if any).
							if (CertificateHelper2.LastCaughtCertificateValidationException != null)
							{
								throw CertificateHelper2.LastCaughtCertificateValidationException;
							}
							throw;
						}
					});

				// A missing session is reported the same way as rejected credentials.
				if (!sessionID.HasValue)
				{
					throw new ServerLoginFailedException();
				}

				client = new ServerConnection(hostAndPort, sessionID.Value, username, false,
					Authentication.AuthenticationMethod.Standard)
				{
					RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback()
				};

				if (mfaCodeRequired)
				{
					// A secret from the server means MFA is not yet set up, so the QR setup page
					// is shown; otherwise the user enters a code.
					SetStep(mfaSecret != null ? Step.FinalizeMfa : Step.MfaCode);
				}
				else
				{
					// Without MFA the caller's existing trusted-device token is passed back
					// unchanged.
					newTrustedDeviceToken = initialTrustedDeviceToken;
					CheckChangePasswordRequired();
				}
			}
			catch (Exception ex)
			{
				// Dispose any partially initialized client to avoid resource leaks
				DisposeHelper.DisposeAndNull(ref client);

				string errorMessage;
				// The admin hint is added only when a local server configuration executable is
				// known.
				if (ex is ServerLoginFailedException &&
					ProductInfo.ServerConfigExecutablePath != null)
				{
					errorMessage = ExceptionHelper.Format(ex) + Environment.NewLine + Environment.NewLine +
									SR.LoginDialogLocalhostAdminAdminHint;
				}
				else if (ex is LoginDelayedException delayedException)
				{
					errorMessage = ExceptionHelper.Format(ex);

					if (ProductInfo.ServerConfigExecutablePath != null)
					{
						errorMessage += Environment.NewLine + Environment.NewLine + SR.LoginDialogLocalhostAdminAdminHint;
					}

					// The remaining wait is rounded and clamped: a delay of 5 gives 5, a time
					// already past gives 0, and Min keeps the int cast from overflowing.
					nextAllowedLoginTime = DateTime.UtcNow.AddSeconds(delayedException.DelayedBySeconds);
					int secondsWaitTime = Math.Max(0, (int)Math.Round(Math.Min((nextAllowedLoginTime - DateTime.UtcNow).TotalSeconds, int.MaxValue)));

					// Delays of 0 or 1 second leave the button enabled, so a delay that has nearly
					// run out does not disable it.
					if (secondsWaitTime >= 2) // reduces probability to disable the button when the user clicks "Sign-In"
					{
						// The lambda is the same non-empty password test that
						// edtPassword_TextChanged uses to enable the button.
						btnSignIn.DisableFor(secondsWaitTime, () => edtPassword.TextNormalized != null);
					}
				}
				else if (ex is LoginDisabledBySafeModeException)
				{
					errorMessage = SR.LoginDialogErrorSafeModeActive;
				}
				else
				{
					errorMessage = ExceptionHelper.Format(ex);
				}

				MessageDisplay.Exception(null, ex, errorMessage);
			}
		}

		//---------------------------------------------------------------------
		private void btnNext_Click(object sender, EventArgs e)
		{
			// A null TextNormalized is the same condition that keeps btnNext disabled, so a click
			// through the accept key does nothing.
			string username = edtUsername.TextNormalized;

			if (username == null)
				return;

			AuthenticationPrecheckResult authenticationTypePrecheckResult;
			try
			{
				// The server reports which authentication type this user has: Internal goes to the
				// password page, and any other type goes to the browser flow.
				authenticationTypePrecheckResult = ServerConnection.AuthenticationTypePrecheck(hostAndPort, username, true);
			}
			catch
			{
				// Make sure we show the certificate validation exception (if any).
				if (CertificateHelper2.LastCaughtCertificateValidationException != null)
				{
					throw CertificateHelper2.LastCaughtCertificateValidationException;
				}
				throw;
			}

			if (authenticationTypePrecheckResult.AuthenticationType == OpenIdAuthenticationType.Internal)
			{
				SetStep(Step.Password);
			}
			else
			{
				// Setting Text to null leaves an empty string, which ShowDialog turns into a null
				// password for externally authenticated users.
				edtPassword.Text = null;

				try
				{
					// A true result means the client has already been created, so the dialog can
					// close with OK.
					if (OpenIDAuthentication(authenticationTypePrecheckResult))
					{
						DialogResult = DialogResult.OK;
					}
				}
				catch (ServerLoginFailedException)
				{
					// after exception, disposed dialog is not reactivated - weird side-effects
					Activate();
					throw;
				}
			}
		}

		//---------------------------------------------------------------------
		private bool OpenIDAuthentication(AuthenticationPrecheckResult response)
		{
			try
			{
				// If the browser cannot be opened, the error is shown and false keeps the dialog
				// on the username step.
				BrowserLauncher.OpenInWebBrowser(response.OpenIDRedirectUrl, true);
			}
			catch (Exception ex)
			{
				MessageDisplay.Exception(this, ex);
				return false;
			}

			MSBinaryString? sessionID = null;
			string username = null;

			ProgressDialog.Show(this, SR.OpenIDProgress, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
				_ =>
				{
					// Runs in the progress dialog until the OpenID exchange yields a session and
					// the server-side username.
					sessionID = ServerConnection.AuthenticateOpenIDConnect(hostAndPort, response, false, out username);
				});

			if (sessionID.HasValue)
			{
				// ShowDialog reads edtUsername, so the caller receives the name the server
				// reported.
				edtUsername.Text = username;
				client = new ServerConnection(hostAndPort, sessionID.Value, username, false,
					Authentication.AuthenticationMethod.ExternalAuth)
				{
					RemoteCertificateValidationCallback = CertificateHelper2.GetRemoteCertificateValidationCallback()
				};
			}

			return sessionID.HasValue;
		}

		//---------------------------------------------------------------------
		private void edtUsername_TextChanged(object sender, EventArgs e)
		{
			// Each TextChanged handler repeats the enabling rule that SetStep applies when it
			// enters that step; keep the two in step.
			btnNext.Enabled = edtUsername.TextNormalized != null;
		}

		//---------------------------------------------------------------------
		private void edtPassword_TextChanged(object sender, EventArgs e)
		{
			btnSignIn.Enabled = edtPassword.TextNormalized != null;
		}

		//---------------------------------------------------------------------
		private void edtNewAndRepeatedPassword_TextChanged(object sender, EventArgs e)
		{
			btnOkNewPassword.Enabled = edtNewPassword.TextNormalized != null && edtRepeatPassword.TextNormalized != null;
		}

		//---------------------------------------------------------------------
		private void lblChangeUsername_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Back to the username page; if a different username is then chosen, the Password step
			// clears the old password.
			SetStep(Step.Username);
		}

		//---------------------------------------------------------------------
		private void lblBackToLogin_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Leaves the forced-change page for the password page, where the existing session is
			// still held.
			SetStep(Step.Password);
		}

		//---------------------------------------------------------------------
		private void btnOkNewPassword_Click(object sender, EventArgs e)
		{
			if (client == null)
			{
				throw new InvalidOperationException("No active connection to RalviRio Server found.");
			}

			string newPassword = edtNewPassword.Text;
			string errorMessage;

			// Repeat and old-password checks run before the password-rule check, so a mismatch is
			// reported first.
			if (!PasswordValidation.IsValidRepeatedPassword(newPassword, edtRepeatPassword.Text, initialPassword, out errorMessage))
			{
				MessageDisplay.Error(this, errorMessage);
				return;
			}

			if (!PasswordValidation.IsValidPassword(newPassword, edtUsername.TextNormalized, out errorMessage))
			{
				MessageDisplay.Error(this, errorMessage);
				return;
			}

			// Changes the password inside the current session; because currentStep is NewPassword,
			// ShowDialog returns the new password.
			client.Intf.SessionChangePassword(initialPassword, newPassword);
			DialogResult = DialogResult.OK;
		}

		//---------------------------------------------------------------------
		string IHelpTopicProvider.GetHelpTopicId()
		{
			// Chooses the help topic from the current step, so the forced-change page gets its own
			// topic.
			if (this.currentStep == Step.NewPassword)
			{
				return "comp_forcechangepassword";
			}
			else
			{
				return "gsta_login";
			}
		}

		//---------------------------------------------------------------------
		private void lblBackToUsernameFinalize_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			DisposeAndBackToUsername();
		}

		//---------------------------------------------------------------------
		private void lblBackToUsernameTotp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			DisposeAndBackToUsername();
		}

		//---------------------------------------------------------------------
		private void btnOkFinalizeMfa_Click(object sender, EventArgs e)
		{
			HandleMfa(edtFinalizeMfa, msCheckBoxTrustDeviceFinalizeMfa.Checked);
		}

		//---------------------------------------------------------------------
		private void btnOkTotp_Click(object sender, EventArgs e)
		{
			HandleMfa(edtMfaCode, msCheckBoxTrustDeviceMfaCode.Checked);
		}

		//---------------------------------------------------------------------
		private void HandleMfa(MSTextBox textBox, bool requestTrustedDeviceToken)
		{
			try
			{
				// The out variable shadows the field, hence the this. qualifier when the token is
				// stored.
				if (client.UnlockSessionWithMfaCode(textBox.TextNormalized, requestTrustedDeviceToken, out string newTrustedDeviceToken))
				{
					// A token is kept only when the user asked for one and the server returned
					// one; otherwise the previous value stays.
					if (requestTrustedDeviceToken && newTrustedDeviceToken != null)
					{
						this.newTrustedDeviceToken = newTrustedDeviceToken;
					}

					CheckChangePasswordRequired();
					return;
				}

				// A wrong code keeps the step and the session; the box is cleared and refocused
				// for another try.
				MessageDisplay.Error(this, SR.LoginDialogMfaCodeInvalid);
				textBox.Text = string.Empty;
				textBox.Focus();
			}
			catch (ServerLoginFailedException)
			{
				// A rejected unlock is treated as an expired session, and the flow restarts from
				// the username page.
				MessageDisplay.Error(this, SR.LoginDialogSessionTimedOut);
				DisposeAndBackToUsername();
			}
			catch (Exception ex)
			{
				MessageDisplay.Exception(this, ex);
				DisposeAndBackToUsername();
			}
		}

		//---------------------------------------------------------------------
		private void DisposeAndBackToUsername()
		{
			DisposeHelper.SafeDisposeAndNull(ref this.client);
			SetStep(Step.Username);
		}

		//---------------------------------------------------------------------
		private void edtMfaFinalize_TextChanged(object sender, EventArgs e)
		{
			btnOkFinalizeMfa.Enabled = edtFinalizeMfa.TextNormalized != null;
		}

		//---------------------------------------------------------------------
		private void edtTotp_TextChanged(object sender, EventArgs e)
		{
			btnOkMfaCode.Enabled = edtMfaCode.TextNormalized != null;
		}
		#endregion
		#region setsteps
		//---------------------------------------------------------------------
		public static bool ShowDialog(IWin32Window owner, string hostAndPort, ref string userName,
										ref string password, ref string trustedDeviceToken,
										ref bool? rememberPassword,
										Options options, ref ServerConnection client, Step initialStep, string mfaSecret)
		{
			// The using block disposes the form, but the client reference has already been handed
			// to the caller or disposed.
			using (LoginDialog dialog = new LoginDialog())
			{
				dialog.client = client;
				dialog.options = options;

				// DataSource is set before Text so the current language can be matched to an item.
				dialog.cmbLanguage.DataSource = CultureSetup.LanguageNames;
				dialog.cmbLanguage.Text = CultureSetup.DefaultUILanguage;

				// With no stored preference, the box is checked exactly when a password was
				// supplied.
				dialog.chkRememberPassword.Checked = rememberPassword ?? (password != null);
				dialog.hostAndPort = hostAndPort;
				dialog.edtUsername.Text = userName;
				// The labels are filled here because the dialog can start directly at the Password
				// or MFA steps.
				dialog.lblUsername.Text = userName;
				dialog.lblUsernameMfaCode.Text = userName;
				dialog.lblUsernameFinalizeMfa.Text = userName;
				dialog.edtPassword.Text = password;
				dialog.initialPassword = password;
				dialog.mfaSecret = mfaSecret;
				dialog.initialTrustedDeviceToken = trustedDeviceToken;
				dialog.newTrustedDeviceToken = null;
				dialog.initialStep = initialStep;
				dialog.nextAllowedLoginTime = DateTime.UtcNow;

				// The first SetStep lays out and sizes the form before it appears; Shown runs it
				// again.
				dialog.SetStep(initialStep);

				if (dialog.ShowDialog(owner) != DialogResult.OK)
				{
					// On cancel, any session is disposed and the caller's client reference is
					// cleared.
					dialog.client?.Dispose();
					client = null;
					return false;
				}

				if (FlagsHelper.IsSet(dialog.options, Options.CanChangeRememberPassword))
				{
					rememberPassword = dialog.chkRememberPassword.Checked;
				}

				userName = TextNormalizer.Normalize(dialog.edtUsername.Text);

				// After a forced change the new password is returned, because the old one is no
				// longer valid.
				if (dialog.currentStep == Step.NewPassword)
				{
					password = dialog.edtNewPassword.Text;
				}
				else
				{
					password = dialog.edtPassword.Text;
				}

				// Example: after OpenID sign-in edtPassword is empty, so the caller receives null
				// rather than an empty string.
				if (password == string.Empty)
				{
					password = null;
				}

				trustedDeviceToken = dialog.newTrustedDeviceToken;
				client = dialog.client;

				return true;
			}
		}

		//---------------------------------------------------------------------
		private LoginDialog()
		{
			InitializeComponent();

			// Measured before SetStep moves any panel, while the form still has its designed size.
			dlgHeightWithoutPanels = this.Height - this.ClientSize.Height +
							picLoginDialogHeader.Height + pnlButtons.Height;
			pnlPasswordHeight = pnlPassword.Height;
			pnlUsernameHeight = pnlUsername.Height;
			pnlNewPasswordHeight = pnlNewPassword.Height;
			pnlFinalizeMfaHeight = pnlFinalizeMfa.Height;
			pnlTotpHeight = pnlMfaCode.Height;

			ApplyBranding();
			Localize();
		}

		//---------------------------------------------------------------------
		private void SetStep(Step step)
		{
			// Layout stays suspended while panels are reparented and the height changes; finally
			// resumes it even if a step throws.
			this.SuspendLayout();

			MSTextBox focusTextBox = null;

			try
			{
				SetVisibleStep(step);

				switch (step)
				{
					case Step.Username:
						AcceptButton = this.btnNext;
						focusTextBox = this.edtUsername;
						Height = dlgHeightWithoutPanels + pnlUsernameHeight;

						this.btnNext.Enabled = this.edtUsername.TextNormalized != null;

						break;

					case Step.Password:

						AcceptButton = this.btnSignIn;
						focusTextBox = this.edtPassword;

						int secondsWaitTime = 0;

						// A different username discards the old password; the same username keeps
						// it but applies any remaining server delay. Example: nextAllowedLoginTime
						// 10 s ahead gives a 10-second DisableFor.
						if (string.Compare(lblUsername.Text, this.edtUsername.TextNormalized, StringComparison.InvariantCultureIgnoreCase) != 0)
						{
							this.edtPassword.Text = null;
						}
						else
						{
							// login retries are delayed by the server
							secondsWaitTime = Math.Max(0, (int)Math.Round(Math.Min((nextAllowedLoginTime - DateTime.UtcNow).TotalSeconds, int.MaxValue)));
						}

						lblUsername.Text = this.edtUsername.TextNormalized;

						if (secondsWaitTime >= 2) // reduces probability to disable the button when the user clicks "Sign-In"
						{
							this.btnSignIn.DisableFor(secondsWaitTime, () => this.edtPassword.TextNormalized != null);
						}
						else
						{
							// Stops any countdown still running from an earlier delay before
							// enabling the button from the password text.
							this.btnSignIn.DisableCounter();
							this.btnSignIn.Enabled = this.edtPassword.TextNormalized != null;
						}

						Height = dlgHeightWithoutPanels + pnlPasswordHeight;

						break;

					case Step.NewPassword:

						AcceptButton = this.btnOkNewPassword;
						focusTextBox = this.edtNewPassword;
						Height = dlgHeightWithoutPanels + pnlNewPasswordHeight;

						this.btnOkNewPassword.Enabled = this.edtNewPassword.TextNormalized != null && this.edtRepeatPassword.TextNormalized != null;

						break;

					case Step.FinalizeMfa:

						AcceptButton = this.btnOkFinalizeMfa;
						focusTextBox = this.edtFinalizeMfa;
						Height = dlgHeightWithoutPanels + pnlFinalizeMfaHeight;
						lblUsernameFinalizeMfa.Text = lblUsername.Text;

						if (initialTrustedDeviceToken != null)
						{
							msCheckBoxTrustDeviceFinalizeMfa.Checked = true;
						}

						// only used as identifier in authenticator apps
						string issuerAndLabel;

						// Needs the client created by sign-in. For ServiceProviderEdition the
						// tenant is the URI path without its leading slash, so "/tenant1" becomes
						// "tenant1".
						if (client.ProductType == ProductType.ServiceProviderEdition)
						{
							string tenantName = new Uri(hostAndPort).AbsolutePath.TrimStart('/');
							issuerAndLabel = (ProductInfo.ClientBranding.ClientName ?? "RalviRio Service Provider Edition") + " - " + tenantName;
						}
						else
						{
							// For other products the label uses the host parsed from hostAndPort,
							// with the default RPC port assumed.
							string serverName = HostPortAddress.Parse(hostAndPort, FastRpcClient.DefaultPort, HostPortAddress.AddressParseMode.Legacy).Host;
							issuerAndLabel = "RalviRio Server - " + serverName;
						}

						// The QR code encodes username, secret and label for an authenticator app;
						// lblMfaSecret shows the secret for manual entry.
						pbQRCode.Image = TotpHelper.CreateQRImage(lblUsername.Text, mfaSecret, issuerAndLabel, false);
						lblMfaSecret.Text = TotpHelper.ToDisplayString(mfaSecret);
						edtFinalizeMfa.Text = String.Empty;
						btnOkFinalizeMfa.Enabled = false;

						break;

					case Step.MfaCode:

						AcceptButton = this.btnOkMfaCode;
						focusTextBox = this.edtMfaCode;
						Height = dlgHeightWithoutPanels + pnlTotpHeight;
						lblUsernameMfaCode.Text = lblUsername.Text;
						edtMfaCode.Text = String.Empty;
						btnOkMfaCode.Enabled = false;

						if (initialTrustedDeviceToken != null)
						{
							msCheckBoxTrustDeviceMfaCode.Checked = true;
						}

						break;
				}

				// Set only after the switch completes; GetHelpTopicId and ShowDialog read it.
				currentStep = step;
			}
			finally
			{
				ResumeLayout();
			}

			// Focus runs after ResumeLayout, and the caret goes to the end of any existing text.
			if (focusTextBox != null)
			{
				focusTextBox.Focus();
				focusTextBox.SelectionStart = focusTextBox.Text?.Length ?? 0;
				focusTextBox.SelectionLength = 0;
			}
		}

		//---------------------------------------------------------------------
		private void MovePanelsToTabPages()
		{
			// order panels to tab pages to avoid mixing
			pnlUsername.Parent = tbpUsername;
			pnlPassword.Parent = tbpPassword;
			pnlNewPassword.Parent = tbpNewPassword;
			pnlFinalizeMfa.Parent = tbpFinalizeMfa;
			pnlMfaCode.Parent = tbpMfaCode;
		}

		//---------------------------------------------------------------------
		private void SetVisibleStep(Step step)
		{
			// Every panel first returns to a page of the hidden tbcPages, so only the panel moved
			// into pnlMainContent is visible; unknown steps fall back to Username.
			MovePanelsToTabPages();

			switch (step)
			{
				case Step.Username:
				default:
					pnlUsername.Parent = pnlMainContent;
					pnlUsername.Visible = true;
					break;

				case Step.Password:
					this.pnlPassword.Parent = pnlMainContent;
					this.pnlPassword.Visible = true;
					break;

				case Step.NewPassword:
					this.pnlNewPassword.Parent = pnlMainContent;
					this.pnlNewPassword.Visible = true;
					break;

				case Step.FinalizeMfa:
					this.pnlFinalizeMfa.Parent = pnlMainContent;
					this.pnlFinalizeMfa.Visible = true;
					break;

				case Step.MfaCode:
					this.pnlMfaCode.Parent = pnlMainContent;
					this.pnlMfaCode.Visible = true;
					break;
			}
		}
		#endregion
		#region internal functions
		//---------------------------------------------------------------------
		private void ApplyBranding()
		{
			if (ProductInfo.ClientBranding.LoginHeaderImage != null)
			{
				picLoginDialogHeader.Image = ProductInfo.ClientBranding.LoginHeaderImage;
			}

			// A branding highlight colour overrides the default for the step icons and the back
			// links.
			Color linkColor = ProductInfo.DefaultHighlightColor;
			if (ProductInfo.ClientBranding.HighlightColor.HasValue)
			{
				linkColor = ProductInfo.ClientBranding.HighlightColor.Value;
			}

			this.icoUsername2.HighlightColor = linkColor;
			this.icoUsername.HighlightColor = linkColor;
			this.icoUsernameMfaCode.HighlightColor = linkColor;
			this.icoPassword.HighlightColor = linkColor;
			this.icoNewPassword.HighlightColor = linkColor;
			this.icoRepeatPassword.HighlightColor = linkColor;
			this.icoFinalizeMfa.HighlightColor = linkColor;
			this.icoMfaCode.HighlightColor = linkColor;

			lblChangeUsername.LinkColor = linkColor;
			lblChangeUsername.ActiveLinkColor = linkColor;

			lblBackToLogin.LinkColor = linkColor;
			lblBackToLogin.ActiveLinkColor = linkColor;

			lblBackToUsernameFinalizeMfa.LinkColor = linkColor;
			lblBackToUsernameFinalizeMfa.ActiveLinkColor = linkColor;

			lblBackToUsernameMfaCode.LinkColor = linkColor;
			lblBackToUsernameMfaCode.ActiveLinkColor = linkColor;

			pnlButtons.SeparatorColor = ProductInfo.VeryLightGrey;
		}

		//---------------------------------------------------------------------
		private void Localize()
		{
			this.Text = SR.LoginDialogTitle(ProductInfo.GetFullAppName(false));

			// Applies the resource names set in the designer using the "LoginDialog_" prefix; the
			// edit boxes have empty resource names, so their cue banners are set below.
			localizer.Execute(GetType().Assembly);

			edtPassword.CueBanner = SR.LoginDialogPassword;
			edtUsername.CueBanner = SR.LoginDialogUsername;
			edtNewPassword.CueBanner = SR.LoginDialogNewPassword;
			edtRepeatPassword.CueBanner = SR.LoginDialogRepeatPassword;
			edtFinalizeMfa.CueBanner = SR.LoginDialogMfaCode;
			edtMfaCode.CueBanner = SR.LoginDialogMfaCode;
		}

		//---------------------------------------------------------------------
		private void CheckChangePasswordRequired()
		{
			string username = lblUsername.Text;
			string password = edtPassword.Text;

			// The forced change applies only to an admin account with password "admin" (name
			// compared case-insensitively, password exactly) that the server confirms is an
			// administrator.
			if (username.Equals("admin", StringComparison.InvariantCultureIgnoreCase) && password == "admin" &&
				client.Intf.SessionGetUserIsAdmin())
			{
				// note the initial password her will be used to validate the new password
				initialPassword = password;
				SetStep(Step.NewPassword);
			}
			else
			{
				// Any other account finishes sign-in, and the dialog closes with OK.
				DialogResult = DialogResult.OK;
			}
		}
		#endregion
	}
}
