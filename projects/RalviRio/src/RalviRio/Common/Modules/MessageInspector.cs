/*
 * Shows one archived message as a header, an attachment list, optional warning banners and a body
 * view, with toolbars to save, print, find, show headers or source, delete, show retention
 * details, and pass the message to a chosen mail client. The host constructor sets toolbar
 * visibility from user rights, builds the mail client menu, hooks the header and attachment list
 * events, then calls Open with -1 ids to show the empty state. Open loads the message, fills the
 * header and attachment list, runs UpdateLayout, then opens the body view, whose callbacks set
 * banner flags and lay out again. Most handlers work on the loaded message in _msg and return
 * early when it is null.
 */
namespace RalviRio.Common.Modules {

	#region Using Directives
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using RalviRio.Common.Dialogs;
	using RalviRio.Common.Interfaces;
	using RalviRio.Common.Types;
	using RalviRio.Controls;
	using RalviRio.Core;
	using RalviRio.Resources;

	#endregion

	[HelpTopic("accs_preview")]
	sealed class MessageInspector : MSUserControl {

		#region Fields

		/// <summary>
		/// Owning list view: supplies the cache that opened attachments are written to, and is told
		/// about deletions and folder navigation.
		/// </summary>
		IMessageListView _host;
		MessageActions _messageOperations;
		/// <summary>
		/// This control's own cache, handed to the body view; emptied whenever Open loads a
		/// different message, on Uninitialize and on disposal.
		/// </summary>
		InternetCache2 _internetCache;
		MessageBodyView _body;
		/// <summary>
		/// Message currently displayed, or null; Open disposes it before loading the next one.
		/// </summary>
		ArchivedMessage _msg;
		/// <summary>
		/// Set by the body view callback when images were held back; shows the unblock banner until
		/// the next Open resets it.
		/// </summary>
		bool _msgAnyImagesBlocked;
		/// <summary>
		/// Unblock flag from the last Open; together with gid and mid it decides whether Open can
		/// skip reloading.
		/// </summary>
		bool _msgUnblockImages;
		bool _msgCssWarning;
		/// <summary>
		/// Attachment the attachment context menu was last shown for; read by that menu's click
		/// handlers.
		/// </summary>
		MessageAttachment _contextMenuAttachment;
		/// <summary>
		/// Selected mail client, or null until the user picks one or the last choice is restored
		/// from settings.
		/// </summary>
		MailUserAgentBase muaCurrent;

		IContainer components;
		Panel mailPanel;
		ResourceLocalizer localizer;
		SaveFileDialog attachmentSaveFileDialog;
		ContextMenuStrip cmsAttachments;
		ToolStripMenuItem cmsAttachmentOpen;
		ToolStripMenuItem cmsAttachmentSaveAs;
		ToolTip toolTip;
		ContextMenuStrip contextMenu;
		ToolStripMenuItem miOpenInOutlook;
		ToolStripMenuItem miOpenInThunderbird;
		RibbonBottomDropShadow ribbonBottomDropShadow;
		ContextMenuStrip cmsBody;
		ToolStripMenuItem cmsBodyViewSource;
		ToolStripMenuItem cmsBodyCopy;
		ToolStripSeparator toolStripSeparator3;
		ToolStripMenuItem cmsAttachmentOpenAs;
		ToolStrip toolbarDefault;
		ToolStripButton miPrint;
		ToolStripButton miSaveMail;
		ToolStripSeparator miSourceGroup;
		ToolStripButton miShowHeaders;
		ToolStripSeparator miDeleteGroup;
		ToolStripButton miDelete;
		ToolStripMenuItem miOpenInGenericEml;
		ToolStrip toolbarMua;
		ToolStripDropDownButton btnMuaCurrent;
		ToolStripSeparator btnMuaSeparator;
		ToolStripButton btnMuaOpen;
		ToolStripButton btnMuaRestore;
		ToolStripButton btnMuaConfigUI;
		ToolStripButton miFind;
		ToolStripButton miShowSource;
		MessageInspectorHeader messageInspectorHeader;
		MessageBoxControl lblUnblockImages;
		MessageBoxControl lblErrors;
		Panel bodyContainer;
		MessageInspectorAttachmentList messageInspectorAttachmentList;
		Line line1;
		Line line2;
		MessageBoxControl lblCSSWarning;
		ToolStripButton miRetentionDetails;
		ToolStripSeparator miRetentionGroup;

		#endregion

		#region Constructors

		public MessageInspector() {
			InitializeComponent();
		}

		/// <summary>
		/// Order matters: _internetCache must exist before the body view that receives it, and the
		/// client menu must be built before Open.
		/// </summary>
		public MessageInspector(IMessageListView host)
			: this() {
			this._host = host;
			this.Disposed += new EventHandler(MessageInspectorDisposed);

			localizer.Execute(this.GetType().Assembly);
			this._messageOperations = new MessageActions(this, this._host.InternetCache);
			this._internetCache = new InternetCache2();
			this._body = new MessageBodyView(this.bodyContainer, this._internetCache, this.cmsBody, InspectorUnblockImagesShow, InspectorCssWarningShow);
			UserRights rights = ClientContext.Current.UserEffectiveRights;
			// Both rights bits must be set: with only Export, the masked value is Export alone,
			// which is not equal to both, so the separator is hidden.
			this.miSourceGroup.Visible = ((rights & (UserRights.Export | UserRights.ModifyExportProfiles)) == (UserRights.Export | UserRights.ModifyExportProfiles));
			this.miDeleteGroup.Visible = ((rights & UserRights.Delete) == UserRights.Delete);
			this.miDelete.Visible = ((rights & UserRights.Delete) == UserRights.Delete);

			MuaInitialize();

			this.messageInspectorAttachmentList.AttachmentActivate
				+= this.HeaderAttachmentActivate;
			this.messageInspectorAttachmentList.AttachmentContextMenu
				+= this.HeaderAttachmentContextMenu;
			this.messageInspectorAttachmentList.AttachmentDragDrop
				+= this.HeaderAttachmentDragDrop;
			this.messageInspectorHeader.LinkFolderPathClicked += LinkFolderPathEvent;
			// With no message loaded yet, Open does not return early; it clears the header and
			// attachment list and opens the body with null.
			this.Open(-1, -1, false);
		}

		/// <summary>
		/// When the server folder information for the message changed, the header is rebuilt before
		/// the host opens that folder and selects the message.
		/// </summary>
		void LinkFolderPathEvent(object sender, EventArgs e) {
			if (MessageLoader.RefreshFolderInformation(ClientContext.Current.Intf, _msg)) {
				//re-set the Mail Header control (for the same message) to the information from the server
				this.messageInspectorHeader.Initialize(this._msg);
			}
			this._host.OpenFolderAndSelectMail(this._msg);
		}

		/// <summary>
		/// Nulling the field after deleting the cached files makes a second call do nothing.
		/// </summary>
		void MessageInspectorDisposed(object sender, EventArgs e) {
			if (_internetCache != null) {
				_internetCache.DeleteAll();
				_internetCache = null;
			}
		}

