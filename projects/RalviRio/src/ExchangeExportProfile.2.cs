/*
 * Stores an Exchange export profile's settings as strings in the profile's property store, read
 * and written through the indexer under fixed keys. The constructor sets HTTPS and, outside the
 * service provider edition, a detected or placeholder user name. ReadProperties then folds older
 * domain and mailbox values into one user name. The profile runs on the server and creates an
 * ExchangeConnector and an ExchangeExportWorker. For the EWS and mailbox settings interfaces it
 * returns password credentials and reports autodiscover V2, public folders and Microsoft 365 as
 * false.
 */
using System;
using System.Collections.Generic;

using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using RalviRio.Extensions;

using SR = RalviRio.Connectors.Exchange.SR;

internal sealed class ExchangeExportProfile : ExportProfile, IConnectionDebugLog, IExchangeMailboxSettings, IEwsSettings, ITimeoutOption, ITestableProfile, ISecureConnectionInfo
{
	public ExchangeExportProfile(IServerContext host): base (host)
	{
		Protocol = "HTTPS";
		if (host.ProductType != ProductType.ServiceProviderEdition) {
			UserName = ExchangeAutodiscovery.DetectUserPrincipalName() ?? "user@domain.local";
		}
	}

	public override bool RunOnServerSide
	{
		get {
			return true; }
	}

	/// <summary>
	/// Connection debug logging is on when the global debug log is enabled or this profile switched
	/// it on explicitly.
	/// </summary>
	bool IConnectionDebugLog.WriteConnectionDebugLog
	{
		get {
			return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
		}
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
		// The migration runs only when all three stored values are present and writes its result
		// back into UserName; nulling the two old keys afterwards keeps a later load from
		// migrating again. Example: domain CORP, user jdoe and mailbox JDoe match
		// case-insensitively and give CORP\jdoe; mailbox shared gives CORP/jdoe/shared.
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

	public override ExportWorker CreateExportWorker()
	{
		return new ExchangeExportWorker(this);
	}

	/**
	<summary>Gets/sets the Exchange Server host name.</summary>
	<value>
	Host name of an Exchange Server.
	</value>
	**/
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

	public int Timeout
	{
		get {
			// When GetInt32 yields no value, the timeout reads as 0.
			return GetInt32("timeout").GetValueOrDefault(); }
		set {
			this["timeout"] = value.ToString(); }
	}

	public void Test()
	{
		MailboxOpener.OpenMailbox(this).Dispose();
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
		get
		{
			return false;
		}
	}

	public bool PublicFolders
	{
		get
		{
			return false;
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
		// Uses the normalized HttpMailbox unless normalizing gives null, in which case the user
		// name is the autodiscover address.
		return StringHelper.Normalize(HttpMailbox) ?? UserName;
	}

}
