using System;
using System.Drawing;
using System.Windows.Forms;
using RalviRio.Common.Types;
using RalviRio.Controls;

namespace RalviRio.Client.ProfileWizards
{
	// The wizards ProfileWizardManager names that no file has, written from what it and PageProfiles call (Run,
	// GetImageKey, GetDisplayName). ImapServer/LegacyServer stand first in the administrator's server group where the
	// others get the plain IMAP and POP3 wizards last: they create the same IMAP and POP3 (the older protocol) profiles.

	/// <summary>
	/// Archiving a mailbox of an IMAP server (ImapImportProfile).
	/// </summary>
	public class ImapServerProfileWizard : ProfileWizard
	{
		public ImapServerProfileWizard() : base(new ImapConnector(), 'I')
		{
		}
	}

	/// <summary>
	/// Archiving a mailbox of a POP3 server (Pop3ImportProfile).
	/// </summary>
	public class LegacyServerProfileWizard : ProfileWizard
	{
		public LegacyServerProfileWizard() : base(new Pop3Connector(), 'I')
		{
		}
	}

	/// <summary>
	/// Exchange: the administrator chooses in ExchangeProfileWizardDialog (one mailbox, several, public folders, journal,
	/// archive mailboxes); others get the single mailbox profile.
	/// </summary>
	public class ExchangeProfileWizard : ProfileWizardBase
	{
		private readonly Connector _connector = new ExchangeProfileResources();

		public override Profile2 Run(IWin32Window owner, out bool showEditor)
		{
			showEditor = true;
			if (!ClientContext.Current.UserInfo.IsAdmin || ProductInfo.ProductType == ProductType.Home)
			{
				return _connector.CreateProfile(new RpcProfileAdapter(ClientContext.Current), 'I');
			}
			return ExchangeProfileWizardDialog.ShowDialogEx(owner);
		}

		public override string GetImageKey()
		{
			return _connector.GetImageKey();
		}

		public override string GetDisplayName()
		{
			return _connector.GetDisplayName();
		}
	}

	/// <summary>
	/// The Outlook profile of the user (OutlookProfileSettings, the profile chosen in the editor).
	/// </summary>
	public class OutlookProfileWizard : ProfileWizard
	{
		public OutlookProfileWizard() : base(new OutlookConnector(), 'I')
		{
		}
	}

	/// <summary>
	/// The administrator's choice for Outlook PST files: one user's PST file (OutlookProfileSettings with a path) or a PST
	/// file of several recipients whose messages go to each recipient's archive (MultipleMailboxProfile, FSMultidrop).
	/// </summary>
	public class OutlookPstProfileWizardDialog : MSForm
	{
		private readonly RadioButton rdbSingle = new RadioButton { AutoSize = true, Checked = true, Location = new Point(85, 70) };
		private readonly RadioButton rdbMultidrop = new RadioButton { AutoSize = true, Location = new Point(85, 100) };

		public OutlookPstProfileWizardDialog()
		{
			var components = new System.ComponentModel.Container();
			var localizer = new global::RalviRio.ResourceLocalizer(components)
			{
				ResourcePrefix = "OutlookPstProfileWizardDialog_",
				ResourceSource = "RalviRio.Client.ProfileWizards.UI"
			};
			var picture = new PictureBox { Location = new Point(13, 13), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom, Image = IconLoader.Load("Outlook", 48) };
			var lblTitle = new MSLabel { AutoSize = true, Location = new Point(81, 18), Font = new Font("Tahoma", 13F, FontStyle.Bold) };
			var btnOK = new MSButton { Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(186, 157), Size = new Size(80, 23), DialogResult = DialogResult.OK };
			var btnCancel = new MSButton { Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new Point(272, 157), Size = new Size(80, 23), DialogResult = DialogResult.Cancel };
			localizer.SetResourceName(this, "Title");
			localizer.SetResourceName(lblTitle, "Title");
			localizer.SetResourceName(rdbSingle, "PstSingle");
			localizer.SetResourceName(rdbMultidrop, "PstMultidrop");
			localizer.SetResourceName(btnOK, "OK");
			localizer.SetResourceName(btnCancel, "Cancel");
			Controls.AddRange(new Control[] { picture, lblTitle, rdbSingle, rdbMultidrop, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(365, 193);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			localizer.Execute(GetType().Assembly);
			Disposed += delegate { components.Dispose(); };
		}

		public static Profile2 ShowDialogEx(IWin32Window owner)
		{
			using (var dialog = new OutlookPstProfileWizardDialog())
			{
				if (dialog.ShowDialog(owner) != DialogResult.OK)
				{
					return null;
				}
				if (dialog.rdbMultidrop.Checked)
				{
					return new MultipleMailboxProfile(new RpcProfileAdapter(ClientContext.Current));
				}
				return new OutlookProfileSettings(new RpcProfileAdapter(ClientContext.Current))
				{
					OutlookProfile = "\\"
				};
			}
		}
	}
}
