/// <summary>
/// The readable server line's messages (core part: the archive service, its sessions, jobs and workers; other server
/// parts add theirs in their own part of SR). Each text is its key made readable.
/// </summary>
internal static partial class SR
{
	public static string APINoOutputMsg => "API no output msg.";

	public static string AuditLogExportCreatedLogForDate(object arg0) => string.Format("Audit log export created log for date: {0}.", arg0);

	public static string AuditLogExportDeleteLogForDate(object arg0) => string.Format("Audit log export delete log for date: {0}.", arg0);

	public static string AuditLogExportErrorDeletingLogForDate(object arg0, object arg1) => string.Format("Audit log export error deleting log for date: {0} {1}.", arg0, arg1);

	public static string AuditLogExportNoLogForDate(object arg0) => string.Format("Audit log export no log for date: {0}.", arg0);

	public static string BackupErrors => "Backup errors.";

	public static string BackupFreezingArchive => "Backup freezing archive.";

	public static string BackupNoErrors => "Backup no errors.";

	public static string BackupThawingArchive => "Backup thawing archive.";

	public static string ChangePwdOldIncorrect => "Change pwd old incorrect.";

	public static string DashboardLetsEncryptCertificateAboutToExpire(object arg0) => string.Format("Dashboard lets encrypt certificate about to expire: {0}.", arg0);

	public static string DashboardLetsEncryptCertificateExpired => "Dashboard lets encrypt certificate expired.";

	public static string DashboardManualCertificateAboutToExpire(object arg0) => string.Format("Dashboard manual certificate about to expire: {0}.", arg0);

	public static string DashboardManualCertificateExpired => "Dashboard manual certificate expired.";

	public static string DashboardMessageCredentialCertificateHasExpired => "Dashboard message credential certificate has expired.";

	public static string DashboardMessageCredentialCertificateIsExpiring(object arg0) => string.Format("Dashboard message credential certificate is expiring: {0}.", arg0);

	public static string DashboardMsgArchivingProfilesCancelled => "Dashboard msg archiving profiles cancelled.";

	public static string DashboardMsgArchivingProfilesCompletedWithWarnings => "Dashboard msg archiving profiles completed with warnings.";

	public static string DashboardMsgArchivingProfilesFailed => "Dashboard msg archiving profiles failed.";

	public static string DashboardMsgAutoCreateStoreSettingsInvalid => "Dashboard msg auto create store settings invalid.";

	public static string DashboardMsgBackupNotDetectedWarning => "Dashboard msg backup not detected warning.";

	public static string DashboardMsgConvertableMicrosoft365Profile => "Dashboard msg convertable microsoft365 profile.";

	public static string DashboardMsgDeprecatedMicrosoft365Profile => "Dashboard msg deprecated microsoft365 profile.";

	public static string DashboardMsgDeprecatedProxyProfile => "Dashboard msg deprecated proxy profile.";

	public static string DashboardMsgDirectoryServiceInsecureConnection => "Dashboard msg directory service insecure connection.";

	public static string DashboardMsgExportProfilesCancelled => "Dashboard msg export profiles cancelled.";

	public static string DashboardMsgExportProfilesCompletedWithWarnings => "Dashboard msg export profiles completed with warnings.";

	public static string DashboardMsgExportProfilesFailed => "Dashboard msg export profiles failed.";

	public static string DashboardMsgFileGroupExternalDeprecated => "Dashboard msg file group external deprecated.";

	public static string DashboardMsgFileGroupOpenFailed(object arg0) => string.Format("Dashboard msg file group open failed: {0}.", arg0);

	public static string DashboardMsgFileGroupOpenFailedSingular => "Dashboard msg file group open failed singular.";

	public static string DashboardMsgFileGroupUpgradeNeeded(object arg0) => string.Format("Dashboard msg file group upgrade needed: {0}.", arg0);

	public static string DashboardMsgFileGroupUpgradeNeededSingular => "Dashboard msg file group upgrade needed singular.";

	public static string DashboardMsgFileGroupWriteProtected(object arg0) => string.Format("Dashboard msg file group write protected: {0}.", arg0);

	public static string DashboardMsgFileGroupWriteProtectedSingular => "Dashboard msg file group write protected singular.";

	public static string DashboardMsgJobCancelled => "Dashboard msg job cancelled.";

	public static string DashboardMsgJobCompletedWithWarnings => "Dashboard msg job completed with warnings.";

	public static string DashboardMsgJobFailed => "Dashboard msg job failed.";

	public static string DashboardMsgNotAllFileGroupsReady => "Dashboard msg not all file groups ready.";

	public static string DashboardMsgOIDCMFAIncompatibility => "Dashboard msg OIDCMFA incompatibility.";

