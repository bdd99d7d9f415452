/*
 * A user control that edits an Exchange import profile. ReadFromProfile copies the profile into
 * the controls, then refreshes control states and proposes a profile name, and WriteToProfile
 * copies the controls back and flags bad entries through Validate. Two private flags,
 * publicFolders and archiveMailbox, are loaded from the profile and never shown in a control. They
 * decide whether the mailbox box is enabled, whether an IMAP protocol passes validation and which
 * help topic is returned. InitializeProfileForEdit takes the archive flag and mailbox from a
 * template and may remove the IMAP entries from the protocol list, which is owner-drawn.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RalviRio;
using RalviRio.Connectors;
using RalviRio.Connectors.Exchange;
using RalviRio.Controls;

namespace RalviRio.Client.Profiles
{
	public partial class ExchangeImportProfileEditor : ProfileEditorBase, IHelpTopicProvider
	{
		public ExchangeImportProfileEditor()
		{
			InitializeComponent();
			localizer.Execute(GetType().Assembly);
			imapWarning.Text = ExchangeProfileResources.SRImapNotRecommended;
			// The designer's cue banner is kept here because UpdateUI sets it to null for non-HTTP
			// protocols and must be able to put it back.
			_edtHostHttpCueBanner = edtHost.CueBanner;
		}

		// Read from profile object to UI
		public override void ReadFromProfile(Profile2 profile)
		{
			base.ReadFromProfile(profile);
			ExchangeProfile exip = (ExchangeProfile)profile;
			// Setting the text of a drop-down list selects the matching item, which may fire
			// SelectedIndexChanged before the fields below are loaded.
			cmbProtocol.Text = exip.Protocol;
			chkIgnoreSSLPolicyErrors.Checked = exip.IgnoreSSLPolicyErrors;
			edtHost.Text = exip.Host;
			edtUserName.Text = exip.UserName;
			edtPassword.Text = exip.Password;
			edtHttpMailbox.Text = exip.HttpMailbox;
			archiveMailbox = exip.ArchiveMailbox;
			publicFolders = exip.PublicFolders;
			// UpdateUI runs again once every field and flag is set, so the control states match
			// the whole profile.
			UpdateUI();
			DoSuggestProfileName();
		}

		// Write from UI to profile object
		public override void WriteToProfile(Profile2 profile)
		{
			base.WriteToProfile(profile);
			ExchangeProfile exip = (ExchangeProfile)profile;
			exip.Protocol = NormStr(cmbProtocol.Text);
			exip.IgnoreSSLPolicyErrors = chkIgnoreSSLPolicyErrors.Checked;
			exip.Host = NormStr(edtHost.Text);
			exip.UserName = NormStr(edtUserName.Text);
			exip.Password = NormPasswordStr(edtPassword.Text);
			// The mailbox is stored only for HTTP and HTTPS; other protocols save null.
			if (IsHttpProtocol(exip.Protocol))
				exip.HttpMailbox = NormStr(edtHttpMailbox.Text);
			else
				exip.HttpMailbox = null;
			exip.ArchiveMailbox = archiveMailbox;
			// A null host passes only for HTTP or HTTPS, and a non-null host must match the
			// host-and-port pattern. For example, IMAP with no host fails, and HTTPS with no host
			// passes.
			Validate(((exip.Host == null) && IsHttpProtocol(exip.Protocol)) ||
				((exip.Host != null) && HostValidation.HostAndPort.IsMatch(exip.Host)), edtHost);
			Validate(exip.UserName != null, edtUserName);
			Validate(exip.Password != null, edtPassword);
			// public folders and archive mailboxes require HTTP/HTTPS
			bool valid = IsHttpProtocol(exip.Protocol) || !publicFolders && !archiveMailbox;
			Validate(valid, cmbProtocol);
		}

		// Update UI according to current state
		private void UpdateUI()
		{
			string protocol = cmbProtocol.Text;
			// Any text other than IMAP or HTTP shows the box, so IMAP-TLS, IMAP-SSL, HTTPS and an
			// empty selection all show it.
			chkIgnoreSSLPolicyErrors.Visible = (protocol != "IMAP") && (protocol != "HTTP");

			bool isHttp = IsHttpProtocol(protocol);
			// For public folders the mailbox box stays disabled, and its text is kept even when
			// the protocol is not HTTP.
			bool showMailbox = isHttp && !publicFolders;
			lblHttpMailbox.Enabled = showMailbox;
			edtHttpMailbox.Enabled = showMailbox;
			if (!isHttp && !publicFolders)
				edtHttpMailbox.Text = null;
			lblMailboxNote.Visible = showMailbox;
			imapWarning.Visible = !isHttp;
			edtHost.CueBanner = isHttp ? _edtHostHttpCueBanner : null;
			// Passes true for the host box, in line with WriteToProfile, where an empty host is
			// accepted for HTTP protocols.
			if (isHttp)
				ImageListFactory.Validate(true, edtHost);
		}

		public static bool IsHttpProtocol(string prot)
		{
			// The match is exact and case-sensitive, so "https" returns false.
			return (prot == "HTTP") || (prot == "HTTPS");
		}

		private void DoSuggestProfileName()
		{
			string mailbox = null;
			if (IsHttpProtocol(cmbProtocol.Text))
				mailbox = NormStr(edtHttpMailbox.Text);
			string name = MailboxNaming.GetMailboxDisplayName(NormStr(edtUserName.Text), NormStr(mailbox));

			// Special case - Title for public folders
			if (mailbox == "/public")
				name = RalviRio.Connectors.Exchange.SR.DisplayNamePublicFolders;
			// With no name from the user or mailbox, the generic display name is proposed;
			// otherwise the protocol is appended, as in "name via HTTPS".
			if (name == null)
				SuggestProfileName(new ExchangeProfileResources().GetDisplayName());
			else
				SuggestProfileName(name + " via " + cmbProtocol.Text);
		}

		private void cmbProtocol_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateUI();
			DoSuggestProfileName();
		}

		private void btnTest_Click(object sender, EventArgs e)
		{
			// The interactive test runs only if the host accepts the page first.
			if (ProfileEditorHost.InvokePageAccepting())
				ProfileEditorHost.InteractiveTest();
		}

		private void edtUserName_Leave(object sender, EventArgs e)
		{
		}

		private void edtUserName_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		private void edtHttpMailbox_TextChanged(object sender, EventArgs e)
		{
			DoSuggestProfileName();
		}

		public string GetHelpTopicId()
		{
			// When both flags are set, the archive flag wins.
			return (archiveMailbox) ? "xchg_archive_mailbox" :
				(publicFolders) ? "xchg_public" : "xchg_mailbox";
		}

		public override void InitializeProfileForEdit (Profile2 profile, Profile2 profileTemplate)
		{
			base.InitializeProfileForEdit (profile, profileTemplate);
			ExchangeProfile exip = (ExchangeProfile)profile;
			ExchangeProfile exipTemplate = (ExchangeProfile)profileTemplate;
			// Force mailbox to archive/public mailbox
			exip.ArchiveMailbox = exipTemplate.ArchiveMailbox;
			exip.HttpMailbox = exipTemplate.HttpMailbox;
			// The IMAP entries are removed only when the template's protocol is HTTP or HTTPS;
			// otherwise they stay selectable.
			if (exipTemplate.PublicFolders || exipTemplate.ArchiveMailbox)
			{
				//  do not enable IMAP for public folders and archive mailboxes' access
				if (IsHttpProtocol(exipTemplate.Protocol))
				{
					//  protocol is HTTP/HTTPS, so remove IMAP from the selectable options
					cmbProtocol.Items.Remove("IMAP");
					cmbProtocol.Items.Remove("IMAP-SSL");
					cmbProtocol.Items.Remove("IMAP-TLS");
				}
			}
			// update warning text accordingly
			imapWarning.Text = (exip.ArchiveMailbox || exip.PublicFolders)
				? ExchangeProfileResources.SRImapNotSupported
				: ExchangeProfileResources.SRImapNotRecommended;
		}

		private void cmbProtocol_DrawItem(object sender, DrawItemEventArgs e)
		{
			// An index below zero means there is no item to draw.
			if (e.Index < 0)
				return;
			string name = cmbProtocol.Items[e.Index].ToString();
			TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine |
				TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
				// The text is inset by one DPI-scaled pixel. Selected rows use the highlight
				// colours.
				Rectangle textRectangle = new Rectangle(e.Bounds.X + DpiScaler.Apply(1),
					e.Bounds.Y, e.Bounds.Width - DpiScaler.Apply(1), e.Bounds.Height);
				TextRenderer.DrawText(e.Graphics, name, e.Font, textRectangle, SystemColors.HighlightText, flags);
			}
			else
			{
				// This brush is built from the combo's back colour, so the using block disposes it
				// after drawing.
				using (Brush backgroundBrush = new SolidBrush(cmbProtocol.BackColor))
				{
					e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
					Rectangle textRectangle = new Rectangle(e.Bounds.X + DpiScaler.Apply(1),
						e.Bounds.Y, e.Bounds.Width - DpiScaler.Apply(1), e.Bounds.Height);
					TextRenderer.DrawText(e.Graphics, name, e.Font, textRectangle, SystemColors.ControlText, flags);
				}
			}
			e.DrawFocusRectangle();
		}
	}
}
