/*
 * Implements the user-administration and profile-management calls of the session host. Most calls
 * follow the same path: validate arguments, check rights with context.Require, lease a store
 * instance in a using block, call the store, then notify the worker manager or invalidate session
 * data, and finally write an audit entry if auditing is enabled. Calls that act on an existing
 * profile first load it by ID, require exactly one match, and check the stored owner and type
 * before changing anything. Profile execution locks are kept in the shared _profileExecutionLocks
 * dictionary. Each entry maps a profile ID to a random handle and a last-touch time, and entries
 * not refreshed within 60 seconds are purged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalviRio.Common.Interfaces;
using RalviRio.Common.Types;
using RalviRio.Core;
using RalviRio.ServiceFoundation;

internal sealed partial class ArchiveComplianceService : IDisposable, ISessionHost<AccessContext>, ServiceHost
{
	/// <summary>
	/// The store rename runs first. Sessions and workers are touched only after it succeeds, so a
	/// failing rename leaves every session registered.
	/// </summary>
	void ISessionHost<AccessContext>.UserRename(AccessContext context, string oldUserName, string newUserName)
	{
		ArgumentValidator.UserName(oldUserName, "oldUserName");
		ArgumentValidator.UserName(newUserName, "newUserName");
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		// Both names are checked, so a special cloud user cannot be renamed and no user can be
		// renamed to a special cloud name.
		if (IsCloudSpecialUser(oldUserName) || IsCloudSpecialUser(newUserName))
		{
			throw new ServerAccessDeniedException();
		}
		using (InstanceLease storeHandle = GetStoreHandle("UserRename"))
		{
			storeHandle.Instance.UserRename(oldUserName, newUserName);
		}
		// The caller's own session is kept, and every other session still registered under the old
		// name is dropped.
		SessionRegistry.Global.UnregisterUserSessionsExceptThis(oldUserName, context.Session.SessionID);
		InternalNotifyProfilesChanged();
		// The audit entry is written only on success, because every failure above throws before
		// this point.
		if (AuditEnabled(context, AuditEventType.UserRename))
		{
			AuditSuccess(context, AuditEventType.UserRename, new object[]
			{
				"UserNameOld",
				oldUserName,
				"UserNameNew",
				newUserName
			});
		}
	}

	void ISessionHost<AccessContext>.UserUpdate(AccessContext context, string userName, string distinguishedName, string fullName, bool isAdmin, UserRights2 rights, LoginPrivileges loginPrivileges, AuthenticationType auth)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.StringOrNull(distinguishedName, "distinguishedName");
		ArgumentValidator.StringOrNull(fullName, "fullName");
		ArgumentValidator.EnumValue<AuthenticationType>(auth, "auth");
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		if (IsCloudSpecialUser(userName))
		{
			throw new ServerAccessDeniedException();
		}
		// This blocks self-demotion, and the name comparison ignores case. For example, if session
		// user "Admin" updates "admin" with isAdmin false, the call throws. Clearing isAdmin on
		// any other user is allowed.
		if (string.Compare(userName, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) == 0 && !isAdmin)
		{
			throw new UserErrorException(SR.UserUpdateAdminsMustNotRevokeTheirOwnAdminprivilege, ApiErrorCode.AdminsMustNotRevokeOwnAdminPrivilege);
		}
		using (InstanceLease storeHandle = GetStoreHandle("UserUpdate"))
		{
			storeHandle.Instance.UserUpdate(userName, distinguishedName, fullName, isAdmin, rights, loginPrivileges, auth);
		}
		// This runs after the store write, so cached session user data is invalidated only when
		// the update succeeded.
		InvalidateSessionUserInfo();
		if (AuditEnabled(context, AuditEventType.UserUpdate))
		{
			AuditSuccess(context, AuditEventType.UserUpdate, new object[]
			{
				"UserName",
				userName,
				"UserFullName",
				fullName,
				"UserDistinguishedName",
				distinguishedName,
				"UserIsAdmin",
				isAdmin,
				"UserRights",
				rights,
				"LoginPrivileges",
				loginPrivileges,
				"UserAuthentication",
				auth
			});
		}
	}

	void ISessionHost<AccessContext>.UserDataDelete(AccessContext context, string userName, string folder, string name)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(folder, "folder");
		ArgumentValidator.String(name, "name");
		// The lambda captures userName. An archive admin may touch any user's data, and anyone
		// else passes only if IsUserWithArchiveAccess holds for that exact user.
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		using (InstanceLease storeHandle = GetStoreHandle("UserDataDelete"))
		{
			storeHandle.Instance.UserDataDelete(userName, folder, name);
		}
	}

	/// <summary>
	/// This deletes through the generic UserDataDelete with the folder fixed to "AppPassword".
	/// Unlike plain UserDataDelete, it writes an audit entry.
	/// </summary>
	void ISessionHost<AccessContext>.UserDataDeleteAppPassword(AccessContext context, string userName, string name)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(name, "name");
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		using (InstanceLease storeHandle = GetStoreHandle("UserDataDeleteAppPassword"))
		{
			storeHandle.Instance.UserDataDelete(userName, "AppPassword", name);
		}
		if (AuditEnabled(context, AuditEventType.UserAppPasswordDelete))
		{
			AuditSuccess(context, AuditEventType.UserAppPasswordDelete, new object[]
			{
				"UserName",
				userName,
				"ContextName",
				name
			});
		}
	}

	string[] ISessionHost<AccessContext>.UserDataList(AccessContext context, string userName, string folder)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(folder, "folder");
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		string[] result;
		using (InstanceLease storeHandle = GetStoreHandle("UserDataList"))
		{
			// ToArray materializes the result inside the using block, so the enumeration finishes
			// while the store lease is still held.
			result = storeHandle.Instance.UserDataList(userName, folder).ToArray();
		}
		return result;
	}

	string ISessionHost<AccessContext>.UserDataLoad(AccessContext context, string userName, string folder, string name)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(folder, "folder");
		ArgumentValidator.String(name, "name");
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		string result;
		using (InstanceLease storeHandle = GetStoreHandle("UserDataLoad"))
		{
			result = storeHandle.Instance.UserDataLoad(userName, folder, name);
		}
		return result;
	}

	void ISessionHost<AccessContext>.UserDataSaveAppPassword(AccessContext context, string userName, string name, string data)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(name, "name");
		// Only null is rejected. An empty string is passed on to the store as data.
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		using (InstanceLease storeHandle = GetStoreHandle("UserDataSaveAppPassword"))
		{
			storeHandle.Instance.UserDataSaveAppPassword(userName, name, data);
		}
		if (AuditEnabled(context, AuditEventType.UserAppPasswordAdd))
		{
			AuditSuccess(context, AuditEventType.UserAppPasswordAdd, new object[]
			{
				"UserName",
				userName,
				"ContextName",
				name
			});
		}
	}

	void ISessionHost<AccessContext>.UserDataSave(AccessContext context, string userName, string folder, string name, string data)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(folder, "folder");
		ArgumentValidator.String(name, "name");
		if (data == null)
		{
			throw new ArgumentNullException("data");
		}
		context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		using (InstanceLease storeHandle = GetStoreHandle("UserDataSave"))
		{
			storeHandle.Instance.UserDataSave(userName, folder, name, data);
		}
	}

	void ISessionHost<AccessContext>.UserSetMappings(AccessContext context, string userName, string type, string[] objects)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.String(type, "type");
		if (objects == null)
		{
			throw new ArgumentNullException("objects");
		}
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		// The admin check runs first, so a non-admin gets a rights error even for a special cloud
		// user.
		if (IsCloudSpecialUser(userName))
		{
			throw new ServerAccessDeniedException();
		}
		using (InstanceLease storeHandle = GetStoreHandle("UserSetMappings"))
		{
			storeHandle.Instance.UserSetMappings(userName, type, objects);
		}
		if (AuditEnabled(context, AuditEventType.UserSetMappings))
		{
			// The audit records the mapping objects joined with commas into one value, not as
			// separate entries.
			AuditSuccess(context, AuditEventType.UserSetMappings, new object[]
			{
				"UserName",
				userName,
				"MappingType",
				type,
				"MappingObjects",
				StringNormalizer.SafeJoin(objects ?? new string[0], ',', true)
			});
		}
	}

	/// <summary>
	/// Admin-only. The store's string is returned unchanged.
	/// </summary>
	string ISessionHost<AccessContext>.UserPrimarySmtpMappingDict(AccessContext context)
	{
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		string result;
		using (InstanceLease storeHandle = GetStoreHandle("UserPrimarySmtpMappingDict"))
		{
			result = storeHandle.Instance.UserPrimarySmtpMappingDict();
		}
		return result;
	}

	/// <summary>
	/// Admin-only. If the store call throws, no audit entry is written.
	/// </summary>
	void ISessionHost<AccessContext>.UserInitializeMFA(AccessContext context, string userName)
	{
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		using (InstanceLease storeHandle = GetStoreHandle("UserInitializeMFA"))
		{
			storeHandle.Instance.UserInitializeMFA(userName);
		}
		if (AuditEnabled(context, AuditEventType.UserInitializeMFA))
		{
			AuditSuccess(context, AuditEventType.UserInitializeMFA, new object[]
			{
				"UserName",
				userName
			});
		}
	}

	/// <summary>
	/// Works like UserInitializeMFA, with the same order of store call and audit.
	/// </summary>
	void ISessionHost<AccessContext>.UserDisableMFA(AccessContext context, string userName)
	{
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		using (InstanceLease storeHandle = GetStoreHandle("UserDisableMFA"))
		{
			storeHandle.Instance.UserDisableMFA(userName);
		}
		if (AuditEnabled(context, AuditEventType.UserDisableMFA))
		{
			AuditSuccess(context, AuditEventType.UserDisableMFA, new object[]
			{
				"UserName",
				userName
			});
		}
	}

	/// <summary>
	/// The field is read once into a local, so the null check and the call use the same reference.
	/// Without a worker manager this does nothing.
	/// </summary>
	private void InternalNotifyProfilesChanged()
	{
		ServerWorkerManager serverWorkerManager = this._serverWorkerManager;
		if (serverWorkerManager != null)
		{
			serverWorkerManager.NotifyProfilesChanged();
		}
	}

	/// <summary>
	/// name is passed by ref and the store may change it. Both the audit entry and the caller see
	/// the value after the store call. The returned value is audited as the new profile's ID.
	/// </summary>
	long ISessionHost<AccessContext>.ProfileAdd(AccessContext context, string userName, char type, string connector, ref string name, RecoveryProperties properties, string serverSideExecution)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.ProfileType(type, "type");
		ArgumentValidator.String(connector, "connector");
		ArgumentValidator.String(name, "name");
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		// The requested serverSideExecution is checked here, so a non-admin creating an
		// automatically run profile also needs the matching run right.
		InternalRequireProfileModificationRights(context, userName, type, serverSideExecution);
		long result;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileAdd"))
		{
			result = storeHandle.Instance.ProfileAdd(userName, type, connector, ref name, properties, serverSideExecution);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileAdd))
		{
			AuditSuccess(context, AuditEventType.ProfileAdd, new object[]
			{
				"ProfileID",
				result,
				"ProfileName",
				name,
				"ProfileType",
				type,
				"ProfileConnector",
				connector,
				"ProfileUserName",
				userName
			});
		}
		return result;
	}

	void ISessionHost<AccessContext>.ProfileDelete(AccessContext context, long profileID)
	{
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileDelete"))
		{
			// The lookup filters by ID only. A count of 0 or more than 1 both mean not found.
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
			// Rights are checked against the stored owner and type, not against caller-supplied
			// values. The check runs inside the same lease as the delete.
			InternalRequireProfileModificationRights(context, profileInfo.Owner, profileInfo.Type, null);
			storeHandle.Instance.ProfileDelete(profileID);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileDelete))
		{
			// The name, type and owner come from the copy read before deletion.
			AuditSuccess(context, AuditEventType.ProfileDelete, new object[]
			{
				"ProfileID",
				profileID,
				"ProfileName",
				profileInfo.Name,
				"ProfileType",
				profileInfo.Type,
				"ProfileUserName",
				profileInfo.Owner
			});
		}
	}

	ProfileDictionary ISessionHost<AccessContext>.ProfileDict(AccessContext context)
	{
		context.Require((IAccessControl p) => p.IsArchiveAdmin);
		ProfileDictionary result;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileDict"))
		{
			result = storeHandle.Instance.ProfileDict();
		}
		return result;
	}

	/// <summary>
	/// Rights are checked in two stages. Listing all users (userName null) needs archive admin. A
	/// type filter then needs the matching run or modify right, and no filter needs archive admin.
	/// For example, non-admin "bob" asking for his own 'E' profiles needs
	/// IsUserWithArchiveAccess("bob") and either CanExportMessages or CanModifyExportProfiles.
	/// </summary>
	ProfileList ISessionHost<AccessContext>.ProfileList(AccessContext context, string userName, char? type)
	{
		ArgumentValidator.UserNameOrNull(userName, "userName");
		if (type != null)
		{
			ArgumentValidator.ProfileType(type.Value, "type");
		}
		if (userName == null)
		{
			context.Require((IAccessControl p) => p.IsArchiveAdmin);
		}
		else
		{
			context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		}
		if (type != null)
		{
			if (type == 'I' || type == 'B')
			{
				context.Require((IAccessControl p) => p.CanArchiveMessages || p.CanModifyArchiveProfiles);
			}
			else if (type == 'E')
			{
				context.Require((IAccessControl p) => p.CanExportMessages || p.CanModifyExportProfiles);
			}
			else
			{
				// Any type other than I, B or E throws here, even if it passed ProfileType
				// validation.
				throw new Exception("Unknown type.");
			}
		}
		else
		{
			context.Require((IAccessControl p) => p.IsArchiveAdmin);
		}
		ProfileList result;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileList"))
		{
			result = storeHandle.Instance.ProfileList(null, userName, type);
		}
		return result;
	}

	/// <summary>
	/// types must be non-null and non-empty. Every listed type must be permitted, so one type the
	/// caller lacks rights for rejects the whole call.
	/// </summary>
	ProfileStatus[] ISessionHost<AccessContext>.ProfileStatusList(AccessContext context, string userName, char[] types)
	{
		ArgumentValidator.UserNameOrNull(userName, "userName");
		if (types == null)
		{
			throw new ArgumentNullException("types");
		}
		if (types.Length == 0)
		{
			throw new ArgumentOutOfRangeException("types");
		}
		foreach (char c in types)
		{
			ArgumentValidator.ProfileType(c, "types");
		}
		if (userName == null)
		{
			context.Require((IAccessControl p) => p.IsArchiveAdmin);
		}
		else
		{
			context.Require((IAccessControl p) => p.IsArchiveAdmin || p.IsUserWithArchiveAccess(userName));
		}
		foreach (char c2 in types)
		{
			if (c2 == 'I' || c2 == 'B')
			{
				context.Require((IAccessControl p) => p.CanArchiveMessages || p.CanModifyArchiveProfiles);
			}
			else if (c2 == 'E')
			{
				context.Require((IAccessControl p) => p.CanExportMessages || p.CanModifyExportProfiles);
			}
			else
			{
				throw new Exception("Unknown type.");
			}
		}
		ProfileStatus[] array;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileStatusList"))
		{
			array = storeHandle.Instance.ProfileStatusList(userName, types);
		}
		if (this._serverWorkerManager != null)
		{
			// The worker manager, if present, completes the store's status array in place before
			// the running flags are set.
			this._serverWorkerManager.CompleteProfileStatusList(array);
		}
		// Monitor locks are reentrant, so the nested lock taken by
		// InternalRemoveExpiredProfileExecutionLocks on the same object does not block. Expired
		// locks are purged first, so a lock not kept alive for 60 seconds no longer marks its
		// profile as running.
		lock (this._profileExecutionLocks)
		{
			this.InternalRemoveExpiredProfileExecutionLocks();
			foreach (ProfileStatus status in array)
			{
				if (this._profileExecutionLocks.ContainsKey(status.ProfileID))
				{
					// IsRunning is only ever set to true here. Profiles without a live lock keep
					// the value from the store and worker manager.
					status.IsRunning = true;
				}
			}
		}
		return array;
	}

	/// <summary>
	/// Runs no rights checks. The optional ID is the only filter. Profiles whose
	/// ServerSideExecution is null are removed, so only profiles with server-side settings are
	/// returned.
	/// </summary>
	ProfileList ServiceHost.ServerWorkerGetProfileListUnchecked(long? profileID)
	{
		ProfileList result;
		using (InstanceLease storeHandle = GetStoreHandle("ServerWorkerGetProfileListUnchecked"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(profileID, null, null);
			profiles.RemoveAll((Profile2 m) => m.ServerSideExecution == null);
			result = profiles;
		}
		return result;
	}

	/// <summary>
	/// The profile is loaded first, so an unknown ID fails before any ownership check. A non-admin
	/// session must own the profile, and every caller must then hold a right that fits the profile
	/// type.
	/// </summary>
	Profile2 ISessionHost<AccessContext>.ProfileGetInfo(AccessContext context, long profileID)
	{
		Profile2 result = default(Profile2);
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		using (InstanceLease storeHandle = GetStoreHandle("ProfileGetInfo"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			result = profiles[0];
		}
		if (!context.Session.UserIsAdmin && string.Compare(result.Owner, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
		{
			throw new ServerAccessDeniedException("Access denied.");
		}
		// Type 'S' needs both run rights or both modify rights. 'B' accepts either modify right.
		// IsArchiveAdmin accepts any type. For example, a 'B' owner with only
		// CanModifyExportProfiles passes.
		context.Require((IAccessControl p) => (result.Type == 'I' && p.CanArchiveMessages) || (result.Type == 'E' && p.CanExportMessages) || (result.Type == 'B' && p.CanArchiveMessages) || ((result.Type == 'S') && (p.CanArchiveMessages && p.CanExportMessages)) || (result.Type == 'I' && p.CanModifyArchiveProfiles) || (result.Type == 'E' && p.CanModifyExportProfiles) || (result.Type == 'B' && (p.CanModifyArchiveProfiles || p.CanModifyExportProfiles)) || p.IsArchiveAdmin || ((result.Type == 'S' && p.CanModifyArchiveProfiles) && p.CanModifyExportProfiles));
		return result;
	}

	/// <summary>
	/// Rights are checked against the new serverSideExecution, so switching a profile to automatic
	/// execution needs the run right as well as the modify right.
	/// </summary>
	void ISessionHost<AccessContext>.ProfileUpdate(AccessContext context, long profileID, RecoveryProperties properties, string serverSideExecution)
	{
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileUpdate"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
			InternalRequireProfileModificationRights(context, profileInfo.Owner, profileInfo.Type, serverSideExecution);
			storeHandle.Instance.ProfileUpdate(profileID, properties, serverSideExecution);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileUpdate))
		{
			// The audit names the profile as it was before the update.
			AuditSuccess(context, AuditEventType.ProfileUpdate, new object[]
			{
				"ProfileID",
				profileID,
				"ProfileName",
				profileInfo.Name,
				"ProfileType",
				profileInfo.Type,
				"ProfileUserName",
				profileInfo.Owner
			});
		}
	}

	void ISessionHost<AccessContext>.ProfileConnectorChange(AccessContext context, long profileID, string connector, RecoveryProperties properties)
	{
		ArgumentValidator.String(connector, "connector");
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		// Both requirements must pass, one after the other. Unlike the other profile edits, no
		// owner or type check is made here.
		context.Require((IAccessControl p) => p.IsSysAdmin || p.IsArchiveAdmin);
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileConnectorChange"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
			storeHandle.Instance.ProfileConnectorChange(profileID, connector, properties);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileUpdate))
		{
			// This is logged under the ProfileUpdate event, with the new connector added as an
			// extra key.
			AuditSuccess(context, AuditEventType.ProfileUpdate, new object[]
			{
				"ProfileID",
				profileID,
				"ProfileName",
				profileInfo.Name,
				"ProfileType",
				profileInfo.Type,
				"ProfileUserName",
				profileInfo.Owner,
				"ProfileNewConnector",
				connector
			});
		}
	}

	void ISessionHost<AccessContext>.ProfileRename(AccessContext context, long profileID, ref string name)
	{
		ArgumentValidator.String(name, "name");
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileRename"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
			InternalRequireProfileModificationRights(context, profileInfo.Owner, profileInfo.Type, null);
			// The store may adjust name through ref. The audit records the old name from
			// profileInfo and the new name as returned.
			storeHandle.Instance.ProfileRename(profileID, ref name);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileRename))
		{
			AuditSuccess(context, AuditEventType.ProfileRename, new object[]
			{
				"ProfileID",
				profileID,
				"ProfileName",
				profileInfo.Name,
				"ProfileRenameTo",
				name,
				"ProfileType",
				profileInfo.Type,
				"ProfileUserName",
				profileInfo.Owner
			});
		}
	}

	void ISessionHost<AccessContext>.ProfileChangeUserName(AccessContext context, long profileID, string userName)
	{
		ArgumentValidator.UserName(userName, "userName");
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileChangeUserName"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
			// Rights are checked for both the current owner and the new owner. A non-admin must
			// equal both, so non-admin "bob" moving his profile to "alice" fails on the second
			// check.
			InternalRequireProfileModificationRights(context, profileInfo.Owner, profileInfo.Type, null);
			InternalRequireProfileModificationRights(context, userName, profileInfo.Type, null);
			storeHandle.Instance.ProfileChangeUserName(profileID, userName);
		}
		InternalNotifyProfilesChanged();
		if (AuditEnabled(context, AuditEventType.ProfileChangeUserName))
		{
			AuditSuccess(context, AuditEventType.ProfileChangeUserName, new object[]
			{
				"ProfileID",
				profileID,
				"ProfileName",
				profileInfo.Name,
				"ProfileType",
				profileInfo.Type,
				"ProfileUserName",
				profileInfo.Owner,
				"ProfileChangeUserNameTo",
				userName
			});
		}
	}

	void ISessionHost<AccessContext>.ProfileChangePasswordSilent(AccessContext context, long profileID, string password)
	{
		// A null, empty or whitespace-only password is rejected with ArgumentNullException.
		if (string.IsNullOrWhiteSpace(password))
		{
			throw new ArgumentNullException("password");
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		// CanArchiveMessages is required whatever the profile type.
		context.Require((IAccessControl p) => p.CanArchiveMessages);
		using (InstanceLease storeHandle = GetStoreHandle("ProfileChangePasswordSilent"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			Profile2 profileInfo = profiles[0];
			if (!context.Session.UserIsAdmin && string.Compare(profileInfo.Owner, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				throw new ServerAccessDeniedException("Access denied.");
			}
			object connector = ConnectorFactory.GetConnector(profileInfo.Connector, false);
			// Only profiles whose connector resolves to OutlookComConnector may be changed here.
			if (!(connector is OutlookComConnector))
			{
				throw new Exception("The specified profile is not an outlook.com profile.");
			}
			profileInfo.Properties.WritePassword("password", password);
			// Only the password property is rewritten before saving. Unlike ProfileUpdate, no
			// worker notification or audit entry follows.
			storeHandle.Instance.ProfileUpdateNoVersionBump(profileID, profileInfo.Properties);
		}
	}

	void ISessionHost<AccessContext>.ProfileTest(AccessContext context, string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.ProfileType(type, "type");
		ArgumentValidator.String(connector, "connector");
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		InternalRequireProfileModificationRights(context, userName, type, null);
		// The dispatcher is bound to the caller's session, so the transient profile runs in that
		// session's context.
		ServerSessionContext environment = new ServerSessionContext(ServiceDispatcher.Create(this, context.RemoteInfo, context.Session.SessionID), this._mailboxCache);
		// This profile object is built only for the test and is never written to the store.
		Profile2 profileInfo = new Profile2();
		profileInfo.Owner = userName;
		profileInfo.Type = type;
		profileInfo.Connector = connector;
		profileInfo.Properties = properties;
		ProfileRunner profile = ProfileRunner.FromProfileInfo(environment, profileInfo);
		profile.ServerSideExecution = ProfileExecutionSettings.CreateManual();
		profile.__ConnectionDebugLogExplicitlyEnabled = writeConnectionDebugLog;
		// RunOnServerSide is checked after execution is set to manual.
		if (!profile.RunOnServerSide)
		{
			throw new Exception("The specified profile is not a server side profile.");
		}
		profile.CheckExecutionTypeConsistency();
		// Only profiles implementing ITestableProfile can be tested. All others throw after the
		// server-side checks.
		if (profile is ITestableProfile)
		{
			((ITestableProfile)profile).Test();
			return;
		}
		throw new Exception("Testing this profile is not supported.");
	}

	BrowseTreeNode ISessionHost<AccessContext>.ProfileGetFolders(AccessContext context, string userName, char type, string connector, RecoveryProperties properties, bool writeConnectionDebugLog)
	{
		ArgumentValidator.UserName(userName, "userName");
		ArgumentValidator.ProfileType(type, "type");
		ArgumentValidator.String(connector, "connector");
		if (properties == null)
		{
			throw new ArgumentNullException("properties");
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		InternalRequireProfileModificationRights(context, userName, type, null);
		ServerSessionContext environment = new ServerSessionContext(ServiceDispatcher.Create(this, context.RemoteInfo, context.Session.SessionID), this._mailboxCache);
		Profile2 profileInfo = new Profile2();
		profileInfo.Owner = userName;
		profileInfo.Type = type;
		profileInfo.Connector = connector;
		profileInfo.Properties = properties;
		// Built the same way as in ProfileTest, but cast to SourceFolderProfile so its source
		// folders can be read.
		SourceFolderProfile profile = ProfileRunner.FromProfileInfo(environment, profileInfo) as SourceFolderProfile;
		profile.ServerSideExecution = ProfileExecutionSettings.CreateManual();
		profile.__ConnectionDebugLogExplicitlyEnabled = writeConnectionDebugLog;
		if (!profile.RunOnServerSide)
		{
			throw new Exception("The specified profile is not a server side profile.");
		}
		profile.CheckExecutionTypeConsistency();
		BrowseTreeNode sourceFolders = profile.GetSourceFolders(false);
		// Folder keys are replaced with fresh GUID strings before the tree is returned.
		InternalConvertKeysToGuidStrings(sourceFolders);
		return sourceFolders;
	}

	ThunderbirdConfig ISessionHost<AccessContext>.ProfileThunderbirdAutoConfig(AccessContext context, string mailAddress)
	{
		ArgumentValidator.EmailAddress(mailAddress, "mailAddress");
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		// Rights are checked as if the caller were creating an 'I' profile for themselves.
		InternalRequireProfileModificationRights(context, context.Session.UserName, 'I', null);
		return ThunderbirdAutoConfigurator.AutoConfig(mailAddress);
	}

	EwsAutoConfigResult ISessionHost<AccessContext>.ProfileEWSAutoConfig(AccessContext context, string owner, string mailAddress, string userName, string password, bool journalMailbox, bool ignoreSSLPolicyErrors)
	{
		ArgumentValidator.UserName(owner, "owner");
		ArgumentValidator.EmailAddress(mailAddress, "mailAddress");
		ArgumentValidator.Password(password, "password");
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		// The owner must pass the same rights check as creating an 'I' profile for that owner.
		InternalRequireProfileModificationRights(context, owner, 'I', null);
		return EwsAutoConfigurator.AutoConfig(new ServerSessionContext(ServiceDispatcher.Create(this, context.RemoteInfo, context.Session.SessionID), this._mailboxCache), owner, mailAddress, userName, password, journalMailbox, ignoreSSLPolicyErrors);
	}

	/// <summary>
	/// Walks the tree depth-first. Every non-null key gets a new random GUID, so two calls return
	/// different keys for the same folder, and null keys stay null.
	/// </summary>
	private void InternalConvertKeysToGuidStrings(BrowseTreeNode folder)
	{
		if (folder.Key != null)
		{
			folder.Key = Guid.NewGuid().ToString();
		}
		foreach (BrowseTreeNode folder2 in folder.Folders)
		{
			InternalConvertKeysToGuidStrings(folder2);
		}
	}

	/// <summary>
	/// Adds paths in pre-order, a folder before its children. For a root holding A, which holds B,
	/// the list gains A.Path and then B.Path. The root's own path is not added.
	/// </summary>
	private static void InternalAddChildFoldersToStringList(List<string> list, BrowseTreeNode root)
	{
		foreach (BrowseTreeNode folder in root.Folders)
		{
			list.Add(folder.Path);
			InternalAddChildFoldersToStringList(list, folder);
		}
	}

	/// <summary>
	/// Admin sessions pass without any check. A non-admin must own the profile and hold the modify
	/// right for its type. If the execution settings deserialize as Automatic, the non-admin also
	/// needs the run right for that type.
	/// </summary>
	private void InternalRequireProfileModificationRights(AccessContext context, string profileUserName, char profileType, string serverSideExecutionOptional)
	{
		if (!context.Session.UserIsAdmin)
		{
			if (string.Compare(profileUserName, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				throw new ServerAccessDeniedException("Access denied.");
			}
			if (profileType == 'I' || profileType == 'B')
			{
				context.Require((IAccessControl p) => p.CanModifyArchiveProfiles);
			}
			else if (profileType == 'E')
			{
				context.Require((IAccessControl p) => p.CanModifyExportProfiles);
			}
			else if (profileType == 'S')
			{
				context.Require((IAccessControl p) => p.CanModifyArchiveProfiles && p.CanModifyExportProfiles);
			}
			else
			{
				// Any type other than I, B, E or S is denied for non-admins.
				throw new ServerAccessDeniedException("Access denied.");
			}
			if (serverSideExecutionOptional != null)
			{
				ProfileExecutionSettings settings = ProfileExecutionSettings.Deserialize(serverSideExecutionOptional);
				if (settings.Automatic)
				{
					if (profileType == 'I' || profileType == 'B')
					{
						context.Require((IAccessControl p) => p.CanArchiveMessages);
						return;
					}
					if (profileType != 'E')
					{
						throw new ServerAccessDeniedException("Access denied.");
					}
					context.Require((IAccessControl p) => p.CanExportMessages);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Keys are collected first and removed afterwards, because removing from a Dictionary during
	/// its enumeration throws. With the 60-second cutoff, an entry last touched 61 seconds ago is
	/// removed and one touched 59 seconds ago stays.
	/// </summary>
	private void InternalRemoveExpiredProfileExecutionLocks()
	{
		lock (this._profileExecutionLocks)
		{
			List<long> expiredKeys = new List<long>();
			DateTime cutoff = DateTime.UtcNow.AddSeconds(-60.0);
			foreach (KeyValuePair<long, KeyValuePair<MSBinaryString, DateTime>> keyValuePair in this._profileExecutionLocks)
			{
				if (keyValuePair.Value.Value < cutoff)
				{
					expiredKeys.Add(keyValuePair.Key);
				}
			}
			foreach (long key in expiredKeys)
			{
				this._profileExecutionLocks.Remove(key);
			}
		}
	}

	/// <summary>
	/// The profile is loaded before any rights check. A non-admin must own it and hold the run
	/// right for its type, and any type other than I, B or E is denied.
	/// </summary>
	MSBinaryString ISessionHost<AccessContext>.ProfileExecutionLockAcquire(AccessContext context, long profileID)
	{
		Profile2 profileInfo;
		using (InstanceLease storeHandle = GetStoreHandle("ProfileExecutionLockAcquire"))
		{
			ProfileList profiles = storeHandle.Instance.ProfileList(new long?(profileID), null, null);
			if (profiles.Count != 1)
			{
				throw new Exception("Profile not found.");
			}
			profileInfo = profiles[0];
		}
		context.Require((IAccessControl p) => p.HasArchiveAccess);
		if (!context.Session.UserIsAdmin)
		{
			if (string.Compare(profileInfo.Owner, context.Session.UserName, StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				throw new ServerAccessDeniedException("Access denied.");
			}
			if (profileInfo.Type == 'I' || profileInfo.Type == 'B')
			{
				context.Require((IAccessControl p) => p.CanArchiveMessages);
			}
			else
			{
				if (profileInfo.Type != 'E')
				{
					throw new ServerAccessDeniedException("Access denied.");
				}
				context.Require((IAccessControl p) => p.CanExportMessages);
			}
		}
		MSBinaryString result;
		lock (this._profileExecutionLocks)
		{
			this.InternalRemoveExpiredProfileExecutionLocks();
			// Only one holder per profile is allowed. A second caller fails until the lock is
			// released or goes 60 seconds without a keep-alive.
			if (this._profileExecutionLocks.ContainsKey(profileID))
			{
				throw new Exception("The profile is currently being run.");
			}
			// The handle is the 16 bytes of a new GUID. The caller must present it for keep-alive
			// and release.
			MSBinaryString msbinaryString = new MSBinaryString(Guid.NewGuid().ToByteArray());
			this._profileExecutionLocks[profileID] = new KeyValuePair<MSBinaryString, DateTime>(msbinaryString, DateTime.UtcNow);
			result = msbinaryString;
		}
		return result;
	}

	/// <summary>
	/// The handle must match the stored one, and then the last-touch time is reset to now. No purge
	/// runs here, so an expired entry that has not been removed yet can still be refreshed.
	/// </summary>
	void ISessionHost<AccessContext>.ProfileExecutionLockKeepAlive(AccessContext context, long profileID, MSBinaryString handle)
	{
		lock (this._profileExecutionLocks)
		{
			KeyValuePair<MSBinaryString, DateTime> keyValuePair;
			if (!this._profileExecutionLocks.TryGetValue(profileID, out keyValuePair) || !keyValuePair.Key.Equals(handle))
			{
				throw new Exception("Incorrect profile execution lock handle.");
			}
			this._profileExecutionLocks[profileID] = new KeyValuePair<MSBinaryString, DateTime>(handle, DateTime.UtcNow);
		}
	}

	/// <summary>
	/// The entry is removed only if the handle matches. A wrong handle, or a lock already purged,
	/// throws.
	/// </summary>
	void ISessionHost<AccessContext>.ProfileExecutionLockRelease(AccessContext context, long profileID, MSBinaryString handle)
	{
		lock (this._profileExecutionLocks)
		{
			KeyValuePair<MSBinaryString, DateTime> keyValuePair;
			if (!this._profileExecutionLocks.TryGetValue(profileID, out keyValuePair) || !keyValuePair.Key.Equals(handle))
			{
				throw new Exception("Incorrect profile execution lock handle.");
			}
			this._profileExecutionLocks.Remove(profileID);
		}
	}
}
