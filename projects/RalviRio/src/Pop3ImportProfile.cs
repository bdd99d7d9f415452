/*
 * Import profile for a POP3 mailbox, run on the server. Host, protocol, user, timeout and deletion
 * settings are stored as string entries, and the protocol defaults to POP3-TLS. The mailbox is
 * opened through MailboxFactory with this profile as the settings, both to list folders and to
 * test the connection. PostProcessContext passes the email address to the job and files mail under
 * the address followed by the folder.
 */
using System.Security.Authentication;
using RalviRio.Common;

internal sealed class Pop3ImportProfile : ImportProfile2, IConnectionSettings, IDeleteFlaggedOptions, ITimeoutSettings, ITestable, IOutboundSecurity
{
	public Pop3ImportProfile(IServerContext host)
		: base(host)
	{
		Protocol = "POP3-TLS";
	}

	public override ArchiveSettings GetSummary()
	{
		ArchiveSettings summary = base.GetSummary();
		summary.Mailbox = EmailAddress;
		return summary;
	}

	public override bool RunOnServerSide => true;

	bool IConnectionSettings.WriteConnectionDebugLog => DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;

	protected override Connector CreateConnector()
	{
		return new Pop3Connector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

	public string EmailAddress
	{
		get
		{
			return this["emailAddress"];
		}
		set
		{
			this["emailAddress"] = value;
		}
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
			// A missing timeout entry reads as 0.
			return GetInt32("timeout") ?? 0;
		}
		set
		{
			this["timeout"] = value.ToString();
		}
	}

	public string DeleteInMailbox
	{
		get
		{
			return this["deleteInMailbox"];
		}
		set
		{
			this["deleteInMailbox"] = value;
		}
	}

	/// <summary>
	/// The delete condition from the shared interface is backed by the same stored deleteInMailbox
	/// entry, so both names read and write one value.
	/// </summary>
	string IDeleteFlaggedOptions.DeleteCondition
	{
		get
		{
			return DeleteInMailbox;
		}
		set
		{
			DeleteInMailbox = value;
		}
	}

	/// <summary>
	/// Flagged-mail deletion is reported as unsupported, and its setter discards any value.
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

	public override FolderNode GetSourceFolders(bool withkeys)
	{
		// This empty tree is replaced by the mailbox's folders before it is returned. The opened
		// store is handed over with the tree when keys are requested, disposed at once otherwise,
		// and disposed on any exception before the exception is rethrown.
		FolderNode sourceFolders = new FolderNode();
		IMessageStore mailbox = MailboxFactory.OpenMailbox(this);
		try
		{
			sourceFolders = mailbox.GetFolders();
			if (withkeys)
			{
				sourceFolders.Key = mailbox;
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
		return sourceFolders;
	}

	public void Test()
	{
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		context.SourceEmailAddress = EmailAddress;
		// Received and sent mail share one pattern: the email address placeholder followed by the
		// folder.
		context.TargetFolderPatternReceived = "{p-email}/{folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;
	}

	public bool OutboundConnectionSecure
	{
		get
		{
			// The connection counts as secure only when the protocol is secure and SSL policy
			// errors are not being ignored.
			return MessageIdNormalizer.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors;
		}
	}
}
