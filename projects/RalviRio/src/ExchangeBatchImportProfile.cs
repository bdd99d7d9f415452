/*
 * Holds the settings of an Exchange import that covers many mailboxes at once, storing each
 * setting as a string under a key in the profile's property bag. CreateImportProfiles turns these
 * settings into one ExchangeImportProfile per selected user. It takes the user-to-SMTP map from
 * the host, filters it by the user list in include or exclude mode, and copies the shared settings
 * into each per-user profile. The user list is kept in a field: ReadProperties refills it from the
 * colon-joined "userList" property, and WriteProperties writes it back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RalviRio.Common.Types;
using RalviRio.Connectors.ExportCommon;
using RalviRio.Core;
using RalviRio.Extensions;

using SR = RalviRio.Connectors.Exchange.SR;

internal sealed class ExchangeBatchImportProfile : ImportProfileBase, IConnectionDebugLog, IDeleteConditionSource, IExcludeUnReadOption, ICutOffDateOption, ITimeoutOption, IUserListOption, IDirectorySyncOption, IBatchProfileOptions, ISecureConnectionInfo
{
	private List<String> userList = new List<String>();

	/// <summary>
	/// Defaults to HTTPS and exclude mode, so with an empty user list every mapped user gets a
	/// profile.
	/// </summary>
	public ExchangeBatchImportProfile(IServerContext host) : base(host)
	{
		Protocol = "HTTPS";
		UserListExclude = true;
	}

	protected override Connector CreateConnector()
	{
		return new ExchangeConnector();
	}

	public override WorkerBase CreateWorker()
	{
		return new ExchangeBatchImportWorker(this);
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

	public String UserName
	{
		get {
			return this["userName"]; }
		set {
			this["userName"] = value; }
	}

	/// <summary>
	/// Booleans are stored as "1" or "0", and any other stored value, null included, reads as
	/// false.
	/// </summary>
	public bool ExcludeUnRead
	{
		get {
			return this["excludeUnRead"] == "1"; }
		set {
			this["excludeUnRead"] = Convert.ToInt32(value).ToString(); }
	}

	bool IExcludeUnReadOption.ExcludeUnReadSupported
	{
		get {
			return true; }
	}

	/// <summary>
	/// A missing key reads as no cut-off date, and setting null clears the key.
	/// </summary>
	public Nullable<DateTime> CutOffDate
	{
		get {
			String str = this["cutOffDate"];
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

	/// <summary>
	/// Both DeleteCondition and DeleteInMailbox read and write the same "deleteInMailbox" key.
	/// </summary>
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
			// GetValueOrDefault turns an absent value from GetInt32 into 0.
			return GetInt32("timeout").GetValueOrDefault(); }
		set {
			this["timeout"] = value.ToString(); }
	}

	public bool PerformDirectorySync
	{
		get {
			return this["activeDirectorySync"] == "1"; }
		set {
			this["activeDirectorySync"] = Convert.ToInt32(value).ToString(); }
	}

	public override String AutoExcludedSourceFolders
	{
		get {
			return SR.WebDAVAutoExcludedSourceFolders; }
	}

	public bool UserListExclude
	{
		get {
			return this["userListExclude"] == "1"; }
		set {
			this["userListExclude"] = Convert.ToInt32(value).ToString(); }
	}

	public List<String> UserList
	{
		get {
			return userList; }
	}

	protected override void ReadProperties()
	{
		base.ReadProperties();
		// Clearing first keeps repeated reads from duplicating entries, and an absent key leaves
		// the list empty.
		userList.Clear();
		String value;
		if ((value = Properties["userList"]) != null) {
			userList.AddRange(StringHelper.SafeSplit(value, ':'));
		}
	}

	protected override void WriteProperties()
	{
		base.WriteProperties();
		Properties["userList"] = StringHelper.SafeJoin(userList.ToArray(), ':', false);
	}

	public override bool RunOnServerSide
	{
		get {
			return true; }
	}

	bool IConnectionDebugLog.WriteConnectionDebugLog
	{
		get {
			// True when global debug logging is on or when this profile's own flag is set; that
			// flag is copied to every generated profile.
			return DebugLog.Enabled || __ConnectionDebugLogExplicitlyEnabled;
		}
	}

	public override List<ImportProfile> CreateImportProfiles()
	{
		Dictionary<String, String> adUserMap = ProfileHost.UserPrimarySmtpMappingDictByUserName();
		// For a map {a, b, c} and list [b], exclude mode keeps a and c and include mode keeps only
		// b. Removing a name that isn't in the map does nothing.
		if (UserListExclude) {
			foreach (String name in userList) {
				adUserMap.Remove(name);
			}
		} else {
			// Iterates over a copy of the keys, because removing from the dictionary while
			// enumerating it directly would throw.
			foreach (String name in new List<String>(adUserMap.Keys)) {
				if (!userList.Contains(name)) {
					adUserMap.Remove(name);
				}
			}
		}
		List<ImportProfile> importProfiles = new List<ImportProfile>();
		foreach (String username in adUserMap.Keys) {
			String email = adUserMap[username];
			ExchangeImportProfile newprofile = new ExchangeImportProfile(ProfileHost);
			// Each profile is named in the form "user <mailbox>". The mapped address becomes its
			// HttpMailbox and the user name becomes its TargetUserFolder.
			newprofile.Name = String.Format("{0} <{1}>", username, email);
			newprofile.Protocol = Protocol;
			newprofile.Host = Host;
			newprofile.UserName = UserName;
			newprofile.Password = Password;
			newprofile.HttpMailbox = email;
			newprofile.ExcludeUnRead = ExcludeUnRead;
			newprofile.CutOffDate = CutOffDate;
			newprofile.CutOffDateVariable = CutOffDateVariable;
			newprofile.DeleteInMailbox = DeleteInMailbox;
			newprofile.Timeout = Timeout;
			newprofile.IgnoreSSLPolicyErrors = IgnoreSSLPolicyErrors;
			newprofile.DisableAutoExcludeSourceFolders = DisableAutoExcludeSourceFolders;
			// Clear comes before AddRange so the child's folder lists end up equal to the batch
			// lists, whatever defaults the child started with.
			newprofile.IncludeSourceFolders.Clear();
			newprofile.IncludeSourceFolders.AddRange(IncludeSourceFolders);
			newprofile.ExcludeSourceFolders.Clear();
			newprofile.ExcludeSourceFolders.AddRange(ExcludeSourceFolders);
			newprofile.Owner = Owner;
			newprofile.TargetUserFolder = username;
			// A child gets a new manual server-side execution only when the batch has one; the
			// batch's own execution object is not shared.
			if (ServerSideExecution != null) {
				newprofile.ServerSideExecution = ServerSideExecutionFactory.CreateManual();
			}
			newprofile.__ConnectionDebugLogExplicitlyEnabled = __ConnectionDebugLogExplicitlyEnabled;
			importProfiles.Add(newprofile);
		}
		return importProfiles;
	}

	public override String GetDisplayName()
	{
		return SR.DisplayNameMulti;
	}

	public bool OutboundConnectionSecure
	{
		get {
			// Counts as secure only when ProtocolHelper calls the protocol secure and SSL policy
			// errors are not ignored.
			return ProtocolHelper.IsSecureProtocol(Protocol) && !IgnoreSSLPolicyErrors;
		}
	}
}
