/*
 * Sends each operation of SessionContext through a dispatch handler: writes the arguments, hands the
 * request to the handler under the operation's name and reads the result and the out arguments from the
 * response, or throws the error the response carries.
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
/// Turns every SessionContext call into one blocking round trip through the DispatchHandler given
/// to the constructor. Each method serializes its arguments with ApiSerializer, in parameter order,
/// into a new MSMemoryStream and passes that stream to the handler with the operation's name as a
/// string. It then reads the handler's response stream: first ApiSerializer.ThrowIfError, then the
/// return value, then any out or ref values in declaration order. The delegate is the only state
/// shared between calls; every stream, writer and reader belongs to one call, and both streams are
/// disposed before the method returns. All members are explicit interface implementations, so
/// callers reach them only through a SessionContext reference.
/// </summary>
internal sealed class ApiServiceAdapter : SessionContext
{
	/// <summary>
	/// Contract for the transport. It receives the operation name exactly as each method spells it,
	/// plus the request stream, and must return a readable stream holding the error part followed
	/// by the values in the order the calling method reads them. Both the request stream and the
	/// returned stream are disposed by the adapter once the call ends, so the handler must not keep
	/// either one for later use.
	/// </summary>
	public delegate Stream DispatchHandler(string method, Stream requestStream);

	/// <summary>
	/// The one handler every operation goes through. It is readonly and checked for null in the
	/// constructor, so no method needs its own check before calling it.
	/// </summary>
	private readonly DispatchHandler _dispatch;

	public ApiServiceAdapter(DispatchHandler dispatch)
	{
		// A null handler is rejected here, so a misconfigured adapter fails at construction
		// instead of with a NullReferenceException on its first call.
		if (dispatch == null)
		{
			throw new ArgumentNullException(nameof(dispatch));
		}

		_dispatch = dispatch;
	}

	/// <summary>
	/// Takes no arguments, so the request stream reaches the handler with nothing written to it by
	/// this method. After the error check, the whole reply is read as one ActiveSession array.
	/// </summary>
	ActiveSession[] SessionContext.ActiveSessionList()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			// The writer is never disposed. Disposing a BinaryWriter also closes its underlying
			// stream, and requestStream has to stay open until the handler has used it; the outer
			// using block closes it afterwards.
			BinaryWriter writer = new BinaryWriter(requestStream);
			// Flush pushes anything the writer still holds into requestStream. The stream's
			// position is left at the end of the written data; it is not rewound before the
			// handler receives it.
			writer.Flush();
			// This call blocks until the handler returns. The using block disposes the response
			// stream after reading, and also when ThrowIfError or a Read throws.
			using (Stream responseStream = _dispatch("ActiveSessionList", requestStream))
			{
				// If the handler returns null, this BinaryReader constructor throws
				// ArgumentNullException, so the handler has to return a stream even for operations
				// with no result.
				BinaryReader reader = new BinaryReader(responseStream);
				// Runs before any Read, so a failed operation surfaces as an exception instead of
				// its error content being parsed as a result.
				ApiSerializer.ThrowIfError(reader);
				// Whatever the handler wrote after the error part is read here as the array. A
				// layout mismatch between the handler's writer and this reader shows up at this
				// point.
				return ApiSerializer.Read<ActiveSession[]>(reader);
			}
		}
	}

	/// <summary>
	/// The request holds terminalID, methodName and args in that order. methodName is only data
	/// inside the request; the handler itself is always addressed with the fixed name ApiInvoke.
	/// One string is read back.
	/// </summary>
	string SessionContext.ApiInvoke(Guid terminalID, string methodName, RecoveryProperties args)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<string>(writer, methodName);
			ApiSerializer.Write<RecoveryProperties>(writer, args);
			writer.Flush();
			using (Stream responseStream = _dispatch("ApiInvoke", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Same empty request as ActiveSessionList, but the reply after the error check is a single
	/// string.
	/// </summary>
	string SessionContext.ApiHelp()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ApiHelp", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Sends success, the type char and the two string arrays as four separate values. This method
	/// does not compare the lengths of props and values. No result is read: the response is only
	/// checked for an error and then disposed, so any further content in it is ignored.
	/// </summary>
	void SessionContext.AuditProfileRun(bool success, char type, string[] props, string[] values)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, success);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<string[]>(writer, props);
			ApiSerializer.Write<string[]>(writer, values);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditProfileRun", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes seven values: terminalID, the two timestamps, the two filter strings, the nullable
	/// filterSuccess and maxResults. The reply holds the record array followed by one bool.
	/// </summary>
	AuditEventRecord[] SessionContext.AuditLogReadEvents(Guid terminalID, DateTime fromTimestampIncluding, DateTime toTimestampExcluding, string filterEventType, string filterUserName, bool? filterSuccess, int maxResults, out bool resultContainsAllResults)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<DateTime>(writer, fromTimestampIncluding);
			ApiSerializer.Write<DateTime>(writer, toTimestampExcluding);
			ApiSerializer.Write<string>(writer, filterEventType);
			ApiSerializer.Write<string>(writer, filterUserName);
			ApiSerializer.Write<bool?>(writer, filterSuccess);
			ApiSerializer.Write<int>(writer, maxResults);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditLogReadEvents", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				// The array is read before the bool, matching the order in the reply. Swapping
				// these two reads would misparse the stream.
				AuditEventRecord[] rv = ApiSerializer.Read<AuditEventRecord[]>(reader);
				// An out parameter must be assigned before a normal return. When ThrowIfError
				// throws, the method leaves without assigning it, which C# permits.
				resultContainsAllResults = ApiSerializer.Read<bool>(reader);
				return rv;
			}
		}
	}

	/// <summary>
	/// One AuditEventType goes out and one bool comes back. How the enum is encoded is left to
	/// ApiSerializer.Write.
	/// </summary>
	bool SessionContext.AuditEnabled(AuditEventType eventType)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<AuditEventType>(writer, eventType);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID and date, then returns the MSMemoryStream that ApiSerializer.Read builds
	/// from the reply. responseStream is disposed as this method returns, but nothing here disposes
	/// the returned stream, so that stays with the caller.
	/// </summary>
	MSMemoryStream SessionContext.AuditLogGetExportDataForDate(Guid terminalID, DateTime date)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<DateTime>(writer, date);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditLogGetExportDataForDate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSMemoryStream>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, date and reason in that order. The method is void, so success is shown
	/// only by ThrowIfError not throwing.
	/// </summary>
	void SessionContext.AuditLogDeleteLogFilesForDate(Guid terminalID, DateTime date, string reason)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<DateTime>(writer, date);
			ApiSerializer.Write<string>(writer, reason);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditLogDeleteLogFilesForDate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// progress is written as a plain int with no range check in this method. A value such as 150
	/// or -1 would go out unchanged.
	/// </summary>
	void SessionContext.AuditLogSetPercentProgress(Guid terminalID, int progress)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, progress);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditLogSetPercentProgress", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Reads one DateTime after the error check. Any Kind or time-zone handling is whatever
	/// ApiSerializer does; nothing here adjusts the value.
	/// </summary>
	DateTime SessionContext.AuditLogGetOldestLogFileDate()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuditLogGetOldestLogFileDate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<DateTime>(reader);
			}
		}
	}

	/// <summary>
	/// The date is written exactly as given. This method does no date arithmetic, so the caller has
	/// to compute the value the parameter name describes, for example UTC today minus seven days.
	/// </summary>
	DashboardInfo SessionContext.DashboardGetInfo(DateTime sevenDaysAgoDateUtc)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<DateTime>(writer, sevenDaysAgoDateUtc);
			writer.Flush();
			using (Stream responseStream = _dispatch("DashboardGetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<DashboardInfo>(reader);
			}
		}
	}

	/// <summary>
	/// Empty request; the reply is a DirectoryGroup array.
	/// </summary>
	DirectoryGroup[] SessionContext.DirectoryGetGroups()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectoryGetGroups", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<DirectoryGroup[]>(reader);
			}
		}
	}

	/// <summary>
	/// dryRun is the only argument. The reply is read as a DirectoryUser array whatever the flag's
	/// value, because this code does not branch on it.
	/// </summary>
	DirectoryUser[] SessionContext.DirectorySync(bool dryRun)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, dryRun);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectorySync", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<DirectoryUser[]>(reader);
			}
		}
	}

	/// <summary>
	/// userName is written before password. The bool is read only after a successful error check,
	/// so a false return and a thrown error are separate outcomes for the caller.
	/// </summary>
	bool SessionContext.DirectoryTestAuthentication(string userName, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectoryTestAuthentication", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends one username string and reads one AuthenticationResult2.
	/// </summary>
	AuthenticationResult2 SessionContext.DirectoryInitOpenIDAuthenticationTest(string username)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, username);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectoryInitOpenIDAuthenticationTest", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<AuthenticationResult2>(reader);
			}
		}
	}

	/// <summary>
	/// Sends four values: serverName, ssl, userName, password. DirectoryGetLdapBaseDNBrowseTree has
	/// a protocol string and an ignoreSslPolicyErrors flag where this method has the single ssl
	/// flag. Both read one BrowseTreeNode.
	/// </summary>
	BrowseTreeNode SessionContext.DirectoryGetADBaseDNBrowseTree(string serverName, bool ssl, string userName, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, serverName);
			ApiSerializer.Write<bool>(writer, ssl);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectoryGetADBaseDNBrowseTree", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<BrowseTreeNode>(reader);
			}
		}
	}

	/// <summary>
	/// Sends five values: protocol second and ignoreSslPolicyErrors third, after serverName. The
	/// handler registered under this name has to read them in exactly this order.
	/// </summary>
	BrowseTreeNode SessionContext.DirectoryGetLdapBaseDNBrowseTree(string serverName, string protocol, bool ignoreSslPolicyErrors, string userName, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, serverName);
			ApiSerializer.Write<string>(writer, protocol);
			ApiSerializer.Write<bool>(writer, ignoreSslPolicyErrors);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("DirectoryGetLdapBaseDNBrowseTree", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<BrowseTreeNode>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one bool back.
	/// </summary>
	bool SessionContext.UseOpenIDConnect()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("UseOpenIDConnect", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends only isLongRunning. StoreThaw is a separate call with its own request; the adapter
	/// keeps no record of an outstanding freeze, so pairing the two calls is up to the caller.
	/// </summary>
	void SessionContext.StoreFreeze(bool isLongRunning)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, isLongRunning);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreFreeze", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request and no result. It neither checks for nor records a preceding StoreFreeze.
	/// </summary>
	void SessionContext.StoreThaw()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreThaw", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, targetDirectory and excludeIndex. System.Guid here is the same type as
	/// the Guid used in the other signatures.
	/// </summary>
	void SessionContext.StoreBackup(System.Guid terminalID, string targetDirectory, bool excludeIndex)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<System.Guid>(writer, terminalID);
			ApiSerializer.Write<string>(writer, targetDirectory);
			ApiSerializer.Write<bool>(writer, excludeIndex);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreBackup", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the two directory strings after terminalID, source before target. Nothing here tells
	/// them apart, so arguments swapped at a call site are swapped on the wire as well.
	/// </summary>
	void SessionContext.StoreBackupHome(Guid terminalID, string sourceDirectory, string targetDirectory)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<string>(writer, sourceDirectory);
			ApiSerializer.Write<string>(writer, targetDirectory);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreBackupHome", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Only terminalID is sent, and there is no result.
	/// </summary>
	void SessionContext.StoreRenewMasterKey(Guid terminalID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRenewMasterKey", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the old password, then the new one, as two strings. There is no return value, so a
	/// rejection can reach the caller only through ThrowIfError.
	/// </summary>
	void SessionContext.StoreChangeMasterKeyPassword(string oldPassword, string newPassword)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, oldPassword);
			ApiSerializer.Write<string>(writer, newPassword);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreChangeMasterKeyPassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request; the single bool is the whole reply after the error check.
	/// </summary>
	bool SessionContext.StoreMasterKeyIsPasswordProtected()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreMasterKeyIsPasswordProtected", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the storePassphrase flag and reads one RecoveryKey object back.
	/// </summary>
	RecoveryKey SessionContext.StoreGenerateRecoveryKey(bool storePassphrase)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, storePassphrase);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGenerateRecoveryKey", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RecoveryKey>(reader);
			}
		}
	}

	/// <summary>
	/// No arguments; one bool back.
	/// </summary>
	bool SessionContext.StoreCanRunArchiveProfiles()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreCanRunArchiveProfiles", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid as an int, then the passphrase string, and returns the single bool in the reply.
	/// </summary>
	bool SessionContext.FileGroupEnsureKeyFileIsCurrent(int gid, string passphrase)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<string>(writer, passphrase);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupEnsureKeyFileIsCurrent", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends gid alone; the reply is one PassphraseDescription.
	/// </summary>
	PassphraseDescription SessionContext.FileGroupGetPassphraseDescription(int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupGetPassphraseDescription", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<PassphraseDescription>(reader);
			}
		}
	}

	/// <summary>
	/// Writes name, properties and the requested FileGroupState in that order. The int read back is
	/// the call's result and has the same type as the gid parameters the other FileGroup methods
	/// take.
	/// </summary>
	int SessionContext.FileGroupAttach(string name, FileGroupProperties properties, FileGroupState requestedState)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			ApiSerializer.Write<FileGroupState>(writer, requestedState);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupAttach", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<int>(reader);
			}
		}
	}

	/// <summary>
	/// Sends a FileGroupProperties and returns the one read from the reply. This code does not
	/// modify the argument object, so any change is visible to callers only through the return
	/// value.
	/// </summary>
	FileGroupProperties SessionContext.FileGroupMaybeFixStandardStore(FileGroupProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupMaybeFixStandardStore", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<FileGroupProperties>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, then gid; no result.
	/// </summary>
	void SessionContext.FileGroupCompact(Guid terminalID, int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupCompact", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Only the properties object is written. Unlike FileGroupAttach, no int result is read back.
	/// </summary>
	void SessionContext.FileGroupCreate(FileGroupProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupCreate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends gid alone.
	/// </summary>
	void SessionContext.FileGroupDetach(int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupDetach", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Void, so the outcome of the check reaches the caller only as an exception from ThrowIfError;
	/// a normal return carries no data.
	/// </summary>
	void SessionContext.FileGroupConnectivityCheck(FileGroupProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupConnectivityCheck", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Same request as FileGroupConnectivityCheck, a single FileGroupProperties, but reads a string
	/// array back.
	/// </summary>
	string[] SessionContext.FileGroupListOfKnownDatabases(FileGroupProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupListOfKnownDatabases", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string[]>(reader);
			}
		}
	}

	/// <summary>
	/// includeSize is the only argument. The reply is one object of the FileGroupList type.
	/// </summary>
	FileGroupList SessionContext.FileGroupList(bool includeSize)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, includeSize);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<FileGroupList>(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, then a FileGroupState; this is the same enum FileGroupAttach sends as
	/// requestedState.
	/// </summary>
	void SessionContext.FileGroupSetRequestedState(int gid, FileGroupState value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<FileGroupState>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupSetRequestedState", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, then the new name. Nothing is read back, so unlike ProfileRename the caller gets
	/// no replacement name.
	/// </summary>
	void SessionContext.FileGroupRename(int gid, string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupRename", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, then the whole properties object.
	/// </summary>
	void SessionContext.FileGroupSetProperties(int gid, FileGroupProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<FileGroupProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupSetProperties", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No arguments and no result.
	/// </summary>
	void SessionContext.FileGroupSynchronize()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupSynchronize", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID and gid, the same layout as FileGroupCompact but under a different
	/// operation name.
	/// </summary>
	void SessionContext.FileGroupUpgrade(Guid terminalID, int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupUpgrade", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// gid is an Int32? here, so null is written in whatever form ApiSerializer uses for a missing
	/// value. FileGroupVerifyAll is a separate call with no gid at all.
	/// </summary>
	void SessionContext.FileGroupVerify(Guid terminalID, Int32? gid, bool includeIndexes)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<Int32?>(writer, gid);
			ApiSerializer.Write<bool>(writer, includeIndexes);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupVerify", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID and includeIndexes only.
	/// </summary>
	void SessionContext.FileGroupVerifyAll(Guid terminalID, bool includeIndexes)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<bool>(writer, includeIndexes);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupVerifyAll", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// gid is written before sourceGid. Both are plain ints, so arguments swapped at a call site
	/// would still serialize and reach the handler in the swapped order.
	/// </summary>
	void SessionContext.FileGroupMerge(Guid terminalID, int gid, int sourceGid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<int>(writer, sourceGid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupMerge", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes five values: terminalID, the sourceGids array, and the three nullable numbers
	/// targetGid, startGid and startMid. Each of the three may be null on its own.
	/// </summary>
	void SessionContext.FileGroupTransfer(Guid terminalID, int[] sourceGids, int? targetGid, int? startGid, long? startMid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int[]>(writer, sourceGids);
			ApiSerializer.Write<int?>(writer, targetGid);
			ApiSerializer.Write<int?>(writer, startGid);
			ApiSerializer.Write<long?>(writer, startMid);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileGroupTransfer", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends the directory string alone.
	/// </summary>
	void SessionContext.FileSystemCreateDir(string directory)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, directory);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileSystemCreateDir", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// The reply is read as a single string, not an array, so any split into separate directory
	/// names happens in the caller.
	/// </summary>
	string SessionContext.FileSystemGetSubdirs(string directory)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, directory);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileSystemGetSubdirs", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Void, so the outcome of the write test reaches the caller only through ThrowIfError.
	/// </summary>
	void SessionContext.FileSystemTestWrite(string directory)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, directory);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileSystemTestWrite", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes directory, then missingAllowed; one bool back.
	/// </summary>
	bool SessionContext.FileSystemDirectoryIsEmpty(string directory, bool missingAllowed)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, directory);
			ApiSerializer.Write<bool>(writer, missingAllowed);
			writer.Flush();
			using (Stream responseStream = _dispatch("FileSystemDirectoryIsEmpty", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes sourceArchive before targetArchive; the reply is one RenameWarning object.
	/// </summary>
	RenameWarning SessionContext.ArchiveGetRenameWarnings(string sourceArchive, string targetArchive)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, sourceArchive);
			ApiSerializer.Write<string>(writer, targetArchive);
			writer.Flush();
			using (Stream responseStream = _dispatch("ArchiveGetRenameWarnings", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RenameWarning>(reader);
			}
		}
	}

	/// <summary>
	/// Sends one folder string; no result.
	/// </summary>
	void SessionContext.FolderCreate(string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderCreate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes folder, then the ignoreNonEmptyFolders flag.
	/// </summary>
	void SessionContext.FolderDelete(string folder, bool ignoreNonEmptyFolders)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<bool>(writer, ignoreNonEmptyFolders);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends only the folder. Unlike FolderDelete, there is no flag.
	/// </summary>
	void SessionContext.FolderDeleteEmpty(string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderDeleteEmpty", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes folder, maxLevels and filterIfAdminPreviewBlocked. maxLevels is not checked here, so
	/// zero or a negative value reaches the handler unchanged.
	/// </summary>
	RalviRio.Common.Types.FolderTreeNode SessionContext.FolderGetChildFolders(string folder, int maxLevels, bool filterIfAdminPreviewBlocked)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<int>(writer, maxLevels);
			ApiSerializer.Write<bool>(writer, filterIfAdminPreviewBlocked);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderGetChildFolders", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RalviRio.Common.Types.FolderTreeNode>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the same three values as FolderGetChildFolders, plus dontFilterFirstLevel as a fourth.
	/// Both methods read a RalviRio.Common.Types.FolderTreeNode, named in full.
	/// </summary>
	RalviRio.Common.Types.FolderTreeNode SessionContext.FolderGetChildFoldersGeneral(string folder, int maxLevels, bool filterIfAdminPreviewBlocked, bool dontFilterFirstLevel)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<int>(writer, maxLevels);
			ApiSerializer.Write<bool>(writer, filterIfAdminPreviewBlocked);
			ApiSerializer.Write<bool>(writer, dontFilterFirstLevel);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderGetChildFoldersGeneral", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RalviRio.Common.Types.FolderTreeNode>(reader);
			}
		}
	}

	/// <summary>
	/// One folder string out, one bool back.
	/// </summary>
	bool SessionContext.FolderExists(string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderExists", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, fromFolder and toFolder in that order.
	/// </summary>
	void SessionContext.FolderMove(Guid terminalID, string fromFolder, string toFolder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<string>(writer, fromFolder);
			ApiSerializer.Write<string>(writer, toFolder);
			writer.Flush();
			using (Stream responseStream = _dispatch("FolderMove", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request; the reply is an IndexInfoList.
	/// </summary>
	IndexInfoList SessionContext.IndexList()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("IndexList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<IndexInfoList>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, the folder string and gid, in that order.
	/// </summary>
	void SessionContext.IndexRebuild(Guid terminalID, string folder, int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("IndexRebuild", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No arguments. The reply is read as an int array, the same element type as gid elsewhere in
	/// this class.
	/// </summary>
	int[] SessionContext.IndexGetFileGroupsWithIndexesNeedingRebuild()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("IndexGetFileGroupsWithIndexesNeedingRebuild", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<int[]>(reader);
			}
		}
	}

	/// <summary>
	/// No arguments and no result. IndexRebuildSelected is a separate call; the adapter keeps
	/// nothing between the two.
	/// </summary>
	void SessionContext.IndexSelectAllForRebuild()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("IndexSelectAllForRebuild", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalID only.
	/// </summary>
	void SessionContext.IndexRebuildSelected(Guid terminalID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			writer.Flush();
			using (Stream responseStream = _dispatch("IndexRebuildSelected", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// The reply holds a string, then a bool. The string is read first into rv so that valid can be
	/// read next, and rv is returned afterwards.
	/// </summary>
	string SessionContext.LicenseGetBasicInfo(out bool valid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetBasicInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				string rv = ApiSerializer.Read<string>(reader);
				valid = ApiSerializer.Read<bool>(reader);
				return rv;
			}
		}
	}

	/// <summary>
	/// Same reply layout as LicenseGetBasicInfo, a string then a bool, under a different operation
	/// name.
	/// </summary>
	string SessionContext.LicenseGetInfo(out bool valid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				string rv = ApiSerializer.Read<string>(reader);
				valid = ApiSerializer.Read<bool>(reader);
				return rv;
			}
		}
	}

	/// <summary>
	/// No input; one string back.
	/// </summary>
	string SessionContext.LicenseGetMachineNameForActivation()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetMachineNameForActivation", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one string back, read the same way as LicenseGetMachineNameForActivation.
	/// </summary>
	string SessionContext.LicenseGetVersionForActivation()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetVersionForActivation", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one string back.
	/// </summary>
	string SessionContext.LicenseGetOperatingSystemDisplayNameForActivation()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetOperatingSystemDisplayNameForActivation", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one bool back.
	/// </summary>
	bool SessionContext.LicenseGetEffectiveIsLimitedTrial()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseGetEffectiveIsLimitedTrial", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the info string. The only value in the reply is the bool for valid, and it is
	/// assigned only if ThrowIfError does not throw.
	/// </summary>
	void SessionContext.LicenseSetInfo(string info, out bool valid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, info);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseSetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				valid = ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the MIME stream, the jobs array and an optional archive date; the reply is one
	/// ArchivedMessageResult array. mimeStream is written into the request but not disposed here,
	/// so the caller keeps it.
	/// </summary>
	ArchivedMessageResult[] SessionContext.MessageArchive(MSMemoryStream mimeStream, ArchiveJob[] jobs, DateTime? arcDateUtc)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSMemoryStream>(writer, mimeStream);
			ApiSerializer.Write<ArchiveJob[]>(writer, jobs);
			ApiSerializer.Write<DateTime?>(writer, arcDateUtc);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageArchive", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ArchivedMessageResult[]>(reader);
			}
		}
	}

	/// <summary>
	/// Sends one folder string; no result.
	/// </summary>
	void SessionContext.MessageArchiveFinished(string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageArchiveFinished", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// The message is given as gid (int) and mid (long), the pair the other Message methods also
	/// use, followed by the reason string.
	/// </summary>
	void SessionContext.MessageDelete(int gid, long mid, string reason)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<string>(writer, reason);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends nine values: three strings, a bool, the nullable date, sent, autoMove and the two
	/// nullable hints. Reads four values back: the RequiredAction, then arcDate, gid and mid, each
	/// nullable.
	/// </summary>
	RequiredAction SessionContext.MessageGetRequiredAction(string folder, string messageID, string headerHash, bool headerHashContainsMapiClientSubmitTime, DateTime? date, bool sent, bool autoMove, int? gidHint, long? midHint, out DateTime? arcDate, out int? gid, out long? mid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<string>(writer, messageID);
			ApiSerializer.Write<string>(writer, headerHash);
			ApiSerializer.Write<bool>(writer, headerHashContainsMapiClientSubmitTime);
			ApiSerializer.Write<DateTime?>(writer, date);
			ApiSerializer.Write<bool>(writer, sent);
			ApiSerializer.Write<bool>(writer, autoMove);
			ApiSerializer.Write<int?>(writer, gidHint);
			ApiSerializer.Write<long?>(writer, midHint);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageGetRequiredAction", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				// The result is read first and held in rv because the three out values follow it
				// in the reply. Returning before reading them would leave them unassigned, which
				// C# rejects at compile time.
				RequiredAction rv = ApiSerializer.Read<RequiredAction>(reader);
				arcDate = ApiSerializer.Read<DateTime?>(reader);
				gid = ApiSerializer.Read<int?>(reader);
				mid = ApiSerializer.Read<long?>(reader);
				return rv;
			}
		}
	}

	/// <summary>
	/// gid and mid in, one bool out.
	/// </summary>
	bool SessionContext.MessageIsAdminPreviewBlocked(int gid, long mid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageIsAdminPreviewBlocked", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes folder, complete and checkBlockedAdminPreview. The reply is a MessageInfoList, a
	/// different type from what MessageListImap returns.
	/// </summary>
	MessageInfoList SessionContext.MessageList(string folder, bool complete, bool checkBlockedAdminPreview)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<bool>(writer, complete);
			ApiSerializer.Write<bool>(writer, checkBlockedAdminPreview);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MessageInfoList>(reader);
			}
		}
	}

	/// <summary>
	/// Sends only folder. The reply is read as the MessageList type, which this class returns only
	/// here.
	/// </summary>
	MessageList SessionContext.MessageListImap(string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageListImap", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MessageList>(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, mid, then the destination folder.
	/// </summary>
	void SessionContext.MessageMove(int gid, long mid, string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageMove", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Void, with two out values read in order: archiveInfo, then mimeEntity. The two include flags
	/// are only sent; this code reads mimeEntity whatever their values, so what arrives when
	/// includeMimeEntity is false depends on the reply.
	/// </summary>
	void SessionContext.MessageRetrieve(int gid, long mid, bool includeMimeEntity, bool includeMimeEntityBodyData, out MessageArchiveInfo archiveInfo, out EmailValidator mimeEntity)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<bool>(writer, includeMimeEntity);
			ApiSerializer.Write<bool>(writer, includeMimeEntityBodyData);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieve", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				archiveInfo = ApiSerializer.Read<MessageArchiveInfo>(reader);
				mimeEntity = ApiSerializer.Read<EmailValidator>(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, mid and eid; eid is a long like mid. The reply is one MSMemoryStream, which this
	/// method does not dispose.
	/// </summary>
	MSMemoryStream SessionContext.MessageRetrieveAttachment(int gid, long mid, long eid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<long>(writer, eid);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieveAttachment", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSMemoryStream>(reader);
			}
		}
	}

	/// <summary>
	/// Addresses the message like MessageRetrieveAttachment but without eid, and adds the xralvirio
	/// flag.
	/// </summary>
	MSMemoryStream SessionContext.MessageRetrieveMimeStream(int gid, long mid, bool xralvirio)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<bool>(writer, xralvirio);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieveMimeStream", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSMemoryStream>(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid and mid; the headers come back as one string.
	/// </summary>
	string SessionContext.MessageRetrieveHeaders(int gid, long mid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieveHeaders", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Same gid, mid, eid request as MessageRetrieveAttachment, sent under its own operation name.
	/// </summary>
	MSMemoryStream SessionContext.MessageRetrieveMimeEntityData(int gid, long mid, long eid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<long>(writer, eid);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieveMimeEntityData", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSMemoryStream>(reader);
			}
		}
	}

	/// <summary>
	/// Same three values again, but only a long is read, where MessageRetrieveMimeEntityData reads
	/// a stream.
	/// </summary>
	long SessionContext.MessageRetrieveMimeEntityDataLength(int gid, long mid, long eid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<long>(writer, eid);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageRetrieveMimeEntityDataLength", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<long>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, the criteria object and idsOnly. One SearchResult2 comes back, the same
	/// type the async result methods return.
	/// </summary>
	SearchResult2 SessionContext.MessageSearch(Guid terminalID, MessageSearchCriteria criteria, bool idsOnly)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<MessageSearchCriteria>(writer, criteria);
			ApiSerializer.Write<bool>(writer, idsOnly);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearch", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<SearchResult2>(reader);
			}
		}
	}

	/// <summary>
	/// Writes six values, five strings followed by the attachment stream. attachmentStream is
	/// serialized into the request and left for the caller to dispose.
	/// </summary>
	void SessionContext.MessageSend(string recipientEmailAddress, string subject, string bodyText, string attachmentFileName, string attachmentMimeType, MSMemoryStream attachmentStream)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, recipientEmailAddress);
			ApiSerializer.Write<string>(writer, subject);
			ApiSerializer.Write<string>(writer, bodyText);
			ApiSerializer.Write<string>(writer, attachmentFileName);
			ApiSerializer.Write<string>(writer, attachmentMimeType);
			ApiSerializer.Write<MSMemoryStream>(writer, attachmentStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSend", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes three strings and a MessageIdentifier array. Unlike MessageSend, there is no
	/// attachment stream.
	/// </summary>
	void SessionContext.MessageSendBulk(string recipientEmailAddress, string subject, string bodyText, MessageIdentifier[] messageIdentifiers)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, recipientEmailAddress);
			ApiSerializer.Write<string>(writer, subject);
			ApiSerializer.Write<string>(writer, bodyText);
			ApiSerializer.Write<MessageIdentifier[]>(writer, messageIdentifiers);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSendBulk", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid, mid and the sent flag.
	/// </summary>
	void SessionContext.MessageSetSent(int gid, long mid, bool sent)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<bool>(writer, sent);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSetSent", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// name is a ref parameter. Its current value is written fourth of six arguments, and after the
	/// long result the reply carries a string that replaces it.
	/// </summary>
	long SessionContext.ProfileAdd(string userName, char type, string connector, ref string name, RecoveryProperties properties, string serverSideExecution)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<string>(writer, connector);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			ApiSerializer.Write<string>(writer, serverSideExecution);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileAdd", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				long rv = ApiSerializer.Read<long>(reader);
				// The caller's variable ends up holding the string from the reply, even when it
				// equals what was sent. On an error, ThrowIfError throws first and the variable
				// keeps its old value.
				name = ApiSerializer.Read<string>(reader);
				return rv;
			}
		}
	}

	/// <summary>
	/// Writes profileID, connector and properties in that order.
	/// </summary>
	void SessionContext.ProfileConnectorChange(long profileID, string connector, RecoveryProperties properties)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<string>(writer, connector);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileConnectorChange", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes profileID, then the new user name.
	/// </summary>
	void SessionContext.ProfileChangeUserName(long profileID, string userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<string>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileChangeUserName", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends profileID only.
	/// </summary>
	void SessionContext.ProfileDelete(long profileID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// type is a char?, so callers can send null instead of a type. ProfileStatusList takes a char
	/// array in the same position.
	/// </summary>
	ProfileList SessionContext.ProfileList(string userName, char? type)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<char?>(writer, type);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ProfileList>(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, then the types array; the reply is a ProfileStatus array.
	/// </summary>
	ProfileStatus[] SessionContext.ProfileStatusList(string userName, char[] types)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<char[]>(writer, types);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileStatusList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ProfileStatus[]>(reader);
			}
		}
	}

	/// <summary>
	/// profileID in, one Profile2 out.
	/// </summary>
	Profile2 SessionContext.ProfileGetInfo(long profileID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileGetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Profile2>(reader);
			}
		}
	}

	/// <summary>
	/// No arguments. Returns a ProfileDictionary, the same type UserDict returns.
	/// </summary>
	ProfileDictionary SessionContext.ProfileDict()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileDict", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ProfileDictionary>(reader);
			}
		}
	}

	/// <summary>
	/// Writes profileID, properties and serverSideExecution; the last two appear in the same
	/// relative order as in ProfileAdd.
	/// </summary>
	void SessionContext.ProfileUpdate(long profileID, RecoveryProperties properties, string serverSideExecution)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			ApiSerializer.Write<string>(writer, serverSideExecution);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileUpdate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// As with ProfileAdd's name, the ref string is written and then replaced by the one string in
	/// the reply. There is no separate return value.
	/// </summary>
	void SessionContext.ProfileRename(long profileID, ref string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileRename", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				name = ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes five values, ending with writeConnectionDebugLog. ProfileGetFolders writes the same
	/// sequence; it differs only in its operation name and in reading a BrowseTreeNode.
	/// </summary>
	void SessionContext.ProfileTest(string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<string>(writer, connector);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			ApiSerializer.Write<bool>(writer, writeConnectionDebugLog);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileTest", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Same request as ProfileTest; one BrowseTreeNode is read back.
	/// </summary>
	BrowseTreeNode SessionContext.ProfileGetFolders(string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<string>(writer, connector);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			ApiSerializer.Write<bool>(writer, writeConnectionDebugLog);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileGetFolders", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<BrowseTreeNode>(reader);
			}
		}
	}

	/// <summary>
	/// Sends mailAddress only; the reply is a ThunderbirdConfig.
	/// </summary>
	ThunderbirdConfig SessionContext.ProfileThunderbirdAutoConfig(string mailAddress)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, mailAddress);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileThunderbirdAutoConfig", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ThunderbirdConfig>(reader);
			}
		}
	}

	/// <summary>
	/// Writes six values: the four strings owner, mailAddress, userName and password, then
	/// journalMailbox and ignoreSSLPolicyErrors.
	/// </summary>
	EwsAutoConfigResult SessionContext.ProfileEWSAutoConfig(string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, owner);
			ApiSerializer.Write<string>(writer, mailAddress);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, password);
			ApiSerializer.Write<bool>(writer, journalMailbox);
			ApiSerializer.Write<bool>(writer, ignoreSSLPolicyErrors);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileEWSAutoConfig", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<EwsAutoConfigResult>(reader);
			}
		}
	}

	/// <summary>
	/// Writes profileID, then the password string; no result.
	/// </summary>
	void SessionContext.ProfileChangePasswordSilent(long profileID, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileChangePasswordSilent", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Returns an MSBinaryString, the type that ProfileExecutionLockKeepAlive and
	/// ProfileExecutionLockRelease take as handle. The adapter stores none of it, so the caller has
	/// to keep the value for those later calls.
	/// </summary>
	MSBinaryString SessionContext.ProfileExecutionLockAcquire(long profileID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileExecutionLockAcquire", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSBinaryString>(reader);
			}
		}
	}

	/// <summary>
	/// Writes profileID and the handle. The adapter schedules nothing, so how often this is sent is
	/// up to the caller.
	/// </summary>
	void SessionContext.ProfileExecutionLockKeepAlive(long profileID, MSBinaryString handle)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<MSBinaryString>(writer, handle);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileExecutionLockKeepAlive", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Same two values as the keep-alive call, sent under the release name.
	/// </summary>
	void SessionContext.ProfileExecutionLockRelease(long profileID, MSBinaryString handle)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<MSBinaryString>(writer, handle);
			writer.Flush();
			using (Stream responseStream = _dispatch("ProfileExecutionLockRelease", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request; one ServerConfiguration back.
	/// </summary>
	ServerConfiguration SessionContext.ServerGetConfiguration()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerGetConfiguration", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ServerConfiguration>(reader);
			}
		}
	}

	/// <summary>
	/// Empty request; one EnvironmentInfo back.
	/// </summary>
	EnvironmentInfo SessionContext.ServerGetEnvironmentInfo()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerGetEnvironmentInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<EnvironmentInfo>(reader);
			}
		}
	}

	/// <summary>
	/// A string array goes in and a string array comes back. Nothing here relates the lengths or
	/// order of the two.
	/// </summary>
	string[] SessionContext.ServerGetMissingFilters(string[] extensions)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string[]>(writer, extensions);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerGetMissingFilters", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string[]>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the bool value; no result.
	/// </summary>
	void SessionContext.ServerLiveDebugLogSetEnabled(bool value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerLiveDebugLogSetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No arguments; the bool read is the only value in the reply.
	/// </summary>
	bool SessionContext.ServerCheckForUpdates()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerCheckForUpdates", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the thumbprint string as given; no trimming or case change happens here.
	/// </summary>
	void SessionContext.ServerSetCertificateByThumbprint(string thumbprint)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, thumbprint);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerSetCertificateByThumbprint", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// password is written before userName, the reverse of DirectoryTestAuthentication and
	/// SessionValidateCredentials. The handler has to read them in this order. The method is void,
	/// so a rejection arrives only through ThrowIfError.
	/// </summary>
	void SessionContext.PasswordPolicyCheck(string password, string userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, password);
			ApiSerializer.Write<string>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("PasswordPolicyCheck", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the old password, then the new one. This is the same layout as
	/// StoreChangeMasterKeyPassword under a different operation name.
	/// </summary>
	void SessionContext.SessionChangePassword(string oldPassword, string newPassword)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, oldPassword);
			ApiSerializer.Write<string>(writer, newPassword);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionChangePassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request and no result. A normal return means only that ThrowIfError found no error.
	/// </summary>
	void SessionContext.SessionKeepAlive()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionKeepAlive", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request and no result. The adapter holds no session state of its own, so the object
	/// itself is unchanged after this call.
	/// </summary>
	void SessionContext.SessionLogout()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionLogout", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No input; one string back.
	/// </summary>
	string SessionContext.SessionGetUserName()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionGetUserName", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one bool back.
	/// </summary>
	bool SessionContext.SessionGetUserIsAdmin()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionGetUserIsAdmin", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// No input; the reply is a single string.
	/// </summary>
	string SessionContext.SessionGetAntiXsrfToken()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionGetAntiXsrfToken", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes username, then password, and returns the bool.
	/// </summary>
	bool SessionContext.SessionValidateCredentials(string username, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, username);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionValidateCredentials", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Same request layout as SessionValidateCredentials, under a different operation name.
	/// </summary>
	bool SessionContext.SessionValidateAppPassword(string username, string password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, username);
			ApiSerializer.Write<string>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("SessionValidateAppPassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// One name string in, one string back. StoreSetGlobalProperty writes the name in the same
	/// first position.
	/// </summary>
	string SessionContext.StoreGetGlobalProperty(string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetGlobalProperty", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one string back.
	/// </summary>
	string SessionContext.StoreGetPath()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetPath", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; the reply is read as a long.
	/// </summary>
	long SessionContext.StoreGetNumberOfMessages()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetNumberOfMessages", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<long>(reader);
			}
		}
	}

	/// <summary>
	/// Three longs are read in a fixed order: database, content, index. The reply has to carry them
	/// in that same order, since the reads assign purely by position.
	/// </summary>
	void SessionContext.StoreGetSize(out long databaseFileBytes, out long contentFileBytes, out long indexFileBytes)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetSize", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				databaseFileBytes = ApiSerializer.Read<long>(reader);
				contentFileBytes = ApiSerializer.Read<long>(reader);
				indexFileBytes = ApiSerializer.Read<long>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, withStatistics and the nullable gid; one FolderStatistics back.
	/// </summary>
	FolderStatistics SessionContext.StoreGetFolderStatistics(Guid terminalID, bool withStatistics, int? gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<bool>(writer, withStatistics);
			ApiSerializer.Write<int?>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetFolderStatistics", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<FolderStatistics>(reader);
			}
		}
	}

	/// <summary>
	/// No arguments and no result.
	/// </summary>
	void SessionContext.StoreRefreshStatistics()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRefreshStatistics", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes name, then value.
	/// </summary>
	void SessionContext.StoreSetGlobalProperty(string name, string value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<string>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreSetGlobalProperty", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes name, value and reason; the first two match StoreSetGlobalProperty.
	/// </summary>
	void SessionContext.StoreSetGlobalPropertyWithReason(string name, string value, string reason)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<string>(writer, value);
			ApiSerializer.Write<string>(writer, reason);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreSetGlobalPropertyWithReason", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends only the terminal id, spelled terminalId in this signature.
	/// </summary>
	void SessionContext.StoreMaintainFileSystemDatabases(Guid terminalId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreMaintainFileSystemDatabases", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, then gid.
	/// </summary>
	void SessionContext.StoreRecreateRecoveryRecord(Guid terminalID, int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRecreateRecoveryRecord", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, gid, the encryptionKey string and recoverDeletedMessages, in that order.
	/// </summary>
	void SessionContext.StoreRecover(System.Guid terminalID, int gid, string encryptionKey, bool recoverDeletedMessages)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<System.Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<string>(writer, encryptionKey);
			ApiSerializer.Write<bool>(writer, recoverDeletedMessages);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRecover", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// masterKeyPassword is a byte array here, not a string as in StoreChangeMasterKeyPassword. It
	/// is written after terminalID.
	/// </summary>
	void SessionContext.StoreRecoverHome(Guid terminalID, byte[] masterKeyPassword)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			ApiSerializer.Write<byte[]>(writer, masterKeyPassword);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRecoverHome", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalID, then gid; no result.
	/// </summary>
	void SessionContext.StoreRepairDatabase(System.Guid terminalID, int gid)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<System.Guid>(writer, terminalID);
			ApiSerializer.Write<int>(writer, gid);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreRepairDatabase", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Reads an AutoCreateStoreConfiguration. This is a different type from the
	/// AutoCreateConfiguration that StoreSetAutoCreateConfiguration writes.
	/// </summary>
	AutoCreateStoreConfiguration SessionContext.StoreGetAutoCreateConfiguration()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreGetAutoCreateConfiguration", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<AutoCreateStoreConfiguration>(reader);
			}
		}
	}

	/// <summary>
	/// Writes one AutoCreateConfiguration; no result.
	/// </summary>
	void SessionContext.StoreSetAutoCreateConfiguration(AutoCreateConfiguration config)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<AutoCreateConfiguration>(writer, config);
			writer.Flush();
			using (Stream responseStream = _dispatch("StoreSetAutoCreateConfiguration", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalId only.
	/// </summary>
	void SessionContext.HomeCompact(Guid terminalId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			writer.Flush();
			using (Stream responseStream = _dispatch("HomeCompact", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalID only, typed as System.Guid.
	/// </summary>
	void SessionContext.MasterCompact(System.Guid terminalID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<System.Guid>(writer, terminalID);
			writer.Flush();
			using (Stream responseStream = _dispatch("MasterCompact", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes profileID and the two log flags. The MSBinaryString read back has the same type the
	/// other ServerWorker methods take as serverWorkerID; the adapter does not keep it.
	/// </summary>
	MSBinaryString SessionContext.ServerWorkerRunProfile(long profileID, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, profileID);
			ApiSerializer.Write<bool>(writer, debugLogEnabled);
			ApiSerializer.Write<bool>(writer, writeConnectionDebugLog);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerRunProfile", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSBinaryString>(reader);
			}
		}
	}

	/// <summary>
	/// Writes six values: name, connector, the type char, properties and the two log flags. Here
	/// connector comes before type, while ProfileAdd and ProfileTest put type before connector.
	/// </summary>
	MSBinaryString SessionContext.ServerWorkerRunTemporaryProfile(string name, string connector, char type, RecoveryProperties properties, bool debugLogEnabled, bool writeConnectionDebugLog)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<string>(writer, connector);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<RecoveryProperties>(writer, properties);
			ApiSerializer.Write<bool>(writer, debugLogEnabled);
			ApiSerializer.Write<bool>(writer, writeConnectionDebugLog);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerRunTemporaryProfile", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSBinaryString>(reader);
			}
		}
	}

	/// <summary>
	/// Sends serverWorkerID. The method returns as soon as the handler returns; this code waits for
	/// nothing else.
	/// </summary>
	void SessionContext.ServerWorkerCancelAsync(MSBinaryString serverWorkerID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSBinaryString>(writer, serverWorkerID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerCancelAsync", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes serverWorkerID, fromVersion and millisecondsTimeout. Any waiting for that timeout
	/// happens inside the handler call, which blocks this thread until it returns.
	/// </summary>
	WorkerStatus SessionContext.ServerWorkerGetStatus(MSBinaryString serverWorkerID, long fromVersion, int millisecondsTimeout)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSBinaryString>(writer, serverWorkerID);
			ApiSerializer.Write<long>(writer, fromVersion);
			ApiSerializer.Write<int>(writer, millisecondsTimeout);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerGetStatus", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<WorkerStatus>(reader);
			}
		}
	}

	/// <summary>
	/// serverWorkerID in. The MSMemoryStream read back is not disposed here.
	/// </summary>
	MSMemoryStream SessionContext.ServerWorkerDownloadDebugLog(MSBinaryString serverWorkerID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSBinaryString>(writer, serverWorkerID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerDownloadDebugLog", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<MSMemoryStream>(reader);
			}
		}
	}

	/// <summary>
	/// Sends serverWorkerID; no result.
	/// </summary>
	void SessionContext.ServerWorkerFree(MSBinaryString serverWorkerID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSBinaryString>(writer, serverWorkerID);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerFree", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No input; the reply is a WorkerInfo array.
	/// </summary>
	WorkerInfo[] SessionContext.ServerWorkerList()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("ServerWorkerList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<WorkerInfo[]>(reader);
			}
		}
	}

	/// <summary>
	/// Writes nine values in declaration order: the nullable profileID, tempName, type, result, the
	/// two DateTimes, machineName, itemsArchived and the report object.
	/// </summary>
	void SessionContext.WorkerResultAdd(long? profileID, string tempName, char type, int result, DateTime startTime, DateTime completeTime, string machineName, int itemsArchived, WorkerResultReport report)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long?>(writer, profileID);
			ApiSerializer.Write<string>(writer, tempName);
			ApiSerializer.Write<char>(writer, type);
			ApiSerializer.Write<int>(writer, result);
			ApiSerializer.Write<DateTime>(writer, startTime);
			ApiSerializer.Write<DateTime>(writer, completeTime);
			ApiSerializer.Write<string>(writer, machineName);
			ApiSerializer.Write<int>(writer, itemsArchived);
			ApiSerializer.Write<WorkerResultReport>(writer, report);
			writer.Flush();
			using (Stream responseStream = _dispatch("WorkerResultAdd", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes a DateRange, the nullable profileID and userName; the reply is a WorkerResultList.
	/// </summary>
	WorkerResultList SessionContext.WorkerResultList(DateRange dateRangeUtc, long? profileID, string userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<DateRange>(writer, dateRangeUtc);
			ApiSerializer.Write<long?>(writer, profileID);
			ApiSerializer.Write<string>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("WorkerResultList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<WorkerResultList>(reader);
			}
		}
	}

	/// <summary>
	/// workerResultID in; a WorkerResultReport out, the type WorkerResultAdd sends.
	/// </summary>
	WorkerResultReport SessionContext.WorkerResultDownloadReport(long workerResultID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, workerResultID);
			writer.Flush();
			using (Stream responseStream = _dispatch("WorkerResultDownloadReport", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<WorkerResultReport>(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalId only; no result.
	/// </summary>
	void SessionContext.TerminalCancelAsync(Guid terminalId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			writer.Flush();
			using (Stream responseStream = _dispatch("TerminalCancelAsync", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalId only; no result.
	/// </summary>
	void SessionContext.TerminalClose(Guid terminalId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			writer.Flush();
			using (Stream responseStream = _dispatch("TerminalClose", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Empty request. The Guid read back has the type that every terminalID or terminalId parameter
	/// in this class takes.
	/// </summary>
	Guid SessionContext.TerminalCreate()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("TerminalCreate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Guid>(reader);
			}
		}
	}

	/// <summary>
	/// Writes terminalId, waitMilliseconds and clear. The wait, if any, happens inside the handler
	/// call; the reply is a TerminalMessage array.
	/// </summary>
	TerminalMessage[] SessionContext.TerminalReadMessages(Guid terminalId, int waitMilliseconds, bool clear)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			ApiSerializer.Write<int>(writer, waitMilliseconds);
			ApiSerializer.Write<bool>(writer, clear);
			writer.Flush();
			using (Stream responseStream = _dispatch("TerminalReadMessages", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<TerminalMessage[]>(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalId only.
	/// </summary>
	void SessionContext.TerminalTest(Guid terminalId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalId);
			writer.Flush();
			using (Stream responseStream = _dispatch("TerminalTest", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes input, waitSeconds and level; one string back.
	/// </summary>
	string SessionContext.TestWait(string input, int waitSeconds, int level)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, input);
			ApiSerializer.Write<int>(writer, waitSeconds);
			ApiSerializer.Write<int>(writer, level);
			writer.Flush();
			using (Stream responseStream = _dispatch("TestWait", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the input stream, its hash string and two byte counts, then reads outputData followed
	/// by outputDataHash. Neither hash is checked here, so comparing data with its hash is left to
	/// the caller.
	/// </summary>
	void SessionContext.TestRpc(MSMemoryStream inputData, string inputDataHash, long outputCompressableBytes, long outputUncompressableBytes, out MSMemoryStream outputData, out string outputDataHash)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSMemoryStream>(writer, inputData);
			ApiSerializer.Write<string>(writer, inputDataHash);
			ApiSerializer.Write<long>(writer, outputCompressableBytes);
			ApiSerializer.Write<long>(writer, outputUncompressableBytes);
			writer.Flush();
			using (Stream responseStream = _dispatch("TestRpc", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				outputData = ApiSerializer.Read<MSMemoryStream>(reader);
				outputDataHash = ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes eight values: the four strings userName, password, distinguishedName and fullName,
	/// then isAdmin, rights, loginPrivileges and auth. UserUpdate sends the same sequence without
	/// the password.
	/// </summary>
	void SessionContext.UserAdd(String userName, String password, String distinguishedName, String fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			ApiSerializer.Write<String>(writer, password);
			ApiSerializer.Write<String>(writer, distinguishedName);
			ApiSerializer.Write<String>(writer, fullName);
			ApiSerializer.Write<bool>(writer, isAdmin);
			ApiSerializer.Write<UserRights2>(writer, rights);
			ApiSerializer.Write<LoginPrivileges>(writer, loginPrivileges);
			ApiSerializer.Write<AuthenticationType>(writer, auth);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserAdd", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, folder and name.
	/// </summary>
	void SessionContext.UserDataDelete(string userName, string folder, string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName and folder; a string array comes back.
	/// </summary>
	string[] SessionContext.UserDataList(string userName, string folder)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, folder);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string[]>(reader);
			}
		}
	}

	/// <summary>
	/// Same three strings as UserDataDelete; one string comes back.
	/// </summary>
	string SessionContext.UserDataLoad(string userName, string folder, string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataLoad", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes four strings, with data last.
	/// </summary>
	void SessionContext.UserDataSave(string userName, string folder, string name, string data)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, folder);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<string>(writer, data);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataSave", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, name and data. Unlike UserDataSave, there is no folder.
	/// </summary>
	void SessionContext.UserDataSaveAppPassword(string userName, string name, string data)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, name);
			ApiSerializer.Write<string>(writer, data);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataSaveAppPassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, then name.
	/// </summary>
	void SessionContext.UserDataDeleteAppPassword(string userName, string name)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, name);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDataDeleteAppPassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends userName only.
	/// </summary>
	void SessionContext.UserDelete(String userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the old user name, then the new one.
	/// </summary>
	void SessionContext.UserRename(string oldUserName, string newUserName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, oldUserName);
			ApiSerializer.Write<string>(writer, newUserName);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserRename", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No arguments. Returns a ProfileDictionary, the same type ProfileDict returns.
	/// </summary>
	ProfileDictionary SessionContext.UserDict()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDict", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ProfileDictionary>(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName and the two include flags; one UserInfo back.
	/// </summary>
	UserInfo SessionContext.UserGetInfo(String userName, bool includeFolderAccess, bool includeMappings)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			ApiSerializer.Write<bool>(writer, includeFolderAccess);
			ApiSerializer.Write<bool>(writer, includeMappings);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserGetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<UserInfo>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the same two include flags as UserGetInfo, but with no user name; the reply is a
	/// UserList.
	/// </summary>
	UserList SessionContext.UserList(bool includeFolderAccess, bool includeMappings)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, includeFolderAccess);
			ApiSerializer.Write<bool>(writer, includeMappings);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<UserList>(reader);
			}
		}
	}

	/// <summary>
	/// No arguments. Despite the method name, the reply is read as a single string.
	/// </summary>
	string SessionContext.UserPrimarySmtpMappingDict()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserPrimarySmtpMappingDict", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, folder and a FolderAccess value.
	/// </summary>
	void SessionContext.UserSetFolderAccess(String userName, String folder, FolderAccess access)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			ApiSerializer.Write<String>(writer, folder);
			ApiSerializer.Write<FolderAccess>(writer, access);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserSetFolderAccess", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends userName only.
	/// </summary>
	void SessionContext.UserClearFolderAccess(String userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserClearFolderAccess", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Here type is a string, not a char as in the Profile methods. objects is written as a string
	/// array after it.
	/// </summary>
	void SessionContext.UserSetMappings(string userName, string type, string[] objects)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, type);
			ApiSerializer.Write<string[]>(writer, objects);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserSetMappings", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes userName, then password.
	/// </summary>
	void SessionContext.UserSetPassword(String userName, String password)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<String>(writer, userName);
			ApiSerializer.Write<String>(writer, password);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserSetPassword", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes seven values: userName, distinguishedName, fullName, isAdmin, rights, loginPrivileges
	/// and auth.
	/// </summary>
	void SessionContext.UserUpdate(string userName, string distinguishedName, string fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			ApiSerializer.Write<string>(writer, distinguishedName);
			ApiSerializer.Write<string>(writer, fullName);
			ApiSerializer.Write<bool>(writer, isAdmin);
			ApiSerializer.Write<UserRights2>(writer, rights);
			ApiSerializer.Write<LoginPrivileges>(writer, loginPrivileges);
			ApiSerializer.Write<AuthenticationType>(writer, auth);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserUpdate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends userName only; no result.
	/// </summary>
	void SessionContext.UserInitializeMFA(string userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserInitializeMFA", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends userName only; same layout as UserInitializeMFA under its own operation name.
	/// </summary>
	void SessionContext.UserDisableMFA(string userName)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, userName);
			writer.Flush();
			using (Stream responseStream = _dispatch("UserDisableMFA", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends the bool value; no result.
	/// </summary>
	void SessionContext.CloudSetArchiveAdminEnabled(bool value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("CloudSetArchiveAdminEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No input; one bool back.
	/// </summary>
	bool SessionContext.CloudGetArchiveAdminEnabled()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("CloudGetArchiveAdminEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one ProcessStatistics back.
	/// </summary>
	ProcessStatistics SessionContext.CloudGetProcessLiveStatistics()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("CloudGetProcessLiveStatistics", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<ProcessStatistics>(reader);
			}
		}
	}

	/// <summary>
	/// Two ints are read in order, usedLicenseCount then activeUserCount. On an error, neither is
	/// assigned.
	/// </summary>
	void SessionContext.CloudGetUserLicenseCount(out int usedLicenseCount, out int activeUserCount)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("CloudGetUserLicenseCount", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				usedLicenseCount = ApiSerializer.Read<int>(reader);
				activeUserCount = ApiSerializer.Read<int>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one TimeZoneList back.
	/// </summary>
	TimeZoneList SessionContext.TimeZoneList()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("TimeZoneList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<TimeZoneList>(reader);
			}
		}
	}

	/// <summary>
	/// Sends jobID as an Int64, the same type as long; one Job back.
	/// </summary>
	Job SessionContext.JobGetInfo(Int64 jobID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Int64>(writer, jobID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobGetInfo", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Job>(reader);
			}
		}
	}

	/// <summary>
	/// Sends jobID; no result.
	/// </summary>
	void SessionContext.JobDelete(Int64 jobID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Int64>(writer, jobID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends jobID; no result. The call returns when the handler returns.
	/// </summary>
	void SessionContext.JobRun(Int64 jobID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Int64>(writer, jobID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobRun", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the Job and returns the Job read from the reply. This code does not update the
	/// argument object.
	/// </summary>
	Job SessionContext.JobAddOrUpdate(Job job)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Job>(writer, job);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobAddOrUpdate", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Job>(reader);
			}
		}
	}

	/// <summary>
	/// Sends jobID; no result.
	/// </summary>
	void SessionContext.JobCancelAsync(Int64 jobID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Int64>(writer, jobID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobCancelAsync", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes a DateRange and a nullable jobID; the reply is a JobResultList.
	/// </summary>
	JobResultList SessionContext.JobResultList(DateRange dateRangeUtc, Int64? jobID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<DateRange>(writer, dateRangeUtc);
			ApiSerializer.Write<Int64?>(writer, jobID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobResultList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<JobResultList>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one JobStatusCollection back.
	/// </summary>
	JobStatusCollection SessionContext.JobStatusList()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobStatusList", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<JobStatusCollection>(reader);
			}
		}
	}

	/// <summary>
	/// Sends jobResultID; the reply is read as one string.
	/// </summary>
	string SessionContext.JobResultDownload(long jobResultID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, jobResultID);
			writer.Flush();
			using (Stream responseStream = _dispatch("JobResultDownload", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// Writes criteria, sortCriteria and the nullable waitForResult; one AsyncSearchStatus back.
	/// </summary>
	AsyncSearchStatus SessionContext.MessageSearchAsyncRun(MessageSearchCriteria criteria, string sortCriteria, int? waitForResult)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MessageSearchCriteria>(writer, criteria);
			ApiSerializer.Write<string>(writer, sortCriteria);
			ApiSerializer.Write<int?>(writer, waitForResult);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncRun", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<AsyncSearchStatus>(reader);
			}
		}
	}

	/// <summary>
	/// Writes searchID and the nullable waitForResult; the reply has the same type as
	/// MessageSearchAsyncRun's.
	/// </summary>
	AsyncSearchStatus SessionContext.MessageSearchAsyncGetStatus(string searchID, int? waitForResult)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, searchID);
			ApiSerializer.Write<int?>(writer, waitForResult);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncGetStatus", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<AsyncSearchStatus>(reader);
			}
		}
	}

	/// <summary>
	/// Sends searchID; no result.
	/// </summary>
	void SessionContext.MessageSearchAsyncCancelAsync(string searchID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, searchID);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncCancelAsync", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes cacheID, then a window given by the nullable start and count, then sortCriteria. For
	/// example, start 100 and count 50 are sent as given, and nulls go out as null.
	/// </summary>
	SearchResult2 SessionContext.MessageSearchAsyncResultGetItems(string cacheID, int? messageIndexStart, int? messageCount, string sortCriteria)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, cacheID);
			ApiSerializer.Write<int?>(writer, messageIndexStart);
			ApiSerializer.Write<int?>(writer, messageCount);
			ApiSerializer.Write<string>(writer, sortCriteria);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncResultGetItems", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<SearchResult2>(reader);
			}
		}
	}

	/// <summary>
	/// Writes cacheID, gid, mid and sortCriteria; one SearchResult2 back.
	/// </summary>
	SearchResult2 SessionContext.MessageSearchAsyncResultFindItem(string cacheID, int gid, long mid, string sortCriteria)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, cacheID);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			ApiSerializer.Write<string>(writer, sortCriteria);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncResultFindItem", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<SearchResult2>(reader);
			}
		}
	}

	/// <summary>
	/// Sends cacheID; one bool back.
	/// </summary>
	bool SessionContext.MessageSearchAsyncResultKeepAlive(string cacheID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, cacheID);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncResultKeepAlive", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends cacheID; one bool back, as in MessageSearchAsyncResultKeepAlive.
	/// </summary>
	bool SessionContext.MessageSearchAsyncResultFree(string cacheID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, cacheID);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncResultFree", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Writes cacheID and a MessageIdentifier array; one bool back.
	/// </summary>
	bool SessionContext.MessageSearchAsyncResultRemoveItems(string cacheID, MessageIdentifier[] messageList)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<string>(writer, cacheID);
			ApiSerializer.Write<MessageIdentifier[]>(writer, messageList);
			writer.Flush();
			using (Stream responseStream = _dispatch("MessageSearchAsyncResultRemoveItems", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// No input; the reply is one string.
	/// </summary>
	string SessionContext.TelemetryGenerateCurrentJSON()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("TelemetryGenerateCurrentJSON", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<string>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one bool back.
	/// </summary>
	bool SessionContext.TelemetryGetEnabled()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("TelemetryGetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the bool value; no result.
	/// </summary>
	void SessionContext.TelemetrySetEnabled(bool value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("TelemetrySetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Reads a bool?, so null can come back. UpdateCheckSetEnabled takes only a plain bool, so a
	/// null cannot be written back through it.
	/// </summary>
	bool? SessionContext.UpdateCheckGetEnabled()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("UpdateCheckGetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool?>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the bool value; no result.
	/// </summary>
	void SessionContext.UpdateCheckSetEnabled(bool value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("UpdateCheckSetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Reads a plain bool, unlike UpdateCheckGetEnabled's bool?.
	/// </summary>
	bool SessionContext.LicenseUpdateCheckGetEnabled()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseUpdateCheckGetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<bool>(reader);
			}
		}
	}

	/// <summary>
	/// Sends the bool value; no result.
	/// </summary>
	void SessionContext.LicenseUpdateCheckSetEnabled(bool value)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<bool>(writer, value);
			writer.Flush();
			using (Stream responseStream = _dispatch("LicenseUpdateCheckSetEnabled", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes the nullable DateRangeType, the recipients array and a ReportTimeZone.
	/// </summary>
	void SessionContext.StatusReportSend(DateRangeType? dateRange, string[] recipients, ReportTimeZone timeZone)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<DateRangeType?>(writer, dateRange);
			ApiSerializer.Write<string[]>(writer, recipients);
			ApiSerializer.Write<ReportTimeZone>(writer, timeZone);
			writer.Flush();
			using (Stream responseStream = _dispatch("StatusReportSend", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// No input; one RetentionPolicies back.
	/// </summary>
	RetentionPolicies SessionContext.RetentionPoliciesGet()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("RetentionPoliciesGet", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RetentionPolicies>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the same RetentionPolicies type the getter reads, so a fetched value can be sent back
	/// through this call.
	/// </summary>
	void SessionContext.RetentionPoliciesSet(RetentionPolicies retentionPolicies)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<RetentionPolicies>(writer, retentionPolicies);
			writer.Flush();
			using (Stream responseStream = _dispatch("RetentionPoliciesSet", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends terminalID only.
	/// </summary>
	void SessionContext.RetentionPoliciesProcess(Guid terminalID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Guid>(writer, terminalID);
			writer.Flush();
			using (Stream responseStream = _dispatch("RetentionPoliciesProcess", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes gid and mid, then reads three RetentionPolicy values in order: keepPolicy,
	/// maximumKeepPolicy, deletePolicy. The reads assign by position only.
	/// </summary>
	void SessionContext.RetentionPoliciesGetRetentionDetails(int gid, long mid, out RetentionPolicy keepPolicy, out RetentionPolicy maximumKeepPolicy, out RetentionPolicy deletePolicy)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<int>(writer, gid);
			ApiSerializer.Write<long>(writer, mid);
			writer.Flush();
			using (Stream responseStream = _dispatch("RetentionPoliciesGetRetentionDetails", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				keepPolicy = ApiSerializer.Read<RetentionPolicy>(reader);
				maximumKeepPolicy = ApiSerializer.Read<RetentionPolicy>(reader);
				deletePolicy = ApiSerializer.Read<RetentionPolicy>(reader);
			}
		}
	}

	/// <summary>
	/// No input; one RetentionPolicyErrors back.
	/// </summary>
	RetentionPolicyErrors SessionContext.RetentionPoliciesGetErrors()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("RetentionPoliciesGetErrors", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<RetentionPolicyErrors>(reader);
			}
		}
	}

	/// <summary>
	/// No input; the reply is a CredentialList.
	/// </summary>
	CredentialList SessionContext.CredentialsGet()
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialsGet", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<CredentialList>(reader);
			}
		}
	}

	/// <summary>
	/// Sends credentialID; one Credential back.
	/// </summary>
	Credential SessionContext.CredentialGet(long credentialID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, credentialID);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialGet", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Credential>(reader);
			}
		}
	}

	/// <summary>
	/// Writes the Credential and returns the Credential read from the reply. This code leaves the
	/// argument object unchanged.
	/// </summary>
	Credential SessionContext.CredentialAdd(Credential credential)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<Credential>(writer, credential);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialAdd", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<Credential>(reader);
			}
		}
	}

	/// <summary>
	/// Writes credentialID, then the description string.
	/// </summary>
	void SessionContext.CredentialChangeDescription(long credentialID, string description)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, credentialID);
			ApiSerializer.Write<string>(writer, description);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialChangeDescription", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Writes credentialID, then a CredentialSetting.
	/// </summary>
	void SessionContext.CredentialChangeSettings(long credentialID, CredentialSetting setting)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, credentialID);
			ApiSerializer.Write<CredentialSetting>(writer, setting);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialChangeSettings", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends credentialID only; no result.
	/// </summary>
	void SessionContext.CredentialDelete(long credentialID)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<long>(writer, credentialID);
			writer.Flush();
			using (Stream responseStream = _dispatch("CredentialDelete", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
			}
		}
	}

	/// <summary>
	/// Sends the MSBinaryString sessionId and reads one AuthenticationSessionState3.
	/// </summary>
	AuthenticationSessionState3 SessionContext.AuthenticationSessionGetState(MSBinaryString sessionId)
	{
		using (MSMemoryStream requestStream = new MSMemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(requestStream);
			ApiSerializer.Write<MSBinaryString>(writer, sessionId);
			writer.Flush();
			using (Stream responseStream = _dispatch("AuthenticationSessionGetState", requestStream))
			{
				BinaryReader reader = new BinaryReader(responseStream);
				ApiSerializer.ThrowIfError(reader);
				return ApiSerializer.Read<AuthenticationSessionState3>(reader);
			}
		}
	}
}
