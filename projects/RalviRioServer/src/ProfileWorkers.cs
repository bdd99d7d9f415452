using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Common.WorkerFramework;
using RalviRio.Core;

/// <summary>
/// A profile's worker as the server reports it (ServerWorker asks for IWorkerReport): the profile's name, the result,
/// the folders and items that failed (kept by its ProgressMonitor) and the reports of the workers it ran.
/// </summary>
internal abstract class ReportingWorker : ProfileWorker, IWorkerReport
{
	private readonly ProfileRunner _profile;

	protected ReportingWorker(ProfileRunner profile)
	{
		_profile = profile;
	}

	protected ProgressMonitor ProgressMonitor { get; } = new ProgressMonitor();

	protected SessionContext Service
	{
		get { return _profile.ProfileHost.Service; }
	}

	protected void BeginFolder(string folder)
	{
		ProgressMonitor.SetCurrentFolder(folder);
		Notify(NotificationType.SetCurrentFolder, folder);
	}

	protected void SetItemProcessed(string displayText, CopyResult status, Exception error)
	{
		ProgressMonitor.SetItemProcessed(displayText, status, error);
		Notify(NotificationType.IncrementItemsProcessed);
		if (status == CopyResult.Archived)
		{
			Notify(NotificationType.IncrementItemsArchived);
		}
	}

	public override bool HasErrors
	{
		get { return base.HasErrors || ProgressMonitor.HasErrors; }
	}

	string IWorkerReport.ProfileName
	{
		get { return _profile.Name; }
	}

	ManagedWorkerResultType IWorkerReport.ResultType
	{
		get { return Result.Type; }
	}

	string IWorkerReport.ResultMessage
	{
		get { return Result.Message; }
	}

	IEnumerable<ReportMessage> IWorkerReport.GetMessages()
	{
		return (IEnumerable<ReportMessage>)Result.PrimaryMessageList ?? new ReportMessage[0];
	}

	IEnumerable<FolderReference> IWorkerReport.GetFoldersWithErrors()
	{
		return ProgressMonitor.GetFoldersWithErrors();
	}

	IEnumerable<IWorkerReport> IWorkerReport.GetChildReports()
	{
		return GetChildReports();
	}

	protected virtual IEnumerable<IWorkerReport> GetChildReports()
	{
		return new IWorkerReport[0];
	}
}

/// <summary>
/// The worker an import profile runs (ImportProfileBase.CreateImportWorker).
/// </summary>
internal abstract class ImportWorker : ReportingWorker
{
	protected ImportWorker(ImportProfileBase importProfile)
		: base(importProfile)
	{
		ImportProfile = importProfile;
	}

	protected ImportProfileBase ImportProfile { get; }
}

/// <summary>
/// The worker an export profile runs (ExportProfileBase.CreateExportWorker).
/// </summary>
internal abstract class ExportWorker : ReportingWorker
{
	protected ExportWorker(ExportProfileBase exportProfile)
		: base(exportProfile)
	{
		ExportProfile = exportProfile;
	}

	protected ExportProfileBase ExportProfile { get; }
}

/// <summary>
/// Runs a batch import profile ('B'): the import profile it makes for each mailbox, up to MaxThreads at once; their
/// reports are its child reports.
/// </summary>
internal abstract class BatchWorkerBase : ReportingWorker
{
	private readonly BatchImportProfileBase _batchProfile;
	private readonly List<IWorkerReport> _childReports = new List<IWorkerReport>();

	protected BatchWorkerBase(BatchImportProfileBase batchProfile)
		: base(batchProfile)
	{
		_batchProfile = batchProfile;
	}

	protected virtual void BeforeCreateImportProfiles()
	{
	}

	protected override void DoWork()
	{
		Notify(NotificationType.SetTitle, _batchProfile.Name);
		BeforeCreateImportProfiles();
		List<ImportProfileBase> profiles = _batchProfile.CreateImportProfiles();
		Parallel.ForEach(profiles, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, _batchProfile.MaxThreads) }, profile =>
		{
			SafeToCancel();
			using (ImportWorker worker = profile.CreateImportWorker())
			{
				worker.StartAndWait();
				lock (_childReports)
				{
					_childReports.Add(worker);
				}
			}
		});
		if (_childReports.Any(r => r.ResultType != ManagedWorkerResultType.Succeeded))
		{
			throw new Exception("Not all mailboxes were archived.");
		}
	}

	protected override IEnumerable<IWorkerReport> GetChildReports()
	{
		return _childReports;
	}
}

/// <summary>
/// Runs an export profile ('E'): writes the archived messages of its scope ("folder:" and an archive folder, with its
/// subfolders) into the mailbox it opens, in folders of the same names when RetainFolderStructure; "search:" and the
/// name of a search the profile's owner saved: its hits, into "RalviRio Export" and their folders' names (the client's
/// SearchExportScope and FullScopeFolder; the mailbox replaces the characters a folder name can't hold).
/// </summary>
internal abstract class ExportWorkerBase : ExportWorker
{
	private const string FolderScopePrefix = "folder:";
	private const string SearchScopePrefix = "search:";

