/*
 * Lets a user open a mailbox from a saved profile or from quick-connect settings, browse its
 * folders in a tree, list a folder's messages, open or delete a single message, and export folder
 * listings to a text file. Settings are loaded in the constructor and written back when the form
 * closes, either to a JSON file next to the executable or to a current-user registry key. The
 * fields mailbox, _activeProfile and _editMode hold the shared state, and RefreshUI turns them
 * into the enabled and visible state of the controls after almost every action. For mailbox types
 * that Connect does not build itself, the form passes itself to MailboxFactory.OpenMailbox, and
 * its interface members read _activeProfile, so Connect must set that profile before it opens the
 * store.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Security;
using System.Text;
using System.Windows.Forms;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Core;
using RalviRio.Resources;
using Microsoft.Win32;
using Rebex.Net;

namespace RalviRio.Common.DebugUI
{
	/// <summary>
	/// The explicit interface members all read _activeProfile, so they only return meaningful
	/// values once Connect has assigned a profile.
	/// </summary>
	internal sealed class MailboxUI : Form, IEwsMailboxSettings, IHttpMailboxSettings, IConnectionSettings
	{
		/// <summary>
		/// Backing object of the editor panel; after each save or cancel it is replaced with a
		/// fresh instance, so the next edit starts empty.
		/// </summary>
		private MailboxProfile _editProfile = new MailboxProfile();
		/// <summary>
		/// Holds the profile list, the quick-connect settings and the quick-connect panel toggle;
		/// LoadConfiguration replaces it before any binding source is attached.
		/// </summary>
		private MailboxSettings _config = new MailboxSettings();
		/// <summary>
		/// Handed to the EWS mailbox and exposed through IConnectionSettings.MailboxCache; only the
		/// one-argument constructor sets it.
		/// </summary>
		private MailboxCache _mailboxCache;
		/// <summary>
		/// Profile of the last connection; disconnecting leaves it set, which is why RefreshUI also
		/// checks mailbox.
		/// </summary>
		private MailboxProfile _activeProfile = null;
		/// <summary>
		/// Any value other than None disables the toolbar and the split container and shows the
		/// editor panel.
		/// </summary>
		private EditMode _editMode = EditMode.None;
		private const string _portableConfigurationFileName = "MailboxUISettings.json";
		private const string _configurationRegistryKey = @"SOFTWARE\RalviRio\MailboxUI";

		/// <summary>
		/// The open store, or null while disconnected; every connect path disposes and clears it
		/// first, and FormClosed disposes it.
		/// </summary>
		private IMessageStore mailbox;
		/// <summary>
		/// Downloaded .eml files are created here and all of them are deleted on close.
		/// </summary>
		private InternetCache2 internetCache;

		public MailboxUI()
		{
			// The steps run in this order because LoadConfiguration replaces _config, so the
			// binding sources must be attached afterwards or they would point at the discarded
			// default object.
			InitializeComponent();

            treeView.ImageList = ImageListFactory.CreateImageList(16, new Padding(0), new Bitmap[] {
                Icons.FolderClosed16 });

			internetCache = new InternetCache2();

			// The mailbox name box also takes file names, as its label says, so it gets file
			// autocompletion.
			BrowserLauncher.AutoCompleteFiles(edtQuickConnectMailboxName);
			// Preselects the first entry (IMAP) before the quick-connect binding source is
			// attached below.
			cmbQuickConnectMailboxType.SelectedIndex = 0;

			LoadConfiguration();

			bsQuickConnect.DataSource = _config.QuickConnectSettings;

			bsProfileList.DataSource = _config.Profiles;
			cmbProfiles.ComboBox.DataSource = bsProfileList;
			// Profiles are shown and keyed by ProfileName.
			cmbProfiles.ComboBox.DisplayMember = nameof(MailboxProfile.ProfileName);
			cmbProfiles.ComboBox.ValueMember = nameof(MailboxProfile.ProfileName);

			// A selected profile is what makes RefreshUI enable the connect, edit and remove
			// buttons.
			if (cmbProfiles.Items.Count > 0)
			{
				cmbProfiles.SelectedIndex = 0;
			}

			bsProfileEditor.DataSource = _editProfile;

			// With no mailbox yet, this clears the designer's placeholder tree nodes and shows "No
			// active connection".
			MailboxChanged();
			RefreshUI();
		}

		public MailboxUI(MailboxCache mailboxCache)
			: this()
		{
			// This runs after the parameterless constructor, so the cache is still null while that
			// constructor runs; nothing it calls reads the cache.
			_mailboxCache = mailboxCache ?? new MailboxCache2();
		}

		private void LoadConfiguration()
		{
			try
			{
				// Remove legacy wrongly stored password
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(_configurationRegistryKey, true))
				{
					if (key != null)
					{
						// DeleteValue throws when the value is absent; the empty catch swallows
						// that and any other registry error so that loading still goes on.
						key.DeleteValue("MailboxPassword");
					}
				}
			}
			catch
			{
				// Why should this fail? We try anyway and pretend there is no 
				// legacy password under the registry.
			}

			// Portable Home builds keep the settings file beside the executable; every other build
			// uses the current user's registry key. This condition has to match the one in
			// SaveConfiguration so the next start reads what was saved.
			if (ProductInfo.ProductType == ProductType.Home && PortableMode.IsPortable)
			{
				// Portable needs configuration stored in file
				_config = MailboxSettings.LoadFromFile(Path.Combine(Path.GetDirectoryName(MSEnv.AppFileName), _portableConfigurationFileName));
			}
			else
			{
				// Non-portable needs configuration stored in registry
				_config = MailboxSettings.LoadFromRegistry(RegistryHive.CurrentUser, _configurationRegistryKey);
			}

			// RefreshUI reads this toggle to decide whether the quick-connect panel is shown.
			btnToggleQuickConnect.Checked = _config.ShowQuickConnect;
		}

		/// <summary>
		/// Called only from FormClosed. It copies the toggle state back into _config first so that
		/// it is persisted together with the profiles.
		/// </summary>
		private void SaveConfiguration()
		{
			_config.ShowQuickConnect = btnToggleQuickConnect.Checked;

			if (ProductInfo.ProductType == ProductType.Home && PortableMode.IsPortable)
			{
				// Portable needs configuration stored in file
				_config.WriteToFile(Path.Combine(Path.GetDirectoryName(MSEnv.AppFileName), _portableConfigurationFileName));
			}
			else
			{
				// Non-portable needs configuration stored in registry
				_config.WriteToRegistry(RegistryHive.CurrentUser, _configurationRegistryKey);
			}
		}

		bool IConnectionSettings.WriteConnectionDebugLog
		{
			// Follows the global debug-log switch rather than a per-profile setting.
			get { return DebugLog.Enabled; }
		}

		MailboxCache IConnectionSettings.MailboxCache
		{
			get
			{
				return _mailboxCache;
			}
		}

		private void MailboxUI_FormClosed(object sender, FormClosedEventArgs e)
		{
			// Settings are saved before the cache files and the mailbox are released.
			SaveConfiguration();

			internetCache.DeleteAll();
			DisposeHelper.DisposeAndNull(ref mailbox);
			_mailboxCache = null;
		}

		#region MailboxUI as IConnectionSettings

		string IConnectionSettings.Host
		{
			// MailBoxName holds a server, profile or file name depending on the mailbox type.
			get { return _activeProfile.MailBoxName; }
		}

		string IConnectionSettings.Protocol
		{
			get { return _activeProfile.MailboxType; }
		}

		string IConnectionSettings.UserName
		{
			get { return _activeProfile.UserName; }
		}

		string IHttpMailboxSettings.HttpMailbox
		{
			get
			{
				// The HTTP mailbox path comes from AdditionalParams after normalization.
				return TextNormalizer.Normalize(_activeProfile.AdditionalParams);
			}
		}

		string IConnectionSettings.Password
		{
			get { return _activeProfile.Password; }
		}

		int IConnectionSettings.Timeout
		{
			// A fixed value; the setter ignores writes, so callers cannot change it.
			get { return 300; }
			set { /* NOOP */ }
		}

		RemoteCertificateValidationCallback IConnectionSettings.RemoteCertificateValidationCallback
		{
			get
			{
				// Accepts a server certificate only when no SslPolicyErrors are reported.
				return (a, b, c, d) => d == SslPolicyErrors.None;
			}
		}

		ICertificateVerifier IConnectionSettings.CertificateVerifier
		{
			get
			{
				return CertificateVerifier.Default;
			}
		}

		IEwsAuthenticationHandler IEwsMailboxSettings.EwsAuthentication
		{
			// A new authenticator is built from the active profile's credentials on every read.
			get { return new PasswordEwsAuthenticator(_activeProfile.UserName, _activeProfile.Password); }
		}

		bool IEwsMailboxSettings.UseExchangeAutodiscoverV2
		{
			get { return false; }
		}

		String IEwsMailboxSettings.AutoDiscoverV2UrlTemplate
		{
			get { return null; }
		}

		string IEwsMailboxSettings.AutoDiscoverDomainName
		{
			get { return null; }
		}

		bool IEwsMailboxSettings.PublicFolders
		{
			// Only the exact string "/public" selects public folders;
			// GetEmailAddressForAutoDiscover applies the same test.
			get { return _activeProfile.AdditionalParams == "/public"; }
		}

		public bool IsMicrosoft365
		{
			get { return false; }
		}

		bool IEwsMailboxSettings.ArchiveMailbox
		{
			get { return false; }
		}
		#endregion

		/// <summary>
		/// When connected, the message list gets a plain string as a placeholder. It is not a
		/// ComboItem, so GetSelectedMessageKey returns null for it and the message buttons stay
		/// disabled.
		/// </summary>
		private void MailboxChanged()
		{
			messageList.Items.Clear();
			if (mailbox != null)
			{
				var root = mailbox.GetFolders();
				FillTreeView(treeView, root);
				messageList.Items.Add("Select folder");
			}
			else
			{
				treeView.Nodes.Clear();
				messageList.Items.Add("No active connection");
			}
		}

		/// <summary>
		/// Adds each top-level folder, with its subtree, under the tree's root. The top-level nodes
		/// are expanded only when the root has at most two children: two children are both
		/// expanded, five are all left collapsed. The first node is then selected. EndUpdate sits
		/// in finally so that painting resumes even if building a node throws.
		/// </summary>
		private static void FillTreeView(TreeView treeView, FolderNode root)
		{
            treeView.BeginUpdate();
			try
			{
				treeView.Nodes.Clear();
				foreach (FolderNode node in root.Folders)
				{
					TreeNode treeNode = CreateNode(treeView, treeView.Nodes, node);
					if (root.Folders.Count <= 2)
					{
						treeNode.Expand();
					}
				}
				if (treeView.Nodes.Count > 0)
				{
					treeView.SelectedNode = treeView.Nodes[0];
				}
			}
			finally 
			{
				treeView.EndUpdate();
			}
		}

		/// <summary>
		/// Recursive: each node's Tag holds its FolderNode, which GetSelectFolder reads back later.
		/// </summary>
		private static TreeNode CreateNode(TreeView treeView, TreeNodeCollection coll, FolderNode folder)
		{
			TreeNode n = coll.Add(folder.DisplayText);
			n.ImageIndex = 0;
			n.Tag = folder;
			if (folder.IsInboxFolder)
			{
				n.NodeFont = new Font(treeView.Font, FontStyle.Bold);
			}
			// Folders without a key cannot be selected (DumpFolderContents skips them) and are
			// greyed out.
			if (folder.Key == null)
			{
				n.ForeColor = Color.Silver;
			}
			// Checked after the null-key test, so a folder that matches both is shown in blue.
			if (folder.IsAutoExcluded)
			{
				n.ForeColor = Color.Blue;
			}

			foreach (FolderNode ef in folder.Folders)
			{
				CreateNode(treeView, n.Nodes, ef);
			}
			return n;
		}

		private FolderNode GetSelectFolder()
		{
			TreeNode n = treeView.SelectedNode;
			// Nodes not created by CreateNode have no Tag and count as no folder.
			if (n == null || n.Tag == null) return null;
			return (FolderNode)n.Tag;
		}

		private object GetSelectFolderKey()
		{
			FolderNode folder = GetSelectFolder();
			if (folder == null) return null;
			return folder.Key;
		}

		private static int CompareMsgByDateDesc(MailboxMessageInfo msg1, MailboxMessageInfo msg2)
		{
			// Negating the comparison sorts newest first: a later DateUtc compares as -1 and comes
			// before an earlier one.
			return -1 * msg1.DateUtc.CompareTo(msg2.DateUtc);
		}

		private object GetSelectedMessageKey()
		{
			// Placeholder strings in the list are not ComboItems, so they yield null, which
			// callers treat as nothing selected.
			ComboItem<MailboxMessageInfo> go = messageList.SelectedItem as ComboItem<MailboxMessageInfo>;
			if (go == null) return null;
			return go.Value.Key;
		}

		/// <summary>
		/// Writes the selected message's raw content into a new, uniquely named .eml file in the
		/// cache and returns its path. It returns null when no message is selected.
		/// </summary>
		private string DownloadMime()
		{
			object key = GetSelectedMessageKey();
			if (key == null) return null;
            
    		string file = internetCache.CreateFile(Guid.NewGuid() + ".eml");
			using (Stream s = FileOpener.OpenCreate(file))
			{
				// Stores that report RandomAccess are read directly by key.
				if ((mailbox.SupportMask & StoreCapabilities.RandomAccess) == StoreCapabilities.RandomAccess)
				{
					mailbox.GetMessage(key, s);
				}
				else
				{
					MessageBox.Show("Random access to this mailbox type is not possible. Retrieving may take some time.");
					// Otherwise the store is enumerated from the start with no progress callback
					// until the key matches, and the message is read at that point. If no key
					// matches, the loop ends and the file that is returned stays empty.
					mailbox.EnumMessages(null);
					MailboxMessageInfo msg = null;
					while ((msg = mailbox.NextMessage()) != null)
					{
						if (msg.Key.Equals(key))
						{
							mailbox.GetMessage(key, s);
							break;
						}
					}
				}
			}
			return file;
		}

		/// <summary>
		/// Writes one line per folder, with one tab per depth level; a grandchild of the exported
		/// folder starts with two tabs. Null names and keys are printed as "(null)".
		/// </summary>
		private void DumpFolderInfo(StreamWriter writer, FolderNode folder, int indent, bool recursive)
		{
			string indentStr = new string('\t', indent);
			writer.WriteLine("{0}{1}, IsInboxFolder = {2}, IsAutoExcluded = {3}, Key = {4}", indentStr, folder.Name ?? "(null)", folder.IsInboxFolder, folder.IsAutoExcluded, folder.Key ?? "(null)");
			if (recursive)
			{
				// Recursive go into subfolders
				foreach (FolderNode f in folder.Folders)
				{
					DumpFolderInfo(writer, f, indent + 1, recursive);
				}
			}
		}

		private void DumpFolderContents(StreamWriter writer, FolderNode folder, bool recursive)
		{
			// Print message infos of current folder

			writer.WriteLine("*** Folder {0} ***", TextNormalizer.Normalize(folder.Path) ?? "(null)");
			writer.WriteLine();

			// Selecting each folder here leaves the store positioned on the last folder exported.
			if (folder.Key != null) // Skip dummy folders
			{
				mailbox.SelectFolder(folder.Key);
				// The callback always returns true, so this enumeration cannot be cancelled.
				mailbox.EnumMessages(count => true);

				List<string> msgs = new List<string>();
				MailboxMessageInfo msg;
				while ((msg = mailbox.NextMessage()) != null)
				{
					msgs.Add(DumpMailboxMsgInfo(msg));
				}

				// Each line starts with a yyyy-MM-dd HH:mm:ss timestamp, so an ordinal sort lists
				// the messages oldest first, the reverse of the on-screen list.
				msgs.Sort((a, b) => string.CompareOrdinal(a, b));
				foreach (string s in msgs)
				{
					writer.WriteLine(s);
				}

				writer.WriteLine();
			}
			else
			{
				writer.WriteLine("This folder is not selectable.");
				writer.WriteLine();
			}

			if (recursive)
			{
				// Recursive go into subfolders
				foreach (FolderNode f in folder.Folders)
				{
					DumpFolderContents(writer, f, recursive);
				}
			}
		}

		/// <summary>
		/// Builds a fixed-width line, and the list uses Consolas so the columns line up. The line
		/// holds the local time, three five-character flag columns, the display name, the first 20
		/// characters of the header hash, then either the client submit time decoded from a MAPI
		/// hash or the rest of the hash, and finally the message ID.
		/// </summary>
		private static string DumpMailboxMsgInfo(MailboxMessageInfo msg)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(msg.DateUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
			sb.Append("  ");
			sb.Append(msg.IsSent ? "Sent " : "     ");
			sb.Append(msg.IsRead ? "Read " : "     ");
			sb.Append(msg.IsFlaggedOrFollowUpRequired ? "Flag " : "     ");
			sb.Append(" ");
			string displayName = msg.DisplayName ?? "";
			// Names are cut or padded to exactly 40 characters: a 12-character name gets 28
			// trailing spaces.
			if (displayName.Length > 40)
			{
				displayName = displayName.Substring(0, 40);
			}
			else
			{
				displayName = displayName.PadRight(40, ' ');
			}

			sb.Append(displayName);
			sb.Append("  ");
			// Assumes the hash has at least 20 characters.
			sb.Append(msg.NormalizedHeaderHash.Substring(0, 20));
			if (msg.HeaderHashMapi)
			{
				DateTime clientSubmitTime = ClientSubmitTimeHelper.GetClientSubmitTime(msg.NormalizedHeaderHash);
				sb.Append(' ');
				sb.Append(clientSubmitTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
				sb.Append("  ");
			}
			else
			{
				sb.Append(msg.NormalizedHeaderHash.Substring(20));
			}
			sb.Append("  ");
			sb.Append(msg.NormalizedMessageID);

			return sb.ToString();
		}

		private void btnOpenWithNotepad_Click(object sender, System.EventArgs e)
		{
			// Opens the file only when a message was downloaded.
			string file = DownloadMime();
			if (file != null) BrowserLauncher.OpenInNotepad(file);
		}

		private void btnOpenWithOutlook_Click(object sender, System.EventArgs e)
		{
			string file = DownloadMime();
			if (file != null)
			{
				new OutlookUserAgent(null, true).Open(this, file, null);
			}
		}

		private void btnOpenWithThunderbird_Click(object sender, System.EventArgs e)
		{
			string file = DownloadMime();
			if (file != null)
			{
				new ThunderbirdMailUserAgent("default", true).Open(this, file, null);
			}
		}

		private void btnDeleteMessage_Click(object sender, System.EventArgs e)
		{
			object key = GetSelectedMessageKey();
			if (key == null) return;
			// The list is not reloaded afterwards; the refresh button or reselecting the folder
			// rebuilds it.
			mailbox.DeleteMessage(key);
		}

		private void RefreshUI()
		{
			// Turns the connection state, the edit mode and the selections into control state;
			// nearly every handler ends by calling it.
			toolBar.Enabled = _editMode == EditMode.None;
			splitContainer.Enabled = _editMode == EditMode.None;
			// The quick-connect panel stays hidden while a profile is being edited, even when its
			// toggle is on.
			pnlQuickConnect.Visible = btnToggleQuickConnect.Checked && (_editMode == EditMode.None);
			pnlProfileEditor.Visible = _editMode != EditMode.None;

			bool enableButtons = cmbProfiles.Items.Count > 0 && cmbProfiles.SelectedIndex >= 0;
			btnProfileConnect.Enabled = enableButtons;
			// Editing and removing profiles are only offered while disconnected.
			btnProfileEdit.Enabled = enableButtons && (mailbox == null);
			btnProfileRemove.Enabled = enableButtons && (mailbox == null);
			btnDisconnect.Enabled = mailbox != null;
			btnExport.Enabled = _activeProfile != null && mailbox != null;

			btnFolderListRefresh.Enabled = mailbox != null;
			btnMessageListRefresh.Enabled = mailbox != null;

			if (mailbox == null || _activeProfile == null)
			{
				// The export menu items keep their previous state here, but their parent drop-down
				// was already disabled above.
				Text = "MailBoxUI (not connected)";
				btnOpenWithNotepad.Enabled = false;
				btnOpenWithOutlook.Enabled = false;
				btnOpenWithThunderbird.Enabled = false;
				btnDeleteMessage.Enabled = false;
			}
			else
			{
				Text = $"MailboxUI - {_activeProfile.DisplayName}";

				btnOpenWithNotepad.Enabled = (messageList.Items.Count > 0) && (messageList.SelectedIndex != -1);
				btnOpenWithOutlook.Enabled = (messageList.Items.Count > 0) && (messageList.SelectedIndex != -1);
				btnOpenWithThunderbird.Enabled = (messageList.Items.Count > 0) && (messageList.SelectedIndex != -1);
				btnDeleteMessage.Enabled = (messageList.Items.Count > 0) && (messageList.SelectedIndex != -1);

				btnExportFolder.Enabled = treeView.SelectedNode != null && treeView.SelectedNode.Tag != null;
				btnExportFolderRecursive.Enabled = treeView.SelectedNode != null && treeView.SelectedNode.Tag != null;
			}
		}

		private void btnToggleQuickConnect_Click(object sender, System.EventArgs e)
		{
			RefreshUI();
		}

		private void btnDisconnect_Click(object sender, System.EventArgs e)
		{
			// _activeProfile is kept; RefreshUI treats the form as disconnected because mailbox is
			// null.
			DisposeHelper.DisposeAndNull(ref mailbox);
			MailboxChanged();
			RefreshUI();
		}

		private void Connect(MailboxProfile profile)
		{
			// Must come first: the default branch passes this form to the factory, whose settings
			// getters read _activeProfile. The type string is matched exactly, and the IMAP, POP3
			// and HTTP variants all fall through to the factory.
			_activeProfile = profile;

			switch (_activeProfile.MailboxType)
			{
				case "MAPI":
					mailbox = new MapiMailbox(_activeProfile.MailBoxName, _activeProfile.Password);
					break;
				case "FILESYSTEM":
					// The file-system store reads .eml and .msg files.
					mailbox = new FileSystemMailbox(_activeProfile.MailBoxName, true, new[] { "eml", "msg" }, false, false);
					break;
				case "THUNDERBIRD":
					mailbox = new MozillaMailbox(MailClientType.Thunderbird, _activeProfile.MailBoxName);
					break;
				case "SEAMONKEY":
					mailbox = new MozillaMailbox(MailClientType.SeaMonkey, _activeProfile.MailBoxName);
					break;
				case "MBOX":
					mailbox = new MozillaMailbox(MailClientType.SingleMboxFile, _activeProfile.MailBoxName);
					break;
				case "EWS":
					// Uses the same "/public" rule as the PublicFolders property, with certificate
					// checks matching RemoteCertificateValidationCallback.
					mailbox = new EwsMailbox(
						_activeProfile.MailBoxName, new PasswordEwsAuthenticator(_activeProfile.UserName, _activeProfile.Password),
						TextNormalizer.Normalize(_activeProfile.AdditionalParams), false, _activeProfile.AdditionalParams == "/public", false, 0,
						(a, b, c, d) => d == SslPolicyErrors.None, DebugLog.Enabled, null, _mailboxCache, null, null, false, null);
					break;
				default:
					mailbox = MailboxFactory.OpenMailbox(this);
					break;
			}

			MailboxChanged();
			RefreshUI();
		}

		private void btnQuickConnect_Click(object sender, System.EventArgs e)
		{
			// Any connection is closed before the password prompt, so cancelling the prompt leaves
			// the form disconnected; the profile connect handler prompts first instead.
			DisposeHelper.DisposeAndNull(ref mailbox);
			MailboxChanged();
			UserMessageList.Current = new UserMessageList();

			// Not a copy: the rename and any password typed at the prompt go into
			// _config.QuickConnectSettings itself.
			var profile = _config.QuickConnectSettings;
			profile.ProfileName = "Quick Connect";

			if (!AskForProfilePasswordIfNeeded(profile))
			{
				// Abort the whole process action
				return;
			}

			Connect(profile);
			RefreshUI();
		}

		private void btnProfileConnect_Click(object sender, System.EventArgs e)
		{
			// Prompting before disposing means that cancelling keeps the current connection.
			if (bsProfileList.Current != null)
			{
				var profile = (MailboxProfile)bsProfileList.Current;

				if (!AskForProfilePasswordIfNeeded(profile))
				{
					// Abort the whole process action
					return;
				}

				DisposeHelper.DisposeAndNull(ref mailbox);
				Connect(profile);
				RefreshUI();
			}
		}

		/// <summary>
		/// Returns false only when the user cancels the prompt. InputBox sets the value from
		/// TextBox.Text, which is never null, so one OK ends the loop, and an empty entry is stored
		/// as an empty password on the profile object.
		/// </summary>
		private bool AskForProfilePasswordIfNeeded(MailboxProfile profile)
		{
			if (string.IsNullOrEmpty(profile.Password))
			{
				// Password still unknown, ask user
				string password = null;
				while (password == null)
				{
					if (InputBox("No Password Set", $"Please enter password for user {profile.UserName}.", ref password, true) != DialogResult.OK)
					{
						return false;
					}
				}

				profile.Password = password;
			}

			return true;
		}

		private void SelectFolder()
		{
			messageList.Items.Clear();
			object folderKey = GetSelectFolderKey();
			if (folderKey != null)
			{
				List<MailboxMessageInfo> msgs = new List<MailboxMessageInfo>();
				// The work runs inside the progress dialog callback; msgs is shared with it and is
				// sorted and shown once Show returns. The status text is updated every 100
				// messages (100, 200, …) and once more at the end with the exact count.
				ProgressDialog.Show(this, ProgressFlags.Threadsafe, p =>
				                                                {
				                                                	p.ShowCancelButton();
				                                                	p.SetStatusText("SelectFolder");
				                                                	mailbox.SelectFolder(folderKey);
				                                                	p.SafeToCancel();
				                                                	p.SetStatusText("EnumMessages");
				                                                	mailbox.EnumMessages(progressTotal =>
				                                                	                     	{
				                                                	                     		p.SetStatusText("EnumMessages - " + progressTotal);
				                                                	                     		// Returning false ends enumeration when the user
				                                                	                     		// asks to cancel.
				                                                	                     		return !p.CancellationRequested;
				                                                	                     	});
				                                                	MailboxMessageInfo msg = null;
				                                                	int msgCount = 0;
				                                                	p.SetStatusText("NextMessage");
				                                                	while ((msg = mailbox.NextMessage()) != null)
				                                                	{
				                                                		msgs.Add(msg);
				                                                		msgCount++;
				                                                		if (msgCount%100 == 0)
				                                                		{
				                                                			p.SetStatusText("NextMessage - " + msgCount);
				                                                		}
				                                                		p.SafeToCancel();
				                                                	}
				                                                	p.SetStatusText("NextMessage - " + msgCount);
				                                                });
				msgs.Sort(CompareMsgByDateDesc);
				messageList.BeginUpdate();
				try
				{
					messageList.Items.Clear();
					foreach (MailboxMessageInfo msg in msgs)
					{
						messageList.Items.Add(new ComboItem<MailboxMessageInfo>(DumpMailboxMsgInfo(msg), msg));
					}
				}
				finally 
				{
					messageList.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Cancelling the save dialog writes nothing. Otherwise the file is overwritten in UTF-8
		/// with the folder tree followed by the message listings, all generated inside the progress
		/// callback.
		/// </summary>
		private void ExportToFile(FolderNode folder, bool recursive)
		{
			string path;
			using (System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog())
			{
				fd.Filter = "Text Files (*.txt)|*.txt";
				if (fd.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}
				path = fd.FileName;
			}
			ProgressDialog.Show(this, ProgressFlags.Threadsafe, p =>
			{
				using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
				{
					sw.WriteLine("*** GetFolders Result ***");
					sw.WriteLine();
					DumpFolderInfo(sw, folder, 0, recursive);
					sw.WriteLine();
					DumpFolderContents(sw, folder, recursive);
				}
			});
		}

		private void btnExportComplete_Click(object sender, EventArgs e)
		{
			// Exports from the store's root, recursively.
			var folder = mailbox.GetFolders();
			ExportToFile(folder, true);
		}

		private void btnExportFolder_Click(object sender, EventArgs e)
		{
			// The menu items are enabled only when the selected node carries a folder.
			var folder = GetSelectFolder();
			ExportToFile(folder, false);
		}

		private void btnExportFolderRecursive_Click(object sender, EventArgs e)
		{
			var folder = GetSelectFolder();
			ExportToFile(folder, true);
		}

		private void messageList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			RefreshUI();
		}

		private void treeView_NodeActivate(object sender, MSTreeView.TreeNodeActivateEventArgs e)
		{
			// Activating a node reloads the message list for that folder.
			SelectFolder();
			RefreshUI();
		}

		private void btnProfileAdd_Click(object sender, EventArgs e)
		{
			// The name "New Profile" is only a placeholder; on save in New mode the name prompt is
			// prefilled with the user name instead.
			_editMode = EditMode.New;
			_editProfile = new MailboxProfile();
			_editProfile.ProfileName = "New Profile";
			bsProfileEditor.DataSource = _editProfile;
			RefreshUI();
		}

		private void btnProfileEdit_Click(object sender, EventArgs e)
		{
			if (bsProfileList.Current != null)
			{
				_editMode = EditMode.Edit;
				// The editor works on a clone, so cancelling leaves the listed profile untouched;
				// saving copies the clone's data back.
				_editProfile = MailboxProfile.Clone((MailboxProfile)bsProfileList.Current);
				bsProfileEditor.DataSource = _editProfile;
				RefreshUI();
			}
		}

		private void btnEditorSave_Click(object sender, EventArgs e)
		{
			string profileName = _editProfile.ProfileName;
			if (_editMode == EditMode.New)
			{
				profileName = _editProfile.UserName;
			}
			// Cancelling the name prompt keeps the editor open with its edits.
			if (InputBox("Set Profile Name", "Please provide a meaningful profile name.", ref profileName) == DialogResult.OK)
			{
				_editProfile.ProfileName = profileName;
				if (_editMode == EditMode.New)
				{
					_config.Profiles.Add(_editProfile);
				}
				else if (_editMode == EditMode.Edit)
				{
					((MailboxProfile)bsProfileList.Current).CopyDataFrom(_editProfile);
				}
				_editMode = EditMode.None;
				_editProfile = new MailboxProfile();
				bsProfileEditor.DataSource = _editProfile;
				RefreshUI();
			}
		}

		/// <summary>
		/// Builds a modal prompt in code. value is in/out and is overwritten with the box text even
		/// on Cancel.
		/// </summary>
		public static DialogResult InputBox(string title, string promptText, ref string value, bool useSystemPasswordChar = false)
		{
			Form form = new Form();
			Label label = new Label();
			TextBox textBox = new TextBox();
			Button buttonOk = new Button();
			Button buttonCancel = new Button();

			form.Text = title;
			label.Text = promptText;
			textBox.Text = value;
			textBox.UseSystemPasswordChar = useSystemPasswordChar;

			buttonOk.Text = "OK";
			buttonCancel.Text = "Cancel";
			buttonOk.DialogResult = DialogResult.OK;
			buttonCancel.DialogResult = DialogResult.Cancel;

			label.SetBounds(9, 20, 372, 13);
			textBox.SetBounds(12, 36, 372, 20);
			buttonOk.SetBounds(228, 72, 75, 23);
			buttonCancel.SetBounds(309, 72, 75, 23);

			label.AutoSize = true;
			textBox.Anchor |= AnchorStyles.Right;
			buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			form.ClientSize = new Size(396, 107);
			form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
			// Width becomes the larger of 300 and the label's right edge plus 10: a label ending
			// at 350 gives 360.
			form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.AcceptButton = buttonOk;
			form.CancelButton = buttonCancel;

			DialogResult dialogResult = form.ShowDialog();
			value = textBox.Text;
			// The text is read before the form is disposed.
			form.Dispose();
			return dialogResult;
		}

		private void btnProfileRemove_Click(object sender, EventArgs e)
		{
			if (bsProfileList.Current != null)
			{
				// The removal is persisted when the form closes.
				_config.Profiles.Remove((MailboxProfile)bsProfileList.Current);
				RefreshUI();
			}
		}

		private void btnEditorCancel_Click(object sender, EventArgs e)
		{
			_editProfile = new MailboxProfile();
			bsProfileEditor.DataSource = _editProfile;
			_editMode = EditMode.None;
			RefreshUI();
		}

		private void btnQuickConnectSave_Click(object sender, EventArgs e)
		{
			// The prompt is prefilled with the normalized user name.
			string profileName = TextNormalizer.Normalize(edtQuickConnectMailboxUserName.Text);

			if (InputBox("Set Profile Name", "Please provide a meaningful profile name.", ref profileName) == DialogResult.OK)
			{
				var profile = new MailboxProfile();
				// Copies the data so that later quick-connect edits do not change the saved
				// profile.
				profile.CopyDataFrom(_config.QuickConnectSettings);
				profile.ProfileName = profileName;
				_config.Profiles.Add(profile);
				RefreshUI();
			}
		}

		private void cmbProfiles_SelectedIndexChanged(object sender, EventArgs e)
		{
			RefreshUI();
		}

		private void btnFolderListRefresh_Click(object sender, EventArgs e)
		{
			if (mailbox != null)
			{
				// Rebuilds only the tree; the message list keeps its current content.
				FillTreeView(treeView, mailbox.GetFolders());
				RefreshUI();
			}
		}

		private void btnMessageListRefresh_Click(object sender, EventArgs e)
		{
			if (mailbox != null)
			{
				SelectFolder();
				RefreshUI();
			}
		}

		/// <summary>
		/// With "/public", the user name is returned; otherwise the normalized AdditionalParams is
		/// used, falling back to the user name when normalization yields null.
		/// </summary>
		string IEwsMailboxSettings.GetEmailAddressForAutoDiscover()
		{
			if (_activeProfile.AdditionalParams == "/public")
			{
				return _activeProfile.UserName;
			}
			return TextNormalizer.Normalize(_activeProfile.AdditionalParams) ?? _activeProfile.UserName;
		}

		/// <summary>
		/// Owns the binding sources created in InitializeComponent and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private MSTreeView treeView;
		private ListBox messageList;
		private ToolStrip toolBar;
		private ToolStripLabel lblProfiles;
		private ToolStripComboBox cmbProfiles;
		private ToolStripButton btnProfileConnect;
		private ToolStripButton btnProfileAdd;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripButton btnDisconnect;
		private ToolStripButton btnProfileEdit;
		private ToolStripButton btnProfileRemove;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripLabel lblOpenWith;
		private ToolStripButton btnOpenWithNotepad;
		private ToolStripButton btnOpenWithOutlook;
		private ToolStripButton btnOpenWithThunderbird;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripButton btnDeleteMessage;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripButton btnToggleQuickConnect;
		private ToolStripSeparator toolStripSeparator2;
		private Panel pnlQuickConnect;
		private Panel pnlProfileEditor;
		private GroupLabel lblCaptionQuickConnect;
		private GroupLabel lblCaptionEditProfile;
		private ComboBox cmbQuickConnectMailboxType;
		private TextBox edtQuickConnectMailboxName;
		private TextBox edtQuickConnectMailboxUserName;
		private TextBox edtQuickConnectMailboxPassword;
		private TextBox edtQuickConnectMailboxAdditional;
		private MSLabel msLabel5;
		private MSLabel msLabel4;
		private MSLabel msLabel3;
		private MSLabel msLabel2;
		private MSLabel msLabel1;
		private MSButton btnQuickConnect;
		private ToolStripDropDownButton btnExport;
		private ToolStripMenuItem btnExportComplete;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem btnExportFolder;
		private ToolStripMenuItem btnExportFolderRecursive;
		private SplitContainer splitContainer;
		private MSLabel msLabel6;
		private MSLabel msLabel7;
		private MSLabel msLabel8;
		private MSLabel msLabel9;
		private MSLabel msLabel10;
		private TextBox edtEditorMailboxAdditional;
		private TextBox edtEditorMailboxPassword;
		private TextBox edtEditorMailboxUserName;
		private TextBox edtEditorMailboxName;
		private ComboBox cmbEditorMailboxType;
		private MSButton btnEditorCancel;
		private MSButton btnEditorSave;
		private BindingSource bsProfileEditor;
		private BindingSource bsProfileList;
		private MSButton btnQuickConnectSave;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStrip tsFolderList;
		private ToolStripButton btnFolderListRefresh;
		private ToolStrip tsMessageList;
		private ToolStripButton btnMessageListRefresh;
		private BindingSource bsQuickConnect;

		/// <summary>
		/// Only the designer components are released here; the mailbox and the cache files are
		/// handled in FormClosed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout code. Its placeholder tree nodes are cleared by MailboxChanged in the
		/// constructor. Both type combos list the same 14 types, and the editor and quick-connect
		/// fields bind by property name, so those names must match MailboxProfile.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			TreeNode treeNode1 = new TreeNode("Node0");
			TreeNode treeNode2 = new TreeNode("Node1");
			TreeNode treeNode3 = new TreeNode("Node3");
			TreeNode treeNode4 = new TreeNode("Node4");
			TreeNode treeNode5 = new TreeNode("Node5");
			TreeNode treeNode6 = new TreeNode("Node2", new TreeNode[] { treeNode3, treeNode4, treeNode5 });
			this.treeView = new MSTreeView();
			this.messageList = new ListBox();
			this.toolBar = new ToolStrip();
			this.btnToggleQuickConnect = new ToolStripButton();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.lblProfiles = new ToolStripLabel();
			this.cmbProfiles = new ToolStripComboBox();
			this.btnProfileConnect = new ToolStripButton();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.btnProfileAdd = new ToolStripButton();
			this.btnProfileEdit = new ToolStripButton();
			this.btnProfileRemove = new ToolStripButton();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.btnDisconnect = new ToolStripButton();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.lblOpenWith = new ToolStripLabel();
			this.btnOpenWithNotepad = new ToolStripButton();
			this.btnOpenWithOutlook = new ToolStripButton();
			this.btnOpenWithThunderbird = new ToolStripButton();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.btnDeleteMessage = new ToolStripButton();
			this.toolStripSeparator6 = new ToolStripSeparator();
			this.btnExport = new ToolStripDropDownButton();
			this.btnExportComplete = new ToolStripMenuItem();
			this.toolStripSeparator7 = new ToolStripSeparator();
			this.btnExportFolder = new ToolStripMenuItem();
			this.btnExportFolderRecursive = new ToolStripMenuItem();
			this.pnlQuickConnect = new Panel();
			this.btnQuickConnectSave = new MSButton();
			this.btnQuickConnect = new MSButton();
			this.msLabel5 = new MSLabel();
			this.msLabel4 = new MSLabel();
			this.msLabel3 = new MSLabel();
			this.msLabel2 = new MSLabel();
			this.msLabel1 = new MSLabel();
			this.edtQuickConnectMailboxAdditional = new TextBox();
			this.edtQuickConnectMailboxPassword = new TextBox();
			this.edtQuickConnectMailboxUserName = new TextBox();
			this.edtQuickConnectMailboxName = new TextBox();
			this.cmbQuickConnectMailboxType = new ComboBox();
			this.lblCaptionQuickConnect = new GroupLabel();
			this.pnlProfileEditor = new Panel();
			this.btnEditorCancel = new MSButton();
			this.btnEditorSave = new MSButton();
			this.msLabel6 = new MSLabel();
			this.msLabel7 = new MSLabel();
			this.msLabel8 = new MSLabel();
			this.msLabel9 = new MSLabel();
			this.msLabel10 = new MSLabel();
			this.edtEditorMailboxAdditional = new TextBox();
			this.edtEditorMailboxPassword = new TextBox();
			this.edtEditorMailboxUserName = new TextBox();
			this.edtEditorMailboxName = new TextBox();
			this.cmbEditorMailboxType = new ComboBox();
			this.lblCaptionEditProfile = new GroupLabel();
			this.splitContainer = new SplitContainer();
			this.tsFolderList = new ToolStrip();
			this.btnFolderListRefresh = new ToolStripButton();
			this.tsMessageList = new ToolStrip();
			this.btnMessageListRefresh = new ToolStripButton();
			this.bsProfileList = new BindingSource(this.components);
			this.bsProfileEditor = new BindingSource(this.components);
			this.bsQuickConnect = new BindingSource(this.components);
			this.toolBar.SuspendLayout();
			this.pnlQuickConnect.SuspendLayout();
			this.pnlProfileEditor.SuspendLayout();
			((ISupportInitialize)(this.splitContainer)).BeginInit();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.tsFolderList.SuspendLayout();
			this.tsMessageList.SuspendLayout();
			((ISupportInitialize)(this.bsProfileList)).BeginInit();
			((ISupportInitialize)(this.bsProfileEditor)).BeginInit();
			((ISupportInitialize)(this.bsQuickConnect)).BeginInit();
			this.SuspendLayout();
			// 
			// treeView
			// 
			this.treeView.Dock = DockStyle.Fill;
			this.treeView.HideSelection = false;
			this.treeView.Location = new Point(0, 0);
			this.treeView.Name = "treeView";
			treeNode1.Name = "Node0";
			treeNode1.Text = "Node0";
			treeNode2.Name = "Node1";
			treeNode2.Text = "Node1";
			treeNode3.Name = "Node3";
			treeNode3.Text = "Node3";
			treeNode4.Name = "Node4";
			treeNode4.Text = "Node4";
			treeNode5.Name = "Node5";
			treeNode5.Text = "Node5";
			treeNode6.Name = "Node2";
			treeNode6.Text = "Node2";
			this.treeView.Nodes.AddRange(new TreeNode[] { treeNode1, treeNode2, treeNode6 });
			this.treeView.Size = new Size(275, 334);
			this.treeView.TabIndex = 0;
			this.treeView.NodeActivate += new EventHandler<MSTreeView.TreeNodeActivateEventArgs>(this.treeView_NodeActivate);
			// 
			// messageList
			// 
			this.messageList.Dock = DockStyle.Fill;
			this.messageList.Font = new Font("Consolas", 8.25F);
			this.messageList.FormattingEnabled = true;
			this.messageList.HorizontalScrollbar = true;
			this.messageList.IntegralHeight = false;
			this.messageList.Items.AddRange(new object[] { "Select folder" });
			this.messageList.Location = new Point(0, 0);
			this.messageList.Name = "messageList";
			this.messageList.Size = new Size(595, 334);
			this.messageList.TabIndex = 0;
			this.messageList.SelectedIndexChanged += new EventHandler(this.messageList_SelectedIndexChanged);
			// 
			// toolBar
			// 
			this.toolBar.Items.AddRange(new ToolStripItem[] {
				this.btnToggleQuickConnect,
				this.toolStripSeparator2,
				this.lblProfiles,
				this.cmbProfiles,
				this.btnProfileConnect,
				this.toolStripSeparator1,
				this.btnProfileAdd,
				this.btnProfileEdit,
				this.btnProfileRemove,
				this.toolStripSeparator4,
				this.btnDisconnect,
				this.toolStripSeparator3,
				this.lblOpenWith,
				this.btnOpenWithNotepad,
				this.btnOpenWithOutlook,
				this.btnOpenWithThunderbird,
				this.toolStripSeparator5,
				this.btnDeleteMessage,
				this.toolStripSeparator6,
				this.btnExport });
			this.toolBar.Location = new Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new Size(874, 25);
			this.toolBar.TabIndex = 0;
			this.toolBar.Text = "toolStrip1";
			// 
			// btnToggleQuickConnect
			// 
			this.btnToggleQuickConnect.CheckOnClick = true;
			this.btnToggleQuickConnect.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnToggleQuickConnect.Image = Icons.Flash16;
			this.btnToggleQuickConnect.ImageTransparentColor = Color.Magenta;
			this.btnToggleQuickConnect.Name = "btnToggleQuickConnect";
			this.btnToggleQuickConnect.Size = new Size(23, 22);
			this.btnToggleQuickConnect.Text = "Quick Connect";
			this.btnToggleQuickConnect.ToolTipText = "Quick Connect";
			this.btnToggleQuickConnect.Click += new EventHandler(this.btnToggleQuickConnect_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(6, 25);
			// 
			// lblProfiles
			// 
			this.lblProfiles.Name = "lblProfiles";
			this.lblProfiles.Size = new Size(91, 22);
			this.lblProfiles.Text = "Mailbox Profiles";
			// 
			// cmbProfiles
			// 
			this.cmbProfiles.Name = "cmbProfiles";
			this.cmbProfiles.Size = new Size(250, 25);
			this.cmbProfiles.SelectedIndexChanged += new EventHandler(this.cmbProfiles_SelectedIndexChanged);
			// 
			// btnProfileConnect
			// 
			this.btnProfileConnect.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnProfileConnect.Image = Icons.Connection16;
			this.btnProfileConnect.ImageTransparentColor = Color.Magenta;
			this.btnProfileConnect.Name = "btnProfileConnect";
			this.btnProfileConnect.Size = new Size(23, 22);
			this.btnProfileConnect.Text = "Connect";
			this.btnProfileConnect.Click += new EventHandler(this.btnProfileConnect_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(6, 25);
			// 
			// btnProfileAdd
			// 
			this.btnProfileAdd.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnProfileAdd.Image = Icons.ServerAdd16;
			this.btnProfileAdd.ImageTransparentColor = Color.Magenta;
			this.btnProfileAdd.Name = "btnProfileAdd";
			this.btnProfileAdd.Size = new Size(23, 22);
			this.btnProfileAdd.Text = "Add Mailbox Profile";
			this.btnProfileAdd.Click += new EventHandler(this.btnProfileAdd_Click);
			// 
			// btnProfileEdit
			// 
			this.btnProfileEdit.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnProfileEdit.Image = Icons.ServerEdit16;
			this.btnProfileEdit.ImageTransparentColor = Color.Magenta;
			this.btnProfileEdit.Name = "btnProfileEdit";
			this.btnProfileEdit.Size = new Size(23, 22);
			this.btnProfileEdit.Text = "Edit Mailbox Profile";
			this.btnProfileEdit.Click += new EventHandler(this.btnProfileEdit_Click);
			// 
			// btnProfileRemove
			// 
			this.btnProfileRemove.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnProfileRemove.Image = Icons.ServerDelete16;
			this.btnProfileRemove.ImageTransparentColor = Color.Magenta;
			this.btnProfileRemove.Name = "btnProfileRemove";
			this.btnProfileRemove.Size = new Size(23, 22);
			this.btnProfileRemove.Text = "Remove Mailbox Profile";
			this.btnProfileRemove.Click += new EventHandler(this.btnProfileRemove_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new Size(6, 25);
			// 
			// btnDisconnect
			// 
			this.btnDisconnect.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnDisconnect.Image = Icons.ConnectionDelete16;
			this.btnDisconnect.ImageTransparentColor = Color.Magenta;
			this.btnDisconnect.Name = "btnDisconnect";
			this.btnDisconnect.Size = new Size(23, 22);
			this.btnDisconnect.Text = "Disconnect";
			this.btnDisconnect.Click += new EventHandler(this.btnDisconnect_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new Size(6, 25);
			// 
			// lblOpenWith
			// 
			this.lblOpenWith.Name = "lblOpenWith";
			this.lblOpenWith.Size = new Size(113, 22);
			this.lblOpenWith.Text = "Open Message With";
			// 
			// btnOpenWithNotepad
			// 
			this.btnOpenWithNotepad.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnOpenWithNotepad.Image = Icons.Notepad16;
			this.btnOpenWithNotepad.ImageTransparentColor = Color.Magenta;
			this.btnOpenWithNotepad.Name = "btnOpenWithNotepad";
			this.btnOpenWithNotepad.Size = new Size(23, 22);
			this.btnOpenWithNotepad.Text = "Notepad";
			this.btnOpenWithNotepad.Click += new EventHandler(this.btnOpenWithNotepad_Click);
			// 
			// btnOpenWithOutlook
			// 
			this.btnOpenWithOutlook.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnOpenWithOutlook.Image = Icons.Outlook16;
			this.btnOpenWithOutlook.ImageTransparentColor = Color.Magenta;
			this.btnOpenWithOutlook.Name = "btnOpenWithOutlook";
			this.btnOpenWithOutlook.Size = new Size(23, 22);
			this.btnOpenWithOutlook.Text = "Microsoft Outlook";
			this.btnOpenWithOutlook.Click += new EventHandler(this.btnOpenWithOutlook_Click);
			// 
			// btnOpenWithThunderbird
			// 
			this.btnOpenWithThunderbird.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnOpenWithThunderbird.Image = Icons.Thunderbird16;
			this.btnOpenWithThunderbird.ImageTransparentColor = Color.Magenta;
			this.btnOpenWithThunderbird.Name = "btnOpenWithThunderbird";
			this.btnOpenWithThunderbird.Size = new Size(23, 22);
			this.btnOpenWithThunderbird.Text = "Mozilla Thunderbird";
			this.btnOpenWithThunderbird.Click += new EventHandler(this.btnOpenWithThunderbird_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new Size(6, 25);
			// 
			// btnDeleteMessage
			// 
			this.btnDeleteMessage.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnDeleteMessage.Image = Icons.RecycleBin16;
			this.btnDeleteMessage.ImageTransparentColor = Color.Magenta;
			this.btnDeleteMessage.Name = "btnDeleteMessage";
			this.btnDeleteMessage.Size = new Size(23, 22);
			this.btnDeleteMessage.Text = "Delete Message";
			this.btnDeleteMessage.Click += new EventHandler(this.btnDeleteMessage_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new Size(6, 25);
			// 
			// btnExport
			// 
			this.btnExport.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnExport.DropDownItems.AddRange(new ToolStripItem[] {
				this.btnExportComplete,
				this.toolStripSeparator7,
				this.btnExportFolder,
				this.btnExportFolderRecursive });
			this.btnExport.Image = Icons.Export16;
			this.btnExport.ImageTransparentColor = Color.Magenta;
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new Size(29, 22);
			this.btnExport.Text = "Export Mailbox";
			// 
			// btnExportComplete
			// 
			this.btnExportComplete.Name = "btnExportComplete";
			this.btnExportComplete.Size = new Size(212, 22);
			this.btnExportComplete.Text = "Complete Mailbox";
			this.btnExportComplete.Click += new EventHandler(this.btnExportComplete_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new Size(209, 6);
			// 
			// btnExportFolder
			// 
			this.btnExportFolder.Name = "btnExportFolder";
			this.btnExportFolder.Size = new Size(212, 22);
			this.btnExportFolder.Text = "Selected Folder";
			this.btnExportFolder.Click += new EventHandler(this.btnExportFolder_Click);
			// 
			// btnExportFolderRecursive
			// 
			this.btnExportFolderRecursive.Name = "btnExportFolderRecursive";
			this.btnExportFolderRecursive.Size = new Size(212, 22);
			this.btnExportFolderRecursive.Text = "Selected Folder (recursive)";
			this.btnExportFolderRecursive.Click += new EventHandler(this.btnExportFolderRecursive_Click);
			// 
			// pnlQuickConnect
			// 
			this.pnlQuickConnect.Controls.Add(this.btnQuickConnectSave);
			this.pnlQuickConnect.Controls.Add(this.btnQuickConnect);
			this.pnlQuickConnect.Controls.Add(this.msLabel5);
			this.pnlQuickConnect.Controls.Add(this.msLabel4);
			this.pnlQuickConnect.Controls.Add(this.msLabel3);
			this.pnlQuickConnect.Controls.Add(this.msLabel2);
			this.pnlQuickConnect.Controls.Add(this.msLabel1);
			this.pnlQuickConnect.Controls.Add(this.edtQuickConnectMailboxAdditional);
			this.pnlQuickConnect.Controls.Add(this.edtQuickConnectMailboxPassword);
			this.pnlQuickConnect.Controls.Add(this.edtQuickConnectMailboxUserName);
			this.pnlQuickConnect.Controls.Add(this.edtQuickConnectMailboxName);
			this.pnlQuickConnect.Controls.Add(this.cmbQuickConnectMailboxType);
			this.pnlQuickConnect.Controls.Add(this.lblCaptionQuickConnect);
			this.pnlQuickConnect.Dock = DockStyle.Top;
			this.pnlQuickConnect.Location = new Point(0, 25);
			this.pnlQuickConnect.Name = "pnlQuickConnect";
			this.pnlQuickConnect.Padding = new Padding(5);
			this.pnlQuickConnect.Size = new Size(874, 74);
			this.pnlQuickConnect.TabIndex = 1;
			// 
			// btnQuickConnectSave
			// 
			this.btnQuickConnectSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnQuickConnectSave.Image = Icons.Save16;
			this.btnQuickConnectSave.Location = new Point(829, 29);
			this.btnQuickConnectSave.Name = "btnQuickConnectSave";
			this.btnQuickConnectSave.Size = new Size(37, 37);
			this.btnQuickConnectSave.TabIndex = 13;
			this.btnQuickConnectSave.UseVisualStyleBackColor = true;
			this.btnQuickConnectSave.Click += new EventHandler(this.btnQuickConnectSave_Click);
			// 
			// btnQuickConnect
			// 
			this.btnQuickConnect.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnQuickConnect.Image = Icons.Connection16;
			this.btnQuickConnect.Location = new Point(787, 29);
			this.btnQuickConnect.Name = "btnQuickConnect";
			this.btnQuickConnect.Size = new Size(37, 37);
			this.btnQuickConnect.TabIndex = 11;
			this.btnQuickConnect.UseVisualStyleBackColor = true;
			this.btnQuickConnect.Click += new EventHandler(this.btnQuickConnect_Click);
			// 
			// msLabel5
			// 
			this.msLabel5.AutoSize = true;
			this.msLabel5.Location = new Point(669, 29);
			this.msLabel5.Name = "msLabel5";
			this.msLabel5.Size = new Size(112, 13);
			this.msLabel5.TabIndex = 9;
			this.msLabel5.Text = "Additional Parameters";
			// 
			// msLabel4
			// 
			this.msLabel4.AutoSize = true;
			this.msLabel4.Location = new Point(542, 29);
			this.msLabel4.Name = "msLabel4";
			this.msLabel4.Size = new Size(53, 13);
			this.msLabel4.TabIndex = 7;
			this.msLabel4.Text = "Password";
			// 
			// msLabel3
			// 
			this.msLabel3.AutoSize = true;
			this.msLabel3.Location = new Point(415, 29);
			this.msLabel3.Name = "msLabel3";
			this.msLabel3.Size = new Size(59, 13);
			this.msLabel3.TabIndex = 5;
			this.msLabel3.Text = "User Name";
			// 
			// msLabel2
			// 
			this.msLabel2.AutoSize = true;
			this.msLabel2.Location = new Point(134, 29);
			this.msLabel2.Name = "msLabel2";
			this.msLabel2.Size = new Size(189, 13);
			this.msLabel2.TabIndex = 3;
			this.msLabel2.Text = "Server Name, Profile Name, File Name";
			// 
			// msLabel1
			// 
			this.msLabel1.AutoSize = true;
			this.msLabel1.Location = new Point(8, 29);
			this.msLabel1.Name = "msLabel1";
			this.msLabel1.Size = new Size(70, 13);
			this.msLabel1.TabIndex = 1;
			this.msLabel1.Text = "Mailbox Type";
			// 
			// edtQuickConnectMailboxAdditional
			// 
			this.edtQuickConnectMailboxAdditional.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtQuickConnectMailboxAdditional.DataBindings.Add(new Binding("Text", this.bsQuickConnect, "AdditionalParams", true));
			this.edtQuickConnectMailboxAdditional.Location = new Point(670, 45);
			this.edtQuickConnectMailboxAdditional.Name = "edtQuickConnectMailboxAdditional";
			this.edtQuickConnectMailboxAdditional.Size = new Size(111, 21);
			this.edtQuickConnectMailboxAdditional.TabIndex = 10;
			// 
			// edtQuickConnectMailboxPassword
			// 
			this.edtQuickConnectMailboxPassword.DataBindings.Add(new Binding("Text", this.bsQuickConnect, "Password", true));
			this.edtQuickConnectMailboxPassword.Location = new Point(543, 45);
			this.edtQuickConnectMailboxPassword.Name = "edtQuickConnectMailboxPassword";
			this.edtQuickConnectMailboxPassword.PasswordChar = '*';
			this.edtQuickConnectMailboxPassword.Size = new Size(121, 21);
			this.edtQuickConnectMailboxPassword.TabIndex = 8;
			// 
			// edtQuickConnectMailboxUserName
			// 
			this.edtQuickConnectMailboxUserName.DataBindings.Add(new Binding("Text", this.bsQuickConnect, "UserName", true));
			this.edtQuickConnectMailboxUserName.Location = new Point(416, 45);
			this.edtQuickConnectMailboxUserName.Name = "edtQuickConnectMailboxUserName";
			this.edtQuickConnectMailboxUserName.Size = new Size(121, 21);
			this.edtQuickConnectMailboxUserName.TabIndex = 6;
			// 
			// edtQuickConnectMailboxName
			// 
			this.edtQuickConnectMailboxName.DataBindings.Add(new Binding("Text", this.bsQuickConnect, "MailBoxName", true));
			this.edtQuickConnectMailboxName.Location = new Point(135, 45);
			this.edtQuickConnectMailboxName.Name = "edtQuickConnectMailboxName";
			this.edtQuickConnectMailboxName.Size = new Size(275, 21);
			this.edtQuickConnectMailboxName.TabIndex = 4;
			// 
			// cmbQuickConnectMailboxType
			// 
			this.cmbQuickConnectMailboxType.DataBindings.Add(new Binding("Text", this.bsQuickConnect, "MailboxType", true));
			this.cmbQuickConnectMailboxType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbQuickConnectMailboxType.FormattingEnabled = true;
			this.cmbQuickConnectMailboxType.Items.AddRange(new object[] {
				"IMAP",
				"IMAP-TLS",
				"IMAP-SSL",
				"POP3",
				"POP3-TLS",
				"POP3-SSL",
				"HTTP",
				"HTTPS",
				"EWS",
				"MAPI",
				"FILESYSTEM",
				"THUNDERBIRD",
				"SEAMONKEY",
				"MBOX" });
			this.cmbQuickConnectMailboxType.Location = new Point(8, 45);
			this.cmbQuickConnectMailboxType.Name = "cmbQuickConnectMailboxType";
			this.cmbQuickConnectMailboxType.Size = new Size(121, 21);
			this.cmbQuickConnectMailboxType.TabIndex = 2;
			// 
			// lblCaptionQuickConnect
			// 
			this.lblCaptionQuickConnect.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblCaptionQuickConnect.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblCaptionQuickConnect.Location = new Point(0, 3);
			this.lblCaptionQuickConnect.Name = "lblCaptionQuickConnect";
			this.lblCaptionQuickConnect.Size = new Size(874, 23);
			this.lblCaptionQuickConnect.TabIndex = 0;
			this.lblCaptionQuickConnect.Text = "Quick Connect";
			// 
			// pnlProfileEditor
			// 
			this.pnlProfileEditor.Controls.Add(this.btnEditorCancel);
			this.pnlProfileEditor.Controls.Add(this.btnEditorSave);
			this.pnlProfileEditor.Controls.Add(this.msLabel6);
			this.pnlProfileEditor.Controls.Add(this.msLabel7);
			this.pnlProfileEditor.Controls.Add(this.msLabel8);
			this.pnlProfileEditor.Controls.Add(this.msLabel9);
			this.pnlProfileEditor.Controls.Add(this.msLabel10);
			this.pnlProfileEditor.Controls.Add(this.edtEditorMailboxAdditional);
			this.pnlProfileEditor.Controls.Add(this.edtEditorMailboxPassword);
			this.pnlProfileEditor.Controls.Add(this.edtEditorMailboxUserName);
			this.pnlProfileEditor.Controls.Add(this.edtEditorMailboxName);
			this.pnlProfileEditor.Controls.Add(this.cmbEditorMailboxType);
			this.pnlProfileEditor.Controls.Add(this.lblCaptionEditProfile);
			this.pnlProfileEditor.Dock = DockStyle.Top;
			this.pnlProfileEditor.Location = new Point(0, 99);
			this.pnlProfileEditor.Name = "pnlProfileEditor";
			this.pnlProfileEditor.Padding = new Padding(5);
			this.pnlProfileEditor.Size = new Size(874, 74);
			this.pnlProfileEditor.TabIndex = 2;
			this.pnlProfileEditor.Visible = false;
			// 
			// btnEditorCancel
			// 
			this.btnEditorCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnEditorCancel.Image = Icons.Delete16;
			this.btnEditorCancel.Location = new Point(829, 29);
			this.btnEditorCancel.Name = "btnEditorCancel";
			this.btnEditorCancel.Size = new Size(37, 37);
			this.btnEditorCancel.TabIndex = 13;
			this.btnEditorCancel.UseVisualStyleBackColor = true;
			this.btnEditorCancel.Click += new EventHandler(this.btnEditorCancel_Click);
			// 
			// btnEditorSave
			// 
			this.btnEditorSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.btnEditorSave.Image = Icons.Save16;
			this.btnEditorSave.Location = new Point(787, 29);
			this.btnEditorSave.Name = "btnEditorSave";
			this.btnEditorSave.Size = new Size(37, 37);
			this.btnEditorSave.TabIndex = 12;
			this.btnEditorSave.UseVisualStyleBackColor = true;
			this.btnEditorSave.Click += new EventHandler(this.btnEditorSave_Click);
			// 
			// msLabel6
			// 
			this.msLabel6.AutoSize = true;
			this.msLabel6.Location = new Point(669, 29);
			this.msLabel6.Name = "msLabel6";
			this.msLabel6.Size = new Size(112, 13);
			this.msLabel6.TabIndex = 9;
			this.msLabel6.Text = "Additional Parameters";
			// 
			// msLabel7
			// 
			this.msLabel7.AutoSize = true;
			this.msLabel7.Location = new Point(542, 29);
			this.msLabel7.Name = "msLabel7";
			this.msLabel7.Size = new Size(53, 13);
			this.msLabel7.TabIndex = 7;
			this.msLabel7.Text = "Password";
			// 
			// msLabel8
			// 
			this.msLabel8.AutoSize = true;
			this.msLabel8.Location = new Point(415, 29);
			this.msLabel8.Name = "msLabel8";
			this.msLabel8.Size = new Size(59, 13);
			this.msLabel8.TabIndex = 5;
			this.msLabel8.Text = "User Name";
			// 
			// msLabel9
			// 
			this.msLabel9.AutoSize = true;
			this.msLabel9.Location = new Point(134, 29);
			this.msLabel9.Name = "msLabel9";
			this.msLabel9.Size = new Size(189, 13);
			this.msLabel9.TabIndex = 3;
			this.msLabel9.Text = "Server Name, Profile Name, File Name";
			// 
			// msLabel10
			// 
			this.msLabel10.AutoSize = true;
			this.msLabel10.Location = new Point(8, 29);
			this.msLabel10.Name = "msLabel10";
			this.msLabel10.Size = new Size(70, 13);
			this.msLabel10.TabIndex = 1;
			this.msLabel10.Text = "Mailbox Type";
			// 
			// edtEditorMailboxAdditional
			// 
			this.edtEditorMailboxAdditional.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.edtEditorMailboxAdditional.DataBindings.Add(new Binding("Text", this.bsProfileEditor, "AdditionalParams", true));
			this.edtEditorMailboxAdditional.Location = new Point(670, 45);
			this.edtEditorMailboxAdditional.Name = "edtEditorMailboxAdditional";
			this.edtEditorMailboxAdditional.Size = new Size(111, 21);
			this.edtEditorMailboxAdditional.TabIndex = 10;
			// 
			// edtEditorMailboxPassword
			// 
			this.edtEditorMailboxPassword.DataBindings.Add(new Binding("Text", this.bsProfileEditor, "Password", true));
			this.edtEditorMailboxPassword.Location = new Point(543, 45);
			this.edtEditorMailboxPassword.Name = "edtEditorMailboxPassword";
			this.edtEditorMailboxPassword.PasswordChar = '*';
			this.edtEditorMailboxPassword.Size = new Size(121, 21);
			this.edtEditorMailboxPassword.TabIndex = 8;
			// 
			// edtEditorMailboxUserName
			// 
			this.edtEditorMailboxUserName.DataBindings.Add(new Binding("Text", this.bsProfileEditor, "UserName", true));
			this.edtEditorMailboxUserName.Location = new Point(416, 45);
			this.edtEditorMailboxUserName.Name = "edtEditorMailboxUserName";
			this.edtEditorMailboxUserName.Size = new Size(121, 21);
			this.edtEditorMailboxUserName.TabIndex = 6;
			// 
			// edtEditorMailboxName
			// 
			this.edtEditorMailboxName.DataBindings.Add(new Binding("Text", this.bsProfileEditor, "MailBoxName", true));
			this.edtEditorMailboxName.Location = new Point(135, 45);
			this.edtEditorMailboxName.Name = "edtEditorMailboxName";
			this.edtEditorMailboxName.Size = new Size(275, 21);
			this.edtEditorMailboxName.TabIndex = 4;
			// 
			// cmbEditorMailboxType
			// 
			this.cmbEditorMailboxType.DataBindings.Add(new Binding("Text", this.bsProfileEditor, "MailboxType", true));
			this.cmbEditorMailboxType.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cmbEditorMailboxType.FormattingEnabled = true;
			this.cmbEditorMailboxType.Items.AddRange(new object[] {
				"IMAP",
				"IMAP-TLS",
				"IMAP-SSL",
				"POP3",
				"POP3-TLS",
				"POP3-SSL",
				"HTTP",
				"HTTPS",
				"EWS",
				"MAPI",
				"FILESYSTEM",
				"THUNDERBIRD",
				"SEAMONKEY",
				"MBOX" });
			this.cmbEditorMailboxType.Location = new Point(8, 45);
			this.cmbEditorMailboxType.Name = "cmbEditorMailboxType";
			this.cmbEditorMailboxType.Size = new Size(121, 21);
			this.cmbEditorMailboxType.TabIndex = 2;
			// 
			// lblCaptionEditProfile
			// 
			this.lblCaptionEditProfile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.lblCaptionEditProfile.Font = new Font("Tahoma", 8.25F, FontStyle.Bold);
			this.lblCaptionEditProfile.Location = new Point(0, 0);
			this.lblCaptionEditProfile.Name = "lblCaptionEditProfile";
			this.lblCaptionEditProfile.Size = new Size(874, 23);
			this.lblCaptionEditProfile.TabIndex = 0;
			this.lblCaptionEditProfile.Text = "Profile Editor";
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = DockStyle.Fill;
			this.splitContainer.Location = new Point(0, 173);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Panel1.Controls.Add(this.treeView);
			this.splitContainer.Panel1.Controls.Add(this.tsFolderList);
			this.splitContainer.Panel2.Controls.Add(this.messageList);
			this.splitContainer.Panel2.Controls.Add(this.tsMessageList);
			this.splitContainer.Size = new Size(874, 359);
			this.splitContainer.SplitterDistance = 275;
			this.splitContainer.TabIndex = 3;
			// 
			// tsFolderList
			// 
			this.tsFolderList.Dock = DockStyle.Bottom;
			this.tsFolderList.Items.AddRange(new ToolStripItem[] { this.btnFolderListRefresh });
			this.tsFolderList.Location = new Point(0, 334);
			this.tsFolderList.Name = "tsFolderList";
			this.tsFolderList.Size = new Size(275, 25);
			this.tsFolderList.TabIndex = 1;
			this.tsFolderList.Text = "toolStrip1";
			// 
			// btnFolderListRefresh
			// 
			this.btnFolderListRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnFolderListRefresh.Image = Icons.Refresh16;
			this.btnFolderListRefresh.ImageTransparentColor = Color.Magenta;
			this.btnFolderListRefresh.Name = "btnFolderListRefresh";
			this.btnFolderListRefresh.Size = new Size(23, 22);
			this.btnFolderListRefresh.Text = "Refresh folders";
			this.btnFolderListRefresh.Click += new EventHandler(this.btnFolderListRefresh_Click);
			// 
			// tsMessageList
			// 
			this.tsMessageList.Dock = DockStyle.Bottom;
			this.tsMessageList.Items.AddRange(new ToolStripItem[] { this.btnMessageListRefresh });
			this.tsMessageList.Location = new Point(0, 334);
			this.tsMessageList.Name = "tsMessageList";
			this.tsMessageList.Size = new Size(595, 25);
			this.tsMessageList.TabIndex = 1;
			this.tsMessageList.Text = "toolStrip2";
			// 
			// btnMessageListRefresh
			// 
			this.btnMessageListRefresh.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.btnMessageListRefresh.Image = Icons.Refresh16;
			this.btnMessageListRefresh.ImageTransparentColor = Color.Magenta;
			this.btnMessageListRefresh.Name = "btnMessageListRefresh";
			this.btnMessageListRefresh.Size = new Size(23, 22);
			this.btnMessageListRefresh.Text = "Refresh messages";
			this.btnMessageListRefresh.Click += new EventHandler(this.btnMessageListRefresh_Click);
			// 
			// bsProfileList
			// 
			this.bsProfileList.Sort = "";
			// 
			// bsProfileEditor
			// 
			this.bsProfileEditor.DataSource = typeof(MailboxProfile);
			// 
			// bsQuickConnect
			// 
			this.bsQuickConnect.DataSource = typeof(MailboxProfile);
			// 
			// MailboxUI
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new Size(874, 532);
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.pnlProfileEditor);
			this.Controls.Add(this.pnlQuickConnect);
			this.Controls.Add(this.toolBar);
			this.Font = new Font("Tahoma", 8.25F);
			this.MinimumSize = new Size(890, 400);
			this.Name = "MailboxUI";
			this.SizeGripStyle = SizeGripStyle.Show;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "MailboxUI";
			this.FormClosed += new FormClosedEventHandler(this.MailboxUI_FormClosed);
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.pnlQuickConnect.ResumeLayout(false);
			this.pnlQuickConnect.PerformLayout();
			this.pnlProfileEditor.ResumeLayout(false);
			this.pnlProfileEditor.PerformLayout();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel1.PerformLayout();
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.Panel2.PerformLayout();
			((ISupportInitialize)(this.splitContainer)).EndInit();
			this.splitContainer.ResumeLayout(false);
			this.tsFolderList.ResumeLayout(false);
			this.tsFolderList.PerformLayout();
			this.tsMessageList.ResumeLayout(false);
			this.tsMessageList.PerformLayout();
			((ISupportInitialize)(this.bsProfileList)).EndInit();
			((ISupportInitialize)(this.bsProfileEditor)).EndInit();
			((ISupportInitialize)(this.bsQuickConnect)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
