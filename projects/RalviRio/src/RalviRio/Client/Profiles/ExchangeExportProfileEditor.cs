/*
 * Edits an Exchange export profile. ReadFromProfile fills the protocol, host, credential, mailbox
 * and SSL controls, then runs UpdateUI and suggests a profile name. WriteToProfile normalizes the
 * controls back into the profile and validates host, user name and password. Edits to the user
 * name or mailbox, or a protocol change, re-run the name suggestion, and a protocol change also
 * re-runs UpdateUI.
 */
using System;
using System.Windows.Forms;


namespace RalviRio.Client.Profiles
{
	public partial class ExchangeExportProfileEditor : ProfileEditorBase
	{
		/// <summary>
		/// Localized cue banner of the host box, put back whenever an HTTP protocol is selected.
		/// </summary>
		private string _edtHostHttpCueBanner;

		public ExchangeExportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			// Read only after localizer.Execute, so the localized text is what gets saved and
			// restored.
			_edtHostHttpCueBanner = edtHost.CueBanner;
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			ExchangeExportProfile ethProfile = (ExchangeExportProfile)profile;

			cmbProtocol.Text = ethProfile.Protocol;
			edtHost.Text = ethProfile.Host;
			edtUserName.Text = ethProfile.UserName;
			edtPassword.Text = ethProfile.Password;
			edtHttpMailbox.Text = ethProfile.HttpMailbox;
			chkIgnoreSSLPolicyErrors.Checked = ethProfile.IgnoreSSLPolicyErrors;

			UpdateUI();
			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			ExchangeExportProfile ethProfile = (ExchangeExportProfile)profile;

			ethProfile.Protocol = NormStr(cmbProtocol.Text);
			ethProfile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			ethProfile.Host = NormStr(edtHost.Text);
			ethProfile.UserName = NormStr(edtUserName.Text);
			ethProfile.Password = NormPasswordStr(edtPassword.Text);
			// A mailbox is kept only for HTTP or HTTPS; any other protocol stores null, even if
			// the box held text.
			if (ethProfile.Protocol == "HTTP" || ethProfile.Protocol == "HTTPS")
			{
				ethProfile.HttpMailbox = NormStr(edtHttpMailbox.Text);
			}
			else
			{
				ethProfile.HttpMailbox = null;
			}

			// The host may be left empty only when IsHttpProtocol accepts the protocol; otherwise
			// it must be present and match HostAndPort.
			Validate((ethProfile.Host == null && ExchangeImportProfileEditor.IsHttpProtocol(ethProfile.Protocol)) ||
				(ethProfile.Host != null && HostValidation.HostAndPort.IsMatch(ethProfile.Host)),
				edtHost);
			Validate(ethProfile.UserName != null, edtUserName);
			Validate(ethProfile.Password != null, edtPassword);
		}

		private void UpdateUI()
		{
			var protocol = cmbProtocol.Text;
			bool isHttp = ExchangeImportProfileEditor.IsHttpProtocol(protocol);
			// Among the listed protocols, the checkbox shows only for IMAP-TLS, IMAP-SSL and
			// HTTPS.
			chkIgnoreSSLPolicyErrors.Visible = (protocol != "IMAP" && protocol != "HTTP");
			lblHttpMailbox.Enabled = isHttp;
			edtHttpMailbox.Enabled = isHttp;
			if (!edtHttpMailbox.Enabled)
			{
				edtHttpMailbox.Text = null;
			}
			// Non-HTTP protocols get no cue banner, so an empty host box shows no hint.
			edtHost.CueBanner = isHttp ? _edtHostHttpCueBanner : null;
			if (isHttp)
			{
				ImageListFactory.Validate(true, edtHost);
			}
		}

		private void DoSuggestProfileName()
		{
			string mailbox = null;
			if (cmbProtocol.Text == "HTTP" || cmbProtocol.Text == "HTTPS")
			{
				mailbox = NormStr(edtHttpMailbox.Text);
			}
			// For non-HTTP protocols the mailbox stays null, so only the user name feeds the
			// display name.
			string displayName = MailboxNaming.GetMailboxDisplayName(NormStr(edtUserName.Text), NormStr(mailbox));
			if (displayName == null)
			{
				// With no display name, the generic Exchange name is suggested instead.
				SuggestProfileName(new ExchangeProfileResources().GetDisplayName());
				return;
			}
			// For example, a display name X with protocol HTTPS suggests "X via HTTPS".
			SuggestProfileName(displayName + " via " + cmbProtocol.Text);
		}

		private void edtUserName_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		private void edtMailbox_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateUI();
			DoSuggestProfileName();
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			// Accept page, this implicitly writes the current UI state into the profile.
			if (!ProfileEditorHost.InvokePageAccepting())
			{
				return;
			}

			// Start test.
			ProfileEditorHost.InteractiveTest();
		}

		private void edtUserName_Leave(object sender, EventArgs e)
		{
		}
	}
}