		/// <summary>
		/// Shown only for admins who are not cloud-archive admins, outside the Home product, and
		/// only when the server reports at least one enabled retention policy; queried on each
		/// successful load.
		/// </summary>
		private void SetRetentionDetailsVisibility() {
			bool isVisible = false;
			if (ProductInfo.ProductType != ProductType.Home && ClientContext.Current.UserInfo.IsAdmin && !ClientContext.Current.UserInfo.IsCloudArchiveAdmin) {
				isVisible = ClientContext.Current.Intf.RetentionPoliciesGet().Any(r => r.Enabled);
			}
			this.miRetentionGroup.Visible = isVisible;
			this.miRetentionDetails.Visible = isVisible;
		}

		#endregion

		#region Events

		/// <summary>
		/// Returns early only when gid, mid and the unblock flag all match the open message;
		/// clicking the unblock banner passes the same ids with true, so the message reloads.
		/// </summary>
		public void Open(int gid, long mid, bool unblockImages) {
			if (_msg != null
				&& _msg.ArchiveInfo.Gid == gid
				&& _msg.ArchiveInfo.Mid == mid
				&& _msgUnblockImages == unblockImages
				) {
				return; //if already open, don't re-open
			}

			// Old state is cleared first so banners and cached files from the previous message
			// never carry over.
			DisposeHelper.DisposeAndNull(ref this._msg);
			this._internetCache.DeleteAll();
			this._msgUnblockImages = unblockImages;
			this._msgAnyImagesBlocked = false;
			this._msgCssWarning = false;
			// A -1 in either id means show no message.
			if (gid != -1 && mid != -1) {
				try {
					LicenseInfo license = ClientContext.Current.ValidLicense;
					// License exceptions are rethrown below and leave the rest of Open undone; any
					// other failure disposes the message, is shown to the user and falls through
					// to the empty display.
					if (license == null) {
						throw new ServerLicenseException(ResourceStrings.InspectorLicenseExpired);
					}

					this._msg = MessageLoader.OpenMessageForDisplay(ClientContext.Current.Intf, gid, mid);

					// Limited trials reject messages archived before midnight UTC thirty days ago;
					// one archived thirty-one days ago is before that cutoff and throws.
					if (license.EffectiveIsLimitedTrial) {
						DateTime arcDateUtc = _msg.ArchiveInfo.ArcDateUtc;
						DateTime utcNow = DateTime.UtcNow;
						// Truncating to the date puts the cutoff at midnight, so the result does
						// not change during the day.
						utcNow = utcNow.Date;
						if (arcDateUtc < utcNow.AddDays(-30)) {
							throw new ServerLicenseException(ResourceStrings.InspectorMessageArchivedOutsideTrial);
						}
					}
					SetRetentionDetailsVisibility();
				} catch (ServerLicenseException) {
					throw;
				} catch (Exception ex) {
					DisposeHelper.DisposeAndNull(ref this._msg);
					MessageDisplay.Exception(this, ex);
				}
			}

			// Header and attachment list are filled before UpdateLayout, which reads the header
			// height and HasAttachments.
			if (this._msg != null) {
				messageInspectorHeader.Initialize(this._msg);
			} else {
				messageInspectorHeader.Uninitialize();
			}
			if (this._msg != null) {
				messageInspectorAttachmentList.Initialize(this._msg);
			} else {
				messageInspectorAttachmentList.Uninitialize();
			}

			UpdateLayout();

			// Body opens after layout so its container already has its final bounds.
			if (this._msg != null) {
				try {
					this._body.Open(this._msg, _msgUnblockImages);
				} catch (Exception) {
					DisposeHelper.DisposeAndNull(ref this._msg);
					throw;
				}
			} else {
				this._body.Open(null, false);
			}
		}

		/// <summary>
		/// Callback handed to MessageBodyView; sets the flag and lays out again so the banner takes
		/// space above the body.
		/// </summary>
		void InspectorUnblockImagesShow() {
			_msgAnyImagesBlocked = true;
			UpdateLayout();
		}

		void InspectorCssWarningShow() {
			_msgCssWarning = true;
			UpdateLayout();
		}

		/// <summary>
		/// Remembers which attachment the menu is for, then shows the menu at the given point.
		/// </summary>
		void HeaderAttachmentContextMenu(object sender, EventPayload<Tuple<MessageAttachment, Point>> e) {
			this._contextMenuAttachment = e.Value.Item1;
			this.cmsAttachments.Show(e.Value.Item2);
		}

		void HeaderAttachmentActivate(object sender, EventPayload<MessageAttachment> e) {
			DoAttachmentOpen(e.Value, false);
		}

		/// <summary>
		/// Only the cached files are removed; the displayed message stays.
		/// </summary>
		public void Uninitialize() {
			this._internetCache.DeleteAll();
		}

		#endregion

		#region EventsCMS

		void cmsAttachmentOpen_Click(object sender, EventArgs e) {
			if (this._contextMenuAttachment != null) {
				DoAttachmentOpen(this._contextMenuAttachment, false);
			}
		}

		void cmsAttachmentOpenAs_Click(object sender, EventArgs e) {
			if (this._contextMenuAttachment != null) {
				DoAttachmentOpen(this._contextMenuAttachment, true);
			}
		}

		/// <summary>
		/// Unsafe file names throw before anything is written; otherwise the file goes into the
		/// host cache under a safe name and is made read-only before it is launched.
		/// </summary>
		void DoAttachmentOpen(MessageAttachment attachment, bool alwaysShowOpenAsDialog) {
			string fileName = attachment.FileName;
			if (BrowserLauncher.IsUnsafeFile(fileName)) {
				throw new UserErrorException(ResourceStrings.InspectorUnsafeFileType(fileName));
			}
			string filePath = this._host.InternetCache.CreateFile(PathHelper.CreateSafeFileName(fileName));
			this.InternalSaveAttachment(attachment, filePath);
			File.SetAttributes(filePath, FileAttributes.ReadOnly);
			// A nested message file is opened in the selected client when it can open, with the
			// date read from its parsed header; every other attachment goes to BrowserLauncher,
			// and Open As passes true to force its dialog.
			if (attachment.ContentType == "message/rfc822" && muaCurrent != null && muaCurrent.CanOpen) {
				// Open nested message/rfc822 in MUA if possible
				MessageHeader temporaryMessage = MessageHeader.ParseFromFile(filePath);
				EmailValidator header = new EmailValidator();
				header.HeaderString = temporaryMessage.ToString();
				muaCurrent.Open(this, filePath, header.SupposedDate);
			} else {
				BrowserLauncher.OpenFile(filePath, alwaysShowOpenAsDialog);
			}
		}

		void cmsAttachmentSaveAs_Click(object sender, EventArgs e) {
			if (this._contextMenuAttachment != null) {
				DoAttachmentSaveAs(_contextMenuAttachment);
			}
		}

