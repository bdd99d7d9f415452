/*
 * Edits an IMAP import profile. ReadFromProfile copies the profile into the controls.
 * WriteToProfile writes the controls back in normalized form and then validates each required
 * field against its own control. The server subtype comes from the template in
 * InitializeProfileForEdit and from the profile in ReadFromProfile, and it only picks the help
 * topic. The Test button asks the host to accept the current page before running the host's
 * interactive test.
 */
using System;
using System.Windows.Forms;
using RalviRio.Common;

namespace RalviRio.Client.Profiles
{
	/// <summary>
	///  This profile editor is used for IMAP, MDaemon, Kerio and IceWarp profiles.
	/// </summary>
	public partial class ImapImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		/// <summary>
		/// Read back from the profile but never written by WriteToProfile; only GetHelpTopicId uses
		/// it.
		/// </summary>
		ImapImportProfile.ImapServerType _subType;
		public ImapImportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(this.GetType().Assembly);
		}

		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			ImapImportProfile p = (ImapImportProfile)profile;
			_subType = p.SubType;
			edtEmailAddress.Text = p.EmailAddress;
			cmbProtocol.Text = p.Protocol;
			edtHost.Text = p.Host;
			chkIgnoreSSLPolicyErrors.Checked = p.IgnoreSSLPolicyErrors;
			// Plain "IMAP" hides the SSL checkbox and any other protocol text shows it. This
			// matches the index-0 test in cmbProtocol_SelectedIndexChanged, since "IMAP" is the
			// first combo item.
			chkIgnoreSSLPolicyErrors.Visible = (p.Protocol != "IMAP");
			edtUserName.Text = p.UserName;
			edtPassword.Text = p.Password;
		}

		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			ImapImportProfile p = (ImapImportProfile)profile;
			// All fields are assigned before any check, so the profile already holds the new
			// values when the Validate calls below run.
			p.EmailAddress = NormStr(edtEmailAddress.Text);
			p.Host = NormStr(edtHost.Text);
			p.Protocol = NormStr(cmbProtocol.Text);
			p.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			p.UserName = NormStr(edtUserName.Text);
			p.Password = NormPasswordStr(edtPassword.Text);

			Validate(p.EmailAddress != null && EmailValidator.IsEmailAddress(p.EmailAddress), edtEmailAddress);
			// The host must be non-empty after normalization and match the
			// HostValidation.HostAndPort pattern.
			Validate(p.Host != null && HostValidation.HostAndPort.IsMatch(p.Host), edtHost);
			Validate(p.UserName != null, edtUserName);
			Validate(p.Password != null, edtPassword);
		}

		internal override string GetSuggestedProfileName()
		{
			string userName = NormStr(edtUserName.Text);
			// With no user name the connector's display name is suggested. Otherwise the user
			// "bob" with protocol "IMAP-SSL" gives "bob via IMAP-SSL".
			if (userName == null)
				return new ImapConnector().GetDisplayName();
			else
				return userName + " via " + cmbProtocol.Text;
		}

		private void edtUserName_TextChanged(object sender, EventArgs e)
		{
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			chkIgnoreSSLPolicyErrors.Visible = (cmbProtocol.SelectedIndex != 0);
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			// The interactive test runs only when the current wizard page accepts.
			if (ProfileEditorHost.InvokePageAccepting())
				ProfileEditorHost.InteractiveTest();
		}

		private void edtEmailAddress_Leave(object sender, EventArgs e)
		{
			// The email address is copied into the user name only while the user name is empty, so
			// a name the user typed is never overwritten.
			if (NormStr(edtUserName.Text) == null)
				edtUserName.Text = NormStr(edtEmailAddress.Text);
		}

		public string GetHelpTopicId()
		{
			// Any subtype not listed falls through to the generic mailbox topic.
			switch (_subType)
			{
				case ImapImportProfile.ImapServerType.MDaemon:
					return "arch_mdaemon_mailbox";
				case ImapImportProfile.ImapServerType.Kerio:
					return "arch_kerio_mailbox";
				case ImapImportProfile.ImapServerType.IceWarp:
					return "arch_icewarp_mailbox";
				case ImapImportProfile.ImapServerType.Generic:
				default:
					return "arch_mailboxes";
			}
		}

		public override void InitializeProfileForEdit(Profile2 profile, Profile2 profileTemplate)
		{
			base.InitializeProfileForEdit(profile, profileTemplate);
			ImapImportProfile p = (ImapImportProfile)profile;
			var pt = (ImapImportProfile)profileTemplate;
			// The profile built by ProfileEditorDialog.ShowDialog starts with cleared properties,
			// so the subtype must be copied from the template.
			p.SubType = pt.SubType;
		}

	}
}