	protected ExportWorkerBase(ExportProfileBase exportProfile)
		: base(exportProfile)
	{
	}

	protected virtual IMailbox OpenMailbox()
	{
		return MailboxFactory.OpenMailbox((IConnectionSettings)ExportProfile);
	}

	protected override void DoWork()
	{
		Notify(NotificationType.SetTitle, ExportProfile.Name);
		string scope = ExportProfile.Scope ?? string.Empty;
		if (scope.StartsWith(SearchScopePrefix, StringComparison.Ordinal))
		{
			ExportSearch(scope.Substring(SearchScopePrefix.Length));
			return;
		}
		if (!scope.StartsWith(FolderScopePrefix, StringComparison.Ordinal))
		{
			throw new FormatException("The export scope has an incorrect format.");
		}
		string rootFolder = scope.Substring(FolderScopePrefix.Length);
		List<string> folders = new List<string> { rootFolder };
		FolderTreeNode root = Service.FolderGetChildFolders(rootFolder, int.MaxValue, false);
		folders.AddRange(root.GetAllFolders().Where(f => f != root).Select(f => FolderFilter.FromPath(FolderFilter.ToPath(rootFolder).Concat(FolderFilter.ToPath(f.FullName)))));
		using (IMailbox mailbox = OpenMailbox())
		{
			object exportRoot = mailbox.CreateFolder(null, FolderFilter.ToPath(rootFolder).LastOrDefault() ?? ExportProfile.Name);
			for (int i = 0; i < folders.Count; i++)
			{
				SafeToCancel();
				ExportFolder(mailbox, exportRoot, rootFolder, folders[i]);
				ReportProgress(i + 1, folders.Count);
			}
		}
	}

	private void ExportFolder(IMailbox mailbox, object exportRoot, string rootFolder, string archiveFolder)
	{
		BeginFolder(archiveFolder);
		object key = exportRoot;
		if (ExportProfile.RetainFolderStructure)
		{
			foreach (string name in FolderFilter.ToPath(archiveFolder).Skip(FolderFilter.ToPath(rootFolder).Length))
			{
				key = mailbox.CreateFolder(key, name);
			}
		}
		mailbox.SelectFolder(key);
		foreach (MessageInfo message in Service.MessageList(archiveFolder, false, false))
		{
			ExportMessage(mailbox, message.Gid, message.Mid, message.Date, message.MessageID);
		}
	}

	private void ExportSearch(string name)
	{
		MessageSearchCriteria criteria = MessageSearchCriteria.Deserialize(Service.UserDataLoad(ExportProfile.Owner, "SearchCriteria", name));
		criteria.EvaluateDateRange(TimeZoneInfo.Local);
		criteria.EvaluateArchiveDateRange(TimeZoneInfo.Local);
		List<IGrouping<string, SearchResultItem>> folders = Service.MessageSearch(Guid.Empty, criteria, false).GroupBy(m => m.Folder).ToList();
		using (IMailbox mailbox = OpenMailbox())
		{
			object exportRoot = mailbox.CreateFolder(null, "RalviRio Export");
			for (int i = 0; i < folders.Count; i++)
			{
				SafeToCancel();
				BeginFolder(folders[i].Key);
				object key = exportRoot;
				if (ExportProfile.RetainFolderStructure && folders[i].Key != null)
				{
					foreach (string part in FolderFilter.ToPath(folders[i].Key).Skip(ExportProfile.ProfileHost.ProductType == ProductType.Home ? 1 : 0))
					{
						key = mailbox.CreateFolder(key, part);
					}
				}
				mailbox.SelectFolder(key);
				foreach (SearchResultItem hit in folders[i])
				{
					ExportMessage(mailbox, hit.Gid, hit.Mid, hit.Date, hit.Subject);
				}
				ReportProgress(i + 1, folders.Count);
			}
		}
	}

	private void ExportMessage(IMailbox mailbox, int gid, long mid, DateTime date, string displayText)
	{
		SafeToCancel();
		Exception error = null;
		try
		{
			using (MSMemoryStream mimeStream = Service.MessageRetrieveMimeStream(gid, mid, false))
			{
				mailbox.CreateMessage(mimeStream, date);
			}
		}
		catch (ServerCancelledException)
		{
			throw;
		}
		catch (Exception ex)
		{
			Logger.Exception("ExportWorkerBase.ExportFolder", ex);
			error = ex;
		}
		SetItemProcessed(displayText, error == null ? CopyResult.Copied : CopyResult.Error, error);
	}
}

internal static class ProfileHostExtensions
{
	/// <summary>
	/// The profile object for a stored profile record (ArchiveComplianceService's dashboard, ServerWorker).
	/// </summary>
	public static ProfileRunner ReadProfile(this ProfileHost2 host, Profile2 info)
	{
		return ProfileRunner.FromProfileInfo(host, info);
	}
}
