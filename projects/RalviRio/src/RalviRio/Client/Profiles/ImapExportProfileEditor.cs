/*
 * Edits an IMAP export profile. ReadFromProfile fills host, protocol, SSL checkbox and
 * credentials, then suggests a profile name. WriteToProfile normalizes the controls back into the
 * profile and validates host, user name and password. Changing the user name or protocol refreshes
 * the suggested name, and the test button accepts the page through the host before starting an
 * interactive test.
 */
using System;
using System.Windows.Forms;

using Rebex.Mail;


namespace RalviRio.Client.Profiles
{
	public partial class ImapExportProfileEditor : ProfileEditorBase
	{
		public ImapExportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			ImapExportProfile imapProfile = (ImapExportProfile)profile;

			edtHost.Text = imapProfile.Host;
			cmbProtocol.Text = imapProfile.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = imapProfile.IgnoreSSLPolicyErrors;
			// The SSL checkbox is hidden for plain IMAP, the only protocol without TLS or SSL
			// among the listed items.
			chkIgnoreSSLPolicyErrors.Visible = (imapProfile.Protocol != "IMAP");
			edtUserName.Text = imapProfile.UserName;
			edtPassword.Text = imapProfile.Password;

			DoSuggestProfileName();
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			ImapExportProfile imapProfile = (ImapExportProfile)profile;

			imapProfile.Host = NormStr(edtHost.Text);
			imapProfile.Protocol = NormStr(cmbProtocol.Text);
			imapProfile.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			imapProfile.UserName = NormStr(edtUserName.Text);
			imapProfile.Password = NormPasswordStr(edtPassword.Text);

			// The host is mandatory here and must match the HostAndPort pattern.
			Validate(imapProfile.Host != null && HostValidation.HostAndPort.IsMatch(imapProfile.Host), edtHost);
			Validate(imapProfile.UserName != null, edtUserName);
			Validate(imapProfile.Password != null, edtPassword);
		}

		private void DoSuggestProfileName()
		{
			string displayName = NormStr(edtUserName.Text);
			// With no user name, the IMAP connector's generic display name is suggested.
			if (displayName == null)
			{
				SuggestProfileName(new ImapConnector().GetDisplayName());
				return;
			}
			// For example, user name "u" with protocol IMAP-SSL suggests "u via IMAP-SSL".
			SuggestProfileName(displayName + " via " + cmbProtocol.Text);
		}

		private void edtUserName_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
			// Index 0 is "IMAP" in the item list, so this keeps the same visibility rule as
			// ReadFromProfile.
			chkIgnoreSSLPolicyErrors.Visible = (cmbProtocol.SelectedIndex != 0);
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
	}
}