	public static string DashboardMsgProfilesInsecureOutboundConnection => "Dashboard msg profiles insecure outbound connection.";

	public static string DashboardMsgRetentionPoliciesCloudCommon => "Dashboard msg retention policies cloud common.";

	public static string DashboardMsgRetentionPoliciesIndexNeedsRebuild => "Dashboard msg retention policies index needs rebuild.";

	public static string DashboardMsgRetentionPoliciesInvalidSearchCriteria(object arg0) => string.Format("Dashboard msg retention policies invalid search criteria: {0}.", arg0);

	public static string DashboardMsgRetentionPoliciesLegalHold => "Dashboard msg retention policies legal hold.";

	public static string DashboardMsgRetentionPoliciesNoJob => "Dashboard msg retention policies no job.";

	public static string DashboardMsgRetentionPoliciesStoresDisabled => "Dashboard msg retention policies stores disabled.";

	public static string DashboardMsgRetentionPoliciesStoresError => "Dashboard msg retention policies stores error.";

	public static string DashboardMsgRetentionPoliciesStoresNeedsUpgrade => "Dashboard msg retention policies stores needs upgrade.";

	public static string DashboardMsgRetentionPoliciesStoresWriteProtected => "Dashboard msg retention policies stores write protected.";

	public static string DashboardMsgSafeModeActive => "Dashboard msg safe mode active.";

	public static string DashboardMsgSearchIndexAttachmentFilterMissing => "Dashboard msg search index attachment filter missing.";

	public static string DashboardMsgSearchIndexRebuildNeeded(object arg0) => string.Format("Dashboard msg search index rebuild needed: {0}.", arg0);

	public static string DashboardMsgSearchIndexRebuildNeededSingular => "Dashboard msg search index rebuild needed singular.";

	public static string DashboardMsgSearchIndexRebuildNeededUnspecific => "Dashboard msg search index rebuild needed unspecific.";

	public static string DashboardMsgSmtpSettingsIncomplete => "Dashboard msg smtp settings incomplete.";

	public static string DashboardMsgSmtpSettingsInsecureConnection => "Dashboard msg smtp settings insecure connection.";

	public static string DashboardMsgSmtpSettingsRecipientEmailInvalid => "Dashboard msg smtp settings recipient email invalid.";

	public static string DashboardMsgSmtpSettingsSenderEmailInvalid => "Dashboard msg smtp settings sender email invalid.";

	public static string DashboardMsgSupportContractExpired(object arg0) => string.Format("Dashboard msg support contract expired: {0}.", arg0);

	public static string DashboardMsgSupportContractWillExpire(object arg0) => string.Format("Dashboard msg support contract will expire: {0}.", arg0);

	public static string DashboardMshAutoCreateStoreDeprecatedSettings => "Dashboard msh auto create store deprecated settings.";

	public static string DashboardMshAutoCreateStoreFailed => "Dashboard msh auto create store failed.";

	public static string DashboardStartupScriptWarning => "Dashboard startup script warning.";

	public static string DeleteErrorCommon => "Delete error common.";

	public static string DeleteErrorGlobalLegalHoldEnabled => "Delete error global legal hold enabled.";

	public static string DeleteErrorRetentionPolicySet => "Delete error retention policy set.";

	public static string FolderMoveDestInvalid => "Folder move dest invalid.";

	public static string JobSchedulerManualStartAlreadyRunning => "Job scheduler manual start already running.";

	public static string JobSchedulerRunningJobCantBeDeleted => "Job scheduler running job cant be deleted.";

	public static string LoginErrorSafeModeActive => "Login error safe mode active.";

	public static string MessageMoveDestNotWritable => "Message move dest not writable.";

	public static string OpenIDConnectDiscoveryError(object arg0) => string.Format("Open ID connect discovery error: {0}.", arg0);

	public static string StatusReportErrorInvalidEmailAddresses => "Status report error invalid email addresses.";

	public static string StatusReportErrorInvalidTimespan => "Status report error invalid timespan.";

	public static string StatusReportErrorNoRecipientsProvided => "Status report error no recipients provided.";

	public static string StatusReportErrorSmtpSettingsIncomplete => "Status report error smtp settings incomplete.";

	public static string StoreRenewMasterKeyMasterFileRenewed => "Store renew master key master file renewed.";

	public static string StoreRenewMasterKeyStart => "Store renew master key start.";

	public static string UserDeleteAdminsMustNotDeleteThemselves => "User delete admins must not delete themselves.";

	public static string UserUpdateAdminsMustNotRevokeTheirOwnAdminprivilege => "User update admins must not revoke their own adminprivilege.";

	public static string WindowsEventLogSuppressedMessage(object arg0, object arg1) => string.Format("Windows event log suppressed message: {0} {1}.", arg0, arg1);
}
