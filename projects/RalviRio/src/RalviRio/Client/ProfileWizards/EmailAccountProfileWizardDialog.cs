/*
 * Collects an email address and password, then either detects the mail server settings or takes a
 * manually chosen server type, host and user name, tests them, and turns the result into an import
 * profile. UpdateUI runs after every input change: it shows or hides the manual fields, enables OK
 * through IsValid and resizes the form. ShowDialog_ seeds the address and any earlier autoconfig
 * result, shows the dialog, and returns _profile when the result is OK. btnOK_Click does the
 * detection or test inside a progress dialog and builds the profile. On failure or an SSL policy
 * error it switches to manual mode instead of closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;

using Rebex;
using System.ComponentModel;

namespace RalviRio.Client.ProfileWizards
{

	public partial class EmailAccountProfileWizardDialog : MSForm
	{

		#region Private Fields

		/// <summary>
		/// Set only by ReadProfile; ShowDialog_ returns it once the dialog closes with OK.
		/// </summary>
		private ImportProfile2 _profile;
		/// <summary>
		/// Order matters: combo index i maps to list index i - 1, because combo index 0 is the
		/// prompt item. For example, combo index 3 gives ImapSsl.
		/// </summary>
		private List<MailHostType> _supportedMailHostTypes;
		/// <summary>
		/// The address _thunderbirdServerConfig was fetched for; btnOK_Click reuses that config
		/// only while the address is unchanged.
		/// </summary>
		private string _thunderbirdAutoDiscoverLastAddress;
		private ThunderbirdAutoConfig _thunderbirdServerConfig;

		#endregion

		#region Constructors


		public EmailAccountProfileWizardDialog()
		{
			InitializeComponent();

			// Runs after InitializeComponent, because the localizer's resource names are assigned
			// there.
			localizer.Execute(this.GetType().Assembly);

			// In the UI self-test context the method stops here, so the image, host type list and
			// combo items are not set up, and _supportedMailHostTypes stays null.
			if (UiSelfTest.__UISelfTestContext) return;

			picture.Image = IconLoader.Load("GlobeDown", 48);

			_supportedMailHostTypes = new List<MailHostType>();
			_supportedMailHostTypes.Add(MailHostType.Imap);
			_supportedMailHostTypes.Add(MailHostType.ImapTls);
			_supportedMailHostTypes.Add(MailHostType.ImapSsl);
			_supportedMailHostTypes.Add(MailHostType.Pop3);
			_supportedMailHostTypes.Add(MailHostType.Pop3Tls);
			_supportedMailHostTypes.Add(MailHostType.Pop3Ssl);
			_supportedMailHostTypes.Add(MailHostType.ExchangeHttps);
			_supportedMailHostTypes.Add(MailHostType.ExchangeHttp);

			cmbServerType.Items.Clear();
			// The prompt item sits at index 0, so SelectedIndex 0 means no server type chosen;
			// IsValid rejects that in manual mode.
			cmbServerType.Items.Add(StringResources.EmailAccountSelectServerType);
			foreach (MailHostType hostType in _supportedMailHostTypes) cmbServerType.Items.Add(hostType.DisplayName);
			cmbServerType.SelectedIndex = 0;
		}

		#endregion


		#region Private Methods


		private void UpdateUI()
		{
			bool manualConfig = chkManualConfig.Checked;

			lblServerName.Visible = manualConfig;
			edtServerName.Visible = manualConfig;
			lblUserName.Visible = manualConfig;
			edtUserName.Visible = manualConfig;
			lblServerType.Visible = manualConfig;
			cmbServerType.Visible = manualConfig;
			chkIgnoreSSLPolicyErrors.Visible = manualConfig;

			// Enabled only for a real selection (index > 0) whose mapped host type is
			// SSL-encrypted.
			chkIgnoreSSLPolicyErrors.Enabled = cmbServerType.SelectedIndex > 0 &&
				_supportedMailHostTypes[cmbServerType.SelectedIndex - 1].IsSslEncrypted;

			btnOK.Enabled = IsValid();

			Control lastVisibleControl;
			if (manualConfig) lastVisibleControl = edtUserName;
			else lastVisibleControl = chkManualConfig;

			// Resizes the form so the OK button lands 30 DPI-scaled pixels below the last visible
			// control; the buttons are bottom-anchored and move with it. Example at 96 DPI, auto
			// mode: 167 (checkbox bottom) + 30 - 299 (button top) = -102, so the form shrinks by
			// 102. On the next call the button top is 197 and the delta is 0.
			int currentButtonTop = btnOK.Top;
			int extraHeight = (lastVisibleControl.Bottom + DpiScaler.Apply(30)) - currentButtonTop;
			this.Height += extraHeight;
		}


		#endregion

		#region Public Methods

		public void ReadProfile(ImportProfile2 profile)
		{
			// Throws InvalidCastException if the profile doesn't implement IConnectionSettings.
			IConnectionSettings connectorProfile = (IConnectionSettings)profile;

			_profile = profile;
			edtServerName.Text = connectorProfile.Host;
			edtUserName.Text = connectorProfile.UserName;
			MailHostType mailHostType = (MailHostType)connectorProfile.Protocol;
			// IndexOf returns -1 for a type not in the list, so the combo falls back to 0, the
			// prompt item.
			cmbServerType.SelectedIndex = _supportedMailHostTypes.IndexOf(mailHostType) + 1;
		}

		#endregion

		#region Private Methods


		private bool IsValid()
		{
			// Normalize returning null counts as empty. The password is checked raw, so spaces
			// alone pass. The server fields count only when manual config is checked.
			if (TextNormalizer.Normalize(edtEmailAddress.Text) == null) return false;
			if (!EmailValidator.IsEmailAddress(TextNormalizer.Normalize(edtEmailAddress.Text))) return false;
			if (String.IsNullOrEmpty(edtPassword.Text)) return false;
			if (chkManualConfig.Checked && TextNormalizer.Normalize(edtServerName.Text) == null) return false;
			if (chkManualConfig.Checked && TextNormalizer.Normalize(edtUserName.Text) == null) return false;
			if (chkManualConfig.Checked && cmbServerType.SelectedIndex <= 0) return false;
			return true;
		}

		#endregion

		#region Public Methods


		/// <summary>
		/// Returns null and sets showEditor false on cancel. After OK, showEditor is true only for
		/// a Google Apps profile.
		/// </summary>
		public static ImportProfile2 ShowDialog_(IWin32Window owner, ThunderbirdAutoConfig thunderbirdServerConfig, string emailAddress, out bool showEditor)
		{
			using (EmailAccountProfileWizardDialog dialog = new EmailAccountProfileWizardDialog())
			{
				dialog.edtEmailAddress.Text = emailAddress;
				// Seeds the cache so btnOK_Click skips a second autoconfig lookup while the
				// address stays unchanged.
				dialog._thunderbirdAutoDiscoverLastAddress = emailAddress;
				dialog._thunderbirdServerConfig = thunderbirdServerConfig;
				// Called before showing, so the OK state and form height match the prefilled
				// address.
				dialog.UpdateUI();

				if (dialog.ShowDialog(owner) == DialogResult.OK)
				{
					showEditor = (dialog._profile is GoogleAppsImportProfile);
					return dialog._profile;
				}
				else
				{
					showEditor = false;
					return null;
				}
			}
		}

		#endregion

		#region Event Handlers


		private void chkManualConfig_Click(object sender, EventArgs e)
		{
			UpdateUI();
		}


		private void btnOK_Click(object sender, EventArgs e)
		{
			// Assigned inside the progress delegates through the closure, then read after they
			// return.
			EwsAutoConfig settings = null;

			string owner = ClientContext.Current.UserName;
			// Always false here, so ValidateProfile's journal branch is never taken from this
			// dialog.
			bool journalMailbox = false;
			string mailBox = TextNormalizer.Normalize(edtEmailAddress.Text);
			string password = edtPassword.Text;
			IServerContext profileHost = new RpcProfileAdapter(ClientContext.Current);

			try
			{
				if (chkManualConfig.Checked)
				{
					// OK is enabled only when IsValid holds, which in manual mode requires
					// SelectedIndex > 0, so the index - 1 lookup stays in range.
					MailHostType hostType = _supportedMailHostTypes[cmbServerType.SelectedIndex - 1];
					bool ignoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
					string userName = TextNormalizer.Normalize(edtUserName.Text);
					string hostName = TextNormalizer.Normalize(edtServerName.Text);

					try
					{
						ProgressDialog.Show(this, StringResources.EmailAccountTesting, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
							delegate (ProgressContext progress)
							{
								settings = ValidateProfile(profileHost, owner, hostType, hostName, mailBox, userName, password, journalMailbox, ignoreSSLPolicyErrors);
							});
					}
					catch (Exception ex)
					{
						// A failed test is reported and the dialog stays open for correction.
						Logger.Exception(ex);
						MessageDisplay.Error(this, StringResources.EmailAccountTestFailed(ex.Message));
						return;
					}
				}
				else
				{
					// Auto-detection never ignores SSL policy errors; a failure of that kind comes
					// back through HasSSLPolicyError.
					bool ignoreSSLPolicyErrors = false;
					try
					{
					ProgressDialog.Show(this, StringResources.EmailAccountDetecting, ProgressFlags.Threadsafe | ProgressFlags.FakeCancellable,
						delegate (ProgressContext progress)
						{
							// EWS autoconfig is tried first; only when it yields null does the
							// Thunderbird-style lookup run.
							settings = ClientContext.Current.Intf.ProfileEWSAutoConfig(owner, mailBox, null, password, journalMailbox, ignoreSSLPolicyErrors);
							if (settings == null)
							{
								// Mozilla autoconfig
								if (_thunderbirdServerConfig == null || _thunderbirdAutoDiscoverLastAddress != mailBox)
								{
									_thunderbirdServerConfig = ClientContext.Current.Intf.ProfileThunderbirdAutoConfig(mailBox);
									_thunderbirdAutoDiscoverLastAddress = mailBox;
								}
								if (_thunderbirdServerConfig != null)
								{
									// Google and Outlook.com hosts get their dedicated profile
									// types, built from the address alone, rather than host-based
									// settings.
									if (GoogleHostDetector.IsGoogleServer(_thunderbirdServerConfig.HostName))
									{
										GoogleAppsImportProfile googleProfile = new GoogleAppsImportProfile(profileHost, OAuthClientType.OAuthInstalledApp);
										googleProfile.EmailAddress = mailBox;
										settings = new EwsAutoConfig(googleProfile.ToProfileInfo(), false);
									}
									else if (OutlookComAuthorization.IsOutlookComServer(_thunderbirdServerConfig.HostName))
									{
										OutlookComImportProfile outlookProfile = new OutlookComImportProfile(profileHost);
										outlookProfile.EmailAddress = mailBox;
										settings = new EwsAutoConfig(outlookProfile.ToProfileInfo(), false);
									}
									else
									{
										settings = ThunderbirdAutoDiscover.FinalizeProfile(_thunderbirdServerConfig, profileHost,
											owner, null, password, mailBox, journalMailbox, ignoreSSLPolicyErrors);
									}
								}
							}
						});
					}
					catch (ServerCancelledException)
					{
						// Rethrown so the outer handler closes the attempt silently, without
						// switching to manual mode. Any other exception is logged and treated as
						// failed detection.
						throw;
					}
					catch (Exception ex)
					{
						Logger.Exception(ex);
						settings = null;
					}

					if (settings == null)
					{
						// Failed detection turns on manual mode so the user can enter the server
						// details; the dialog stays open.
						chkManualConfig.Checked = true;
						UpdateUI();
						MessageDisplay.Error(this, StringResources.EmailAccountDetectFailed);
						return;
					}
				}
			}
			catch (ServerCancelledException)
			{
				return;
			}

			ImportProfile2 profile = (ImportProfile2)Profile2.FromProfileInfo(profileHost, settings.ProfileInfo);
			// The profile is named after the normalized email address.
			profile.Name = edtEmailAddress.TextNormalized;

			if (profile is Pop3ImportProfile)
			{
				// Any answer other than Yes leaves the dialog open without storing the profile.
				if (MessageDisplay.Show(this, StringResources.EmailAccountPop3Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
			}

			// Stores the profile and copies host, user and server type back into the fields, so
			// manual mode shows the detected values.
			ReadProfile(profile);
			if (!settings.HasSSLPolicyError)
			{
				UpdateUI();
				DialogResult = DialogResult.OK;
			}
			else
			{
				// With an SSL policy error, DialogResult stays unset and manual mode opens, so the
				// user can review the settings and tick the ignore option.
				chkManualConfig.Checked = true;
				UpdateUI();
				MessageDisplay.Error(this, RalviRio.Common.SR.ExTlsTrustFailure);
			}
		}

		/// <summary>
		/// Builds a profile of the class matching the host type, then has the server test it.
		/// Exceptions aren't caught here; btnOK_Click handles them around the progress call.
		/// </summary>
		private EwsAutoConfig ValidateProfile(IServerContext profileHost, string owner, MailHostType hostType,
		string host, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
		{
			ImportProfile2 profile;
			if (journalMailbox)
			{
				ExchangeJournalImportProfile profileOne = new ExchangeJournalImportProfile(profileHost);
				profile = profileOne;

				profileOne.Owner = owner;
				profileOne.Protocol = hostType.Protocol;
				profileOne.IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors;
				profileOne.Host = host;
				profileOne.UserName = userName;
				profileOne.Password = password;

				// A journal profile gets HttpMailbox only for the Exchange types.
				if (hostType == MailHostType.ExchangeHttp ||
					hostType == MailHostType.ExchangeHttps)
				{
					profileOne.HttpMailbox = mailAddress;
				}
			}
			else if (hostType == MailHostType.ExchangeHttp ||
				     hostType == MailHostType.ExchangeHttps)
			{
				profile = ExchangeProfile.Create(profileHost, owner, hostType, host, mailAddress, userName, password, ignoreSSLPolicyErrors);
			}
			else if (hostType == MailHostType.Imap ||
				hostType == MailHostType.ImapSsl ||
				hostType == MailHostType.ImapTls)
			{
				ImapImportProfile profileOne = new ImapImportProfile(profileHost);
				profile = profileOne;

				profileOne.Owner = owner;
				profileOne.Protocol = hostType.Protocol;
				profileOne.IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors;
				profileOne.Host = host;
				profileOne.UserName = userName;
				profileOne.Password = password;
				profileOne.EmailAddress = mailAddress;
			}
			else if (hostType == MailHostType.Pop3 ||
				hostType == MailHostType.Pop3Ssl ||
				hostType == MailHostType.Pop3Tls)
			{
				Pop3ImportProfile profileOne = new Pop3ImportProfile(profileHost);
				profile = profileOne;

				profileOne.Owner = owner;
				profileOne.Protocol = hostType.Protocol;
				profileOne.IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors;
				profileOne.Host = host;
				profileOne.UserName = userName;
				profileOne.Password = password;
				profileOne.EmailAddress = mailAddress;
			}
			else
			{
				// All eight types in _supportedMailHostTypes match a branch above, so only a type
				// outside that list reaches this.
				throw new NotImplementedException("Unknown mail host type: " + hostType);
			}

			ProfileInfo profileInfoTemp = profile.ToProfileInfo();
			ClientContext.Current.Intf.ProfileTest(profileInfoTemp.Owner, profileInfoTemp.Type, profileInfoTemp.Connector,
				profileInfoTemp.Properties, DebugLog.Enabled);

			// Wraps the ProfileInfo that just passed the server test.
			return new EwsAutoConfig(profileInfoTemp, false);
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpService.ProcessHelpRequest(this);
		}


		private void TextBox_TextChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}


		private void EmailAccountProfileWizardDialog_Shown(object sender, EventArgs e)
		{
			// When an address is prefilled, focus starts on the password field.
			if (edtEmailAddress.TextNormalized != null) ImageListFactory.Focus(edtPassword);
		}


		private void cmbServerType_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		#endregion
	}

}
