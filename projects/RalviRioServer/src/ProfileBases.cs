using System;
using System.Collections.Generic;
using RalviRio.Common.Types;

// The server's profile kinds under ProfileRunner (the client's are ImportProfile2, ImportProfileBase and ExportProfile
// under Profile2): an import profile reads one mailbox ('I'), a batch import profile reads many mailboxes through
// import profiles it makes for each ('B'), an export profile writes archived messages out ('E').

/// <summary>
/// A profile that reads folders of a mail source: which folders it includes, excludes and takes as sent items.
/// </summary>
internal abstract class SourceFolderProfile : ProfileRunner
{
	private readonly List<string> _includeSourceFolders = new List<string>();
	private readonly List<string> _excludeSourceFolders = new List<string>();
	private readonly List<string> _sentFolders = new List<string>();

	protected SourceFolderProfile(ProfileHost2 host)
		: base(host)
	{
	}

	public List<string> IncludeSourceFolders
	{
		get { return _includeSourceFolders; }
	}

	public List<string> ExcludeSourceFolders
	{
		get { return _excludeSourceFolders; }
	}

	public List<string> SentFolders
	{
		get { return _sentFolders; }
	}

	public bool DisableAutoExcludeSourceFolders
	{
		get { return this["disableAutoExcludeSourceFolders"] == "1"; }
		set { this["disableAutoExcludeSourceFolders"] = Convert.ToInt32(value).ToString(); }
	}

	/// <summary>
	/// The folders left out unless DisableAutoExcludeSourceFolders (as text for the summary); null for none.
	/// </summary>
	public virtual string AutoExcludedSourceFolders
	{
		get { return null; }
	}

	/// <summary>
	/// Automatic detection of sent items folders is opt-in: the property is "1" (disabled) unless set.
	/// </summary>
	public bool DisableAutomaticDetectionOfSentFolders
	{
		get { return (this["disableAutomaticDetectionOfSentFolders"] ?? "1") == "1"; }
		set { this["disableAutomaticDetectionOfSentFolders"] = Convert.ToInt32(value).ToString(); }
	}

	public virtual bool AutomaticDetectionOfSentFolders
	{
		get { return true; }
	}

	public FolderTree GetSourceFolders()
	{
		return GetSourceFolders(false);
	}

	/// <summary>
	/// The source's folder tree; withkeys keeps the open mailbox as the root's key for the worker.
	/// </summary>
	public virtual FolderTree GetSourceFolders(bool withkeys)
	{
		return null;
	}

	public bool ShouldIncludeSourceFolder(string folder)
	{
		return FolderFilter.IsFolderIncluded_IgnoreCase(folder, _includeSourceFolders, _excludeSourceFolders);
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
		ReadFoldersFromProperty("includeSourceFolders", _includeSourceFolders);
		ReadFoldersFromProperty("excludeSourceFolders", _excludeSourceFolders);
		ReadFoldersFromProperty("sentFolders", _sentFolders);
	}

	protected override void WriteProperties()
	{
		base.WriteProperties();
		WriteFoldersToProperty("includeSourceFolders", _includeSourceFolders);
		WriteFoldersToProperty("excludeSourceFolders", _excludeSourceFolders);
		WriteFoldersToProperty("sentFolders", _sentFolders);
	}
}

/// <summary>
/// A profile that imports one mailbox ('I') into the archive folder TargetUserFolder (the owner's when not set).
/// </summary>
internal abstract class ImportProfileBase : SourceFolderProfile
{
	protected ImportProfileBase(ProfileHost2 host)
		: base(host)
	{
	}

	public string TargetUserFolder
	{
		get { return this["targetUserFolder"]; }
		set { this["targetUserFolder"] = value; }
	}

	public override string EffectiveTargetUserFolder
	{
		get { return TargetUserFolder ?? Owner; }
	}

	public virtual bool ProfileHasSingleTargetArchive
	{
		get { return true; }
	}

	public override IWorker CreateWorker()
	{
		return CreateImportWorker();
	}

	public abstract ImportWorker CreateImportWorker();

