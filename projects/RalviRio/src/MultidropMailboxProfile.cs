/*
 * Stores the settings of a multidrop mailbox import as string properties and turns them into an
 * archive job. MailboxFactory opens a connection from these settings, both to list source folders
 * and to test them. PostProcessContext then copies the per-user target folder patterns into the
 * job config. The sub type picks the icon, the display name and whether only the inbox tree is
 * read. When keys are requested, folder listing hands the open mailbox to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Windows.Forms;
using Rebex;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Connectors.Multidrop;
using Rebex.Net;


internal sealed class MultidropMailboxProfile : ImportProfile2, IConnectionSettings, ITimeoutSettings, IDirectorySyncOption, ITestable, IOutboundSecurity, IDeleteFlaggedOptions
{
	public MultidropMailboxProfile(IServerContext host) : base(host)
	{
		// The defaults are secure IMAP, received mail under each user's INBOX, sent mail under a
		// localized folder, and unmatched mail in the catch-all archive.
		this.Protocol = "IMAP-TLS";
		this.InboxRelativeTargetFolder = "{u-email}/INBOX";
		this.SentRelativeTargetFolder = "{u-email}/" + SR.DefaultSentRelativeTargetFolder;
		this.CatchallTargetFolder = ArchiveNames.CatchAllArchiveName + "/" + SR.DefaultCatchallRelativeTargetFolder;
	}

	public override Boolean RunOnServerSide
	{
		get
		{
			return true;
		}
	}

	Boolean IConnectionSettings.WriteConnectionDebugLog
	{
		get
		{
			// Connection logging is on when either the global debug log is enabled or this profile
			// asks for it explicitly.
			return DebugLog.Enabled || this.__ConnectionDebugLogExplicitlyEnabled;
		}
	}

	protected override void ReadProperties()
	{
		// These four keys are cleared before the base reads the stored properties.
		this.Properties["targetType"] = null;
		this.Properties["targetUserFolder"] = null;
		this.Properties["includeSourceFolders"] = null;
		this.Properties["excludeSourceFolders"] = null;

		base.ReadProperties();
	}

	protected override void WriteProperties()
	{
		base.WriteProperties();
	}

	public static String DefaultCatchallRelativeTargetFolder
	{
		get
		{
			return RalviRio.Connectors.Multidrop.SR.DefaultCatchallRelativeTargetFolder;
		}
	}

	protected override Connector CreateConnector()
	{
		return new MultidropConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

    public String Host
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

    public String Protocol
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

    public String UserName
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

    public Int32 Timeout
	{
		get
		{
			// The timeout is stored as text. When GetInt32 yields no value, the timeout reads as
			// 0.
			return this.GetInt32("timeout").GetValueOrDefault();
		}
		set
		{
			this["timeout"] = value.ToString();
		}
	}

	public String InboxRelativeTargetFolder
	{
		get
		{
			// The newer key wins. A value under the older key gets the "{h-email}/" prefix, so a
			// stored "Archive" reads back as "{h-email}/Archive". The result is null when neither
			// key is set.
			String s = this["inboxRelativeTargetFolder2"];
			if (s != null)
			{
				return s;
			}
			
			s = this["inboxRelativeTargetFolder"];
			if (s != null)
			{
				return "{h-email}/" + s;
			}

			return null;
		}
		set
		{
			// The older key is cleared first, so after any assignment the getter only sees the
			// value written here.
			this["inboxRelativeTargetFolder"] = null;
			this["inboxRelativeTargetFolder2"] = value;
		}
	}

	public String SentRelativeTargetFolder
	{
		get
		{
			// This uses the same two-key lookup as the inbox folder: the newer key as is, else the
			// older key with the "{h-email}/" prefix, else null.
			String s = this["sentRelativeTargetFolder2"];
			if (s != null)
			{
				return s;
			}
			
			s = this["sentRelativeTargetFolder"];
			if (s != null)
			{
				return "{h-email}/" + s;
			}

			return null;
		}
		set
		{
			this["sentRelativeTargetFolder"] = null;
			this["sentRelativeTargetFolder2"] = value;
		}
	}

    public String CatchallTargetFolder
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

    public Boolean PerformDirectorySync
	{
		get
		{
			// The flag is stored as "1" or "0". Any other stored text, or none at all, reads as
			// false.
			return this["performDirectorySync"] == "1";
		}
		set
		{
			this["performDirectorySync"] = Convert.ToInt32(value).ToString();
		}
	}

	public MultidropSubType SubType
	{
		get
		{
			// A missing value reads as 0, which is Generic. The value is written back as a 64-bit
			// number.
			return (MultidropSubType) this.Properties.ReadInt32("subType").GetValueOrDefault();
		}
		set
		{
			this.Properties.Write("subType", (Int64) value);
		}
	}

	public override FolderNode GetSourceFolders(Boolean withkeys)
	{
		FolderNode ret = new FolderNode();
		IMessageStore mb = MailboxFactory.OpenMailbox(this);
		try 
		{
			if (mb is ImapMailbox)
			{
				// Only IMAP mailboxes take the sent-folder detection switch, which is passed as
				// the inverse of DisableAutomaticDetectionOfSentFolders.
				ret = ((ImapMailbox) mb).GetFolders(null, !this.DisableAutomaticDetectionOfSentFolders);
			}
			else
			{
				ret = mb.GetFolders();
			}

			// With keys, the open mailbox travels in the root's Key and the caller takes over
			// disposing it. Otherwise it is released here, before sorting.
			if (withkeys)
			{
				ret.Key = mb;
			}
			else 
			{
				DisposeHelper.DisposeAndNull(ref mb);
			}
		}
		catch
		{
			// On any failure the mailbox is disposed before the exception is rethrown, so no
			// opened store is left behind.
			DisposeHelper.DisposeAndNull(ref mb);
			throw;
		}
		ret.Sort(true);
		return ret;
	}

	public void Test()
	{
		// Opening the mailbox is the whole test. A store that opens is disposed at once, and any
		// exception from opening reaches the caller.
		MailboxFactory.OpenMailbox(this).Dispose();
	}

	/// <summary>
	/// This property returns null and ProfileHasSingleTargetArchive returns false, because targets
	/// come from the per-user folder patterns set in PostProcessContext.
	/// </summary>
	public override String EffectiveTargetUserFolder
	{
		get
		{
			return null;
		}
	}

    public override Boolean ProfileHasSingleTargetArchive
	{
		get
		{
			return false;
		}
	}

	public override String GetImageKey()
	{
		// Sub types without their own icon, including Generic, fall back to "GlobeDown", the same
		// key MultidropConnector uses.
		switch (this.SubType)
		{
			case MultidropSubType.MDaemon:
				return "MDaemon";
			case MultidropSubType.Kerio:
				return "Kerio";
			case MultidropSubType.IceWarp:
				return "IceWarp";
			case MultidropSubType.GoogleApps:
				return "GoogleMail";
			default:
				return "GlobeDown";
		}
	}

	public override String GetDisplayName()
	{
		return MultidropMailboxProfile.GetDisplayName(this.SubType);
	}

	public static String GetDisplayName(MultidropSubType subType)
	{
		switch (subType)
		{
			case MultidropSubType.MDaemon:
				return SR.DisplayNameMDaemon;
			case MultidropSubType.Kerio:
				return SR.DisplayNameKerio;
			case MultidropSubType.IceWarp:
				return SR.DisplayNameIceWarp;
			case MultidropSubType.GoogleApps:
				return SR.DisplayNameGoogleApps;
			default:
				return SR.DisplayName;
		}
	}

	protected override void PostProcessContext(ArchiveJobConfig context)
	{
		// IceWarp jobs read all source folders. Every other sub type reads only the inbox and its
		// subfolders.
		if (this.SubType == MultidropSubType.IceWarp)
		{
			context.SourceFoldersInboxAndSubfoldersOnly = false;
		}
		else
		{
			context.SourceFoldersInboxAndSubfoldersOnly = true;
		}

		// The target user is cleared. Folders for received, sent and catch-all mail come from the
		// three patterns below.
		context.TargetUserName = null;
		context.TargetFolderPatternReceived = this.InboxRelativeTargetFolder;
		context.TargetFolderPatternSent = this.SentRelativeTargetFolder;
		context.TargetFolderCatchall = this.CatchallTargetFolder;
	}

	public Boolean OutboundConnectionSecure
	{
		get
		{
			// Both conditions must hold: the normalizer must count the protocol as secure, and SSL
			// policy errors must not be ignored. With IgnoreSSLPolicyErrors set, this is false for
			// any protocol.
			return (MessageIdNormalizer.IsSecureProtocol(this.Protocol) && !this.IgnoreSSLPolicyErrors);
		}
	}

    /// <summary>
    /// The delete condition is stored, but deleting flagged mails is not offered. That flag always
    /// reads false, its setter drops the value, and both texts are null.
    /// </summary>
    String IDeleteFlaggedOptions.DeleteCondition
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

    Boolean IDeleteFlaggedOptions.DeleteFlaggedMailsSupported
    {
        get
        {
            return false;
        }
    }

    Boolean IDeleteFlaggedOptions.DeleteFlaggedMails
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    String IDeleteFlaggedOptions.DeleteFlaggedMailsCheckboxText
    {
        get
        {
            return null;
        }
    }

    String IDeleteFlaggedOptions.DeleteFlaggedMailsSummaryText
    {
        get
        {
            return null;
        }
    }

	/// <summary>
	/// Values are persisted as numbers in the "subType" property, so existing numbers must keep
	/// their meaning.
	/// </summary>
	public enum MultidropSubType
	{
		Generic = 0,
		MDaemon = 1,
		Kerio = 2,
		IceWarp = 3,
		GoogleApps = 4,
	}
}
