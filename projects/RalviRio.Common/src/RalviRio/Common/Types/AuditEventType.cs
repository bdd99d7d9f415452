/*
 * Lists every kind of audit event as a member tagged with AuditEventInfo, which gives the product
 * usage it applies to, its string name and, for 33 of the 44 members, IsEnabledLocked = true.
 * Members have no explicit values, so each member's number is its position in the list. Inserting
 * or reordering members renumbers every member after that point.
 */
namespace RalviRio.Common.Types
{
	public enum AuditEventType
	{
		/// <summary>
		/// Retention, compliance, user and session events apply to AuditUsage.All, and all of them
		/// set IsEnabledLocked.
		/// </summary>
		[AuditEventInfo(AuditUsage.All, "RetentionPoliciesUpdate", IsEnabledLocked = true)]
		RetentionPoliciesUpdate,

		[AuditEventInfo(AuditUsage.All, "RetentionPoliciesProcessStart", IsEnabledLocked = true)]
		RetentionPoliciesProcessStart,

		[AuditEventInfo(AuditUsage.All, "ComplianceChangeSettings", IsEnabledLocked = true)]
		ComplianceChangeSettings,

		[AuditEventInfo(AuditUsage.All, "UserAdd", IsEnabledLocked = true)]
		UserAdd,

		[AuditEventInfo(AuditUsage.All, "UserUpdate", IsEnabledLocked = true)]
		UserUpdate,

		[AuditEventInfo(AuditUsage.All, "UserDelete", IsEnabledLocked = true)]
		UserDelete,

		[AuditEventInfo(AuditUsage.All, "UserSetPassword", IsEnabledLocked = true)]
		UserSetPassword,

		[AuditEventInfo(AuditUsage.All, "UserRename", IsEnabledLocked = true)]
		UserRename,

		[AuditEventInfo(AuditUsage.All, "UserSetFolderAccess", IsEnabledLocked = true)]
		UserSetFolderAccess,

		[AuditEventInfo(AuditUsage.All, "UserSetMappings", IsEnabledLocked = true)]
		UserSetMappings,

		[AuditEventInfo(AuditUsage.All, "UserInitializeMFA", IsEnabledLocked = true)]
		UserInitializeMFA,

		[AuditEventInfo(AuditUsage.All, "UserDisableMFA", IsEnabledLocked = true)]
		UserDisableMFA,

		[AuditEventInfo(AuditUsage.All, "SessionLogin", IsEnabledLocked = true)]
		SessionLogin,

		[AuditEventInfo(AuditUsage.All, "SessionLogout", IsEnabledLocked = true)]
		SessionLogout,

		/// <summary>
		/// ProfileAdd, ProfileUpdate, ProfileRename, ProfileDelete, ProfileRunArc and ProfileRunExp
		/// leave IsEnabledLocked unset.
		/// </summary>
		[AuditEventInfo(AuditUsage.All, "ProfileAdd")]
		ProfileAdd,

		[AuditEventInfo(AuditUsage.All, "ProfileUpdate")]
		ProfileUpdate,

		[AuditEventInfo(AuditUsage.All, "ProfileRename")]
		ProfileRename,

		/// <summary>
		/// ProfileChangeUserName is the only profile event that sets IsEnabledLocked.
		/// </summary>
		[AuditEventInfo(AuditUsage.All, "ProfileChangeUserName", IsEnabledLocked = true)]
		ProfileChangeUserName,

		[AuditEventInfo(AuditUsage.All, "ProfileDelete")]
		ProfileDelete,

		[AuditEventInfo(AuditUsage.All, "ProfileRunArc")]
		ProfileRunArc,

		[AuditEventInfo(AuditUsage.All, "ProfileRunExp")]
		ProfileRunExp,

		/// <summary>
		/// The FileGroup events use AuditUsage.ZaldeLio rather than All, and each of them sets
		/// IsEnabledLocked.
		/// </summary>
		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupAttach", IsEnabledLocked = true)]
		FileGroupAttach,

		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupDetach", IsEnabledLocked = true)]
		FileGroupDetach,

		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupCreate", IsEnabledLocked = true)]
		FileGroupCreate,

		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupSetRequestedState", IsEnabledLocked = true)]
		FileGroupSetRequestedState,

		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupRename", IsEnabledLocked = true)]
		FileGroupRename,

		[AuditEventInfo(AuditUsage.ZaldeLio, "FileGroupSetProperties", IsEnabledLocked = true)]
		FileGroupSetProperties,

		/// <summary>
		/// The message events and FolderMove apply to All and do not set IsEnabledLocked.
		/// </summary>
		[AuditEventInfo(AuditUsage.All, "MessageSearch")]
		MessageSearch,

		[AuditEventInfo(AuditUsage.All, "MessageRetrieveContent")]
		MessageRetrieveContent,

		[AuditEventInfo(AuditUsage.All, "MessageMove")]
		MessageMove,

		[AuditEventInfo(AuditUsage.All, "MessageDelete")]
		MessageDelete,

		[AuditEventInfo(AuditUsage.All, "FolderMove")]
		FolderMove,

		/// <summary>
		/// This is the only member limited to AuditUsage.RalviRioCloudEdition.
		/// </summary>
		[AuditEventInfo(AuditUsage.RalviRioCloudEdition, "UserSetArchiveAdminSetEnabled", IsEnabledLocked = true)]
		UserSetArchiveAdminSetEnabled,

		/// <summary>
		/// AdminRestored also uses AuditUsage.ZaldeLio, although it is listed after the FileGroup
		/// block.
		/// </summary>
		[AuditEventInfo(AuditUsage.ZaldeLio, "AdminRestored", IsEnabledLocked = true)]
		AdminRestored,

		[AuditEventInfo(AuditUsage.All, "RetentionPoliciesMessageDelete", IsEnabledLocked = true)]
		RetentionPoliciesMessageDelete,

		[AuditEventInfo(AuditUsage.All, "RecoverStoreStart", IsEnabledLocked = true)]
		RecoverStoreStart,

		[AuditEventInfo(AuditUsage.All, "RecoverStoreFinish", IsEnabledLocked = true)]
		RecoverStoreFinish,

		[AuditEventInfo(AuditUsage.All, "CredentialsAdd", IsEnabledLocked = true)]
		CredentialsAdd,

		[AuditEventInfo(AuditUsage.All, "CredentialsChange", IsEnabledLocked = true)]
		CredentialsChange,

		[AuditEventInfo(AuditUsage.All, "CredentialsDelete", IsEnabledLocked = true)]
		CredentialsDelete,

		/// <summary>
		/// The attribute name drops the User prefix: "AppPasswordAdd" here and "AppPasswordDelete"
		/// below, while the member names keep it.
		/// </summary>
		[AuditEventInfo(AuditUsage.All, "AppPasswordAdd", IsEnabledLocked = true)]
		UserAppPasswordAdd,

		[AuditEventInfo(AuditUsage.All, "AppPasswordDelete", IsEnabledLocked = true)]
		UserAppPasswordDelete,

		[AuditEventInfo(AuditUsage.All, "SessionUnlockWithMfaCode", IsEnabledLocked = true)]
		SessionUnlockWithMfaCode,

		[AuditEventInfo(AuditUsage.All, "AuditLogFilesDeleted", IsEnabledLocked = true)]
		AuditLogFilesDeleted,
	}
}