		/// <summary>
		/// The dialog starts with the safe form of the name; cancelling writes nothing.
		/// </summary>
		void DoAttachmentSaveAs(MessageAttachment attachment) {
			string fileName = attachment.FileName;
			this.attachmentSaveFileDialog.FileName = PathHelper.CreateSafeFileName(fileName);
			if (attachmentSaveFileDialog.ShowDialog(this) == DialogResult.OK) {
				InternalSaveAttachment(attachment, attachmentSaveFileDialog.FileName);
			}
		}

		/// <summary>
		/// The using block closes the stream even when reading the attachment from the server
		/// fails.
		/// </summary>
		void InternalSaveAttachment(MessageAttachment attachment, string path) {
			using (Stream fs = FileOpener.OpenCreate(path)) {
				AttachmentReader.GetAttachmentContents(ClientContext.Current.Intf, attachment, fs);
			}
		}

		#endregion

		#region EventsToolbar

		void miSaveMail_Click(object sender, EventArgs e) {
			DoSaveAs();
		}

		void miDeleteMail_Click(object sender, EventArgs e) {
			DoDelete();
		}

		void miShowHeaders_Click(object sender, EventArgs e) {
			if (this._msg != null) {
				// Header dump in the local time zone.
				TextViewerDialog.ShowDialog(this, this._msg.Dump(TimeZoneInfo.Local), 2.5f);
			}
		}

		void miShowSource_Click(object sender, EventArgs e) {
			if (this._msg != null) {
				string mimeSource;
				using (MSMemoryStream msMemoryStream = ClientContext.Current.Intf.MessageRetrieveMimeStream(this._msg.ArchiveInfo.Gid,	this._msg.ArchiveInfo.Mid, false)) {
					// Zero bytes are dropped before decoding with Encoding.Default so the viewer
					// gets text without embedded nulls.
					mimeSource = Encoding.Default.GetString(msMemoryStream.ToArray().Where(x => x != '\0').ToArray());
				}
				TextViewerDialog.ShowDialog(this, mimeSource, 2.5f);
			}
		}

		#endregion

		#region EventsLbl

		/// <summary>
		/// Same ids with unblock set to true, which differs from the stored flag and forces Open to
		/// reload.
		/// </summary>
		void lblUnblockImages_Click(object sender, EventArgs e) {
			if (this._msg != null) {
				this.Open(this._msg.ArchiveInfo.Gid, this._msg.ArchiveInfo.Mid, true);
			}
		}

		#endregion

		#region Actions

		void DoSaveAs() {
			if (this._msg == null) {
				return;
			}
			this._messageOperations.SaveAs(this._msg.ArchiveInfo.Gid, this._msg.ArchiveInfo.Mid);
		}

