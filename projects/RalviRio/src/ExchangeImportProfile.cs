/*
 * Stores an Exchange import profile's settings as strings in the profile's property store and
 * turns them into what an import run needs. Create and the constructors set up a new profile, and
 * the public folders preset points the mailbox at /public with source folder exclusion turned off.
 * ReadProperties folds older domain and mailbox values into one user name. GetSourceFolders and
 * Test open the mailbox through MailboxOpener, and PostProcessContext adjusts the sync context for
 * the protocol. The import itself is done by a MailboxImportWorker created for this profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using RalviRio.Extensions;

using SR = RalviRio.Connectors.Exchange.SR;

/**
<summary>Stores properties of an Exchange Import Profile.</summary>
**/
internal sealed class ExchangeImportProfile :
	ImportProfile2,
	IConnectionDebugLog,
	IExchangeMailboxSettings,
	IEwsSettings,
	IDeleteConditionSource,
	IExcludeUnReadOption,
	ICutOffDateOption,
	ITimeoutOption,
	ITestableProfile,
	ISecureConnectionInfo
{
	public static ExchangeImportProfile Create(IServerContext profileHost, String owner, HostType hostType, String host, String mailAddress, String userName, String password, bool ignoreSSLPolicyErrors)
	{
		return new ExchangeImportProfile(profileHost) {
			Owner = owner,
			Protocol = hostType.Protocol,
			IgnoreSSLPolicyErrors = ignoreSSLPolicyErrors,
			Host = host,
			UserName = userName,
			Password = password,
			HttpMailbox = mailAddress
		};
	}

	public ExchangeImportProfile(IServerContext host)
		: base(host)
	{
		Protocol = "HTTPS";
		if (host.ProductType != ProductType.ServiceProviderEdition) {
			// In the service provider edition the user name stays unset; elsewhere it is the
			// detected user principal name, or a placeholder address when detection returns null.
			UserName = ExchangeAutodiscovery.DetectUserPrincipalName() ?? "user@domain.local";
		}
	}

	public ExchangeImportProfile(IServerContext host, ImportProfilePresets presets)
		: this(host)
	{
		// Setting HttpMailbox to exactly /public is what makes PublicFolders true for this
		// profile; the exclusion list is emptied and auto-exclusion switched off along with it.
		if (presets == ImportProfilePresets.PublicFolders) {
			HttpMailbox = "/public";
			ExcludeSourceFolders.Clear();
			DisableAutoExcludeSourceFolders = true;
		}
	}

	public override bool RunOnServerSide
	{
		get {
			return true; }
	}

	bool IConnectionDebugLog.WriteConnectionDebugLog
	{
		get {
			return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
		}
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
		if (Depr_Domain != null && UserName != null && Depr_Mailbox != null) {
			// reconstruct username
			if (String.Compare(UserName, Depr_Mailbox, StringComparison.InvariantCultureIgnoreCase) == 0) {
				// triple is now [domain]\[user]
				// reconstruct it to [domain]\[user]
				UserName = Depr_Domain + "\\" + UserName;
			} else {
				UserName = Depr_Domain + "/" + UserName + "/" + Depr_Mailbox;
			}
			// remove deprecated values
			Depr_Domain = null;
			Depr_Mailbox = null;
		}
	}

	protected override Connector CreateConnector()
	{
		return new ExchangeConnector();
	}

	public override ImportWorker CreateImportWorker()
	{
		return new MailboxImportWorker(this);
	}

	public String Host
	{
		get {
			return this["host"]; }
		set {
			this["host"] = value; }
	}

	public String Protocol
	{
		get {
			return this["protocol"]; }
		set {
			this["protocol"] = value; }
	}

	public String Depr_Domain
	{
		get {
			return this["domain"]; }
		set {
			this["domain"] = value; }
	}

	public String UserName
	{
		get {
			return this["userName"]; }
		set {
			this["userName"] = value; }
	}

	public String Depr_Mailbox
	{
		get {
			return this["mailbox"]; }
		set {
			this["mailbox"] = value; }
	}

	public String HttpMailbox
	{
		get {
			return this["httpMailbox"]; }
		set {
			this["httpMailbox"] = value; }
	}

	public bool ExcludeUnRead
	{
		get {
			// Stored as 1 or 0 through Convert.ToInt32 of the bool; a missing value or any other
			// text reads as false.
			return this["excludeUnRead"] == "1"; }
		set {
			this["excludeUnRead"] = Convert.ToInt32(value).ToString(); }
	}

	bool IExcludeUnReadOption.ExcludeUnReadSupported
	{
		get {
			return true; }
	}

	public Nullable<DateTime> CutOffDate
	{
		get {
			String str = this["cutOffDate"];
			// No stored value means no cut-off date. Otherwise the string is parsed back together
			// with the DateTime kind it was saved with, and assigning null writes null to the key.
			if (str == null) {
				return null;
			}
			return DateSerializer.DeserializeWithKind(str);
		}
		set {
			if (value.HasValue) {
				this["cutOffDate"] = DateSerializer.SerializeWithKind(value.Value);
			} else {
				this["cutOffDate"] = null;
			}
		}
	}

	public String CutOffDateVariable
	{
		get {
			return this["cutOffDateVariable"]; }
		set {
			this["cutOffDateVariable"] = value; }
	}

	public String DeleteInMailbox
	{
		get {
			return this["deleteInMailbox"]; }
		set {
			this["deleteInMailbox"] = value; }
	}

	String IDeleteConditionSource.DeleteCondition
	{
		get {
			return DeleteInMailbox; }
		set {
			DeleteInMailbox = value; }
	}

	public int Timeout
	{
		get {
			return GetInt32("timeout").GetValueOrDefault(); }
		set {
			this["timeout"] = value.ToString(); }
	}

	public override String AutoExcludedSourceFolders
	{
		get {
			// Protocol strings are matched case-sensitively. The IMAP variants have no
			// auto-excluded folders and HTTP or HTTPS get the localized WebDAV list; any other
			// value, null included, throws InvalidOperationException.
			switch (Protocol) {
				// IMAP
				case "IMAP":
				case "IMAP-TLS":
				case "IMAP-SSL":
					return null;
				// WebDAV
				case "HTTP":
				case "HTTPS":
					return SR.WebDAVAutoExcludedSourceFolders;
				default:
					throw new InvalidOperationException();
			}
		}
	}

	public override SourceFolder GetSourceFolders(bool withkeys)
	{
		MailboxSession mbox = MailboxOpener.OpenMailbox(this);
		try {
			SourceFolder folders = mbox.GetFolders();
			// With keys, the open mailbox session becomes the tree's Key and the local is nulled,
			// so the finally block leaves it open for whoever holds the tree. Without keys the
			// session is disposed before returning.
			if (withkeys) {
				folders.Key = mbox;
				mbox = null;
			}
			folders.Sort(true);
			return folders;
		} finally {
			ObjectDisposer.DisposeAndNull(ref mbox);
		}
	}

	public void Test()
	{
		MailboxOpener.OpenMailbox(this).Dispose();
	}

	/// <summary>
	/// Names the source mailbox (for IMAP without HttpMailbox) and shares one target folder pattern
	/// between received and sent mail. For an IMAP source it also logs a warning, turns off the
	/// header hash and replaces a delete condition with None when neither include nor exclude
	/// folders are set. Date matching is then switched on for every protocol.
	/// </summary>
	protected override void PostProcessContext(SyncContext context)
	{
		// pass mailbox display name to clerks
		if (Protocol.StartsWith("IMAP", StringComparison.Ordinal)) {
			context.SourceMailboxName = ExchangeMailboxHelper.GetMailboxDisplayName(UserName, null);
		} else {
			context.SourceMailboxName = ExchangeMailboxHelper.GetMailboxDisplayName(UserName, HttpMailbox);
		}

		// pass target folder patterns to clerks
		context.TargetFolderPatternReceived = "Exchange {p-mailbox}/{folder}";
		context.TargetFolderPatternSent = context.TargetFolderPatternReceived;

		// if IMAP, enforce specific behavior
		if (context.SourceMailbox is ImapMailbox) {
			// issue an import warning
			LogSink.Current.Warning(SR.ImapNotRecommended, false);
			// if IMAP, enforce hash-based duplicate detection (UIDs not reliable)
			context.TargetUseHeaderHash = false;
			if (context.DeleteCondition.Type != DeleteMode.None) {
				// check if exclusions exist for drafts & co
				if ((context.SourceFoldersInclude.Length == 0) && (context.SourceFoldersExclude.Length == 0)) {
					// if no exclusions are defined, disable delete behavior
					LogSink.Current.Error(SR.ImapDeleteDisabledError, false);
					context.DeleteCondition = DeleteCondition.None;
				}
			}
		}

		// ... if Exchange, force-enable date-based duplicate detection (need it, dates are trustworthy)
		context.TargetUseDate = true;
	}

	public bool OutboundConnectionSecure
	{
		get {
			return ProtocolHelper.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors;
		}
	}

	public EwsCredentials EwsAuthentication
	{
		get {
			return new UserPasswordCredentials(UserName, Password);
		}
	}

	public bool UseExchangeAutodiscoverV2
	{
		get {
			return false;
		}
	}

	public bool PublicFolders
	{
		get {
			// True only for the exact string /public, which the public folders preset writes.
			return HttpMailbox == "/public";
		}
	}

	public bool IsMicrosoft365
	{
		get {
			return false;
		}
	}

	public String GetEmailAddressForAutoDiscover()
	{
		// For public folders HttpMailbox holds /public rather than an address, so the user name is
		// used for autodiscover.
		if (PublicFolders) {
			return UserName;
		}
		return StringHelper.Normalize(HttpMailbox) ?? UserName;
	}
}
