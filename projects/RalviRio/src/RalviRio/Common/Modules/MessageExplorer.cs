/*
 * Lists message search results and passes the focused message, status text and bulk actions to the
 * host window. DoSearch runs the server search behind a progress dialog and remembers its criteria
 * and highlight flag. Move and change-type actions use them to search again afterwards. Selection
 * changes recompute the status bar text from the list's item and selection counts. Delete instead
 * removes only the items reported as deleted.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Environment = System.Environment;

using RalviRio.Common.Interfaces;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;
using RalviRio.Controls;
using RalviRio.Resources;

namespace RalviRio.Common.Modules
{
	[HelpTopic("accs_preview")]
	internal
	sealed class MessageExplorer : MSUserControl
	{
		public MessageExplorer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Menu visibility is fixed once here. Change type is for admins only, and delete needs the
		/// Delete right. Export needs both Export and ModifyExportProfiles, so holding Export alone
		/// fails the mask test and hides it.
		/// </summary>
		public MessageExplorer(IMainWindow host) : this()
		{
			_host = host;

			this.messageOperations = new MessageActions(this, this._host.InternetCache);

			localizer.Execute(this.GetType().Assembly);

			// Set visibility according to user's effective rights and admin status
			var effectiveRights = ClientContext.Current.UserEffectiveRights;
			miChangeType.Visible = ClientContext.Current.UserInfo.IsAdmin;
			miDeleteMessage.Visible = (effectiveRights & UserRights.Delete) == UserRights.Delete;
			miExport.Visible = (effectiveRights & (UserRights.Export | UserRights.ModifyExportProfiles)) == (UserRights.Export | UserRights.ModifyExportProfiles);

			this.listBox.SelectedIndicesChanged += ListBox_SelectionChanged;
		}

		/// <summary>
		/// Does nothing before the first DoSearch. It repeats with selectFirstResultItem false, so
		/// the 'no results' message never appears.
		/// </summary>
		private void DoRepeatSearch()
		{
			if (this._lastCriteria != null)
				this.DoSearch(this._lastCriteria, this._lastHighlight, false);
		}

		/// <summary>
		/// The criteria are stored before the search runs, so even a cancelled search is the one
		/// DoRepeatSearch replays. A ServerCancelledException leaves the list unchanged. An empty
		/// result clears the list and shows the message only when selectFirstResultItem is true.
		/// </summary>
		public void DoSearch(MessageSearchCriteria criteria, bool highlight, bool selectFirstResultItem)
		{
			this._lastCriteria = criteria;
			this._lastHighlight = highlight;

			MessageSearchResult results;

			try
			{
				results = (MessageSearchResult)TerminalSimpleProgressDialog.Run(this, ResourceStrings.MessageExplorerSearching, false,
					terminalID => ClientContext.Current.Intf.MessageSearch(terminalID, criteria, false));
			}
			catch (ServerCancelledException)
			{
				return;
			}

			if (results.Count > 0)
			{
				QueryValidator highlighter = null;

				// Without highlight, a null highlighter is passed and results are shown plain.
				if (highlight)
					highlighter = QueryValidator.HighlighterParse(criteria);

				_host.SetStatusBarText(null);
				listBox.ShowSearchResult(highlighter, results, selectFirstResultItem);
				ListBoxItemCountChanged();

				return;
			}

			Clear();

			if (selectFirstResultItem)
				MessageDisplay.Information(this, ResourceStrings.MessageExplorerNoResults);

			return;
		}

		public void Clear()
		{
			_host.SetStatusBarText(null);
			listBox.ShowSearchResult(null, null, false);
			ListBoxItemCountChanged();
		}

		private void ListBox_SelectionChanged(object sender, EventArgs e)
		{
			ListBoxItemCountChanged();
		}

		/// <summary>
		/// Status text depends on the counts. A count of 0 clears it, and 1 uses the single-item
		/// text or its selected variant. A larger count uses the count texts; for example, 5 items
		/// with 2 selected gives MessageExplorerSummarySelected(5, 2).
		/// </summary>
		private void ListBoxItemCountChanged()
		{
			Logger.Info(string.Format("ListBoxItemCountChanged hit {0}:{1}", listBox.Count, listBox.SelectedItemCount));

			int count = listBox.Count;
			int selected = listBox.SelectedItemCount;

			if (count == 0)
			{
				_host.SetStatusBarText(null);
			}
			else if (count == 1)
			{
				if (selected > 0)
					_host.SetStatusBarText(ResourceStrings.MessageExplorerSummary1Selected);
				else
					_host.SetStatusBarText(ResourceStrings.MessageExplorerSummary1);
			}
			else if (count > 1)
			{
				if (selected > 0)
					_host.SetStatusBarText(ResourceStrings.MessageExplorerSummarySelected(count, selected));
				else
					_host.SetStatusBarText(ResourceStrings.MessageExplorerSummary(count));
			}
		}

		public void SetFocusedIndex(int gid, long mid)
		{
			listBox.SetFocusedIndex(gid, mid);
		}

		/// <summary>
		/// The repaint happens before OpenMessage, which may wait on the server. When no item is
		/// focused, -1, -1 is passed.
		/// </summary>
		private void listBox_FocusedIndexChanged(object sender, EventArgs e)
		{
			// refresh temporarily to get them repainted before server io
			this.listBox.Refresh();

			var item = this.listBox.FocusedItem;
			if (item != null)
				this._host.OpenMessage(item.Gid, item.Mid);
			else
				this._host.OpenMessage(-1, -1);
		}

		/// <summary>
		/// Save needs exactly one selected item; the other actions need at least one. The Export
		/// submenu is filled only once, on the first opening with export enabled. Each wizard item
		/// is tagged for ExportMenuItem_Click.
		/// </summary>
		private void listBox_ShowItemContextMenu(object sender, EventArgs e)
		{
			int countSelectedItems = this.listBox.SelectedItemCount;

			this.miSaveMessage.Enabled = (countSelectedItems == 1);
			this.miChangeType.Enabled = countSelectedItems >= 1;
			this.miExport.Enabled = countSelectedItems >= 1;
			this.miDeleteMessage.Enabled = countSelectedItems >= 1;

			if (this.miExport.Enabled && this.miExport.DropDownItems.Count == 0)
			{
				// Fill Export context with submenus on first time use
				foreach (var result in this._host.EnumExportWizards())
				{
					var item = new ToolStripMenuItem(result.GetDisplayName(), IconLoader.Load(result.GetImageKey(), 16), new EventHandler(this.ExportMenuItem_Click));
					item.Tag = result;

					this.miExport.DropDownItems.Add(item);
				}
			}

			this.messageContextMenu.Show(Cursor.Position);
		}

		private void listBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
				DoDelete();
		}

		private void miSaveMessage_Click(object sender, EventArgs e)
		{
			DoSaveAs();
		}

		private void miDeleteMessage_Click(object sender, EventArgs e)
		{
			DoDelete();
		}

		private void DoSaveAs()
		{
			var items = this.listBox.SelectedItems;
			if (items.Length != 1)
				return;

			this.messageOperations.SaveAs(items[0].Gid, items[0].Mid);
		}

		private void DoDelete()
		{
			var selectedItemIdentifiers = this.listBox.SelectedItems;
			if (selectedItemIdentifiers.Length == 0)
				return;

			DoDelete(selectedItemIdentifiers);
		}

		private void DoDelete(SearchResultItem[] items)
		{
			var deletionItems = new ItemProviderData[items.Length];

			for (var i = 0; i < items.Length; ++i)
			{
				deletionItems[i] = new ItemProviderData()
				{
					Gid = items[i].Gid,
					Mid = items[i].Mid
				};
			}

			DoDelete(deletionItems);
		}

		/// <summary>
		/// The open message is cleared with -1, -1 first. Items leave the list only as
		/// DeleteMessages reports them through deletedMessages.Add. If it throws, result stays
		/// Undefined and the items already reported are still removed. Only
		/// CancelledBeforeOperation skips the update.
		/// </summary>
		private void DoDelete(ItemProviderData[] items)
		{
			_host.OpenMessage(-1, -1);

			var deletedMessages = new List<ItemProviderData>();
			var result = MessageActions.DeleteResult.Undefined;
			try
			{
				result = this.messageOperations.DeleteMessages(items, false, null, deletedMessages.Add);
			}
			catch (Exception x)
			{
				MessageDisplay.Exception(this, x);
			}

			if (result != MessageActions.DeleteResult.CancelledBeforeOperation)
			{
				this.listBox.RemoveSearchResultItems(deletedMessages.ToArray());
				this.ListBoxItemCountChanged();
			}
		}

		/// <summary>
		/// Removes one item deleted from elsewhere and refreshes the status text.
		/// </summary>
		public void NotifyMessageDeleted(int gid, long mid)
		{
			var deletedMessages = new ItemProviderData[1];
			deletedMessages[0] = new ItemProviderData();
			deletedMessages[0].Gid = gid;
			deletedMessages[0].Mid = mid;

			this.listBox.RemoveSearchResultItems(deletedMessages);
			this.ListBoxItemCountChanged();
		}

		/// <summary>
		/// Throws ServerAccessDeniedException when IsAdminOrHasRights fails for Export |
		/// ModifyExportProfiles. The selected items become the export scope, each with its folder
		/// and date. The clicked item's wizard builds the profile, which is owned by the current
		/// user, given a temporary name and run by the host. A result that is not an ExportProfile
		/// stops here.
		/// </summary>
		private void ExportMenuItem_Click(object sender, EventArgs e)
		{
			if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Export | UserRights.ModifyExportProfiles))
				throw new ServerAccessDeniedException(null);

			var selection = this.listBox.SelectedItems;
			if (selection.Length == 0)
				return;

			var newScopeObjs = new MessageKeyList();
			foreach (var sr in selection)
			{
				ItemProviderData o = new ItemProviderData();
				o.Gid = sr.Gid;
				o.Mid = sr.Mid;
				o.Folder = sr.Folder;
				o.Date = sr.Date;

				newScopeObjs.Add(o);
			}

			var newScope = new ExportScope2(new RpcProfileAdapter(ClientContext.Current));
			newScope.Selection = newScopeObjs;

			{
				var newProfile = ((IExportWizard)((ToolStripMenuItem)sender).Tag).Run(this, out var fullyRun) as ExportProfile;
				if (newProfile == null)
					return;

				newProfile.Owner = ClientContext.Current.UserName;
				newProfile.OverrideScope = newScope;
				newProfile.SetTemporaryName();

				this._host.RunTemporaryExportProfile(newProfile);
			}
		}

		private void miMoveMessage_Click(object sender, EventArgs e)
		{
			DoMove(null); // Show Dialog
		}

		/// <summary>
		/// A null folder lets MoveMessages pick the target, and only then are folder counts
		/// refreshed. The search repeats unless the move was cancelled before starting.
		/// </summary>
		private void DoMove(string folder)
		{
			var items = this.listBox.SelectedItems;
			if (items.Length == 0)
				return;

			var result = this.messageOperations.MoveMessages(items, folder);
			if (result != MessageActions.DeleteResult.CancelledBeforeOperation)
			{
				if (folder == null)
					this._host.RefreshFolders(); // refresh to reflect count updates

				this.DoRepeatSearch();
			}
		}

		private void miChangeTypeSent_Click(object sender, EventArgs e)
		{
			DoChangeType(true);
		}

		private void miChangeTypeReceived_Click(object sender, EventArgs e)
		{
			DoChangeType(false);
		}

		/// <summary>
		/// Admin-only. The sent flag is set per message inside a threadsafe progress dialog, which
		/// checks for cancel before each item and shows progress as (3, 10) for the third of ten.
		/// The finished message also appears after a cancel. The search repeats whether or not an
		/// exception occurred.
		/// </summary>
		private void DoChangeType(bool sent)
		{
			if (!ClientContext.Current.UserInfo.IsAdmin)
				throw new ServerAccessDeniedException(null);

			var mails = listBox.SelectedItems;
			if (mails.Length == 0)
				return;

			try
			{
				Common.Progress.ProgressDialog.Show(this, ResourceStrings.ExpChangingType, ProgressFlags.Threadsafe, dialog =>
				{
					dialog.ShowCancelButton();

					for (var i = 0; i < mails.Length; ++i)
					{
						if (dialog.CancellationRequested)
							break;

						dialog.SetStatusText(ResourceStrings.ExpChangingTypeProgress(i + 1, mails.Length));

						var m = mails[i];
						ClientContext.Current.Intf.MessageSetSent(m.Gid, m.Mid, sent);
					}
				});

				MessageDisplay.Information(this, ResourceStrings.ExpChangingTypeFinished);
			}
			catch (Exception ex)
			{
				MessageDisplay.Exception(this, ex);
			}

			DoRepeatSearch();
		}

		/// <summary>
		/// Drag data carries the host's current selection identifier under 'RalviRioDataObject';
		/// nothing is set when there is no host.
		/// </summary>
		private void listBox_CreateDataObject(object sender, MessageExplorerListBox.CreateDataObjectEventArgs e)
		{
			if (_host != null)
			{
				e.DataObject = new DataObject("RalviRioDataObject", _host.CurrentSelectionIdentifier);
			}
		}

		/// <summary>
		/// Moves the selection to the named folder without a dialog; folder counts are not
		/// refreshed on this path.
		/// </summary>
		public void MoveCurrentSelectionTo(string folder)
		{
			this.DoMove(folder);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the menu, list box and localizer and wires the list box events. Both
		/// ListBoxKeyDown and KeyDown route to listBox_KeyDown, and resources use the
		/// 'MessageExplorer_' prefix.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageExplorer));
			this.messageContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miSaveMessage = new System.Windows.Forms.ToolStripMenuItem();
			this.miExport = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.miChangeType = new System.Windows.Forms.ToolStripMenuItem();
			this.miChangeTypeSent = new System.Windows.Forms.ToolStripMenuItem();
			this.miChangeTypeReceived = new System.Windows.Forms.ToolStripMenuItem();
			this.miMoveMessage = new System.Windows.Forms.ToolStripMenuItem();
			this.miDeleteMessage = new System.Windows.Forms.ToolStripMenuItem();
			this.localizer = new ResourceLocalizer(this.components);
			this.listBox = new MessageExplorerListBox();
			this.messageContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.localizer)).BeginInit();
			this.SuspendLayout();
			//
			// messageContextMenu
			//
			this.messageContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miSaveMessage,
            this.miExport,
            this.toolStripSeparator2,
            this.miChangeType,
            this.miMoveMessage,
            this.miDeleteMessage});
			this.messageContextMenu.Name = "mailAccountContextMenu";
			this.localizer.SetPropertyName(this.messageContextMenu, "");
			this.localizer.SetResourceName(this.messageContextMenu, "");
			this.messageContextMenu.Size = new System.Drawing.Size(216, 142);
			//
			// miSaveMessage
			//
			this.miSaveMessage.Image = global::RalviRio.Resources.Icons.Save16;
			this.miSaveMessage.ImageTransparentColor = System.Drawing.Color.Fuchsia;
			this.miSaveMessage.Name = "miSaveMessage";
			this.localizer.SetPropertyName(this.miSaveMessage, "");
			this.localizer.SetResourceName(this.miSaveMessage, "MailGridSaveMail");
			this.miSaveMessage.Size = new System.Drawing.Size(215, 22);
			this.miSaveMessage.Click += new System.EventHandler(this.miSaveMessage_Click);
			//
			// miExport
			//
			this.miExport.Name = "miExport";
			this.localizer.SetPropertyName(this.miExport, "");
			this.localizer.SetResourceName(this.miExport, "MailGridExport");
			this.miExport.Size = new System.Drawing.Size(215, 22);
			//
			// toolStripSeparator2
			//
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.localizer.SetPropertyName(this.toolStripSeparator2, "");
			this.localizer.SetResourceName(this.toolStripSeparator2, "");
			this.toolStripSeparator2.Size = new System.Drawing.Size(212, 6);
			//
			// miChangeType
			//
			this.miChangeType.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.miChangeTypeSent,
            this.miChangeTypeReceived});
			this.miChangeType.Name = "miChangeType";
			this.localizer.SetPropertyName(this.miChangeType, "");
			this.localizer.SetResourceName(this.miChangeType, "ChangeType");
			this.miChangeType.Size = new System.Drawing.Size(215, 22);
			//
			// miChangeTypeSent
			//
			this.miChangeTypeSent.Name = "miChangeTypeSent";
			this.localizer.SetPropertyName(this.miChangeTypeSent, "");
			this.localizer.SetResourceName(this.miChangeTypeSent, "ChangeTypeSent");
			this.miChangeTypeSent.Size = new System.Drawing.Size(203, 22);
			this.miChangeTypeSent.Click += new System.EventHandler(this.miChangeTypeSent_Click);
			//
			// miChangeTypeReceived
			//
			this.miChangeTypeReceived.Name = "miChangeTypeReceived";
			this.localizer.SetPropertyName(this.miChangeTypeReceived, "");
			this.localizer.SetResourceName(this.miChangeTypeReceived, "ChangeTypeReceived");
			this.miChangeTypeReceived.Size = new System.Drawing.Size(203, 22);
			this.miChangeTypeReceived.Click += new System.EventHandler(this.miChangeTypeReceived_Click);
			//
			// miMoveMessage
			//
			this.miMoveMessage.Name = "miMoveMessage";
			this.localizer.SetPropertyName(this.miMoveMessage, "");
			this.localizer.SetResourceName(this.miMoveMessage, "MailGridMoveMessage");
			this.miMoveMessage.Size = new System.Drawing.Size(215, 22);
			this.miMoveMessage.Click += new System.EventHandler(this.miMoveMessage_Click);
			//
			// miDeleteMessage
			//
			this.miDeleteMessage.Image = global::RalviRio.Resources.Icons.Delete16;
			this.miDeleteMessage.ImageTransparentColor = System.Drawing.Color.Fuchsia;
			this.miDeleteMessage.Name = "miDeleteMessage";
			this.localizer.SetPropertyName(this.miDeleteMessage, "");
			this.localizer.SetResourceName(this.miDeleteMessage, "MailGridDeleteMail");
			this.miDeleteMessage.ShortcutKeys = System.Windows.Forms.Keys.Delete;
			this.miDeleteMessage.Size = new System.Drawing.Size(215, 22);
			this.miDeleteMessage.Click += new System.EventHandler(this.miDeleteMessage_Click);
			//
			// localizer
			//
			this.localizer.ResourcePrefix = "MessageExplorer_";
			this.localizer.ResourceSource = "RalviRio.Common.Modules.UI";
			//
			// listBox
			//
			this.listBox.BackColor = System.Drawing.Color.White;
			this.listBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.listBox.Location = new System.Drawing.Point(0, 0);
			this.listBox.Name = "listBox";
			this.localizer.SetPropertyName(this.listBox, "");
			this.localizer.SetResourceName(this.listBox, "");
			this.listBox.Size = new System.Drawing.Size(260, 560);
			this.listBox.TabIndex = 3;
			this.listBox.FocusedIndexChanged += new System.EventHandler(this.listBox_FocusedIndexChanged);
			this.listBox.ShowItemContextMenu += new System.EventHandler(this.listBox_ShowItemContextMenu);
			this.listBox.CreateDataObject += new System.EventHandler<MessageExplorerListBox.CreateDataObjectEventArgs>(this.listBox_CreateDataObject);
			this.listBox.ListBoxKeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox_KeyDown);
			this.listBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBox_KeyDown);
			//
			// MessageExplorer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.listBox);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "MessageExplorer";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new System.Drawing.Size(260, 560);
			this.messageContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.localizer)).EndInit();
			this.ResumeLayout(false);
		}

		private IMainWindow _host;
		private MessageActions messageOperations;
		/// <summary>
		/// Last search criteria and highlight flag, replayed by DoRepeatSearch after move and
		/// change type.
		/// </summary>
		private MessageSearchCriteria _lastCriteria;
		private bool _lastHighlight;

		private System.ComponentModel.IContainer components;
		private ResourceLocalizer localizer;
		private System.Windows.Forms.ContextMenuStrip messageContextMenu;
		private System.Windows.Forms.ToolStripMenuItem miSaveMessage;
		private System.Windows.Forms.ToolStripMenuItem miDeleteMessage;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private MessageExplorerListBox listBox;
		private System.Windows.Forms.ToolStripMenuItem miExport;
		private System.Windows.Forms.ToolStripMenuItem miMoveMessage;
		private System.Windows.Forms.ToolStripMenuItem miChangeType;
		private System.Windows.Forms.ToolStripMenuItem miChangeTypeSent;
		private System.Windows.Forms.ToolStripMenuItem miChangeTypeReceived;
	}
}
