/*
 * Configures an import of mail files from a directory or a single file and builds the
 * FileSystemMailbox that reads them. Settings are kept as strings in the profile's indexer, with
 * booleans stored as "1" or "0". The unread filter and the delete-flagged option are reported as
 * unsupported and always read false. GetSourceFolders opens the mailbox with the current settings
 * and then either hands it on through the root node's key or disposes it at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common;

internal sealed class FileSystemImportProfile : ImportProfile2, ISourceFolderFilter, IDeleteFlaggedOptions, ICutOffMailFilter
{
	public const string DefaultFileExtensions = "eml cnm msg";

	public FileSystemImportProfile(IServerContext host)
		: base(host)
	{
		// Recurse and ReadXRalviRioHeaders default to on for a new profile.
		Recurse = true;
		ReadXRalviRioHeaders = true;
	}

	protected override Connector CreateConnector()
	{
		return new FileSystemConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

	public string Path
	{
		get
		{
			return this["directory"];
		}
		set
		{
			this["directory"] = value;
		}
	}

	public bool Recurse
	{
		get
		{
			// Only the exact string "1" reads as true, so an unset key reads as false. The setter
			// stores true as "1" and false as "0".
			return this["recurse"] == "1";
		}
		set
		{
			this["recurse"] = Convert.ToInt32(value).ToString();
		}
	}

	public bool ReadXRalviRioHeaders
	{
		get
		{
			return this["readXRalviRioHeaders"] == "1";
		}
		set
		{
			this["readXRalviRioHeaders"] = Convert.ToInt32(value).ToString();
		}
	}

	public bool VerifySignature
	{
		get
		{
			return this["verifySignature"] == "1";
		}
		set
		{
			this["verifySignature"] = Convert.ToInt32(value).ToString();
		}
	}

	public bool ExcludeUnRead
	{
		get
		{
			// Always false, and the setter ignores its value. ExcludeUnReadSupported below reports
			// the filter as unsupported.
			return false;
		}
		set
		{
		}
	}

	bool ICutOffMailFilter.ExcludeUnReadSupported => false;

	public DateTime? CutOffDate
	{
		get
		{
			return GetDate("cutOffDate");
		}
		set
		{
			SetDate("cutOffDate", value);
		}
	}

	public string CutOffDateVariable
	{
		get
		{
			return this["cutOffDateVariable"];
		}
		set
		{
			this["cutOffDateVariable"] = value;
		}
	}

	public DateTime? CutOffBeforeDate
	{
		get
		{
			return GetDate("cutOffBeforeDate");
		}
		set
		{
			SetDate("cutOffBeforeDate", value);
		}
	}

	public string CutOffBeforeDateVariable
	{
		get
		{
			return this["cutOffBeforeDateVariable"];
		}
		set
		{
			this["cutOffBeforeDateVariable"] = value;
		}
	}

	public string DeleteCondition
	{
		get
		{
			return this["deleteCondition"];
		}
		set
		{
			this["deleteCondition"] = value;
		}
	}

	bool IDeleteFlaggedOptions.DeleteFlaggedMailsSupported => false;

	bool IDeleteFlaggedOptions.DeleteFlaggedMails
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	string IDeleteFlaggedOptions.DeleteFlaggedMailsCheckboxText => null;

	string IDeleteFlaggedOptions.DeleteFlaggedMailsSummaryText => null;

	public string CustomFileExtensions
	{
		get
		{
			return this["customFileExtensions"];
		}
		set
		{
			this["customFileExtensions"] = value;
		}
	}

	/// <summary>
	/// Splits the custom list on single spaces, strips leading and trailing dots, lowercases each
	/// entry and drops empty ones; with no custom list it uses the default. Example: " .EML  msg"
	/// splits into "", ".EML", "", "msg" and ends as "eml", "msg". The loop runs backwards so that
	/// RemoveAt never shifts an entry not yet visited.
	/// </summary>
	public string[] GetEffectiveFileExtensions()
	{
		string extensions = CustomFileExtensions;
		if (string.IsNullOrEmpty(extensions))
		{
			extensions = "eml cnm msg";
		}
		List<string> list = new List<string>(extensions.Split(' '));
		for (int num = list.Count - 1; num >= 0; num--)
		{
			list[num] = list[num].Trim('.').ToLowerInvariant();
			if (list[num] == string.Empty)
			{
				list.RemoveAt(num);
			}
		}
		return list.ToArray();
	}

	public override FolderNode GetSourceFolders(bool withkeys)
	{
		IMessageStore reader = new FileSystemMailbox(Path, Recurse, GetEffectiveFileExtensions(), ReadXRalviRioHeaders, VerifySignature);
		try
		{
			FolderNode folders = reader.GetFolders();
			// With keys, the open mailbox becomes the root node's key and the caller takes over
			// its disposal. Without keys, it is disposed before returning.
			if (withkeys)
			{
				folders.Key = reader;
			}
			else
			{
				DisposeHelper.DisposeAndNull(ref reader);
			}
			folders.Sort(recursive: true);
			return folders;
		}
		catch
		{
			// On any failure the mailbox is disposed before the exception is rethrown.
			DisposeHelper.DisposeAndNull(ref reader);
			throw;
		}
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.FileSystem.SR.DisplayNameForImport;
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		// A directory source puts a folder placeholder into the target pattern, while a single
		// file or a missing path uses a fixed name. Sent items use the same pattern as received
		// ones.
		if (Directory.Exists(Path))
		{
			context.TargetFolderPatternReceived = "File System {folder}";
		}
		else
		{
			context.TargetFolderPatternReceived = "File System";
		}
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings summary = base.GetSummary();
		summary.Mailbox = Path;
		return summary;
	}
}
