/*
 * Implements the server's update-setting, status-report, retention-policy, archive-state,
 * password, credential and OpenID Connect logon operations, each opening a DatabaseHandle in a
 * using block for the length of the call. Retention and password operations call LoadSettings
 * before reading settings through uke, and SetRetentionPolicies calls ReloadSettings after writing
 * so later reads see the new policies. ProcessRetentionPolicies snapshots the loaded policies and
 * checks archive state through GetRetentionArchiveState. It then walks the search indexes grouped
 * by file group, finds matching messages per index and applies the policy to each message,
 * reporting progress through Terminal. The OpenID methods look up the user's authentication kind
 * and either route to internal logon or create an authentication session in ujo, which
 * ToAuthenticationSessionStatus later removes once authenticated.
 */
namespace RalviRio.ServiceFoundation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Newtonsoft.Json;

	using IdentityModel.Client;

	using RalviRio.Common;
	using RalviRio.Common.Communication;
	using RalviRio.Common.Interfaces;
	using RalviRio.Common.IO;
	using RalviRio.Common.Types;
	using RalviRio.Core;
	using RalviRio.Security;
	using RalviRio.ServiceFoundation.Authentication;
	using RalviRio.ServiceFoundation.Contracts;
	using RalviRio.ServiceFoundation.Data;
	using RalviRio.Utilities;

	public sealed partial class RalviRioServiceFoundation :
		IDisposable,
		IServiceFoundation<ServiceSession>,
		IOpenIdAuthentication
	{
		/// <summary>
		/// Only the Server product type may change this setting; other editions get
		/// ServerAccessDeniedException before any privilege check or database access.
		/// </summary>
		void IServiceFoundation<ServiceSession>.SetAutoInstallWebClient(ServiceSession session, bool autoInstall)
		{
			if (ujd.ProductType != ProductType.Server)
			{
				throw new ServerAccessDeniedException();
			}
			session.DemandPrivilege(CanChangeUpdateSettings);
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71084)))
			{
				database.Instance.UpdateCheckSettings.AutoInstallWebClient = autoInstall;
			}
		}

		/// <summary>
		/// Returns null rather than a state when IsUpdateStatusAvailable reports no status, so
		/// callers can tell "unknown" apart from a real UpdateState.
		/// </summary>
		UpdateState? IServiceFoundation<ServiceSession>.GetWebClientUpdateState(ServiceSession session)
		{
			if (ujd.ProductType != ProductType.Server)
			{
				throw new ServerAccessDeniedException();
			}
			session.DemandPrivilege(CanReadUpdateState);
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71125)))
			{
				if (!database.Instance.IsUpdateStatusAvailable(true))
				{
					return null;
				}
				return database.Instance.UpdateStatusWebClient.State;
			}
		}

		WebClientUpdateInfo IServiceFoundation<ServiceSession>.GetWebClientUpdateInfo(ServiceSession session)
		{
			if (ujd.ProductType != ProductType.Server)
			{
				throw new ServerAccessDeniedException();
			}
			session.DemandPrivilege(CanReadUpdateInfo);
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71158)))
			{
				return database.Instance.GetWebClientUpdateInfo();
			}
		}

		/// <summary>
		/// Input is validated in order (range, recipients, address format, SMTP settings), so the
		/// cheapest checks fail before the database is opened or statistics are gathered.
		/// </summary>
		void IServiceFoundation<ServiceSession>.SendStatusReport(ServiceSession session, DateRangeType? dateRange, string[] recipients, MSTimeZoneInfo timeZoneInfo)
		{
			// The range must be given and be one of DateRangeTypes.StatusReportRanges; IndexOf
			// returning -1 means it is not in that list.
			if (!dateRange.HasValue || ArrayUtilities.IndexOf(DateRangeTypes.StatusReportRanges, dateRange.Value) == -1)
			{
				throw new ArgumentOutOfRangeException(ServerResources.StatusReportErrorInvalidTimespan, StringTable.Get(148514));
			}
			if (recipients == null || recipients.Length == 0)
			{
				throw new ArgumentNullException(ServerResources.StatusReportErrorNoRecipientsProvided, StringTable.Get(148527));
			}
			// Addresses are normalized before Distinct, so two spellings that normalize to the
			// same address receive one report; validity is then checked on the normalized forms.
			recipients = recipients.Select(NormalizeEmailAddress).Distinct().ToArray();
			if (recipients.Any(IsInvalidEmailAddress))
			{
				throw new ArgumentOutOfRangeException(ServerResources.StatusReportErrorInvalidEmailAddresses, StringTable.Get(148527));
			}
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71191)))
			{
				string smtpServer = database.Instance.Properties[StringTable.Get(80436)];
				string sender = database.Instance.Properties[StringTable.Get(80634)];
				// Both the SMTP server and the sender come from database properties, and the
				// sender must also pass EmailAddress.IsValid; an incomplete setup fails before any
				// statistics are collected.
				if (string.IsNullOrEmpty(smtpServer) || string.IsNullOrEmpty(sender) || !EmailAddress.IsValid(sender))
				{
					throw new ApplicationException(ServerResources.StatusReportErrorSmtpSettingsIncomplete);
				}
				TimeZoneInfo timeZone = timeZoneInfo.ToTimeZoneInfo();
				DateRange range = new DateRange(dateRange.Value);
				DateRange utcRange = range.ToUtc(timeZone);
				// Goes through the interface to reuse the explicit implementations with the same
				// session, passing default(DateTime) as the date argument.
				ArchiveStatistics statistics = ((IServiceFoundation<ServiceSession>)this).GetArchiveStatistics(session, default(DateTime));
				MSLicenseV3 license = new MSLicenseV3();
				bool licenseFlag;
				license.Load(((IServiceFoundation<ServiceSession>)this).GetLicenseData(session, out licenseFlag));
				int? userCount = null;
				// A user count is only supplied for ServiceProviderEdition; for other editions the
				// report is initialized with null.
				if (ujd.ProductType == ProductType.ServiceProviderEdition)
				{
					int archivedUsers, otherUsers;
					((IServiceFoundation<ServiceSession>)this).GetUserCounts(session, out archivedUsers, out otherUsers);
					userCount = archivedUsers;
				}
				// The display period starts at the UTC range start converted back to local time.
				DateTime from = TimeZoneInfo.ConvertTimeFromUtc(utcRange.FromIncluding, timeZone);
				// The range end is exclusive, so one day is subtracted to get the last included
				// day; for a month range ending exclusively on the 1st of the next month this
				// yields the month's last day.
				DateTime to = utcRange.ToExcluding.AddDays(-1d);
				// If that last day is still in the future it is clamped to today's UTC date, so a
				// report for the current period never shows a date after today.
				if (DateTime.UtcNow < to)
				{
					to = DateTime.UtcNow.Date;
				}
				to = TimeZoneInfo.ConvertTimeFromUtc(to, timeZone);
				// When start and end dates are equal only one date is shown; otherwise the start
				// date, separator and end date are joined.
				string period = string.Concat(from.ToShortDateString(), from != to ? string.Concat(StringTable.Get(14737), DateRange.GetSeparator(), StringTable.Get(14737), to.ToShortDateString()) : StringTable.Get(2790));
				// Statistics are queried with the UTC range while the period text uses local
				// dates.
				ArchivedMessageStatistics messageStatistics = database.Instance.GetArchivedMessageStatistics(utcRange, null, null);
				JobResultStatistics jobStatistics = database.Instance.GetJobResultStatistics(utcRange, null);
				StatusReport report = new StatusReport();
				report.Initialize(period, statistics, license, messageStatistics, jobStatistics, timeZone, userCount);
				// The same initialized report is sent once per distinct recipient; an exception
				// from one Send stops the loop, so later recipients receive nothing.
				foreach (string recipient in recipients)
				{
					report.Send(database, recipient);
				}
			}
		}

		RetentionPolicies IServiceFoundation<ServiceSession>.GetRetentionPolicies(ServiceSession session)
		{
			// LoadSettings runs first so the returned policies reflect the current stored
			// settings.
			session.DemandPrivilege(CanReadRetentionPolicies);
			LoadSettings();
			return uke.RetentionPolicies;
		}

		void IServiceFoundation<ServiceSession>.SetRetentionPolicies(ServiceSession session, RetentionPolicies policies)
		{
			session.DemandPrivilege(CanChangeRetentionPolicies);
			// Validate runs before Normalize and before the database is opened, so invalid input
			// changes nothing.
			policies.Validate();
			policies.Normalize();
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71245)))
			{
				string previousPolicies;
				// Reading the previous policies and writing the new ones inside the same lock on
				// ukg keeps the audited "previous" value equal to what was actually replaced by
				// this call.
				lock (ukg)
				{
					previousPolicies = JsonConvert.SerializeObject(database.Instance.GetRetentionPolicies());
					database.Instance.SetRetentionPolicies(policies);
				}
				if (IsAuditEventEnabled(session, AuditEventType.RetentionPoliciesUpdate))
				{
					// When the previous serialization equals one specific table string, a
					// different table string is logged in its place; otherwise the old and new
					// policies are logged as JSON.
					WriteAuditEvent(session, AuditEventType.RetentionPoliciesUpdate, new object[] { StringTable.Get(143363), StringTable.Get(148544), StringTable.Get(143368), previousPolicies == StringTable.Get(123340) ? StringTable.Get(148585) : previousPolicies, StringTable.Get(143394), JsonConvert.SerializeObject(policies) });
				}
				// Without this reload, later LoadSettings calls would keep returning the policies
				// held before the write.
				ReloadSettings();
			}
		}

		/// <summary>
		/// Requires both the retention-processing and message-deletion privileges. Terminal is
		/// opened before the try, and the finally block always writes the deleted count, sets
		/// progress to 100 and closes it, including on early returns and cancellation.
		/// </summary>
		void IServiceFoundation<ServiceSession>.ProcessRetentionPolicies(ServiceSession session, Guid terminalId)
		{
			session.DemandPrivilege(CanProcessRetentionPolicies);
			session.DemandPrivilege(CanDeleteMessages);
			int deletedCount = 0;
			Terminal.Open(terminalId);
			try
			{
				Terminal.SetProgress(0);
				LoadSettings();
				// A global legal hold stops processing before any policy is examined or any
				// message deleted.
				if (uke.GlobalLegalHoldEnabled)
				{
					Terminal.WriteLine(StringTable.Get(148598));
					return;
				}
				if (uke.RetentionPolicies == null || uke.RetentionPolicies.Count == 0)
				{
					Terminal.WriteLine(StringTable.Get(148639));
					return;
				}
				// Processing continues only if at least one policy passes IsActivePolicy.
				if (!uke.RetentionPolicies.Any(IsActivePolicy))
				{
					Terminal.WriteLine(StringTable.Get(148688));
					return;
				}
				// With writeToTerminal true, any archive problems are written to the terminal by
				// the check itself, so this branch only returns.
				if (GetRetentionArchiveState(uke.RetentionPolicies, true) != RetentionArchiveProblems.None)
				{
					return;
				}
				// Works on a clone so the loop uses one fixed set of policies even if settings are
				// reloaded while it runs.
				RetentionPolicies policies = uke.RetentionPolicies.Clone();
				List<IndexInfo> indexes;
				FileGroupInfoCollection fileGroups;
				using (DatabaseHandle database = OpenDatabase(StringTable.Get(148757)))
				{
					if (IsAuditEventEnabled(session, AuditEventType.RetentionPoliciesProcessStart))
					{
						WriteAuditEvent(session, AuditEventType.RetentionPoliciesProcessStart, database, new object[] { StringTable.Get(148798), policies.ToDisplayString(false) });
					}
					// Ordering by file group ID first keeps all indexes of one file group
					// together, which the header logic in the loop relies on to print each file
					// group header once.
					indexes = database.Instance.GetSearchIndexes().OrderBy(GetIndexFileGroupId).ThenBy(GetIndexSortName).ToList();
					fileGroups = database.Instance.GetFileGroups(false);
				}
				Terminal.CheckCancellation();
				Terminal.WriteLine(StringTable.Get(148823));
				Terminal.WriteLine(policies.ToDisplayString(true));
				Terminal.WriteLine(StringTable.Get(2790));
				if (indexes == null || indexes.Count == 0)
				{
					Terminal.WriteLine(StringTable.Get(148856));
					return;
				}
				Terminal.WriteLine(string.Format(StringTable.Get(148905), indexes.Count));
				int step = 0;
				// Each index takes two progress steps, one for finding messages and one for
				// deleting them; with 3 indexes stepCount is 6.
				int stepCount = indexes.Count * 2;
				// Starts at -1 so the first index prints a file group header, as long as its ID is
				// not -1.
				int currentFileGroupId = -1;
				foreach (IndexInfo index in indexes)
				{
					Terminal.SetProgress(ProgressScale.Default.GetPercent(step, stepCount));
					if (currentFileGroupId != index.FileGroupID)
					{
						currentFileGroupId = index.FileGroupID;
						// Falls back to an empty name when no file group with that ID was loaded.
						string fileGroupName = fileGroups.FirstOrDefault(fileGroup => fileGroup.FileGroupID == currentFileGroupId)?.Name ?? string.Empty;
						Terminal.WriteLine(StringTable.Get(2790));
						Terminal.WriteLine(string.Format(StringTable.Get(148962), fileGroupName, currentFileGroupId));
						Terminal.WriteLine(StringTable.Get(2790));
					}
					Terminal.WriteLine(StringTable.Get(149011) + index.FolderFullName + StringTable.Get(149048) + index.FileName + StringTable.Get(16343));
					Dictionary<long, RetentionPolicy> messages;
					// A short-lived handle is opened per index, and another per message below,
					// rather than one handle for the whole run.
					using (DatabaseHandle indexDatabase = OpenDatabase(StringTable.Get(149053)))
					{
						indexDatabase.Instance.FindMessagesForRetention(policies, index.FileGroupID, index.SearchIndexID, out messages);
					}
					// Cancellation is checked between finding and deleting, so a cancel here
					// deletes nothing from this index.
					Terminal.CheckCancellation();
					step++;
					if (messages.Count > 0)
					{
						Terminal.WriteLine(string.Format(StringTable.Get(149098), messages.Count));
						// The deletion progress for this index is a sub-scale taken at the already
						// incremented step, the second of the index's two steps.
						ProgressScale indexScale = ProgressScale.Default.GetSubScale(step, stepCount);
						int processed = 0;
						// The finally reports how many messages of this index were processed even
						// when cancellation or a failure ends the loop early.
						try
						{
							foreach (KeyValuePair<long, RetentionPolicy> message in messages)
							{
								Terminal.SetProgress(indexScale.GetPercent(processed, messages.Count));
								using (DatabaseHandle messageDatabase = OpenDatabase(StringTable.Get(149139)))
								{
									// Both counters advance only after ApplyRetentionPolicy
									// returns, so a message whose processing throws is not counted
									// as deleted.
									ApplyRetentionPolicy(messageDatabase, session, index.FileGroupID, message.Key, StringTable.Get(149192), message.Value, true);
									deletedCount++;
									processed++;
								}
								Terminal.CheckCancellation();
							}
						}
						finally
						{
							Terminal.WriteLine(string.Format(StringTable.Get(149257), processed));
						}
					}
					else
					{
						Terminal.WriteLine(StringTable.Get(149294));
					}
					step++;
				}
				Terminal.WriteLine(StringTable.Get(149335));
			}
			finally
			{
				Terminal.WriteLine(StringTable.Get(2790));
				Terminal.WriteLine(string.Format(StringTable.Get(149348), deletedCount));
				Terminal.SetProgress(100);
				Terminal.Flush();
				Terminal.Close(true);
			}
		}

		/// <summary>
		/// All three out values are nulled first, so every early return yields three nulls. If no
		/// policy is effective, nothing is looked up; archive problems raise a UserErrorException
		/// whose text depends on whether the caller is an archive admin.
		/// </summary>
		void IServiceFoundation<ServiceSession>.GetRetentionPolicies(ServiceSession session, int fileGroupId, long messageId, out RetentionPolicy firstPolicy, out RetentionPolicy secondPolicy, out RetentionPolicy thirdPolicy)
		{
			firstPolicy = null;
			secondPolicy = null;
			thirdPolicy = null;
			session.DemandPrivilege(CanReadMessageRetention);
			LoadSettings();
			if (uke.RetentionPolicies == null || uke.RetentionPolicies.Count == 0 || !uke.RetentionPolicies.Any(IsEffectivePolicy))
			{
				return;
			}
			RetentionArchiveProblems problems;
			if ((problems = GetRetentionArchiveState(uke.RetentionPolicies, true)) != RetentionArchiveProblems.None)
			{
				throw new UserErrorException(GetRetentionArchiveStateMessage(session, problems), ApiErrorCode.InvalidArchiveStateForProcessingRetentionPolicies);
			}
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71307)))
			{
				database.Instance.GetApplicableRetentionPolicies(uke.RetentionPolicies, fileGroupId, messageId, out firstPolicy, out secondPolicy, out thirdPolicy);
			}
		}

		/// <summary>
		/// Uses writeToTerminal false, so only the problem flags are returned and nothing is
		/// printed.
		/// </summary>
		RetentionArchiveProblems IServiceFoundation<ServiceSession>.GetRetentionArchiveState(ServiceSession session)
		{
			session.DemandPrivilege(CanReadRetentionArchiveState);
			LoadSettings();
			return GetRetentionArchiveState(uke.RetentionPolicies, false);
		}

		/// <summary>
		/// Each check is independent and ORs its own flag, so several problems combine; one
		/// disabled and one read-only store give ArchiveStoreDisabled | ArchiveStoreReadOnly. With
		/// no file groups only NoArchiveStores can come from the store checks, since each Any is
		/// false.
		/// </summary>
		private RetentionArchiveProblems GetRetentionArchiveState(RetentionPolicies policies, FileGroupInfoCollection fileGroups, SearchIndexInfoCollection indexes, bool writeToTerminal = false)
		{
			bool problemReported = false;
			RetentionArchiveProblems problems = RetentionArchiveProblems.None;
			if (fileGroups.Count == 0)
			{
				// problemReported is passed by ref so ReportArchiveStateProblem can record that
				// something was reported.
				ReportArchiveStateProblem(StringTable.Get(149393), writeToTerminal, ref problemReported);
				problems |= RetentionArchiveProblems.NoArchiveStores;
			}
			if (fileGroups.Any(IsArchiveStoreDisabled))
			{
				ReportArchiveStateProblem(StringTable.Get(149446), writeToTerminal, ref problemReported);
				problems |= RetentionArchiveProblems.ArchiveStoreDisabled;
			}
			if (fileGroups.Any(IsArchiveStoreReadOnly))
			{
				ReportArchiveStateProblem(StringTable.Get(149515), writeToTerminal, ref problemReported);
				problems |= RetentionArchiveProblems.ArchiveStoreReadOnly;
			}
			if (fileGroups.Any(IsArchiveStoreUnavailable))
			{
				ReportArchiveStateProblem(StringTable.Get(149592), writeToTerminal, ref problemReported);
				problems |= RetentionArchiveProblems.ArchiveStoreUnavailable;
			}
			if (fileGroups.Any(IsArchiveStoreUpgradeRequired))
			{
				ReportArchiveStateProblem(StringTable.Get(149665), writeToTerminal, ref problemReported);
				problems |= RetentionArchiveProblems.ArchiveStoreUpgradeRequired;
			}
			List<IndexInfo> invalidIndexes = indexes.Where(IsIndexInvalid).ToList();
			if (invalidIndexes.Count > 0)
			{
				problems |= RetentionArchiveProblems.SearchIndexesInvalid;
				// The per-index listing is written only when writeToTerminal is set and no earlier
				// problem was reported; the flag is set either way.
				if (!problemReported & writeToTerminal)
				{
					Terminal.WriteLine(StringTable.Get(149746));
					foreach (IndexInfo index in invalidIndexes)
					{
						Terminal.WriteLine(string.Format(StringTable.Get(149815), index.SearchIndexID, index.FileGroupID));
					}
				}
			}
			// A null policy collection skips the policy check, leaving only store and index flags.
			if (policies != null)
			{
				IEnumerable<RetentionPolicy> invalidPolicies = policies.Where(IsPolicyInvalid);
				if ((invalidPolicies != null ? invalidPolicies.Count() : 0) > 0)
				{
					problems |= RetentionArchiveProblems.RetentionPoliciesInvalid;
					// Invalid policy names are listed under the same conditions as invalid
					// indexes.
					if (!problemReported & writeToTerminal)
					{
						Terminal.WriteLine(StringTable.Get(149880));
						foreach (RetentionPolicy policy in invalidPolicies)
						{
							Terminal.WriteLine(string.Concat(StringTable.Get(149981), policy.Name, StringTable.Get(150038)));
						}
					}
				}
			}
			return problems;
		}

		/// <summary>
		/// Loads the file groups and search indexes from a fresh handle and delegates to the
		/// overload that does the checks.
		/// </summary>
		private RetentionArchiveProblems GetRetentionArchiveState(RetentionPolicies policies, bool writeToTerminal = false)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(150059)))
			{
				FileGroupInfoCollection fileGroups = database.Instance.GetFileGroups(false);
				SearchIndexInfoCollection indexes = database.Instance.GetSearchIndexes();
				return GetRetentionArchiveState(policies, fileGroups, indexes, writeToTerminal);
			}
		}

		/// <summary>
		/// Archive admins get the generic text followed by one line per problem description, each
		/// with the same table-string prefix; other users only get a message to contact an
		/// administrator.
		/// </summary>
		private string GetRetentionArchiveStateMessage(ServiceSession session, RetentionArchiveProblems problems)
		{
			string message;
			if (((IUserPrivileges)session).IsArchiveAdmin)
			{
				message = ServerResources.RetentionPolicyInvalidArchiveState + Environment.NewLine + Environment.NewLine + StringTable.Get(150092) + string.Join(Environment.NewLine + StringTable.Get(150092), RetentionArchiveProblemDescriptions.Describe(problems));
			}
			else
			{
				message = ServerResources.RetentionPolicyInvalidArchiveStateContactAdmin;
			}
			return message;
		}

		/// <summary>
		/// On Server the check is skipped when the password policy is disabled in settings; every
		/// other product type always enforces it.
		/// </summary>
		private void ValidatePasswordComplexity(string userName, string password)
		{
			if (ujd.ProductType == ProductType.Server)
			{
				LoadSettings();
				if (!uke.PasswordPolicyEnabled)
				{
					return;
				}
			}
			PasswordPolicy.CheckResult result = PasswordPolicy.Check(userName, password);
			// TooShort is tested first so it wins when the result carries several failure flags;
			// any other result than Ok is reported as too simple.
			if (EnumUtilities.HasFlag(result, PasswordPolicy.CheckResult.TooShort))
			{
				throw new UserErrorException(ServerResources.ChangePwdNewTooShort(PasswordPolicy.MinimumLength), ApiErrorCode.PasswordTooShort);
			}
			if (result != PasswordPolicy.CheckResult.Ok)
			{
				throw new UserErrorException(ServerResources.ChangePwdNewTooSimple, ApiErrorCode.PasswordTooSimple);
			}
		}

		/// <summary>
		/// The session is not used; validation depends only on the user name and password.
		/// </summary>
		void IServiceFoundation<ServiceSession>.ValidatePassword(ServiceSession session, string userName, string password)
		{
			ValidatePasswordComplexity(userName, password);
		}

		CredentialList IServiceFoundation<ServiceSession>.GetCredentials(ServiceSession session)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71393)))
			{
				return database.Instance.GetCredentials();
			}
		}

		Credential IServiceFoundation<ServiceSession>.GetCredential(ServiceSession session, long credentialId)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71414)))
			{
				return database.Instance.GetCredential(credentialId);
			}
		}

		/// <summary>
		/// The audit event is written after the add, so it records the credential ID from the
		/// returned credential.
		/// </summary>
		Credential IServiceFoundation<ServiceSession>.AddCredential(ServiceSession session, Credential credential)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71435)))
			{
				credential = database.Instance.AddCredential(credential);
				if (IsAuditEventEnabled(session, AuditEventType.CredentialsAdd))
				{
					WriteAuditEvent(session, AuditEventType.CredentialsAdd, new object[] { StringTable.Get(150101), credential.CredentialId, StringTable.Get(150118), credential.Type.ToString(), StringTable.Get(74647), credential.Description });
				}
				return credential;
			}
		}

		/// <summary>
		/// Only the credential ID is audited; the secret itself is not written to the audit event.
		/// </summary>
		void IServiceFoundation<ServiceSession>.SetCredentialSecret(ServiceSession session, long credentialId, string secret)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71456)))
			{
				database.Instance.SetCredentialSecret(credentialId, secret);
				if (IsAuditEventEnabled(session, AuditEventType.CredentialsChange))
				{
					WriteAuditEvent(session, AuditEventType.CredentialsChange, new object[] { StringTable.Get(150101), credentialId });
				}
			}
		}

		void IServiceFoundation<ServiceSession>.SetCredentialData(ServiceSession session, long credentialId, CredentialData data)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71493)))
			{
				database.Instance.SetCredentialData(credentialId, data);
				if (IsAuditEventEnabled(session, AuditEventType.CredentialsChange))
				{
					WriteAuditEvent(session, AuditEventType.CredentialsChange, new object[] { StringTable.Get(150101), credentialId });
				}
			}
		}

		void IServiceFoundation<ServiceSession>.DeleteCredential(ServiceSession session, long credentialId)
		{
			using (DatabaseHandle database = OpenDatabase(StringTable.Get(71526)))
			{
				database.Instance.DeleteCredential(credentialId);
				if (IsAuditEventEnabled(session, AuditEventType.CredentialsDelete))
				{
					WriteAuditEvent(session, AuditEventType.CredentialsDelete, new object[] { StringTable.Get(150101), credentialId });
				}
			}
		}

		/// <summary>
		/// An authenticated session is removed from ujo before its session ID and user name are
		/// returned; any other state returns only the state and OpenID error and leaves the session
		/// in place.
		/// </summary>
		private AuthenticationSessionStatus ToAuthenticationSessionStatus(AuthenticationSession session)
		{
			if (session.State == AuthenticationSessionState.OpenIDAuthenticated)
			{
				ujo.Remove(session.SessionId);
				return new AuthenticationSessionStatus { State = AuthenticationSessionState.OpenIDAuthenticated, SessionID = session.RalviRioSessionId, UserName = session.Username };
			}
			return new AuthenticationSessionStatus { State = session.State, OpenIDError = session.OpenIDError };
		}

		/// <summary>
		/// Home editions are rejected and the user name is guarded outside the try, so those
		/// failures propagate instead of becoming a Failed result. The name is lowercased before
		/// lookup.
		/// </summary>
		LogonStartResult IOpenIdAuthentication.StartLogon(ClientConnection connection, LogonStartRequest request)
		{
			if (ProductInfo.ProductType == ProductType.Home)
			{
				throw new InvalidOperationException(StringTable.Get(146612));
			}
			Guard.NotNullOrEmpty(request.Username, StringTable.Get(150139));
			try
			{
				using (DatabaseHandle database = OpenDatabase(StringTable.Get(4655)))
				{
					string userName = request.Username.ToLowerInvariant();
					UserInfo user = null;
					// A failed user lookup returns an internal-logon result instead of an error.
					try
					{
						user = database.Instance.GetUserInfo(userName, false, false);
					}
					catch (Exception)
					{
						DebugLog.WriteLine(StringTable.Get(150152) + userName + StringTable.Get(150173));
						return LogonStartResult.Internal(userName);
					}
					switch (user.Auth)
					{
						case UserAuth.Integrated:
							DebugLog.WriteLine(StringTable.Get(150254) + userName + StringTable.Get(150263));
							return LogonStartResult.Internal(userName);
						case UserAuth.DirectoryServices:
							string authority, clientId, authorizationUrl;
							// Directory-services users go through OpenID only when its settings
							// are available; otherwise they fall back to internal logon.
							if (TryGetOpenIdSettings(database, out authority, out clientId, out authorizationUrl))
							{
								DebugLog.WriteLine(StringTable.Get(150328) + userName + StringTable.Get(150385));
								DiscoveryDocumentResponse discovery;
								string error;
								// A failed discovery of the authority is returned as a Failed
								// result carrying the discovery error.
								if (!TryDiscover(authority, out discovery, out error))
								{
									return LogonStartResult.Failed(new UserErrorException(error, ApiErrorCode.OpenIdDiscoveryFailed));
								}
								AuthenticationSession authenticationSession = ujo.Create(connection, userName, request.ClientCulture, request.ClientUICulture, request.UserAgent, request.MachineName, discovery, clientId, request.WebAppRedirectUrl, false);
								OpenIdState state = new OpenIdState { SessionId = authenticationSession.SessionId, ClientUICulture = authenticationSession.ClientUICulture, Context = request.SessionContext };
								// The serialized state, which carries the new session's ID, is
								// appended to the authorization URL after a fixed table string.
								authorizationUrl = authorizationUrl + StringTable.Get(146669) + state.Serialize();
								return LogonStartResult.OpenIdRedirect(state, authenticationSession.ValidUntil, userName, authorizationUrl);
							}
							DebugLog.WriteLine(StringTable.Get(150328) + userName + StringTable.Get(150410));
							return LogonStartResult.Internal(userName);
						// Unknown authentication kinds throw, and the outer catch turns that into
						// a logged Failed result.
						default:
							throw new InvalidOperationException(StringTable.Get(150459));
					}
				}
			}
			catch (Exception exception)
			{
				DebugLog.WriteException(StringTable.Get(150524), exception, StringTable.Get(4655), 7316);
				return LogonStartResult.Failed(exception);
			}
		}

		/// <summary>
		/// An unknown session ID yields NotFound rather than an exception.
		/// </summary>
		AuthenticationSessionStatus IOpenIdAuthentication.GetAuthenticationSessionStatus(MSBinaryString sessionId)
		{
			if (ujd.ProductType == ProductType.Home)
			{
				throw new InvalidOperationException(StringTable.Get(146612));
			}
			AuthenticationSession session;
			if (!ujo.TryGet(sessionId, out session))
			{
				return new AuthenticationSessionStatus { State = AuthenticationSessionState.NotFound };
			}
			return ToAuthenticationSessionStatus(session);
		}

		/// <summary>
		/// Makes the same decision as StartLogon without creating a session: lookup failures and
		/// any caught exception give None, integrated users or missing OpenID settings give
		/// Internal.
		/// </summary>
		AuthenticationSessionType IOpenIdAuthentication.GetAuthenticationSessionType(string userName)
		{
			if (ProductInfo.ProductType == ProductType.Home)
			{
				throw new InvalidOperationException(StringTable.Get(146612));
			}
			Guard.NotNullOrEmpty(userName, StringTable.Get(136293));
			try
			{
				using (DatabaseHandle database = OpenDatabase(StringTable.Get(4949)))
				{
					userName = userName.ToLowerInvariant();
					UserInfo user = null;
					try
					{
						user = database.Instance.GetUserInfo(userName, false, false);
					}
					catch
					{
						return AuthenticationSessionType.None;
					}
					switch (user.Auth)
					{
						case UserAuth.Integrated:
							return AuthenticationSessionType.Internal;
						case UserAuth.DirectoryServices:
							string authority, clientId, authorizationUrl;
							if (TryGetOpenIdSettings(database, out authority, out clientId, out authorizationUrl))
							{
								return AuthenticationSessionType.OpenIDConnect;
							}
							return AuthenticationSessionType.Internal;
						default:
							throw new InvalidOperationException(StringTable.Get(150459));
					}
				}
			}
			catch (Exception exception)
			{
				DebugLog.WriteException(StringTable.Get(150524), exception, StringTable.Get(4949), 7373);
				return AuthenticationSessionType.None;
			}
		}
	}
}
