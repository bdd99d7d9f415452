/*
 * Runs message operations for a window: saving a message as an EML or MSG file, opening it in a
 * mail client, deleting folders with their messages, deleting messages and moving them to another
 * folder. Server calls run inside callbacks passed to ProgressDialog.Show, and the delete and move
 * methods report how far they got through DeleteResult. DeleteFolders uses BuildMessageList to
 * collect every message under the folders, passes them to DeleteMessages as already confirmed, and
 * only then deletes the folders. One SaveFileDialog is shared by all instances, while the owner
 * window and cache belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RalviRio.Common.Dialogs;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Modules;
using RalviRio.Common.Progress;
using RalviRio.Common.Types;

internal sealed class MessageActions {
	/// <summary>
	/// Shared by every instance and built on the first SaveAs call, so its title and filter are set
	/// up only once.
	/// </summary>
	private static SaveFileDialog saveAsDialog;

	private IWin32Window owner;
	private InternetCache2 internetCache;

	/// <summary>
	/// The owner may be null, but internetCache is required because OpenInClient creates its files
	/// there.
	/// </summary>
	public MessageActions(IWin32Window owner, InternetCache2 internetCache) {
		if (internetCache == null) {
			throw new ArgumentNullException("internetCache");
		}

		this.owner = owner;
		this.internetCache = internetCache;
	}

	public void SaveAs(int gid, long mid) {
		SaveAs(gid, mid, null);
	}

	/// <summary>
	/// The starting filter comes from the argument if given, else from the stored setting, else MSG
	/// when the Outlook major version is at least Outlook2000, else EML. A stored value of "msg" is
	/// not exactly "MSG", so it also falls through to the Outlook check.
	/// </summary>
	public void SaveAs(int gid, long mid, string initialFileExtension) {
		if (saveAsDialog == null) {
			saveAsDialog = new SaveFileDialog();
			saveAsDialog.Title = ResourceStrings.OpSaveAsTitle;
			saveAsDialog.Filter = ResourceStrings.OpSaveAsTypeEml + " (*.eml)|*.eml|" + ResourceStrings.OpSaveAsTypeMsg + " (*.msg)|*.msg";
		}

		if (initialFileExtension == null) {
			initialFileExtension = SettingsStore.Instance.Get(SettingsStore.LastSaveAsFileExtensionName);
			if (initialFileExtension != "EML" && initialFileExtension != "MSG") {
				if (OutlookInstallation.GetOutlookVersion().Major >= OutlookInstallation.Outlook2000) {
					initialFileExtension = "MSG";
				}
				else {
					initialFileExtension = "EML";
				}
			}
		}

		// FilterIndex counts from 1 and follows the filter order above: 1 is EML and 2 is MSG.
		saveAsDialog.FilterIndex = initialFileExtension == "MSG" ? 2 : 1;
		// Clears the name left from the previous save, because the dialog object is reused.
		saveAsDialog.FileName = null;

		if (saveAsDialog.ShowDialog(owner) != DialogResult.OK) {
			return;
		}

		// Stores the filter the user left selected, but the format written below follows the typed
		// extension. Saving "a.msg" with the EML filter stores "EML" and still writes MSG.
		SettingsStore.Instance.Set(SettingsStore.LastSaveAsFileExtensionName, saveAsDialog.FilterIndex == 1 ? "EML" : "MSG");

		string path = saveAsDialog.FileName;

		try {
			// Lowercased so that "MAIL.MSG" matches ".msg".
			string extension = PathHelper.SafeGetExtension(path).ToLowerInvariant();

			ProgressDialog.Show(owner, ResourceStrings.OpSaveAsProgress, ProgressFlags.Threadsafe, (ProgressContext progress) => {
				if (extension == ".msg") {
					// The converter reads the MIME stream from disk, so it is fetched to a temp
					// file first; the finally block deletes that file even if the conversion
					// throws.
					string tempFile = RalviRio.Core.MSTemp.GetTempFileName();
					try {
						ClientContext.Current.MessageRetrieveMimeStream(gid, mid, false, tempFile);
						OutlookMsgConverter.ToOutlookMsg(tempFile, path, OutlookInstallation.GetOutlookVersion().Major);
					}
					finally {
						File.Delete(tempFile);
					}
				}
				else {
					// Any extension other than .msg gets the raw MIME stream written straight to
					// the chosen path.
					ClientContext.Current.MessageRetrieveMimeStream(gid, mid, false, path);
				}
			});
		}
		catch (Exception ex) {
			// Errors are shown to the user and not rethrown, so callers cannot tell a failed save
			// from a successful one.
			MessageDisplay.Exception(owner, ex);
		}
	}

	public void OpenInClient(int gid, long mid, DateTime? internalDate, MailUserAgentBase mua, string command) {
		// The cache file name comes from both ids; for example gid 3 and mid 42 give
		// "message-3-42.eml".
		string path = internetCache.CreateFile(string.Format("message-{0}-{1}.eml", gid, mid));

		try {
			ProgressDialog.Show(owner, ResourceStrings.OpRetrieveProgress, ProgressFlags.Threadsafe, (ProgressContext progress) => {
				ClientContext.Current.MessageRetrieveMimeStream(gid, mid, false, path);
			});

			// Only the Outlook agent has a print path; "print" with any other agent falls through
			// to Open.
			if (mua is OutlookUserAgent && command == "print") {
				OutlookUserAgent.Print(null, path, internalDate, true);
			}
			else if (command == "restore") {
				mua.Restore(null, path, internalDate);
			}
			else {
				mua.Open(null, path, internalDate);
			}
		}
		catch (Exception ex) {
			MessageDisplay.Exception(owner, ex);
		}
	}

	public DeleteResult DeleteFolders(string[] folders) {
		// Checked before any dialog, so a user without delete rights gets an exception and no
		// prompts.
		if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Delete)) {
			throw new ServerAccessDeniedException(null);
		}

		List<ItemProviderData> messagesToDelete = new List<ItemProviderData>();

		ProgressDialog.Show(owner, ResourceStrings.MessageExplorerSearching, ProgressFlags.Threadsafe, (ProgressContext progress) => {
			foreach (string folder in folders) {
				BuildMessageList(messagesToDelete, folder);
			}
		});

		string question = folders.Length == 1
			? ResourceStrings.ExpConfirmDeleteFolder(folders[0], messagesToDelete.Count)
			: ResourceStrings.ExpConfirmDeleteFolderMultiple(folders.Length, messagesToDelete.Count);

		// When there are messages, the user must enter a reason, which is passed on with each
		// delete; empty folders need only a plain yes/no.
		if (messagesToDelete.Count > 0) {
			string reason;
			if (!EnterReasonDialog.ShowDialog(owner, question, RalviRio.Resources.Icons.MailDelete48, AuditEventType.MessageDelete, out reason)) {
				return DeleteResult.CancelledBeforeOperation;
			}

			// Passing true stops DeleteMessages from asking again.
			DeleteResult result = DeleteMessages(messagesToDelete.ToArray(), true, reason, null);
			// A cancel at this point comes after the user already confirmed, so it is reported as
			// during the operation, and the folders are kept.
			if (result == DeleteResult.CancelledBeforeOperation || result == DeleteResult.CancelledDuringOperation) {
				return DeleteResult.CancelledDuringOperation;
			}
		}
		else if (!MessageDisplay.Confirm(owner, question)) {
			return DeleteResult.CancelledBeforeOperation;
		}

		// The folders are removed only after all their messages are gone.
		ProgressDialog.Show(owner, ProgressFlags.Threadsafe, (ProgressContext progress) => {
			foreach (string folder in folders) {
				ClientContext.Current.Intf.FolderDelete(folder, true);
			}
		});

		return DeleteResult.Completed;
	}

	/// <summary>
	/// A null folder means the root: it has no messages of its own and an empty prefix. Otherwise
	/// child names are joined to the folder, for example "Inbox" plus "Projects" gives
	/// "Inbox/Projects".
	/// </summary>
	private void BuildMessageList(List<ItemProviderData> list, string folder) {
		string prefix;
		if (folder == null) {
			prefix = string.Empty;
		}
		else {
			prefix = folder + "/";
			list.AddRange(ClientContext.Current.Intf.MessageList(folder, false, false));
		}

		foreach (FolderTreeNode node in ClientContext.Current.Intf.FolderGetChildFolders(folder, int.MaxValue, false).GetAllFolders()) {
			// Nodes with a null ParentFolder add no messages here.
			if (node.ParentFolder != null) {
				list.AddRange(ClientContext.Current.Intf.MessageList(prefix + node.FullName, false, false));
			}
		}
	}

	/// <summary>
	/// Asks for confirmation and a reason unless alreadyConfirmed is true. It then deletes the
	/// items one by one and calls the callback after each delete.
	/// </summary>
	public DeleteResult DeleteMessages(ItemProviderData[] items, bool alreadyConfirmed, string knownReason, Action<ItemProviderData> itemDeletedCallback) {
		if (!ClientContext.Current.UserInfo.IsAdminOrHasRights(UserRights.Delete)) {
			throw new ServerAccessDeniedException(null);
		}

		string reason;
		if (!alreadyConfirmed) {
			if (!ConfirmDelete(items.Length, out reason)) {
				return DeleteResult.CancelledBeforeOperation;
			}
		}
		else {
			reason = knownReason;
		}

		bool cancelled = false;

		ProgressDialog.Show(owner, ResourceStrings.ExpDeleting, (ProgressContext dialog) => {
			dialog.ShowCancelButton();

			for (int i = 0; i < items.Length; i++) {
				// Handles pending window messages before each item, so a cancel click can be seen
				// by the check that follows.
				Application.DoEvents();
				if (dialog.CancellationRequested) {
					break;
				}

				dialog.SetStatusText(ResourceStrings.ExpDeletingProgress(i + 1, items.Length));

				ItemProviderData item = items[i];
				// Items already deleted stay deleted; a cancel only skips the items that remain.
				ClientContext.Current.Intf.MessageDelete(item.Gid, item.Mid, reason);

				if (itemDeletedCallback != null) {
					itemDeletedCallback(item);
				}
			}

			// Read after the loop, so a cancel requested during the last item is still reported as
			// CancelledDuringOperation.
			cancelled = dialog.CancellationRequested;
		});

		if (!cancelled) {
			return DeleteResult.Completed;
		}

		return DeleteResult.CancelledDuringOperation;
	}

	private bool ConfirmDelete(int count, out string reason) {
		// One item gets its own wording; any larger count gets text that includes the number.
		string question = count > 1 ? ResourceStrings.ExpConfirmDeleteN(count) : ResourceStrings.ExpConfirmDelete1;
		return EnterReasonDialog.ShowDialog(owner, question, RalviRio.Resources.Icons.MailDelete48, AuditEventType.MessageDelete, out reason);
	}

	public DeleteResult MoveMessages(SearchResultItem[] items, string preselectedFolder) {
		string targetFolder = preselectedFolder;

		if (targetFolder == null) {
			// Without a preselected folder the user picks one and may create it; closing the
			// dialog cancels before anything is moved.
			if (!ArchiveFolderBrowserDialog.ShowDialog(owner, null, ArchiveFolderBrowserDialog.Options.AllowCreate, true, out targetFolder, null)) {
				return DeleteResult.CancelledBeforeOperation;
			}

			if (targetFolder == null) {
				// A confirmed dialog that returns no folder is treated as an error and not as a
				// cancel.
				throw new InvalidOperationException();
			}
		}

		// The callback updates this captured variable, so a cancel inside it changes the value
		// returned.
		DeleteResult result = DeleteResult.Completed;

		try {
			ProgressDialog.Show(owner, ResourceStrings.ExpMoving, ProgressFlags.Threadsafe, (ProgressContext dialog) => {
				dialog.ShowCancelButton();

				for (int i = 0; i < items.Length; i++) {
					if (dialog.CancellationRequested) {
						result = DeleteResult.CancelledDuringOperation;
						break;
					}

					dialog.SetStatusText(ResourceStrings.ExpMovingProgress(i + 1, items.Length));

					SearchResultItem item = items[i];
					ClientContext.Current.Intf.MessageMove(item.Gid, item.Mid, targetFolder);
				}
			});
		}
		catch (Exception ex) {
			// An error is also reported as a cancel during the operation; messages moved before
			// the error stay moved.
			result = DeleteResult.CancelledDuringOperation;
			MessageDisplay.Exception(owner, ex);
		}

		return result;
	}

	/// <summary>
	/// Undefined is the zero default; none of the methods above return it.
	/// </summary>
	public enum DeleteResult {
		Undefined = 0,
		Completed = 1,
		CancelledBeforeOperation = 2,
		CancelledDuringOperation = 3,
	}
}
