/*
 * Import profile that archives an Exchange journal mailbox on the server. Connection settings are
 * stored as string entries in the profile's key-value store and are read back through typed
 * properties. ReadProperties rewrites the old split domain, user and mailbox settings into a
 * single user name. GetSourceFolders and Test open the mailbox through MailboxFactory using this
 * profile as the settings. PostProcessContext fixes the job to journal-report processing and
 * routes messages into fixed incoming, outgoing and catch-all folders instead of per-user
 * archives.
 */
using System;
using RalviRio.Common;

internal sealed class ExchangeJournalImportProfile : ImportProfile2, IConnectionSettings, IEwsMailboxSettings, IHttpMailboxSettings, ITimeoutSettings, IDirectorySyncOption, ITestable, IOutboundSecurity, IDeleteFlaggedOptions
{
	public ExchangeJournalImportProfile(IServerContext host)
		: base(host)
	{
		Protocol = "HTTPS";
		// The catch-all default is the catch-all archive name joined by a slash to the localized
		// relative folder name.
		CatchallTargetFolder = ArchiveNames.CatchAllArchiveName + "/" + DefaultCatchallRelativeTargetFolder;
	}

	public override bool RunOnServerSide => true;

	/// <summary>
	/// Connection debug output is written when the global debug log is on, or when it was turned on
	/// for this profile alone.
	/// </summary>
	bool IConnectionSettings.WriteConnectionDebugLog => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;

	public static string DefaultCatchallRelativeTargetFolder => RalviRio.Connectors.ExchangeJournal.SR.DefaultCatchallRelativeTargetFolder;

	protected override void ReadProperties()
	{
		base.ReadProperties();
		if (Depr_Domain != null && UserName != null && Depr_Mailbox != null)
		{
			if (string.Compare(UserName, Depr_Mailbox, StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				UserName = Depr_Domain + "\\" + UserName;
			}
			else
			{
				UserName = Depr_Domain + "/" + UserName + "/" + Depr_Mailbox;
			}
			// Clearing both old values stops the rewrite from being applied again to the user name
			// that was already combined.
			Depr_Domain = null;
			Depr_Mailbox = null;
		}
	}

	protected override Connector CreateConnector()
	{
		return new ExchangeJournalConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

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
			return this["protocol"];
		}
		set
		{
			this["protocol"] = value;
		}
	}

	public string Depr_Domain
	{
		get
		{
			return this["domain"];
		}
		set
		{
			this["domain"] = value;
		}
	}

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

	public string Depr_Mailbox
	{
		get
		{
			return this["mailbox"];
		}
		set
		{
			this["mailbox"] = value;
		}
	}

	public string HttpMailbox
	{
		get
		{
			return this["httpMailbox"];
		}
		set
		{
			this["httpMailbox"] = value;
		}
	}

	public int Timeout
	{
		get
		{
			// A missing timeout entry reads as 0.
			return GetInt32("timeout") ?? 0;
		}
		set
		{
			this["timeout"] = value.ToString();
		}
	}

	public bool PerformDirectorySync
	{
		get
		{
			// The flag is stored as "1" or "0". Any other stored text reads as false.
			return this["activeDirectorySync"] == "1";
		}
		set
		{
			this["activeDirectorySync"] = Convert.ToInt32(value).ToString();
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

	public override FolderNode GetSourceFolders(bool withkeys)
	{
		IMessageStore mailbox = MailboxFactory.OpenMailbox(this);
		try
		{
			FolderNode sourceFolders = mailbox.GetFolders();
			// With keys, the open store is attached to the tree and the local is cleared, which
			// moves ownership to the caller. Without this the finally block would dispose the
			// store the caller is meant to use.
			if (withkeys)
			{
				sourceFolders.Key = mailbox;
				mailbox = null;
			}
			sourceFolders.Sort(recursive: true);
			return sourceFolders;
		}
		finally
		{
			DisposeHelper.DisposeAndNull(ref mailbox);
		}
	}

	public void Test()
	{
		// Opening the mailbox and disposing it right away is the whole test. Any failure to
		// connect surfaces as the exception thrown by OpenMailbox.
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	public override string EffectiveTargetUserFolder => null;

	public override bool ProfileHasSingleTargetArchive => false;

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		context.SourceProcessExchangeJournalReports = true;
		context.SourceWarnIfNoExchangeJournalReports = true;
		// For IMAP protocols the HTTP mailbox setting plays no part in the display name. All other
		// protocols include it.
		if (Protocol.StartsWith("IMAP", StringComparison.Ordinal))
		{
			context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(UserName, null);
		}
		else
		{
			context.SourceMailboxName = MailboxNaming.GetMailboxDisplayName(UserName, HttpMailbox);
		}
		context.SourceFoldersInboxAndSubfoldersOnly = true;
		// No single target user is set. Together with ProfileHasSingleTargetArchive being false,
		// this lets journal reports go to fixed folders and the catch-all folder.
		context.TargetUserName = null;
		context.TargetFolderPatternReceived = "Journal Incoming";
		context.TargetFolderPatternSent = "Journal Outgoing";
		context.TargetFolderCatchall = CatchallTargetFolder;
		context.TargetUseDate = true;
	}

	public bool OutboundConnectionSecure
	{
		get
		{
			// The connection counts as secure only when the protocol is a secure one and SSL
			// policy errors are not being ignored.
			return MessageIdNormalizer.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors;
		}
	}

	public string GetEmailAddressForAutoDiscover()
	{
		// The HTTP mailbox after normalization is used when normalization yields a value.
		// Otherwise the login user name is used.
		return TextNormalizer.Normalize(HttpMailbox) ?? UserName;
	}

	public IEwsAuthenticationHandler EwsAuthentication => new PasswordEwsAuthenticator(UserName, Password);

	public bool UseExchangeAutodiscoverV2 => false;

	public string AutoDiscoverV2UrlTemplate => null;

	public string AutoDiscoverDomainName => null;

	public bool PublicFolders => false;

	public bool ArchiveMailbox => false;

	public bool IsMicrosoft365 => false;

	string IDeleteFlaggedOptions.DeleteCondition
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

	/// <summary>
	/// A delete condition can be stored, but deleting flagged mails is reported as unsupported. The
	/// matching setter discards any value it is given.
	/// </summary>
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
}
