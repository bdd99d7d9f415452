/*
 * Defines a server-side import connector and its profile, whose settings live in the base
 * profile's string property store. DatevImportProfile holds a path, a host, a per-run message
 * count, a request timeout and a list of sent-items folders, and passes all of them to
 * DatevMailbox when source folders are listed. The sent-items list is kept in memory and
 * synchronized with the store only through ReadProperties and WriteProperties.
 */
using System;
using System.Collections.Generic;

internal sealed class DatevEmaConnector: ConnectorBase
{
	public override string GetInternalName()
	{
		return "DATEV EMA";
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Datev.SR.DisplayName;
	}

	public override ImportProfileBase CreateImportProfile(ProfileHost2 host)
	{
		return new DatevImportProfile(host);
	}

	public override string GetImageKey()
	{
		return "FileSystem";
	}
}

internal sealed class DatevImportProfile: ImportProfileBase
{
	private readonly List<string> sentItemsFolders = new List<string>();

	public DatevImportProfile(ProfileHost2 host): base(host)
	{
	}

	protected override ConnectorBase CreateConnector()
	{
		return new DatevEmaConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker(this);
	}

	public string Path
	{
		get
		{
			return this["path"];
		}
		set
		{
			this["path"] = value;
		}
	}

	public string Host
	{
		get
		{
			// Falls back to localhost when no host was stored.
			return this["host"] ?? "localhost";
		}
		set
		{
			this["host"] = value;
		}
	}

	public int EMailsPerRun
	{
		get
		{
			// An unset value returns DefaultEMailsPerRun. A stored value that is not a number
			// makes Convert.ToInt32 throw.
			string value = this["emailsPerRun"];
			if(value != null)
			{
				return Convert.ToInt32(value);
			}
			return DefaultEMailsPerRun;
		}
		set
		{
			this["emailsPerRun"] = value.ToString();
		}
	}

	public int RequestTimeout
	{
		get
		{
			// An unset value returns DefaultTimeout.
			string value = this["requesttimeout"];
			if(value != null)
			{
				return Convert.ToInt32(value);
			}
			return DefaultTimeout;
		}
		set
		{
			this["requesttimeout"] = value.ToString();
		}
	}

	/// <summary>
	/// The same list instance is always returned. Callers edit it in place, and the edits are
	/// persisted on the next WriteProperties.
	/// </summary>
	public List<string> SentItemsFolders
	{
		get
		{
			return sentItemsFolders;
		}
	}

	public override bool RunOnServerSide
	{
		get
		{
			return true;
		}
	}

	public override bool ProfileHasSingleTargetArchive
	{
		get
		{
			return false;
		}
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
		// The list is loaded only when the property exists, so an unset property leaves the list's
		// current contents untouched.
		if(this["sentItemsFolders"] != null)
		{
			ReadFoldersFromProperty("sentItemsFolders", SentItemsFolders);
		}
	}

	protected override void WriteProperties()
	{
		base.WriteProperties();
		WriteFoldersToProperty("sentItemsFolders", SentItemsFolders);
	}

	public override FolderTree GetSourceFolders(bool withkeys)
	{
		// With withkeys set, the open mailbox is handed to the caller through folders.Key and the
		// local reference is cleared, so the finally block leaves it open. Otherwise the mailbox
		// is disposed there, including when GetFolders throws.
		IMailbox mailbox = new DatevMailbox(Host, Path, EMailsPerRun, RequestTimeout, SentItemsFolders, MailboxCache);
		try
		{
			FolderTree folders = mailbox.GetFolders();
			if(withkeys)
			{
				folders.Key = mailbox;
				mailbox = null;
			}
			folders.Sort(true);
			return folders;
		}
		finally
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
		}
	}

	public override string GetDisplayName()
	{
		return RalviRio.Connectors.Datev.SR.DisplayNameForImport;
	}

	/// <summary>
	/// Leaves the import context exactly as the base class prepared it.
	/// </summary>
	protected override void PostProcessContext(ImportContext context)
	{
	}

	public override ProfileSummary GetSummary()
	{
		ProfileSummary summary = base.GetSummary();
		summary.Mailbox = Path;
		return summary;
	}

	/// <summary>
	/// Appends the three defaults without checking for existing entries, so calling it twice
	/// duplicates them.
	/// </summary>
	public void AddDefaultSentItemsFolders()
	{
		SentItemsFolders.AddRange(DefaultSentItemsFolders);
	}

	/// <summary>
	/// Defaults and bounds for EMailsPerRun and RequestTimeout.
	/// </summary>
	public static readonly int DefaultEMailsPerRun = 500;
	public static readonly int MinEMailsPerRun = 0;
	public static readonly int MaxEMailsPerRun = 100000;
	public static readonly int DefaultTimeout = 60;
	public static readonly int MinTimeout = 5;
	public static readonly int MaxTimeout = 300;
	private static readonly string[] DefaultSentItemsFolders = new string[] { "Sent Items", "Gesendete Objekte", "Gesendete Elemente" };
}
