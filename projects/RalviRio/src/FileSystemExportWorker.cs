/*
 * Copies the files of an export scope's virtual folder tree into a target directory on disk,
 * optionally as a signed export. PrepareScope runs first: it makes sure the target exists and, for
 * a signed full export, writes publickey.pem there and hands a MailSigner to the scope.
 * ProcessVirtualFolder then walks the folders recursively, either mirroring the folder structure
 * or flattening everything into the target, and records a result per file. The public key hash is
 * later added to the audit log, and Uninitialize disposes the signer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Types;

internal sealed class FileSystemExportWorker : ExportWorker
{
	private FileSystemExportProfile fileSystemExportProfile;

	private MailSigner mailSigner;

	private string publicKeyHash;

	public FileSystemExportWorker(FileSystemExportProfile fileSystemExportProfile)
		: base(fileSystemExportProfile)
	{
		this.fileSystemExportProfile = fileSystemExportProfile;
		// Signed export is allowed only together with CopyAlways, so the incremental mode, which
		// can leave existing files untouched, is rejected at construction.
		if (!fileSystemExportProfile.CopyAlways && fileSystemExportProfile.SignedExport)
		{
			throw new InvalidOperationException(RalviRio.Connectors.FileSystem.SR.SyncAndSigningNotAtSameTime);
		}
	}

	protected override void ProcessVirtualFolder(VirtualFolder vfolder)
	{
		ProcessVirtualFolder(vfolder, fileSystemExportProfile.TargetDirectory);
	}

	private void ProcessVirtualFolder(VirtualFolder vfolder, string destDirectory)
	{
		BeginFolder(vfolder.FullName);
		// Without RetainFolderStructure every level writes straight into TargetDirectory, so files
		// from all folders land in one directory.
		if (!fileSystemExportProfile.RetainFolderStructure)
		{
			destDirectory = fileSystemExportProfile.TargetDirectory;
		}
		// The destination listing is taken once per folder, before any file of this folder is
		// written. It is used only for the incremental comparison below.
		List<FileEntry> files = FileListing.GetFiles(destDirectory);
		foreach (VirtualFile vfile in vfolder.Files)
		{
			SafeToCancel();
			StepProgress();
			CopyResult status;
			Exception ex = null;
			try
			{
				bool copyNeeded = true;
				// In incremental mode, the first existing entry with the same name, compared
				// case-insensitively, decides through IsCopyNeeded. A file with no matching entry
				// is always copied.
				if (!fileSystemExportProfile.CopyAlways)
				{
					foreach (FileEntry item in files)
					{
						if (string.Compare(item.Name, vfile.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							copyNeeded = IsCopyNeeded(vfile, item);
							break;
						}
					}
				}
				if (copyNeeded)
				{
					string destPath = Path.Combine(destDirectory, vfile.Name);
					Logger.Info("Writing $", new object[] { destPath });
					// An existing file is first set to Normal attributes so that a read-only copy
					// can still be deleted and replaced.
					if (System.IO.File.Exists(destPath))
					{
						System.IO.File.SetAttributes(destPath, FileAttributes.Normal);
						System.IO.File.Delete(destPath);
					}
					if (vfile.PhysicalPath != null)
					{
						System.IO.File.Copy(vfile.PhysicalPath, destPath, overwrite: true);
						// The source timestamp is put on the new file, so a later incremental run
						// sees matching times in IsCopyNeeded.
						System.IO.File.SetLastWriteTimeUtc(destPath, vfile.LastWriteTimeUtc.Value);
					}
					else
					{
						// Files without a physical path are written through the virtual file
						// system instead.
						VirtualFileSystem.CopyVirtualFile(vfile, destPath);
					}
				}
				// Copied is recorded whether or not a copy was needed.
				status = CopyResult.Copied;
			}
			catch (Exception ex2)
			{
				// A failure is logged and reported for this file only, and the loop goes on with
				// the next file.
				Logger.Exception("FileSystemExportWorker.ProcessVirtualFolder:foreach-vfile", ex2);
				ExceptionHelper.PreserveStackTraceBeforeRethrow(ex2);
				status = CopyResult.Error;
				ex = ex2;
			}
			SetItemProcessed(vfile.Name, status, ex);
		}
		foreach (VirtualFolder folder in vfolder.Folders)
		{
			string destSubdirectory = Path.Combine(destDirectory, folder.Name);
			// Subdirectories are created only when mirroring the structure. When flattening, the
			// recursive call resets the destination to TargetDirectory anyway.
			if (!Directory.Exists(destSubdirectory) && fileSystemExportProfile.RetainFolderStructure)
			{
				Logger.Info("Creating $", new object[] { destSubdirectory });
				Directory.CreateDirectory(destSubdirectory);
			}
			ProcessVirtualFolder(folder, destSubdirectory);
		}
	}

	/// <summary>
	/// Returns true when the source time is known and differs from the destination's by a second or
	/// more, or when the source length is known and differs. With neither known, the file is
	/// skipped. Example: 10:00:00.4 against 10:00:01.2 differ by 0.8 s and count as equal.
	/// </summary>
	private bool IsCopyNeeded(VirtualFile vfile, FileEntry destFile)
	{
		if (vfile.LastWriteTimeUtc.HasValue && !DatesEqual(destFile.LastWriteTimeUtc, vfile.LastWriteTimeUtc.Value))
		{
			return true;
		}
		if (vfile.Length.HasValue && destFile.Length != vfile.Length.Value)
		{
			return true;
		}
		return false;
	}

	private bool DatesEqual(DateTime dt1, DateTime dt2)
	{
		return (dt1 - dt2).Duration() < TimeSpan.FromSeconds(1.0);
	}

	protected override void PrepareScope(ExportScope scope)
	{
		base.PrepareScope(scope);
		if (!Directory.Exists(fileSystemExportProfile.TargetDirectory))
		{
			Logger.Info("Creating target directory ?", new object[] { fileSystemExportProfile.TargetDirectory });
			Directory.CreateDirectory(fileSystemExportProfile.TargetDirectory);
		}
		else if (fileSystemExportProfile.SignedExport && Directory.GetFiles(fileSystemExportProfile.TargetDirectory, "*", SearchOption.AllDirectories).Length != 0)
		{
			// A signed export needs an empty target, so any file at any depth found by the
			// recursive listing throws.
			throw new InvalidOperationException(RalviRio.Connectors.FileSystem.SR.SigningEmptyExportDirectory);
		}
		// Only a FullScopeFolder receives a signer. The hash kept in publicKeyHash is what
		// AddAdditionalAuditLogEntries writes, and FileSystemMailbox reads the same publickey.pem
		// file name on import.
		if (scope is FullScopeFolder && fileSystemExportProfile.SignedExport)
		{
			mailSigner = new MailSigner();
			string publicKeyPath = Path.Combine(fileSystemExportProfile.TargetDirectory, "publickey.pem");
			mailSigner.ExportPublicKeyToFile(publicKeyPath, out publicKeyHash);
			Logger.Info("Saved public key for export with hash $ to $", new object[] { publicKeyHash, publicKeyPath });
			((FullScopeFolder)scope).MailSigner = mailSigner;
		}
	}

	protected override void AddAdditionalAuditLogEntries(ref List<string> additionalAuditKeys, ref List<string> additionalAuditValues)
	{
		// The lists are created on demand and extended in step, so a key and its value share an
		// index.
		if (!string.IsNullOrEmpty(publicKeyHash))
		{
			if (additionalAuditKeys == null)
			{
				additionalAuditKeys = new List<string>();
			}
			if (additionalAuditValues == null)
			{
				additionalAuditValues = new List<string>();
			}
			additionalAuditKeys.Add("PublicKeyHash");
			additionalAuditValues.Add(publicKeyHash);
		}
		base.AddAdditionalAuditLogEntries(ref additionalAuditKeys, ref additionalAuditValues);
	}

	protected override void Uninitialize()
	{
		base.Uninitialize();
		// A signer exists only if PrepareScope created one.
		mailSigner?.Dispose();
	}
}
