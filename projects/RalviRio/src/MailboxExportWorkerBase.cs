/*
 * Exports a tree of virtual folders into a mailbox. A top-level "RalviRio Export" folder is
 * created first. For IMAP mailboxes, if that fails, it is created under INBOX instead. The tree is
 * then walked recursively: message/rfc822 files are uploaded into the current folder, and
 * subfolders are created beneath it. Per-message failures are recorded through SetItemProcessed
 * while the export continues, but a ServerAbortException stops the whole export.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;

internal abstract class MailboxExportWorkerBase : ExportWorker
{
	private ExportProfile exportProfile;

	public MailboxExportWorkerBase(ExportProfile exportProfile) : base(exportProfile)
	{
		this.exportProfile = exportProfile;
	}

	protected virtual IMessageStore OpenMailbox()
	{
		return MailboxFactory.OpenMailbox((IConnectionSettings)exportProfile);
	}

	protected override void ProcessVirtualFolder(VirtualFolder vfolder)
	{
		using (var mailbox = OpenMailbox())
		{
			object rootFolder = null;
			try
			{
				rootFolder = mailbox.CreateFolder(null, "RalviRio Export");
			}
			catch
			{
				if (mailbox is ImapMailbox)
				{
					rootFolder = mailbox.CreateFolder("INBOX", "RalviRio Export");
				}
				else
				{
					throw;
				}
			}
			ProcessVirtualFolder(vfolder, mailbox, rootFolder);
		}
	}

	private void ProcessVirtualFolder(VirtualFolder vfolder, IMessageStore mailbox, object folderKey)
	{
		mailbox.SelectFolder(folderKey);
		BeginFolder(vfolder.FullName);

		// Messages
		foreach (var vfile in vfolder.Files)
		{
			SafeToCancel();
			MailboxFactory.RequireReady(mailbox);

			StepProgress();
			// Files of any other type are skipped, although progress has already been stepped for
			// them.
			if (vfile.Type == "message/rfc822")
			{
				CopyResult result;
				Exception exception = null;
				try
				{
					string tempfile = null;
					try
					{
						// Content without a physical path is first copied to a temporary file. The
						// file name is the current UTC time in yyyyMMddHHmmss form, a hyphen and
						// the file's name. The finally block deletes it.
						if (vfile.PhysicalPath == null)
						{
							if (vfile.Name == null)
							{
								tempfile = MSTemp.GetTempFileName();
							}
							else
							{
								var tempFileName = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + vfile.Name;
								tempfile = Path.Combine(MSTemp.GetTempFileDirectory(), tempFileName);
							}
							VirtualFileSystem.CopyVirtualFile(vfile, tempfile);
						}

						SafeToCancel();

						DateTime? dateSent = null;
						var miscFileInfo = vfile.ProviderData as ItemProviderData;
						if (miscFileInfo != null)
						{
							dateSent = miscFileInfo.Date;
						}

						using (var fileStream = new FileStream(tempfile ?? vfile.PhysicalPath, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							mailbox.CreateMessage(fileStream, dateSent);
						}
					}
					finally
					{
						if (tempfile != null)
						{
							File.Delete(tempfile);
						}
					}
					result = CopyResult.Copied;
				}
				catch (ServerAbortException)
				{
					throw;
				}
				catch (Exception ex)
				{
					Logger.Exception("MailboxExportWorker.ProcessVirtualFolder:CreateMessage", ex);
					// The exception is kept and reported for this file only, and the loop goes on
					// with the next message.
					ExceptionHelper.PreserveStackTraceBeforeRethrow(ex);
					result = CopyResult.Error;
					exception = ex;
				}
				SetItemProcessed(vfile.Name, result, exception);
			}
		}

		foreach (var subfolder in vfolder.Folders)
		{
			object newfolderKey = null;
			try
			{
				// When RetainFolderStructure is off, or the subfolder cannot be created, the
				// subfolder's messages go into the parent mailbox folder, which flattens the tree.
				if (exportProfile.RetainFolderStructure)
				{
					newfolderKey = mailbox.CreateFolder(folderKey, subfolder.Name);
				}
				else
				{
					newfolderKey = folderKey;
				}
			}
			catch (Exception ex)
			{
				Logger.Exception("MailboxExportWorker.ProcessVirtualFolder:CreateFolder", ex);
				newfolderKey = folderKey;
			}
			ProcessVirtualFolder(subfolder, mailbox, newfolderKey);
		}
	}
}