		/// <summary>
		/// Needs delete rights and a reason from the dialog; cancelling aborts. Server errors are
		/// shown rather than thrown, and the host is notified only after a successful delete.
		/// </summary>
		void DoDelete() {
			if (this._msg == null) {
				return;
			}
			if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Delete)) {
				throw new ServerAccessDeniedException(null);
			}
			string reason;
			if (!EnterReasonDialog.ShowDialog(this, ResourceStrings.ExpConfirmDelete1, Icons.MailDelete48,
					AuditEventType.MessageDelete, out reason)) {
				return;
			}
			try {
				ClientContext.Current.Intf.MessageDelete(this._msg.ArchiveInfo.Gid,
					this._msg.ArchiveInfo.Mid, reason);
				this._host.NotifyMessageDeleted(this._msg.ArchiveInfo.Gid, this._msg.ArchiveInfo.Mid);
			} catch (Exception ex) {
				MessageDisplay.Exception(this, ex);
			}
		}

		#endregion

		#region CmsBodyEvents

		/// <summary>
		/// Content is streamed from the server only when the drop target asks for it; errors then
		/// go to a message box.
		/// </summary>
		void HeaderAttachmentDragDrop(object sender, EventPayload<MessageAttachment> e) {
			FileDragData dataObject = new FileDragData(
				e.Value.FileName,
				toStream => {
					try {
						AttachmentReader.GetAttachmentContents(ClientContext.Current.Intf, e.Value, toStream);
					} catch (Exception ex) {
						MessageDisplay.Exception(this, ex);
					}
				}
			);
			this.DoDragDrop(dataObject, DragDropEffects.Copy);
		}

		#endregion

		#region CmsBodyEvents

		/// <summary>
		/// No menu without a message; Copy is enabled according to the body view.
		/// </summary>
		void cmsBody_Opening(object sender, CancelEventArgs e) {
			if (this._msg == null) {
				e.Cancel = true;
				return;
			}
			this.cmsBodyCopy.Enabled = this._body.IsCopyToClipboardEnabled();
		}

		void cmsBodyCopy_Click(object sender, EventArgs e) {
			if (this._msg == null) {
				return;
			}
			this._body.DoCopyToClipboard();
		}

		/// <summary>
		/// Takes the HTML or plain text body according to BodyFormat; if that body is missing, s
		/// stays null and is passed to the viewer as is.
		/// </summary>
		void cmsBodyViewSource_Click(object sender, EventArgs e) {
			if (this._msg == null) {
				return;
			}
			string s = null;
			if (_msg.Mail.BodyFormat == BodyFormat.Html) {
				using (BinaryContent eol = _msg.Mail.GetHtmlBody()) {
					if (eol != null) {
						s = eol.ToString();
					}
				}
			} else {
				using (BinaryContent eol = _msg.Mail.GetPlainTextBody()) {
					if (eol != null) {
						s = eol.ToString();
					}
				}
			}
			TextViewerDialog.ShowDialog(this, s, 2.5f);
		}

		#endregion

		#region MessageBox-like Label clicks

		/// <summary>
		/// Clicking the error banner shows the same header dump as the toolbar button.
		/// </summary>
		void lblErrors_Click(object sender, EventArgs e) {
			miShowHeaders_Click(null, EventArgs.Empty);
		}

		#endregion

		#region Print / Print Preview

		void miPrint_Click(object sender, EventArgs e) {
			DoPrintPreview();
		}

		void DoPrintPreview() {
			if (this._msg == null) {
				return;
			}
			this._body.DoPrintPreview();
		}

		void miFind_Click(object sender, EventArgs e) {
			this._body.DoFind();
		}

		#endregion

		#region MUA Actions

		/// <summary>
		/// Rebuilds the drop-down from the registry, tagging each item with its client, then
		/// restores the last choice by internal name; an unknown or missing name leaves no client
		/// selected.
		/// </summary>
		void MuaInitialize() {
			List<MailUserAgentBase> userAgents = MailUserAgentRegistry.GetUserAgents();
			muaCurrent = null;
			ToolStripItemCollection items = this.btnMuaCurrent.DropDownItems;
			items.Clear();
			foreach (MailUserAgentBase mua in userAgents) {
				ToolStripMenuItem menuItem = new ToolStripMenuItem(mua.GetDisplayName(), mua.GetSmallBitmap(), new EventHandler(btnMuaCurrent_DropDownItem_Click));
				menuItem.Tag = mua;
				items.Add(menuItem);
			}
			string lastMUA = SettingsStore.Instance.Get(SettingsStore.LastMUAName);
			if (lastMUA != null) {
				MailUserAgentBase muaRecentlyUsed = userAgents.Find(m => m.GetInternalName() == lastMUA);
				if (muaRecentlyUsed != null) {
					this.muaCurrent = muaRecentlyUsed;
				}
			}
			MuaUpdateUI();
		}

		/// <summary>
		/// With no client selected, only the drop-down remains, asking the user to choose; the
		/// action buttons each follow the client's CanOpen, CanRestore and CanConfigUI.
		/// </summary>
		void MuaUpdateUI() {
			if (this.muaCurrent != null) {
				this.btnMuaCurrent.Image = this.muaCurrent.GetSmallBitmap();
				this.btnMuaCurrent.Text = ResourceStrings.InspectorMuaCurrent(this.muaCurrent.GetDisplayName());
				this.btnMuaCurrent.Visible = true;
				this.btnMuaSeparator.Visible = true;

				this.btnMuaOpen.Image = this.muaCurrent.GetSmallBitmap();
				this.btnMuaOpen.Text = ResourceStrings.InspectorMuaOpen(this.muaCurrent.GetShortDisplayName());
				this.btnMuaOpen.Visible = (this.muaCurrent.CanOpen);

				this.btnMuaRestore.Image = this.muaCurrent.GetSmallBitmap();
				this.btnMuaRestore.Text = ResourceStrings.InspectorMuaRestore(this.muaCurrent.GetShortDisplayName());
				this.btnMuaRestore.Visible = (this.muaCurrent.CanRestore);

				this.btnMuaConfigUI.Image = this.muaCurrent.GetSmallBitmap();
				this.btnMuaConfigUI.Text = ResourceStrings.InspectorMuaConfigUI;
				this.btnMuaConfigUI.Visible = (this.muaCurrent.CanConfigUI);
			} else {
				this.btnMuaCurrent.Text = ResourceStrings.InspectorMuaCurrentSelect;

				this.btnMuaSeparator.Visible = false;
				this.btnMuaOpen.Visible = false;
				this.btnMuaRestore.Visible = false;
				this.btnMuaConfigUI.Visible = false;
			}
			// The checked item has its icon cleared; items that lose the check get their icon back
			// if it had been cleared.
			foreach (ToolStripMenuItem menuItem in this.btnMuaCurrent.DropDownItems) {
				MailUserAgentBase mua = menuItem.Tag as MailUserAgentBase;
				if (mua != null) {
					if (mua == this.muaCurrent) {
						menuItem.Checked = true;
						menuItem.Image = null;
					} else {
						menuItem.Checked = false;
						if (menuItem.Image == null) {
							menuItem.Image = mua.GetSmallBitmap();
						}
					}
				}
			}
		}

		#endregion

		#region MUA Events

		void btnMuaCurrent_DropDownOpening(object sender, EventArgs e) {
		}

		/// <summary>
		/// The choice is saved under LastMUAName, which MuaInitialize reads to restore it.
		/// </summary>
		void btnMuaCurrent_DropDownItem_Click(object sender, EventArgs e) {
			ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
			if (menuItem != null) {
				MailUserAgentBase mua = menuItem.Tag as MailUserAgentBase;
				if (mua != null) {
					this.muaCurrent = mua;
					SettingsStore.Instance.Set(SettingsStore.LastMUAName, this.muaCurrent.GetInternalName());
					MuaUpdateUI();
				}
			}
		}

		void btnMuaOpen_Click(object sender, EventArgs e) {
			if (this._msg == null || this.muaCurrent == null || !this.muaCurrent.CanOpen) {
				return;
			}
			// A null action opens the message; the restore button passes "restore" instead.
			this._messageOperations.OpenInClient(this._msg.ArchiveInfo.Gid,
				this._msg.ArchiveInfo.Mid, this._msg.ArchiveInfo.DateUtc, this.muaCurrent, null);
		}

		void btnMuaRestore_Click(object sender, EventArgs e) {
			if (this._msg == null || this.muaCurrent == null || !this.muaCurrent.CanRestore) {
				return;
			}
			this._messageOperations.OpenInClient(this._msg.ArchiveInfo.Gid,
				this._msg.ArchiveInfo.Mid, this._msg.ArchiveInfo.DateUtc, this.muaCurrent, "restore");
		}

		void btnMuaConfigUI_Click(object sender, EventArgs e) {
			if (this.muaCurrent == null || !this.muaCurrent.CanConfigUI) {
				return;
			}
			this.muaCurrent.ConfigUI(this);
		}

		/// <summary>
		/// Any resize reruns the manual layout, since the header, banners and body are placed in
		/// code.
		/// </summary>
		void MessageInspector_Resize(object sender, EventArgs e) {
			UpdateLayout();
		}

		#endregion

		#region Layout

		/// <summary>
		/// Stacks the visible parts top-down inside mailPanel, inset by sm on every side with hsm
		/// gaps, and gives the body what remains. If sm is 12 and hsm is 4 on a 650x480 panel: rect
		/// is 12,12,626x456; a 23 px header moves offset to 39; with no attachments or banners
		/// line2 sits at 39 and offset becomes 44; the body height is 468 - 44 = 424.
		/// </summary>
		void UpdateLayout() {
			int sm = DpiScaler.Apply(12);

			int hsm = DpiScaler.Apply(4);

			Rectangle mailPanelRect = this.mailPanel.ClientRectangle;
			mailPanelRect.Inflate(-sm, -sm);
			int offset = mailPanelRect.Y;

			this.messageInspectorHeader.Left = mailPanelRect.Left;
			this.messageInspectorHeader.Top = offset;
			this.messageInspectorHeader.Width = mailPanelRect.Width;
			offset += this.messageInspectorHeader.Height + hsm;
			this.messageInspectorHeader.Visible = true;

			if (messageInspectorAttachmentList.HasAttachments) {
				this.line1.Left = mailPanelRect.Left;
				this.line1.Top = offset;
				this.line1.Width = mailPanelRect.Width;
				this.line1.Height = 1;
				offset += this.line1.Height + hsm;
				this.line1.Visible = true;

				this.messageInspectorAttachmentList.Left = mailPanelRect.Left;
				this.messageInspectorAttachmentList.Top = offset;
				this.messageInspectorAttachmentList.Width = mailPanelRect.Width;
				offset += this.messageInspectorAttachmentList.Height + hsm;
				this.messageInspectorAttachmentList.Visible = true;
			} else {
				// Hidden parts get an empty size as well as Visible false.
				this.line1.Size = Size.Empty;
				this.line1.Visible = false;
				this.messageInspectorAttachmentList.Size = Size.Empty;
				this.messageInspectorAttachmentList.Visible = false;
			}

			// line2 is drawn only when no banner is shown; any banner clears this flag.
			bool firstFlag = true;
			if (_msg != null && _msg.HasErrors) {
				this.lblErrors.Left = mailPanelRect.Left;
				this.lblErrors.Top = offset;
				this.lblErrors.Width = mailPanelRect.Width;
				// Height is fitted to the text before being added to offset.
				this.lblErrors.ApplyBestHeight();
				offset += this.lblErrors.Height + hsm;
				this.lblErrors.Visible = true;
				firstFlag = false;
			} else {
				this.lblErrors.Size = Size.Empty;
				this.lblErrors.Visible = false;
			}

			if (this._msgAnyImagesBlocked) {
				this.lblUnblockImages.Left = mailPanelRect.Left;
				this.lblUnblockImages.Top = offset;
				this.lblUnblockImages.Width = mailPanelRect.Width;
				this.lblUnblockImages.ApplyBestHeight();
				offset += this.lblUnblockImages.Height + hsm;
				this.lblUnblockImages.Visible = true;
				firstFlag = false;
			} else {
				this.lblUnblockImages.Size = Size.Empty;
				this.lblUnblockImages.Visible = false;
			}

			if (this._msgCssWarning) {
				this.lblCSSWarning.Left = mailPanelRect.Left;
				this.lblCSSWarning.Top = offset;
				this.lblCSSWarning.Width = mailPanelRect.Width;
				this.lblCSSWarning.ApplyBestHeight();
				offset += this.lblCSSWarning.Height + hsm;
				this.lblCSSWarning.Visible = true;
				firstFlag = false;
			} else {
				this.lblCSSWarning.Size = Size.Empty;
				this.lblCSSWarning.Visible = false;
			}

			if (firstFlag) {
				this.line2.Left = mailPanelRect.Left;
				this.line2.Top = offset;
				this.line2.Width = mailPanelRect.Width;
				this.line2.Height = 1;
				offset += this.line2.Height + hsm;
				this.line2.Visible = true;
			} else {
				this.line2.Size = Size.Empty;
				this.line2.Visible = false;
			}

			this.bodyContainer.Left = mailPanelRect.Left;
			this.bodyContainer.Top = offset;
			this.bodyContainer.Width = mailPanelRect.Width;
			this.bodyContainer.Height = mailPanelRect.Bottom - offset;
			this.bodyContainer.Visible = true;
		}

		#endregion Layout

		/// <summary>
		/// Hands the message's archive info to the host to show retention details.
		/// </summary>
		void miRetentionDetails_Click(object sender, EventArgs e) {
			if (this._msg == null) {
				return;
			}
			this._host.ShowRetentionDetails(this._msg.ArchiveInfo);
		}

		#region Component Designer generated code

		/// <summary>
		/// components holds the context menus, localizer and tooltip created with it.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer setup: most panel children start hidden, and UpdateLayout places and shows
		/// them; Resize is hooked here.
		/// </summary>
		void InitializeComponent() {
			this.components = new Container();
			this.ribbonBottomDropShadow = new RibbonBottomDropShadow();
			this.mailPanel = new Panel();
			this.lblCSSWarning = new MessageBoxControl();
			this.line2 = new Line();
			this.line1 = new Line();
			this.messageInspectorAttachmentList = new MessageInspectorAttachmentList();
			this.bodyContainer = new Panel();
			this.lblUnblockImages = new MessageBoxControl();
			this.lblErrors = new MessageBoxControl();
			this.messageInspectorHeader = new MessageInspectorHeader();
			this.contextMenu = new ContextMenuStrip(this.components);
			this.miOpenInOutlook = new ToolStripMenuItem();
			this.miOpenInThunderbird = new ToolStripMenuItem();
			this.miOpenInGenericEml = new ToolStripMenuItem();
			this.cmsBody = new ContextMenuStrip(this.components);
			this.cmsBodyCopy = new ToolStripMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.cmsBodyViewSource = new ToolStripMenuItem();
			this.cmsAttachments = new ContextMenuStrip(this.components);
			this.cmsAttachmentOpen = new ToolStripMenuItem();
			this.cmsAttachmentOpenAs = new ToolStripMenuItem();
			this.cmsAttachmentSaveAs = new ToolStripMenuItem();
			this.localizer = new ResourceLocalizer(this.components);
			this.attachmentSaveFileDialog = new SaveFileDialog();
			this.toolTip = new ToolTip(this.components);
			this.toolbarDefault = new ToolStrip();
			this.miSaveMail = new ToolStripButton();
			this.miPrint = new ToolStripButton();
			this.miFind = new ToolStripButton();
			this.miSourceGroup = new ToolStripSeparator();
			this.miShowHeaders = new ToolStripButton();
			this.miShowSource = new ToolStripButton();
			this.miDeleteGroup = new ToolStripSeparator();
			this.miDelete = new ToolStripButton();
			this.miRetentionDetails = new ToolStripButton();
			this.toolbarMua = new ToolStrip();
			this.btnMuaCurrent = new ToolStripDropDownButton();
			this.btnMuaSeparator = new ToolStripSeparator();
			this.btnMuaOpen = new ToolStripButton();
			this.btnMuaRestore = new ToolStripButton();
			this.btnMuaConfigUI = new ToolStripButton();
			this.miRetentionGroup = new ToolStripSeparator();
			this.mailPanel.SuspendLayout();
			this.contextMenu.SuspendLayout();
			this.cmsBody.SuspendLayout();
			this.cmsAttachments.SuspendLayout();
			((ISupportInitialize)(this.localizer)).BeginInit();
			this.toolbarDefault.SuspendLayout();
			this.toolbarMua.SuspendLayout();
			this.SuspendLayout();
			// 
			// ribbonBottomDropShadow
			// 
			this.ribbonBottomDropShadow.AccessibleRole = AccessibleRole.None;
			this.ribbonBottomDropShadow.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.ribbonBottomDropShadow.Location = new Point(-12, -12);
			this.ribbonBottomDropShadow.Name = "ribbonBottomDropShadow";
			this.localizer.SetPropertyName(this.ribbonBottomDropShadow, "");
			this.localizer.SetResourceName(this.ribbonBottomDropShadow, "");
			this.ribbonBottomDropShadow.Size = new Size(674, 5);
			this.ribbonBottomDropShadow.TabIndex = 20;
			this.ribbonBottomDropShadow.Text = "ribbonBottomDropShadow1";
			// 
			// mailPanel
			// 
			this.mailPanel.Controls.Add(this.lblCSSWarning);
			this.mailPanel.Controls.Add(this.line2);
			this.mailPanel.Controls.Add(this.line1);
			this.mailPanel.Controls.Add(this.messageInspectorAttachmentList);
			this.mailPanel.Controls.Add(this.bodyContainer);
			this.mailPanel.Controls.Add(this.lblUnblockImages);
			this.mailPanel.Controls.Add(this.lblErrors);
			this.mailPanel.Controls.Add(this.messageInspectorHeader);
			this.mailPanel.Dock = DockStyle.Fill;
			this.mailPanel.Location = new Point(0, 50);
			this.mailPanel.Name = "mailPanel";
			this.localizer.SetPropertyName(this.mailPanel, "");
			this.localizer.SetResourceName(this.mailPanel, "");
			this.mailPanel.Size = new Size(650, 480);
			this.mailPanel.TabIndex = 2;
			// 
			// lblCSSWarning
			// 
			this.lblCSSWarning.Location = new Point(75, 90);
			this.lblCSSWarning.Name = "lblCSSWarning";
			this.localizer.SetPropertyName(this.lblCSSWarning, "");
			this.localizer.SetResourceName(this.lblCSSWarning, "CssWarning");
			this.lblCSSWarning.Size = new Size(492, 43);
			this.lblCSSWarning.TabIndex = 17;
			this.lblCSSWarning.Visible = false;
			// 
			// line2
			// 
			this.line2.Location = new Point(75, 228);
			this.line2.Name = "line2";
			this.line2.PenColor = Color.FromArgb(208, 208, 208);
			this.line2.PenTexture = null;
			this.localizer.SetPropertyName(this.line2, "");
			this.localizer.SetResourceName(this.line2, "");
			this.line2.Size = new Size(492, 4);
			this.line2.TabIndex = 16;
			this.line2.TabStop = false;
			this.line2.Text = "line2";
			this.line2.Visible = false;
			// 
			// line1
			// 
			this.line1.Location = new Point(75, 218);
			this.line1.Name = "line1";
			this.line1.PenColor = Color.FromArgb(208, 208, 208);
			this.line1.PenTexture = null;
			this.localizer.SetPropertyName(this.line1, "");
			this.localizer.SetResourceName(this.line1, "");
			this.line1.Size = new Size(492, 4);
			this.line1.TabIndex = 15;
			this.line1.TabStop = false;
			this.line1.Text = "line1";
			this.line1.Visible = false;
			// 
			// messageInspectorAttachmentList
			// 
			this.messageInspectorAttachmentList.Location = new Point(75, 188);
			this.messageInspectorAttachmentList.Name = "messageInspectorAttachmentList";
			this.localizer.SetPropertyName(this.messageInspectorAttachmentList, "");
			this.localizer.SetResourceName(this.messageInspectorAttachmentList, "");
			this.messageInspectorAttachmentList.Size = new Size(492, 23);
			this.messageInspectorAttachmentList.TabIndex = 14;
			this.messageInspectorAttachmentList.Text = "messageInspectorAttachmentList1";
			this.messageInspectorAttachmentList.Visible = false;
			// 
			// bodyContainer
			// 
			this.bodyContainer.Location = new Point(75, 262);
			this.bodyContainer.Name = "bodyContainer";
			this.localizer.SetPropertyName(this.bodyContainer, "");
			this.localizer.SetResourceName(this.bodyContainer, "");
			this.bodyContainer.Size = new Size(492, 201);
			this.bodyContainer.TabIndex = 13;
			// 
			// lblUnblockImages
			// 
			this.lblUnblockImages.Cursor = Cursors.Hand;
			this.lblUnblockImages.Location = new Point(75, 41);
			this.lblUnblockImages.Name = "lblUnblockImages";
			this.localizer.SetPropertyName(this.lblUnblockImages, "");
			this.localizer.SetResourceName(this.lblUnblockImages, "UnblockImages");
			this.lblUnblockImages.Size = new Size(492, 43);
			this.lblUnblockImages.TabIndex = 12;
			this.lblUnblockImages.Visible = false;
			this.lblUnblockImages.Click += new EventHandler(this.lblUnblockImages_Click);
			// 
			// lblErrors
			// 
			this.lblErrors.BackColor = Color.FromArgb(255, 224, 224);
			this.lblErrors.Cursor = Cursors.Hand;
			this.lblErrors.Icon = MessageBoxIcon.Hand;
			this.lblErrors.Location = new Point(75, 139);
			this.lblErrors.Name = "lblErrors";
			this.localizer.SetPropertyName(this.lblErrors, "");
			this.localizer.SetResourceName(this.lblErrors, "Errors");
			this.lblErrors.Size = new Size(492, 43);
			this.lblErrors.TabIndex = 11;
			this.lblErrors.UseCustomBackColor = true;
			this.lblErrors.Visible = false;
			this.lblErrors.Click += new EventHandler(this.lblErrors_Click);
			// 
			// messageInspectorHeader
			// 
			this.messageInspectorHeader.Location = new Point(75, 12);
			this.messageInspectorHeader.Name = "messageInspectorHeader";
			this.localizer.SetPropertyName(this.messageInspectorHeader, "");
			this.localizer.SetResourceName(this.messageInspectorHeader, "");
			this.messageInspectorHeader.Size = new Size(492, 23);
			this.messageInspectorHeader.TabIndex = 6;
			this.messageInspectorHeader.Visible = false;
			// 
			// contextMenu
			// 
			this.contextMenu.Font = new Font("Tahoma", 8.25f);
			this.contextMenu.Items.AddRange(new ToolStripItem[] {
				this.miOpenInOutlook,
				this.miOpenInThunderbird,
				this.miOpenInGenericEml});
			this.contextMenu.Name = "mailAccountContextMenu";
			this.localizer.SetPropertyName(this.contextMenu, "");
			this.localizer.SetResourceName(this.contextMenu, "");
			this.contextMenu.Size = new Size(199, 114);
			// 
			// miOpenInOutlook
			// 
			this.miOpenInOutlook.Image = Icons.Outlook16;
			this.miOpenInOutlook.Name = "miOpenInOutlook";
			this.localizer.SetPropertyName(this.miOpenInOutlook, "");
			this.localizer.SetResourceName(this.miOpenInOutlook, "");
			this.miOpenInOutlook.Size = new Size(198, 22);
			this.miOpenInOutlook.Text = "[OpenInOutlook]";
			// 
			// miOpenInThunderbird
			// 
			this.miOpenInThunderbird.Image = Icons.Thunderbird16;
			this.miOpenInThunderbird.Name = "miOpenInThunderbird";
			this.localizer.SetPropertyName(this.miOpenInThunderbird, "");
			this.localizer.SetResourceName(this.miOpenInThunderbird, "");
			this.miOpenInThunderbird.Size = new Size(198, 22);
			this.miOpenInThunderbird.Text = "[OpenInThunderbird]";
			// 
			// miOpenInGenericEml
			// 
			this.miOpenInGenericEml.Image = Icons.Globe16;
			this.miOpenInGenericEml.Name = "miOpenInGenericEml";
			this.localizer.SetPropertyName(this.miOpenInGenericEml, "");
			this.localizer.SetResourceName(this.miOpenInGenericEml, "");
			this.miOpenInGenericEml.Size = new Size(198, 22);
			this.miOpenInGenericEml.Text = "[OpenInGenericEml]";
			// 
			// cmsBody
			// 
			this.cmsBody.Font = new Font("Tahoma", 8.25f);
			this.cmsBody.Items.AddRange(new ToolStripItem[] {
				this.cmsBodyCopy,
				this.toolStripSeparator3,
				this.cmsBodyViewSource});
			this.cmsBody.Name = "cmsBody";
			this.localizer.SetPropertyName(this.cmsBody, "");
			this.localizer.SetResourceName(this.cmsBody, "");
			this.cmsBody.Size = new Size(170, 54);
			this.cmsBody.Opening += new CancelEventHandler(this.cmsBody_Opening);
			// 
			// cmsBodyCopy
			// 
			this.cmsBodyCopy.Image = Icons.Copy16;
			this.cmsBodyCopy.ImageTransparentColor = Color.Fuchsia;
			this.cmsBodyCopy.Name = "cmsBodyCopy";
			this.localizer.SetPropertyName(this.cmsBodyCopy, "");
			this.localizer.SetResourceName(this.cmsBodyCopy, "BodyCopy");
			this.cmsBodyCopy.Size = new Size(169, 22);
			this.cmsBodyCopy.Click += new EventHandler(this.cmsBodyCopy_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.localizer.SetPropertyName(this.toolStripSeparator3, "");
			this.localizer.SetResourceName(this.toolStripSeparator3, "");
			this.toolStripSeparator3.Size = new Size(166, 6);
			// 
			// cmsBodyViewSource
			// 
			this.cmsBodyViewSource.Name = "cmsBodyViewSource";
			this.localizer.SetPropertyName(this.cmsBodyViewSource, "");
			this.localizer.SetResourceName(this.cmsBodyViewSource, "BodyViewSource");
			this.cmsBodyViewSource.Size = new Size(169, 22);
			this.cmsBodyViewSource.Click += new EventHandler(this.cmsBodyViewSource_Click);
			// 
			// cmsAttachments
			// 
			this.cmsAttachments.Font = new Font("Tahoma", 8.25f);
			this.cmsAttachments.Items.AddRange(new ToolStripItem[] {
				this.cmsAttachmentOpen,
				this.cmsAttachmentOpenAs,
				this.cmsAttachmentSaveAs});
			this.cmsAttachments.Name = "cmsAttachments";
			this.localizer.SetPropertyName(this.cmsAttachments, "");
			this.localizer.SetResourceName(this.cmsAttachments, "");
			this.cmsAttachments.Size = new Size(185, 70);
			// 
			// cmsAttachmentOpen
			// 
			this.cmsAttachmentOpen.Image = Icons.FolderOpen16;
			this.cmsAttachmentOpen.ImageTransparentColor = Color.Fuchsia;
			this.cmsAttachmentOpen.Name = "cmsAttachmentOpen";
			this.localizer.SetPropertyName(this.cmsAttachmentOpen, "");
			this.localizer.SetResourceName(this.cmsAttachmentOpen, "AttachmentOpen");
			this.cmsAttachmentOpen.Size = new Size(184, 22);
			this.cmsAttachmentOpen.Click += new EventHandler(this.cmsAttachmentOpen_Click);
			// 
			// cmsAttachmentOpenAs
			// 
			this.cmsAttachmentOpenAs.Name = "cmsAttachmentOpenAs";
			this.localizer.SetPropertyName(this.cmsAttachmentOpenAs, "");
			this.localizer.SetResourceName(this.cmsAttachmentOpenAs, "AttachmentOpenAs");
			this.cmsAttachmentOpenAs.Size = new Size(184, 22);
			this.cmsAttachmentOpenAs.Click += new EventHandler(this.cmsAttachmentOpenAs_Click);
			// 
			// cmsAttachmentSaveAs
			// 
			this.cmsAttachmentSaveAs.Image = Icons.Save16;
			this.cmsAttachmentSaveAs.ImageTransparentColor = Color.Fuchsia;
			this.cmsAttachmentSaveAs.Name = "cmsAttachmentSaveAs";
			this.localizer.SetPropertyName(this.cmsAttachmentSaveAs, "");
			this.localizer.SetResourceName(this.cmsAttachmentSaveAs, "AttachmentSaveAs");
			this.cmsAttachmentSaveAs.Size = new Size(184, 22);
			this.cmsAttachmentSaveAs.Click += new EventHandler(this.cmsAttachmentSaveAs_Click);
			// 
			// localizer
			// 
			this.localizer.ResourcePrefix = "MailInspector_";
			this.localizer.ResourceSource = "RalviRio.Common.Modules.UI";
			// 
			// attachmentSaveFileDialog
			// 
			this.attachmentSaveFileDialog.DefaultExt = "eml";
			this.attachmentSaveFileDialog.Filter = "All Files (*.*)|*.*";
			this.localizer.SetPropertyName(this.attachmentSaveFileDialog, "");
			this.localizer.SetResourceName(this.attachmentSaveFileDialog, "");
			// 
			// toolTip
			// 
			this.localizer.SetPropertyName(this.toolTip, "");
			this.localizer.SetResourceName(this.toolTip, "");
			// 
			// toolbarDefault
			// 
			this.toolbarDefault.Items.AddRange(new ToolStripItem[] {
				this.miSaveMail,
				this.miPrint,
				this.miFind,
				this.miSourceGroup,
				this.miShowHeaders,
				this.miShowSource,
				this.miDeleteGroup,
				this.miDelete,
				this.miRetentionGroup,
				this.miRetentionDetails});
			this.toolbarDefault.Location = new Point(0, 0);
			this.toolbarDefault.Name = "toolbarDefault";
			this.localizer.SetPropertyName(this.toolbarDefault, "");
			this.localizer.SetResourceName(this.toolbarDefault, "");
			this.toolbarDefault.Size = new Size(650, 25);
			this.toolbarDefault.TabIndex = 3;
			this.toolbarDefault.Text = "toolStrip1";
			// 
			// miSaveMail
			// 
			this.miSaveMail.Image = Icons.Save16;
			this.miSaveMail.ImageTransparentColor = Color.Fuchsia;
			this.miSaveMail.Name = "miSaveMail";
			this.localizer.SetPropertyName(this.miSaveMail, "");
			this.localizer.SetResourceName(this.miSaveMail, "Save");
			this.miSaveMail.Size = new Size(67, 22);
			this.miSaveMail.Click += new EventHandler(this.miSaveMail_Click);
			// 
			// miPrint
			// 
			this.miPrint.Image = Icons.Print16;
			this.miPrint.ImageTransparentColor = Color.Fuchsia;
			this.miPrint.Name = "miPrint";
			this.localizer.SetPropertyName(this.miPrint, "");
			this.localizer.SetResourceName(this.miPrint, "Print");
			this.miPrint.Size = new Size(68, 22);
			this.miPrint.Click += new EventHandler(this.miPrint_Click);
			// 
			// miFind
			// 
			this.miFind.Image = Icons.Search16;
			this.miFind.ImageTransparentColor = Color.Magenta;
			this.miFind.Name = "miFind";
			this.localizer.SetPropertyName(this.miFind, "");
			this.localizer.SetResourceName(this.miFind, "Find");
			this.miFind.Size = new Size(66, 22);
			this.miFind.Click += new EventHandler(this.miFind_Click);
			// 
			// miSourceGroup
			// 
			this.miSourceGroup.Name = "miSourceGroup";
			this.localizer.SetPropertyName(this.miSourceGroup, "");
			this.localizer.SetResourceName(this.miSourceGroup, "");
			this.miSourceGroup.Size = new Size(6, 25);
			// 
			// miShowHeaders
			// 
			this.miShowHeaders.Image = Icons.ShowHeaders16;
			this.miShowHeaders.ImageTransparentColor = Color.Magenta;
			this.miShowHeaders.Name = "miShowHeaders";
			this.localizer.SetPropertyName(this.miShowHeaders, "");
			this.localizer.SetResourceName(this.miShowHeaders, "ShowHeaders");
			this.miShowHeaders.Size = new Size(115, 22);
			this.miShowHeaders.Click += new EventHandler(this.miShowHeaders_Click);
			// 
			// miShowSource
			// 
			this.miShowSource.Image = Icons.Scroll16;
			this.miShowSource.ImageTransparentColor = Color.Magenta;
			this.miShowSource.Name = "miShowSource";
			this.localizer.SetPropertyName(this.miShowSource, "");
			this.localizer.SetResourceName(this.miShowSource, "ShowSource");
			this.miShowSource.Size = new Size(108, 22);
			this.miShowSource.Click += new EventHandler(this.miShowSource_Click);
			// 
			// miDeleteGroup
			// 
			this.miDeleteGroup.Name = "miDeleteGroup";
			this.localizer.SetPropertyName(this.miDeleteGroup, "");
			this.localizer.SetResourceName(this.miDeleteGroup, "");
			this.miDeleteGroup.Size = new Size(6, 25);
			// 
			// miDelete
			// 
			this.miDelete.Image = Icons.Delete16;
			this.miDelete.ImageTransparentColor = Color.Fuchsia;
			this.miDelete.Name = "miDelete";
			this.localizer.SetPropertyName(this.miDelete, "");
			this.localizer.SetResourceName(this.miDelete, "Delete");
			this.miDelete.Size = new Size(76, 22);
			this.miDelete.Click += new EventHandler(this.miDeleteMail_Click);
			// 
			// miRetentionDetails
			// 
			this.miRetentionDetails.Image = Icons.SymbolParagraph16;
			this.miRetentionDetails.ImageTransparentColor = Color.Magenta;
			this.miRetentionDetails.Name = "miRetentionDetails";
			this.localizer.SetPropertyName(this.miRetentionDetails, "");
			this.localizer.SetResourceName(this.miRetentionDetails, "RetentionDetails");
			this.miRetentionDetails.Size = new Size(129, 20);
			this.miRetentionDetails.Click += new EventHandler(this.miRetentionDetails_Click);
			// 
			// toolbarMua
			// 
			this.toolbarMua.Items.AddRange(new ToolStripItem[] {
				this.btnMuaCurrent,
				this.btnMuaSeparator,
				this.btnMuaOpen,
				this.btnMuaRestore,
				this.btnMuaConfigUI});
			this.toolbarMua.Location = new Point(0, 25);
			this.toolbarMua.Name = "toolbarMua";
			this.localizer.SetPropertyName(this.toolbarMua, "");
			this.localizer.SetResourceName(this.toolbarMua, "");
			this.toolbarMua.Size = new Size(650, 25);
			this.toolbarMua.TabIndex = 5;
			this.toolbarMua.Text = "toolStrip2";
			// 
			// btnMuaCurrent
			// 
			this.btnMuaCurrent.Image = Icons.Warning16;
			this.btnMuaCurrent.ImageTransparentColor = Color.Magenta;
			this.btnMuaCurrent.Name = "btnMuaCurrent";
			this.localizer.SetPropertyName(this.btnMuaCurrent, "");
			this.localizer.SetResourceName(this.btnMuaCurrent, "");
			this.btnMuaCurrent.Size = new Size(106, 22);
			this.btnMuaCurrent.Text = "MUA Current";
			this.btnMuaCurrent.DropDownOpening += new EventHandler(this.btnMuaCurrent_DropDownOpening);
			// 
			// btnMuaSeparator
			// 
			this.btnMuaSeparator.Name = "btnMuaSeparator";
			this.localizer.SetPropertyName(this.btnMuaSeparator, "");
			this.localizer.SetResourceName(this.btnMuaSeparator, "");
			this.btnMuaSeparator.Size = new Size(6, 25);
			// 
			// btnMuaOpen
			// 
			this.btnMuaOpen.Image = Icons.FolderOpen16;
			this.btnMuaOpen.ImageTransparentColor = Color.Magenta;
			this.btnMuaOpen.Name = "btnMuaOpen";
			this.localizer.SetPropertyName(this.btnMuaOpen, "");
			this.localizer.SetResourceName(this.btnMuaOpen, "");
			this.btnMuaOpen.Size = new Size(86, 22);
			this.btnMuaOpen.Text = "MUA Open";
			this.btnMuaOpen.Click += new EventHandler(this.btnMuaOpen_Click);
			// 
			// btnMuaRestore
			// 
			this.btnMuaRestore.Image = Icons.DataNext16;
			this.btnMuaRestore.ImageTransparentColor = Color.Magenta;
			this.btnMuaRestore.Name = "btnMuaRestore";
			this.localizer.SetPropertyName(this.btnMuaRestore, "");
			this.localizer.SetResourceName(this.btnMuaRestore, "");
			this.btnMuaRestore.Size = new Size(96, 22);
			this.btnMuaRestore.Text = "MUA Restore";
			this.btnMuaRestore.Click += new EventHandler(this.btnMuaRestore_Click);
			// 
			// btnMuaConfigUI
			// 
			this.btnMuaConfigUI.Image = Icons.Preferences16;
			this.btnMuaConfigUI.ImageTransparentColor = Color.Magenta;
			this.btnMuaConfigUI.Name = "btnMuaConfigUI";
			this.localizer.SetPropertyName(this.btnMuaConfigUI, "");
			this.localizer.SetResourceName(this.btnMuaConfigUI, "");
			this.btnMuaConfigUI.Size = new Size(107, 22);
			this.btnMuaConfigUI.Text = "MUA Config UI";
			this.btnMuaConfigUI.Click += new EventHandler(this.btnMuaConfigUI_Click);
			// 
			// miRetentionGroup
			// 
			this.miRetentionGroup.Name = "miRetentionGroup";
			this.localizer.SetPropertyName(this.miRetentionGroup, "");
			this.localizer.SetResourceName(this.miRetentionGroup, "");
			this.miRetentionGroup.Size = new Size(6, 25);
			// 
			// MessageInspector
			// 
			this.AutoScaleDimensions = new SizeF(96f, 96f);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = Color.White;
			this.Controls.Add(this.mailPanel);
			this.Controls.Add(this.toolbarMua);
			this.Controls.Add(this.toolbarDefault);
			this.Font = new Font("Tahoma", 8.25f);
			this.Name = "MessageInspector";
			this.localizer.SetPropertyName(this, "");
			this.localizer.SetResourceName(this, "");
			this.Size = new Size(650, 530);
			this.Resize += new EventHandler(this.MessageInspector_Resize);
			this.mailPanel.ResumeLayout(false);
			this.contextMenu.ResumeLayout(false);
			this.cmsBody.ResumeLayout(false);
			this.cmsAttachments.ResumeLayout(false);
			((ISupportInitialize)(this.localizer)).EndInit();
			this.toolbarDefault.ResumeLayout(false);
			this.toolbarDefault.PerformLayout();
			this.toolbarMua.ResumeLayout(false);
			this.toolbarMua.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
