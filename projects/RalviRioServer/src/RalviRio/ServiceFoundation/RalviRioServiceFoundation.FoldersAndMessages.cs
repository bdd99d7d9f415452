/*
 * Serves the archive service's business-logic and dashboard calls for preferences, statistics,
 * folder maintenance, message deletion and moves, searches, and long-running operations whose
 * progress is tracked through Terminal. Most methods first check the caller's privileges on the
 * session. They then borrow a storage instance from GetRalviRio in a using block, so the lease
 * ends with the call. Long-running calls register their operation ID with Terminal, report
 * percentages, and call EndPercent in a finally block, so GetTerminalControlStatus pollers see an
 * end even when the work throws. Compliance-setting changes, folder and message moves, and
 * deletions write an audit event only when HasAuditEvent reports that type enabled.
 */
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RalviRio.ServiceFoundation
{
	public sealed partial class RalviRioServiceFoundation : IDisposable, IBusinessLogic<SessionContext>, IDashboard
	{
		/// <summary>
		/// Reads a stored property by name. The privilege it demands depends on the name.
		/// </summary>
		string IBusinessLogic<SessionContext>.GetUserPreference(SessionContext aOriginSession, string aPreference)
		{
			Argument.CheckPropertyName(aPreference, "Str.arg");

			// The checks are tried in order. A name listed in uka needs only user rights, even if
			// it also starts with "Compliance". A name starting with "Compliance" in any case
			// needs a compliance officer. Every other name needs at least read-only admin.
			if (Array.IndexOf(uka, aPreference) >= 0)
				aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);
			else if (aPreference.StartsWith("Compliance", StringComparison.InvariantCultureIgnoreCase))
				aOriginSession.Check(IUserPrivilegesExtensions.IsComplianceOfficer);
			else
				aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			using (var ralviRio = GetRalviRio("GetUserPreference"))
				return ralviRio.Instance.Properties.GetValue(aPreference);
		}

		/// <summary>
		/// Writing a property needs admin rights, or compliance-officer rights for names starting
		/// with "Compliance". Only names with the "Compliance." prefix, including the dot, are
		/// audited and trigger a storage-change notification. A name like "ComplianceX" still needs
		/// a compliance officer but gets neither.
		/// </summary>
		void IBusinessLogic<SessionContext>.SetUserPreference(SessionContext aOriginSession, string aPreference, string aValue, string aTimestamp)
		{
			Argument.CheckPropertyName(aPreference, "Str.arg");

			if (aPreference.StartsWith("Compliance", StringComparison.InvariantCultureIgnoreCase))
				aOriginSession.Check(IUserPrivilegesExtensions.IsComplianceOfficer);
			else
				aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			string oldValue;

			using (var ralviRio = GetRalviRio("SetUserPreference"))
			{
				// The previous value is read under the same lease, before it is overwritten, so
				// the audit record can show both values. A missing old value is logged as
				// "(null)".
				oldValue = ralviRio.Instance.Properties[aPreference];

				ralviRio.Instance.Properties.SetValue(aPreference, aValue);
			}

			if (aPreference.StartsWith("Compliance.", StringComparison.InvariantCultureIgnoreCase))
			{
				if (HasAuditEvent(aOriginSession, AuditEventType.ComplianceChangeSettings))
					WriteAuditEvent(aOriginSession, AuditEventType.ComplianceChangeSettings, "Setting", aPreference.Substring("Compliance.".Length), "OldValue", oldValue ?? "(null)", "NewValue", aValue, "Version", aTimestamp);

				// Runs for every compliance write, whether or not auditing is enabled, and only
				// after the storage lease has been released.
				NotifyStorageChange();
			}
		}

		/// <summary>
		/// Forwards with a null timestamp, so any audit record has a null Version.
		/// </summary>
		void IBusinessLogic<SessionContext>.SetUserPreference(SessionContext aOriginSession, string aPreference, string aValue)
		{
			((IBusinessLogic<SessionContext>)this).SetUserPreference(aOriginSession, aPreference, aValue, null);
		}

		string IBusinessLogic<SessionContext>.GetMachineID(SessionContext aOriginSession)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			return uje;
		}

		/// <summary>
		/// Read-only admins may read this counter, while GetDatabaseStatistics below demands full
		/// admin.
		/// </summary>
		Int64 IBusinessLogic<SessionContext>.GetStorageNumberOfMessages(SessionContext aOriginSession)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			using (var ralviRio = GetRalviRio("__GetStorageNumberOfMessages"))
				return ralviRio.Instance.StatisticsNumberOfMessages;
		}

		void IBusinessLogic<SessionContext>.GetDatabaseStatistics(SessionContext aOriginSession, out Int64 aNumberOfUsers, out Int64 aNumberOfAssignedCUIDs, out Int64 aNumberOfCUIDReferences)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			using (var ralviRio = GetRalviRio("__GetDatabaseStatistics"))
				ralviRio.Instance.GetStatisticsDatabase(out aNumberOfUsers, out aNumberOfAssignedCUIDs, out aNumberOfCUIDReferences);
		}

		/// <summary>
		/// Builds one FolderStat per top-level folder. Entries start from the folders of all
		/// non-Preset users, marked as having a user. Folders found only in storage are then added
		/// with HasCorrespondingUser false. Counts and sizes are summed only on the
		/// GetStatFoldersInternal path.
		/// </summary>
		FolderStatList IBusinessLogic<SessionContext>.GetStatFolders(SessionContext aOriginSession, Guid aOperationID, bool aIncludeImportFolders, int? aUserID)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			// Asking about a single user raises the requirement from read-only admin to full
			// admin.
			if (aUserID != null)
				aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			// Progress from this call and its helpers is reported under aOperationID until
			// EndPercent in the finally block.
			RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);

			try
			{
				Dictionary<string, FolderStat> result;
				Int32[] userIDs;

				using (var ralviRio = GetRalviRio("__GetStatFolders(1)"))
				{
					// ToDictionary uses the default string comparer, which is case-sensitive. It
					// throws if two non-Preset users share the same UserFolder.
					result = ralviRio.Instance.GetUserInfos(false, false)
						.Where(aUser => aUser.AccountType != AccountTypes.Preset)
						.ToDictionary(aUser => aUser.UserFolder, aUser => new FolderStat() { Folder = aUser.UserFolder, HasCorrespondingUser = true });

					// The lease is released after the IDs are taken, so the per-user loop below
					// takes a fresh lease for each user.
					userIDs = (aUserID != null) ? new int[] { (int)aUserID } : ralviRio.Instance.GetFullUserIDs();
				}

				if (aIncludeImportFolders)
					GetStatFoldersInternal(userIDs, result);
				else
					GetStatFoldersUncached(userIDs, result);

				// The loop's last report is below 100. With 4 users it reports 0, 25, 50 and 75,
				// so completion is set explicitly here.
				RalviRio.Common.IO.Terminal.SetPercent(100);

				return new FolderStatList(result.Values);
			}
			finally
			{
				RalviRio.Common.IO.Terminal.EndPercent(true);
			}
		}

		/// <summary>
		/// For each user, reads that user's folder statistics, sorts them, and adds their counts
		/// and sizes onto the entry for each folder's first path segment, creating entries as
		/// needed.
		/// </summary>
		private void GetStatFoldersInternal(Int32[] aUserIDs, Dictionary<string, FolderStat> aStat)
		{
			for (int i = 0; i < aUserIDs.Length; ++i)
			{
				// Uses integer division, so 3 users give 0, 33 and 66. An empty ID array skips the
				// loop, so no division by zero occurs.
				RalviRio.Common.IO.Terminal.SetPercent((i * 100) / aUserIDs.Length);
				RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();

				// Runs once per user, before that user's storage read.
				CheckTimeout();

				var userID = aUserIDs[i];

				DebugLog.Info("Reading folder statistics for user {0}", userID);

				var folderStats = default(FolderStatList);

				// Each user's read holds its own short lease rather than one lease for the whole
				// loop.
				using (var ralviRio = GetRalviRio("__GetStatFolders(2)"))
					folderStats = ralviRio.Instance.GetStatFoldersByUser(userID);

				RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();

				// The case-insensitive sort keeps entries with the same top-level folder next to
				// each other, so acu can be reused across them instead of a dictionary lookup per
				// entry.
				folderStats.Sort((aA, aB) => StringComparer.InvariantCultureIgnoreCase.Compare(aA.Folder, aB.Folder));

				FolderStat	acu = null;

				foreach (var folderStat in folderStats)
				{
					var topLevelFolder = PathEx.SplitPathList(folderStat.Folder)[0];

					// acu is reset for each user. It is looked up again only when the top-level
					// segment changes, compared ordinally.
					if ((acu == null) || (acu.Folder != topLevelFolder))
					{
						// A folder in storage with no matching user folder becomes a new entry.
						// Later users' folders with the same top-level name add onto it.
						if (!aStat.TryGetValue(topLevelFolder, out acu))
						{
							// Existing top level folder with no corresponding user

							acu = new FolderStat();
							acu.Folder = topLevelFolder;
							acu.HasCorrespondingUser = false;

							aStat[topLevelFolder] = acu;
						}
					}

					// Totals accumulate across every user whose folders share this top-level name.
					acu.Count += folderStat.Count;
					acu.Size += folderStat.Size;
				}
			}
		}

		/// <summary>
		/// Adds an entry, with no counts or sizes, for each top-level child of the archive folder
		/// tree that is not already present.
		/// </summary>
		private void GetStatFoldersUncached(Int32[] aUserIDs, Dictionary<string, FolderStat> aStat)
		{
			var archiveFolderTree = default(FolderTreeNode);

			using (var ralviRio = GetRalviRio("__GetStatFoldersUncached"))
				archiveFolderTree = ralviRio.Instance.GetFolders();

			// Children are enumerated only when the tree reports that it has them and that they
			// are available.
			if (archiveFolderTree.HasChildFolders && archiveFolderTree.ChildFoldersAvailable)
				foreach (var childFolder in archiveFolderTree.ChildFolders.Select(aChildFolder => aChildFolder.FolderName))
				{
					// Existing top level folder with no corresponding user

					FolderStat	acu;

					// Entries that already exist, such as those created from users, are left
					// untouched.
					if (!aStat.TryGetValue(childFolder, out acu))
					{
						acu = new FolderStat();
						acu.Folder = childFolder;
						acu.HasCorrespondingUser = false;

						aStat[childFolder] = acu;
					}
				}
		}

		/// <summary>
		/// Returns a snapshot of this process's CPU, I/O, memory and PerformanceMonitor counters.
		/// The Process handle is disposed by the using block.
		/// </summary>
		ProcessStat IBusinessLogic<SessionContext>.GetProcessStatistics(SessionContext aOriginSession)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			using (var process = Process.GetCurrentProcess())
			{
				var diskUsage = DiskUsage.Inquire(process);

				return new ProcessStat()
				{
					ProcessUniqueID= PerformanceMonitor.GetProcessUniqueID(),

					Timestamp=       (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
					TotalProcessorMilliseconds= (long)process.TotalProcessorTime.TotalMilliseconds,

					TotalIOReadBytes=  (long)diskUsage.ReadBytes,
					TotalIOWriteBytes= (long)diskUsage.WriteBytes,
					TotalIOOtherBytes= (long)diskUsage.OtherBytes,

					TotalRemoteProcedureCalls=	PerformanceMonitor.GetTotalRemoteProcedureCalls(),
					TotalMessagesArchived=		PerformanceMonitor.GetTotalMessagesArchived(),
					TotalMessagesChecked=		PerformanceMonitor.GetTotalMessagesChecked(),

					CurrentPrivateMemoryBytes= process.PrivateMemorySize64,
				};
			}
		}

		/// <summary>
		/// Builds the dashboard's warning and error list with no session or privilege check. When
		/// ujh yields no storage instance, the list is returned empty.
		/// </summary>
		FeedbackData IDashboard.GetFeedbackData()
		{
			var storeImpl = new FeedbackData()
			{
				Messages= new MessageList()
			};

			RalviRio.Storage.RalviRio_ ralviRio;

			if (ujh.TryGetTarget(out ralviRio))
			{
				int		numberOfOpenFailed;
				int		numberWriteProtected;
				int		numberNeedsUpgrade;
				bool	searchIndexRebuild;

				// The out arguments go in the order open-failed, needs-upgrade, write-protected,
				// index-rebuild, which differs from the order the locals are declared in.
				ralviRio.GetFileStatsError(out numberOfOpenFailed, out numberNeedsUpgrade, out numberWriteProtected, out searchIndexRebuild);

				// When ujp is set, the safe-mode warning is added first.
				if (ujp)
					storeImpl.Messages.WarningMessage(RalviRioServices.DashboardMsgSafeModeActive, false);

				// A count of 1 uses the singular text, and 3 uses the count-bearing text. The Tag
				// gives clients a fixed key for each message kind, independent of its wording.
				if (numberOfOpenFailed > 0)
					storeImpl.Messages.ErrorMessage((numberOfOpenFailed > 1) ? RalviRioServices.DashboardMsgFileGroupOpenFailed(numberOfOpenFailed) : RalviRioServices.DashboardMsgFileGroupOpenFailedSingular, false).Tag = "OpenFailed";

				if (numberNeedsUpgrade > 0)
					storeImpl.Messages.WarningMessage((numberNeedsUpgrade > 1) ? RalviRioServices.DashboardMsgFileGroupUpgradeNeeded(numberNeedsUpgrade) : RalviRioServices.DashboardMsgFileGroupUpgradeNeededSingular, false).Tag = "NeedsUpgrade";

				if (searchIndexRebuild)
					storeImpl.Messages.ErrorMessage(RalviRioServices.DashboardMsgSearchIndexRebuildNeededUnspecific, false).Tag = "IndexRebuild";

				if (numberWriteProtected > 0)
					storeImpl.Messages.WarningMessage((numberWriteProtected > 1) ? RalviRioServices.DashboardMsgFileGroupWriteProtected(numberWriteProtected) : RalviRioServices.DashboardMsgFileGroupWriteProtectedSingular, false).Tag = "WriteProtected";
			}

			return storeImpl;
		}

		/// <summary>
		/// Needs full admin. The pack runs under the lease.
		/// </summary>
		void IBusinessLogic<SessionContext>.Pack(SessionContext aOriginSession)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			using (var ralviRio = GetRalviRio("__Pack"))
				ralviRio.Instance.Pack();
		}

		/// <summary>
		/// Registers the operation so progress shows under aOperationID, enables retention user
		/// data, and ends progress even if that throws.
		/// </summary>
		void IBusinessLogic<SessionContext>.GrantTerminalControl(SessionContext aOriginSession, Guid aOperationID)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);

			try
			{
				using (var ralviRio = GetRalviRio("__GrantTerminalControl()"))
				{
					ralviRio.Instance.EnableRetentionUserData();
				}
			}
			finally
			{
				RalviRio.Common.IO.Terminal.EndPercent(true);
			}
		}

		void IBusinessLogic<SessionContext>.RequestTerminalControl(SessionContext aOriginSession, Guid aOperationID)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			// The Home edition check runs before the operation is registered, so a rejected call
			// leaves no progress entry.
			if (ujd.ProductType == ProductType.Home)
				throw new InvalidOperationException("This method is unavailable in the Home Edition.");

			RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);

			try
			{
				// Three steps run under one lease in a fixed order: flush retention user data,
				// apply retention settings, then pack. The status message is cleared before each
				// step.
				using (var ralviRio = GetRalviRio("__RequestTerminalControl()"))
				{
					RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();
						ralviRio.Instance.FlushRetentionUserData();

					RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();
						ralviRio.Instance.SetRetentionSettings(1, false);

					RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();
						ralviRio.Instance.Pack();
				}
			}
			finally
			{
				RalviRio.Common.IO.Terminal.EndPercent(true);
			}
		}

		/// <summary>
		/// Only passes the operation ID to Terminal to begin the release.
		/// </summary>
		void IBusinessLogic<SessionContext>.ReleaseTerminalControl(SessionContext aOriginSession, Guid aOperationID)
		{
			RalviRio.Common.IO.Terminal.BeginReleaseTerminalControl(aOperationID);
		}

		void IBusinessLogic<SessionContext>.AbortTerminalControl(SessionContext aOriginSession, Guid aOperationID)
		{
			// Needs full admin before the abort is handed to Terminal.
			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			RalviRio.Common.IO.Terminal.BeginAbortTerminalControl(aOperationID);
		}

		Guid IBusinessLogic<SessionContext>.GetTerminalControlOperationID(SessionContext aOriginSession)
		{
			return RalviRio.Common.IO.Terminal.GetCurrentOperation();
		}

		/// <summary>
		/// Passes the display index and blocking flag straight to Terminal.
		/// </summary>
		MaintenanceJobStatus[] IBusinessLogic<SessionContext>.GetTerminalControlStatus(SessionContext aOriginSession, Guid aOperationID, int aDisplayIndex, bool aBlockingInquiry)
		{
			return RalviRio.Common.IO.Terminal.GetControlStatus(aOperationID, aDisplayIndex, aBlockingInquiry);
		}

		/// <summary>
		/// Drives a demo progress run of 25 steps, 400 ms apart, about 10 s in total. It reports 4,
		/// 8, … up to 100 percent with a "Test #n" status.
		/// </summary>
		void IBusinessLogic<SessionContext>.GetTerminalControlTestProgress(SessionContext aOriginSession, Guid aOperationID)
		{
			RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);

			try
			{
				for (int i = 1; i <= 25; ++i)
				{
					RalviRio.Common.IO.Terminal.ClearCurrentStatusMessage();

					RalviRio.Common.IO.Terminal.SetPercent((100 * i) / 25);
					RalviRio.Common.IO.Terminal.SetCurrentStatusMessage("Test #" + i.ToString());

					System.Threading.Thread.Sleep(400);
				}
			}
			finally
			{
				RalviRio.Common.IO.Terminal.EndPercent(true);
			}
		}

		void IBusinessLogic<SessionContext>.RebuildFolderStatistics(SessionContext aOriginSession, string aFolder)
		{
			Argument.CheckFolder(aFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			using (var ralviRio = GetRalviRio("__FixIDXVersion"))
			{
				// The rights depend on the target. A null folder needs full admin, and a named
				// folder needs access rights to it, checked against the live storage instance.
				if (aFolder == null)
					aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);
				else
					aOriginSession.Check(aPrivileges => aPrivileges.MayAccessFolder(ralviRio.Instance, aFolder));

				ralviRio.Instance.RebuildFolder(aFolder, FolderRebuildMode.Statistics);
			}
		}

		void IBusinessLogic<SessionContext>.RebuildFolderStructure(SessionContext aOriginSession, string aFolder)
		{
			// CheckOptionalFolder lets a null folder through, and full admin is always required.
			Argument.CheckOptionalFolder(aFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAdmin);

			using (var ralviRio = GetRalviRio("RebuildFolderStructure"))
			{
				ralviRio.Instance.RebuildFolder(aFolder, FolderRebuildMode.Structure);
			}
		}

		void IBusinessLogic<SessionContext>.DeleteFolder(SessionContext aOriginSession, string aFolder)
		{
			Argument.CheckFolder(aFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			using (var ralviRio = GetRalviRio("DeleteFolder"))
			{
				// MayDeleteFolder needs the storage instance, so this check runs inside the lease.
				aOriginSession.Check(aPrivileges => aPrivileges.MayDeleteFolder(ralviRio.Instance, aFolder));

				ralviRio.Instance.DeleteFolder(aFolder);
			}
		}

		/// <summary>
		/// Returns the folder tree. A named user folder needs access rights to that folder.
		/// </summary>
		FolderTreeNode IBusinessLogic<SessionContext>.GetFolderTree(SessionContext aOriginSession, string aUserFolder, int aFilterMode, bool aForceRecalculate, bool allowImportFolders)
		{
			Argument.CheckOptionalFolder(aUserFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			var filterMode = aFilterMode;
			var forceRecalculate = aForceRecalculate;

			using (var ralviRio = GetRalviRio("GetFolderTree"))
			{
				if (aUserFolder != null)
				{
					aOriginSession.Check(aPrivileges => aPrivileges.MayAccessFolder(ralviRio.Instance, aUserFolder));
				}
				else if (aOriginSession.Session.UserIsAdmin && forceRecalculate && HasPermissionToRetrieveMergedFolderTree(aOriginSession) && allowImportFolders)
				{
					filterMode= 1;
					forceRecalculate= false;
				}

				return ralviRio.Instance.GetFolderTree(aOriginSession.Session.UserName, aUserFolder, filterMode, forceRecalculate);
			}
		}

		FolderTreeNode IBusinessLogic<SessionContext>.GetFolderTree(SessionContext aOriginSession, string aUserFolder, int aFilterMode, bool aForceRecalculate)
		{
			// Forwards with allowImportFolders false, so the filter-mode override above never
			// applies through this overload.
			return ((IBusinessLogic<SessionContext>)this).GetFolderTree(aOriginSession, aUserFolder, aFilterMode, aForceRecalculate, false);
		}

		bool IBusinessLogic<SessionContext>.TestFolderForSubFolders(SessionContext aOriginSession, string aFolder)
		{
			Argument.CheckFolder(aFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			using (var ralviRio = GetRalviRio("TestFolderForSubFolders"))
			{
				// The access check on aFolder runs under the lease before storage is queried.
				aOriginSession.Check(aPrivileges => aPrivileges.MayAccessFolder(ralviRio.Instance, aFolder));

				return ralviRio.Instance.TestFolderForSubFolders(aFolder);
			}
		}

		void IBusinessLogic<SessionContext>.MoveFolder(SessionContext aOriginSession, Guid aOperationID, string aSourceFolder, string aDestinationFolder)
		{
			Argument.CheckFolder(aSourceFolder, "Str.arg");
			Argument.CheckFolder(aDestinationFolder, "Str.arg");

			// A destination under the import folder list is rejected before any privilege check.
			// StartsWith without a comparison argument is culture-sensitive and case-sensitive.
			if (aDestinationFolder.StartsWith(Folders.ImportFolderListName))
			{
				throw new UserErrorException(RalviRioServices.FolderMoveDestInvalid);
			}

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			// When source and destination are the same path, completion at 100 percent is reported
			// under the operation ID. The method then returns without taking a lease or writing an
			// audit event.
			if (PathEx.AreEqual(PathEx.SplitPathList(aSourceFolder), PathEx.SplitPathList(aDestinationFolder)))
			{
				RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);
				RalviRio.Common.IO.Terminal.SetPercent(100);
				RalviRio.Common.IO.Terminal.EndPercent(true);

				return;
			}

			using (var ralviRio = GetRalviRio("MoveFolder"))
			{
				// The caller needs delete rights on the source and write rights on the
				// destination.
				aOriginSession.Check(aPrivileges => aPrivileges.MayDeleteFolder(ralviRio.Instance, aSourceFolder));

				var folderMergeAllowed = PathEx.Equals(aSourceFolder, aDestinationFolder);

				if (!folderMergeAllowed)
					aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

				aOriginSession.Check(aPrivileges => aPrivileges.MayWriteFolder(ralviRio.Instance, aDestinationFolder));

				// The operation is registered only after the permission checks pass, so a denied
				// move creates no progress entry.
				RalviRio.Common.IO.Terminal.SetCurrentOperation(aOperationID);

				try
				{
					ralviRio.Instance.MoveFolder(aSourceFolder, aDestinationFolder);
				}
				finally
				{
					RalviRio.Common.IO.Terminal.EndPercent(true);
				}

				// The audit entry is written only after MoveFolder returns without throwing, while
				// the lease is still held.
				if (HasAuditEvent(aOriginSession, AuditEventType.FolderMove))
					WriteAuditEvent(aOriginSession, AuditEventType.FolderMove, "SourceFolder", aSourceFolder, "DestinationFolder", aDestinationFolder);
			}
		}

		/// <summary>
		/// Deletion passes four gates in order: the caller's delete permission, no global legal
		/// hold, a valid retention-policy state, and per-message retention approval.
		/// </summary>
		void IBusinessLogic<SessionContext>.DeleteMessage(SessionContext aOriginSession, int aCArchiveFileGroupID, long aCMessageID, string aFolder)
		{
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			using (var ralviRio = GetRalviRio("DeleteMessage"))
			{
				aOriginSession.Check(aPrivileges => aPrivileges.MayDeleteMessage(ralviRio.Instance, aCArchiveFileGroupID, aCMessageID));

				// Called before uke's legal-hold flag and retention policies are read.
				__GetRetention();

				if (uke.GlobalLegalHoldEnabled)
					throw new UserErrorException(RalviRioServices.DeleteErrorGlobalLegalHoldEnabled, ApiErrorCode.AccessDenied);

				// Policies are tested only when at least one exists. A nonzero code aborts the
				// call with the common error text and a detail line from __GetRetentionError.
				var retentionError = uke.RetentionPolicies?.Count > 0 ? TestRetentionPolicies(uke.RetentionPolicies, true) : 0;

				if (retentionError != 0)
					throw new UserErrorException(RalviRioServices.DeleteErrorCommon + ":" + Environment.NewLine + __GetRetentionError(aOriginSession, retentionError), ApiErrorCode.InvalidArchiveStateForProcessingRetentionPolicies);

				var activeRetentionPolicy = default(RetentionPolicy);

				// With no policies, deletion proceeds with activeRetentionPolicy null, which the
				// audit shows as "[none]". Otherwise TestRetentionForMessage must return true, and
				// the policy it matched is passed on for the audit.
				if ((uke.RetentionPolicies == null) || (uke.RetentionPolicies.Count == 0) || ralviRio.Instance.TestRetentionForMessage(uke.RetentionPolicies.AsEnumerable(), aCArchiveFileGroupID, aCMessageID, out activeRetentionPolicy))
				{ 
					__DeleteMessage(ralviRio, aOriginSession, aCArchiveFileGroupID, aCMessageID, aFolder, retention: activeRetentionPolicy, followSingleInstance: false);
				}
				else
				{
					throw new UserErrorException(RalviRioServices.DeleteErrorRetentionPolicySet, ApiErrorCode.AccessDenied);
				}
			}
		}

		/// <summary>
		/// Reads the message's file, MD5 hash, sizes and subject before deleting it, because they
		/// cannot be read afterwards. Then it deletes the message and audits with those values.
		/// </summary>
		private void __DeleteMessage(RalviRioLease aRalviRio, SessionContext aOriginSession, int aCArchiveFileGroupID, long aCMessageID, string aFolder, RetentionPolicy retention, Boolean followSingleInstance)
		{
			var messageArchiveInfo = default(MessageArchiveInfo);
			var archiveDocument	   = default(ArchiveDocument);

			string shadowPath, shadowMD5, shadowSize, shadowSizePDF, shadowSubject;

			try
			{
				aRalviRio.Instance.GetMessage(aCArchiveFileGroupID, aCMessageID, true, false, out messageArchiveInfo, out archiveDocument);

				try
				{
					shadowPath	  = messageArchiveInfo.ArchiveFile;
					shadowMD5	  = archiveDocument.GetHash("MD5");
					shadowSize	  = RalviRio.Common.IO.StreamUtility.SSize(messageArchiveInfo.ContentSize) + " bytes";
					shadowSizePDF = RalviRio.Common.IO.StreamUtility.SSize(messageArchiveInfo.ContentSizePDF) + " bytes";
					shadowSubject = archiveDocument.Subject;
				}
				finally
				{
					// The document is disposed even if reading a detail throws. Such a failure
					// then falls into the catch below.
					Disposable.DisposeAndClear(ref archiveDocument);
				}
			}
			catch(Exception e)
			{
				// Any failure while gathering details is logged, and every field is set to
				// Error.NoFile so the deletion still goes ahead.
				DebugLog.Error("Failed to get message details prior to deletion", e);

				var dummy = Error.NoFile;

				shadowPath    = dummy;
				shadowMD5     = dummy;
				shadowSize    = dummy;
				shadowSizePDF = dummy;
				shadowSubject = dummy;
			}

			aRalviRio.Instance.DeleteMessage(aCArchiveFileGroupID, aCMessageID);

			// DeleteMessage passes followSingleInstance false, so it always records
			// MessageDeletedUser.
			var auditEvent = followSingleInstance ? AuditEventType.MessageDeletedSI : AuditEventType.MessageDeletedUser;

			if (HasAuditEvent(aOriginSession, auditEvent))
				WriteAuditEvent(aOriginSession, auditEvent, aRalviRio, "CArchiveFileGroupID", aCArchiveFileGroupID, "CMessageID", aCMessageID, "ArchiveFile", shadowPath, "MD5", shadowMD5, "Size", shadowSize, "SizePDF", shadowSizePDF, "Subject", shadowSubject, "Folder", aFolder, "RetentionRule", retention != null ? retention.Name : "[none]");
		}

		SearchResultStatus IBusinessLogic<SessionContext>.LoadSearchResult(SessionContext aOriginSession, string aFolder, string aFilter, string aFilterTXT, bool aWithDeleted, DateTime? aCutOff, bool aFilterApplyToSubFolders, bool aFilterExcludeRegExp, ComplianceSearchOptions aComplianceSearchOptions,
																								int? aResultID, long? aResultVersion,
																								out DateTime? __OUT_cutOff, out int? __OUT_resultID, out long? __OUT_resultVersion)
		{
			Argument.CheckFolder(aFolder, "Str.arg");
			Argument.CheckFilter(aFilter, "Str.arg");
			Argument.CheckFilterText(aFilterTXT, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			using (var ralviRio = GetRalviRio("LoadSearchResult"))
			{
				aOriginSession.Check(aPrivileges => aPrivileges.MayAccessFolder(ralviRio.Instance, aFolder));

				SearchResult searchResult;

				// Loads a search result. With aFilterExcludeRegExp set and a MigrationRequired
				// status, it demands write rights, migrates the result into aFolder and reports
				// Migrated.
				var status		= ralviRio.Instance.LoadSearchResult(aFolder, aFilter, aFilterTXT, aWithDeleted, aCutOff, aFilterApplyToSubFolders, aComplianceSearchOptions, aResultID, aResultVersion, out searchResult);

				if (aFilterExcludeRegExp && (status == SearchResultStatus.MigrationRequired))
				{
					aOriginSession.Check(aPrivileges => aPrivileges.MayWriteFolder(ralviRio.Instance, aFolder));

					ralviRio.Instance.MigrateMessage(searchResult.ResultID, searchResult.ResultVersion, aFolder);

					status = SearchResultStatus.Migrated;
				}

				// When storage returns no result, all three out values are null.
				if (searchResult != null)
				{
					__OUT_cutOff = searchResult.CutOff;
					__OUT_resultID = searchResult.ResultID;
					__OUT_resultVersion = searchResult.ResultVersion;
				}
				else
				{
					__OUT_cutOff = null;
					__OUT_resultID = null;
					__OUT_resultVersion = null;
				}

				// The search counter grows once per call that completes, including migrated ones.
				PerformanceMonitor.AddSearches(1);

				return status;
			}
		}

		void IBusinessLogic<SessionContext>.MigrateMessage(SessionContext aOriginSession, int aCArchiveFileGroupID, long aCMessageID, string aFolder)
		{
			Argument.CheckFolder(aFolder, "Str.arg");

			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);

			string oldFolder;

			using (var ralviRio = GetRalviRio("MigrateMessage"))
			{
				// The message's current folder is looked up first. The caller needs delete rights
				// there and write rights on the destination.
				oldFolder = ralviRio.Instance.GetFolderForMessage(aCArchiveFileGroupID, aCMessageID);

				aOriginSession.Check(aPrivileges => aPrivileges.MayDeleteFromFolder(ralviRio.Instance, oldFolder));

				if (!PathEx.Equals(aFolder, oldFolder))
				{
					// if message folders differ, ensure proper permissions

					aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastUser);
				}

				aOriginSession.Check(aPrivileges => aPrivileges.MayWriteFolder(ralviRio.Instance, aFolder));

				// A destination of one path segment, a top-level folder, is rejected with
				// BadRequest after the permission checks pass.
				if (PathEx.SplitPathList(aFolder).Length <= 1)
					throw new UserErrorException(RalviRioServices.MessageMoveDestNotWritable, ApiErrorCode.BadRequest);

				ralviRio.Instance.MigrateMessage(aCArchiveFileGroupID, aCMessageID, aFolder);
			}

			// The audit runs after the lease is released and records both the old and new folder.
			if (HasAuditEvent(aOriginSession, AuditEventType.MessageMove))
				WriteAuditEvent(aOriginSession, AuditEventType.MessageMove, "CArchiveFileGroupID", aCArchiveFileGroupID, "CMessageID", aCMessageID, "SourceFolder", oldFolder, "DestinationFolder", aFolder);
		}

		void IBusinessLogic<SessionContext>.SetScanMessageIntegrityResult(SessionContext aOriginSession, int aCArchiveFileGroupID, long aCMessageID, bool __aHashMatch)
		{
			// Read-only admins may record integrity scan results. The hash-match flag is passed to
			// storage unchanged.
			aOriginSession.Check(IUserPrivilegesExtensions.IsAtLeastReadOnlyAdmin);

			using (var ralviRio = GetRalviRio("SetScanMessageIntegrityResult"))
				ralviRio.Instance.SetScanMessageIntegrityResult(aCArchiveFileGroupID, aCMessageID, __aHashMatch);
		}
	}
}
