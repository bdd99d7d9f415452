/*
 * Runs one operation of a session from its binary request: reads the arguments in the order of the
 * contract, calls the operation and writes false followed by the result and the out arguments, or true
 * followed by the error when the operation throws. ApiServiceAdapter writes the requests and reads the
 * responses in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalviRio.Common;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Search;
using RalviRio.Common.Types;
using RalviRio.Core;

/// <summary>
/// Holds no state of its own. Each call works only on the SessionContext, reader and writer it is
/// given, so calls for different sessions share nothing here.
/// </summary>
internal static class ApiDispatcher
{
	/// <summary>
	/// Arguments are read before each try block, so a short or malformed request throws out of
	/// Invoke with nothing written. Only exceptions from the session call are turned into an error
	/// reply. Results are written after the try, so an exception while serializing a result also
	/// leaves Invoke, after the false flag has already gone out. Every read consumes the stream in
	/// sequence, so one missing or extra read on either side shifts every later value.
	/// </summary>
	public static void Invoke(SessionContext session, string method, BinaryReader reader, BinaryWriter writer)
	{
		// The method name is matched exactly and case-sensitively. Each case sits in its own
		// braces so that locals such as rv, gid and terminalID can be declared again in the next
		// case.
		switch (method)
		{
			// Takes no arguments, so nothing is read from the request. The reply is the flag and
			// the session's ActiveSession array.
			case "ActiveSessionList":
				{
					ActiveSession[] rv;
					try
					{
						rv = session.ActiveSessionList();
					}
					catch (Exception ex)
					{
						// WriteError alone forms the failure reply. The case returns at once, so
						// no rv or out value follows the error in the stream.
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					// The flag must precede rv, because the reading side takes the bool first to
					// decide whether a result or an error follows.
					writer.Write(false);
					ApiSerializer.Write<ActiveSession[]>(writer, rv);
					return;
				}
			// Reads a Guid, a method name and a RecoveryProperties bag, in that order, and answers
			// with one string from the session.
			case "ApiInvoke":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					string methodName = ApiSerializer.Read<string>(reader);
					RecoveryProperties args = ApiSerializer.Read<RecoveryProperties>(reader);
					string rv;
					try
					{
						rv = session.ApiInvoke(terminalID, methodName, args);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the session's help text is sent back as a single string.
			case "ApiHelp":
				{
					string rv;
					try
					{
						rv = session.ApiHelp();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads a bool, a char and two string arrays. props and values go to the session
			// unchanged, so any pairing between their entries is the session's concern. Nothing
			// but the flag is returned.
			case "AuditProfileRun":
				{
					bool success = ApiSerializer.Read<bool>(reader);
					char type = ApiSerializer.Read<char>(reader);
					string[] props = ApiSerializer.Read<string[]>(reader);
					string[] values = ApiSerializer.Read<string[]>(reader);
					try
					{
						session.AuditProfileRun(success, type, props, values);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The seven inputs are read in parameter order. By their names, the range includes
			// fromTimestampIncluding and excludes toTimestampExcluding.
			case "AuditLogReadEvents":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					DateTime fromTimestampIncluding = ApiSerializer.Read<DateTime>(reader);
					DateTime toTimestampExcluding = ApiSerializer.Read<DateTime>(reader);
					string filterEventType = ApiSerializer.Read<string>(reader);
					string filterUserName = ApiSerializer.Read<string>(reader);
					// filterSuccess is a bool? and may arrive as null; it is passed on as read.
					bool? filterSuccess = ApiSerializer.Read<bool?>(reader);
					int maxResults = ApiSerializer.Read<int>(reader);
					bool resultContainsAllResults;
					AuditEventRecord[] rv;
					try
					{
						rv = session.AuditLogReadEvents(terminalID, fromTimestampIncluding, toTimestampExcluding, filterEventType, filterUserName, filterSuccess, maxResults, out resultContainsAllResults);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AuditEventRecord[]>(writer, rv);
					// The out value follows the array, so the reply reads: flag, AuditEventRecord
					// array, then resultContainsAllResults.
					ApiSerializer.Write<bool>(writer, resultContainsAllResults);
					return;
				}
			// The event type is read as the AuditEventType enum itself rather than as a separate
			// number or name. One bool comes back.
			case "AuditEnabled":
				{
					AuditEventType eventType = ApiSerializer.Read<AuditEventType>(reader);
					bool rv;
					try
					{
						rv = session.AuditEnabled(eventType);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads a Guid and a date, then returns the export data as an MSMemoryStream written
			// through ApiSerializer.
			case "AuditLogGetExportDataForDate":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					DateTime date = ApiSerializer.Read<DateTime>(reader);
					MSMemoryStream rv;
					try
					{
						rv = session.AuditLogGetExportDataForDate(terminalID, date);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSMemoryStream>(writer, rv);
					return;
				}
			// The reason string is read after the date and handed on with it. On success the reply
			// is the flag alone.
			case "AuditLogDeleteLogFilesForDate":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					DateTime date = ApiSerializer.Read<DateTime>(reader);
					string reason = ApiSerializer.Read<string>(reader);
					try
					{
						session.AuditLogDeleteLogFilesForDate(terminalID, date, reason);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// progress is passed on exactly as read, with no range check in this case; the reply
			// is only the flag.
			case "AuditLogSetPercentProgress":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int progress = ApiSerializer.Read<int>(reader);
					try
					{
						session.AuditLogSetPercentProgress(terminalID, progress);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the single DateTime result follows the flag.
			case "AuditLogGetOldestLogFileDate":
				{
					DateTime rv;
					try
					{
						rv = session.AuditLogGetOldestLogFileDate();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<DateTime>(writer, rv);
					return;
				}
			// The cutoff is read from the request rather than computed here, so whoever sends the
			// request sets the window. Its name marks it as a UTC date.
			case "DashboardGetInfo":
				{
					DateTime sevenDaysAgoDateUtc = ApiSerializer.Read<DateTime>(reader);
					DashboardInfo rv;
					try
					{
						rv = session.DashboardGetInfo(sevenDaysAgoDateUtc);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<DashboardInfo>(writer, rv);
					return;
				}
			// Takes no input and returns the session's DirectoryGroup array.
			case "DirectoryGetGroups":
				{
					DirectoryGroup[] rv;
					try
					{
						rv = session.DirectoryGetGroups();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<DirectoryGroup[]>(writer, rv);
					return;
				}
			// dryRun is the only argument. A DirectoryUser array is written back whichever value
			// dryRun has.
			case "DirectorySync":
				{
					bool dryRun = ApiSerializer.Read<bool>(reader);
					DirectoryUser[] rv;
					try
					{
						rv = session.DirectorySync(dryRun);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<DirectoryUser[]>(writer, rv);
					return;
				}
			// The user name is read first, then the password. The reply is a bool, while failures
			// inside the session become error replies instead of false.
			case "DirectoryTestAuthentication":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.DirectoryTestAuthentication(userName, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads only a user name and writes back the AuthenticationResult2 the session builds.
			case "DirectoryInitOpenIDAuthenticationTest":
				{
					string username = ApiSerializer.Read<string>(reader);
					AuthenticationResult2 rv;
					try
					{
						rv = session.DirectoryInitOpenIDAuthenticationTest(username);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AuthenticationResult2>(writer, rv);
					return;
				}
			// Reads the server name, an ssl bool, the user name and the password, in that order,
			// and returns a BrowseTreeNode tree.
			case "DirectoryGetADBaseDNBrowseTree":
				{
					string serverName = ApiSerializer.Read<string>(reader);
					bool ssl = ApiSerializer.Read<bool>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					BrowseTreeNode rv;
					try
					{
						rv = session.DirectoryGetADBaseDNBrowseTree(serverName, ssl, userName, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<BrowseTreeNode>(writer, rv);
					return;
				}
			// Differs from the AD case above in two ways: a protocol string stands where the ssl
			// bool was, and ignoreSslPolicyErrors comes before the credentials.
			case "DirectoryGetLdapBaseDNBrowseTree":
				{
					string serverName = ApiSerializer.Read<string>(reader);
					string protocol = ApiSerializer.Read<string>(reader);
					bool ignoreSslPolicyErrors = ApiSerializer.Read<bool>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					BrowseTreeNode rv;
					try
					{
						rv = session.DirectoryGetLdapBaseDNBrowseTree(serverName, protocol, ignoreSslPolicyErrors, userName, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<BrowseTreeNode>(writer, rv);
					return;
				}
			// Takes no input; one bool comes back.
			case "UseOpenIDConnect":
				{
					bool rv;
					try
					{
						rv = session.UseOpenIDConnect();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// isLongRunning is the only argument. The dispatcher keeps no freeze state, so pairing
			// with StoreThaw is left to the session.
			case "StoreFreeze":
				{
					bool isLongRunning = ApiSerializer.Read<bool>(reader);
					try
					{
						session.StoreFreeze(isLongRunning);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns no result; the flag alone reports that the session call
			// returned.
			case "StoreThaw":
				{
					try
					{
						session.StoreThaw();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// System.Guid is the same type as Guid in the other cases, so the wire format does not
			// change. Reads the Guid, a target directory and the excludeIndex flag.
			case "StoreBackup":
				{
					System.Guid terminalID = ApiSerializer.Read<System.Guid>(reader);
					string targetDirectory = ApiSerializer.Read<string>(reader);
					bool excludeIndex = ApiSerializer.Read<bool>(reader);
					try
					{
						session.StoreBackup(terminalID, targetDirectory, excludeIndex);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The source directory is read before the target directory; both are plain strings, so
			// the order on the sending side must match.
			case "StoreBackupHome":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					string sourceDirectory = ApiSerializer.Read<string>(reader);
					string targetDirectory = ApiSerializer.Read<string>(reader);
					try
					{
						session.StoreBackupHome(terminalID, sourceDirectory, targetDirectory);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the Guid; the flag alone answers.
			case "StoreRenewMasterKey":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.StoreRenewMasterKey(terminalID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The old password is read before the new one; both travel as plain strings in the
			// request.
			case "StoreChangeMasterKeyPassword":
				{
					string oldPassword = ApiSerializer.Read<string>(reader);
					string newPassword = ApiSerializer.Read<string>(reader);
					try
					{
						session.StoreChangeMasterKeyPassword(oldPassword, newPassword);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; one bool comes back.
			case "StoreMasterKeyIsPasswordProtected":
				{
					bool rv;
					try
					{
						rv = session.StoreMasterKeyIsPasswordProtected();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// storePassphrase is passed on, and the RecoveryKey the session creates is written
			// back.
			case "StoreGenerateRecoveryKey":
				{
					bool storePassphrase = ApiSerializer.Read<bool>(reader);
					RecoveryKey rv;
					try
					{
						rv = session.StoreGenerateRecoveryKey(storePassphrase);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RecoveryKey>(writer, rv);
					return;
				}
			// Reads nothing and returns the session's bool.
			case "StoreCanRunArchiveProfiles":
				{
					bool rv;
					try
					{
						rv = session.StoreCanRunArchiveProfiles();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads gid, then passphrase; the bool result follows the flag.
			case "FileGroupEnsureKeyFileIsCurrent":
				{
					int gid = ApiSerializer.Read<int>(reader);
					string passphrase = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.FileGroupEnsureKeyFileIsCurrent(gid, passphrase);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads gid and writes back a PassphraseDescription.
			case "FileGroupGetPassphraseDescription":
				{
					int gid = ApiSerializer.Read<int>(reader);
					PassphraseDescription rv;
					try
					{
						rv = session.FileGroupGetPassphraseDescription(gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<PassphraseDescription>(writer, rv);
					return;
				}
			// Reads the name, a FileGroupProperties and the requested FileGroupState. The int the
			// session returns is the only result.
			case "FileGroupAttach":
				{
					string name = ApiSerializer.Read<string>(reader);
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					FileGroupState requestedState = ApiSerializer.Read<FileGroupState>(reader);
					int rv;
					try
					{
						rv = session.FileGroupAttach(name, properties, requestedState);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<int>(writer, rv);
					return;
				}
			// Takes a FileGroupProperties and writes back the one the session returns, which need
			// not be the object that was read.
			case "FileGroupMaybeFixStandardStore":
				{
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					FileGroupProperties rv;
					try
					{
						rv = session.FileGroupMaybeFixStandardStore(properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<FileGroupProperties>(writer, rv);
					return;
				}
			// Reads the Guid, then gid; the reply is the flag only on success.
			case "FileGroupCompact":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.FileGroupCompact(terminalID, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Only the properties are read. Unlike FileGroupAttach, nothing comes back but the
			// flag.
			case "FileGroupCreate":
				{
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					try
					{
						session.FileGroupCreate(properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid; the reply is the flag only.
			case "FileGroupDetach":
				{
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.FileGroupDetach(gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Returns nothing. Success is the absence of an exception from the session, and any
			// failure comes back as the error reply.
			case "FileGroupConnectivityCheck":
				{
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					try
					{
						session.FileGroupConnectivityCheck(properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a FileGroupProperties and returns a string array from the session.
			case "FileGroupListOfKnownDatabases":
				{
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					string[] rv;
					try
					{
						rv = session.FileGroupListOfKnownDatabases(properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string[]>(writer, rv);
					return;
				}
			// includeSize is passed on; the FileGroupList result follows the flag.
			case "FileGroupList":
				{
					bool includeSize = ApiSerializer.Read<bool>(reader);
					FileGroupList rv;
					try
					{
						rv = session.FileGroupList(includeSize);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<FileGroupList>(writer, rv);
					return;
				}
			// Reads gid, then the FileGroupState value; the reply is the flag only.
			case "FileGroupSetRequestedState":
				{
					int gid = ApiSerializer.Read<int>(reader);
					FileGroupState value = ApiSerializer.Read<FileGroupState>(reader);
					try
					{
						session.FileGroupSetRequestedState(gid, value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid, then the new name; the reply is the flag only.
			case "FileGroupRename":
				{
					int gid = ApiSerializer.Read<int>(reader);
					string name = ApiSerializer.Read<string>(reader);
					try
					{
						session.FileGroupRename(gid, name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid, then a full FileGroupProperties; the reply is the flag only.
			case "FileGroupSetProperties":
				{
					int gid = ApiSerializer.Read<int>(reader);
					FileGroupProperties properties = ApiSerializer.Read<FileGroupProperties>(reader);
					try
					{
						session.FileGroupSetProperties(gid, properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes neither input nor result; only the flag or an error is written.
			case "FileGroupSynchronize":
				{
					try
					{
						session.FileGroupSynchronize();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Has the same request shape as FileGroupCompact: a Guid, then gid.
			case "FileGroupUpgrade":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.FileGroupUpgrade(terminalID, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// gid is an int? here, so the sender may pass null; includeIndexes follows it.
			case "FileGroupVerify":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					Int32? gid = ApiSerializer.Read<Int32?>(reader);
					bool includeIndexes = ApiSerializer.Read<bool>(reader);
					try
					{
						session.FileGroupVerify(terminalID, gid, includeIndexes);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Works like FileGroupVerify without a gid: it reads the Guid and includeIndexes.
			case "FileGroupVerifyAll":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					bool includeIndexes = ApiSerializer.Read<bool>(reader);
					try
					{
						session.FileGroupVerifyAll(terminalID, includeIndexes);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid, then gid, then sourceGid. Both ints have the same type, so the order
			// on the sending side is the only thing that tells them apart.
			case "FileGroupMerge":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					int sourceGid = ApiSerializer.Read<int>(reader);
					try
					{
						session.FileGroupMerge(terminalID, gid, sourceGid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads an int array of source gids, then three nullable values: targetGid and
			// startGid as int?, and startMid as long?.
			case "FileGroupTransfer":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int[] sourceGids = ApiSerializer.Read<int[]>(reader);
					int? targetGid = ApiSerializer.Read<int?>(reader);
					int? startGid = ApiSerializer.Read<int?>(reader);
					long? startMid = ApiSerializer.Read<long?>(reader);
					try
					{
						session.FileGroupTransfer(terminalID, sourceGids, targetGid, startGid, startMid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads one directory path; the reply is the flag only.
			case "FileSystemCreateDir":
				{
					string directory = ApiSerializer.Read<string>(reader);
					try
					{
						session.FileSystemCreateDir(directory);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The subdirectories come back as one string, not as an array.
			case "FileSystemGetSubdirs":
				{
					string directory = ApiSerializer.Read<string>(reader);
					string rv;
					try
					{
						rv = session.FileSystemGetSubdirs(directory);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads a directory. There is no result value, so a failed test can only surface as an
			// error reply.
			case "FileSystemTestWrite":
				{
					string directory = ApiSerializer.Read<string>(reader);
					try
					{
						session.FileSystemTestWrite(directory);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the directory, then missingAllowed, and answers with a bool.
			case "FileSystemDirectoryIsEmpty":
				{
					string directory = ApiSerializer.Read<string>(reader);
					bool missingAllowed = ApiSerializer.Read<bool>(reader);
					bool rv;
					try
					{
						rv = session.FileSystemDirectoryIsEmpty(directory, missingAllowed);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads the source archive name, then the target, and returns a RenameWarning.
			case "ArchiveGetRenameWarnings":
				{
					string sourceArchive = ApiSerializer.Read<string>(reader);
					string targetArchive = ApiSerializer.Read<string>(reader);
					RenameWarning rv;
					try
					{
						rv = session.ArchiveGetRenameWarnings(sourceArchive, targetArchive);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RenameWarning>(writer, rv);
					return;
				}
			// Reads the folder name; the reply is the flag only.
			case "FolderCreate":
				{
					string folder = ApiSerializer.Read<string>(reader);
					try
					{
						session.FolderCreate(folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the folder and ignoreNonEmptyFolders; the reply is the flag only.
			case "FolderDelete":
				{
					string folder = ApiSerializer.Read<string>(reader);
					bool ignoreNonEmptyFolders = ApiSerializer.Read<bool>(reader);
					try
					{
						session.FolderDelete(folder, ignoreNonEmptyFolders);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the folder; the reply is the flag only.
			case "FolderDeleteEmpty":
				{
					string folder = ApiSerializer.Read<string>(reader);
					try
					{
						session.FolderDeleteEmpty(folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads folder, maxLevels and filterIfAdminPreviewBlocked, and returns a
			// FolderTreeNode spelled with its full namespace.
			case "FolderGetChildFolders":
				{
					string folder = ApiSerializer.Read<string>(reader);
					int maxLevels = ApiSerializer.Read<int>(reader);
					bool filterIfAdminPreviewBlocked = ApiSerializer.Read<bool>(reader);
					RalviRio.Common.Types.FolderTreeNode rv;
					try
					{
						rv = session.FolderGetChildFolders(folder, maxLevels, filterIfAdminPreviewBlocked);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RalviRio.Common.Types.FolderTreeNode>(writer, rv);
					return;
				}
			// Reads the same three values as FolderGetChildFolders, plus dontFilterFirstLevel,
			// which comes last.
			case "FolderGetChildFoldersGeneral":
				{
					string folder = ApiSerializer.Read<string>(reader);
					int maxLevels = ApiSerializer.Read<int>(reader);
					bool filterIfAdminPreviewBlocked = ApiSerializer.Read<bool>(reader);
					bool dontFilterFirstLevel = ApiSerializer.Read<bool>(reader);
					RalviRio.Common.Types.FolderTreeNode rv;
					try
					{
						rv = session.FolderGetChildFoldersGeneral(folder, maxLevels, filterIfAdminPreviewBlocked, dontFilterFirstLevel);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RalviRio.Common.Types.FolderTreeNode>(writer, rv);
					return;
				}
			// Reads a folder name and answers with a bool.
			case "FolderExists":
				{
					string folder = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.FolderExists(folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads the Guid, then fromFolder, then toFolder; the reply is the flag only.
			case "FolderMove":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					string fromFolder = ApiSerializer.Read<string>(reader);
					string toFolder = ApiSerializer.Read<string>(reader);
					try
					{
						session.FolderMove(terminalID, fromFolder, toFolder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns an IndexInfoList.
			case "IndexList":
				{
					IndexInfoList rv;
					try
					{
						rv = session.IndexList();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<IndexInfoList>(writer, rv);
					return;
				}
			// Reads the Guid, a folder and gid, in that order; the reply is the flag only.
			case "IndexRebuild":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.IndexRebuild(terminalID, folder, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns an int array of gids.
			case "IndexGetFileGroupsWithIndexesNeedingRebuild":
				{
					int[] rv;
					try
					{
						rv = session.IndexGetFileGroupsWithIndexesNeedingRebuild();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<int[]>(writer, rv);
					return;
				}
			// Takes no input and returns no result. Nothing is remembered here, so any selection
			// it makes is held by the session.
			case "IndexSelectAllForRebuild":
				{
					try
					{
						session.IndexSelectAllForRebuild();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the Guid; the reply is the flag only.
			case "IndexRebuildSelected":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.IndexRebuildSelected(terminalID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The session returns the info string and sets valid through an out parameter.
			case "LicenseGetBasicInfo":
				{
					bool valid;
					string rv;
					try
					{
						rv = session.LicenseGetBasicInfo(out valid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					// valid is written after the string, so the reply reads: flag, string, bool.
					ApiSerializer.Write<bool>(writer, valid);
					return;
				}
			// Has the same reply layout as LicenseGetBasicInfo: the string, then the valid bool.
			case "LicenseGetInfo":
				{
					bool valid;
					string rv;
					try
					{
						rv = session.LicenseGetInfo(out valid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					ApiSerializer.Write<bool>(writer, valid);
					return;
				}
			// Takes no input; one string comes back.
			case "LicenseGetMachineNameForActivation":
				{
					string rv;
					try
					{
						rv = session.LicenseGetMachineNameForActivation();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Has the same shape as the case above: no input and one string result.
			case "LicenseGetVersionForActivation":
				{
					string rv;
					try
					{
						rv = session.LicenseGetVersionForActivation();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Again takes no input and returns one string.
			case "LicenseGetOperatingSystemDisplayNameForActivation":
				{
					string rv;
					try
					{
						rv = session.LicenseGetOperatingSystemDisplayNameForActivation();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the result is one bool.
			case "LicenseGetEffectiveIsLimitedTrial":
				{
					bool rv;
					try
					{
						rv = session.LicenseGetEffectiveIsLimitedTrial();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// The session call returns nothing, so the reply is the flag followed only by the out
			// bool valid.
			case "LicenseSetInfo":
				{
					string info = ApiSerializer.Read<string>(reader);
					bool valid;
					try
					{
						session.LicenseSetInfo(info, out valid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, valid);
					return;
				}
			// Reads the MIME data as an MSMemoryStream, then an ArchiveJob array, then a date. An
			// ArchivedMessageResult array comes back.
			case "MessageArchive":
				{
					MSMemoryStream mimeStream = ApiSerializer.Read<MSMemoryStream>(reader);
					ArchiveJob[] jobs = ApiSerializer.Read<ArchiveJob[]>(reader);
					// arcDateUtc is a DateTime? and may arrive as null.
					DateTime? arcDateUtc = ApiSerializer.Read<DateTime?>(reader);
					ArchivedMessageResult[] rv;
					try
					{
						rv = session.MessageArchive(mimeStream, jobs, arcDateUtc);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ArchivedMessageResult[]>(writer, rv);
					return;
				}
			// Reads a folder name; the reply is the flag only.
			case "MessageArchiveFinished":
				{
					string folder = ApiSerializer.Read<string>(reader);
					try
					{
						session.MessageArchiveFinished(folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid, mid and a reason; the reply is the flag only.
			case "MessageDelete":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					string reason = ApiSerializer.Read<string>(reader);
					try
					{
						session.MessageDelete(gid, mid, reason);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads nine inputs in parameter order. date, gidHint and midHint are nullable, and
			// the two bools sent and autoMove sit between them.
			case "MessageGetRequiredAction":
				{
					string folder = ApiSerializer.Read<string>(reader);
					string messageID = ApiSerializer.Read<string>(reader);
					string headerHash = ApiSerializer.Read<string>(reader);
					bool headerHashContainsMapiClientSubmitTime = ApiSerializer.Read<bool>(reader);
					DateTime? date = ApiSerializer.Read<DateTime?>(reader);
					bool sent = ApiSerializer.Read<bool>(reader);
					bool autoMove = ApiSerializer.Read<bool>(reader);
					int? gidHint = ApiSerializer.Read<int?>(reader);
					long? midHint = ApiSerializer.Read<long?>(reader);
					DateTime? arcDate;
					int? gid;
					long? mid;
					RequiredAction rv;
					try
					{
						rv = session.MessageGetRequiredAction(folder, messageID, headerHash, headerHashContainsMapiClientSubmitTime, date, sent, autoMove, gidHint, midHint, out arcDate, out gid, out mid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RequiredAction>(writer, rv);
					// The out values go out in the call's order, arcDate, gid, mid, after the
					// RequiredAction. Each is nullable, so a null is written as such.
					ApiSerializer.Write<DateTime?>(writer, arcDate);
					ApiSerializer.Write<int?>(writer, gid);
					ApiSerializer.Write<long?>(writer, mid);
					return;
				}
			// Reads gid, then mid, and answers with a bool.
			case "MessageIsAdminPreviewBlocked":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					bool rv;
					try
					{
						rv = session.MessageIsAdminPreviewBlocked(gid, mid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads folder, complete and checkBlockedAdminPreview, and returns a MessageInfoList.
			case "MessageList":
				{
					string folder = ApiSerializer.Read<string>(reader);
					bool complete = ApiSerializer.Read<bool>(reader);
					bool checkBlockedAdminPreview = ApiSerializer.Read<bool>(reader);
					MessageInfoList rv;
					try
					{
						rv = session.MessageList(folder, complete, checkBlockedAdminPreview);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MessageInfoList>(writer, rv);
					return;
				}
			// Takes only the folder and returns the MessageList type, not the MessageInfoList of
			// the case above.
			case "MessageListImap":
				{
					string folder = ApiSerializer.Read<string>(reader);
					MessageList rv;
					try
					{
						rv = session.MessageListImap(folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MessageList>(writer, rv);
					return;
				}
			// Reads gid, mid and the target folder; the reply is the flag only.
			case "MessageMove":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					try
					{
						session.MessageMove(gid, mid, folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The two include flags are read after gid and mid. The session call itself returns
			// nothing.
			case "MessageRetrieve":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					bool includeMimeEntity = ApiSerializer.Read<bool>(reader);
					bool includeMimeEntityBodyData = ApiSerializer.Read<bool>(reader);
					MessageArchiveInfo archiveInfo;
					EmailValidator mimeEntity;
					try
					{
						session.MessageRetrieve(gid, mid, includeMimeEntity, includeMimeEntityBodyData, out archiveInfo, out mimeEntity);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					// The out values are written in order, archiveInfo then mimeEntity, the latter
					// typed EmailValidator.
					ApiSerializer.Write<MessageArchiveInfo>(writer, archiveInfo);
					ApiSerializer.Write<EmailValidator>(writer, mimeEntity);
					return;
				}
			// Reads gid, mid and eid, and returns the data as an MSMemoryStream.
			case "MessageRetrieveAttachment":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					long eid = ApiSerializer.Read<long>(reader);
					MSMemoryStream rv;
					try
					{
						rv = session.MessageRetrieveAttachment(gid, mid, eid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSMemoryStream>(writer, rv);
					return;
				}
			// Reads gid, mid and the xralvirio flag, and returns an MSMemoryStream.
			case "MessageRetrieveMimeStream":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					bool xralvirio = ApiSerializer.Read<bool>(reader);
					MSMemoryStream rv;
					try
					{
						rv = session.MessageRetrieveMimeStream(gid, mid, xralvirio);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSMemoryStream>(writer, rv);
					return;
				}
			// Reads gid and mid; the headers come back as one string.
			case "MessageRetrieveHeaders":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					string rv;
					try
					{
						rv = session.MessageRetrieveHeaders(gid, mid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes the same three inputs as the attachment case and returns an MSMemoryStream.
			case "MessageRetrieveMimeEntityData":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					long eid = ApiSerializer.Read<long>(reader);
					MSMemoryStream rv;
					try
					{
						rv = session.MessageRetrieveMimeEntityData(gid, mid, eid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSMemoryStream>(writer, rv);
					return;
				}
			// Takes the same inputs as the case above, but only a long comes back.
			case "MessageRetrieveMimeEntityDataLength":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					long eid = ApiSerializer.Read<long>(reader);
					long rv;
					try
					{
						rv = session.MessageRetrieveMimeEntityDataLength(gid, mid, eid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<long>(writer, rv);
					return;
				}
			// Reads the Guid, a MessageSearchCriteria and idsOnly, and returns a SearchResult2.
			case "MessageSearch":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					MessageSearchCriteria criteria = ApiSerializer.Read<MessageSearchCriteria>(reader);
					bool idsOnly = ApiSerializer.Read<bool>(reader);
					SearchResult2 rv;
					try
					{
						rv = session.MessageSearch(terminalID, criteria, idsOnly);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<SearchResult2>(writer, rv);
					return;
				}
			// Reads six values, ending with the attachment as an MSMemoryStream; the reply is the
			// flag only.
			case "MessageSend":
				{
					string recipientEmailAddress = ApiSerializer.Read<string>(reader);
					string subject = ApiSerializer.Read<string>(reader);
					string bodyText = ApiSerializer.Read<string>(reader);
					string attachmentFileName = ApiSerializer.Read<string>(reader);
					string attachmentMimeType = ApiSerializer.Read<string>(reader);
					MSMemoryStream attachmentStream = ApiSerializer.Read<MSMemoryStream>(reader);
					try
					{
						session.MessageSend(recipientEmailAddress, subject, bodyText, attachmentFileName, attachmentMimeType, attachmentStream);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Works like MessageSend, but the last argument is a MessageIdentifier array in place
			// of the attachment name, type and stream.
			case "MessageSendBulk":
				{
					string recipientEmailAddress = ApiSerializer.Read<string>(reader);
					string subject = ApiSerializer.Read<string>(reader);
					string bodyText = ApiSerializer.Read<string>(reader);
					MessageIdentifier[] messageIdentifiers = ApiSerializer.Read<MessageIdentifier[]>(reader);
					try
					{
						session.MessageSendBulk(recipientEmailAddress, subject, bodyText, messageIdentifiers);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid, mid and the sent bool; the reply is the flag only.
			case "MessageSetSent":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					bool sent = ApiSerializer.Read<bool>(reader);
					try
					{
						session.MessageSetSent(gid, mid, sent);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads six values in parameter order, with the connector before the name.
			case "ProfileAdd":
				{
					string userName = ApiSerializer.Read<string>(reader);
					char type = ApiSerializer.Read<char>(reader);
					string connector = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					string serverSideExecution = ApiSerializer.Read<string>(reader);
					long rv;
					try
					{
						// name is passed by ref, so the session may replace it. The value after
						// the call is what goes back.
						rv = session.ProfileAdd(userName, type, connector, ref name, properties, serverSideExecution);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<long>(writer, rv);
					// The name is written even when unchanged, so the sender always reads a string
					// after the long.
					ApiSerializer.Write<string>(writer, name);
					return;
				}
			// Reads a long profileID, a connector name and a RecoveryProperties; the reply is the
			// flag only.
			case "ProfileConnectorChange":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					string connector = ApiSerializer.Read<string>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					try
					{
						session.ProfileConnectorChange(profileID, connector, properties);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads profileID, then the user name; the reply is the flag only.
			case "ProfileChangeUserName":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					try
					{
						session.ProfileChangeUserName(profileID, userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads profileID; the reply is the flag only.
			case "ProfileDelete":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					try
					{
						session.ProfileDelete(profileID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			case "ProfileList":
				{
					string userName = ApiSerializer.Read<string>(reader);
					// type is a char? here, so null may be sent; a ProfileList comes back.
					char? type = ApiSerializer.Read<char?>(reader);
					ProfileList rv;
					try
					{
						rv = session.ProfileList(userName, type);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ProfileList>(writer, rv);
					return;
				}
			// Takes a char array of types, where ProfileList takes a single char?, and returns a
			// ProfileStatus array.
			case "ProfileStatusList":
				{
					string userName = ApiSerializer.Read<string>(reader);
					char[] types = ApiSerializer.Read<char[]>(reader);
					ProfileStatus[] rv;
					try
					{
						rv = session.ProfileStatusList(userName, types);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ProfileStatus[]>(writer, rv);
					return;
				}
			// Reads profileID and returns a Profile2.
			case "ProfileGetInfo":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					Profile2 rv;
					try
					{
						rv = session.ProfileGetInfo(profileID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Profile2>(writer, rv);
					return;
				}
			// Takes no input and returns a ProfileDictionary.
			case "ProfileDict":
				{
					ProfileDictionary rv;
					try
					{
						rv = session.ProfileDict();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ProfileDictionary>(writer, rv);
					return;
				}
			// Reads profileID, a RecoveryProperties and the serverSideExecution string; the reply
			// is the flag only.
			case "ProfileUpdate":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					string serverSideExecution = ApiSerializer.Read<string>(reader);
					try
					{
						session.ProfileUpdate(profileID, properties, serverSideExecution);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			case "ProfileRename":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					string name = ApiSerializer.Read<string>(reader);
					try
					{
						// name goes by ref as in ProfileAdd; the reply is the flag and the name as
						// it stands after the call.
						session.ProfileRename(profileID, ref name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, name);
					return;
				}
			// Reads userName, type, connector, properties and writeConnectionDebugLog. The reply
			// is the flag only, so a failed test comes back as an error reply.
			case "ProfileTest":
				{
					string userName = ApiSerializer.Read<string>(reader);
					char type = ApiSerializer.Read<char>(reader);
					string connector = ApiSerializer.Read<string>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					bool writeConnectionDebugLog = ApiSerializer.Read<bool>(reader);
					try
					{
						session.ProfileTest(userName, type, connector, properties, writeConnectionDebugLog);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes the same five inputs as ProfileTest, but a BrowseTreeNode comes back.
			case "ProfileGetFolders":
				{
					string userName = ApiSerializer.Read<string>(reader);
					char type = ApiSerializer.Read<char>(reader);
					string connector = ApiSerializer.Read<string>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					bool writeConnectionDebugLog = ApiSerializer.Read<bool>(reader);
					BrowseTreeNode rv;
					try
					{
						rv = session.ProfileGetFolders(userName, type, connector, properties, writeConnectionDebugLog);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<BrowseTreeNode>(writer, rv);
					return;
				}
			// Reads a mail address and returns a ThunderbirdConfig.
			case "ProfileThunderbirdAutoConfig":
				{
					string mailAddress = ApiSerializer.Read<string>(reader);
					ThunderbirdConfig rv;
					try
					{
						rv = session.ProfileThunderbirdAutoConfig(mailAddress);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ThunderbirdConfig>(writer, rv);
					return;
				}
			// Reads owner, mail address, user name, password and two bools, with journalMailbox
			// first; returns an EwsAutoConfigResult.
			case "ProfileEWSAutoConfig":
				{
					string owner = ApiSerializer.Read<string>(reader);
					string mailAddress = ApiSerializer.Read<string>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					bool journalMailbox = ApiSerializer.Read<bool>(reader);
					bool ignoreSSLPolicyErrors = ApiSerializer.Read<bool>(reader);
					EwsAutoConfigResult rv;
					try
					{
						rv = session.ProfileEWSAutoConfig(owner, mailAddress, userName, password, journalMailbox, ignoreSSLPolicyErrors);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<EwsAutoConfigResult>(writer, rv);
					return;
				}
			// Reads profileID and the password; the reply is the flag only.
			case "ProfileChangePasswordSilent":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					string password = ApiSerializer.Read<string>(reader);
					try
					{
						session.ProfileChangePasswordSilent(profileID, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Returns an MSBinaryString handle. The keep-alive and release cases below take the
			// same type back, together with a profileID.
			case "ProfileExecutionLockAcquire":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					MSBinaryString rv;
					try
					{
						rv = session.ProfileExecutionLockAcquire(profileID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSBinaryString>(writer, rv);
					return;
				}
			// Reads profileID, then the handle; the reply is the flag only.
			case "ProfileExecutionLockKeepAlive":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					MSBinaryString handle = ApiSerializer.Read<MSBinaryString>(reader);
					try
					{
						session.ProfileExecutionLockKeepAlive(profileID, handle);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Has the same request shape as the keep-alive case; the reply is the flag only.
			case "ProfileExecutionLockRelease":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					MSBinaryString handle = ApiSerializer.Read<MSBinaryString>(reader);
					try
					{
						session.ProfileExecutionLockRelease(profileID, handle);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns a ServerConfiguration.
			case "ServerGetConfiguration":
				{
					ServerConfiguration rv;
					try
					{
						rv = session.ServerGetConfiguration();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ServerConfiguration>(writer, rv);
					return;
				}
			// Takes no input and returns an EnvironmentInfo.
			case "ServerGetEnvironmentInfo":
				{
					EnvironmentInfo rv;
					try
					{
						rv = session.ServerGetEnvironmentInfo();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<EnvironmentInfo>(writer, rv);
					return;
				}
			// Reads a string array of extensions and returns a string array from the session.
			case "ServerGetMissingFilters":
				{
					string[] extensions = ApiSerializer.Read<string[]>(reader);
					string[] rv;
					try
					{
						rv = session.ServerGetMissingFilters(extensions);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string[]>(writer, rv);
					return;
				}
			// Reads one bool; the reply is the flag only.
			case "ServerLiveDebugLogSetEnabled":
				{
					bool value = ApiSerializer.Read<bool>(reader);
					try
					{
						session.ServerLiveDebugLogSetEnabled(value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the result is one bool.
			case "ServerCheckForUpdates":
				{
					bool rv;
					try
					{
						rv = session.ServerCheckForUpdates();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads a thumbprint string; the reply is the flag only.
			case "ServerSetCertificateByThumbprint":
				{
					string thumbprint = ApiSerializer.Read<string>(reader);
					try
					{
						session.ServerSetCertificateByThumbprint(thumbprint);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The password is read before the user name here, the reverse of the credential checks
			// below. With no result value, a policy failure can only come back as an error reply.
			case "PasswordPolicyCheck":
				{
					string password = ApiSerializer.Read<string>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					try
					{
						session.PasswordPolicyCheck(password, userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the old password, then the new one; the reply is the flag only.
			case "SessionChangePassword":
				{
					string oldPassword = ApiSerializer.Read<string>(reader);
					string newPassword = ApiSerializer.Read<string>(reader);
					try
					{
						session.SessionChangePassword(oldPassword, newPassword);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns no result.
			case "SessionKeepAlive":
				{
					try
					{
						session.SessionKeepAlive();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns no result; the flag is written only after the session
			// call has returned.
			case "SessionLogout":
				{
					try
					{
						session.SessionLogout();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the result is one string.
			case "SessionGetUserName":
				{
					string rv;
					try
					{
						rv = session.SessionGetUserName();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the result is one bool.
			case "SessionGetUserIsAdmin":
				{
					bool rv;
					try
					{
						rv = session.SessionGetUserIsAdmin();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Takes no input; the token comes back as a string.
			case "SessionGetAntiXsrfToken":
				{
					string rv;
					try
					{
						rv = session.SessionGetAntiXsrfToken();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads the user name, then the password, and answers with a bool rather than an error
			// for a mismatch.
			case "SessionValidateCredentials":
				{
					string username = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.SessionValidateCredentials(username, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Has the same shape as SessionValidateCredentials: two strings in, one bool out.
			case "SessionValidateAppPassword":
				{
					string username = ApiSerializer.Read<string>(reader);
					string password = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.SessionValidateAppPassword(username, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads a property name and returns its value as a string.
			case "StoreGetGlobalProperty":
				{
					string name = ApiSerializer.Read<string>(reader);
					string rv;
					try
					{
						rv = session.StoreGetGlobalProperty(name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the result is one string.
			case "StoreGetPath":
				{
					string rv;
					try
					{
						rv = session.StoreGetPath();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the count comes back as a long.
			case "StoreGetNumberOfMessages":
				{
					long rv;
					try
					{
						rv = session.StoreGetNumberOfMessages();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<long>(writer, rv);
					return;
				}
			// Has no return value; the three out longs carry the sizes.
			case "StoreGetSize":
				{
					long databaseFileBytes;
					long contentFileBytes;
					long indexFileBytes;
					try
					{
						session.StoreGetSize(out databaseFileBytes, out contentFileBytes, out indexFileBytes);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					// The sizes are written in call order: database, content, then index bytes.
					ApiSerializer.Write<long>(writer, databaseFileBytes);
					ApiSerializer.Write<long>(writer, contentFileBytes);
					ApiSerializer.Write<long>(writer, indexFileBytes);
					return;
				}
			// Reads the Guid, withStatistics and a gid, and returns FolderStatistics.
			case "StoreGetFolderStatistics":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					bool withStatistics = ApiSerializer.Read<bool>(reader);
					// gid is an int? and may arrive as null.
					int? gid = ApiSerializer.Read<int?>(reader);
					FolderStatistics rv;
					try
					{
						rv = session.StoreGetFolderStatistics(terminalID, withStatistics, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<FolderStatistics>(writer, rv);
					return;
				}
			// Takes no input and returns no result.
			case "StoreRefreshStatistics":
				{
					try
					{
						session.StoreRefreshStatistics();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the name, then the value; the reply is the flag only.
			case "StoreSetGlobalProperty":
				{
					string name = ApiSerializer.Read<string>(reader);
					string value = ApiSerializer.Read<string>(reader);
					try
					{
						session.StoreSetGlobalProperty(name, value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Works like the case above, with a reason string read last.
			case "StoreSetGlobalPropertyWithReason":
				{
					string name = ApiSerializer.Read<string>(reader);
					string value = ApiSerializer.Read<string>(reader);
					string reason = ApiSerializer.Read<string>(reader);
					try
					{
						session.StoreSetGlobalPropertyWithReason(name, value, reason);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the Guid; the reply is the flag only.
			case "StoreMaintainFileSystemDatabases":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.StoreMaintainFileSystemDatabases(terminalId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid, then gid; the reply is the flag only.
			case "StoreRecreateRecoveryRecord":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.StoreRecreateRecoveryRecord(terminalID, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid, gid, the key as a string and recoverDeletedMessages; the reply is
			// the flag only.
			case "StoreRecover":
				{
					System.Guid terminalID = ApiSerializer.Read<System.Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					string encryptionKey = ApiSerializer.Read<string>(reader);
					bool recoverDeletedMessages = ApiSerializer.Read<bool>(reader);
					try
					{
						session.StoreRecover(terminalID, gid, encryptionKey, recoverDeletedMessages);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// The password is read as a byte array, not as a string as in
			// StoreChangeMasterKeyPassword.
			case "StoreRecoverHome":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					byte[] masterKeyPassword = ApiSerializer.Read<byte[]>(reader);
					try
					{
						session.StoreRecoverHome(terminalID, masterKeyPassword);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid, then gid; the reply is the flag only.
			case "StoreRepairDatabase":
				{
					System.Guid terminalID = ApiSerializer.Read<System.Guid>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					try
					{
						session.StoreRepairDatabase(terminalID, gid);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Returns an AutoCreateStoreConfiguration, while the setter below takes an
			// AutoCreateConfiguration, which is a different type.
			case "StoreGetAutoCreateConfiguration":
				{
					AutoCreateStoreConfiguration rv;
					try
					{
						rv = session.StoreGetAutoCreateConfiguration();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AutoCreateStoreConfiguration>(writer, rv);
					return;
				}
			// Reads one AutoCreateConfiguration; the reply is the flag only.
			case "StoreSetAutoCreateConfiguration":
				{
					AutoCreateConfiguration config = ApiSerializer.Read<AutoCreateConfiguration>(reader);
					try
					{
						session.StoreSetAutoCreateConfiguration(config);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the Guid; the reply is the flag only.
			case "HomeCompact":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.HomeCompact(terminalId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads only the Guid, spelled System.Guid; the reply is the flag only.
			case "MasterCompact":
				{
					System.Guid terminalID = ApiSerializer.Read<System.Guid>(reader);
					try
					{
						session.MasterCompact(terminalID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads profileID and two log flags. It returns an MSBinaryString, the type the
			// ServerWorker cases below take as serverWorkerID.
			case "ServerWorkerRunProfile":
				{
					long profileID = ApiSerializer.Read<long>(reader);
					bool debugLogEnabled = ApiSerializer.Read<bool>(reader);
					bool writeConnectionDebugLog = ApiSerializer.Read<bool>(reader);
					MSBinaryString rv;
					try
					{
						rv = session.ServerWorkerRunProfile(profileID, debugLogEnabled, writeConnectionDebugLog);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSBinaryString>(writer, rv);
					return;
				}
			// Reads name, connector, type, properties and the two log flags. Here connector is
			// read before type, the reverse of ProfileTest.
			case "ServerWorkerRunTemporaryProfile":
				{
					string name = ApiSerializer.Read<string>(reader);
					string connector = ApiSerializer.Read<string>(reader);
					char type = ApiSerializer.Read<char>(reader);
					RecoveryProperties properties = ApiSerializer.Read<RecoveryProperties>(reader);
					bool debugLogEnabled = ApiSerializer.Read<bool>(reader);
					bool writeConnectionDebugLog = ApiSerializer.Read<bool>(reader);
					MSBinaryString rv;
					try
					{
						rv = session.ServerWorkerRunTemporaryProfile(name, connector, type, properties, debugLogEnabled, writeConnectionDebugLog);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSBinaryString>(writer, rv);
					return;
				}
			// Reads the MSBinaryString id; the reply is the flag only.
			case "ServerWorkerCancelAsync":
				{
					MSBinaryString serverWorkerID = ApiSerializer.Read<MSBinaryString>(reader);
					try
					{
						session.ServerWorkerCancelAsync(serverWorkerID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the id, fromVersion as a long and a timeout in milliseconds, and returns a
			// WorkerStatus.
			case "ServerWorkerGetStatus":
				{
					MSBinaryString serverWorkerID = ApiSerializer.Read<MSBinaryString>(reader);
					long fromVersion = ApiSerializer.Read<long>(reader);
					int millisecondsTimeout = ApiSerializer.Read<int>(reader);
					WorkerStatus rv;
					try
					{
						rv = session.ServerWorkerGetStatus(serverWorkerID, fromVersion, millisecondsTimeout);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<WorkerStatus>(writer, rv);
					return;
				}
			// Reads the id and returns the log as an MSMemoryStream.
			case "ServerWorkerDownloadDebugLog":
				{
					MSBinaryString serverWorkerID = ApiSerializer.Read<MSBinaryString>(reader);
					MSMemoryStream rv;
					try
					{
						rv = session.ServerWorkerDownloadDebugLog(serverWorkerID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<MSMemoryStream>(writer, rv);
					return;
				}
			// Reads the id; the reply is the flag only.
			case "ServerWorkerFree":
				{
					MSBinaryString serverWorkerID = ApiSerializer.Read<MSBinaryString>(reader);
					try
					{
						session.ServerWorkerFree(serverWorkerID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns a WorkerInfo array.
			case "ServerWorkerList":
				{
					WorkerInfo[] rv;
					try
					{
						rv = session.ServerWorkerList();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<WorkerInfo[]>(writer, rv);
					return;
				}
			// Reads nine values in parameter order, with the WorkerResultReport last; the reply is
			// the flag only.
			case "WorkerResultAdd":
				{
					// profileID is a long? and may arrive as null.
					long? profileID = ApiSerializer.Read<long?>(reader);
					string tempName = ApiSerializer.Read<string>(reader);
					char type = ApiSerializer.Read<char>(reader);
					int result = ApiSerializer.Read<int>(reader);
					DateTime startTime = ApiSerializer.Read<DateTime>(reader);
					DateTime completeTime = ApiSerializer.Read<DateTime>(reader);
					string machineName = ApiSerializer.Read<string>(reader);
					int itemsArchived = ApiSerializer.Read<int>(reader);
					WorkerResultReport report = ApiSerializer.Read<WorkerResultReport>(reader);
					try
					{
						session.WorkerResultAdd(profileID, tempName, type, result, startTime, completeTime, machineName, itemsArchived, report);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a DateRange, a long? profileID and a user name, and returns a
			// WorkerResultList.
			case "WorkerResultList":
				{
					DateRange dateRangeUtc = ApiSerializer.Read<DateRange>(reader);
					long? profileID = ApiSerializer.Read<long?>(reader);
					string userName = ApiSerializer.Read<string>(reader);
					WorkerResultList rv;
					try
					{
						rv = session.WorkerResultList(dateRangeUtc, profileID, userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<WorkerResultList>(writer, rv);
					return;
				}
			// Reads one long and returns a WorkerResultReport.
			case "WorkerResultDownloadReport":
				{
					long workerResultID = ApiSerializer.Read<long>(reader);
					WorkerResultReport rv;
					try
					{
						rv = session.WorkerResultDownloadReport(workerResultID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<WorkerResultReport>(writer, rv);
					return;
				}
			// Reads the Guid; the reply is the flag only.
			case "TerminalCancelAsync":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.TerminalCancelAsync(terminalId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid; the reply is the flag only.
			case "TerminalClose":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.TerminalClose(terminalId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the new Guid is the only result.
			case "TerminalCreate":
				{
					Guid rv;
					try
					{
						rv = session.TerminalCreate();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Guid>(writer, rv);
					return;
				}
			// Reads the Guid, waitMilliseconds and clear, and returns a TerminalMessage array.
			case "TerminalReadMessages":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					int waitMilliseconds = ApiSerializer.Read<int>(reader);
					bool clear = ApiSerializer.Read<bool>(reader);
					TerminalMessage[] rv;
					try
					{
						rv = session.TerminalReadMessages(terminalId, waitMilliseconds, clear);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<TerminalMessage[]>(writer, rv);
					return;
				}
			// Reads the Guid; the reply is the flag only.
			case "TerminalTest":
				{
					Guid terminalId = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.TerminalTest(terminalId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads input, waitSeconds and level, and returns a string.
			case "TestWait":
				{
					string input = ApiSerializer.Read<string>(reader);
					int waitSeconds = ApiSerializer.Read<int>(reader);
					int level = ApiSerializer.Read<int>(reader);
					string rv;
					try
					{
						rv = session.TestWait(input, waitSeconds, level);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads a stream, its hash string and two byte counts. The session fills two out
			// values.
			case "TestRpc":
				{
					MSMemoryStream inputData = ApiSerializer.Read<MSMemoryStream>(reader);
					string inputDataHash = ApiSerializer.Read<string>(reader);
					long outputCompressableBytes = ApiSerializer.Read<long>(reader);
					long outputUncompressableBytes = ApiSerializer.Read<long>(reader);
					MSMemoryStream outputData;
					string outputDataHash;
					try
					{
						session.TestRpc(inputData, inputDataHash, outputCompressableBytes, outputUncompressableBytes, out outputData, out outputDataHash);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					// The output stream is written before its hash, matching the out parameters'
					// order.
					ApiSerializer.Write<MSMemoryStream>(writer, outputData);
					ApiSerializer.Write<string>(writer, outputDataHash);
					return;
				}
			// Reads eight values, the four strings first. String is the same type as string, so
			// the wire format does not change.
			case "UserAdd":
				{
					String userName = ApiSerializer.Read<String>(reader);
					String password = ApiSerializer.Read<String>(reader);
					String distinguishedName = ApiSerializer.Read<String>(reader);
					String fullName = ApiSerializer.Read<String>(reader);
					bool isAdmin = ApiSerializer.Read<bool>(reader);
					UserRights2 rights = ApiSerializer.Read<UserRights2>(reader);
					LoginPrivileges loginPrivileges = ApiSerializer.Read<LoginPrivileges>(reader);
					AuthenticationType auth = ApiSerializer.Read<AuthenticationType>(reader);
					try
					{
						session.UserAdd(userName, password, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads userName, folder and name; the reply is the flag only.
			case "UserDataDelete":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserDataDelete(userName, folder, name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads userName and folder, and returns a string array.
			case "UserDataList":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					string[] rv;
					try
					{
						rv = session.UserDataList(userName, folder);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string[]>(writer, rv);
					return;
				}
			// Reads userName, folder and name, and returns a string.
			case "UserDataLoad":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					string rv;
					try
					{
						rv = session.UserDataLoad(userName, folder, name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes the same first three inputs as the load case, plus data; the reply is the flag
			// only.
			case "UserDataSave":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string folder = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					string data = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserDataSave(userName, folder, name, data);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Has no folder argument: it reads userName, name and data; the reply is the flag
			// only.
			case "UserDataSaveAppPassword":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					string data = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserDataSaveAppPassword(userName, name, data);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads userName and name; the reply is the flag only.
			case "UserDataDeleteAppPassword":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string name = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserDataDeleteAppPassword(userName, name);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a user name; the reply is the flag only.
			case "UserDelete":
				{
					String userName = ApiSerializer.Read<String>(reader);
					try
					{
						session.UserDelete(userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the old user name, then the new one; the reply is the flag only.
			case "UserRename":
				{
					string oldUserName = ApiSerializer.Read<string>(reader);
					string newUserName = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserRename(oldUserName, newUserName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Returns a ProfileDictionary, the same type ProfileDict returns.
			case "UserDict":
				{
					ProfileDictionary rv;
					try
					{
						rv = session.UserDict();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ProfileDictionary>(writer, rv);
					return;
				}
			// Reads a user name and two include flags, and returns a UserInfo.
			case "UserGetInfo":
				{
					String userName = ApiSerializer.Read<String>(reader);
					bool includeFolderAccess = ApiSerializer.Read<bool>(reader);
					bool includeMappings = ApiSerializer.Read<bool>(reader);
					UserInfo rv;
					try
					{
						rv = session.UserGetInfo(userName, includeFolderAccess, includeMappings);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<UserInfo>(writer, rv);
					return;
				}
			// Reads the same two include flags as UserGetInfo, without a user name, and returns a
			// UserList.
			case "UserList":
				{
					bool includeFolderAccess = ApiSerializer.Read<bool>(reader);
					bool includeMappings = ApiSerializer.Read<bool>(reader);
					UserList rv;
					try
					{
						rv = session.UserList(includeFolderAccess, includeMappings);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<UserList>(writer, rv);
					return;
				}
			// Takes no input; the result is a single string.
			case "UserPrimarySmtpMappingDict":
				{
					string rv;
					try
					{
						rv = session.UserPrimarySmtpMappingDict();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads userName, folder and a FolderAccess; the reply is the flag only.
			case "UserSetFolderAccess":
				{
					String userName = ApiSerializer.Read<String>(reader);
					String folder = ApiSerializer.Read<String>(reader);
					FolderAccess access = ApiSerializer.Read<FolderAccess>(reader);
					try
					{
						session.UserSetFolderAccess(userName, folder, access);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a user name; the reply is the flag only.
			case "UserClearFolderAccess":
				{
					String userName = ApiSerializer.Read<String>(reader);
					try
					{
						session.UserClearFolderAccess(userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads userName, a type string and a string array; the reply is the flag only.
			case "UserSetMappings":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string type = ApiSerializer.Read<string>(reader);
					string[] objects = ApiSerializer.Read<string[]>(reader);
					try
					{
						session.UserSetMappings(userName, type, objects);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads userName, then password; the reply is the flag only.
			case "UserSetPassword":
				{
					String userName = ApiSerializer.Read<String>(reader);
					String password = ApiSerializer.Read<String>(reader);
					try
					{
						session.UserSetPassword(userName, password);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the same values as UserAdd, in the same order, minus the password; the reply
			// is the flag only.
			case "UserUpdate":
				{
					string userName = ApiSerializer.Read<string>(reader);
					string distinguishedName = ApiSerializer.Read<string>(reader);
					string fullName = ApiSerializer.Read<string>(reader);
					bool isAdmin = ApiSerializer.Read<bool>(reader);
					UserRights2 rights = ApiSerializer.Read<UserRights2>(reader);
					LoginPrivileges loginPrivileges = ApiSerializer.Read<LoginPrivileges>(reader);
					AuthenticationType auth = ApiSerializer.Read<AuthenticationType>(reader);
					try
					{
						session.UserUpdate(userName, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a user name; the reply is the flag only.
			case "UserInitializeMFA":
				{
					string userName = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserInitializeMFA(userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a user name; the reply is the flag only.
			case "UserDisableMFA":
				{
					string userName = ApiSerializer.Read<string>(reader);
					try
					{
						session.UserDisableMFA(userName);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads one bool; the reply is the flag only.
			case "CloudSetArchiveAdminEnabled":
				{
					bool value = ApiSerializer.Read<bool>(reader);
					try
					{
						session.CloudSetArchiveAdminEnabled(value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the result is one bool.
			case "CloudGetArchiveAdminEnabled":
				{
					bool rv;
					try
					{
						rv = session.CloudGetArchiveAdminEnabled();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Takes no input and returns a ProcessStatistics.
			case "CloudGetProcessLiveStatistics":
				{
					ProcessStatistics rv;
					try
					{
						rv = session.CloudGetProcessLiveStatistics();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<ProcessStatistics>(writer, rv);
					return;
				}
			// Has no return value; the two out ints carry the counts.
			case "CloudGetUserLicenseCount":
				{
					int usedLicenseCount;
					int activeUserCount;
					try
					{
						session.CloudGetUserLicenseCount(out usedLicenseCount, out activeUserCount);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					// The counts go out in call order: usedLicenseCount, then activeUserCount.
					ApiSerializer.Write<int>(writer, usedLicenseCount);
					ApiSerializer.Write<int>(writer, activeUserCount);
					return;
				}
			// Takes no input and returns a TimeZoneList.
			case "TimeZoneList":
				{
					TimeZoneList rv;
					try
					{
						rv = session.TimeZoneList();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<TimeZoneList>(writer, rv);
					return;
				}
			// Int64 is long, so jobID uses the same wire form as the other long ids; returns a
			// Job.
			case "JobGetInfo":
				{
					Int64 jobID = ApiSerializer.Read<Int64>(reader);
					Job rv;
					try
					{
						rv = session.JobGetInfo(jobID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Job>(writer, rv);
					return;
				}
			// Reads jobID; the reply is the flag only.
			case "JobDelete":
				{
					Int64 jobID = ApiSerializer.Read<Int64>(reader);
					try
					{
						session.JobDelete(jobID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads jobID; the reply is the flag only.
			case "JobRun":
				{
					Int64 jobID = ApiSerializer.Read<Int64>(reader);
					try
					{
						session.JobRun(jobID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a Job and writes back the Job the session returns.
			case "JobAddOrUpdate":
				{
					Job job = ApiSerializer.Read<Job>(reader);
					Job rv;
					try
					{
						rv = session.JobAddOrUpdate(job);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Job>(writer, rv);
					return;
				}
			// Reads jobID; the reply is the flag only.
			case "JobCancelAsync":
				{
					Int64 jobID = ApiSerializer.Read<Int64>(reader);
					try
					{
						session.JobCancelAsync(jobID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a DateRange and an Int64? jobID that may be null, and returns a JobResultList.
			case "JobResultList":
				{
					DateRange dateRangeUtc = ApiSerializer.Read<DateRange>(reader);
					Int64? jobID = ApiSerializer.Read<Int64?>(reader);
					JobResultList rv;
					try
					{
						rv = session.JobResultList(dateRangeUtc, jobID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<JobResultList>(writer, rv);
					return;
				}
			// Takes no input and returns a JobStatusCollection.
			case "JobStatusList":
				{
					JobStatusCollection rv;
					try
					{
						rv = session.JobStatusList();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<JobStatusCollection>(writer, rv);
					return;
				}
			// Reads a long and returns the result as a string.
			case "JobResultDownload":
				{
					long jobResultID = ApiSerializer.Read<long>(reader);
					string rv;
					try
					{
						rv = session.JobResultDownload(jobResultID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Reads the criteria, a sort string and waitForResult, and returns an
			// AsyncSearchStatus.
			case "MessageSearchAsyncRun":
				{
					MessageSearchCriteria criteria = ApiSerializer.Read<MessageSearchCriteria>(reader);
					string sortCriteria = ApiSerializer.Read<string>(reader);
					// waitForResult is an int? and may arrive as null.
					int? waitForResult = ApiSerializer.Read<int?>(reader);
					AsyncSearchStatus rv;
					try
					{
						rv = session.MessageSearchAsyncRun(criteria, sortCriteria, waitForResult);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AsyncSearchStatus>(writer, rv);
					return;
				}
			// Reads the search id and waitForResult, and returns an AsyncSearchStatus.
			case "MessageSearchAsyncGetStatus":
				{
					string searchID = ApiSerializer.Read<string>(reader);
					int? waitForResult = ApiSerializer.Read<int?>(reader);
					AsyncSearchStatus rv;
					try
					{
						rv = session.MessageSearchAsyncGetStatus(searchID, waitForResult);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AsyncSearchStatus>(writer, rv);
					return;
				}
			// Reads the search id; the reply is the flag only.
			case "MessageSearchAsyncCancelAsync":
				{
					string searchID = ApiSerializer.Read<string>(reader);
					try
					{
						session.MessageSearchAsyncCancelAsync(searchID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the cache id, two int? values and a sort string, and returns a SearchResult2.
			case "MessageSearchAsyncResultGetItems":
				{
					string cacheID = ApiSerializer.Read<string>(reader);
					int? messageIndexStart = ApiSerializer.Read<int?>(reader);
					int? messageCount = ApiSerializer.Read<int?>(reader);
					string sortCriteria = ApiSerializer.Read<string>(reader);
					SearchResult2 rv;
					try
					{
						rv = session.MessageSearchAsyncResultGetItems(cacheID, messageIndexStart, messageCount, sortCriteria);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<SearchResult2>(writer, rv);
					return;
				}
			// Reads the cache id, gid, mid and a sort string, and returns a SearchResult2.
			case "MessageSearchAsyncResultFindItem":
				{
					string cacheID = ApiSerializer.Read<string>(reader);
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					string sortCriteria = ApiSerializer.Read<string>(reader);
					SearchResult2 rv;
					try
					{
						rv = session.MessageSearchAsyncResultFindItem(cacheID, gid, mid, sortCriteria);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<SearchResult2>(writer, rv);
					return;
				}
			// Reads the cache id and answers with a bool.
			case "MessageSearchAsyncResultKeepAlive":
				{
					string cacheID = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.MessageSearchAsyncResultKeepAlive(cacheID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads the cache id and answers with a bool.
			case "MessageSearchAsyncResultFree":
				{
					string cacheID = ApiSerializer.Read<string>(reader);
					bool rv;
					try
					{
						rv = session.MessageSearchAsyncResultFree(cacheID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads the cache id and a MessageIdentifier array, and answers with a bool.
			case "MessageSearchAsyncResultRemoveItems":
				{
					string cacheID = ApiSerializer.Read<string>(reader);
					MessageIdentifier[] messageList = ApiSerializer.Read<MessageIdentifier[]>(reader);
					bool rv;
					try
					{
						rv = session.MessageSearchAsyncResultRemoveItems(cacheID, messageList);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Takes no input and returns a string.
			case "TelemetryGenerateCurrentJSON":
				{
					string rv;
					try
					{
						rv = session.TelemetryGenerateCurrentJSON();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<string>(writer, rv);
					return;
				}
			// Takes no input; the result is one bool.
			case "TelemetryGetEnabled":
				{
					bool rv;
					try
					{
						rv = session.TelemetryGetEnabled();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads one bool; the reply is the flag only.
			case "TelemetrySetEnabled":
				{
					bool value = ApiSerializer.Read<bool>(reader);
					try
					{
						session.TelemetrySetEnabled(value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Returns a bool? that may be null, unlike the plain bool of
			// LicenseUpdateCheckGetEnabled.
			case "UpdateCheckGetEnabled":
				{
					bool? rv;
					try
					{
						rv = session.UpdateCheckGetEnabled();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool?>(writer, rv);
					return;
				}
			// Reads one bool; the reply is the flag only.
			case "UpdateCheckSetEnabled":
				{
					bool value = ApiSerializer.Read<bool>(reader);
					try
					{
						session.UpdateCheckSetEnabled(value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input; the result is one bool.
			case "LicenseUpdateCheckGetEnabled":
				{
					bool rv;
					try
					{
						rv = session.LicenseUpdateCheckGetEnabled();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<bool>(writer, rv);
					return;
				}
			// Reads one bool; the reply is the flag only.
			case "LicenseUpdateCheckSetEnabled":
				{
					bool value = ApiSerializer.Read<bool>(reader);
					try
					{
						session.LicenseUpdateCheckSetEnabled(value);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads a DateRangeType? that may be null, a recipient array and a ReportTimeZone; the
			// reply is the flag only.
			case "StatusReportSend":
				{
					DateRangeType? dateRange = ApiSerializer.Read<DateRangeType?>(reader);
					string[] recipients = ApiSerializer.Read<string[]>(reader);
					ReportTimeZone timeZone = ApiSerializer.Read<ReportTimeZone>(reader);
					try
					{
						session.StatusReportSend(dateRange, recipients, timeZone);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Takes no input and returns RetentionPolicies.
			case "RetentionPoliciesGet":
				{
					RetentionPolicies rv;
					try
					{
						rv = session.RetentionPoliciesGet();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RetentionPolicies>(writer, rv);
					return;
				}
			// Reads a RetentionPolicies; the reply is the flag only.
			case "RetentionPoliciesSet":
				{
					RetentionPolicies retentionPolicies = ApiSerializer.Read<RetentionPolicies>(reader);
					try
					{
						session.RetentionPoliciesSet(retentionPolicies);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the Guid; the reply is the flag only.
			case "RetentionPoliciesProcess":
				{
					Guid terminalID = ApiSerializer.Read<Guid>(reader);
					try
					{
						session.RetentionPoliciesProcess(terminalID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads gid and mid. There is no return value; three out RetentionPolicy values carry
			// the answer.
			case "RetentionPoliciesGetRetentionDetails":
				{
					int gid = ApiSerializer.Read<int>(reader);
					long mid = ApiSerializer.Read<long>(reader);
					RetentionPolicy keepPolicy;
					RetentionPolicy maximumKeepPolicy;
					RetentionPolicy deletePolicy;
					try
					{
						session.RetentionPoliciesGetRetentionDetails(gid, mid, out keepPolicy, out maximumKeepPolicy, out deletePolicy);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					// They are written in call order: keepPolicy, maximumKeepPolicy, then
					// deletePolicy.
					ApiSerializer.Write<RetentionPolicy>(writer, keepPolicy);
					ApiSerializer.Write<RetentionPolicy>(writer, maximumKeepPolicy);
					ApiSerializer.Write<RetentionPolicy>(writer, deletePolicy);
					return;
				}
			// Takes no input and returns RetentionPolicyErrors.
			case "RetentionPoliciesGetErrors":
				{
					RetentionPolicyErrors rv;
					try
					{
						rv = session.RetentionPoliciesGetErrors();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<RetentionPolicyErrors>(writer, rv);
					return;
				}
			// Takes no input and returns a CredentialList.
			case "CredentialsGet":
				{
					CredentialList rv;
					try
					{
						rv = session.CredentialsGet();
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<CredentialList>(writer, rv);
					return;
				}
			// Reads a long id and returns a Credential.
			case "CredentialGet":
				{
					long credentialID = ApiSerializer.Read<long>(reader);
					Credential rv;
					try
					{
						rv = session.CredentialGet(credentialID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Credential>(writer, rv);
					return;
				}
			// Reads a Credential and writes back the Credential the session returns.
			case "CredentialAdd":
				{
					Credential credential = ApiSerializer.Read<Credential>(reader);
					Credential rv;
					try
					{
						rv = session.CredentialAdd(credential);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<Credential>(writer, rv);
					return;
				}
			// Reads the id and a description; the reply is the flag only.
			case "CredentialChangeDescription":
				{
					long credentialID = ApiSerializer.Read<long>(reader);
					string description = ApiSerializer.Read<string>(reader);
					try
					{
						session.CredentialChangeDescription(credentialID, description);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the id and a CredentialSetting; the reply is the flag only.
			case "CredentialChangeSettings":
				{
					long credentialID = ApiSerializer.Read<long>(reader);
					CredentialSetting setting = ApiSerializer.Read<CredentialSetting>(reader);
					try
					{
						session.CredentialChangeSettings(credentialID, setting);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads the id; the reply is the flag only.
			case "CredentialDelete":
				{
					long credentialID = ApiSerializer.Read<long>(reader);
					try
					{
						session.CredentialDelete(credentialID);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					return;
				}
			// Reads an MSBinaryString session id and returns an AuthenticationSessionState3.
			case "AuthenticationSessionGetState":
				{
					MSBinaryString sessionId = ApiSerializer.Read<MSBinaryString>(reader);
					AuthenticationSessionState3 rv;
					try
					{
						rv = session.AuthenticationSessionGetState(sessionId);
					}
					catch (Exception ex)
					{
						ApiSerializer.WriteError(writer, ex);
						return;
					}
					writer.Write(false);
					ApiSerializer.Write<AuthenticationSessionState3>(writer, rv);
					return;
				}
			default:
				// An unknown method throws before anything is read or written, so no reply of any
				// kind is produced for it.
				throw new ArgumentOutOfRangeException(nameof(method), method);
		}
	}
}