	/// <summary>
	/// What the import worker does (the client's CreateMailboxImportWorkerContext): the open source mailbox and its
	/// folders, the profile's folder filters, date filters and delete condition, and the target archive; the profile
	/// adds its own in PostProcessContext.
	/// </summary>
	public ImportContext CreateImportContext()
	{
		FolderTree folders = GetSourceFolders(true);
		IMailbox mailbox = (IMailbox)folders.Key;
		folders.Key = null;
		try
		{
			ImportContext context = new ImportContext(mailbox, folders);
			context.SourceFoldersInclude = IncludeSourceFolders.ToArray();
			context.SourceFoldersExclude = ExcludeSourceFolders.ToArray();
			context.SourceFoldersAutoExclude = !DisableAutoExcludeSourceFolders;
			context.FilterExcludeUnRead = this is IExcludeUnReadOption option && option.ExcludeUnReadSupported && this["excludeUnRead"] == "1";
			if (this is IDateFilterable)
			{
				context.FilterCutOffBeforeDateUtc = GetDate("cutOffBeforeDate")?.ToUniversalTime() ?? VariableDateUtc(this["cutOffBeforeDateVariable"]);
				context.FilterCutOffDateUtc = GetDate("cutOffDate")?.ToUniversalTime() ?? VariableDateUtc(this["cutOffDateVariable"]);
			}
			if (this is IDeleteConditional deleting)
			{
				context.DeleteCondition = DeleteCondition.Deserialize(deleting.DeleteCondition);
				context.DeleteFlaggedMails = deleting.DeleteFlaggedMailsSupported && deleting.DeleteFlaggedMails;
			}
			else
			{
				context.DeleteCondition = DeleteCondition.None;
			}
			context.TargetUserName = EffectiveTargetUserFolder;
			context.TargetAutoMove = true;
			PostProcessContext(context);
			return context;
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
			throw;
		}
	}

	/// <summary>
	/// A date given as a period before now ("30:day"); null for none.
	/// </summary>
	private static DateTime? VariableDateUtc(string variable)
	{
		DateCalculator.Deserialize(variable, out DateInterval interval, out int value);
		return interval == DateInterval.None ? (DateTime?)null : DateCalculator.DateAdd(interval, -value, DateTime.UtcNow);
	}

	protected abstract void PostProcessContext(ImportContext context);
}

/// <summary>
/// A profile that imports many mailboxes ('B'): it makes an import profile for each, run with up to MaxThreads at once.
/// </summary>
internal abstract class BatchImportProfileBase : SourceFolderProfile
{
	protected BatchImportProfileBase(ProfileHost2 host)
		: base(host)
	{
	}

	public override string EffectiveTargetUserFolder
	{
		get { return null; }
	}

	public int MaxThreads
	{
		get { return StringHelper.ToInt32(this["maxThreads"]) ?? MaxThreadsDefaultValue; }
		set { this["maxThreads"] = value.ToString(); }
	}

	public abstract List<ImportProfileBase> CreateImportProfiles();
}

/// <summary>
/// A profile that exports archived messages ('E'): the scope it exports (serialized) and whether the folders stay.
/// </summary>
internal abstract class ExportProfileBase : ProfileRunner
{
	protected ExportProfileBase(ProfileHost2 host)
		: base(host)
	{
	}

	public abstract ExportWorker CreateExportWorker();

	public override IWorker CreateWorker()
	{
		return CreateExportWorker();
	}

	public string Scope
	{
		get { return this["scope"]; }
		set { this["scope"] = value; }
	}

	public string ScopeFormat
	{
		get { return this["scopeFormat"]; }
		set { this["scopeFormat"] = value; }
	}

	public override string EffectiveTargetUserFolder
	{
		get { return null; }
	}

	public virtual bool ExportSupportsAnyFiles
	{
		get { return false; }
	}

	public bool RetainFolderStructure
	{
		get { return this["retainFolderStructure"] != "0"; }
		set { this["retainFolderStructure"] = Convert.ToInt32(value).ToString(); }
	}
}
