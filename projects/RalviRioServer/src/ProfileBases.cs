using System;
using System.Collections.Generic;

// The server's profile kinds under ProfileRunner (the client's are ImportProfile2, ImportProfileBase and ExportProfile
// under Profile2, 002): an import profile reads one mailbox ('I'), a batch import profile reads many mailboxes through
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
