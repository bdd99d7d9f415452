/*
 * Configures a server-side import from a journal source read over POP3 with SSL. The stored
 * SourceType decides which connector is created and whether journal reports are processed. It also
 * decides which name appears in the delete-condition summary, and whether target folders come from
 * the stored patterns or from fixed journal folder names. Settings are kept as strings in the base
 * property store, and Test and GetSourceFolders both open the source through MailboxFactory.
 */
using System;

/// <summary>
/// Import profile for journal sources such as a gateway, a mail server or a hosted mail service.
/// </summary>
internal sealed class JournalSourceProfile: ImportProfileBase, IConnectionSettings, IBatchProfileOptions, IExtendedProfile, IOutboundConnectionSecurity, ICatchallProfile
{
	public JournalSourceProfile(ProfileHost2 host): base(host)
	{
		// By default, received and sent mail go under a folder named by the {u-email} placeholder,
		// and unmatched mail goes below the catch-all archive.
		CatchallTargetFolder = ArchiveDefaults.CatchAllArchiveName + "/" + RalviRio.Connectors.Gateway.SR.DefaultCatchallRelativeTargetFolder;
		InboxRelativeTargetFolder = "{u-email}/INBOX";
		SentRelativeTargetFolder = "{u-email}/" + RalviRio.Connectors.Gateway.SR.DefaultSentRelativeTargetFolder;
	}

	public override ProfileSummary GetSummary()
	{
		ProfileSummary summary = base.GetSummary();
		if(DeleteAfterImport)
		{
			// NoSpamProxy sources show the gateway name from AppInfo; every other kind uses this
			// profile's display name.
			string sourceName = SourceType == SourceKind.NoSpamProxy ? AppInfo.GetGatewayName() : GetDisplayName();
			summary.DeleteCondition = DeleteCondition.ImmediatelyAfterImport.Format(sourceName);
		}
		return summary;
	}

	/// <summary>
	/// Defines whether the profile runs on the server.
	/// </summary>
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

	bool IConnectionSettings.WriteConnectionDebugLog
	{
		get
		{
			// Connection logging is on when the global debug log is enabled or when this profile
			// explicitly enables it.
			return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
		}
	}

	protected override ConnectorBase CreateConnector()
	{
		// Every source kind except NoSpamProxy uses GatewayConnector.
		if(SourceType != SourceKind.NoSpamProxy)
		{
			return new GatewayConnector();
		}
		return new NoSpamProxyConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new ProfileImportWorker(this);
	}

	/// <summary>
	/// Represents the host of the POP3 server.
	/// </summary>
	public string Host
	{
		get
		{
			return this["host"];
		}
		set
		{
			this["host"] = value;
		}
	}

	public string Protocol
	{
		get
		{
			// A fixed value; the protocol cannot be changed through this profile.
			return "POP3-SSL";
		}
	}

	/// <summary>
	/// Represents the user name for authentication with the source POP3 server.
	/// </summary>
	public string UserName
	{
		get
		{
			return this["userName"];
		}
		set
		{
			this["userName"] = value;
		}
	}

	public int Timeout
	{
		get
		{
			// An unset timeout reads as 0.
			return GetInt32("timeout").GetValueOrDefault();
		}
		set
		{
			this["timeout"] = value.ToString();
		}
	}

	public bool DeleteAfterImport
	{
		get
		{
			return this["deleteAfterImport"] == "1";
		}
		set
		{
			this["deleteAfterImport"] = Convert.ToInt32(value).ToString();
		}
	}

	public bool PerformDirectorySync
	{
		get
		{
			return this["performDirectorySync"] == "1";
		}
		set
		{
			this["performDirectorySync"] = Convert.ToInt32(value).ToString();
		}
	}

	public SourceKind SourceType
	{
		get
		{
			// Stored as an integer, and an unset value reads as 0, which is SourceKind.Client.
			return (SourceKind)Properties.ReadInt32("sourceType").GetValueOrDefault();
		}
		set
		{
			Properties.Write("sourceType", (long?)(int)value);
		}
	}

	public string InboxRelativeTargetFolder
	{
		get
		{
			return this["inboxRelativeTargetFolder"];
		}
		set
		{
			this["inboxRelativeTargetFolder"] = value;
		}
	}

	public string SentRelativeTargetFolder
	{
		get
		{
			return this["sentRelativeTargetFolder"];
		}
		set
		{
			this["sentRelativeTargetFolder"] = value;
		}
	}

	public string CatchallTargetFolder
	{
		get
		{
			return this["catchallTargetFolder"];
		}
		set
		{
			this["catchallTargetFolder"] = value;
		}
	}

	public override FolderTree GetSourceFolders(bool withkeys)
	{
		FolderTree folders;
		IMailbox mailbox = MailboxFactory.OpenMailbox(this);
		try
		{
			folders = mailbox.GetFolders();
			// With withkeys set, the caller owns the open mailbox through folders.Key. Otherwise,
			// and on any exception, the mailbox is disposed here. The tree is returned in the
			// order the mailbox reports it, without sorting.
			if(withkeys)
			{
				folders.Key = mailbox;
			}
			else
			{
				DisposeHelper.DisposeAndNull(ref mailbox);
			}
		}
		catch
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
			throw;
		}
		return folders;
	}

	public void Test()
	{
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	protected override void PostProcessContext(ImportContext context)
	{
		// Journal reports are processed for every source kind except NoSpamProxy.
		context.SourceProcessExchangeJournalReports = !(SourceType == SourceKind.NoSpamProxy);
		context.TargetUserName = null;
		// ExchangeOnline sources always use the fixed folders Journal Incoming and Journal
		// Outgoing and ignore the stored patterns. The catch-all folder still comes from the
		// profile.
		if(SourceType == SourceKind.ExchangeOnline)
		{
			context.TargetFolderPatternReceived = "Journal Incoming";
			context.TargetFolderPatternSent = "Journal Outgoing";
		}
		else
		{
			context.TargetFolderPatternReceived = InboxRelativeTargetFolder;
			context.TargetFolderPatternSent = SentRelativeTargetFolder;
		}
		context.TargetFolderCatchall = CatchallTargetFolder;
		context.DeleteCondition = DeleteAfterImport ? DeleteCondition.ImmediatelyAfterImport : DeleteCondition.None;
	}

	public bool OutboundConnectionSecure
	{
		get
		{
			// Reports the connection as secure exactly when certificate policy errors are not
			// ignored.
			return !IgnoreSSLPolicyErrors;
		}
	}

	public static string DefaultCatchallRelativeTargetFolder
	{
		get
		{
			return RalviRio.Connectors.Gateway.SR.DefaultCatchallRelativeTargetFolder;
		}
	}

	/// <summary>
	/// Values are persisted as integers through SourceType, so existing numbers must keep their
	/// meaning.
	/// </summary>
	public enum SourceKind
	{
		Client = 0,
		ExchangeOnline = 1,
		GSuite = 2,
		MailServer = 3,
		NoSpamProxy = 4,
	}
}
